/*
 * Holds the alert configuration in three parts: SMTP server, email and SMS settings. It provides
 * deep copying, ISerializable serialization under fixed entry names, and value equality. The
 * public constructor fills every part with defaults, and the private constructor rebuilds the
 * parts from serialized entries. Hashing combines the parts in the same order that Equals compares
 * them.
 */
using System;
using System.Runtime.Serialization;
using SettingsContract;
using Camera.Settings2;

namespace Camera.Settings2
{
    [Serializable]
    public sealed class AlertSettings : IAlertSettings, ISerializable
    {
        public ISmtpServerConfig SmtpServerConfig { get; set; }
        public IEmailSettings EmailSettings { get; set; }
        public ISmsSettings SmsSettings { get; set; }

        public AlertSettings()
        {
            SetDefaults();
        }

        #region Implementation of ICloneable.

        /// <summary>
        /// Deep copy: each part's own Clone is called and cast back, so every part must be non-null
        /// here or the call throws a NullReferenceException.
        /// </summary>
        public object Clone()
        {
            return new AlertSettings
                       {
                           SmtpServerConfig = (ISmtpServerConfig) SmtpServerConfig.Clone(),
                           EmailSettings = (IEmailSettings) EmailSettings.Clone(),
                           SmsSettings = (ISmsSettings)SmsSettings.Clone()
                       };
        }

        #endregion Implementation of ICloneable.

        #region Serialization code.

        #region Implementation of ISerializable

        /// <summary>
        /// The serialization infrastructure calls this instead of the public constructor, so no
        /// defaults are set. Entry names must match GetObjectData, and a missing entry makes
        /// GetValue throw a SerializationException rather than fall back.
        /// </summary>
        private AlertSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");

            SmtpServerConfig = (ISmtpServerConfig)serializationInfo.GetValue("SmtpServerConfig", typeof(ISmtpServerConfig));
            EmailSettings = (IEmailSettings)serializationInfo.GetValue("EmailSettings", typeof(IEmailSettings));

            SmsSettings = (ISmsSettings)serializationInfo.GetValue("SmsSettings", typeof(ISmsSettings));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("SmtpServerConfig", SmtpServerConfig, typeof(ISmtpServerConfig));
            info.AddValue("EmailSettings", EmailSettings, typeof(IEmailSettings));

            info.AddValue("SmsSettings", SmsSettings, typeof(ISmsSettings));
        }

        #endregion Implementation of ISerializable

        #endregion Serialization code.

        #region Default Settings.

        public void SetDefaults()
        {
            // Port 25 is the only value set explicitly; the other parts keep their own
            // constructors' defaults.
            SmtpServerConfig = new SmtpServerConfig { PortNo = 25 };
            EmailSettings = new EmailSettings();
            SmsSettings = new SmsSettings();
        }

        #endregion Default Settings.

        #region Comparison code.

        public bool Equals(ISettings other)
        {
            return Equals(other as IAlertSettings);
        }

        /// <summary>
        /// Parts are compared with the static object.Equals, which treats two null parts as equal
        /// and otherwise defers to each part's own Equals.
        /// </summary>
        private bool Equals(IAlertSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Equals(other.SmtpServerConfig, SmtpServerConfig) &&
                   Equals(other.EmailSettings, EmailSettings) &&
                   Equals(other.SmsSettings, SmsSettings);
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for anything that is not an AlertSettings, and the private
            // overload turns that null into false.
            return Equals((IAlertSettings) (obj as AlertSettings));
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before each XOR makes the result depend on the order the parts
            // are combined in.
            int hashCode = SmtpServerConfig != null ? SmtpServerConfig.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ EmailSettings.GetHashCode();
            hashCode = (hashCode * 397) ^ SmsSettings.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false when only one is null;
        /// otherwise it calls the overridden Equals.
        /// </summary>
        public static bool operator ==(AlertSettings lvalue, AlertSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(AlertSettings lvalue, AlertSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }

        #endregion Comparison code.
    }
}
