using AudioUtilities.AudioGrabber;

namespace Cameras.AudioGrabber
{
    /// <summary>
    /// Captures one input with <see cref="AudioGrabberUsingNAudio"/> and keeps whether it is capturing;
    /// while it is and playback is enabled, an AudioPlayer made for the captured format plays the
    /// samples. The player is only touched under a lock, as samples arrive on the capture thread.
    /// </summary>
    public sealed class StatefulAudioGrabber : IStatefulAudioGrabber
    {
        const int PlaybackVolume = 100;

        readonly AudioGrabberUsingNAudio grabber;
        readonly object playerLock = new object();
        AudioUtilities.AudioPlayer.AudioPlayer player;
        bool capturing;
        bool playbackEnabled;

        public StatefulAudioGrabber(string deviceId)
        {
            grabber = new AudioGrabberUsingNAudio(deviceId);
            grabber.AudioCapturingStarted += (sender, e) => SetCapturing(true);
            grabber.AudioCapturingStopped += (sender, e) => SetCapturing(false);
            grabber.AudioCapturingFailed += (sender, e) => SetCapturing(false);
            grabber.AudioSampleGrabbed += Grabber_AudioSampleGrabbed;
        }

        public void EnablePlayback(bool enable)
        {
            lock (playerLock)
            {
                playbackEnabled = enable;
                UpdatePlayer();
            }
        }

        public void StartCapture()
        {
            grabber.StartCapture();
        }

        private void SetCapturing(bool isCapturing)
        {
            lock (playerLock)
            {
                capturing = isCapturing;
                UpdatePlayer();
            }
        }

        private void UpdatePlayer()
        {
            if (capturing && playbackEnabled && player == null)
            {
                WaveFormat format = grabber.WaveFormat;
                player = new AudioUtilities.AudioPlayer.AudioPlayer(format.SampleRate, format.BitsPerSample, format.Channels, PlaybackVolume);
            }
            else if (!(capturing && playbackEnabled) && player != null)
            {
                player.Dispose();
                player = null;
            }
        }

        private void Grabber_AudioSampleGrabbed(object sender, AudioSampleGrabbedEventArgs e)
        {
            lock (playerLock)
            {
                if (player != null)
                    player.Play(e.Buffer);
            }
        }

        /// <summary>
        /// Stops capturing, which also ends the playback; safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            grabber.Dispose();
        }
    }
}
