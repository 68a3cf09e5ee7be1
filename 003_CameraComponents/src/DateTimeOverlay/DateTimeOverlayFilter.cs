using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using Camera.ComponentContracts;
using Camera.Settings2;

namespace DateTimeOverlay
{
    /// <summary>
    /// Draws the current date and time, in the settings' format, with a background box on each
    /// frame; font, colours and place are taken from the first frame only, the text from the clock
    /// on every frame.
    /// </summary>
    public class DateTimeOverlayFilter : IFrameFilter
    {
        #region Member variables
        private readonly IDateTimeLabelSettings dateTimeLabelSettings;
        private SolidBrush backBrush;
        private SolidBrush textBrush;
        private PointF location;
        private Font font;
        private bool resizeSet;
        #endregion

        public DateTimeOverlayFilter(IDateTimeLabelSettings settings)
        {
            dateTimeLabelSettings = settings;
        }

        public void Apply(Image img)
        {
            lock (CameraComponents.FrameFilters.TextOverlayFilter.DrawingLock)
            using (var g = GetGraphics(img))
            {
                if (!resizeSet)
                {
                    Cleanup();

                    ExtractSettings(img);

                    resizeSet = true; // run the resize only once for performance reasons
                }

                FillRegions(g, DateTime.Now.ToString(dateTimeLabelSettings.DateTimeFormatString), img.Width);
            }
        }

        private static Graphics GetGraphics(Image img)
        {
            var g = Graphics.FromImage(img);
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            return g;
        }

        private void ExtractSettings(Image img)
        {
            // The font family and style come from the label's RTF, as for text labels; the
            // colours come from the settings.
            using (var richTextBox = new RichTextBox())
            {
                richTextBox.Rtf = dateTimeLabelSettings.RtfString;
                font = GetFont(img, richTextBox);
            }
            backBrush = new SolidBrush(Color.FromArgb(dateTimeLabelSettings.AlphaValue, dateTimeLabelSettings.BackColor));
            textBrush = new SolidBrush(dateTimeLabelSettings.ForeColor);
            // X and Y are percentages; X = 50 on 640 gives 320.
            location = new PointF((float)(dateTimeLabelSettings.X * img.Width / 100.0), (float)(dateTimeLabelSettings.Y * img.Height / 100.0));
        }

        private Font GetFont(Image img, RichTextBox richTextBox)
        {
            // A family of its own: under Mono the selection font is the shared default font, whose
            // family must not be disposed.
            using (var fontFamily = new FontFamily(richTextBox.SelectionFont.FontFamily.Name))
            {
                // Font size scales with frame width; factor 0.03 on a 640-wide frame gives 19.2.
                float fontSize = (float)(dateTimeLabelSettings.FontSizeScalingFactor * img.Width);
                return new Font(fontFamily, fontSize, richTextBox.SelectionFont.Style);
            }
        }

        private void FillRegions(Graphics frameGraphics, string text, int maxWidth)
        {
            // The box is measured for each text, since the text changes; it is never wider than
            // the frame.
            var textSize = frameGraphics.MeasureString(text, font, maxWidth);
            textSize.Width = Math.Min(textSize.Width, maxWidth);
            var box = new RectangleF(location, textSize);

            frameGraphics.FillRectangle(backBrush, box);
            frameGraphics.DrawString(text, font, textBrush, box);
        }

        private void Cleanup()
        {
            if (font != null) font.Dispose();
            if (backBrush != null) backBrush.Dispose();
            if (textBrush != null) textBrush.Dispose();
            font = null;
            backBrush = null;
            textBrush = null;
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
