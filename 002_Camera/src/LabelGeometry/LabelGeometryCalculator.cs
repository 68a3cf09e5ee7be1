/*
 * Computes the four corner points of an image label or a rich-text label from its settings. Image
 * labels use their stored rectangle directly. Text labels are measured by loading the RTF into a
 * throwaway RichTextBox, rescaling its font to the image width and measuring the string on the
 * image, with the size converted to percentages of the image.
 */
using System.Drawing;
using System.Windows.Forms;
namespace LabelGeometry {
    internal static class LabelGeometryCalculator {
        public static PointF[] GetImageLabelCorners(Camera.Settings2.IImageLabelSettings settings) {
            var bounds = GetImageLabelBounds(settings);
            return GetCorners(bounds);
        }
        /// <summary>
        /// Coordinates are truncated to whole numbers through Point before widening back to PointF,
        /// so X = 10.7 with Width = 5.6 gives corners at 10 and 16. The order runs clockwise from
        /// top-left.
        /// </summary>
        private static PointF[] GetCorners(RectangleF rectangle) {
            Point topLeft = new Point((int)rectangle.X, (int)rectangle.Y);
            Point topRight = new Point((int)(rectangle.X + rectangle.Width), (int)rectangle.Y);
            Point bottomRight = new Point((int)(rectangle.X + rectangle.Width), (int)(rectangle.Y + rectangle.Height));
            Point bottomLeft = new Point((int)rectangle.X, (int)(rectangle.Y + rectangle.Height));
            return new PointF[] {
                topLeft,
                topRight,
                bottomRight,
                bottomLeft};
        }
        private static RectangleF GetImageLabelBounds(Camera.Settings2.IImageLabelSettings settings) {
            return new RectangleF((float)settings.X, (float)settings.Y, (float)settings.Width, (float)settings.Height);
        }
        public static PointF[] GetGenericTextLabelCorners(Camera.Settings2.IGenericTextLabelSettings settings, Image image) {
            return GetCorners(GetGenericTextLabelBounds(settings, image));
        }
        private static RectangleF GetGenericTextLabelBounds(Camera.Settings2.IGenericTextLabelSettings settings, Image image) {
            RectangleF bounds;
            using (RichTextBox textBox = new RichTextBox()) {
                textBox.Rtf = settings.RtfString;
                // A family of its own: under Mono the selection font is the shared default font,
                // whose family must not be disposed.
                using (var fontFamily = new FontFamily(textBox.SelectionFont.FontFamily.Name)) {
                    // Font size scales with image width: a factor of 0.05 on a 640-pixel-wide
                    // image gives 32.
                    textBox.SelectionFont = new Font(fontFamily, (float)(settings.FontSizeScalingFactor * image.Width), textBox.SelectionFont.Style);
                    bounds = MeasureTextBounds(textBox.Text, textBox.SelectionFont, new PointF((float)settings.X, (float)settings.Y), image);
                }
            }
            return bounds;
        }
        /// <summary>
        /// Width is capped at the image width, then both dimensions become percentages of the
        /// image; for example, 160 by 30 on 640 by 480 gives 25 by 6.25. The zero check keeps the
        /// percentage branch from dividing by a zero dimension.
        /// </summary>
        private static RectangleF MeasureTextBounds(string text, Font font, PointF location, Image image) {
            SizeF size;
            using (var graphics = Graphics.FromImage(image)) {
                size = graphics.MeasureString(text, font, image.Width);
            }
            size.Width = System.Math.Min(size.Width, image.Width);
            if (image.Width != 0 && image.Height != 0)
                return new RectangleF(location, new SizeF(size.Width * 100 / image.Width, size.Height * 100 / image.Height));
            return new RectangleF(new PointF(location.X * image.Width / 100, location.Y * image.Height / 100), size);
        }
    }
}
