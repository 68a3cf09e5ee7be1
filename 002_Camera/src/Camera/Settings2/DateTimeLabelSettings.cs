/*
 * Holds the settings for a date and time label placed at a frame corner: whether it shows, its
 * date and time formats, colours, transparency, position and font scale. SetDefaults fills every
 * property, and both constructors call it first, so deserialisation only overwrites what the
 * stream supplies. DateTimeFormatString joins the chosen date and time patterns into one .NET
 * format string. Serialisation and cloning cover all eleven properties, but Equals and GetHashCode
 * leave out RtfString.
 */
#region using

using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using SettingsContract;

#endregion

namespace Camera.Settings2
{
    /// <summary>
    /// Serializable together with ISerializable means the formatter writes through GetObjectData
    /// and reads through the private SerializationInfo constructor, so a new property needs the
    /// same key in both.
    /// </summary>
    [Serializable]
    public sealed class DateTimeLabelSettings : IDateTimeLabelSettings, IGenericTextLabelSettings, ISettings, ICloneable, IEquatable<ISettings>, ISerializable
    {
        private DateTimeLabelSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("info");

            // Defaults go in first so every optional key below has a value to fall back on when a
            // stream lacks it.
            SetDefaults();

            // These five keys are read with GetValue directly, so a stream missing any of them
            // makes SerializationInfo throw and no object is built.
            Enabled = (bool)serializationInfo.GetValue("Enabled", typeof(bool));
            Location = (FrameCorner)serializationInfo.GetValue("Location", typeof(FrameCorner));
            DateFormat = (DateFormat)serializationInfo.GetValue("DateFormat", typeof(DateFormat));
            TimeFormat = (TimeFormat)serializationInfo.GetValue("TimeFormat", typeof(TimeFormat));
            ForeColor = (Color)serializationInfo.GetValue("ForeColor", typeof(Color));

            // The remaining keys are optional: TryGetvalue yields null when a key is absent or
            // unreadable, and ?? keeps the value SetDefaults set, e.g. a stream without AlphaValue
            // gives 51. A stored null RtfString likewise becomes the empty string.
            RtfString = (string)(TryGetvalue(serializationInfo, "RtfString", typeof(string)) ?? RtfString);
            // X and Y fall back to literals equal to the values in SetDefaults.
            X = (double)(TryGetvalue(serializationInfo, "X", typeof(double)) ?? 54.2207);
            Y = (double)(TryGetvalue(serializationInfo, "Y", typeof(double)) ?? 93.0735);
            FontSizeScalingFactor = (double)(TryGetvalue(serializationInfo, "FontSizeScalingFactor", typeof(double)) ?? FontSizeScalingFactor);
            BackColor = (Color)(TryGetvalue(serializationInfo, "BackColor", typeof(Color)) ?? BackColor);
            AlphaValue = (int)(TryGetvalue(serializationInfo, "AlphaValue", typeof(int)) ?? AlphaValue);
        }

