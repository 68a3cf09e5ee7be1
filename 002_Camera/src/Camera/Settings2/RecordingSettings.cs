/*
 * Holds video recording settings (bitrate, recording after motion, duration, split duration, file
 * naming) plus audio parameters, and supports custom serialization, cloning and two kinds of
 * comparison. GetObjectData writes all ten values and the private constructor reads them back,
 * starting from SetDefaults so the optional entries fall back. Full equality and the hash cover
 * the six non-audio values, while CriticalSettingsEquals checks only bitrate and file naming. The
 * == operators go through the Equals(object) override, which accepts only this exact class.
 */
namespace Camera.Settings2
{
    using System;
    using System.Runtime.Serialization;
    using SettingsContract;

    [Serializable]
    public sealed class RecordingSettings : IRecordingSettings, ICriticalSettingsEquatable
    {
        public int Bitrate { get; set; }

        public TimeSpan AfterMotionDetectedRecordingInterval { get; set; }
        
        public TimeSpan RecordingDuration { get; set; }

        public TimeSpan RecordingSplitDuration { get; set; }

        public string FileNamePrefix { get; set; }

        public bool IsToUseCameraName { get; set; }

        public bool IncludeAudio { get; set; }

        public int BitsPerSample { get; set; }

        public int SampleRate { get; set; }

        public int Channels { get; set; }

        /// <summary>
        /// Bitrate, RecordingDuration, FileNamePrefix and IsToUseCameraName are required;
        /// AfterMotionDetectedRecordingInterval, RecordingSplitDuration and the audio values fall
        /// back to the defaults set just before.
        /// </summary>
        private RecordingSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            // The null check comes before SetDefaults here, so a null argument throws without
            // touching any property.
            if (serializationInfo == null)
            {
                throw new ArgumentNullException("serializationInfo");
            }
            SetDefaults();
            // GetInt32 throws when the entry is missing, so an old stream without Bitrate cannot
            // be read.
            Bitrate = serializationInfo.GetInt32("Bitrate");
            AfterMotionDetectedRecordingInterval = (TimeSpan) (TryGetValue(serializationInfo, "AfterMotionDetectedRecordingInterval", typeof (TimeSpan)) ?? AfterMotionDetectedRecordingInterval);
            RecordingDuration = (TimeSpan) serializationInfo.GetValue("RecordingDuration", typeof (TimeSpan));
            RecordingSplitDuration = (TimeSpan)(TryGetValue(serializationInfo, "RecordingSplitDuration", typeof (TimeSpan)) ?? RecordingSplitDuration);
            FileNamePrefix = serializationInfo.GetString("FileNamePrefix");
            IsToUseCameraName = (bool)serializationInfo.GetValue("IsToUseCameraName", typeof(bool));
            IncludeAudio = (bool)(TryGetValue(serializationInfo, "IncludeAudio", typeof(bool)) ?? IncludeAudio);
            BitsPerSample = (int)(TryGetValue(serializationInfo, "BitsPerSample", typeof(int)) ?? BitsPerSample);
            SampleRate = (int)(TryGetValue(serializationInfo, "SampleRate", typeof(int)) ?? SampleRate);
            Channels = (int)(TryGetValue(serializationInfo, "Channels", typeof(int)) ?? Channels);
        }

        public RecordingSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// All ten values are copied, including the audio ones that equality ignores.
        /// </summary>
        public object Clone()
        {
            return new RecordingSettings
                {
                    Bitrate = Bitrate,
                    AfterMotionDetectedRecordingInterval = AfterMotionDetectedRecordingInterval, 
                    FileNamePrefix = FileNamePrefix, 
                    RecordingDuration = RecordingDuration, 
                    RecordingSplitDuration = RecordingSplitDuration,
                    IsToUseCameraName = IsToUseCameraName,
                    IncludeAudio = IncludeAudio,
                    BitsPerSample = BitsPerSample,
                    SampleRate = SampleRate,
                    Channels = Channels
                };
        }

