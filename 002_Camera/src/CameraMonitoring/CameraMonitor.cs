/*
 * Runs a camera's unattended monitoring: once the camera raises MonitoringStarted, it starts up to
 * three independent cycles chosen by the monitoring settings, namely timed video clips, photo
 * series and periodic email alerts. Each cycle owns a one-shot timer that is restarted by hand at
 * every step. The video and photo cycles also keep a state value that tells their elapsed handler
 * whether a tick begins or ends a step. The regular interval from the monitoring settings sets the
 * pause between clips, between photo series and between emails. UpdateMonitoringSettings starts or
 * stops cycles as their switches change, and Dispose stops them all.
 */
using System;
using System.Timers;
using Camera.Settings2;
using Timer = System.Timers.Timer;
namespace CameraMonitoring
{
    internal partial class CameraMonitor : IDisposable
    {
        private readonly Camera.Camera _camera;
        private IMonitoringSettings _monitoringSettings;
        private IRecordingSettings _recordingSettings;
        private IPhotoSettings _photoSettings;
        private Timer _photoTimer;
        private Timer _recordingTimer;
        private Timer _emailTimer;
        /// <summary>
        /// Video cycle state: RecordingCamera while a clip runs, WaitingBeforeNextRecording during
        /// the pause, and Undefined once stopped, so a late timer tick does nothing.
        /// </summary>
        private IntervalCaptureState _recordingState;
        /// <summary>
        /// The photo cycle reuses the same states: RecordingCamera means a series is in progress,
        /// and WaitingBeforeNextRecording means the pause between series.
        /// </summary>
        private IntervalCaptureState _photoState;
        /// <summary>
        /// Counted from PhotoTaken events with the RegularInterval reason, not from TakePhoto
        /// calls.
        /// </summary>
        private int _photosTaken;
        /// <summary>
        /// Set by RequestEmailReset and cleared by the next SendEmail.
        /// </summary>
        private bool _emailResetRequested;

        public CameraMonitor(Camera.ICamera camera)
        {
            // The cast needs the concrete Camera type; any other ICamera implementation throws
            // InvalidCastException here.
            _camera = (Camera.Camera)camera;
            ICameraSettings settings = camera.Settings;
            _monitoringSettings = settings.MonitoringSettings;
            _recordingSettings = settings.RecordingSettings;
            _photoSettings = settings.PhotoSettings;
            // Constructing the monitor starts no timers; nothing runs until the camera raises this
            // event.
            _camera.MonitoringStarted += OnMonitoringStarted;
        }

        private void OnMonitoringStarted(object sender, Camera.MonitoringStartedEventArgs e)
        {
            StartMonitoring();
        }

        private void StartMonitoring()
        {
            if (_monitoringSettings.EnableVideoRecording)
                StartVideoRecording();
            if (_monitoringSettings.EnableTakePhoto)
                StartTakingPhotos();
            if (IsEmailAlertEnabled(_monitoringSettings.AlertType))
                StartEmailAlerts();
        }

        private static bool IsEmailAlertEnabled(AlertTypes alertType)
        {
            return alertType == AlertTypes.EmailAlert || alertType == AlertTypes.Both;
        }

        private void StartVideoRecording()
        {
            // Subscribed before the first clip starts, so that clip's stop events are caught.
            _camera.RecordingStopped += OnRecordingStopped;
            _camera.RecordingCompleted += OnRecordingCompleted;
            CreateRecordingTimer();
            StartRecording();
        }

        private void OnRecordingStopped(object sender, Camera.RecordingStoppedEventArgs e)
        {
            // A split goes on recording in a new file: the clip has not ended.
            if (e.Reason == Camera.RecordingStopReason.SplitDurationReached) return;
            ScheduleNextRecording();
        }

