/*
 * Holds the photo capture settings (file name prefix, interval between shots, total duration, JPEG
 * quality and whether the camera name is used as prefix) with custom serialization, cloning and
 * value equality. Both constructors call SetDefaults first, so an entry the deserializing
 * constructor treats as optional keeps its default. GetObjectData writes the same five names the
 * private constructor reads back. Equality compares all five values against any IPhotoSettings,
 * and the hash uses the same fields so equal objects hash alike.
 */
namespace Camera.Settings2
{
    using System;
    using System.Runtime.Serialization;
    using SettingsContract;

    [Serializable]
    public sealed class PhotoSettings : IPhotoSettings
    {
        public string FileNamePrefix { get; set; }

        public TimeSpan PhotoInterval { get; set; }

        public TimeSpan Duration { get; set; }

        public short JpegQuality { get; set; }

        public bool IsToUseCameraNameAsPrefix { get; set; }

        private PhotoSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            // Defaults are set first so PhotoInterval and Duration already hold 2 s and 30 s when
            // their entries are missing or unreadable.
            SetDefaults();
            if (serializationInfo == null)
            {
                throw new ArgumentNullException("serializationInfo");
            }
            // FileNamePrefix, JpegQuality and IsToUseCameraNameAsPrefix are required: a missing
            // entry makes SerializationInfo throw and deserialization fails.
            FileNamePrefix = serializationInfo.GetString("FileNamePrefix");
            // TryGetValue yields null for a missing or unconvertible entry, so ?? keeps the
            // default set above.
            PhotoInterval = (TimeSpan) (TryGetValue(serializationInfo, "PhotoInterval", typeof (TimeSpan)) ?? PhotoInterval);
            Duration = (TimeSpan) (TryGetValue(serializationInfo, "Duration", typeof (TimeSpan)) ?? Duration);
            JpegQuality = (short) serializationInfo.GetValue("JpegQuality", typeof (short));
            IsToUseCameraNameAsPrefix = (bool)serializationInfo.GetValue("IsToUseCameraNameAsPrefix", typeof(bool));
        }

        public PhotoSettings()
        {
            SetDefaults();
        }

        public object Clone()
        {
            // Every property is a string, TimeSpan, short or bool, so the copy shares no mutable
            // state with this instance.
            return new PhotoSettings
            {
                FileNamePrefix = FileNamePrefix, 
                JpegQuality = JpegQuality, 
                Duration = Duration,
                PhotoInterval = PhotoInterval,
                IsToUseCameraNameAsPrefix = IsToUseCameraNameAsPrefix
            };
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("FileNamePrefix", FileNamePrefix);
            info.AddValue("PhotoInterval", PhotoInterval);
            info.AddValue("Duration", Duration);
            info.AddValue("JpegQuality", JpegQuality, typeof (short));
            info.AddValue("IsToUseCameraNameAsPrefix", IsToUseCameraNameAsPrefix, typeof(bool));
        }

        /// <summary>
        /// Any ISettings that is not an IPhotoSettings becomes null here and compares unequal.
        /// </summary>
        public bool Equals(ISettings other)
        {
            return Equals(other as IPhotoSettings);
        }

        public void SetDefaults()
        {
            PhotoInterval = TimeSpan.FromSeconds(2);
            FileNamePrefix = string.Empty;
            JpegQuality = 75;
            Duration = TimeSpan.FromSeconds(30);
            IsToUseCameraNameAsPrefix = true;
        }

        private bool Equals(IPhotoSettings other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static string.Equals treats two null prefixes as equal, and a null prefix never
            // equals an empty one.
            return string.Equals(other.FileNamePrefix, FileNamePrefix) && other.PhotoInterval == PhotoInterval &&
                other.Duration == Duration && other.JpegQuality == JpegQuality
                && other.IsToUseCameraNameAsPrefix == IsToUseCameraNameAsPrefix;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPhotoSettings);
        }

        public override int GetHashCode()
        {
            // TimeSpans contribute whole seconds only, e.g. 2.4 s and 2.9 s both give 2; values
            // that are equal still hash the same.
            int hashCode = FileNamePrefix != null
                          ? FileNamePrefix.GetHashCode()
                          : 0;
            hashCode = (hashCode*397) ^ (int) PhotoInterval.TotalSeconds;
            hashCode = (hashCode*397) ^ (int) Duration.TotalSeconds;
            hashCode = (hashCode*397) ^ JpegQuality;
            return (hashCode*97) ^ IsToUseCameraNameAsPrefix.GetHashCode();
        }

        public static bool operator ==(PhotoSettings lvalue, PhotoSettings rvalue)
        {
            // This resolves to the static object.Equals, which returns true for two nulls and
            // false for one null before calling the instance override.
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(PhotoSettings lvalue, PhotoSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }

        /// <summary>
        /// Returns null when the name is absent (SerializationException) or the stored value cannot
        /// be converted to propertyType (InvalidCastException).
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
            catch (InvalidCastException)
            {
                return null;
            }
        }
    }
}
