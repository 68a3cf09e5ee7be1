// Stands in for DSUtilities' SystemDialogs, which open the Windows Sound control panel on its
// Recording or Playback tab: here a window listing the sound card's devices of that kind.
// Unplugged speakers can be enabled from it.
using System.Linq;
using System.Windows.Forms;
using MediaInputDeviceUtilities;
using NAudio.Wave;
using WinmmStandIn;

namespace DSUtilities
{
    public static class SystemDialogs
    {
        public static void ShowRecordingDevicesDialog()
        {
            Show("Recording", AudioVideoMapper.GetSystemAudioDevices().Select(device => device.friendlyName).ToArray());
        }

        /// <summary>
        /// Unplugged speakers are listed as disabled; double-clicking them enables them, as the
        /// panel's Enable command does.
        /// </summary>
        public static void ShowPlaybackDevicesDialog()
        {
            var list = Show("Playback", PlaybackDeviceNames());
            if (list.Items.Count > 0)
                return;
            list.Items.Add("Speakers (disabled)");
            list.DoubleClick += (sender, e) =>
            {
                SoundCard.Plug(SoundCard.Speakers);
                list.Items.Clear();
                list.Items.AddRange(PlaybackDeviceNames());
            };
        }

        static string[] PlaybackDeviceNames()
        {
            return Enumerable.Range(0, WaveOut.DeviceCount).Select(number => WaveOut.GetCapabilities(number).ProductName).ToArray();
        }

        static ListBox Show(string tab, string[] deviceNames)
        {
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(deviceNames);
            var window = new Form { Text = "Sound - " + tab, StartPosition = FormStartPosition.CenterScreen };
            window.Controls.Add(list);
            window.Show();
            return list;
        }
    }
}
