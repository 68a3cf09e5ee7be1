/*
 * Holds the connection and display settings for an IP camera and persists them through the
 * ISerializable pattern. GetObjectData writes every property under a key taken from StringTable,
 * passing the user name and password through Encrypt. The private constructor reads those keys
 * back after SetDefaults has run. Optional entries go through TryGetValue, so a missing entry
 * leaves its default in place. Equals, GetHashCode and CriticalSettingsEquals all compare the same
 * set of connection fields, and Clone builds a fresh instance from the current values.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using DSUtilities.Security;
using SettingsContract;
using StringTable = Localization2.StringTable;

namespace Camera.Settings2 {
    [Serializable]
    public sealed class IPCameraCaptureSettings : IIPCameraCaptureSettings, ICaptureSettings, SettingsContract.ISettings, ICloneable, IEquatable<SettingsContract.ISettings>, ICriticalSettingsEquatable, ISerializable {
        /// <summary>
        /// Built in both constructors from the same two StringTable entries, so Encrypt and Decrypt
        /// on any instance use matching arguments.
        /// </summary>
        readonly Encrypter _encrypter;

        /// <summary>
        /// A new instance starts with HttpPort 80, RtspPort 554 and preview resizing on; every
        /// other property stays null or false.
        /// </summary>
        public IPCameraCaptureSettings() {
            _encrypter = new Encrypter(StringTable.G74FyjEUog(4598), StringTable.G74FyjEUog(4650));
            SetDefaults();
        }

        /// <summary>
        /// SetDefaults runs before any read, so properties skipped by the early return or by a
        /// missing optional entry keep their default values.
        /// </summary>
        IPCameraCaptureSettings(SerializationInfo serializationInfo, StreamingContext context) {
            _encrypter = new Encrypter(StringTable.G74FyjEUog(4598), StringTable.G74FyjEUog(4650));
            if (serializationInfo == null) throw new ArgumentNullException(StringTable.G74FyjEUog(1700));

            SetDefaults();

            BrandName = serializationInfo.GetString(StringTable.G74FyjEUog(4670));

            // When the stored brand equals this table entry, reading stops here and the instance
            // keeps its defaults: ports 80 and 554, resizing on, every string null.
            if (String.Equals(BrandName, StringTable.G74FyjEUog(4692))) return;

            ModelName = serializationInfo.GetString(StringTable.G74FyjEUog(4730));
            // The key is first read as a string; if that fails, it is looked up again as an int.
            // If the key is missing, both lookups return null and CameraNumber stays null.
            var cameraNumberFromString = TryGetValue(serializationInfo, StringTable.G74FyjEUog(4752), typeof (string));

            CameraNumber = cameraNumberFromString != null
                               ? cameraNumberFromString.ToString()
                               : (string) TryGetValue(serializationInfo, StringTable.G74FyjEUog(4752), typeof (int));

            // The resolution list is optional, and the property stays null when the entry is
            // absent or has another type.
            var cameraResolutions = TryGetValue(serializationInfo, StringTable.G74FyjEUog(4780), typeof (System.Collections.Generic.List<Size>));

            if (cameraResolutions != null)
                OnvifCameraResolutions = (System.Collections.Generic.List<Size>) cameraResolutions;

            // An absent or unreadable entry yields false.
            var isOnvifCamera = TryGetValue(serializationInfo, StringTable.G74FyjEUog(4834), typeof (bool));
            IsOnvifCamera = isOnvifCamera != null && (bool) isOnvifCamera;

            // These entries are read directly rather than through TryGetValue, so a missing key
            // makes SerializationInfo throw SerializationException and deserialization fails.
            IPAddress = serializationInfo.GetString(StringTable.G74FyjEUog(4852));
            IsAuthenticationRequired =
                (bool) serializationInfo.GetValue(StringTable.G74FyjEUog(4874), typeof (bool));
            HttpPort = serializationInfo.GetInt32(StringTable.G74FyjEUog(4926));
            GenericImageUrl = serializationInfo.GetString(StringTable.G74FyjEUog(4946));
            // Credentials are stored encrypted, and Decrypt hands back the stored text unchanged
            // when it cannot be decrypted.
            UserName = Decrypt(serializationInfo.GetString(StringTable.G74FyjEUog(4980)));
            Password = Decrypt(serializationInfo.GetString(StringTable.G74FyjEUog(5000)));
            VideoResolution =
                (Size?) serializationInfo.GetValue(StringTable.G74FyjEUog(2164), typeof (Size?));
            // On a missing entry the value falls back to the current property, which SetDefaults
            // has just set to true.
            ResizePreviewToFitInWindow =
                (bool) (TryGetValue(serializationInfo, StringTable.G74FyjEUog(5020), typeof (bool)) ?? ResizePreviewToFitInWindow);
            RtspPort = serializationInfo.GetInt32(StringTable.G74FyjEUog(5076));
        }

        /// <summary>
        /// A null or empty input is returned as is, which mirrors Encrypt, so empty credentials
        /// round-trip without touching the encrypter.
        /// </summary>
        string Decrypt(string dataToDecrypt) {
            if (String.IsNullOrEmpty(dataToDecrypt)) return dataToDecrypt;

            try {
                return _encrypter.Decrypt(dataToDecrypt);
            }
            catch (FormatException) {
                // If the IP camera settings aren"t encrypted, string fails to be decrypted, returns the original string.
                return dataToDecrypt;
            }
            catch (OverflowException) {
                // If the IP camera settings aren"t encrypted, string fails to be decrypted, returns the original string.
                return dataToDecrypt;
            }
            catch (IndexOutOfRangeException) {
                // If the IP camera settings aren"t encrypted, the decryption fails, returns the original string.
                return dataToDecrypt;
            }
        }
        /// <summary>
        /// Only these three properties are reset; calling it on a populated instance leaves every
        /// other property unchanged.
        /// </summary>
        public void SetDefaults() {
            HttpPort = 80;
            RtspPort = 554;
            ResizePreviewToFitInWindow = true;
        }
        /// <summary>
        /// Any ISettings that is not an IIPCameraCaptureSettings gives false. GenericImageUrl,
        /// ResizePreviewToFitInWindow and OnvifCameraResolutions are not compared, so two settings
        /// that differ only in GenericImageUrl count as equal.
        /// </summary>
        public bool CriticalSettingsEquals(SettingsContract.ISettings settings) {
            var other = settings as IIPCameraCaptureSettings;
            if (other == null) return false;

            return String.Equals(other.BrandName, BrandName) &&
                   String.Equals(other.ModelName, ModelName) &&
                   other.CameraNumber == CameraNumber &&
                   other.HttpPort == HttpPort &&
                   String.Equals(other.IPAddress, IPAddress) &&
                   other.IsAuthenticationRequired == IsAuthenticationRequired &&
                   String.Equals(other.UserName, UserName) &&
                   String.Equals(other.Password, Password) &&
                   other.RtspPort == RtspPort &&
                   Object.Equals(other.VideoResolution, VideoResolution) &&
                   IsOnvifCamera == other.IsOnvifCamera;
        }

        public Size? VideoResolution { get; set; }
        public bool ResizePreviewToFitInWindow { get; set; }
        public string BrandName { get; set; }

        /// <summary>
        /// GetHashCode reads this backing field directly instead of going through the property.
        /// </summary>
        string _modelName;

        public string ModelName {
            get {
                return _modelName;
            }
            set {
                _modelName = value;
            }
        }

        public string IPAddress { get; set; }
        public int HttpPort { get; set; }
        public int RtspPort { get; set; }
        public string GenericImageUrl { get; set; }
        public bool IsAuthenticationRequired { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string CameraNumber { get; set; }
        public bool IsOnvifCamera { get; set; }
        public System.Collections.Generic.List<Size> OnvifCameraResolutions { get; set; }

        /// <summary>
        /// Writes 14 entries whose keys must match those read in the deserialization constructor;
        /// SerializationInfo is keyed by name, so the write order does not matter.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) throw new ArgumentNullException(StringTable.G74FyjEUog(2000));

            info.AddValue(StringTable.G74FyjEUog(4670), BrandName);
            info.AddValue(StringTable.G74FyjEUog(4752), CameraNumber);
            info.AddValue(StringTable.G74FyjEUog(4852), IPAddress);
            info.AddValue(StringTable.G74FyjEUog(4874), IsAuthenticationRequired, typeof (bool));
            info.AddValue(StringTable.G74FyjEUog(4730), ModelName);
            info.AddValue(StringTable.G74FyjEUog(4926), HttpPort);
            info.AddValue(StringTable.G74FyjEUog(4946), GenericImageUrl);
            info.AddValue(StringTable.G74FyjEUog(4980), Encrypt(UserName));
            info.AddValue(StringTable.G74FyjEUog(5000), Encrypt(Password));
            // The value is written with type Size?, the same type the constructor requests when
            // reading it back.
            info.AddValue(StringTable.G74FyjEUog(2164), VideoResolution, typeof (Size?));
            info.AddValue(StringTable.G74FyjEUog(5020), ResizePreviewToFitInWindow, typeof (bool));
            info.AddValue(StringTable.G74FyjEUog(5076), RtspPort);
            info.AddValue(StringTable.G74FyjEUog(4834), IsOnvifCamera);
            info.AddValue(StringTable.G74FyjEUog(4780), OnvifCameraResolutions);
        }

        /// <summary>
        /// Null or empty values are passed through unencrypted, so Decrypt sees them unchanged on
        /// the way back.
        /// </summary>
        string Encrypt(string dataToEncrypt) {
            return String.IsNullOrEmpty(dataToEncrypt) ? dataToEncrypt : _encrypter.Encrypt(dataToEncrypt);
        }

        #region Clone

        /// <summary>
        /// The object initializer runs the public constructor, so SetDefaults executes first and
        /// its values are then overwritten. The credentials are copied in plain form, and the same
        /// resolution list reference is assigned to the clone.
        /// </summary>
        public object Clone() {
            return new IPCameraCaptureSettings {
                                                   BrandName = BrandName,
                                                   CameraNumber = CameraNumber,
                                                   IPAddress = IPAddress,
                                                   IsAuthenticationRequired = IsAuthenticationRequired,
                                                   ModelName = ModelName,
                                                   Password = Password,
                                                   HttpPort = HttpPort,
                                                   GenericImageUrl = GenericImageUrl,
                                                   UserName = UserName,
                                                   VideoResolution = VideoResolution,
                                                   RtspPort = RtspPort,
                                                   ResizePreviewToFitInWindow = ResizePreviewToFitInWindow,
                                                   IsOnvifCamera = IsOnvifCamera,
                                                   OnvifCameraResolutions = OnvifCameraResolutions
                                               };
        }

        #endregion

        #region Equality members

        /// <summary>
        /// Any value that is not an IIPCameraCaptureSettings becomes null and so compares as
        /// unequal.
        /// </summary>
        public bool Equals(SettingsContract.ISettings other) {
            return Equals(other as IIPCameraCaptureSettings);
        }

        /// <summary>
        /// Routes through the same typed comparison as the ISettings overload.
        /// </summary>
        public override bool Equals(object obj) {
            return Equals(obj as IIPCameraCaptureSettings);
        }

        /// <summary>
        /// Joins 13 table strings with newlines into one format string; the 13 arguments must stay
        /// in the order their placeholders appear there.
        /// </summary>
        public override string ToString() {
            return string.Format(
                StringTable.G74FyjEUog(5096) + Environment.NewLine +
                StringTable.G74FyjEUog(5130) + Environment.NewLine +
                StringTable.G74FyjEUog(5172) + Environment.NewLine +
                StringTable.G74FyjEUog(5206) + Environment.NewLine +
                StringTable.G74FyjEUog(5242) + Environment.NewLine +
                StringTable.G74FyjEUog(5308) + Environment.NewLine +
                StringTable.G74FyjEUog(5344) + Environment.NewLine +
                StringTable.G74FyjEUog(5378) + Environment.NewLine +
                StringTable.G74FyjEUog(5412) + Environment.NewLine +
                StringTable.G74FyjEUog(5446) + Environment.NewLine +
                StringTable.G74FyjEUog(5494) + Environment.NewLine +
                StringTable.G74FyjEUog(5566) + Environment.NewLine +
                StringTable.G74FyjEUog(5612),
                BrandName, CameraNumber, HttpPort, IPAddress, IsAuthenticationRequired, ModelName, Password, RtspPort, UserName, VideoResolution, ResizePreviewToFitInWindow, IsOnvifCamera, OnvifCameraResolutions);
        }

        /// <summary>
        /// Object.Equals returns true when both sides are null or the same reference, false when
        /// only one is null, and otherwise calls the overridden Equals.
        /// </summary>
        public static bool operator ==(IPCameraCaptureSettings leftValue, IPCameraCaptureSettings rightValue) {
            return Equals(leftValue, rightValue);
        }

        public static bool operator !=(IPCameraCaptureSettings leftValue, IPCameraCaptureSettings rightValue) {
            return !Equals(leftValue, rightValue);
        }

        /// <summary>
        /// Turns a missing key (SerializationException) or a type the stored value cannot become
        /// (InvalidCastException) into null, which lets callers treat entries as optional.
        /// </summary>
        static object TryGetValue(SerializationInfo serializationInfo, string propertyName, Type propertyType) {
            try {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (SerializationException) {
                return null;
            }
            catch (InvalidCastException) {
                return null;
            }
        }

        /// <summary>
        /// Compares the same fields as CriticalSettingsEquals, starting with a reference check so
        /// that an instance compared with itself returns true at once.
        /// </summary>
        bool Equals(IIPCameraCaptureSettings other) {
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            return Equals(other.VideoResolution, VideoResolution) &&
                   String.Equals(other.BrandName, BrandName) &&
                   String.Equals(other.ModelName, ModelName) &&
                   String.Equals(other.IPAddress, IPAddress) &&
                   other.HttpPort == HttpPort &&
                   other.RtspPort == RtspPort &&
                   other.IsAuthenticationRequired == IsAuthenticationRequired &&
                   String.Equals(other.UserName, UserName) &&
                   String.Equals(other.Password, Password) &&
                   other.CameraNumber == CameraNumber &&
                   IsOnvifCamera == other.IsOnvifCamera;
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares, so equal instances give equal hashes.
        /// The unchecked block lets the repeated multiplication by 397 wrap on overflow instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                // With ModelName null the seed is 0. A VideoResolution with no value hashes to 0,
                // so the next step keeps result at 0.
                int result = _modelName != null ? _modelName.GetHashCode() : 0;
                result = (result * 397) ^ VideoResolution.GetHashCode();
                result = (result * 397) ^ (BrandName != null ? BrandName.GetHashCode() : 0);
                result = (result * 397) ^ (IPAddress != null ? IPAddress.GetHashCode() : 0);
                // For example, a result of 0 followed by HttpPort 80 gives (0 * 397) ^ 80 = 80.
                result = (result * 397) ^ HttpPort;
                result = (result * 397) ^ RtspPort;
                result = (result * 397) ^ IsAuthenticationRequired.GetHashCode();
                result = (result * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                result = (result * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                result = (result * 397) ^ (CameraNumber != null ? CameraNumber.GetHashCode() : 0);
                result = (result * 397) ^ IsOnvifCamera.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
