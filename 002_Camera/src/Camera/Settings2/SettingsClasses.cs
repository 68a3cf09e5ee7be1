/*
 * Defines the camera's settings value types: an SMTP server configuration, the settings for a text
 * label drawn over the frame, and helpers that convert between 0–255 alpha and percent
 * transparency. Both settings classes compare by value over all their properties, hash over the
 * same properties, and clone by copying every property. The text label class controls its own
 * serialization. GetObjectData writes each property under a PropertyNamesPath key. The
 * deserializing constructor applies the defaults first, then reads the keys back, so optional keys
 * that are missing keep their default values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security;
using SettingsContract;

namespace Camera.Settings2
{
    #region Smtp Server Config

    /// <summary>
    /// Value object for mail server settings. Two instances are equal only when all six properties
    /// match and both have exactly this runtime type.
    /// </summary>
    [Serializable]
    public class SmtpServerConfig : ISmtpServerConfig, IEquatable<ISmtpServerConfig>, ICloneable
    {
        public string Host { get; set; }

        public int PortNo { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public SecurityType SecurityType { get; set; }

        /// <summary>
        /// Strings start empty rather than null. PortNo stays 0 and IsAuthenticationRequired stays
        /// false.
        /// </summary>
        public SmtpServerConfig()
        {
            this.Host = string.Empty;
            this.Username = string.Empty;
            this.Password = string.Empty;
            this.SecurityType = SecurityType.Auto;
        }

        /// <summary>
        /// Arguments are stored as given, without validation. Null strings are accepted, and
        /// GetHashCode treats a null string as 0.
        /// </summary>
        public SmtpServerConfig(string host, int port, bool authenticationRequired, string userName, string password, SecurityType connectionType)
        {
            this.Host = host;
            this.PortNo = port;
            this.IsAuthenticationRequired = authenticationRequired;
            this.Username = userName;
            this.Password = password;
            this.SecurityType = connectionType;
        }

        #region ICloneable Members


        /// <summary>
        /// Copies all six properties, so the result compares equal to the source through Equals.
        /// </summary>
        public object Clone()
        {
            return new SmtpServerConfig
                                          {
                                              Host = this.Host,
                                              PortNo = this.PortNo,
                                              IsAuthenticationRequired = this.IsAuthenticationRequired,
                                              Username = this.Username,
                                              Password = this.Password,
                                              SecurityType = this.SecurityType
                                          };
        }

        #endregion

        /// <summary>
        /// Requires an exact type match, so an instance of a derived class never equals a base
        /// instance. The value comparison is then left to the interface overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (SmtpServerConfig)) return false;
            return Equals((ISmtpServerConfig) ((SmtpServerConfig) obj));
        }

        /// <summary>
        /// Uses the same six members as Equals, so equal configs hash equally. Each step multiplies
        /// by 397 and XORs in the next member. In an unchecked context, overflow wraps around
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            int result = Host != null ? Host.GetHashCode() : 0;
            result = (result*397) ^ PortNo;
            result = (result*397) ^ IsAuthenticationRequired.GetHashCode();
            result = (result*397) ^ (Username != null ? Username.GetHashCode() : 0);
            result = (result*397) ^ (Password != null ? Password.GetHashCode() : 0);
            result = (result*397) ^ (int) SecurityType;
            return result;
        }

        #region IEquatable<ISmtpServerConfig> Members

        /// <summary>
        /// The static object.Equals(null, config) is true only when config is null. The GetType
        /// check means another ISmtpServerConfig implementation is never equal, even with identical
        /// values. Strings are compared ordinally.
        /// </summary>
        public bool Equals(ISmtpServerConfig config)
        {
            if (Equals(null, config) || GetType() != config.GetType()) return false;
            return Host == config.Host && 
                PortNo == config.PortNo && 
                IsAuthenticationRequired == config.IsAuthenticationRequired && 
                Username == config.Username && 
                Password == config.Password && 
                SecurityType == config.SecurityType;
        }

        #endregion

        /// <summary>
        /// The static object.Equals treats two nulls as equal and one null as unequal, and
        /// otherwise calls the virtual Equals(object).
        /// </summary>
        public static bool operator ==(SmtpServerConfig left, SmtpServerConfig right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SmtpServerConfig left, SmtpServerConfig right)
        {
            return !Equals(left, right);
        }
    }

    #endregion

    #region Text Label

    /// <summary>
    /// Describes one text overlay: its content as RTF, its position, colours, opacity and level.
    /// Level takes part in equality and serialization like every other property.
    /// </summary>
    [Serializable]
    public sealed class TextLabelSettings : ITextLabelSettings, IGenericTextLabelSettings, ISettings, ICloneable, IEquatable<ISettings>, ISerializable, IOrderable
    {
        #region Properties

        public bool Enabled { get; set; }

        public string RtfString { get; set; }

        public double X { get; set; }

        public Color ForeColor { get; set; }

        public double FontSizeScalingFactor { get; set; }

        public double Y { get; set; }

        public FrameCorner Location { get; set; }

        public Color BackColor { get; set; }

        public int AlphaValue { get; set; }

        public bool IsTrialMessage { get; set; }

        public int Level { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Called by the formatter when deserializing. It must read the same keys that
        /// GetObjectData writes.
        /// </summary>
        private TextLabelSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null)
                throw new ArgumentNullException(nameof(serializationInfo));

            // Defaults are applied before anything is read, because each optional read falls back
            // with ?? to the value already held. For example, data without the Level key makes
            // TryGetvalue return null, so Level stays 1.
            SetDefaults();

            Enabled = (bool?) TryGetvalue(serializationInfo, PropertyNamesPath.EnabledProperty, typeof (bool)) ?? Enabled;
            // These four keys are required. Reading them directly throws if a key is absent, which
            // stops deserialization.
            RtfString = serializationInfo.GetString(PropertyNamesPath.RtfStringProperty);
            X = (double) serializationInfo.GetValue(PropertyNamesPath.XProperty, typeof (double));
            Y = (double) serializationInfo.GetValue(PropertyNamesPath.YProperty, typeof (double));
            FontSizeScalingFactor = (double) serializationInfo.GetValue(PropertyNamesPath.FontSizeScalingFactorProperty, typeof (double));
            Location = (FrameCorner?) TryGetvalue(serializationInfo, PropertyNamesPath.LocationProperty, typeof (FrameCorner)) ?? Location;
            BackColor = (Color?) TryGetvalue(serializationInfo, PropertyNamesPath.BackColorProperty, typeof (Color)) ?? BackColor;
            AlphaValue = (int?) TryGetvalue(serializationInfo, PropertyNamesPath.AlphaValueProperty, typeof (int)) ?? AlphaValue;
            ForeColor = (Color?) TryGetvalue(serializationInfo, PropertyNamesPath.ForeColorProperty, typeof (Color)) ?? ForeColor;
            IsTrialMessage = (bool?) TryGetvalue(serializationInfo, PropertyNamesPath.IsTrialMessageProperty, typeof (bool)) ?? IsTrialMessage;
            Level = (int?) TryGetvalue(serializationInfo, PropertyNamesPath.LevelProperty, typeof (int)) ?? Level;
        }

        /// <summary>
        /// Returns <c>Null</c> if the property name does not exist in the serialization data
        /// structure; otherwise, the value of the requested property.
        /// </summary>
        private static object TryGetvalue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            // Any failure gives null, including a missing name or a value that cannot be converted
            // to propertyType. The caller then keeps its current value.
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public TextLabelSettings()
        {
            SetDefaults();
        }

        #endregion

        #region Clone

        /// <summary>
        /// Copies all eleven properties. The copy compares equal to the source.
        /// </summary>
        public object Clone()
        {
            return new TextLabelSettings
                       {
                           Level = Level,
                           Enabled = Enabled,
                           X = X,
                           Y = Y,
                           RtfString = RtfString,
                           FontSizeScalingFactor = FontSizeScalingFactor,
                           Location = Location,
                           BackColor = BackColor,
                           AlphaValue = AlphaValue,
                           ForeColor = ForeColor,
                           IsTrialMessage = IsTrialMessage
                       };
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Writes all eleven properties. Renaming a key here without renaming it in the
        /// deserializing constructor would make the optional values fall back to defaults, and the
        /// required ones throw.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            info.AddValue(PropertyNamesPath.EnabledProperty, Enabled, typeof (bool));
            info.AddValue(PropertyNamesPath.RtfStringProperty, RtfString);
            info.AddValue(PropertyNamesPath.XProperty, X, typeof (double));
            info.AddValue(PropertyNamesPath.YProperty, Y, typeof (double));
            info.AddValue(PropertyNamesPath.FontSizeScalingFactorProperty, FontSizeScalingFactor, typeof (double));
            info.AddValue(PropertyNamesPath.LocationProperty, Location, typeof (FrameCorner));
            info.AddValue(PropertyNamesPath.BackColorProperty, BackColor, typeof (Color));
            info.AddValue(PropertyNamesPath.AlphaValueProperty, AlphaValue);
            info.AddValue(PropertyNamesPath.ForeColorProperty, ForeColor, typeof (Color));
            info.AddValue(PropertyNamesPath.IsTrialMessageProperty, IsTrialMessage, typeof(bool));
            info.AddValue(PropertyNamesPath.LevelProperty, Level);
        }

        #endregion

        #region ITextLabelSettings Members

        /// <summary>
        /// A non-label ISettings, or null, becomes null through the as-cast and compares unequal.
        /// Unlike Equals(object), this path does not require the exact runtime type.
        /// </summary>
        public bool Equals(ISettings other)
        {
            return Equals(other as ITextLabelSettings);
        }

        /// <summary>
        /// Set the properties to their default values.
        /// </summary>
        public void SetDefaults()
        {
            // The font size is this share of the frame width, the same as the date/time label's.
            FontSizeScalingFactor = 0.03246;
            Level = 1;
            Enabled = false;
            // Point.Empty places the label at (0, 0).
            X = Point.Empty.X;
            Y = Point.Empty.Y;
            RtfString = string.Empty;
            Location = FrameCorner.BottomLeft;
            ForeColor = Color.White;
            BackColor = Color.Black;
            // An alpha of 51 is 20% opaque (51 × 100 / 255 = 20), which TransparencyCalculator
            // reports as 80% transparency.
            AlphaValue = 51;
            IsTrialMessage = false;
        }

        #endregion

        /// <summary>
        /// Compares all eleven properties. Location goes through object.Equals, and the rest
        /// through the value types' own Equals.
        /// </summary>
        private bool Equals(ITextLabelSettings other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.Enabled.Equals(Enabled) &&
                   Equals(other.RtfString, RtfString) &&
                   other.X.Equals(X) &&
                   other.ForeColor.Equals(ForeColor) &&
                   other.FontSizeScalingFactor.Equals(FontSizeScalingFactor) &&
                   other.Y.Equals(Y) &&
                   Equals(other.Location, Location) &&
                   other.BackColor.Equals(BackColor) &&
                   other.AlphaValue == AlphaValue &&
                   other.IsTrialMessage.Equals(IsTrialMessage) &&
                   other.Level.Equals(Level);
        }

        /// <summary>
        /// As with the SMTP config, only an exact TextLabelSettings is accepted before the value
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (TextLabelSettings)) return false;
            return Equals((ITextLabelSettings) ((TextLabelSettings) obj));
        }

        /// <summary>
        /// Combines the same eleven properties that equality checks, so equal labels hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = Enabled.GetHashCode();
            hashCode = (hashCode * 397) ^ (RtfString != null ? RtfString.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ X.GetHashCode();
            hashCode = (hashCode * 397) ^ ForeColor.GetHashCode();
            hashCode = (hashCode * 397) ^ FontSizeScalingFactor.GetHashCode();
            hashCode = (hashCode * 397) ^ Y.GetHashCode();
            hashCode = (hashCode * 397) ^ Location.GetHashCode();
            hashCode = (hashCode * 397) ^ BackColor.GetHashCode();
            hashCode = (hashCode * 397) ^ AlphaValue;
            hashCode = (hashCode * 397) ^ IsTrialMessage.GetHashCode();
            hashCode = (hashCode * 397) ^ Level;
            return hashCode;
        }

        /// <summary>
        /// Goes through object.Equals, so two nulls compare equal and one null compares unequal.
        /// </summary>
        public static bool operator ==(TextLabelSettings lvalue, TextLabelSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(TextLabelSettings lvalue, TextLabelSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }

    #endregion

    #region Transparency Calculator

    /// <summary>
    /// Converts between an ARGB alpha of 0–255 and a percentage of 0–100, where 0% transparency is
    /// fully opaque.
    /// </summary>
    public static class TransparencyCalculator
    {
        /// <summary>
        /// Converts the ARGB alpha value into a percentage transparency value, 0 ... 100, 
        /// 0 completely transparent, 100 completely opaque.
        /// </summary>
        private static double ConvertAlphaValueToPercentOpaque([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")] int alphaValue)
        {
            // Floating-point division keeps fractions. For example, 128 gives 12800 / 255 ≈
            // 50.196.
            var percentOpaque = (alphaValue*100)/(double) 255;
            return percentOpaque;
        }

        /// <summary>
        /// Gets percent transparency.
        /// </summary>
        /// <param name="alphaValue">The alpha value is a value from 0 ... 255</param>
        public static double GetPercentTransparency(int alphaValue)
        {
            double percentOpaque = ConvertAlphaValueToPercentOpaque(alphaValue);
            // 255 gives 0 and 0 gives 100. Input is not clamped, so values above 255 give a
            // negative result.
            double percentTransparent = 100 - percentOpaque;
            return percentTransparent;
        }

        /// <summary>
        /// Given a percentTransparency value, the equivalent ARGB alpha value is calculated and returned.
        /// </summary>
        public static int GetAlphaValue(int percentTransparency)
        {
            // Integer division truncates. For example, 33% gives 67% opaque, 255 × 67 = 17085, and
            // 17085 / 100 = 170. Converting back gives about 33.33%, not exactly 33.
            int percentOpaque = 100 - percentTransparency;
            int alphaValue = ((255 * percentOpaque) / 100);
            return alphaValue;
        }
    }

    #endregion

    #region Transparent Color

    /// <summary>
    /// Pairs a colour with an intensity. A default instance holds Color.Empty and an intensity of
    /// 0.
    /// </summary>
    [Serializable]
    public struct TransparentColor
    {
        public Color Color { get; set; }

        public int Intensity { get; set; }
    }

    #endregion
}