        /// <summary>
        /// Turns any failure of GetValue into null, so the caller cannot tell a missing key from
        /// one whose stored value is null.
        /// </summary>
        private static object TryGetvalue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (SerializationException)
            {
                return null;
            }
            catch (TargetInvocationException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DateTimeLabelSettings()
        {
            SetDefaults();
        }

        #region Implementation of ISettings

        /// <summary>
        /// Resets all eleven properties; both constructors rely on it, so none is left at its type
        /// default.
        /// </summary>
        public void SetDefaults()
        {
            Enabled = true;
            Location = FrameCorner.BottomRight;
            DateFormat = DateFormat.MmmDdYyyy;
            TimeFormat = TimeFormat.TwentyFourHour;
            FontSizeScalingFactor = 0.03246;
            AlphaValue = 51;
            X = 54.2207;
            Y = 93.0735;
            RtfString = String.Empty;
            ForeColor = Color.White;
            BackColor = Color.Black;
        }

        #endregion

        #region Implementation of ICloneable

        /// <summary>
        /// Builds a new instance and copies each property; all are value types or immutable
        /// strings, so the copy shares no mutable state with the original.
        /// </summary>
        public object Clone()
        {
            return new DateTimeLabelSettings
                         {
                             Location = Location,
                             DateFormat = DateFormat,
                             Enabled = Enabled,
                             ForeColor = ForeColor,
                             TimeFormat = TimeFormat,
                             X = X,
                             Y = Y,
                             RtfString = RtfString,
                             FontSizeScalingFactor = FontSizeScalingFactor,
                             BackColor = BackColor,
                             AlphaValue = AlphaValue
                         };
        }

        public string RtfString { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double FontSizeScalingFactor { get; set; }

        public bool Enabled { get; set; }

        public FrameCorner Location { get; set; }

        public DateFormat DateFormat { get; set; }

        /// <summary>
        /// Date pattern, a space, then time pattern; with the defaults MmmDdYyyy and TwentyFourHour
        /// this yields "MMM/dd/yyyy HH:mm:ss".
        /// </summary>
        public string DateTimeFormatString
        {
            get
            {
                return String.Format("{0} {1}", GetDateFormatString(DateFormat), GetTimeFormatString(TimeFormat));
            }
        }

        /// <summary>
        /// Maps each DateFormat member to a custom .NET date pattern; a value outside the listed
        /// members throws ArgumentOutOfRangeException, which surfaces from the DateTimeFormatString
        /// getter.
        /// </summary>
        private static string GetDateFormatString(DateFormat dateFormat)
        {
            switch (dateFormat)
            {
                case Settings2.DateFormat.DdMmYyyy:
                    return "dd/MM/yyyy";
                case Settings2.DateFormat.DdMmmYyyy:
                    return "dd/MMM/yyyy";
                case Settings2.DateFormat.MmDdYyyy:
                    return "MM/dd/yyyy";
                case Settings2.DateFormat.MmmDdYyyy:
                    return "MMM/dd/yyyy";
                case Settings2.DateFormat.YyyyDdMm:
                    return "yyyy/dd/MM";
                case Settings2.DateFormat.YyyyDdMmm:
                    return "yyyy/dd/MMM";
                case Settings2.DateFormat.YyyyMmDd:
                    return "yyyy/MM/dd";
                case Settings2.DateFormat.YyyyMmmDd:
                    return "yyyy/MMM/dd";
                case Settings2.DateFormat.DdddMmMyyyy:
                    return "dddd dd.MMMM.yyyy";
                default:
                    throw new ArgumentOutOfRangeException("dateFormat");
            }
        }

        public TimeFormat TimeFormat { get; set; }

        /// <summary>
        /// Only TwentyFourHour gives the "HH" pattern; every other TimeFormat value, undefined ones
        /// included, falls to the 12-hour pattern with an AM/PM designator.
        /// </summary>
        private static string GetTimeFormatString(TimeFormat timeFormat)
        {
            return timeFormat == TimeFormat.TwentyFourHour ? "HH:mm:ss" : "hh:mm:ss tt";
        }

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        public int AlphaValue { get; set; }

        #endregion

        #region Implementation of ISerializable

        /// <summary>
        /// Writes all eleven properties; the key names must match those the deserialising
        /// constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("Enabled", Enabled, typeof(bool));
            info.AddValue("Location", Location, typeof(FrameCorner));
            info.AddValue("DateFormat", DateFormat, typeof(DateFormat));
            info.AddValue("TimeFormat", TimeFormat, typeof(TimeFormat));
            info.AddValue("ForeColor", ForeColor, typeof(Color));
            info.AddValue("BackColor", BackColor, typeof(Color));
            info.AddValue("AlphaValue", AlphaValue);
            info.AddValue("RtfString", RtfString);
            info.AddValue("X", X, typeof(double));
            info.AddValue("Y", Y, typeof(double));
            info.AddValue("FontSizeScalingFactor", FontSizeScalingFactor, typeof(double));
        }

        #endregion

        /// <summary>
        /// Accepts any ISettings; anything that is not an IDateTimeLabelSettings becomes null after
        /// the as cast and compares unequal, while another implementation of that interface can
        /// compare equal.
        /// </summary>
        public bool Equals(ISettings other)
        {
            return Equals(other as IDateTimeLabelSettings);
        }

        /// <summary>
        /// Compares ten properties by value; RtfString is not among them, so two instances
        /// differing only in RtfString are equal.
        /// </summary>
        private bool Equals(IDateTimeLabelSettings other)
        {
            if (other == null)
            {
                return false;
            }

            // ReSharper disable PossibleUnintendedReferenceComparison
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // ReSharper restore PossibleUnintendedReferenceComparison

            return other.X.Equals(X) &&
                   other.Y.Equals(Y) &&
                   other.FontSizeScalingFactor.Equals(FontSizeScalingFactor) &&
                   other.Enabled.Equals(Enabled) &&
                   Equals(other.Location, Location) &&
                   Equals(other.DateFormat, DateFormat) &&
                   Equals(other.TimeFormat, TimeFormat) &&
                   other.ForeColor.Equals(ForeColor) &&
                   other.BackColor.Equals(BackColor) &&
                   other.AlphaValue == AlphaValue;
        }

        /// <summary>
        /// Stricter than Equals(ISettings): obj must be exactly DateTimeLabelSettings, so other
        /// IDateTimeLabelSettings implementations never match here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // ReSharper disable PossibleUnintendedReferenceComparison
            if (ReferenceEquals(this, obj)) return true;
            // ReSharper restore PossibleUnintendedReferenceComparison
            if (obj.GetType() != typeof(DateTimeLabelSettings)) return false;
            return Equals((IDateTimeLabelSettings)obj);
        }

        /// <summary>
        /// Mixes the same ten properties Equals compares, so equal instances hash alike; each step
        /// multiplies by 397 and XORs the next hash, and unchecked lets the product wrap instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = X.GetHashCode();
                result = (result * 397) ^ Y.GetHashCode();
                result = (result * 397) ^ FontSizeScalingFactor.GetHashCode();
                result = (result * 397) ^ Enabled.GetHashCode();
                result = (result * 397) ^ Location.GetHashCode();
                result = (result * 397) ^ DateFormat.GetHashCode();
                result = (result * 397) ^ TimeFormat.GetHashCode();
                result = (result * 397) ^ ForeColor.GetHashCode();
                result = (result * 397) ^ BackColor.GetHashCode();
                result = (result * 397) ^ AlphaValue;
                return result;
            }
        }

        /// <summary>
        /// Routes to static object.Equals, which treats two nulls as equal and one null as unequal
        /// before calling the overridden Equals(object).
        /// </summary>
        public static bool operator ==(DateTimeLabelSettings lvalue, DateTimeLabelSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(DateTimeLabelSettings lvalue, DateTimeLabelSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }
}
