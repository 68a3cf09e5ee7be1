/*
 * Wraps an AsyncAudioPlayer2 as an alarm. Start resolves the audio file from the application's
 * startup folder and the current settings, sets the volume, and plays the sound in a loop for the
 * configured duration. The player's four events are re-raised as Started, Completed, Stopped and
 * Failed, with this alarm as the sender. Start, Stop and Dispose share _LOCK, and after Dispose,
 * Start and Stop do nothing.
 */
using System;
using System.Windows.Forms;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.IO.FileSystemUtilities;
using ICloneable = System.ICloneable;

namespace CameraComponents {
    public class AudioAlarm : IAudioAlarm, IDisposable {
        private AsyncAudioPlayer2 _player;
        private IAudioAlarmSettings _audioAlarmSettings;
        private readonly object _LOCK = new object();
        private bool _isDisposed;

        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Stopped;
        public event EventHandler<AudioAlarmFailedEventArgs> Failed;

        public AudioAlarm(IAudioAlarmSettings audioAlarmSettings) {
            _player = CreatePlayer();
            // The settings are cloned, so later changes to the caller's object do not reach the
            // alarm; only UpdateSettings replaces them. The cast throws if the settings do not
            // implement ICloneable.
            _audioAlarmSettings = (IAudioAlarmSettings) ((ICloneable) audioAlarmSettings).Clone();
        }

        private AsyncAudioPlayer2 CreatePlayer() {
            var player = new AsyncAudioPlayer2();
            _BindEvents(player);
            return player;
        }

        private void _BindEvents(AsyncAudioPlayer2 player) {
            player.PlayingStarted += _player_PlayingStarted;
            player.PlayingCompleted += _player_PlayingCompleted;
            player.PlayingStopped += _player_PlayingStopped;
            player.ErrorOccurred += _player_ErrorOccurred;
        }

        private void _player_PlayingStarted(object sender, EventArgs e) {
            _OnStarted(e);
        }

        private void _OnStarted(EventArgs e) {
            if (Started != null) Started(this, e);
        }

        private void _player_PlayingCompleted(object sender, EventArgs e) {
            _OnCompleted(e);
        }

        private void _OnCompleted(EventArgs e) {
            if (Completed != null) Completed(this, e);
        }

        private void _player_PlayingStopped(object sender, EventArgs e) {
            _OnStopped(e);
        }

        private void _OnStopped(EventArgs e) {
            if (Stopped != null) Stopped(this, e);
        }

        private void _player_ErrorOccurred(object sender, AudioAlarmErrorOccurredEventArgs e) {
            _OnFailed(e);
        }

        private void _OnFailed(AudioAlarmErrorOccurredEventArgs e) {
            if (Failed != null) Failed(this, new AudioAlarmFailedEventArgs(e.Exception));
        }

        public void Start() {
            lock (_LOCK) {
                if (_isDisposed)
                    return;

                var audioFilePath = Path.Combine(Application.StartupPath, _audioAlarmSettings.AudioFileName);
                // The player reads Volume when it builds its media player and divides it by 100.0,
                // so a setting of 50 plays at 0.5.
                _player.Volume = _audioAlarmSettings.Volume;
                _player.PlayAudio(audioFilePath, _audioAlarmSettings.Duration);
            }
        }

        public void Stop() {
            lock (_LOCK) {
                if (!_isDisposed)
                    _player.StopAudio();
            }
        }

        /// <summary>
        /// This replacement is not taken under _LOCK. It takes effect at the next Start, because
        /// Start reads _audioAlarmSettings on each call.
        /// </summary>
        public void UpdateSettings(IAudioAlarmSettings audioAlarmSettings) {
            _audioAlarmSettings = (IAudioAlarmSettings) ((ICloneable) audioAlarmSettings).Clone();
        }

        public void Dispose() {
            lock (_LOCK) {
                if (_isDisposed)
                    return;

                // The lock is reentrant, so Stop's nested lock succeeds here. _isDisposed is still
                // false at this point, so the player is really stopped and Stopped is raised
                // before the handlers go.
                Stop();
                // The handlers are removed before the player is disposed, so no later player event
                // reaches this alarm.
                _UnbindEvents();
                _player.Dispose();
                _player = null;
                _isDisposed = true;
            }
        }

        private void _UnbindEvents() {
            _player.PlayingStarted -= _player_PlayingStarted;
            _player.PlayingCompleted -= _player_PlayingCompleted;
            _player.PlayingStopped -= _player_PlayingStopped;
            _player.ErrorOccurred -= _player_ErrorOccurred;
        }
    }
}