        private void ScheduleNextRecording()
        {
            // Both RecordingStopped and RecordingCompleted can arrive for one clip. The first one
            // switches the state to waiting, so the pause is scheduled only once, and nothing is
            // scheduled after the cycle was stopped (Undefined).
            if (_recordingState != IntervalCaptureState.RecordingCamera)
                return;
            _recordingState = IntervalCaptureState.WaitingBeforeNextRecording;
            // Read from the current settings each time, so a changed regular interval applies from
            // the next pause.
            _recordingTimer.Interval = GetRegularInterval();
            _recordingTimer.Start();
        }

        private void OnRecordingCompleted(object sender, Camera.RecordingCompletedEventArgs e)
        {
            ScheduleNextRecording();
        }

        private double GetRegularInterval()
        {
            return _monitoringSettings.RegularIntervalSettings.Interval.TotalMilliseconds;
        }

        private void CreateRecordingTimer()
        {
            _recordingTimer = CreateTimer();
            _recordingTimer.Elapsed += OnRecordingTimerElapsed;
        }

        private static Timer CreateTimer()
        {
            // Fires once per Start. Each step restarts the timer itself, so a step that does not
            // call Start halts that cycle.
            return new Timer { AutoReset = false };
        }

        private void OnRecordingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. The state picks the step: the end of a pause
            // starts a clip, and the end of a clip's duration stops it.
            switch (_recordingState)
            {
                case IntervalCaptureState.Undefined: break;
                case IntervalCaptureState.WaitingBeforeNextRecording:
                    StartRecording();
                    break;
                case IntervalCaptureState.RecordingCamera:
                    StopRecording();
                    break;
            }
        }

        private void StartRecording()
        {
            // The settings are re-read for every clip, so a changed duration applies to the next
            // clip; for example, 5 minutes gives a 300000 ms timer.
            _recordingSettings = _camera.Settings.RecordingSettings;
            _camera.StartRecording(Camera.RecordingStartReason.Explicit);
            _recordingState = IntervalCaptureState.RecordingCamera;
            _recordingTimer.Interval = GetRecordingDuration();
            _recordingTimer.Start();
        }

        private double GetRecordingDuration()
        {
            return _recordingSettings.RecordingDuration.TotalMilliseconds;
        }

        /// <summary>
        /// When the stop returns a value, the pause is scheduled later by the RecordingStopped or
        /// RecordingCompleted handler instead.
        /// </summary>
        private void StopRecording()
        {
            // A clip that never started (its start failed) still gets its pause and a new try.
            if (_camera.StopRecording(Camera.RecordingStopReason.DurationReached) == null) ScheduleNextRecording();
        }

        private void StartTakingPhotos()
        {
            _camera.PhotoTaken += OnPhotoTaken;
            CreatePhotoTimer();
            StartPhotoSeries();
        }

        private void OnPhotoTaken(object sender, Camera.PhotoTakenEventArgs e)
        {
            // Photos taken for any other reason do not count toward the series.
            if (e.PhotoCaptureReason == Camera.PhotoCaptureReason.RegularInterval)
                _photosTaken++;
        }

        private void CreatePhotoTimer()
        {
            _photoTimer = CreateTimer();
            _photoTimer.Elapsed += OnPhotoTimerElapsed;
        }

        private void OnPhotoTimerElapsed(object sender, ElapsedEventArgs e)
        {
            switch (_photoState)
            {
                case IntervalCaptureState.Undefined: break;
                case IntervalCaptureState.WaitingBeforeNextRecording:
                    StartPhotoSeries();
                    break;
                case IntervalCaptureState.RecordingCamera:
                    // For example, a Duration of 60 s with a PhotoInterval of 10 s gives 6. The
                    // first photo is taken when the series starts, and ticks keep shooting until
                    // six RegularInterval photos have been reported. The series is completed on
                    // the tick after that.
                    if (_photosTaken < GetPhotosPerSeries())
                        TakeNextPhoto();
                    else
                        CompletePhotoSeries();
                    break;
            }
        }

