using System;
using System.Drawing;
using System.Runtime.Serialization;
using SettingsContract;

namespace Camera.Settings2
{
    /// <summary>
    /// Webcam Capture settings
    /// </summary>
    [Serializable]
    public class WebcamCaptureSettings : IWebcamCaptureSettings, ISerializable
    {
        /// <summary>
        /// Gets or sets the video resolution.
        /// </summary>
        public Size? VideoResolution { get; set; }

        /// <summary>
        /// Gets or sets whether the preview should be resized to fit within the control value containing it
        /// </summary>
        public bool ResizePreviewToFitInWindow { get; set; }

        /// <summary>
        /// Gets or sets the video device name
        /// </summary>
        public string VideoDeviceName { get; set; }

        /// <summary>
        /// Gets or sets the video device moniker.
        /// </summary>
        public string VideoDeviceMoniker { get; set; }

        /// <summary>
        /// Gets or sets the audio settings
        /// </summary>
        public IAudioDeviceSettings AudioDeviceSettings { get; set; }
        #region Construction

        /// <summary>Creates a new instance of WebcamCaptureSettings</summary>
        public WebcamCaptureSettings() => SetDefaults();
        #endregion

        #region Methods

        /// <summary>
        /// Sets all settings to their default values.
        /// </summary>
        public void SetDefaults()
        {
            VideoDeviceMoniker = string.Empty;
            VideoDeviceName = string.Empty;
            VideoResolution = null;
            ResizePreviewToFitInWindow = true;
            AudioDeviceSettings = new AudioDeviceSettings();
        }
        #endregion

        #region ICriticalSettingsEquatable implementation
        /// <summary>
        /// Only the moniker and resolution count as critical. A change of display name, preview fit
        /// or audio settings alone leaves this true. Any settings object that is not an
        /// IWebcamCaptureSettings is never equal.
        /// </summary>
        public bool CriticalSettingsEquals(ISettings settings)
        {
            if (!(settings is IWebcamCaptureSettings other)) return false;
            return
                string.Equals(other.VideoDeviceMoniker, VideoDeviceMoniker) &&
                Equals(other.VideoResolution, VideoResolution);
        }
        #endregion

        #region ICloneable implementation

        /// <summary>
        /// Returns a copy of this instance of WebcamCaptureSettings
        /// </summary>
        public object Clone()
        {
            return new WebcamCaptureSettings
        {
            VideoDeviceMoniker = VideoDeviceMoniker,
            VideoDeviceName = VideoDeviceName,
            VideoResolution = VideoResolution,
            ResizePreviewToFitInWindow = ResizePreviewToFitInWindow,
            AudioDeviceSettings = (IAudioDeviceSettings)((ICloneable)AudioDeviceSettings).Clone()
        };
        }
        #endregion
        #region ISerialize implementation

        /// <summary>
        /// Instanties the WebcamCaptureSettings class with serialized data
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="serializationInfo"/> parameter is null
        /// </exception>
        /// <param name="serializationInfo">Used to serialize or de-serialize the object</param>
        private WebcamCaptureSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null)
                throw new ArgumentNullException(nameof(serializationInfo));

            // Defaults are applied first so that the optional entries read below have a value to
            // fall back on when they are absent.
            SetDefaults();
            // Older stored data may carry VideoResolution as null, and the cast to Size? keeps it
            // null rather than failing. GetValue still throws if the entry is absent, so this key
            // is required.
            VideoResolution = (Size?)serializationInfo.GetValue(nameof(VideoResolution), typeof(Size?));
            // ResizePreviewToFitInWindow and AudioDeviceSettings are read through TryGetValue, so
            // data stored without them still loads. A missing entry leaves the default that
            // SetDefaults put in place, which is true for the preview flag.
            ResizePreviewToFitInWindow = (bool?)TryGetValue(serializationInfo, nameof(ResizePreviewToFitInWindow), typeof(bool)) ?? ResizePreviewToFitInWindow;
            VideoDeviceName = serializationInfo.GetString(nameof(VideoDeviceName));
            VideoDeviceMoniker = serializationInfo.GetString(nameof(VideoDeviceMoniker));
            // When no audio entry is stored, a fresh AudioDeviceSettings from SetDefaults is kept,
            // so this property is never left null after deserialization.
            AudioDeviceSettings = (IAudioDeviceSettings)TryGetValue(serializationInfo, nameof(AudioDeviceSettings), typeof(IAudioDeviceSettings)) ?? AudioDeviceSettings;
        }

        /// <summary>
        /// Swallows every exception from GetValue and returns null, which callers treat as "entry
        /// absent". Casting the result to bool? keeps a null from turning into false.
        /// </summary>
        private object TryGetValue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Populates a SerializationInfo with the data needed to serialize this instance</summary>
        /// <param name="info">Serialized into or de-serialized from the object</param>
        /// <param name="context">Describes the source and destination of a streamed object</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            info.AddValue(nameof(VideoResolution), VideoResolution, typeof(Size?));
            info.AddValue(nameof(VideoDeviceName), VideoDeviceName);
            info.AddValue(nameof(VideoDeviceMoniker), VideoDeviceMoniker);
            info.AddValue(nameof(ResizePreviewToFitInWindow), ResizePreviewToFitInWindow);
            // The entry names written here must match the ones the deserializing constructor
            // reads. Renaming a property changes its nameof key and breaks loading of data stored
            // earlier.
            info.AddValue(nameof(AudioDeviceSettings), AudioDeviceSettings, typeof(IAudioDeviceSettings));
        }
        #endregion

        #region IEquatable implementation

        /// <summary>Compares the current object with another object of the same type.</summary>
        /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
        /// <param name="other">An object to compare with this object.</param>