        /// <summary>
        /// Only a missing entry is treated as absent here; a stored value that cannot be converted
        /// to propertyType still throws InvalidCastException.
        /// </summary>
        private static object TryGetValue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("Bitrate", Bitrate);
            info.AddValue("AfterMotionDetectedRecordingInterval", AfterMotionDetectedRecordingInterval);
            info.AddValue("RecordingDuration", RecordingDuration);
            info.AddValue("RecordingSplitDuration", RecordingSplitDuration);
            info.AddValue("FileNamePrefix", FileNamePrefix);
            info.AddValue("IsToUseCameraName", IsToUseCameraName, typeof(bool));
            info.AddValue("IncludeAudio", IncludeAudio, typeof(bool));
            info.AddValue("BitsPerSample", BitsPerSample);
            info.AddValue("SampleRate", SampleRate);
            info.AddValue("Channels", Channels);
        }

        /// <summary>
        /// Accepts any IRecordingSettings implementation, unlike the Equals(object) override, which
        /// demands this exact class.
        /// </summary>
        public bool Equals(ISettings other)
        {
            return Equals(other as IRecordingSettings);
        }

        /// <summary>
        /// Audio values are not reset here, so a new or deserialized instance without audio entries
        /// keeps false and 0 for them.
        /// </summary>
        public void SetDefaults()
        {
            Bitrate = 700;
            FileNamePrefix = string.Empty;
            AfterMotionDetectedRecordingInterval = TimeSpan.FromSeconds(30);
            RecordingDuration = TimeSpan.FromMinutes(10);
            RecordingSplitDuration = TimeSpan.FromMinutes(60);
            IsToUseCameraName = true;
        }

        /// <summary>
        /// Two settings match when bitrates are equal and either both use the camera name, or their
        /// prefixes are equal. For example, bitrate 700 on both sides, both flags true and prefixes
        /// "a" and "b" still match; with one flag false the prefixes must be identical.
        /// </summary>
        public bool CriticalSettingsEquals(ISettings settings)
        {
            var recordingSettings = settings as IRecordingSettings;
            if (recordingSettings == null)
            {
                return false;
            }
            // True only when both flags are true; if both are false the prefixes must still match.
            var isCameraNameUsedForBothObjects = IsToUseCameraName && IsToUseCameraName == recordingSettings.IsToUseCameraName;
            return Bitrate == recordingSettings.Bitrate &&
                    (isCameraNameUsedForBothObjects || FileNamePrefix == recordingSettings.FileNamePrefix);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type check, so a derived or other IRecordingSettings type never equals this
            // through Equals(object).
            if (obj.GetType() != typeof (RecordingSettings))
            {
                return false;
            }
            // Casting to the interface picks the private overload below instead of recursing into
            // this override.
            return Equals((IRecordingSettings) ((RecordingSettings) obj));
        }

        public override int GetHashCode()
        {
            // Audio values are left out, matching the equality; TimeSpans add only whole seconds,
            // e.g. 30.7 s counts as 30.
            int hash = Bitrate.GetHashCode();
            hash = (hash*397) ^ (int) AfterMotionDetectedRecordingInterval.TotalSeconds;
            hash = (hash*397) ^ (int) RecordingDuration.TotalSeconds;
            hash = (hash*397) ^ (int) RecordingSplitDuration.TotalSeconds;
            hash = (hash*397) ^ (FileNamePrefix != null ? FileNamePrefix.GetHashCode() : 0);
            return (hash*397) ^ IsToUseCameraName.GetHashCode();
        }

        /// <summary>
        /// Bitrate is compared through the static object.Equals, which compares the boxed integers
        /// by value.
        /// </summary>
        private bool Equals(IRecordingSettings other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Audio values play no part in equality.
            return Equals(other.Bitrate, Bitrate) &&
                   other.AfterMotionDetectedRecordingInterval == AfterMotionDetectedRecordingInterval &&
                   other.RecordingDuration == RecordingDuration && other.RecordingSplitDuration == RecordingSplitDuration &&
                   other.IsToUseCameraName == IsToUseCameraName &&
                   string.Equals(other.FileNamePrefix, FileNamePrefix);
        }

        public static bool operator ==(RecordingSettings lvalue, RecordingSettings rvalue)
        {
            // The static object.Equals handles nulls on either side, then calls the Equals(object)
            // override.
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(RecordingSettings lvalue, RecordingSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }
}
