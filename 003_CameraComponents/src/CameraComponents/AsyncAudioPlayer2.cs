using System;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Media;
using DsServiceController;
using NAudio.Wave;
using Timer = System.Timers.Timer;

namespace CameraComponents {
    /// <summary>
    /// Loops one audio file on the UI thread until a timer ends it or StopAudio is called.
    /// _isPlaying and the timer are guarded by _LOCK; the player is driven on the UI thread alone,
    /// by work queued under _LOCK, so it runs in the order the calls were made.
    /// </summary>
    public class AsyncAudioPlayer2 : IDisposable {
        private bool _isPlaying;
        private MediaPlayer _mediaPlayer;
        private Timer _timer;
        private readonly object _LOCK = new object();

        public event EventHandler<EventArgs> PlayingStarted;
        public event EventHandler<EventArgs> PlayingCompleted;
        public event EventHandler<EventArgs> PlayingStopped;
        public event EventHandler<AudioAlarmErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>
        /// Percent on a 0 to 100 scale. It is divided by 100 because MediaPlayer.Volume takes 0.0
        /// to 1.0, so 75 becomes 0.75.
        /// </summary>
        public int Volume { private get; set; }

        public void PlayAudio(string audioFilePath, TimeSpan duration) {
            lock (_LOCK) {
                if (!PreCheck())
                    return;

                // MediaPlayer must be created and driven on a dispatcher thread, so the first open
                // form is used to marshal the work. At least one form must be open.
                var mainForm = Application.OpenForms[0];
                // BeginInvoke does not wait for the delegate, so _isPlaying and the timer are set
                // here: a StopAudio right after finds the sound playing, and the stop it queues
                // runs after this delegate. A sound still playing is closed first, and its timer
                // disposed, so neither outlives its call.
                DisposeTimer();
                mainForm.BeginInvoke((MethodInvoker) delegate() {
                    if (_mediaPlayer != null)
                        _mediaPlayer.Close();
                    _mediaPlayer = CreateMediaPlayer(audioFilePath);
                    _mediaPlayer.Play();
                });

                _timer = CreateTimer(duration);
                _timer.Start();
                _isPlaying = true;
            }

            OnPlayingStarted();
        }

        /// <summary>
        /// On failure it raises ErrorOccurred and returns false. Nothing is played in that case,
        /// and PlayingStarted is not raised.
        /// </summary>
        private bool PreCheck() {
            if (_IsServiceStopped()) {
                OnErrorOccurred(new Exception(Resources.SERVICE_NOT_RUNNING));
                return false;
            }

            if (!_HasAudioOutputDevice()) {
                OnErrorOccurred(new Exception(Resources.NO_AUDIO_OUTPUT_DEVICE_ERROR_MESSAGE));
                return false;
            }

            return true;
        }

        private static bool _IsServiceStopped() {
            var serviceController = new ServiceController();
            return serviceController.IsStopped(ServiceType.AlarmService);
        }

        private void OnErrorOccurred(Exception exception) {
            if (ErrorOccurred != null) ErrorOccurred(this, new AudioAlarmErrorOccurredEventArgs(exception));
        }

        private static bool _HasAudioOutputDevice() {
            // NAudio reports the count of waveOut devices. Zero means there is nowhere to play the
            // sound.
            return WaveOut.DeviceCount > 0;
        }

        private MediaPlayer CreateMediaPlayer(string audioFilePath) {
            var mediaPlayer = new MediaPlayer();
            mediaPlayer.MediaEnded += _mediaPlayer_MediaEnded;
            mediaPlayer.Open(new Uri(audioFilePath));
            mediaPlayer.Volume = Volume / 100.0;

            return mediaPlayer;
        }

        /// <summary>
        /// MediaEnded fires once per pass. Rewinding to zero and calling Play again makes the file
        /// loop until the timer or StopAudio ends it.
        /// </summary>
        private void _mediaPlayer_MediaEnded(object sender, EventArgs e) {
            _mediaPlayer.Position = TimeSpan.Zero;
            _mediaPlayer.Play();
        }

        private Timer CreateTimer(TimeSpan duration) {
            // One-shot timer. It fires once, after the full duration, for example 30000 ms for a
            // 30 second alarm.
            var timer = new Timer {AutoReset = false, Interval = duration.TotalMilliseconds};
            timer.Elapsed += _timer_Elapsed;
            return timer;
        }

        /// <summary>
        /// Runs on a thread-pool thread. The checks skip the work if StopAudio has already
        /// finished playback, or if the timer belongs to an earlier sound.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e) {
            lock (_LOCK) {
                if (!_isPlaying || sender != _timer)
                    return;

                DisposeTimer();

                var mainForm = Application.OpenForms[0];
                // BeginInvoke does not wait for the UI thread, which may itself be waiting on
                // _LOCK in StopAudio. The MediaEnded handler is removed so it cannot restart
                // playback.
                mainForm.BeginInvoke((MethodInvoker) delegate() {
                    _mediaPlayer.Stop();
                    _mediaPlayer.MediaEnded -= _mediaPlayer_MediaEnded;
                    _mediaPlayer.Close();
                });

                _isPlaying = false;
            }

            // Raised outside the lock, so handlers that call back into this class cannot deadlock
            // on _LOCK.
            OnPlayingCompleted();
        }

        private void DisposeTimer() {
            if (_timer == null)
                return;

            _timer.Stop();
            // The handler is detached before disposal so a late Elapsed cannot reach this object.
            _timer.Elapsed -= _timer_Elapsed;
            _timer.Dispose();
            _timer = null;
        }

        private void OnPlayingCompleted() {
            if (PlayingCompleted != null) PlayingCompleted(this, EventArgs.Empty);
        }

        private void OnPlayingStarted() {
            if (PlayingStarted != null) PlayingStarted(this, EventArgs.Empty);
        }

        public void StopAudio() {
            lock (_LOCK) {
                if (!_isPlaying)
                    return;

                DisposeTimer();

                var mainForm = Application.OpenForms[0];
                mainForm.BeginInvoke((MethodInvoker) delegate() {
                    _mediaPlayer.Stop();
                    _mediaPlayer.MediaEnded -= _mediaPlayer_MediaEnded;
                    _mediaPlayer.Close();
                });

                _isPlaying = false;
            }

            // Raised only when playback was active. A StopAudio call that finds nothing playing
            // returns silently.
            OnPlayingStopped();
        }

        private void OnPlayingStopped() {
            if (PlayingStopped != null) PlayingStopped(this, EventArgs.Empty);
        }

        public void Dispose() {
            StopAudio();
        }
    }
}
