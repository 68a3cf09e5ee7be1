/*
 * A flat white button that switches between a play image and a stop image and keeps its tooltip in
 * step. It starts in the play state, and callers switch it with SetPlayIcon and SetStopIcon.
 */
using System.Drawing;
using System.Windows.Forms;
using AudioUtilities.StringResources;
namespace PlaybackButtons
{
    internal sealed class PlayStopButton : Button
    {
        private readonly ToolTip toolTip;

        public PlayStopButton()
        {
            BackColor = Color.White;
            FlatAppearance.BorderSize = 0;
            FlatStyle = FlatStyle.Flat;
            Image = AudioUtilities.Properties.Resources.Play_16;
            // The tooltip appears after a one-second hover.
            toolTip = new ToolTip
            {
                InitialDelay = 1000
            };
            toolTip.SetToolTip(this, Strings.ListenToAudioFromYourSelectedPlaybackDevice);
            // Being non-selectable, the button does not take keyboard focus when clicked.
            SetStyle(ControlStyles.Selectable, false);
        }
        public void SetPlayIcon()
        {
            Image = AudioUtilities.Properties.Resources.Play_16;
            toolTip.SetToolTip(this, Strings.ListenToAudioFromYourSelectedPlaybackDevice);
        }

        public void SetStopIcon()
        {
            Image = AudioUtilities.Properties.Resources.Stop_12;
            toolTip.SetToolTip(this, Strings.StopPlayingTheAudio);
        }
    }
}
