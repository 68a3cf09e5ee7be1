namespace Camera.Settings2
{
    using System;
    using System.Runtime.CompilerServices;
    using IPCameraModels;

    /// <summary>
    /// creates instances of <see cref="ISettingsFactory"/>
    /// </summary>
    public class SettingsFactory : ISettingsFactory
    {
        #region creates a singleton

        /// <summary>
        /// lazy singleton instance
        /// </summary>
        static readonly Lazy<SettingsFactory> LazySingleton = new Lazy<SettingsFactory>(() => new SettingsFactory());

        /// <summary>
        /// gets the singleton instance of this class
        /// </summary>
        public static ISettingsFactory Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Lazy defaults to thread-safe initialization, so concurrent first callers all
                // receive the same single factory.
                return LazySingleton.Value;
            }
        }

        #endregion creates a singleton

        #region Ctor
        /// <summary>
        /// Private so that Instance is the only way to obtain a factory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        SettingsFactory()
        { }
        #endregion Ctor

        #region Implementation of ISettingsFactory

        /// <summary>
        /// creates an audio alarm settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IAudioAlarmSettings CreateAudioAlarmSettings()
        {
            // Each Create method returns a new instance that is not cached, so callers never share
            // mutable settings objects.
            return new AudioAlarmSettings();
        }

        /// <summary>
        /// creates a broad casting settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IBroadcastingSettings CreateBroadcastingSettings()
        {
            return new BroadcastingSettings();
        }

        /// <summary>
        /// creates a filter settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFilterSettings CreateFilterSettings()
        {
            return new FilterSettings();
        }

        /// <summary>
        /// creates a camera settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICameraSettings CreateCameraSettings()
        {
            return new CameraSettings();
        }

        /// <summary>
        /// creates an ip camera settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IIPCameraCaptureSettings CreateIPCameraCaptureSettings()
        {
            return new IPCameraCaptureSettings();
        }

        /// <summary>
        /// creates an usb camera settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IWebcamCaptureSettings CreateUsbCameraCaptureSettings()
        {
            return new WebcamCaptureSettings();
        }

        /// <summary>
        /// creates a date time label settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDateTimeLabelSettings CreateDateTimeLabelSettings()
        {
            return new DateTimeLabelSettings();
        }

        /// <summary>
        /// creates an alert settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IAlertSettings CreateAlertSettings()
        {
            return new AlertSettings();
        }

        /// <summary>
        /// creates an e-mail message instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEmailMessage CreateEmailMessage()
        {
            return new EmailMessage();
        }

        /// <summary>
        /// creates an smtp server configuration instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISmtpServerConfig CreateSmtpServerConfig()
        {
            return new SmtpServerConfig();
        }

        /// <summary>
        /// creates an image label settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IImageLabelSettings CreateImageLabelSettings()
        {
            return new ImageLabelSettings();
        }

        /// <summary>
        /// creates a launch external program settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILaunchProgramSettings CreateLaunchProgramSettings()
        {
            return new LaunchProgramSettings();
        }

        /// <summary>
        /// creates a monitoring settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IMonitoringSettings CreateMonitoringSettings()
        {
            return new MonitoringSettings();
        }

        /// <summary>
        /// creates a photo settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPhotoSettings CreatePhotoSettings()
        {
            return new PhotoSettings();
        }

        /// <summary>
        /// creates a recording settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRecordingSettings CreateRecordingSettings()
        {
            return new RecordingSettings();
        }

        /// <summary>
        /// creates a text label settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITextLabelSettings CreateTextLabelSettings()
        {
            return new TextLabelSettings();
        }

        /// <summary>
        /// creates a camera models reader instance
        /// </summary>
        /// <param name="fileName">the file name of the xml file containing the camera models</param>
        /// <param name="folderPath">the folder where the file is found</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICameraModelReader CreateIPCameraModelReader(string fileName, string folderPath)
        {
            // The argument order differs from this method's own parameters: the folder path comes
            // first and the file name second.
            return new CameraModelReaderUsingXml(folderPath, fileName);
        }

        /// <summary>
        /// creates a <see cref="IRotationSettings"/> instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRotationSettings CreateRotationSettings()
        {
            // Returns an instance already set to its defaults by the constructor.
            return new RotationSettings();
        }

        /// <summary>
        /// creates an FTP upload settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFtpUploadSettings CreateFtpUploadSettings()
        {
            return new FtpUploadSettings();
        }

        /// <summary>
        /// creates an audio device settings instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IAudioDeviceSettings CreateAudioDeviceSettings()
        {
            return new AudioDeviceSettings();
        }

        #endregion Implementation of ISettingsFactory

    }


}
