namespace Camera.Settings2
{
    using System;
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
        SettingsFactory()
        { }
        #endregion Ctor

        #region Implementation of ISettingsFactory

        /// <summary>
        /// creates an audio alarm settings instance
        /// </summary>
        public IAudioAlarmSettings CreateAudioAlarmSettings()
        {
            // Each Create method returns a new instance that is not cached, so callers never share
            // mutable settings objects.
            return new AudioAlarmSettings();
        }

        /// <summary>
        /// creates a broad casting settings instance
        /// </summary>
        public IBroadcastingSettings CreateBroadcastingSettings()
        {
            return new BroadcastingSettings();
        }

        /// <summary>
        /// creates a filter settings instance
        /// </summary>
        public IFilterSettings CreateFilterSettings()
        {
            return new FilterSettings();
        }

        /// <summary>
        /// creates a camera settings instance
        /// </summary>
        public ICameraSettings CreateCameraSettings()
        {
            return new CameraSettings();
        }

        /// <summary>
        /// creates an ip camera settings instance
        /// </summary>
        public IIPCameraCaptureSettings CreateIPCameraCaptureSettings()
        {
            return new IPCameraCaptureSettings();
        }

        /// <summary>
        /// creates an usb camera settings instance
        /// </summary>
        public IWebcamCaptureSettings CreateUsbCameraCaptureSettings()
        {
            return new WebcamCaptureSettings();
        }

        /// <summary>
        /// creates a date time label settings instance
        /// </summary>
        public IDateTimeLabelSettings CreateDateTimeLabelSettings()
        {
            return new DateTimeLabelSettings();
        }

        /// <summary>
        /// creates an alert settings instance
        /// </summary>
        public IAlertSettings CreateAlertSettings()
        {
            return new AlertSettings();
        }

        /// <summary>
        /// creates an e-mail message instance
        /// </summary>
        public IEmailMessage CreateEmailMessage()
        {
            return new EmailMessage();
        }

        /// <summary>
        /// creates an smtp server configuration instance
        /// </summary>
        public ISmtpServerConfig CreateSmtpServerConfig()
        {
            return new SmtpServerConfig();
        }

        /// <summary>
        /// creates an image label settings instance
        /// </summary>
        public IImageLabelSettings CreateImageLabelSettings()
        {
            return new ImageLabelSettings();
        }

        /// <summary>
        /// creates a launch external program settings instance
        /// </summary>
        public ILaunchProgramSettings CreateLaunchProgramSettings()
        {
            return new LaunchProgramSettings();
        }

        /// <summary>
        /// creates a monitoring settings instance
        /// </summary>
        public IMonitoringSettings CreateMonitoringSettings()
        {
            return new MonitoringSettings();
        }

        /// <summary>
        /// creates a photo settings instance
        /// </summary>
        public IPhotoSettings CreatePhotoSettings()
        {
            return new PhotoSettings();
        }

        /// <summary>
        /// creates a recording settings instance
        /// </summary>
        public IRecordingSettings CreateRecordingSettings()
        {
            return new RecordingSettings();
        }

        /// <summary>
        /// creates a text label settings instance
        /// </summary>
        public ITextLabelSettings CreateTextLabelSettings()
        {
            return new TextLabelSettings();
        }

        /// <summary>
        /// creates a camera models reader instance
        /// </summary>
        /// <param name="fileName">the file name of the xml file containing the camera models</param>
        /// <param name="folderPath">the folder where the file is found</param>
        public ICameraModelReader CreateIPCameraModelReader(string fileName, string folderPath)
        {
            // The argument order differs from this method's own parameters: the folder path comes
            // first and the file name second.
            return new CameraModelReaderUsingXml(folderPath, fileName);
        }

        /// <summary>
        /// creates a <see cref="IRotationSettings"/> instance
        /// </summary>
        public IRotationSettings CreateRotationSettings()
        {
            // Returns an instance already set to its defaults by the constructor.
            return new RotationSettings();
        }

        /// <summary>
        /// creates an FTP upload settings instance
        /// </summary>
        public IFtpUploadSettings CreateFtpUploadSettings()
        {
            return new FtpUploadSettings();
        }

        /// <summary>
        /// creates an audio device settings instance
        /// </summary>
        public IAudioDeviceSettings CreateAudioDeviceSettings()
        {
            return new AudioDeviceSettings();
        }

        #endregion Implementation of ISettingsFactory

    }


}
