/*
 * Rotates each frame in place by a fixed angle. A half turn uses the GDI+ flip; any other angle
 * goes through the AForge nearest-neighbour filters, is resized back to the frame's size and is
 * drawn over the original.
 */
using System.Drawing;
using Camera.ComponentContracts;
using AForge.Imaging.Filters;

namespace CameraComponents.FrameFilters
{
    public class RotationFilter : IFrameFilter
    {
        private readonly RotateNearestNeighbor rotateFilter;
        private readonly ResizeNearestNeighbor resizeFilter;

        public RotationFilter(int angle)
        {
            // The stored angle is the requested angle subtracted from 360. A request of 90 becomes
            // 270, and 180 stays 180, which Apply handles as its special case.
            rotateFilter = new RotateNearestNeighbor(0) { Angle = GetRotation(angle) };
            resizeFilter = new ResizeNearestNeighbor(0, 0);
        }

        private static int GetRotation(int angle)
        {
            return 360 - angle;
        }

        public void Apply(Image img)
        {
            if (rotateFilter.Angle == 180)
                img.RotateFlip(RotateFlipType.Rotate180FlipNone);
            else
            {
                resizeFilter.NewHeight = img.Height; // in frame height
                resizeFilter.NewWidth = img.Width;

                // Frames must be Bitmaps. The rotated result is resized to the frame's width and
                // height, so drawing it at the origin covers the whole frame.
                using (var rotatedImage = rotateFilter.Apply((Bitmap)img))
                {
                    using (var resizedImage = resizeFilter.Apply(rotatedImage))
                    {
                        using (var g = Graphics.FromImage(img))
                        {
                            g.DrawImage(resizedImage, new Point(0, 0));
                        }
                    }
                }
            }
        }

        public void Dispose()
        { }
    }
}