public bool Equals(ISettings other) {
            // Any ISettings that is not a webcam settings object becomes null through the as cast,
            // and the comparison then returns false.
            return Equals(other as IWebcamCaptureSettings);
        }

private bool Equals(IWebcamCaptureSettings other) {
            if (other == null)
                return false;

            // Two null Size? values compare equal through Nullable.Equals, so two settings with no
            // resolution chosen can still match.
            if (ReferenceEquals(this, other))
                return true;

            return
                other.VideoResolution.Equals(VideoResolution) &&
                Equals(other.VideoDeviceName, VideoDeviceName) &&
                Equals(other.VideoDeviceMoniker, VideoDeviceMoniker) &&
                other.ResizePreviewToFitInWindow == ResizePreviewToFitInWindow &&
                Equals(other.AudioDeviceSettings, AudioDeviceSettings);
        }
        #endregion

        #region Base object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as IWebcamCaptureSettings);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(@"WebcamCaptureSettings:{0}[VideoDeviceMoniker = {1}]{0}[VideoDeviceName = {2}]{0}[VideoResolution = {3}]{0}[AudioDeviceSettings = {4}]{0}[ResizePreviewToFitInWindow = {5}]",
                Environment.NewLine,
                VideoDeviceMoniker,
                VideoDeviceName,
                VideoResolution,
                AudioDeviceSettings,
                ResizePreviewToFitInWindow);
        }
        #endregion

        #region Equality operators

        /// <summary>
        /// Compares two WebcamCaptureSettings objects for equality
        /// </summary>
        /// <param name="leftValue">Left-side value to compare</param>
        /// <param name="rightValue">Right-side value to compare</param>
        /// <returns>True if both objects are equal or false otherwise</returns>
        public static bool operator ==(WebcamCaptureSettings leftValue, WebcamCaptureSettings rightValue)
        {
            // The static object.Equals is used rather than ==, so this does not recurse into the
            // operator. It handles null on either side and then calls the virtual Equals override.
            return Equals(leftValue, rightValue);
        }

        /// <summary>
        /// Compares two WebcamCaptureSettings objects for inequality
        /// </summary>
        /// <param name="leftValue">Left-side value to compare</param>
        /// <param name="rightValue">Right-side value to compare</param>
        /// <returns>True if both objects are not equal or false if they are</returns>
public static bool operator !=(WebcamCaptureSettings leftValue, WebcamCaptureSettings rightValue) {
            return !Equals(leftValue, rightValue);
        }
        #endregion

        #region Base override methods

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The multiply-and-xor may overflow int. The unchecked block lets it wrap instead of
            // throwing, even when the project enables overflow checking.
            unchecked
            {
                // An unset resolution hashes to 0. The hash covers the same five fields that
                // Equals compares, so equal settings get equal hashes, as long as
                // AudioDeviceSettings hashes consistently with its own Equals.
                int hashCode = VideoResolution.GetHashCode();
                hashCode = (hashCode * 397) ^ ResizePreviewToFitInWindow.GetHashCode();
                hashCode = (hashCode * 397) ^ (VideoDeviceName != null ? VideoDeviceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VideoDeviceMoniker != null ? VideoDeviceMoniker.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AudioDeviceSettings != null ? AudioDeviceSettings.GetHashCode() : 0);
                return hashCode;
            }
        }
        #endregion
    }
}
