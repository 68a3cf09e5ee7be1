/*
 * Wraps one video source and drives everything done with its frames and audio. Start runs a
 * background thread that gets a frame grabber: a webcam grabber, or for an IP camera a JPEG, MJPEG
 * or RTSP grabber built from a working image URL. It then subscribes to the grabber's frame, audio
 * and error events. Each frame is processed under _globalLock in a fixed order: digital PTZ, raw
 * streams, rotation, rotated streams, monitoring, overlays, recording, broadcasting, manual photo
 * and alert sends, processed streams, and finally the single preview stream. Public calls for
 * recording, broadcasting, monitoring, audio and PTZ change flags and components that this
 * pipeline reads, and report each change through the matching event. ApplySettings either restarts
 * capture for critical changes or passes the new values to the components already running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.Drawing;
using DSUtilities.IO;
using DSUtilities.Localization;
using MediaInputDeviceUtilities;
using NAudio.Wave;
using DSUtilities.Net;
using System.IO;
using ImageManager;
using DsServiceController;
using Alerts;
using App.MotionDetection;
using BroadcastingControl;
using CameraAlerts;
using CameraMonitoring;
using LicensePlateMonitoring;
using Recording;
using Cursor = System.Windows.Forms.Cursor;
using System.Windows.Forms;

namespace Camera
{
    public class Camera : ICamera, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Guards frame processing against the start, stop and disposal of the grabber, filters,
        /// recorder, broadcaster, monitors and senders. Many methods take it again while already
        /// holding it, for example StopMonitoring inside CorrectMonitorAndBroadcaster. C# lock is
        /// re-entrant on the same thread, so this nesting is allowed.
        /// </summary>
        private readonly object _globalLock = new object();
        private readonly IFactory _componentFactory;
        /// <summary>
        /// Set by TakePhoto and cleared once the next processed frame is stored. The saved photo is
        /// therefore a frame grabbed after the request, with PTZ, rotation and overlays already
        /// applied.
        /// </summary>
        private bool _takePhoto;
        /// <summary>
        /// Holds the last photo name built without milliseconds. A later photo with the same name
        /// falls back to a millisecond timestamp. Because this field is not updated in that case, a
        /// third photo in the same second also gets milliseconds.
        /// </summary>
        private string _lastPhotoFileName = string.Empty;
        private IFrameGrabber _frameGrabber;
        private BroadcastingController _broadCaster;
        /// <summary>
        /// Overlay and date/time filters are built lazily by ApplyFiltersForFrame. Null means
        /// "rebuild on the next frame", which is how ClearFrameFilters forces new settings or a new
        /// resolution to take effect.
        /// </summary>
        private List<IFrameFilter> _additionalFilters;
        /// <summary>
        /// Null both before first use and when rotation is disabled. In the disabled case
        /// CreateRotationFilterIfNeeded is simply asked again on every frame.
        /// </summary>
        private IFrameFilter _rotationFilter;
        private IAudioPlayer _audioPlayer;
        private MotionDetectionTask _motionDetector;
        private CameraMonitor _regularIntervalMonitor;
        private LicensePlateMonitor _licensePlateMonitor;
        private Thread _captureThread;
        private IImagePersister _imagePersister;
        private PhotoCaptureReason _photoCaptureReason;
        private bool _sendEmail;
        private bool _sendSms;
        private ICameraSettings _settings;
        /// <summary>
        /// Each of the three stream lists has its own lock, so adding a stream from another thread
        /// only waits for that list and not for the whole frame pass.
        /// </summary>
        private readonly object _rawStreamListLock = new object();
        private readonly List<FrameStream> _rawFrameStreams = new List<FrameStream>();
        private readonly object _rotatedStreamListLock = new object();
        private readonly List<FrameStream> _rotatedFrameStreams = new List<FrameStream>();
        private readonly object _processedStreamListLock = new object();
        private readonly List<FrameStream> _processedFrameStreams = new List<FrameStream>();
        /// <summary>
        /// The one preview consumer. It receives the final frame object itself rather than a copy,
        /// and is guarded by _processedStreamListLock together with the processed list.
        /// </summary>
        private FrameStream _previewFrameStream;
        /// <summary>
        /// Reset before each preview hand-off. When it ends up true, the preview stream holds the
        /// frame object, so OnFrameGrabbed must not dispose it.
        /// </summary>
        private bool _shouldUseDeepCopy;
        private IPtzHelper _ptzHelper;
        /// <summary>
        /// Acts as a mutex around _ptzHelper. It starts signalled, and every user waits up to 5 s,
        /// works, then calls Set. An AutoResetEvent lets one waiter through per Set, and a
        /// timed-out wait makes the caller skip its PTZ work.
        /// </summary>
        private readonly AutoResetEvent _ptzResetEvent = new AutoResetEvent(true);
        private CameraRecorder _videoRecorder;
        /// <summary>
        /// Taken when recording starts. RecordingCompleted reports it with the end time when a
        /// recording stops because its duration was reached.
        /// </summary>
        private DateTime _recordingStartTime;
        /// <summary>
        /// Kept from Start until the first frame arrives, because CaptureStarted is only raised
        /// from OnFrameGrabbed.
        /// </summary>
        private CaptureStartReason _captureStartReason;
        /// <summary>
        /// Volatile because the audio sample handler reads IsRecording without taking _globalLock.
        /// </summary>
        private volatile bool _isRecording;
        private ILanguageManager _languageManager;
        /// <summary>
        /// Set by the language event on any thread. It is consumed by the frame handler, which
        /// applies the culture to its own thread, since CurrentCulture is per thread.
        /// </summary>
        private bool _culturalSettingsChanged;
        private IAudioAlarm _audioAlarm;
        private readonly object _audioAlarmLock = new object();
        /// <summary>
        /// Limits AudioAlarmFailed to one report until the alarm starts successfully again or the
        /// alarm player is destroyed.
        /// </summary>
        private bool _alarmFailureMessageSent;
        /// <summary>
        /// True while ApplySettings runs. Frames delivered during that time return before waiting
        /// on _globalLock.
        /// </summary>
        private bool _ignoreAccumulatedFrames;
        /// <summary>
        /// Serializes reconnect handling so two connect notifications cannot run Start at the same
        /// time.
        /// </summary>
        private readonly object _usbUnplugLock = new object();
        private readonly object _audioPlayerLock = new object();
        private EmailAlertSender _emailSender;
        private SmsAlertManager _smsSender;


        #endregion

        #region Public Property Events

        public event EventHandler CaptureStarting;

        public event EventHandler<CaptureStartedEventArgs> CaptureStarted;

        public event EventHandler<CaptureStoppedEventArgs> CaptureStopped;

        public event EventHandler<CaptureFailedEventArgs> CaptureFailed;

        public event EventHandler<BroadcastingStartedEventArgs> BroadcastingStarted;

        public event EventHandler<BroadcastingStoppedEventArgs> BroadcastingStopped;

        public event EventHandler<BroadcastingFailedEventArgs> BroadcastingFailed;

        public event EventHandler<BroadcastingIPAddressChangedEventArgs> BroadcastIpAddressChange;

        public event EventHandler<BroadcastingPortSwitchedEventArgs> BroadcastingPortSwitched;

        public event EventHandler AudioPlaybackStopped;

        public event EventHandler<PlaybackFailedEventArgs> AudioPlaybackFailed;

        public event EventHandler AudioPlaybackStarted;

        public event EventHandler<AudioCapturingFailedEventArgs> AudioCaptureFailed;

        public event EventHandler<PhotoTakenEventArgs> PhotoTaken;

        public event EventHandler<TakePhotoActionStartedEventArgs> TakePhotoActionStarted;

        public event EventHandler<TakePhotoActionCompletedEventArgs> TakePhotoActionCompleted;

        public event EventHandler<TakePhotoActionStoppedEventArgs> TakePhotoActionStopped;

        public event EventHandler<TakePhotoFailedEventArgs> TakePhotoFailed;

        public event EventHandler<RecordingStartedEventArgs> RecordingStarted;

        public event EventHandler<RecordingStoppedEventArgs> RecordingStopped;

        public event EventHandler<RecordingFailedEventArgs> RecordingFailed;

        public event EventHandler<MonitoringStartedEventArgs> MonitoringStarted;

        public event EventHandler<MonitoringStoppedEventArgs> MonitoringStopped;

        public event EventHandler LicensePlateDetectionFailed;

        public event EventHandler<LicensePlateWriteFailedEventArgs> LicensePlateWriteFailed;

        public event EventHandler<NotificationSendingStartedEventArgs> EmailSendingStarted;

        public event EventHandler<NotificationSentEventArgs> EmailSent;

        public event EventHandler<NotificationSendingFailedEventArgs> EmailSendingFailed;

        public event EventHandler<NotificationSendingStoppedEventArgs> EmailNotificationsStopped; 

        public event EventHandler<NotificationSendingStartedEventArgs> SmsSendingStarted;

        public event EventHandler<NotificationSendingStoppedEventArgs> SmsNotificationsStopped;

        public event EventHandler<NotificationSendingFailedEventArgs> SmsSendingFailed;

        public event EventHandler<NotificationSentEventArgs> SmsSent;

        public event EventHandler AudioAlarmStarted;

        public event EventHandler AudioAlarmStopped;

        public event EventHandler AudioAlarmCompleted;

        public event EventHandler<AudioAlarmFailedEventArgs> AudioAlarmFailed;

        public event EventHandler<StartingLaunchProgramEventArgs> StartingLaunchProgram;

        public event EventHandler LaunchProgramStarted;

        public event EventHandler<LicensePlateDetectedEventArgs> LicensePlateDetected;

        public event EventHandler<LaunchProgramFailedEventArgs> LaunchProgramFailed;

        public event EventHandler<MotionDetectedEventArgs> MotionDetected;

        public event EventHandler<RecordingCompletedEventArgs> RecordingCompleted;

        #endregion

        #region Public Properties

        /// <summary>
        /// Size of the last processed frame. It is Size.Empty before the first frame and after a
        /// critical settings change, and HasResolutionChanged treats Empty as "no change".
        /// </summary>
        public Size CurrentResolution { get; private set; }

        /// <summary>
        /// True from construction until the first frame raises CaptureStarted. It is not set back
        /// to true by later restarts.
        /// </summary>
        public bool IsConnectingFirstTime { get; private set; }

        public AudioCaptureState AudioCaptureStatus
        {
            get
            {
                // Locked because the grabber can be destroyed on another thread between the null
                // check and the property read.
                lock (_globalLock)
                {
                    if (_frameGrabber == null) return AudioCaptureState.Idle;

                    return _frameGrabber.AudioCaptureState;
                }
            }
        }

        public CaptureState CaptureStatus { get; private set; }

        public BroadcastingState BroadcastingStatus { get; private set; }

        public bool IsRecording
        {
            get { return _isRecording; }
            private set { _isRecording = value; }
        }

        public bool IsMonitoring { get; private set; }

        public string BroadcastUrl
        {
            get
            {
                if (BroadcastingStatus == BroadcastingState.Broadcasting)
                {
                    return String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}",
                        _settings.BroadcastingSettings.BroadcastingIpAddress,
                        _settings.BroadcastingSettings.Port);
                }

                return null;
            }
        }

        /// <summary>
        /// Both accessors clone. Callers cannot change the camera through a returned object, and
        /// later edits to a passed-in object do not reach it. Internal code that reads Settings
        /// also gets a fresh clone on each read, while _settings is the live copy.
        /// </summary>
        public ICameraSettings Settings
        {
            get
            {
                return (ICameraSettings) _settings.Clone();
            }

            set
            {
                _settings = (ICameraSettings) value.Clone();
            }
        }

        public bool SupportsTilt
        {
            get
            {
                // Waits up to 5 s for the PTZ helper. False can mean that the helper was busy, not
                // only that tilt is unsupported. SupportsPan, SupportsZoom and SupportsReset
                // follow the same pattern.
                if (_ptzResetEvent.WaitOne(5000, true))
                {
                    var supportsTilt = _ptzHelper.SupportsTilt;
                    _ptzResetEvent.Set();
                    return supportsTilt;
                }
                return false;
            }
        }

        public bool SupportsPan
        {
            get
            {
                if (_ptzResetEvent.WaitOne(5000, true))
                {
                    var supportsPan = _ptzHelper.SupportsPan;
                    _ptzResetEvent.Set();
                    return supportsPan;
                }
                return false;
            }
        }

        public bool SupportsZoom
        {
            get
            {
                if (_ptzResetEvent.WaitOne(5000, true))
                {
                    var supportsZoom = _ptzHelper.SupportsZoom;
                    _ptzResetEvent.Set();
                    return supportsZoom;
                }
                return false;
            }
        }

        public bool SupportsReset
        {
            get
            {
                if (_ptzResetEvent.WaitOne(5000, true))
                {
                    var supportsReset = _ptzHelper.SupportsReset;
                    _ptzResetEvent.Set();
                    return supportsReset;
                }
                return false;
            }
        }

        public bool IsAudioAlarmRunning { get; private set; }

        public RecordingState RecordingStatus
        {
            get { return IsRecording ? RecordingState.Recording : RecordingState.NotRecording; }
        }

        public MonitoringState MonitoringStatus
        {
            get { return IsMonitoring ? MonitoringState.Monitoring : MonitoringState.NotMonitoring; }
        }

        public CaptureFailureReason CaptureFailureReason { get; private set; }

        public BroadcastInfo BroadcastInfo
        {
            // A new BroadcastInfo is built on each read, and is null when BroadcastUrl is null.
            get { return BroadcastUrl == null ? null : new BroadcastInfo(BroadcastUrl); }
        }

        public bool IsAudioPlaybackEnabled { get; private set; }

        public AudioFormat AudioFormat
        {
            get
            {
                // Without a grabber a default AudioFormat is returned rather than null.
                return _frameGrabber == null ? new AudioFormat() : _frameGrabber.AudioFormat;
            }
        }
        #endregion

        #region Constructor

        public Camera(ICameraSettings camSettings, IFactory componentFactory)
        {
            // The setter clones into _settings. It must run first because the settings upgrade and
            // Initialize both read _settings.
            Settings = camSettings;
            _componentFactory = componentFactory;
            UpgradeRecordingSettings(_settings);
            Initialize();
            // Set after Initialize, so it stays true until CaptureStarted clears it on the first
            // frame.
            IsConnectingFirstTime = true;
        }

        #endregion

        #region Private Methods

        private static void UpgradeRecordingSettings(ICameraSettings settings)
        {
            var recordingSettings = settings.RecordingSettings;

            // Bitrates below 500 are replaced through RecordingBitRateMapper.MapToCurrentBitrate.
            // Values of 500 and above are kept. The change is written into the live _settings
            // object passed in.
            if (recordingSettings.Bitrate < 500)
            {
                var bitrateMapper = new RecordingBitRateMapper();
                recordingSettings.Bitrate = bitrateMapper.MapToCurrentBitrate(recordingSettings.Bitrate);
            }
        }

        private void Initialize()
        {
            // The PTZ helper is created here so it exists before any PTZ call or frame uses it.
            // USB plug events are only watched for webcam settings.
            SetupLanguageChangeTracker();
            SetUpPanTilt();
            if (IsUsbSettings()) ListenForUsbUnplugged();
        }


        private void SetupLanguageChangeTracker()
        {
            _languageManager = LanguageManager.Instance;
            _languageManager.LanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            _culturalSettingsChanged = true;
        }

        private void SetUpPanTilt()
        {
            // The helper gets the configured rotation angle only when rotation is enabled, and 0
            // otherwise.
            var translatedAngle = Settings.FilterSettings.RotationSettings.EnableRotation
                ? Settings.FilterSettings.RotationSettings.RotationAngle
                : 0;

            // If another PTZ user holds the event for 5 s, the existing helper is left in place
            // unchanged.
            if (!_ptzResetEvent.WaitOne(5000, true)) return;

            DisposePtzHelper();

            _ptzHelper = _componentFactory.CreatePtzHelper(Settings.CaptureSettings, translatedAngle);

            _ptzResetEvent.Set();
        }

        private void DisposePtzHelper()
        {
            if (_ptzHelper == null) return;
            // Disposal is locked so a frame in progress under _globalLock does not see a
            // half-disposed helper.
            lock (_globalLock)
            {
                _ptzHelper.Dispose();
                _ptzHelper = null;
            }
        }

        private bool IsUsbSettings()
        {
            // Webcam capture settings are what this class treats as USB. Every other capture type
            // counts as non-USB.
            return _settings.CaptureSettings is IWebcamCaptureSettings;
        }

        private void ListenForUsbUnplugged()
        {
            // Subscribes on the shared device monitor. Dispose and a switch from webcam to IP
            // settings remove both handlers again.
            MediaInputDeviceMonitor.Instance.VideoInputDeviceConnected += OnUsbConnected;
            MediaInputDeviceMonitor.Instance.VideoInputDeviceDisconnected += OnUsbDisconnected;
        }

        private void OnUsbConnected(object sender, DeviceConnectionStatusChangedEventArgs e)
        {
            lock (_usbUnplugLock)
            {
                // A reconnect of the configured device restarts capture. Start returns at once if
                // the camera is already Starting, Started or Stopping.
                if (IsIncomingDeviceCameraDevice(e.MediaInputDevice.Moniker)) Start(CaptureStartReason.UsbCameraPlugged);
            }
        }

        private bool IsIncomingDeviceCameraDevice(string moniker)
        {
            var usbSettings = (IWebcamCaptureSettings) _settings.CaptureSettings;
            // Exact, case-sensitive comparison of the device moniker with the configured one.
            return String.CompareOrdinal(moniker, usbSettings.VideoDeviceMoniker) == 0;
        }

        private void OnUsbDisconnected(object sender, DeviceConnectionStatusChangedEventArgs e)
        {
            // Unplug notices for other devices are ignored.
            if (!IsIncomingDeviceCameraDevice(e.MediaInputDevice.Moniker)) return;

            // Audio and filters are released before the grabber, and the grabber is destroyed
            // under _globalLock so no frame pass is mid-way through it.
            StopAudioPlayback();
            ClearFrameFilters();

            lock (_globalLock)
            {
                DestroyFrameGrabber();
            }

            // While monitoring, the configured alert channels report the unplug before
            // CaptureFailed is raised.
            if (IsMonitoring) RaiseCorrespondingMonitoringFailureEventBasedOnAlert(CaptureFailureReason.CameraUnplugged);

            // Sets CaptureStatus to Failed rather than Stopped. Failed is not one of the states
            // that block Start, so OnUsbConnected can restart capture when the device returns.
            RaiseCaptureFailEvent(CaptureFailureReason.CameraUnplugged, "Cannot use Camera...it is not plugged in.");
        }

        private void RaiseCorrespondingMonitoringFailureEventBasedOnAlert(CaptureFailureReason captureFailureReason)
        {
            // Only EmailAlert, SmsAlert and Both send anything. Any other alert type sends
            // nothing.
            switch (Settings.MonitoringSettings.AlertType)
            {
                case AlertTypes.EmailAlert:
                    SendEmailForFailure(captureFailureReason);
                    break;

                case AlertTypes.SmsAlert:
                    SendSmsForFailure(captureFailureReason);
                    break;

                case AlertTypes.Both:
                    SendEmailForFailure(captureFailureReason);
                    SendSmsForFailure(captureFailureReason);
                    break;
            }
        }

        private void SendSmsForFailure(CaptureFailureReason captureFailureReason)
        {
            // The selected language is applied to the calling thread before the message is built.
            SetupCulturalSettings();

            // SMS failure messages are sent through the emailer object created by the factory.
            // Failure reasons other than unplug and connection failure send nothing.
            var emailer = _componentFactory.CreateEmailer(Settings);
            switch (captureFailureReason)
            {
                case CaptureFailureReason.CameraUnplugged:
                    emailer.SendSmsForCameraUnplugged();
                    break;

                case CaptureFailureReason.ConnectionFailed:
                    emailer.SendSmsForPreviewFailure();
                    break;
            }
        }

        private void OnFrameGrabbed(object sender, FrameGrabbedEventArgs e)
        {
            // Checked before taking the lock, so frames arriving during ApplySettings are dropped
            // instead of blocking.
            if (_ignoreAccumulatedFrames) return;

            lock (_globalLock)
            {
                // Frames that arrive after Stop has begun are dropped. They are also not disposed
                // here.
                if (CaptureStatus == CaptureState.Stopping || CaptureStatus == CaptureState.Stopped) return;

                // The culture is applied on the thread that delivers frames, because thread
                // culture does not cross threads. The flag is cleared only after it has been
                // applied.
                if (_culturalSettingsChanged)
                {
                    SetupCulturalSettings();
                    _culturalSettingsChanged = false;
                }

                // For example, if 640x480 frames switch to 1280x720, the filters are cleared and
                // monitoring, recording and broadcasting are restarted for the new size. The
                // merged overlay bitmap, for one, is sized from CurrentResolution.
                if (HasResolutionChanged(e.Frame.Size))
                {
                    CurrentResolution = e.Frame.Size;
                    ClearFrameFilters();
                    CorrectMonitorAndBroadcaster();
                }

                // The first frame after Start is what moves the state to Started and raises
                // CaptureStarted with the stored start reason.
                RaiseCaptureStartedIfNeeded();

                // PTZ can swap e.Frame, so every later step works on the zoomed frame.
                ApplyDigitalPtzZoomToFrameForPreviewAndRecording(e);

                // Stored after PTZ, so filters built later in this pass, such as the merged
                // overlay, use this size. It is never Empty by then.
                CurrentResolution = e.Frame.Size;

                // Disposed consumers are pruned before delivery so they receive no further copies.
                RemoveRawFrameStreamsThatHaveInvalidatedSinks();

                // Raw streams get copies taken before rotation and overlays.
                SendImageToRawStreams(e.Frame);

                // Rotation changes the frame in place, before the rotated streams and all later
                // consumers see it.
                ApplyRotationFilter(e);

                SendImageToRotatedStreams(e.Frame);

                // Monitoring, overlays, recording, broadcasting, manual photos and alerts all run
                // in this step.
                ProcessFrameForConsumers(e);

                // Processed streams get copies that include the overlays.
                SendImageToProcessedStream(e.Frame);

                // Reset each frame so a preview hand-off from an earlier frame does not keep this
                // frame alive.
                _shouldUseDeepCopy = false;

                PassGeneratedFrameToBroadcaster(e.Frame);

                // The frame is disposed unless the preview stream now holds it.
                if (!_shouldUseDeepCopy) e.Frame.Dispose();
            }
        }

        private void CorrectMonitorAndBroadcaster()
        {
            lock (_globalLock)
            {
                // The states are read before stopping, because the stop methods clear the flags
                // that decide what to restart.
                var isMonitoringStarted = IsMonitoring;
                var isRecordingStarted = IsRecording;
                var isBroadCastStreamCreated = IsBroadcasting();

                StopProcessingForResolutionChange(isMonitoringStarted, isRecordingStarted, isBroadCastStreamCreated);

                StartProcessingForResolutionChange(isMonitoringStarted, isRecordingStarted, isBroadCastStreamCreated);
            }
        }

        private void StopProcessingForResolutionChange(bool isMonitoringStarted, bool isRecordingStarted, bool isBroadCastStreamCreated)
        {
            // With monitoring active, recording is neither stopped nor restarted here, because
            // only one of the two branches runs.
            if (isMonitoringStarted) StopMonitoring(MonitoringStopReason.ResolutionChange);
            else if (isRecordingStarted) StopRecording(RecordingStopReason.ResolutionChange);

            if (isBroadCastStreamCreated) StopBroadcasting(ReasonForStoppingBroadcasting.VideoResolutionChanged);
        }

        private void StartProcessingForResolutionChange(bool isMonitoringStarted, bool isRecordingStarted, bool isBroadCastStreamCreated)
        {
            if (isMonitoringStarted) StartMonitoring(MonitoringStartReason.ResolutionChange);
            else if (isRecordingStarted) StartRecording(RecordingStartReason.ResolutionChanged);

            if (isBroadCastStreamCreated) StartBroadcasting(ReasonForStartingBroadcasting.VideoResolutionChanged);
        }

        private bool HasResolutionChanged(Size size)
        {
            // For example, Empty compared with 640x480 gives false, so the first frame after a
            // reset never counts as a change. 640x480 compared with 800x600 gives true.
            return !CurrentResolution.IsEmpty && !CurrentResolution.Equals(size);
        }

        private void SetupCulturalSettings()
        {
            // Both the formatting culture and the UI culture of the calling thread take the
            // language manager's culture.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = _languageManager
                .GetCurrentCultureInfo();
        }

        private void RaiseCaptureStartedIfNeeded()
        {
            // Called on every frame, but only the first frame after a start changes the state.
            if (CaptureStatus != CaptureState.Started) RaiseCaptureStartedEvent();
        }

        private void RaiseCaptureStartedEvent()
        {
            // The state is set before the event, so handlers already see Started.
            IsConnectingFirstTime = false;
            CaptureStatus = CaptureState.Started;

            if (CaptureStarted != null) CaptureStarted(this, new CaptureStartedEventArgs(_captureStartReason));
        }

        private void ProcessFrameForConsumers(FrameGrabbedEventArgs e)
        {
            // Monitoring sees the rotated frame before overlays are drawn, so labels and the date
            // are not part of what it analyses.
            ProcessFrameForMonitoring(e);

            // The filters draw in place. Recording, broadcasting, photos and emails after this
            // point all get the overlaid frame.
            ApplyFiltersForFrame(e.Frame);

            ProcessFrameForRecording(e);

            ProcessFrameForBroadcasting(e);

            TakePhotoManually(e.Frame);

            SendEmailManuallyIfNeeded(e);
        }

        private void ApplyRotationFilter(FrameGrabbedEventArgs e)
        {
            // Rotation disabled yields null, so this creation check repeats on every frame until
            // settings enable rotation.
            if (_rotationFilter == null) _rotationFilter = CreateRotationFilterIfNeeded();

            if (_rotationFilter != null) _rotationFilter.Apply(e.Frame);
        }

        private IFrameFilter CreateRotationFilterIfNeeded()
        {
            var filterSettings = Settings.FilterSettings;

            // A missing RotationSettings object is treated the same as rotation disabled.
            return filterSettings.RotationSettings != null && IsRotationEnabled(filterSettings) ? CreateRotationFilter() : null;
        }

        private static bool IsRotationEnabled(IFilterSettings filterSettings)
        {
            return filterSettings.RotationSettings.EnableRotation;
        }

        private IFrameFilter CreateRotationFilter()
        {
            return _componentFactory.CreateRotationFilter(GetRotationAngle());
        }

        private int GetRotationAngle()
        {
            return Settings.FilterSettings.RotationSettings.RotationAngle;
        }

        private void SendImageToProcessedStream(Image image)
        {
            lock (_processedStreamListLock)
            {
                foreach (var frameStream in _processedFrameStreams) 
                {
                    // Each stream gets its own deep copy, so consumers never share a bitmap with
                    // each other or with the pipeline.
                    if (!frameStream.IsDisposed) frameStream.HandleFrame(CloneImage(image));
                }
            }
        }

        private static Image CloneImage(Image image)
        {
            // The cast requires frames to be Bitmap instances.
            return ImageUtilities.CreateDeepCopy((Bitmap)image);
        }

        private void PassGeneratedFrameToBroadcaster(Image finalizedImage)
        {
            lock (_processedStreamListLock)
            {
                // The preview stream takes the frame object itself, with no copy. The flag then
                // tells OnFrameGrabbed to skip disposal.
                if (_previewFrameStream != null)
                {
                    if (!_previewFrameStream.IsDisposed)
                    {
                        _previewFrameStream.HandleFrame(finalizedImage);
                        _shouldUseDeepCopy = true;
                    }
                }
            }
        }

        private void SendImageToRotatedStreams(Image image)
        {
            lock (_rotatedStreamListLock)
            {
                foreach (var frameStream in _rotatedFrameStreams)
                {
                    if (!frameStream.IsDisposed) frameStream.HandleFrame(CloneImage(image));
                }
            }
        }

        private void SendImageToRawStreams(Image image)
        {
            lock (_rawStreamListLock)
            {
                foreach (var frameStream in _rawFrameStreams) 
                {
                    if (!frameStream.IsDisposed) frameStream.HandleFrame(CloneImage(image));
                }
            }
        }

        private void RemoveRawFrameStreamsThatHaveInvalidatedSinks()
        {
            lock (_rawStreamListLock)
            {
                // Streams their consumers have disposed are removed from each list under that
                // list's lock.
                _rawFrameStreams.RemoveAll((fs) => fs.IsDisposed);
            }

            lock (_rotatedStreamListLock)
            {
                _rotatedFrameStreams.RemoveAll((fs) => fs.IsDisposed);
            }

            lock (_processedStreamListLock)
            {
                _processedFrameStreams.RemoveAll((fs) => fs.IsDisposed);

                if (_previewFrameStream != null)
                {
                    // A disposed preview stream is dropped, which lets CreatePreviewFrameStream
                    // accept a new one.
                    if (_previewFrameStream.IsDisposed) _previewFrameStream = null;
                }
            }
        }

        /// <summary>
        /// The PTZ helper may replace the image through the ref argument; the replacement then
        /// becomes e.Frame and the original frame is released. The step is skipped if the helper
        /// is busy for 5 s.
        /// </summary>
        private void ApplyDigitalPtzZoomToFrameForPreviewAndRecording(FrameGrabbedEventArgs e)
        {
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            var tmpImage = e.Frame;
            _ptzHelper.ApplyDigitalPtzToImage(ref tmpImage);
            _ptzResetEvent.Set();
            // Reference comparison: the same object means the helper worked in place or did
            // nothing, so nothing needs disposing.
            if (tmpImage == e.Frame) return;
            e.Frame.Dispose();
            e.Frame = tmpImage;
        }

        private void ApplyFiltersForFrame(Image image)
        {
            // Built lazily on the first frame after construction or after ClearFrameFilters.
            if (_additionalFilters == null) _additionalFilters = BuildFrameFilters();

            foreach (var filter in _additionalFilters) filter.Apply(image);
        }

        private List<IFrameFilter> BuildFrameFilters()
        {
            var frameFilters = new List<IFrameFilter>();

            // Label overlays are added before the date/time filter, so the date is drawn after and
            // over them.
            AddOverlayFiltersWithCorrectOrder(frameFilters);

            AddDateTimeFilterIfNeeded(frameFilters);

            return frameFilters;
        }

        private void AddOverlayFiltersWithCorrectOrder(ICollection<IFrameFilter> frameFilters)
        {
            var orderedLabels = GetOrderedLabels();

            // No enabled labels adds no overlay. One label is used directly, and two or more are
            // flattened into a single image filter.
            if (!orderedLabels.Any()) return;

            if (orderedLabels.Count == 1) frameFilters.Add(orderedLabels.First());

            else frameFilters.Add(GetMergedFilter(orderedLabels));
        }

        private List<IFrameFilter> GetOrderedLabels()
        {
            var labelFilters = new List<IFrameFilter>();
            // Descending level order draws higher levels first and lower levels over them. For
            // example, levels 3 and 1 draw level 3, then level 1 on top.
            var labels = GetAllLabelSettingsDescendingByLevel();

            foreach (var label in labels)
            {
                // Labels that are neither image nor text settings are skipped.
                if (label is IImageLabelSettings) AddImageFilterIfEnabled(label, labelFilters);

                else if (label is ITextLabelSettings) AddTextFilterIfEnabled(label, labelFilters);
            }

            return labelFilters;
        }

        private IEnumerable<IOrderable> GetAllLabelSettingsDescendingByLevel()
        {
            // Text and image labels are combined with Union, which also drops duplicates by
            // equality, before sorting.
            return Settings.FilterSettings.TextLabels.Union<IOrderable>(Settings.FilterSettings.ImageLabels).OrderByDescending(label => label.Level);
        }

        private void AddImageFilterIfEnabled(IOrderable label, List<IFrameFilter> labelFilters)
        {
            var imageOverlaySettings = (IImageLabelSettings) label;
            if (imageOverlaySettings.Enabled) labelFilters.Add(_componentFactory.CreateImageOverlayFilter(imageOverlaySettings));
        }

        private void AddTextFilterIfEnabled(IOrderable label, List<IFrameFilter> labelFilters)
        {
            var textOverlaySettings = (ITextLabelSettings) label;
            if (textOverlaySettings.Enabled) labelFilters.Add(_componentFactory.CreateTextOverlayFilter(textOverlaySettings));
        }

        private IFrameFilter GetMergedFilter(List<IFrameFilter> orderedLabels)
        {
            // A blank bitmap the size of the current frame receives every label in order. Each
            // label filter is disposed once drawn, and the bitmap becomes the image of one overlay
            // filter. This avoids running several filters on every frame.
            var tempImage = new Bitmap(CurrentResolution.Width, CurrentResolution.Height);
            
            foreach (var filter in orderedLabels) 
            {
                filter.Apply(tempImage);
                
                filter.Dispose();
            }

            var imageOverlaySettings = CreateImageOverlaySettings(tempImage);

            return _componentFactory.CreateImageOverlayFilter(imageOverlaySettings);
        }

        private static ImageLabelSettings CreateImageOverlaySettings(Image tempImage)
        {
            return new ImageLabelSettings { Image = tempImage, Width = 100, Height = 100 };
        }

        private void AddDateTimeFilterIfNeeded(ICollection<IFrameFilter> frameFilters)
        {
            var filterSettings = Settings.FilterSettings;
            // The date/time overlay is added only when its settings exist and are enabled.
            if (filterSettings.DateTimeLabel != null && filterSettings.DateTimeLabel.Enabled)
                frameFilters.Add(_componentFactory.CreateDateTimeOverlayFilter(filterSettings.DateTimeLabel));
        }

        private void InitializeFrameGrabber(IFrameGrabber frameGrabber)
        {
            // Handlers are attached once per grabber. DestroyFrameGrabberEvents removes the same
            // four handlers.
            frameGrabber.FrameGrabbed += OnFrameGrabbed;
            frameGrabber.AudioSampleGrabbed += OnAudioSampleGrabbed;
            frameGrabber.FrameGrabbingError += OnFrameGrabbingError;
            frameGrabber.AudioCaptureFailed += OnAudioCaptureFailed;
        }

        private void OnAudioCaptureFailed(object sender, AudioCapturingFailedEventArgs e)
        {
            // The old value is kept so AudioCaptureFailed is only raised when playback had been
            // on. The recorder is told about the failure either way.
            var isPlaybackEnabled = IsAudioPlaybackEnabled;

            IsAudioPlaybackEnabled = false;

            DisposeAudioPlayer();

            if (_videoRecorder != null) _videoRecorder.OnAudioCaptureFailed();

            if (isPlaybackEnabled) RaiseAudioCaptureFailedEvent(e);
        }

        private void RaiseAudioCaptureFailedEvent(AudioCapturingFailedEventArgs e)
        {
            if (AudioCaptureFailed != null) AudioCaptureFailed(this, e);
        }

        private void ProcessFrameForMonitoring(FrameGrabbedEventArgs frameGrabbedEventArgs)
        {
            if (IsMonitoring)
            {
                // Only one monitor gets the frame, chosen by the monitoring type. Regular-interval
                // monitoring gets no frames here.
                if (ShouldPerformMotionDetection()) _motionDetector.OnFrameGrabbed(frameGrabbedEventArgs);

                else if (ShouldPerformLicensePlateDetection()) _licensePlateMonitor.OnFrameGrabbed(frameGrabbedEventArgs);
            }
        }

        private bool ShouldPerformMotionDetection()
        {
            return Settings.MonitoringSettings.MonitoringType == MonitoringType.MotionDetection;
        }

        private bool ShouldPerformLicensePlateDetection()
        {
            return Settings.MonitoringSettings.MonitoringType == MonitoringType.LicensePlateDetection;
        }

        private void ProcessFrameForRecording(FrameGrabbedEventArgs frameGrabbedEventArgs)
        {
            // The recorder receives the overlaid frame after monitoring has seen it.
            if (IsRecording) _videoRecorder.OnFrameGrabbed(frameGrabbedEventArgs);
        }

        private void ProcessFrameForBroadcasting(FrameGrabbedEventArgs frameGrabbedEventArgs)
        {
            // Broadcast frames include rotation and overlays.
            if (IsBroadcasting()) _broadCaster.BroadcastFrame(frameGrabbedEventArgs.Frame);
        }

        private bool IsBroadcasting()
        {
            return BroadcastingStatus == BroadcastingState.Broadcasting;
        }

        private void StoreFrameToDisk(Image image)
        {
            try
            {
                // The path is built first, and the persister is created or updated before saving.
                // Only SavePhotoFailedException becomes TakePhotoFailed. Other exceptions
                // propagate into the frame handler.
                var fileName = BuildPaths();
                SetupImagePersister();
                _imagePersister.Save(image, fileName);

                RaisePhotoTakenEvent(new PhotoTakenEventArgs(fileName, _photoCaptureReason));
            }
            catch (SavePhotoFailedException exception)
            {
                var takePhotoFailedEventArgs = new TakePhotoFailedEventArgs(exception.SavePhotoFailureReason);

                RaiseTakePhotoFailedEvent(takePhotoFailedEventArgs);
            }
        }

        /// <summary>
        /// For example, prefix "Door" gives "Door yyyy-MM-dd-HH-mm-ss.jpg". Later photos in the
        /// same second get "-fff" milliseconds appended to the timestamp.
        /// </summary>
        private string BuildPaths()
        {
            var fileName = BuildFileName();

            // If the plain name repeats, a millisecond name is used for this photo instead.
            if (_lastPhotoFileName.Equals(fileName)) fileName = BuildFileNameWithMilliSeconds();
            else _lastPhotoFileName = fileName;

            return Path.Combine(Settings.RecordingFolder, fileName);
        }

        private string BuildFileName()
        {
            var timeStamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            return string.Format("{0} {1}.jpg",
            Settings.PhotoSettings.FileNamePrefix,
            timeStamp);
        }

        private string BuildFileNameWithMilliSeconds()
        {
            var timeStampSubPart = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

            return string.Format("{0} {1}.jpg",
                Settings.PhotoSettings.FileNamePrefix,
                timeStampSubPart);
        }

        /// <summary>
        /// Created once; the JPEG quality is read for every photo.
        /// </summary>
        private void SetupImagePersister()
        {
            if (_imagePersister == null) _imagePersister = ImageManager.Factory.Instance.CreateImagePersister();

            _imagePersister.Quality = Settings.PhotoSettings.JpegQuality;
        }

        private void RaisePhotoTakenEvent(PhotoTakenEventArgs photoTakenEventArgs)
        {
            if (PhotoTaken != null) PhotoTaken(this, photoTakenEventArgs);
        }

        private void RaiseTakePhotoFailedEvent(TakePhotoFailedEventArgs takePhotoFailedEventArgs)
        {
            if (TakePhotoFailed != null) TakePhotoFailed(this, takePhotoFailedEventArgs);
        }

        private void TakePhotoManually(Image image)
        {
            // The flag is cleared after the attempt whether saving succeeded or not, so a failed
            // photo is not retried on the next frame.
            if (!_takePhoto) return;

            StoreFrameToDisk(image);
            _takePhoto = false;
        }

        private void SendEmailManuallyIfNeeded(FrameGrabbedEventArgs frameGrabbedEventArgs)
        {
            // Each send runs at most once per request, on the next processed frame. The flag is
            // cleared after the send call.
            if (_sendEmail)
            {
                CreateAndSendEmailManually(frameGrabbedEventArgs);
                _sendEmail = false;
            }

            if (_sendSms)
            {
                CreateAndSendSmsManually();
                _sendSms = false;
            }
        }

        private void CreateAndSendEmailManually(FrameGrabbedEventArgs frameGrabbedEventArgs)
        {
            // The email gets the current overlaid frame.
            _emailSender.Send(frameGrabbedEventArgs.Frame);
        }

        private void CreateAndSendSmsManually()
        {
            _smsSender.SendAlert();
        }

        public void TakePhoto(PhotoCaptureReason reason)
        {
            // The reason is stored before the flag, so the frame that takes the photo reports the
            // right reason.
            _photoCaptureReason = reason;
            _takePhoto = true;
        }

        public void SendEmail(SendEmailReason reason, string dynamicEmailText = "")
        {
            // The sender is created once and reused until StopMonitoring or DestroyEmailer
            // destroys it. A second request before the next frame replaces the text and reason of
            // the first, and only one email goes out.
            lock (_globalLock)
            {
                if (_emailSender == null)
                {
                    _emailSender = new EmailAlertSender(_componentFactory, Settings);
                    AttachEventsToEmailSender();
                }

                _emailSender.DynamicText = dynamicEmailText;
                _emailSender._sendEmailReason = reason;
                _sendEmail = true;
            }
        }

        private void AttachEventsToEmailSender()
        {
            _emailSender.NotificationSendingStarted += OnEmailSendingStarted;
            _emailSender.NotificationSendingStopped += OnEmailNotificationsStopped;
            _emailSender.NotificationSendingFailed += OnEmailSendingFailed;
            _emailSender.NotificationSent += OnEmailSent;
        }

        private void OnEmailSendingStarted(object sender, NotificationSendingStartedEventArgs e)
        {
            if (EmailSendingStarted != null) EmailSendingStarted(this, e);
        }

        private void OnEmailNotificationsStopped(object sender, NotificationSendingStoppedEventArgs e)
        {
            if (EmailNotificationsStopped != null) EmailNotificationsStopped(this, e);
        }

        private void OnEmailSendingFailed(object sender, NotificationSendingFailedEventArgs e)
        {
            if (EmailSendingFailed != null) EmailSendingFailed(this, e);
        }

        private void OnEmailSent(object sender, NotificationSentEventArgs e)
        {
            if (EmailSent != null) EmailSent(this, e);
        }

        public void SendSms(SendSmsReason sendSmsReason, string dynamicSmsText = "")
        {
            // Mirrors SendEmail. The SMS sender is reused, and the latest text and reason win if
            // two requests come before a frame.
            lock (_globalLock)
            {
                if (_smsSender == null)
                {
                    _smsSender = new SmsAlertManager(_componentFactory, Settings);
                    AttachEventsToSmsSender();
                }

                _smsSender.DynamicText = dynamicSmsText;
                _smsSender.SendReason = sendSmsReason;
                _sendSms = true;
            }
        }

        private void AttachEventsToSmsSender()
        {
            _smsSender.NotificationSendingStarted += OnSmsSendingStarted;
            _smsSender.NotificationSendingStopped += OnSmsNotificationsStopped;
            _smsSender.NotificationSendingFailed += OnSmsSendingFailed;
            _smsSender.NotificationSent += OnSmsSent;
        }

        private void OnSmsSendingStarted(object sender, NotificationSendingStartedEventArgs e)
        {
            if (SmsSendingStarted != null) SmsSendingStarted(this, e);
        }

        private void OnSmsNotificationsStopped(object sender, NotificationSendingStoppedEventArgs e)
        {
            if (SmsNotificationsStopped != null) SmsNotificationsStopped(this, e);
        }

        private void OnSmsSendingFailed(object sender, NotificationSendingFailedEventArgs e)
        {
            if (SmsSendingFailed != null) SmsSendingFailed(this, e);
        }

        private void OnSmsSent(object sender, NotificationSentEventArgs e)
        {
            if (SmsSent != null) SmsSent(this, e);
        }

        private void OnAudioSampleGrabbed(object sender, AudioSampleGrabbedEventArgs e)
        {
            // Samples reach the recorder before playback, whether or not playback is enabled.
            ProcessAudioSampleForRecording(e);
            PlayAudioSample(e);
        }

        private void ProcessAudioSampleForRecording(AudioSampleGrabbedEventArgs e)
        {
            if (IsRecording) _videoRecorder.OnAudioSampleGrabbed(e);
        }

        private void PlayAudioSample(AudioSampleGrabbedEventArgs e)
        {
            // When playback has been turned off, the player is released lazily on the next sample.
            if (!IsAudioPlaybackEnabled)
            {
                DisposeAudioPlayer();
            }
            else
            {
                // The player is created on the first sample after playback is enabled, and its
                // events are hooked at the same time.
                if (_audioPlayer == null)
                {
                    _audioPlayer = CreateAudioPlayer();
                    _audioPlayer.PlaybackStopped += OnAudioPlaybackStopped;
                    _audioPlayer.PlaybackFailed += OnAudioPlaybackFailed;
                }

                _audioPlayer.Play(e.AudioSample);
            }
        }

        private void DisposeAudioPlayer()
        {
            lock (_audioPlayerLock)
            {
                if (_audioPlayer == null) return;

                _audioPlayer.PlaybackStopped -= OnAudioPlaybackStopped;
                _audioPlayer.PlaybackFailed -= OnAudioPlaybackFailed;
                _audioPlayer.Dispose();
                _audioPlayer = null;
            }
        }

        private IAudioPlayer CreateAudioPlayer()
        {
            // 100 is used for non-webcam sources. Webcams use their configured device volume.
            var volume = 100;

            if (IsUsbSettings())
            {
                var usbSettings = Settings.CaptureSettings as IWebcamCaptureSettings;
                volume = usbSettings.AudioDeviceSettings.Volume;
            }

            // Uses the running grabber's audio format. Samples only arrive while a grabber exists.
            return _componentFactory.CreateAudioPlayer(_frameGrabber.AudioFormat, volume);
        }

        private void OnAudioPlaybackStopped(object sender, EventArgs e)
        {
            // Playback is marked off before the event, so handlers see the new state.
            IsAudioPlaybackEnabled = false;
            DisposeAudioPlayer();
            RaiseAudioPlaybackStoppedEvent();
        }

        private void RaiseAudioPlaybackStoppedEvent()
        {
            if (AudioPlaybackStopped != null) AudioPlaybackStopped(this, EventArgs.Empty);
        }

        private void OnAudioPlaybackFailed(object sender, EventArgs e)
        {
            // The player is always released. If the device service is stopped, playback stays
            // enabled with no event raised, and the next sample builds a new player.
            DisposeAudioPlayer();

            if (IsDeviceServiceNotRunning()) return;

            IsAudioPlaybackEnabled = false;
            RaisePlaybackFailedEvent(PlaybackFailureReason.DeviceDisabledOrUnplugged);
        }

        private static bool IsDeviceServiceNotRunning()
        {
            return new ServiceController().IsStopped(default(ServiceType));
        }

        private void RaisePlaybackFailedEvent(PlaybackFailureReason reason)
        {
            if (AudioPlaybackFailed != null) AudioPlaybackFailed(this, new PlaybackFailedEventArgs(reason));
        }

        private void OnFrameGrabbingError(object sender, CaptureFailedEventArgs e)
        {
            // While monitoring, the alert channels report the failure before filters and playback
            // are cleared and CaptureFailed sets the Failed state.
            if (IsMonitoring) RaiseCorrespondingMonitoringFailureEventBasedOnAlert(e.FailureReason);
            ClearFrameFilters();
            StopAudioPlayback();
            RaiseCaptureFailEvent(e.FailureReason, e.FailureDescription);
        }

        private void SendEmailForFailure(CaptureFailureReason captureFailureReason)
        {
            SetupCulturalSettings();

            var emailer = _componentFactory.CreateEmailer(Settings);
            // Only CameraUnplugged and ConnectionFailed send an email. Other failure reasons send
            // nothing.
            switch (captureFailureReason)
            {
                case CaptureFailureReason.CameraUnplugged:
                    emailer.SendMailForCameraUnplugged();
                    break;

                case CaptureFailureReason.ConnectionFailed:
                    emailer.SendMailForPreviewFailure();
                    break;
            }
        }

        private void RaiseCaptureFailEvent(CaptureFailureReason captureFailureReason, string failureDescription = "")
        {
            // The state and reason are set before the event, so handlers read them consistently.
            CaptureStatus = CaptureState.Failed;
            CaptureFailureReason = captureFailureReason;
            
            if (CaptureFailed != null)
                CaptureFailed(this, new CaptureFailedEventArgs(captureFailureReason, failureDescription));
        }

        public void Start()
        {
            Start(CaptureStartReason.Explicit);
        }

        public void Start(CaptureStartReason reason)
        {
            // Starting, Started and Stopping block a new start. Stopped and Failed allow it.
            if (CaptureStatus == CaptureState.Starting || CaptureStatus == CaptureState.Started || CaptureStatus == CaptureState.Stopping) return;

            // The state becomes Starting on the caller's thread, so a second Start arriving before
            // the thread runs returns early.
            PrepareToStart(reason);

            // A background thread, so it does not keep the process alive. Stop can abort it while
            // the grabber is still being created.
            _captureThread = new Thread(StartCapturing) { Name = "VideoSurveilance.CaptureThread", IsBackground = true };

            _captureThread.Start();
        }

        private void PrepareToStart(CaptureStartReason reason)
        {
            CaptureStatus = CaptureState.Starting;
            _captureStartReason = reason;
            RaiseCaptureStartingEvent();
        }

        private void RaiseCaptureStartingEvent()
        {
            if (CaptureStarting != null) CaptureStarting(this, EventArgs.Empty);
        }

        /// <summary>
        /// An existing grabber is reused. A null grabber means the IP URL lookup failed and has
        /// already raised CaptureFailed. Audio playback asked for while no grabber existed starts
        /// its audio capture here.
        /// </summary>
        private void StartCapturing()
        {
            try
            {
                if (_frameGrabber == null)
                {
                    _frameGrabber = FetchFrameGrabber();

                    if (_frameGrabber == null) return;

                    InitializeFrameGrabber(_frameGrabber);
                }

                _frameGrabber.Start();

                if (IsAudioPlaybackEnabled && IsUsbSettings()) _frameGrabber.StartAudioCapture();
            }
            catch (ThreadAbortException) { }
        }

        private IFrameGrabber FetchFrameGrabber()
        {
            var captureSettings = Settings.CaptureSettings;

            // IP settings go through URL discovery. Every other settings type is cast to webcam
            // settings.
            if (captureSettings is IIPCameraCaptureSettings) return FetchFrameGrabberForIpCamera(captureSettings);

            return _componentFactory.CreateWebcamFrameGrabber((IWebcamCaptureSettings) captureSettings);
        }

        private IFrameGrabber FetchFrameGrabberForIpCamera(ICaptureSettings captureSettings)
        {
            var workingImageUrl = BuildWorkingImageUrlCommand(captureSettings);

            // A null URL means CaptureFailed was already raised, and no grabber is built.
            return workingImageUrl == null ? null : BuildFrameGrabber(workingImageUrl);
        }

        private ImageCommand BuildWorkingImageUrlCommand(ICaptureSettings captureSettings)
        {
            var workingImageUrlRetriever = _componentFactory.CreateWorkingImageUrlRetriever();
            var workingImageUrl = workingImageUrlRetriever.GetWorkingImageUrl((IIPCameraCaptureSettings) captureSettings);

            if (workingImageUrl != null) return workingImageUrl;

            // The retriever's own reason and description are reported, and the status becomes
            // Failed.
            RaiseCaptureFailEvent(workingImageUrlRetriever.FailureReason, workingImageUrlRetriever.FailureDescription);
            return null;
        }

        private IFrameGrabber BuildFrameGrabber(ImageCommand imageCommand)
        {
            var ipSettings = (IIPCameraCaptureSettings) Settings.CaptureSettings;

            // ONVIF cameras use the discovered command as it is. Other cameras get it formatted
            // with the configured IP address, HTTP port and RTSP port.
            var command = ipSettings.IsOnvifCamera ? imageCommand.Command : BuildImageCommandForNonOnvifCamera(imageCommand, ipSettings);

            // Mpeg4 and H264 both use the RTSP grabber. Any other format throws
            // ArgumentOutOfRangeException on the capture thread.
            switch (imageCommand.VideoFormat)
            {
                case VideoFormats.Jpeg:
                    return _componentFactory.CreateJpegFrameGrabber(command, ipSettings);

                case VideoFormats.Mjpeg:
                    return _componentFactory.CreateMjpegFrameGrabber(command, ipSettings);

                case VideoFormats.Mpeg4:
                case VideoFormats.H264:
                    return _componentFactory.CreateRtspFrameGrabber(command, ipSettings);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string BuildImageCommandForNonOnvifCamera(ImageCommand imageCommand, IIPCameraCaptureSettings ipSettings)
        {
            return imageCommand.ToString(ipSettings.IPAddress, ipSettings.HttpPort, ipSettings.RtspPort);
        }

        public void Stop(CaptureStopReason captureStopReason)
        {
            // Stop does nothing when the camera is Stopped, Failed or already Stopping. After a
            // failure, CaptureStopped is therefore not raised.
            if (CaptureStatus == CaptureState.Stopped || CaptureStatus == CaptureState.Failed || CaptureStatus == CaptureState.Stopping) return;

            // Stopping makes OnFrameGrabbed drop frames while the rest of the shutdown runs.
            CaptureStatus = CaptureState.Stopping;
            StopAudioPlayback();

            // The capture thread is ended and the grabber stopped and destroyed before the
            // consumers are shut down.
            SafelyStopThread();

            StopProcessingCapturedFrame(captureStopReason);

            ClearFrameFilters();

            RaiseCaptureStopEvent(captureStopReason);
        }

        private void SafelyStopThread()
        {
            // Thread.Abort ends a start still in progress. StartCapturing catches the resulting
            // ThreadAbortException.
            if (_captureThread != null && _captureThread.IsAlive) _captureThread.Abort();

            if (_frameGrabber == null) return;

            _frameGrabber.Stop();

            DestroyFrameGrabber();
        }

        private void DestroyFrameGrabber()
        {
            // Handlers are removed before disposal, so callbacks raised during Dispose do not
            // reach this camera.
            DestroyFrameGrabberEvents(_frameGrabber);

            lock (_globalLock)
            {
                // Checked again under the lock, since another path may have destroyed the grabber
                // first.
                if (_frameGrabber == null) return;

                _frameGrabber.Dispose();

                _frameGrabber = null;
            }
        }

        private void DestroyFrameGrabberEvents(IFrameGrabber frameGrabber)
        {
            if (frameGrabber == null) return;

            frameGrabber.FrameGrabbed -= OnFrameGrabbed;
            frameGrabber.AudioSampleGrabbed -= OnAudioSampleGrabbed;
            frameGrabber.AudioCaptureFailed -= OnAudioCaptureFailed;
            frameGrabber.FrameGrabbingError -= OnFrameGrabbingError;
        }

        private void StopProcessingCapturedFrame(CaptureStopReason captureStopReason)
        {
            // Each active consumer is stopped with a reason mapped from the capture stop reason.
            if (IsMonitoring) StopMonitoring(DetermineStopMonitoringReason(captureStopReason));

            if (IsRecording) StopRecording(DetermineStopRecordingReason(captureStopReason));

            if (IsBroadcasting()) StopBroadcasting(DetermineStopBroadcastReason(captureStopReason));
        }

        private static MonitoringStopReason DetermineStopMonitoringReason(CaptureStopReason captureStopReason)
        {
            // An unplug counts as Explicit for monitoring and None for recording. Unknown values
            // throw.
            switch (captureStopReason)
            {
                case CaptureStopReason.None:
                case CaptureStopReason.Explicit:
                    return MonitoringStopReason.Explicit;
                case CaptureStopReason.CriticalSettingsChanged:
                    return MonitoringStopReason.CaptureSettingsChanged;
                case CaptureStopReason.UsbCameraUnplugged:
                    return MonitoringStopReason.Explicit;
                case CaptureStopReason.VideoResolutionChanged:
                    return MonitoringStopReason.ResolutionChange;
                default:
                    throw new ArgumentOutOfRangeException("captureStopReason", captureStopReason, null);
            }
        }

        private static RecordingStopReason DetermineStopRecordingReason(CaptureStopReason captureStopReason)
        {
            switch (captureStopReason)
            {
                case CaptureStopReason.None:
                    return RecordingStopReason.None;
                case CaptureStopReason.Explicit:
                    return RecordingStopReason.Explicit;
                case CaptureStopReason.CriticalSettingsChanged:
                    return RecordingStopReason.CaptureSettingsChange;
                case CaptureStopReason.UsbCameraUnplugged:
                    return RecordingStopReason.None;
                case CaptureStopReason.VideoResolutionChanged:
                    return RecordingStopReason.ResolutionChange;
                default:
                    throw new ArgumentOutOfRangeException("captureStopReason", captureStopReason, null);
            }
        }

        private static ReasonForStoppingBroadcasting DetermineStopBroadcastReason(CaptureStopReason captureStopReason)
        {
            switch (captureStopReason)
            {
                case CaptureStopReason.None:
                    return ReasonForStoppingBroadcasting.None;
                case CaptureStopReason.Explicit:
                case CaptureStopReason.UsbCameraUnplugged:
                    return ReasonForStoppingBroadcasting.Explicit;
                case CaptureStopReason.CriticalSettingsChanged:
                    return ReasonForStoppingBroadcasting.CriticalCaptureSettingsChanged;
                case CaptureStopReason.VideoResolutionChanged:
                    return ReasonForStoppingBroadcasting.VideoResolutionChanged;
                default:
                    throw new ArgumentOutOfRangeException("captureStopReason", captureStopReason, null);
            }
        }


        private void ClearFrameFilters()
        {
            // An unlocked quick check skips the lock when there is nothing to clear.
            if (_rotationFilter == null && _additionalFilters == null) return;

            lock (_globalLock)
            {
                // Both filter sets are released under _globalLock, so no frame pass is using them.
                // They are rebuilt on the next frame.
                DestroyRotationFilter();
                DestroyOtherFilters();
            }
        }

        private void DestroyRotationFilter()
        {
            if (_rotationFilter == null) return;

            _rotationFilter.Dispose();
            _rotationFilter = null;
        }

        private void DestroyOtherFilters()
        {
            if (_additionalFilters == null) return;

            foreach (var filter in _additionalFilters) filter.Dispose();

            _additionalFilters = null;
        }

        private void RaiseCaptureStopEvent(CaptureStopReason reason)
        {
            // The state is set before the event, so handlers see Stopped.
            CaptureStatus = CaptureState.Stopped;
            if (CaptureStopped != null) CaptureStopped(this, new CaptureStoppedEventArgs(reason));
        }

        public void StartRecording(RecordingStartReason recordingStartReason)
        {
            try
            {
                // Audio capture is started outside the lock, and may wait up to 2 s, so recording
                // has sound from its first sample.
                StartAudioCapturingIfPlaybackDisabled();

                lock (_globalLock)
                {
                    // A second start while recording is ignored. The finally block leaves audio
                    // running because IsRecording is true.
                    if (IsRecording) return;

                    // An unavailable network only blocks recording when the recording folder is a
                    // network path.
                    if (!IsNetworkAvailable() && IsNetworkTargetLocation())
                    {
                        NotifyRecordingFailureToClient(new RecordingFailedEventArgs(Settings.RecordingFolder,
                            RecordingFailureReason.NetworkLocationNotAccessible));

                        return;
                    }

                    // Fails when less than 1 GiB is free (1024 × 1024 × 1024 = 1,073,741,824
                    // bytes). For example, 900 MB free raises RecordingFailed and does not record.
                    if (IsDiscSpaceRequiredMinimum())
                    {
                        NotifyRecordingFailureToClient(new RecordingFailedEventArgs(Settings.RecordingFolder,
                            RecordingFailureReason.DiscSpaceLessThenRequiredLimit));

                        return;
                    }

                    // The recorder is created before the flag is set, so frames only reach it once
                    // it exists.
                    _videoRecorder = new CameraRecorder(this, _componentFactory);
                    _recordingStartTime = DateTime.Now;
                    IsRecording = true;

                    RaiseRecordingStartedEvent(_videoRecorder.GetOutputPath(), recordingStartReason);
                }
            }
            finally
            {
                // When recording did not start and playback is off, any audio capture started
                // above is stopped again.
                if (!IsRecording && !IsAudioPlaybackEnabled && _frameGrabber != null) _frameGrabber.StopAudioCapture();
            }
        }

        /// <summary>
        /// Only unmuted webcams capture audio. IP cameras never start it here, nor does a camera
        /// whose capture is not running, which then records without sound.
        /// </summary>
        private void StartAudioCapturingIfPlaybackDisabled()
        {
            if (AudioCaptureStatus == AudioCaptureState.Capturing) return;
            if (_frameGrabber == null || !ShouldCaptureAudio()) return;

            _frameGrabber.StartAudioCapture();

            WaitUntilAudioCaptureStateIsStartingCaptureOrTwoSecondsHasElapsed();
        }

        private static bool IsNetworkAvailable()
        {
            return new NetworkUtilities().IsNetworkAvailable;
        }

        private bool IsNetworkTargetLocation()
        {
            var directoryValidator = IOFactory.Instance.CreateDirectoryValidator();
            return directoryValidator.IsNetworkPath(Settings.RecordingFolder);
        }

        private bool IsDiscSpaceRequiredMinimum()
        {
            const ulong freeSpaceLimitInBytes = 1024 * 1024 * 1024;
            return GetFreeDiscSpaceInBytes() < freeSpaceLimitInBytes;
        }

        private ulong GetFreeDiscSpaceInBytes()
        {
            var directoryValidator = IOFactory.Instance.CreateDirectoryValidator();
            return directoryValidator.GetFreeDiskSpace(Settings.RecordingFolder);
        }

        private bool ShouldCaptureAudio()
        {
            var usbSettings = Settings.CaptureSettings as IWebcamCaptureSettings;

            // True only for webcam settings whose audio device is not muted.
            return usbSettings != null && !usbSettings.AudioDeviceSettings.Mute;
        }

        private void WaitUntilAudioCaptureStateIsStartingCaptureOrTwoSecondsHasElapsed()
        {
            var stopWatch = new Stopwatch();

            stopWatch.Start();

            // Polls every 50 ms while the state is StartingCapture. After 2 s audio capture is
            // stopped, and any other state ends the wait at once.
            while (AudioCaptureStatus == AudioCaptureState.StartingCapture)
            {
                if (stopWatch.Elapsed.TotalSeconds >= 2)
                {
                    _frameGrabber.StopAudioCapture();
                    break;
                }
                
                Thread.Sleep(50);
            }
        
            stopWatch.Stop();
        }

        private void RaiseRecordingStartedEvent(string recordingFile, RecordingStartReason recordingStartReason)
        {
            if (RecordingStarted != null)
                RecordingStarted(this, new RecordingStartedEventArgs(recordingFile, recordingStartReason));
        }

        public string StopRecording(RecordingStopReason recordingStopReason)
        {
            lock (_globalLock)
            {
                // Returns null when nothing was recording.
                if (!IsRecording) return null;

                // The flag is cleared before disposal, so frames and samples stop going to the
                // recorder.
                IsRecording = false;

                // The output path is read before the recorder is disposed.
                string recordedFile = _videoRecorder.GetOutputPath();

                DisposeVideoRecorder();

                // Audio capture is kept if playback still needs it, and it is only stopped while
                // capture is Started.
                StopAudioCapturingIfNeeded();

                RaiseRecordingStoppedEvent(recordingStopReason, recordedFile);

                return recordedFile;
            }
        }

        private void StopAudioCapturingIfNeeded()
        {
            if (!IsAudioPlaybackEnabled && CaptureStatus == CaptureState.Started) _frameGrabber.StopAudioCapture();
        }

        private void DisposeVideoRecorder()
        {
            lock (_globalLock)
            {
                if (_videoRecorder == null) return;

                _videoRecorder.Dispose();
                _videoRecorder = null;
            }
        }

        private void RaiseRecordingStoppedEvent(RecordingStopReason recordingStopReason, string recordedFile)
        {
            // DurationReached raises RecordingCompleted with the start and end times. Every other
            // reason raises RecordingStopped.
            if (recordingStopReason == RecordingStopReason.DurationReached) RaiseRecordingCompletedEvent(recordedFile);

            else RaiseRecordingStopEvent(recordingStopReason, recordedFile);
        }

        private void RaiseRecordingStopEvent(RecordingStopReason reason, string recordFileName)
        {
            if (RecordingStopped == null) return;
            
            var eventArgs = new RecordingStoppedEventArgs(reason, recordFileName);
            RecordingStopped(this, eventArgs);
        }

        private void RaiseRecordingCompletedEvent(string recordFileName)
        {
            if (RecordingCompleted == null) return;

            var durationWasReachedEventArgs = new RecordingCompletedEventArgs(recordFileName, _recordingStartTime, DateTime.Now);
            RecordingCompleted(this, durationWasReachedEventArgs);
        }

        public void StartBroadcasting(ReasonForStartingBroadcasting broadcastStartReason)
        {
            lock (_globalLock)
            {
                // A second start while broadcasting is ignored. A broadcaster left in the Failed
                // state is replaced.
                if (IsBroadcasting()) return;

                // A broadcaster that failed is still held; it is released before the new one.
                DisposeBroadcaster();
                // The controller gets this camera, which receives its failure, port and IP address
                // callbacks.
                _broadCaster = new BroadcastingController(this, _componentFactory);

                SetBroadcastingStarted(broadcastStartReason);
            }
        }

        private void SetBroadcastingStarted(ReasonForStartingBroadcasting reason)
        {
            // The state is set first, so BroadcastUrl is not null when the event arguments are
            // built.
            BroadcastingStatus = BroadcastingState.Broadcasting;
            RaiseBroadcastingStartedEvent(reason);
        }

        private void RaiseBroadcastingStartedEvent(ReasonForStartingBroadcasting reason)
        {
            if (BroadcastingStarted == null) return;

            var broadcastingStartedEventArgs = new BroadcastingStartedEventArgs(BroadcastUrl, reason);
            BroadcastingStarted(this, broadcastingStartedEventArgs);
        }

        public void StopBroadcasting(ReasonForStoppingBroadcasting broadcastStopReason)
        {
            lock (_globalLock)
            {
                if (!IsBroadcasting()) return;

                // A wait cursor is shown during disposal of the broadcaster.
                Cursor.Current = Cursors.WaitCursor;

                DisposeBroadcaster();

                Cursor.Current = Cursors.Default;

                RaiseBroadcastingStoppedEvent(broadcastStopReason);
            }
        }

        private void DisposeBroadcaster()
        {
            // Null-checked under the lock, so a double dispose from Stop and Dispose is harmless.
            lock (_globalLock)
            {
                if (_broadCaster == null) return;

                _broadCaster.Dispose();
                _broadCaster = null;
            }
        }

        private void RaiseBroadcastingStoppedEvent(ReasonForStoppingBroadcasting reason)
        {
            // The state is set before the event, so BroadcastUrl is already null for handlers.
            BroadcastingStatus = BroadcastingState.NotBroadcasting;
            
            if (BroadcastingStopped != null) BroadcastingStopped(this, new BroadcastingStoppedEventArgs(reason));
        }

        public void StartMonitoring()
        {
            StartMonitoring(MonitoringStartReason.Explicit);
        }

        private void StartMonitoring(MonitoringStartReason reason)
        {
            lock (_globalLock)
            {
                try
                {
                    // A FileNotFoundException from creating any monitor is reported as
                    // LicensePlateDetectionFailed. IsMonitoring then stays false and
                    // MonitoringStarted is not raised.
                    CreateAndAttachMonitoringComponents();
                }
                catch (FileNotFoundException)
                {
                    if (LicensePlateDetectionFailed != null) LicensePlateDetectionFailed(this, EventArgs.Empty);
                    return;
                }
                IsMonitoring = true;
                RaiseMonitoringStartedEvent(reason);
            }
        }

        private void CreateAndAttachMonitoringComponents()
        {
            // Exactly one monitor is created. A monitoring type other than motion or plate
            // detection gets a regular-interval monitor.
            if (ShouldPerformMotionDetection()) CreateMotionDetector();

            else if (ShouldPerformLicensePlateDetection()) CreateLicensePlateMonitor();

            else CreateRegularIntervalMonitor();
        }

        private void CreateMotionDetector()
        {
            _motionDetector = new MotionDetectionTask(this, _componentFactory);
        }

        private void CreateLicensePlateMonitor()
        {
            _licensePlateMonitor = new LicensePlateMonitor(this, _componentFactory);
        }

        private void CreateRegularIntervalMonitor()
        {
            _regularIntervalMonitor = new CameraMonitor(this);
        }

        private void RaiseMonitoringStartedEvent(MonitoringStartReason reason)
        {
            if (MonitoringStarted != null) MonitoringStarted(this, new MonitoringStartedEventArgs(reason));
        }

        internal void RaiseTakePhotoActionStartedEvent(TakePhotoActionStartedEventArgs takePhotoActionStartedEventArgs)
        {
            if (TakePhotoActionStarted != null) TakePhotoActionStarted(this, takePhotoActionStartedEventArgs);
        }

        internal void RaiseTakePhotoActionCompletedEvent(TakePhotoActionCompletedEventArgs takePhotoActionCompletedEventArgs)
        {
            if (TakePhotoActionCompleted != null) TakePhotoActionCompleted(this, takePhotoActionCompletedEventArgs);
        }

        internal void RaiseTakePhotoActionStoppedEvent(TakePhotoActionStoppedEventArgs takePhotoActionStoppedEventArgs)
        {
            if (TakePhotoActionStopped != null) TakePhotoActionStopped(this, takePhotoActionStoppedEventArgs);
        }

        internal void RaiseMotionDetectedEvent(double percentage)
        {
            if (MotionDetected != null) MotionDetected(this, new MotionDetectedEventArgs(percentage, DateTime.Now));
        }

        internal void RaiseLicensePlateRecognizedEvent(LicensePlateDetectedEventArgs licensePlateRecognizedEventArgs)
        {
            if (LicensePlateDetected != null) LicensePlateDetected(this, licensePlateRecognizedEventArgs);
        }

        internal void RaiseLicensePlateWriteFailedEvent(LicensePlateWriteFailureReason reason, string recordedFileName)
        {
            if (LicensePlateWriteFailed != null) LicensePlateWriteFailed(this, new LicensePlateWriteFailedEventArgs(reason, recordedFileName));
        }

        internal void RaiseBroadcastingFailedEvent(BroadcastingFailedEventArgs e)
        {
            // Failed is neither Broadcasting nor NotBroadcasting, so StopBroadcasting will not
            // act, but StartBroadcasting will replace the broadcaster.
            BroadcastingStatus = BroadcastingState.Failed;
            
            if (BroadcastingFailed != null) BroadcastingFailed(this, e);
        }

        internal void RaiseBroadcastingPortSwitchedEvent(BroadcastingPortSwitchedEventArgs e)
        {
            // The new port is written into the live settings, so BroadcastUrl reports it.
            // BroadcastingStarted is then raised again with the new URL.
            _settings.BroadcastingSettings.Port = e.NewBroadcastingPort;

            if (BroadcastingPortSwitched != null) BroadcastingPortSwitched(this, e);

            RaiseBroadcastingStartedEvent(ReasonForStartingBroadcasting.CriticalBroadcastingSettingsChanged);
        }

        internal void RaiseIpAddressChangeEvent(string newIpAddress)
        {
            // The IP address is updated before the event, so the event carries a URL with the new
            // address.
            _settings.BroadcastingSettings.BroadcastingIpAddress = newIpAddress;

            RaiseBroadcastIpAddressChangeEvent(newIpAddress);
        }

        private void RaiseBroadcastIpAddressChangeEvent(string newIpAddress)
        {
            if (BroadcastIpAddressChange != null)
                BroadcastIpAddressChange(this, new BroadcastingIPAddressChangedEventArgs(newIpAddress, BroadcastUrl));
        }

        internal void RaiseLaunchProgramFailedEvent(LaunchProgramFailedEventArgs e)
        {
            if (LaunchProgramFailed != null) LaunchProgramFailed(this, e);
        }

        internal void RaiseLaunchProgramStartedEvent()
        {
            if (LaunchProgramStarted != null) LaunchProgramStarted(this, EventArgs.Empty);
        }

        internal void RaiseStartingLaunchProgramEvent(StartingLaunchProgramEventArgs e)
        {
            if (StartingLaunchProgram != null) StartingLaunchProgram(this, e);
        }

        internal void StartAudioAlarm()
        {
            lock (_audioAlarmLock)
            {
                // The alarm is created on first use and reused until monitoring stops. Start is
                // skipped while it is already running.
                if (_audioAlarm == null) _audioAlarm = CreatePlayer();

                if (IsAudioAlarmRunning) return;

                _audioAlarm.Start();
            }
        }

        private IAudioAlarm CreatePlayer()
        {
            var audioAlarm = _componentFactory.CreateAudioAlarm(Settings.AudioAlarmSettings);
            IntializeAudioAlarmEvents(audioAlarm);
            // A new alarm starts as not running until its Started event arrives.
            IsAudioAlarmRunning = false;
            return audioAlarm;
        }

        private void IntializeAudioAlarmEvents(IAudioAlarm audioAlarm)
        {
            audioAlarm.Started += OnAudioAlarmStart;
            audioAlarm.Completed += OnAudioAlarmCompleted;
            audioAlarm.Stopped += OnAudioAlarmStopped;
            audioAlarm.Failed += OnAudioAlarmFailed;
        }

        private void OnAudioAlarmStart(object sender, EventArgs e)
        {
            // A successful start re-enables failure reporting.
            IsAudioAlarmRunning = true;
            _alarmFailureMessageSent = false;
            RaiseAudioAlarmStartedEvent(e);
        }

        private void RaiseAudioAlarmStartedEvent(EventArgs e)
        {
            if (AudioAlarmStarted != null) AudioAlarmStarted(this, e);
        }

        private void OnAudioAlarmCompleted(object sender, EventArgs e)
        {
            IsAudioAlarmRunning = false;
            RaiseAudioAlarmCompletedEvent(e);
        }

        private void RaiseAudioAlarmCompletedEvent(EventArgs e)
        {
            if (AudioAlarmCompleted != null) AudioAlarmCompleted(this, e);
        }

        private void OnAudioAlarmStopped(object sender, EventArgs e)
        {
            IsAudioAlarmRunning = false;
            RaiseAudioAlarmStoppedEvent(e);
        }

        private void RaiseAudioAlarmStoppedEvent(EventArgs e)
        {
            if (AudioAlarmStopped != null) AudioAlarmStopped(this, e);
        }

        private void OnAudioAlarmFailed(object sender, AudioAlarmFailedEventArgs e)
        {
            IsAudioAlarmRunning = false;

            // Only the first failure after a start is reported. The running flag is cleared every
            // time.
            if (_alarmFailureMessageSent) return;

            RaiseAlarmFailedEvent(e);

            _alarmFailureMessageSent = true;
        }

        private void RaiseAlarmFailedEvent(AudioAlarmFailedEventArgs e)
        {
            if (AudioAlarmFailed != null) AudioAlarmFailed(this, e);
        }

        public void StopAudioAlarm()
        {
            lock (_audioAlarmLock)
            {
                // Stop is only sent to an alarm that reports itself running.
                if (_audioAlarm != null && IsAudioAlarmRunning) _audioAlarm.Stop();
            }
        }

        public void StopMonitoring()
        {
            StopMonitoring(MonitoringStopReason.Explicit);
        }

        private void StopMonitoring(MonitoringStopReason reason)
        {
            // Checked outside the lock, so the monitoring stop is skipped without waiting when
            // nothing is being monitored.
            if (!IsMonitoring) return;
            
            lock (_globalLock)
            {
                // The flag is cleared first, so frames in later passes stop reaching the monitors.
                IsMonitoring = false;
                DetachAndDestroyMonitorObject();
                // Email and SMS senders are released together with the monitors, so pending manual
                // sends are dropped too.
                DestroyNotificationSenders();
                DestroyAlarmPlayer();
                RaiseMonitoringStoppedEvent(reason);
            }
        }

        private void DestroyNotificationSenders()
        {
            DestroyEmailSender();
            DestroySmsSender();
        }

        private void DetachAndDestroyMonitorObject()
        {
            lock (_globalLock)
            {
                // All three monitor fields are disposed and cleared, whichever monitoring type was
                // active.
                if (_motionDetector != null) _motionDetector.Dispose();
                if (_licensePlateMonitor != null) _licensePlateMonitor.Dispose();
                if (_regularIntervalMonitor != null) _regularIntervalMonitor.Dispose();
                _motionDetector = null;
                _licensePlateMonitor = null;
                _regularIntervalMonitor = null;
            }
        }

        private void DestroyEmailSender()
        {
            if (_emailSender == null) return;

            // Abort runs while handlers are still attached. The handlers are then removed before
            // Dispose.
            _emailSender.Abort();
            DetachEventsFromEmailSender();
            lock (_globalLock)
            {
                _emailSender.Dispose();
                _emailSender = null;
                // A send requested but not yet run is cancelled.
                _sendEmail = false;
            }
        }

        private void DetachEventsFromEmailSender()
        {
            _emailSender.NotificationSendingStarted -= OnEmailSendingStarted;
            _emailSender.NotificationSent -= OnEmailSent;
            _emailSender.NotificationSendingStopped -= OnEmailNotificationsStopped;
            _emailSender.NotificationSendingFailed -= OnEmailSendingFailed;
        }

        private void DestroySmsSender()
        {
            if (_smsSender == null) return;

            _smsSender.Abort();
            DetachEventsFromSmsSender();
            lock (_globalLock)
            {
                _smsSender.Dispose();
                _smsSender = null;
                _sendSms = false;
            }
        }

        private void DetachEventsFromSmsSender()
        {
            _smsSender.NotificationSendingStarted -= OnSmsSendingStarted;
            _smsSender.NotificationSent -= OnSmsSent;
            _smsSender.NotificationSendingStopped -= OnSmsNotificationsStopped;
            _smsSender.NotificationSendingFailed -= OnSmsSendingFailed;
        }

        private void DestroyAlarmPlayer()
        {
            lock (_audioAlarmLock)
            {
                if (_audioAlarm == null) return;

                // The failure flag is reset and the alarm stopped before its handlers are removed
                // and it is disposed.
                _alarmFailureMessageSent = false;
                StopAudioAlarm();
                DetachEventsFromAudioAlarm();
                _audioAlarm.Dispose();
                _audioAlarm = null;
            }
        }

        private void DetachEventsFromAudioAlarm()
        {
            _audioAlarm.Started -= OnAudioAlarmStart;
            _audioAlarm.Completed -= OnAudioAlarmCompleted;
            _audioAlarm.Stopped -= OnAudioAlarmStopped;
            _audioAlarm.Failed -= OnAudioAlarmFailed;
        }

        private void RaiseMonitoringStoppedEvent(MonitoringStopReason reason)
        {
            if (MonitoringStopped != null) MonitoringStopped(this, new MonitoringStoppedEventArgs(reason));
        }

        /// <summary>
        /// The flag is set before capture starts, so the first samples are played. Webcams only: a
        /// volume of 0 is raised to 75 first. While the camera's capture is not running, audio
        /// capture starts with it.
        /// </summary>
        public void StartAudioPlayback()
        {
            // A playback request that fails a check raises AudioPlaybackFailed and changes
            // nothing.
            if (!CanStartAudioPlay()) return;

            IsAudioPlaybackEnabled = true;

            if (IsUsbSettings())
            {
                EnsureAudioCaptureIsEnabled();
                if (AudioCaptureStatus != AudioCaptureState.Capturing && _frameGrabber != null) _frameGrabber.StartAudioCapture();
            }

            // OnAudioCaptureFailed can clear the flag while this method runs, so
            // AudioPlaybackStarted is only raised if playback is still on.
            if (IsAudioPlaybackEnabled) RaiseAudioPlaybackStarted();
        }

        private bool CanStartAudioPlay()
        {
            // Checks run in order: audio service, any output device, then, for webcams only, that
            // the configured audio device is present. The first failure decides the reported
            // reason.
            if (IsDeviceServiceNotRunning())
            {
                RaisePlaybackFailedEvent(PlaybackFailureReason.AudioServiceNotRunning);
                return false;
            }
            if (!isAnyDeviceExists())
            {
                RaisePlaybackFailedEvent(PlaybackFailureReason.DeviceDisabledOrUnplugged);
                return false;
            }
            if (IsUsbSettings())
            {
                if (!IsPlaybackDeviceIsPresent())
                {
                    RaisePlaybackFailedEvent(PlaybackFailureReason.RecordingDeviceDisabled);
                    return false;
                }
            }

            return true;
        }

        private void EnsureAudioCaptureIsEnabled()
        {
            var usbSettings = Settings.CaptureSettings as IWebcamCaptureSettings;

            if (usbSettings == null) return;
            if (usbSettings.AudioDeviceSettings.Volume == 0)
            {
                usbSettings.AudioDeviceSettings.Volume = 75;
                // usbSettings came from a clone returned by Settings, so the raised volume is
                // written back into _settings.
                _settings.CaptureSettings = usbSettings;
            }
        }

        private static bool isAnyDeviceExists()
        {
            // NAudio's WaveOut.DeviceCount counts the audio output devices. Zero means there is
            // nowhere to play.
            return WaveOut.DeviceCount > 0;
        }

        private bool IsPlaybackDeviceIsPresent()
        {
            var usbSettings = Settings.CaptureSettings as IWebcamCaptureSettings;
            var devices = AudioVideoMapper.GetSystemAudioDevices();
            // Matches the configured audio device ID against the device paths of the system's
            // audio devices.
            return devices.Any(deviceInfo => usbSettings != null && deviceInfo.devicePath.Equals(usbSettings.AudioDeviceSettings.ID));
        }

        private void RaiseAudioPlaybackStarted()
        {
            if (AudioPlaybackStarted != null)
                AudioPlaybackStarted(this, EventArgs.Empty);
        }

        public void StopAudioPlayback()
        {
            // Does nothing when playback is already off, so AudioPlaybackStopped is not raised
            // twice.
            if (!IsAudioPlaybackEnabled) return;

            lock (_globalLock)
            {
                IsAudioPlaybackEnabled = false;

                // Audio capture keeps running while recording still needs it.
                if (_frameGrabber != null && !IsRecording) _frameGrabber.StopAudioCapture();

                RaiseAudioPlaybackStoppedEvent();
            }
        }

        public void ApplySettings(ICameraSettings cs)
        {
            // Unchanged settings cause no work at all.
            if (_settings.Equals(cs)) return;

            lock (_globalLock)
            {
                try
                {
                    // Set inside the lock. Frames that had already passed the check wait until the
                    // settings are in place.
                    _ignoreAccumulatedFrames = true;
                    // A clone of the old settings, kept to compare with the new ones.
                    var previousSettings = Settings;

                    Settings = cs;

                    // USB plug tracking follows the capture type: it is added for IP to webcam and
                    // removed for webcam to IP.
                    if (CaptureDeviceHasChangedFromIpToUsb(previousSettings, cs)) ListenForUsbUnplugged();

                    if (CaptureDeviceHasChangedFromUsbToIp(previousSettings, cs)) StopListeningForUsbUnplugEvents();

                    // While stopped, the settings are only stored, and the next Start uses them.
                    // Other states go on to apply them.
                    if (CaptureStatus == CaptureState.Stopped) return;

                    // A change in the critical capture settings, or in webcam audio, restarts
                    // capture completely.
                    if (ISuggestCriticalSettingsChangedForCommunicationWithCamera(previousSettings))
                    {
                        HandleSettingsChangesAsACriticalSettingsChange(CaptureStopReason.CriticalSettingsChanged, CaptureStartReason.CriticalSettingsChanged);
                        return;
                    }

                    var videoResolution = _settings.CaptureSettings.VideoResolution;

                    // A configured resolution different from the current frame size also restarts
                    // capture. Null keeps whatever size the camera delivers.
                    if (!IsResolutionNull(videoResolution) && HasResolutionChanged(videoResolution.Value))
                    {
                        HandleSettingsChangesAsACriticalSettingsChange(CaptureStopReason.VideoResolutionChanged, CaptureStartReason.VideoResolutionChanged);
                        return;
                    }

                    HandNonCriticalSettingChanges(previousSettings);
                }
                finally
                {
                    // Cleared in finally, so an exception or early return cannot leave frames
                    // ignored.
                    _ignoreAccumulatedFrames = false;
                }
            }
        }

        private bool ISuggestCriticalSettingsChangedForCommunicationWithCamera(ICameraSettings prevSettings)
        {
            // True when critical capture fields differ, or when webcam audio settings changed.
            return !_settings.CaptureSettings.CriticalSettingsEquals(prevSettings.CaptureSettings) || HasSomeAudioSettingsChanged(prevSettings);
        }

        private static bool IsResolutionNull(Size? resolution)
        {
            return !resolution.HasValue;
        }

        private static bool CaptureDeviceHasChangedFromIpToUsb(ICameraSettings prevSettings, ICameraSettings cs)
        {
            return prevSettings.CaptureSettings is IIPCameraCaptureSettings && cs.CaptureSettings is IWebcamCaptureSettings;
        }

        private static bool CaptureDeviceHasChangedFromUsbToIp(ICameraSettings prevSettings, ICameraSettings cs)
        {
            return prevSettings.CaptureSettings is IWebcamCaptureSettings && cs.CaptureSettings is IIPCameraCaptureSettings;
        }

        private void StopListeningForUsbUnplugEvents()
        {
            MediaInputDeviceMonitor.Instance.VideoInputDeviceConnected -= OnUsbConnected;
            MediaInputDeviceMonitor.Instance.VideoInputDeviceDisconnected -= OnUsbDisconnected;
        }

        private void HandleSettingsChangesAsACriticalSettingsChange(CaptureStopReason captureStopReason, CaptureStartReason captureStartReason)
        {
            // Stop, then reset the resolution so the first frame of the new capture is not taken
            // as a resolution change.
            Stop(captureStopReason);
            CurrentResolution = Size.Empty;
            DestroyFrameGrabberEvents(_frameGrabber);

            // Any grabber still held is detached and disposed, so StartCapturing builds a new one
            // from the new settings.
            if (_frameGrabber != null) _frameGrabber.Dispose();
            
            _frameGrabber = null;
            // The PTZ helper is rebuilt for the new capture settings and rotation before capture
            // restarts.
            SetUpPanTilt();
            Start(captureStartReason);
        }

        private void HandNonCriticalSettingChanges(ICameraSettings previousSettings)
        {
            // Non-critical changes are handed to each running component in turn. A component that
            // is not running ignores its part.
            HandleFilterSettingsChanged(previousSettings);

            HandleMonitoringSettingsChanged(previousSettings);

            HandleAlertsChanged(previousSettings);

            HandleLaunchProgramChanged(previousSettings);

            ApplySettingsChangeToVideoRecorderIfNeeded(previousSettings);

            ApplySettingsChangeToBroadcasterIfNeeded();

            HandleAudioAlarmSettingsChanged(previousSettings);
        }

        private void HandleFilterSettingsChanged(ICameraSettings previousSettings)
        {
            // New filter settings clear the filters for a rebuild on the next frame. A running
            // motion detector is also given the new filter settings.
            var filterSettingsChanged = !_settings.FilterSettings.Equals(previousSettings.FilterSettings);
            if (filterSettingsChanged)
            {
                ClearFrameFilters();
                if (CanApplyNewSettings()) _motionDetector.OnFilterSettingsSet(Settings.FilterSettings);
            }
        }

        private bool HasSomeAudioSettingsChanged(ICameraSettings previousSettings)
        {
            var previousUsbSettings = previousSettings.CaptureSettings as IWebcamCaptureSettings;
            var usbSettings = Settings.CaptureSettings as IWebcamCaptureSettings;
            var hasChanged = false;
            
            // Only compared when both old and new settings are webcams. Any other combination
            // returns false here.
            if (previousUsbSettings != null && usbSettings != null) hasChanged = !usbSettings.AudioDeviceSettings.CriticalSettingsEquals(previousUsbSettings.AudioDeviceSettings);

            return hasChanged;
        }

        private bool CanApplyNewSettings()
        {
            return IsMonitoring && ShouldPerformMotionDetection();
        }

        private void HandleMonitoringSettingsChanged(ICameraSettings previousSettings)
        {
            if (!IsMonitoring) return;

            var monitoringSettings = Settings.MonitoringSettings;
            
            // A critical monitoring change restarts monitoring. Otherwise the running monitor of
            // the current type gets the new settings.
            var monitorSettingsCriticalHasChanged = !monitoringSettings.CriticalSettingsEquals(previousSettings.MonitoringSettings);

            if (monitorSettingsCriticalHasChanged)
            {
                HandleMonitorSettingsChangesAsACriticalMonitorSettingsChange(MonitoringStopReason.CriticalSettingsChanged,
                    MonitoringStartReason.CriticalSettingsChanged);

            }
            else ApplySettingsBasedOnMonitoringType(Settings);
        }

        private void ApplySettingsBasedOnMonitoringType(ICameraSettings setting)
        {
            // Uses the new monitoring type. An unknown type throws ArgumentOutOfRangeException.
            switch (setting.MonitoringSettings.MonitoringType)
            {
                case MonitoringType.MotionDetection:
                    _motionDetector.ApplySettings(setting);
                    break;
                case MonitoringType.LicensePlateDetection:
                    _licensePlateMonitor.ApplySettings(setting);
                    break;
                case MonitoringType.RegularInterval:
                    _regularIntervalMonitor.UpdateMonitoringSettings(setting.MonitoringSettings);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleMonitorSettingsChangesAsACriticalMonitorSettingsChange(MonitoringStopReason monitoringStopReason, MonitoringStartReason monitoringStartReason)
        {
            lock (_globalLock)
            {
                StopMonitoring(monitoringStopReason);
                StartMonitoring(monitoringStartReason);
            }
        }
        
        private void HandleAlertsChanged(ICameraSettings previousSettings)
        {
            // Alert changes only matter while monitoring. Detectors get the new email and SMS
            // settings, and the regular-interval monitor gets an email reset request.
            var alertSettingsChanged = !previousSettings.AlertSettings.Equals(Settings.AlertSettings);

            if (!IsMonitoring || alertSettingsChanged == false) return;

            if (_motionDetector != null)
            {
                _motionDetector.OnEmailSettingsChanged(Settings.AlertSettings.EmailSettings);
                _motionDetector.OnSmsSettingsChanged(Settings.AlertSettings.SmsSettings);
            }

            if (_licensePlateMonitor != null)
            {
                _licensePlateMonitor.OnEmailSettingsChanged(Settings.AlertSettings.EmailSettings);
                _licensePlateMonitor.OnSmsSettingsChanged(Settings.AlertSettings.SmsSettings);
            }

            if (_regularIntervalMonitor != null) _regularIntervalMonitor.RequestEmailReset();
        }

        private void HandleLaunchProgramChanged(ICameraSettings previousSettings)
        {
            var launchProgramChanged = !previousSettings.LaunchProgramSettings.Equals(Settings.LaunchProgramSettings);

            if (launchProgramChanged == false) return;

            // Launch program changes are applied only when launching is enabled, to motion or
            // plate detection, whichever is running.
            if (Settings.MonitoringSettings.EnableLaunchProgram)
            {
                if (CanApplyNewSettings()) _motionDetector.ApplyLaunchProgramSettings();

                else if (CanApplyLaunchProgramSettings()) _licensePlateMonitor.ApplyLaunchProgramSettings();
            }
        }

        private bool CanApplyLaunchProgramSettings()
        {
            return IsMonitoring && ShouldPerformLicensePlateDetection();
        }

        private void ApplySettingsChangeToVideoRecorderIfNeeded(ICameraSettings previousSettings)
        {
            if (!IsRecording) return;
            // The recorder compares the old settings with the current ones itself.
            if (_videoRecorder != null) _videoRecorder.OnSettingsChanged(previousSettings);
        }

        private void ApplySettingsChangeToBroadcasterIfNeeded()
        {
            if (!IsBroadcasting()) return;
            // The running broadcaster gets the new broadcasting settings without a restart.
            _broadCaster.ApplySettings(Settings.BroadcastingSettings);
        }

        internal void RestartBroadcast(ReasonForStoppingBroadcasting stopBroadcastReason, ReasonForStartingBroadcasting startBroadcastReason)
        {
            lock (_globalLock)
            {
                // Stop then start under one lock, so no frame is broadcast between them.
                StopBroadcasting(stopBroadcastReason);
                StartBroadcasting(startBroadcastReason);
            }
        }

        private void HandleAudioAlarmSettingsChanged(ICameraSettings previousSettings)
        {
            var audioAlarmChanged = !Settings.AudioAlarmSettings.Equals(previousSettings.AudioAlarmSettings);

            if (audioAlarmChanged == false) return;

            lock (_audioAlarmLock)
            {
                // An existing alarm is updated in place. Without one, the new settings are used
                // when it is created.
                if (_audioAlarm != null) _audioAlarm.UpdateSettings(Settings.AudioAlarmSettings);
            }
        }

        public IFrameStream CreateRawFrameStream()
        {
            // Each new stream is registered under its list's lock and starts receiving copies from
            // the next frame.
            var frameStream = new FrameStream();

            lock (_rawStreamListLock)
            {
                _rawFrameStreams.Add(frameStream);
            }

            return frameStream;
        }

        public IFrameStream CreateRotatedFrameStream()
        {
            var frameStream = new FrameStream();

            lock (_rotatedStreamListLock)
            {
                _rotatedFrameStreams.Add(frameStream);
            }

            return frameStream;
        }

        public IFrameStream CreateProcessedFrameStream()
        {
            var frameStream = new FrameStream();

            lock (_processedStreamListLock)
            {
                _processedFrameStreams.Add(frameStream);
            }

            return frameStream;
        }

        public IFrameStream CreatePreviewFrameStream()
        {            
            // Only one live preview stream is allowed. A disposed one is replaced, while a live
            // one makes this throw.
            if (_previewFrameStream != null)
            {
                if (_previewFrameStream.IsDisposed) _previewFrameStream = null;
                else throw new Exception("Only one broadcast stream is permited");
            }

            var frameStream = new FrameStream();

            lock (_processedStreamListLock)
            {
                _previewFrameStream = frameStream;
            }

            return frameStream;
        }

        public void Pan(PanDirection panDirection)
        {
            // Every PTZ action silently does nothing if the helper stays busy for 5 s. After the
            // action, motion detection is suppressed while monitoring for motion.
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            _ptzHelper.Pan(panDirection);
            _ptzResetEvent.Set();
            SuppressMotionDetectionIfMonitoring();
        }

        private void SuppressMotionDetectionIfMonitoring()
        {
            if (IsMonitoring && ShouldPerformMotionDetection()) _motionDetector.SuppressMotionDetection();
        }

        public void Tilt(TiltDirection tiltDirection)
        {
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            _ptzHelper.Tilt(tiltDirection);
            _ptzResetEvent.Set();
            SuppressMotionDetectionIfMonitoring();
        }

        public void Zoom(ZoomDirection zoomDirection)
        {
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            _ptzHelper.Zoom(zoomDirection);
            _ptzResetEvent.Set();
            SuppressMotionDetectionIfMonitoring();
        }

        public void ResetPtz()
        {
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            _ptzHelper.Reset();
            _ptzResetEvent.Set();
            SuppressMotionDetectionIfMonitoring();
        }

        public void StopPanTiltAction()
        {
            if (!_ptzResetEvent.WaitOne(5000, true)) return;
            _ptzHelper.StopPanTiltAction();
            _ptzResetEvent.Set();
            SuppressMotionDetectionIfMonitoring();
        }

        internal void RestartRecording(RecordingStopReason stopRecordingReason, RecordingStartReason reason)
        {
            lock (_globalLock)
            {
                // Stop then start under one lock, so frames go to the new recorder only after the
                // old one is closed.
                StopRecording(stopRecordingReason);
                StartRecording(reason);
            }
        }

        internal void DestroyEmailer()
        {
            DestroyEmailSender();
        }

        internal void DestroySmsNotifier()
        {
            DestroySmsSender();
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Unsubscribes from device events first, stops capture, then releases the grabber,
            // consumers, filters and PTZ objects. The language handler is removed last.
            StopListeningForUsbUnplugEvents();
            Stop(CaptureStopReason.None);
            DestroyFrameGrabber();
            DisposeEventRelatedResources();
            ClearFrameFilters();
            DisposePtzHelper();
            DisposePtzResetEvent();
            _languageManager.LanguageChanged -= OnLanguageChanged;
        }

        private void DisposeEventRelatedResources()
        {
            DisposeVideoRecorder();
            DisposeBroadcaster();
            DetachAndDestroyMonitorObject();
            DisposeAudioPlayer();
        }

        private void DisposePtzResetEvent()
        {
            if (_ptzResetEvent != null) _ptzResetEvent.Dispose();
        }

        #endregion

        public IEnumerable<BroadcastViewerInfo> GetBroadcastViewers()
        {
            // Returns null rather than an empty list when no broadcaster exists.
            return _broadCaster == null ? null : _broadCaster.GetActiveViewers();
        }

        internal void NotifyRecordingFailure(RecordingFailedEventArgs e)
        {
            // Recording is stopped first, then the failure is reported to clients.
            StopRecording(RecordingStopReason.None);
            NotifyRecordingFailureToClient(e);
        }

        private void NotifyRecordingFailureToClient(RecordingFailedEventArgs e)
        {
            if (RecordingFailed != null) RecordingFailed(this, e);
        }
    }
}
