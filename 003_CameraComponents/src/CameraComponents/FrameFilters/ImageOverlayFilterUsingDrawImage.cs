/*
 * Draws a fixed picture from label settings over each video frame, optionally rotated once and
 * made uniformly translucent. The constructor does all the preparation: it takes the settings
 * image, rotates it onto a larger canvas when rotation is enabled, and builds an alpha colour
 * matrix. Apply then sizes a target rectangle from the first frame and stretches the held image
 * into that rectangle on every frame.
 */
using System;
using System.Drawing;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraComponents.FrameFilters
{
    public class ImageOverlayFilterUsingDrawImage : IFrameFilter
    {
        private readonly IImageLabelSettings imageLabelSettings;
        private System.Drawing.Imaging.ImageAttributes imageAttributes;
        private Image image;
        private Rectangle bounds;

        public ImageOverlayFilterUsingDrawImage(IImageLabelSettings labelSettings)
        {
            imageLabelSettings = labelSettings;

            if (image == null)
                if (imageLabelSettings.Image != null)
                    image = imageLabelSettings.Image;

            // Rotation is done once here, so every frame is drawn with the already-rotated bitmap.
            if (imageLabelSettings.EnableRotation)
                RotateImage(imageLabelSettings.RotationAngle);

            imageAttributes = new System.Drawing.Imaging.ImageAttributes();
            imageAttributes.SetColorMatrix(GetColorMatrix(imageLabelSettings),
                System.Drawing.Imaging.ColorMatrixFlag.Default,
                System.Drawing.Imaging.ColorAdjustType.Bitmap);
        }

        private void RotateImage(float angle)
        {
            if (image == null)
                return;

            var rotated = GetRotated(angle);

            // Matching the source DPI makes drawing at a point keep the image's pixel size instead
            // of rescaling it.
            rotated.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var gdiGraphicsRotated = Graphics.FromImage(rotated))
            {
                var center = new PointF((float)image.Width / 2, (float)image.Height / 2);
                var offsetX = ((float)rotated.Width - image.Width) / 2;
                var offsetY = ((float)rotated.Height - image.Height) / 2;

                // GDI+ prepends each transform, so a drawn point is first moved by minus the
                // centre, then rotated, moved back and finally shifted by the offsets. The result
                // is that the image turns about its own centre and sits centred in the larger
                // canvas.
                gdiGraphicsRotated.TranslateTransform(offsetX, offsetY);
                gdiGraphicsRotated.TranslateTransform(center.X, center.Y);
                gdiGraphicsRotated.RotateTransform(angle);
                gdiGraphicsRotated.TranslateTransform(-center.X, -center.Y);

                gdiGraphicsRotated.DrawImage(image, new PointF(0.0f, 0.0f));
            }

            image.Dispose();
            image = rotated;
        }

        private Bitmap GetRotated(float angle)
        {
            var rad = angle * Math.PI / 180.0; // to radians
            var cosine = Math.Abs(Math.Cos(rad));
            var sine = Math.Abs(Math.Sin(rad));
            // The canvas is the bounding box of the rotated image. A 100 by 50 image at 90 degrees
            // gives 50 by 100, and at 45 degrees gives about 106 by 106, truncated to whole
            // pixels.
            var rotatedWidth = (int)(image.Width * cosine + image.Height * sine);
            var rotatedHeight = (int)(image.Width * sine + image.Height * cosine);
            return new Bitmap(rotatedWidth, rotatedHeight);
        }

        private static System.Drawing.Imaging.ColorMatrix GetColorMatrix(IImageLabelSettings labelSettings)
        {
            // Matrix33 scales each pixel's alpha. An AlfaValue of 128 gives about 0.5, and with
            // transparency off the scale stays 1.0.
            return new System.Drawing.Imaging.ColorMatrix
            {
                Matrix33 = (labelSettings.EnableTransparency ? (labelSettings.AlfaValue/255.0f) : 1.0f) //transparent
            };
        }

        public void Apply(Image img)
        {
            if (img == null)
                return;

            // Bounds are taken from the first frame and reused for later frames; they are
            // recomputed only while they are still all zero.
            if (bounds.IsEmpty)
                bounds = GetImageLocation(img);

            if (image == null)
                return;

            DrawImage(img);
        }

        private Rectangle GetImageLocation(Image frame)
        {
            // Settings are percentages of the frame, so an X of 10 on a 640 pixel frame gives a
            // left edge of 64.
            var left = (int)Math.Round((imageLabelSettings.X * frame.Width) / 100.0);
            var top = (int)Math.Round((imageLabelSettings.Y * frame.Height) / 100.0);
            var width = (int)Math.Round((imageLabelSettings.Width * frame.Width) / 100.0);
            var height = (int)Math.Round((imageLabelSettings.Height * frame.Height) / 100.0);
            return new Rectangle(left, top, width, height);
        }

        private void DrawImage(Image frame)
        {
            using (var frameGraphics = Graphics.FromImage(frame))
            {
                // The whole source image is stretched into bounds, so its aspect ratio follows the
                // configured rectangle.
                frameGraphics.DrawImage(image,
                    bounds,
                    0,
                    0,
                    image.Width,
                    image.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes);
            }
        }

        public void Dispose()
        {
            DisposeImageAttributes();
            DisposeImage();
        }

        private void DisposeImageAttributes()
        {
            if (imageAttributes == null)
                return;

            imageAttributes.Dispose();
            imageAttributes = null;
        }

        private void DisposeImage()
        {
            if (image == null)
                return;

            image.Dispose();
            image = null;
        }
    }
}