        private void StartPhotoSeries()
        {
            _photoSettings = _camera.Settings.PhotoSettings;
            // The count is reset before the first photo, so the PhotoTaken event for that photo
            // counts toward the new series.
            _photosTaken = 0;
            _camera.TakePhoto(Camera.PhotoCaptureReason.RegularInterval);
            _camera.RaiseTakePhotoActionStartedEvent(CreatePhotoActionStartedArgs());
            _photoState = IntervalCaptureState.RecordingCamera;
            _photoTimer.Interval = GetPhotoInterval();
            _photoTimer.Start();
        }

        private Camera.TakePhotoActionStartedEventArgs CreatePhotoActionStartedArgs()
        {
            // The duration is passed as whole seconds, so 90.7 s is reported as 90 s.
            return new Camera.TakePhotoActionStartedEventArgs(
                _photoSettings.PhotoInterval,
                TimeSpan.FromSeconds((int)_photoSettings.Duration.TotalSeconds), 
                Camera.ReasonOfStartingTakePhotoAction.RegularInterval);
        }

        private double GetPhotoInterval()
        {
            return _photoSettings.PhotoInterval.TotalMilliseconds;
        }

        private int GetPhotosPerSeries()
        {
            // Integer truncation: 25 s divided by 10 s is 2.5, which gives 2 photos.
            return (int)(_photoSettings.Duration.TotalMilliseconds / _photoSettings.PhotoInterval.TotalMilliseconds);
        }

        private void TakeNextPhoto()
        {
            _camera.TakePhoto(Camera.PhotoCaptureReason.RegularInterval);
            // Keeps the photo interval set in StartPhotoSeries.
            _photoTimer.Start();
        }

        private void CompletePhotoSeries()
        {
            _camera.RaiseTakePhotoActionCompletedEvent(new Camera.TakePhotoActionCompletedEventArgs(_photosTaken));
            _photoState = IntervalCaptureState.WaitingBeforeNextRecording;
            // Switches the same timer from the photo interval to the pause between series.
            _photoTimer.Interval = GetRegularInterval();
            _photoTimer.Start();
        }

        private void StartEmailAlerts()
        {
            _camera.EmailSent += OnEmailSent;
            _camera.EmailSendingFailed += OnEmailSendingFailed;
            CreateEmailTimer();
            // The first email goes out at once. Later emails are sent only after a sent or failed
            // event restarts the timer, so each one follows the previous result by a regular
            // interval.
            SendEmail();
        }

        private void OnEmailSent(object sender, Camera.NotificationSentEventArgs e)
        {
            ResetEmailTimerInterval();
            _emailTimer.Start();
        }

        private void OnEmailSendingFailed(object sender, Camera.NotificationSendingFailedEventArgs e)
        {
            ResetEmailTimerInterval();
            _emailTimer.Start();
        }

        private void CreateEmailTimer()
        {
            _emailTimer = CreateTimer();
            ResetEmailTimerInterval();
            _emailTimer.Elapsed += OnEmailTimerElapsed;
        }

        private void ResetEmailTimerInterval()
        {
            // Re-read on every result, so a changed regular interval applies to the next email.
            _emailTimer.Interval = GetRegularInterval();
        }

