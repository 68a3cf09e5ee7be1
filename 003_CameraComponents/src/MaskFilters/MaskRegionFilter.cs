/*
 * Paints mask areas onto each frame as partly transparent white. The polygons from a cloned set of
 * motion detection settings are scaled from percentages to this frame's pixels and joined into one
 * region. When inversion is set, that region is swapped for the part of the frame outside it. The
 * region is rebuilt for every frame and disposed after filling.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using Camera.ComponentContracts;
using Camera.Settings2;

namespace MaskFilters
{
    internal class MaskRegionFilter : IFrameFilter
    {
        private readonly IMotionDetectionSettings mDetSettings;

        public MaskRegionFilter(IMotionDetectionSettings settings)
        {
            // The filter reads all mask settings from this clone rather than from the passed
            // object.
            mDetSettings = (IMotionDetectionSettings)settings.Clone();
        }

        public void Apply(Image e)
        {
            var regions = GetRegions(GetPointFLists(e.Size));

            using (var g = Graphics.FromImage(e))
            {
                if (mDetSettings.IsToInvertMask)
                    regions = InvertRegions(e.Size, regions);

                FillRegions(g, regions);
            }

            // When inverted, the union built first was disposed by InvertRegions.
            regions.Dispose();
        }

        private IEnumerable<PointF[]> GetPointFLists(Size eSize)
        {
            var pointFLists = new List<PointF[]>();
            foreach (var item in mDetSettings.MaskAreaList)
            {
                var itemList = new List<PointF>();
                foreach (var point in item)
                {
                    // Points are percentages of the frame; 50 percent of 640 gives 320.
                    var outX = eSize.Width * point.X / 100f;
                    var outY = eSize.Height * point.Y / 100f;

                    itemList.Add(new PointF(outX, outY));
                }

                pointFLists.Add(itemList.ToArray());
            }

            return pointFLists;
        }

        private static Region GetRegions(IEnumerable<PointF[]> pointFLists)
        {
            // Starting from an empty rectangle makes the union of no polygons empty. With no mask
            // areas nothing is painted, or, when inverted, the whole frame is painted.
            var regions = new Region(new Rectangle(0, 0, 0, 0));
            foreach (var item in pointFLists)
            {
                using (var gp = new GraphicsPath())
                {
                    gp.StartFigure();
                    // AddPolygon joins the last point back to the first, so each point list forms
                    // a closed area; overlapping polygons merge in the union.
                    gp.AddPolygon(item);
                    gp.CloseFigure();

                    regions.Union(gp);
                }
            }

            return regions;
        }

        private static Region InvertRegions(Size mapSize, Region regions)
        {
            var invertedRegions = new Region(GetRectangle(mapSize));
            // Exclude leaves the frame rectangle minus the masked areas. The input region is
            // disposed here, so callers must use only the returned one.
            invertedRegions.Exclude(regions);
            regions.Dispose();

            return invertedRegions;
        }

        private static Rectangle GetRectangle(Size mapSize)
        {
            return new Rectangle(0, 0, mapSize.Width, mapSize.Height);
        }

        private static void FillRegions(Graphics g, Region regions)
        {
            // Alpha 135 of 255 lets the frame show through the white paint.
            using (var sb = new SolidBrush(Color.FromArgb(135, 255, 255, 255)))
            {
                g.FillRegion(sb, regions);
            }
        }

        public void Dispose()
        { }
    }
}
