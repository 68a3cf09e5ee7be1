// Stands in for DSUtilities' CustomMessageBoxBase: a modal box with an icon, a text and a row of
// buttons, each closing it with its own CustomDialogResult. Closing it otherwise answers None.
using System.Drawing;
using System.Windows.Forms;

namespace DSUtilities.CustomMessageBox
{
    public class CustomMessageBoxBase : Form
    {
        readonly FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, WrapContents = false };
        readonly Label message;

        CustomDialogResult result;

        protected CustomMessageBoxBase(string text, string caption, MessageBoxIcon icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            message = new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0), Padding = new Padding(8), Dock = DockStyle.Fill };
            Controls.Add(message);
            Controls.Add(new PictureBox { Image = IconOf(icon), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Left });
            Controls.Add(buttons);
        }

        static Image IconOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Information.ToBitmap();
            }
            return null;
        }

        /// <summary>
        /// Buttons are laid out from the right, so the first one added is the rightmost.
        /// </summary>
        protected void AddButton(string text, CustomDialogResult buttonResult)
        {
            var button = new Button { Text = text, Name = text, AutoSize = true };
            button.Click += (sender, e) =>
            {
                result = buttonResult;
                Close();
            };
            buttons.Controls.Add(button);
            // The box sizes itself to its text and icon, not to the row of buttons docked below:
            // the text is given at least the width of that row.
            message.MinimumSize = new Size(buttons.PreferredSize.Width, 0);
        }

        public new CustomDialogResult ShowDialog()
        {
            result = CustomDialogResult.None;
            base.ShowDialog();
            return result;
        }
    }
}
