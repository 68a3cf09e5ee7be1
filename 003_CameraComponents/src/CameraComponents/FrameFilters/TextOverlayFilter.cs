/*
 * Draws a text label, read from RTF settings, on a filled background box over each frame. On the
 * first frame it parses the RTF and builds a font scaled to frame width, brushes, an alignment
 * format and a measured rectangle. It keeps these for later frames. Each frame then fills the box
 * and draws the text inside it, under a static lock.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraComponents.FrameFilters
{
    public class TextOverlayFilter : IFrameFilter
    {
        #region Member variables
        private readonly ITextLabelSettings textLabelSettings;
        private SolidBrush backBrush;
        private SolidBrush textBrush;
        private RectangleF location;

        private StringFormat stringFormat;
        private string text;

        private Font font;
        private bool resizeSet;
        #endregion

        public TextOverlayFilter(ITextLabelSettings labelSettings)
        {
            textLabelSettings = labelSettings;
        }

        /// <summary>
        /// Text is laid out and drawn by one camera at a time: libgdiplus, under Mono, is not safe for
        /// text drawn from several capture threads at once. The date/time label shares this lock.
        /// </summary>
        internal static readonly object DrawingLock = new object();

        public void Apply(Image img)
        {
            lock (DrawingLock)
            using (var g = GetGraphics(img))
            {
                // Cleanup first releases any objects from an earlier setup. The layout is fixed by
                // the first frame's size, and later frames of a different size keep it.
                if (!resizeSet)
                {
                    Cleanup();

                    ExtractSettings(img, g);

                    resizeSet = true; // run the resize only once for performance reasons
                }

                FillRegions(g);
            }
        }

        private static Graphics GetGraphics(Image img)
        {
            var g = Graphics.FromImage(img);
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            return g;
        }

        private void Cleanup()
        {
            DestroyStringFormat();
            DestroyFont();
            DestroyBackBrush();
            DestroyTextBrush();
        }

        private void DestroyStringFormat()
        {
            if (stringFormat == null)
                return;

            stringFormat.Dispose();
            stringFormat = null;
        }

        private void DestroyFont()
        {
            if (font == null)
                return;

            font.Dispose();
            font = null;
        }

        private void DestroyBackBrush()
        {
            if (backBrush == null)
                return;

            backBrush.Dispose();
            backBrush = null;
        }

        private void DestroyTextBrush()
        {
            if (textBrush == null)
                return;

            textBrush.Dispose();
            textBrush = null;
        }

        private void ExtractSettings(Image img, Graphics g)
        {
            // The RichTextBox only parses the RTF into plain text and the font, colour and
            // alignment at the first character. It is disposed once these are read.
            var richTextBox = new RichTextBox();
            richTextBox.Rtf = textLabelSettings.RtfString;
            richTextBox.Select(0, 0); // the selection's colour and font are those of the text's start
            using (richTextBox)
            {
                backBrush = GetBackBrush();
                text = richTextBox.Text;
                font = GetFont(img, richTextBox);
                textBrush = GetTextBrush(richTextBox);
                stringFormat = GetStringAlignment(richTextBox.SelectionAlignment);
                // This must run after text and font are set, because it measures the text with
                // that font.
                location = GetLocation(img, g);
            }
        }

        private static SolidBrush GetTextBrush(RichTextBox richTextBox)
        {
            return new SolidBrush(richTextBox.SelectionColor);
        }

        private SolidBrush GetBackBrush()
        {
            // FromArgb keeps BackColor's red, green and blue and replaces its alpha with
            // AlphaValue, so 255 gives an opaque box and 0 an invisible one.
            return new SolidBrush(Color.FromArgb(textLabelSettings.AlphaValue, textLabelSettings.BackColor));
        }

        private Font GetFont(Image img, RichTextBox richTextBox)
        {
            // A family of its own: under Mono the selection font is the shared default font, whose
            // family must not be disposed.
            using (var fontFamily = new FontFamily(richTextBox.SelectionFont.FontFamily.Name))
            {
                // The size in points scales with frame width: a factor of 0.03 on a 640 pixel wide
                // frame gives 19.2.
                float fontSize = (float)(textLabelSettings.FontSizeScalingFactor * img.Width);
                return new Font(fontFamily, fontSize, richTextBox.SelectionFont.Style);
            }
        }

        private static StringFormat GetStringAlignment(HorizontalAlignment alignment)
        {
            // The using block disposes this instance, so the method returns a clone that the
            // caller owns and that Cleanup later disposes.
            using (var sf = new StringFormat())
            {
                switch (alignment)
                {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Left:
                        sf.Alignment = StringAlignment.Near;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                return (StringFormat)sf.Clone(); // To return pristine copy of the stringFormat object
            }
        }

        private RectangleF GetLocation(Image img, Graphics g)
        {
            var maxWidth = img.Width;
            // Passing the frame width wraps long text onto more lines, which raises the measured
            // height. The width is then capped so the box is no wider than the frame.
            var textSize = g.MeasureString(text, font, maxWidth);
            textSize.Width = System.Math.Min(textSize.Width, maxWidth);

            return new RectangleF(GetLocation(img, textSize), textSize);
        }

        private PointF GetLocation(Image img, SizeF textSize)
        {
            var left = GetLeft(img.Width, textSize);
            var top = GetTop(img.Height);

            return new PointF(left, top);
        }

        private float GetLeft(int imageWidth, SizeF textSize)
        {
            // The trial message is centred across the frame: a 200 pixel wide text on a 640 pixel
            // frame starts at 220. Other labels take X as a percentage.
            if (textLabelSettings.IsTrialMessage)
                return (imageWidth - textSize.Width) / 2;

            return (float)(textLabelSettings.X * imageWidth / 100.0);
        }

        private float GetTop(int imageHeight)
        {
            // Y is a percentage of frame height, so 90 on a 480 pixel frame gives 432.
            return (float)(textLabelSettings.Y * imageHeight / 100.0);
        }

        private void FillRegions(Graphics frameGraphics)
        {
            //Draw the text background, then add the text.
            frameGraphics.FillRectangle(backBrush, location);
            // The text is laid out in the same rectangle it was measured for, wrapped and aligned
            // by stringFormat.
            frameGraphics.DrawString(text, font, textBrush, location, stringFormat);
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
