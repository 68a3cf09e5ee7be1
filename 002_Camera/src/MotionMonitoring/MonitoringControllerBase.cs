/*
 * Drives what a camera does on motion: video recording, a burst of photos, email and SMS alerts, a
 * sound alarm and launching a program. StartMonitoringCore must run first, since it creates each
 * enabled action's one-shot timer and event subscriptions. Each later StartMonitoring call then
 * fires every enabled action that its gate flag allows. A throttled action clears its gate when it
 * fires, and its timer's elapse sets the gate again. ApplySettings tears actions down or builds
 * them as the enabled set changes, and Dispose stops them all under the same lock.
 */
using System;
using System.IO;
using System.Timers;

using Camera.Settings2;

using SettingsContract;

namespace MotionMonitoring
{
    /// <summary>
    /// Subclasses supply the photo timing, the send and launch steps and frame handling.
    /// StartMonitoring dereferences timers that only the core setup creates.
    /// </summary>
    internal abstract class MonitoringControllerBase : IDisposable
    {
        protected readonly Camera.Camera camera;
        protected readonly Camera.ComponentContracts.IFactory ComponentFactory;
        /// <summary>
        /// The settings the controller acts on. Parts of it are refreshed from camera.Settings when
        /// an action starts, and ApplySettings replaces the whole object.
        /// </summary>
        protected ICameraSettings CurrentSettings;
        private Timer recordingTimer;
        private Timer photoTimer;
        private Timer emailTimer;
        private Timer smsTimer;
        private Timer audioAlarmTimer;
        /// <summary>
        /// Gate for the sound alarm: false while the alarm plays or during the wait between alerts.
        /// </summary>
        private bool canPlayAudioAlarm;
        /// <summary>
        /// Counts PhotoTaken events with reason MotionDetected in the current burst. It is reset to
        /// zero when a burst starts.
        /// </summary>
        private int photosTakenCount;
        /// <summary>
        /// True from a burst's first photo until the photo timer sees the required count, so motion
        /// during a burst does not start another one.
        /// </summary>
        private bool isTakingPhotos;
        /// <summary>
        /// Email gate: false from a send until the email timer elapses.
        /// </summary>
        private bool canSendEmail;
        private bool canSendSms;
        /// <summary>
        /// Serialises ApplySettings, StopMonitoring and ApplyLaunchProgramSettings; the motion and
        /// timer handlers do not take it.
        /// </summary>
        protected readonly object syncLock;
        protected Camera.ComponentContracts.IProgramLauncher programLauncher;
        /// <summary>
        /// Launch gate. It is closed while the program interval timer runs, or after an invalid
        /// executable is reported.
        /// </summary>
        private bool canLaunchProgram;
        private Timer launchProgramTimer;
        /// <summary>
        /// Suppresses repeated failure events for a missing file until a timer elapse or a
        /// successful start clears it.
        /// </summary>
        private bool launchFailureReported;
        /// <summary>
        /// Set by OnEmailSettingsChanged, so the next email send first destroys the camera's
        /// emailer.
        /// </summary>
        private bool emailSettingsChanged;
        private bool smsSettingsChanged;
        /// <summary>
        /// Read once in the constructor; every email timer start uses this value.
        /// </summary>
        protected double EmailIntervalMs;
        protected double SmsIntervalMs;
        /// <summary>
        /// Used both when the photo timer is created and at the start of each burst.
        /// </summary>
        protected abstract double GetPhotoIntervalMs();
        /// <summary>
        /// Compared against photosTakenCount on each photo timer tick.
        /// </summary>
        protected abstract int GetRequiredPhotoCount();
        protected abstract Camera.TakePhotoActionStartedEventArgs CreateTakePhotoStartedArgs();
        public abstract void OnFrameGrabbed(Camera.ComponentContracts.FrameGrabbedEventArgs frameArgs);
        protected abstract void SendEmail();
        protected abstract void SendSms();
        protected abstract void LaunchProgramAsync();
        /// <summary>
        /// Takes the camera's current settings as CurrentSettings and converts the email and SMS
        /// gaps to milliseconds; no timers exist yet.
        /// </summary>
        protected MonitoringControllerBase(Camera.Camera cameraDevice, Camera.ComponentContracts.IFactory factory)
        {
            syncLock = new object();
            camera = cameraDevice;
            ComponentFactory = factory;
            ICameraSettings settings = cameraDevice.Settings;
            CurrentSettings = settings;
            EmailIntervalMs = settings.AlertSettings.EmailSettings.IntervalBetweenConsecutiveEmails.TotalMilliseconds;
            SmsIntervalMs = settings.AlertSettings.SmsSettings.IntervalBetweenConsecutiveSms.TotalMilliseconds;
        }
        /// <summary>
        /// Handles one motion event: recording and photos first, then alerts, the sound alarm and
        /// the program launch, each only if enabled in CurrentSettings.
        /// </summary>
        protected void StartMonitoring()
        {
            if (IsVideoRecordingEnabled()) HandleRecording();
            if (IsTakePhotoEnabled()) HandleTakePhoto();
            HandleAlerts();
            if (IsAudioAlarmEnabled()) HandleAudioAlarm();
            if (IsLaunchProgramEnabled()) HandleLaunchProgram();
        }
        private void HandleRecording()
        {
            // While already recording, only the stop countdown restarts, so recording runs until
            // one full interval after the latest motion; with a 10 s interval and motion at 0 s
            // and 6 s, it stops at 16 s.
            if (camera.IsRecording) RestartRecordingTimer();
            else
            {
                // The recording settings are refreshed before the interval is read, so a changed
                // after-motion duration takes effect with the next recording.
                CurrentSettings.RecordingSettings = camera.Settings.RecordingSettings;
                recordingTimer.Interval = GetRecordingIntervalMs();
                camera.StartRecording(Camera.RecordingStartReason.Explicit);
                recordingTimer.Start();
            }
        }
        private void RestartRecordingTimer()
        {
            recordingTimer.Stop();
            recordingTimer.Start();
        }
        private void HandleTakePhoto()
        {
            // A burst already in progress ignores further motion. The first photo is taken at once
            // and the one-shot timer paces the rest.
            if (isTakingPhotos) return;
            CurrentSettings.PhotoSettings = camera.Settings.PhotoSettings;
            photoTimer.Interval = GetPhotoIntervalMs();
            photosTakenCount = 0;
            isTakingPhotos = true;
            camera.TakePhoto(Camera.PhotoCaptureReason.MotionDetected);
            camera.RaiseTakePhotoActionStartedEvent(CreateTakePhotoStartedArgs());
            photoTimer.Start();
        }
        private void HandleAlerts()
        {
            if (IsEmailAlertEnabled()) HandleEmailAlert();
            if (IsSmsAlertEnabled()) HandleSmsAlert();
        }
        private bool IsEmailAlertEnabled()
        {
            return IncludesEmail(CurrentSettings.MonitoringSettings.AlertType);
        }
        private static bool IncludesEmail(AlertTypes alertType)
        {
            return alertType == AlertTypes.EmailAlert || alertType == AlertTypes.Both;
        }
        private void HandleEmailAlert()
        {
            // Allows at most one email per interval: the gate is cleared after sending and set
            // again when the email timer elapses.
            if (!canSendEmail) return;
            // A settings change flagged since the last send makes the camera drop its emailer once
            // before this send.
            if (emailSettingsChanged)
            {
                camera.DestroyEmailer();
                emailSettingsChanged = false;
            }
            SendEmail();
            canSendEmail = false;
            StartEmailTimer();
        }
        private void StartEmailTimer()
        {
            emailTimer.Interval = EmailIntervalMs;
            emailTimer.Start();
        }
        private bool IsSmsAlertEnabled()
        {
            return IncludesSms(CurrentSettings.MonitoringSettings.AlertType);
        }
        private static bool IncludesSms(AlertTypes alertType)
        {
            return alertType == AlertTypes.SmsAlert || alertType == AlertTypes.Both;
        }
        private void HandleSmsAlert()
        {
            // Same throttling as email, using the SMS gate, timer and notifier.
            if (!canSendSms) return;
            if (smsSettingsChanged)
            {
                camera.DestroySmsNotifier();
                smsSettingsChanged = false;
            }
            SendSms();
            canSendSms = false;
            StartSmsTimer();
        }
        private void StartSmsTimer()
        {
            smsTimer.Interval = SmsIntervalMs;
            smsTimer.Start();
        }
        private bool IsAudioAlarmEnabled()
        {
            return CurrentSettings.MonitoringSettings.EnableAudioAlarm;
        }
        private void HandleAudioAlarm()
        {
            // Skips while an alarm plays or during the wait after one. The AudioAlarmStarted
            // handler clears canPlayAudioAlarm.
            if (camera.IsAudioAlarmRunning) return;
            if (!canPlayAudioAlarm) return;
            // If Equals finds the settings different, they are cloned into CurrentSettings and the
            // wait timer's interval is updated before the alarm starts.
            if (AudioAlarmSettingsChanged()) UpdateAudioAlarmSettings();
            camera.StartAudioAlarm();
        }
        private bool AudioAlarmSettingsChanged()
        {
            return !camera.Settings.AudioAlarmSettings.Equals(CurrentSettings.AudioAlarmSettings);
        }
        private void UpdateAudioAlarmSettings()
        {
            CurrentSettings.AudioAlarmSettings = (IAudioAlarmSettings)camera.Settings.AudioAlarmSettings.Clone();
            audioAlarmTimer.Interval = CurrentSettings.AudioAlarmSettings.IntervalToWaitBetweenSoundAlerts.TotalMilliseconds;
        }
        private void HandleLaunchProgram()
        {
            // The file checks run on every permitted launch. A missing file is reported, and an
            // executable-extension file that PeFileChecker rejects is reported and closes the
            // gate. Otherwise LaunchProgramAsync runs, and without a positive ProgramInterval the
            // gate stays open, so each motion calls it again.
            if (!canLaunchProgram) return;
            if (!File.Exists(CurrentSettings.LaunchProgramSettings.FileFullName))
            {
                ReportProgramFileMissing();
            }
            else if (HasExecutableExtension() && IsNotStandaloneExecutable())
            {
                ReportInvalidExecutable();
            }
            else
            {
                LaunchProgramAsync();
                if (HasProgramInterval()) StartLaunchProgramTimer();
            }
        }
        /// <summary>
        /// Creates the timer lazily. Closing the gate and clearing launchFailureReported here means
        /// the next failure after the interval is reported again.
        /// </summary>
        private void StartLaunchProgramTimer()
        {
            if (launchProgramTimer == null) CreateLaunchProgramTimer();
            launchProgramTimer.Interval = GetProgramIntervalMs();
            launchProgramTimer.Start();
            canLaunchProgram = false;
            launchFailureReported = false;
        }
        private void ReportProgramFileMissing()
        {
            // OnLaunchProgramFailed also sets this flag. Without a program interval the gate stays
            // open, so later motion re-checks the file but raises no events until a start or a
            // timer elapse clears the flag.
            if (launchFailureReported) return;
            launchFailureReported = true;
            Camera.StartingLaunchProgramEventArgs startingLaunchProgramEventArgs = new Camera.StartingLaunchProgramEventArgs(CurrentSettings.LaunchProgramSettings.FileFullName, CurrentSettings.LaunchProgramSettings.Parameters);
            Camera.LaunchProgramFailedEventArgs launchProgramFailedEventArgs = new Camera.LaunchProgramFailedEventArgs(Localization2.StringTable.G74FyjEUog(362), CurrentSettings.LaunchProgramSettings.FileFullName);
            OnStartingLaunchProgram(this, startingLaunchProgramEventArgs);
            OnLaunchProgramFailed(this, launchProgramFailedEventArgs);
            if (HasProgramInterval()) StartLaunchProgramTimer();
        }
        private bool HasExecutableExtension()
        {
            // Path.GetExtension returns null for a null path, and the empty fallback keeps the
            // Equals call from throwing. The target comes from the string table and is compared
            // ignoring case.
            string extension = Path.GetExtension(CurrentSettings.LaunchProgramSettings.FileFullName) ?? string.Empty;
            return extension.Equals(Localization2.StringTable.G74FyjEUog(504), StringComparison.OrdinalIgnoreCase);
        }
        private bool IsNotStandaloneExecutable()
        {
            return !PeFileChecker.IsStandaloneExecutable(CurrentSettings.LaunchProgramSettings.FileFullName);
        }
        private void ReportInvalidExecutable()
        {
            Camera.StartingLaunchProgramEventArgs startingLaunchProgramEventArgs = new Camera.StartingLaunchProgramEventArgs(CurrentSettings.LaunchProgramSettings.FileFullName, CurrentSettings.LaunchProgramSettings.Parameters);
            Camera.LaunchProgramFailedEventArgs launchProgramFailedEventArgs = new Camera.LaunchProgramFailedEventArgs(Localization2.StringTable.G74FyjEUog(516), CurrentSettings.LaunchProgramSettings.FileFullName);
            // The gate closes even without a program interval. An invalid executable is then
            // reported once, and launching stays off until ApplyLaunchProgramSettings or
            // InitLaunchProgram re-arms it.
            canLaunchProgram = false;
            OnStartingLaunchProgram(this, startingLaunchProgramEventArgs);
            OnLaunchProgramFailed(this, launchProgramFailedEventArgs);
            if (HasProgramInterval()) StartLaunchProgramTimer();
        }
        private bool HasProgramInterval()
        {
            // A zero or negative interval means no throttling timer.
            return CurrentSettings.LaunchProgramSettings.ProgramInterval > TimeSpan.Zero;
        }
        /// <summary>
        /// One-time setup for the actions enabled in CurrentSettings: it creates the timers,
        /// subscribes to camera and launcher events and opens the gates.
        /// </summary>
        protected virtual void StartMonitoringCore()
        {
            if (IsVideoRecordingEnabled()) InitRecording();
            if (IsTakePhotoEnabled()) InitTakePhoto();
            InitAlerts();
            if (IsAudioAlarmEnabled()) InitAudioAlarm();
            if (IsLaunchProgramEnabled()) InitLaunchProgram();
        }
        private void OnStartingLaunchProgram(object sender, Camera.StartingLaunchProgramEventArgs e)
        {
            camera.RaiseStartingLaunchProgramEvent(e);
        }
        /// <summary>
        /// A successful start clears the failure flag, so a later failure is reported again.
        /// </summary>
        private void OnLaunchProgramStarted(object sender, EventArgs e)
        {
            launchFailureReported = false;
            camera.RaiseLaunchProgramStartedEvent();
        }
        /// <summary>
        /// Serves both the launcher's events and this controller's own file checks.
        /// </summary>
        private void OnLaunchProgramFailed(object sender, Camera.LaunchProgramFailedEventArgs e)
        {
            launchFailureReported = true;
            camera.RaiseLaunchProgramFailedEvent(e);
        }
        private void CreateLaunchProgramTimer()
        {
            launchProgramTimer = CreateTimer();
            launchProgramTimer.Elapsed += OnLaunchProgramTimerElapsed;
        }
        private double GetProgramIntervalMs()
        {
            return CurrentSettings.LaunchProgramSettings.ProgramInterval.TotalMilliseconds;
        }
        /// <summary>
        /// Reopens the launch gate and allows a fresh failure report.
        /// </summary>
        private void OnLaunchProgramTimerElapsed(object sender, ElapsedEventArgs e)
        {
            canLaunchProgram = true;
            launchFailureReported = false;
        }
        private void InitAudioAlarm()
        {
            SubscribeAudioAlarmEvents();
            // The gate opens at once; the wait timer starts only after an alarm ends.
            canPlayAudioAlarm = true;
            CreateAudioAlarmTimer();
        }
        private void SubscribeAudioAlarmEvents()
        {
            camera.AudioAlarmCompleted += OnAudioAlarmCompleted;
            camera.AudioAlarmStopped += OnAudioAlarmStopped;
            camera.AudioAlarmFailed += OnAudioAlarmFailed;
            camera.AudioAlarmStarted += OnAudioAlarmStarted;
        }
        /// <summary>
        /// After a stop, either a wait period begins or the gate reopens at once, as
        /// IsToWaitBetweenSoundAlerts chooses.
        /// </summary>
        private void OnAudioAlarmStopped(object sender, EventArgs e)
        {
            if (CurrentSettings.AudioAlarmSettings.IsToWaitBetweenSoundAlerts) StartAudioAlarmWait();
            else canPlayAudioAlarm = true;
        }
        private void StartAudioAlarmWait()
        {
            canPlayAudioAlarm = false;
            audioAlarmTimer.Start();
        }
        private void OnAudioAlarmCompleted(object sender, EventArgs e)
        {
            if (CurrentSettings.AudioAlarmSettings.IsToWaitBetweenSoundAlerts) StartAudioAlarmWait();
            else canPlayAudioAlarm = true;
        }
        /// <summary>
        /// A failed alarm reopens the gate with no wait.
        /// </summary>
        private void OnAudioAlarmFailed(object sender, Camera.AudioAlarmFailedEventArgs e)
        {
            canPlayAudioAlarm = true;
        }
        private void OnAudioAlarmStarted(object sender, EventArgs e)
        {
            canPlayAudioAlarm = false;
        }
        private void CreateAudioAlarmTimer()
        {
            audioAlarmTimer = CreateTimer();
            // The interval is read here, and UpdateAudioAlarmSettings reads it again when the
            // settings change.
            audioAlarmTimer.Interval = CurrentSettings.AudioAlarmSettings.IntervalToWaitBetweenSoundAlerts.TotalMilliseconds;
            audioAlarmTimer.Elapsed += OnAudioAlarmTimerElapsed;
        }
        private void OnAudioAlarmTimerElapsed(object sender, ElapsedEventArgs e)
        {
            canPlayAudioAlarm = true;
        }
        private bool IsVideoRecordingEnabled()
        {
            return CurrentSettings.MonitoringSettings.EnableVideoRecording;
        }
        /// <summary>
        /// Called at core start and again from StartEnabledActions; only StopRecordingAction
        /// disposes the timer.
        /// </summary>
        private void InitRecording()
        {
            recordingTimer = CreateTimer();
            recordingTimer.Interval = GetRecordingIntervalMs();
            recordingTimer.Elapsed += OnRecordingTimerElapsed;
        }
        protected static Timer CreateTimer()
        {
            // With AutoReset false, each timer fires once per Start, and every gate relies on
            // that. Elapsed handlers run on thread-pool threads because no SynchronizingObject is
            // set.
            return new Timer { AutoReset = false };
        }
        private double GetRecordingIntervalMs()
        {
            return CurrentSettings.RecordingSettings.AfterMotionDetectedRecordingInterval.TotalMilliseconds;
        }
        /// <summary>
        /// Fires one interval after the last motion seen by HandleRecording.
        /// </summary>
        private void OnRecordingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            camera.StopRecording(Camera.RecordingStopReason.DurationReached);
        }
        private bool IsTakePhotoEnabled()
        {
            return CurrentSettings.MonitoringSettings.EnableTakePhoto;
        }
        private void InitTakePhoto()
        {
            camera.PhotoTaken += OnPhotoTaken;
            CreatePhotoTimer();
        }
        private void OnPhotoTaken(object sender, Camera.PhotoTakenEventArgs e)
        {
            // Only photos with reason MotionDetected count, so other photos do not shorten the
            // burst.
            if (e.PhotoCaptureReason == Camera.PhotoCaptureReason.MotionDetected) photosTakenCount++;
        }
        private void CreatePhotoTimer()
        {
            photoTimer = CreateTimer();
            photoTimer.Interval = GetPhotoIntervalMs();
            photoTimer.Elapsed += OnPhotoTimerElapsed;
        }
        private void OnPhotoTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // With 3 required photos, photos are requested at 0, 1 and 2 intervals, and the tick
            // at 3 raises completion with a count of 3. This holds if each PhotoTaken event
            // arrives before the next tick.
            if (photosTakenCount < GetRequiredPhotoCount()) TakeNextPhoto();
            else
            {
                camera.RaiseTakePhotoActionCompletedEvent(new Camera.TakePhotoActionCompletedEventArgs(photosTakenCount));
                isTakingPhotos = false;
            }
        }
        private void TakeNextPhoto()
        {
            camera.TakePhoto(Camera.PhotoCaptureReason.MotionDetected);
            photoTimer.Start();
        }
        private void InitAlerts()
        {
            if (IsEmailAlertEnabled()) InitEmailAlert();
            if (IsSmsAlertEnabled()) InitSmsAlert();
        }
        private void InitEmailAlert()
        {
            // The gate opens at once, so the first motion sends immediately.
            canSendEmail = true;
            CreateEmailTimer();
        }
        private void CreateEmailTimer()
        {
            emailTimer = CreateTimer();
            emailTimer.Interval = EmailIntervalMs;
            emailTimer.Elapsed += OnEmailTimerElapsed;
        }
        private void OnEmailTimerElapsed(object sender, ElapsedEventArgs e)
        {
            canSendEmail = true;
        }
        private void InitSmsAlert()
        {
            canSendSms = true;
            CreateSmsTimer();
        }
        private void CreateSmsTimer()
        {
            smsTimer = CreateTimer();
            smsTimer.Interval = SmsIntervalMs;
            smsTimer.Elapsed += OnSmsTimerElapsed;
        }
        private void OnSmsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            canSendSms = true;
        }
        private bool IsLaunchProgramEnabled()
        {
            return CurrentSettings.MonitoringSettings.EnableLaunchProgram;
        }
        private void InitLaunchProgram()
        {
            // The launch settings are copied from the camera before the launcher is built from
            // them. The launcher's events are forwarded to the camera's launch events.
            CurrentSettings.LaunchProgramSettings = camera.Settings.LaunchProgramSettings;
            programLauncher = ComponentFactory.CreateProgramLauncher(CurrentSettings.LaunchProgramSettings);
            SubscribeProgramLauncherEvents();
            canLaunchProgram = true;
        }
        private void SubscribeProgramLauncherEvents()
        {
            programLauncher.StartingLaunchProgram += OnStartingLaunchProgram;
            programLauncher.LaunchProgramStarted += OnLaunchProgramStarted;
            programLauncher.LaunchProgramFailed += OnLaunchProgramFailed;
        }
        public virtual void ApplySettings(ICameraSettings settings)
        {
            // CurrentSettings is replaced even when the monitoring flags are equal, so the launch
            // and alarm settings also come from the new object. Disabled actions are torn down
            // before new ones are built.
            lock (syncLock)
            {
                IMonitoringSettings oldMonitoring = CurrentSettings.MonitoringSettings;
                IMonitoringSettings newMonitoring = settings.MonitoringSettings;
                CurrentSettings = settings;
                if (newMonitoring.Equals(oldMonitoring)) return;
                StopDisabledActions(oldMonitoring, newMonitoring);
                StartEnabledActions(oldMonitoring, newMonitoring);
            }
        }
        /// <summary>
        /// An action stops only on a true-to-false change. Email and SMS follow AlertType, where
        /// Both counts for each; changing EmailAlert to SmsAlert stops email here and starts SMS in
        /// StartEnabledActions.
        /// </summary>
        private void StopDisabledActions(IMonitoringSettings oldSettings, IMonitoringSettings newSettings)
        {
            if (oldSettings.EnableAudioAlarm && !newSettings.EnableAudioAlarm) StopAudioAlarmAction();
            if (oldSettings.EnableVideoRecording && !newSettings.EnableVideoRecording) StopRecordingAction();
            if (oldSettings.EnableTakePhoto && !newSettings.EnableTakePhoto) StopTakePhotoAction();
            if (IncludesEmail(oldSettings.AlertType) && !IncludesEmail(newSettings.AlertType)) StopEmailAlert();
            if (IncludesSms(oldSettings.AlertType) && !IncludesSms(newSettings.AlertType)) StopSmsAlert();
            if (oldSettings.EnableLaunchProgram && !newSettings.EnableLaunchProgram) StopLaunchProgram();
        }
        /// <summary>
        /// Only false-to-true changes build an action. Nothing is fired here; the action is only
        /// readied for the next motion.
        /// </summary>
        private void StartEnabledActions(IMonitoringSettings oldSettings, IMonitoringSettings newSettings)
        {
            if (newSettings.EnableVideoRecording && !oldSettings.EnableVideoRecording) InitRecording();
            if (newSettings.EnableTakePhoto && !oldSettings.EnableTakePhoto) InitTakePhoto();
            if (IncludesEmail(newSettings.AlertType) && !IncludesEmail(oldSettings.AlertType)) InitEmailAlert();
            if (IncludesSms(newSettings.AlertType) && !IncludesSms(oldSettings.AlertType)) InitSmsAlert();
            if (newSettings.EnableAudioAlarm && !oldSettings.EnableAudioAlarm) InitAudioAlarm();
            if (newSettings.EnableLaunchProgram && !oldSettings.EnableLaunchProgram) InitLaunchProgram();
        }
        public virtual void Dispose()
        {
            StopMonitoring();
        }
        private void StopMonitoring()
        {
            lock (syncLock)
            {
                // A non-null recording timer marks recording on motion as initialised; stopping it
                // stops the camera's recording, if any, and disposes the timer.
                if (recordingTimer != null) StopRecordingAction();
                // A non-null photo timer marks photos as initialised.
                if (photoTimer != null) StopTakePhotoAction();
                StopAlerts();
                // A non-null alarm timer marks the sound alarm as initialised, whether or not it
                // is playing now.
                if (audioAlarmTimer != null) StopAudioAlarmAction();
                // Launch teardown follows the current enable flag; both disposals tolerate a null
                // timer or launcher.
                if (IsLaunchProgramEnabled()) StopLaunchProgram();
            }
        }
        private void StopRecordingAction()
        {
            // The Elapsed handler is removed before disposal. DisposeTimer nulls the field, so the
            // null checks in StopMonitoring see the action as gone.
            camera.StopRecording(Camera.RecordingStopReason.DueToStopMonitoring);
            recordingTimer.Elapsed -= OnRecordingTimerElapsed;
            DisposeTimer(ref recordingTimer);
        }
        /// <summary>
        /// The timer is taken by ref, so nulling it clears the caller's field, which the null
        /// checks elsewhere treat as the not-initialised marker. Null input is ignored.
        /// </summary>
        protected static void DisposeTimer(ref Timer timer)
        {
            if (timer == null) return;
            timer.Stop();
            timer.Dispose();
            timer = null;
        }
        private void StopTakePhotoAction()
        {
            photoTimer.Elapsed -= OnPhotoTimerElapsed;
            DisposeTimer(ref photoTimer);
            camera.PhotoTaken -= OnPhotoTaken;
            // If a burst is stopped after 2 of 3 photos, a stopped event with 2 is raised; if no
            // burst is running or no photo was counted, nothing is raised.
            if (WasTakingPhotos()) camera.RaiseTakePhotoActionStoppedEvent(new Camera.TakePhotoActionStoppedEventArgs(photosTakenCount));
            isTakingPhotos = false;
        }
        private bool WasTakingPhotos()
        {
            return isTakingPhotos && photosTakenCount != 0;
        }
        private void StopAlerts()
        {
            if (emailTimer != null) StopEmailAlert();
            if (smsTimer != null) StopSmsAlert();
        }
        private void StopEmailAlert()
        {
            emailTimer.Elapsed -= OnEmailTimerElapsed;
            // With the gate closed, no email is sent until InitEmailAlert reopens it.
            canSendEmail = false;
            DisposeTimer(ref emailTimer);
        }
        private void StopSmsAlert()
        {
            smsTimer.Elapsed -= OnSmsTimerElapsed;
            canSendSms = false;
            DisposeTimer(ref smsTimer);
        }
        private void StopAudioAlarmAction()
        {
            UnsubscribeAudioAlarmEvents();
            // The events are unsubscribed first, so any alarm event the camera raises from here on
            // does not reach this controller's handlers.
            camera.StopAudioAlarm();
            audioAlarmTimer.Elapsed -= OnAudioAlarmTimerElapsed;
            DisposeTimer(ref audioAlarmTimer);
        }
        private void UnsubscribeAudioAlarmEvents()
        {
            camera.AudioAlarmCompleted -= OnAudioAlarmCompleted;
            camera.AudioAlarmStopped -= OnAudioAlarmStopped;
            camera.AudioAlarmFailed -= OnAudioAlarmFailed;
            camera.AudioAlarmStarted -= OnAudioAlarmStarted;
        }
        private void StopLaunchProgram()
        {
            DisposeLaunchProgramTimer();
            DisposeProgramLauncher();
        }
        private void DisposeLaunchProgramTimer()
        {
            if (launchProgramTimer == null) return;
            launchProgramTimer.Elapsed -= OnLaunchProgramTimerElapsed;
            DisposeTimer(ref launchProgramTimer);
        }
        private void DisposeProgramLauncher()
        {
            if (programLauncher == null) return;
            UnsubscribeProgramLauncherEvents();
            // After unsubscribing, the launcher is disposed and the field nulled, so a later
            // InitLaunchProgram builds a fresh one.
            programLauncher.Dispose();
            programLauncher = null;
        }
        private void UnsubscribeProgramLauncherEvents()
        {
            programLauncher.StartingLaunchProgram -= OnStartingLaunchProgram;
            programLauncher.LaunchProgramStarted -= OnLaunchProgramStarted;
            programLauncher.LaunchProgramFailed -= OnLaunchProgramFailed;
        }
        public void ApplyLaunchProgramSettings()
        {
            lock (syncLock)
            {
                // Requires InitLaunchProgram to have run, since programLauncher is used here
                // without a null check.
                ILaunchProgramSettings oldSettings = CurrentSettings.LaunchProgramSettings;
                CurrentSettings.LaunchProgramSettings = camera.Settings.LaunchProgramSettings;
                bool wasNotBringToFront = !oldSettings.BringToFrontIfAlreadyRunning;
                bool isBringToFront = CurrentSettings.LaunchProgramSettings.BringToFrontIfAlreadyRunning;
                // string.Equals compares the paths ordinally and with case, so a change only in
                // letter case counts as a changed file.
                bool fileChanged = !oldSettings.FileFullName.Equals(CurrentSettings.LaunchProgramSettings.FileFullName);
                // A launch is re-armed when bring-to-front is switched on or the file path
                // changed.
                if ((wasNotBringToFront && isBringToFront) || fileChanged) canLaunchProgram = true;
                programLauncher.ApplySettings(CurrentSettings.LaunchProgramSettings);
            }
        }
        /// <summary>
        /// Only flags the change; the camera's emailer is dropped at the next permitted email send,
        /// and the passed settings are not used here.
        /// </summary>
        public virtual void OnEmailSettingsChanged(IEmailSettings settings)
        {
            emailSettingsChanged = true;
        }
        /// <summary>
        /// Only flags the change; the camera's SMS notifier is dropped at the next permitted SMS
        /// send.
        /// </summary>
        public virtual void OnSmsSettingsChanged(ISmsSettings settings)
        {
            smsSettingsChanged = true;
        }
    }
}