        private void OnEmailTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SendEmail();
        }

        private void SendEmail()
        {
            if (_emailResetRequested)
            {
                // The send that follows runs after the emailer has been destroyed. Clearing the
                // flag limits this to one destroy per request.
                _camera.DestroyEmailer();
                _emailResetRequested = false;
            }
            _camera.SendEmail(Camera.SendEmailReason.RegularInterval, "");
        }

        public void UpdateMonitoringSettings(IMonitoringSettings settings)
        {
            IMonitoringSettings oldSettings = _monitoringSettings;
            _monitoringSettings = settings;
            // The new settings are stored even when they compare equal. As a result, a changed
            // interval with unchanged switches restarts no cycle but still applies when the next
            // pause is scheduled.
            if (((IEquatable<SettingsContract.ISettings>)settings).Equals((SettingsContract.ISettings)oldSettings))
                return;
            // Stopping runs before starting. A cycle is touched only when its switch goes from on
            // to off or from off to on.
            StopDisabledActions(oldSettings, settings);
            StartEnabledActions(oldSettings, settings);
        }

        private void StopDisabledActions(IMonitoringSettings oldSettings, IMonitoringSettings newSettings)
        {
            if (!newSettings.EnableVideoRecording && oldSettings.EnableVideoRecording)
                StopVideoRecording();
            if (!newSettings.EnableTakePhoto && oldSettings.EnableTakePhoto)
                StopTakingPhotos();
            if (!IsEmailAlertEnabled(newSettings.AlertType) && IsEmailAlertEnabled(oldSettings.AlertType))
                StopEmailAlerts();
        }

        private void StartEnabledActions(IMonitoringSettings oldSettings, IMonitoringSettings newSettings)
        {
            if (newSettings.EnableVideoRecording && !oldSettings.EnableVideoRecording)
                StartVideoRecording();
            if (newSettings.EnableTakePhoto && !oldSettings.EnableTakePhoto)
                StartTakingPhotos();
            if (IsEmailAlertEnabled(newSettings.AlertType) && !IsEmailAlertEnabled(oldSettings.AlertType))
                StartEmailAlerts();
        }

        public void Dispose()
        {
            // Unsubscribed first, so a MonitoringStarted event raised during teardown cannot start
            // the cycles again.
            _camera.MonitoringStarted -= OnMonitoringStarted;
            StopAll();
        }

        private void StopAll()
        {
            StopVideoRecording();
            StopTakingPhotos();
            StopEmailAlerts();
        }

        private void StopVideoRecording()
        {
            // The handlers are removed before the stop call, so the DueToStopMonitoring stop
            // cannot schedule another clip.
            _camera.RecordingStopped -= OnRecordingStopped;
            _camera.RecordingCompleted -= OnRecordingCompleted;
            if (_recordingState == IntervalCaptureState.RecordingCamera)
                _camera.StopRecording(Camera.RecordingStopReason.DueToStopMonitoring);
            _recordingState = IntervalCaptureState.Undefined;
            // The timer is null if the cycle never started or was already stopped, so the stop
            // methods can run again, for example Dispose after a cycle was disabled.
            if (_recordingTimer != null)
            {
                _recordingTimer.Elapsed -= OnRecordingTimerElapsed;
                DisposeTimer(ref _recordingTimer);
            }
        }

        private static void DisposeTimer(ref Timer timer)
        {
            timer.Stop();
            timer.Dispose();
            // Passing by ref lets the caller's field be cleared, which the null checks in the stop
            // methods rely on.
            timer = null;
        }

        private void StopTakingPhotos()
        {
            _camera.PhotoTaken -= OnPhotoTaken;
            // A stopped event is raised only for a series in progress with at least one counted
            // photo. Stopping between series reports nothing.
            if (_photoState == IntervalCaptureState.RecordingCamera)
                if (_photosTaken != 0)
                    _camera.RaiseTakePhotoActionStoppedEvent(new Camera.TakePhotoActionStoppedEventArgs(_photosTaken));
            _photoState = IntervalCaptureState.Undefined;
            if (_photoTimer == null)
                return;
            _photoTimer.Elapsed -= OnPhotoTimerElapsed;
            DisposeTimer(ref _photoTimer);
        }

        private void StopEmailAlerts()
        {
            _camera.EmailSent -= OnEmailSent;
            _camera.EmailSendingFailed -= OnEmailSendingFailed;
            if (_emailTimer == null)
                return;
            _emailTimer.Elapsed -= OnEmailTimerElapsed;
            DisposeTimer(ref _emailTimer);
        }

        /// <summary>
        /// Takes effect at the next scheduled send, not immediately.
        /// </summary>
        public void RequestEmailReset()
        {
            _emailResetRequested = true;
        }
    }
}
