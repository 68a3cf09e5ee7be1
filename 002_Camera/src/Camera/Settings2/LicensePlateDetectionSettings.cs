/*
 * Holds the license-plate detection options (detection rectangle, country and neighbours, trigger
 * rule and list, overlay and highlight switches, storage path) and carries them through binary
 * serialization, cloning and value equality. Every construction path starts from SetDefaults. The
 * public constructor stops there, while the serialization constructor and Clone overwrite the
 * defaults afterwards. GetObjectData writes each property under a key from G74FyjEUog, and the
 * serialization constructor reads the same keys back through TryGetValue, so the two key lists
 * must stay paired. Equality, both operators and GetHashCode all rest on one private
 * member-by-member comparison.
 */
namespace Camera.Settings2
{
    using CountryData;
    using DSUtilities.IO;
    using Localization2;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SettingsContract;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using Platform.Interop.Locale;

    using static Localization2.StringTable;

#pragma warning disable CS0659, S1206
    /// <summary>
    /// <see cref="LicensePlateDetectionSettings"/> class.
    /// </summary>
    [Serializable]
    public sealed class LicensePlateDetectionSettings: ILicensePlateDetectionSettings,
                                                       ISettings,
                                                       ICloneable,
                                                       IEquatable<ISettings>,
                                                       ISerializable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensePlateDetectionSettings"/> class.
        /// </summary>
        public LicensePlateDetectionSettings()
        {
            // Fills every property, so the lists and strings hold values from the start; Equals,
            // GetHashCode and Clone read them directly without checking for null.
            SetDefaults();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensePlateDetectionSettings"/> 
        /// class.
        /// </summary>
        /// <param name="serializationInfo">
        /// The information with which to serialize or deserialize this instance.
        /// </param>
        /// <param name="context">
        /// The source and destination of a given serialized stream that is associated with this 
        /// instance.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="serializationInfo"/> is <see langword="null"/>.
        /// </exception>
        private LicensePlateDetectionSettings(SerializationInfo serializationInfo,
                                              StreamingContext context)
        {
            // Only the info container is needed to read the stored values; the context argument is
            // not used.
            if (serializationInfo == null)
                throw new ArgumentNullException(G74FyjEUog(1700));

            // Defaults go in first so that any entry missing from the stream leaves its property
            // at the default: TryGetValue then yields null and the ?? keeps the current value.
            SetDefaults();

            // Each read uses the same key index as the matching AddValue in GetObjectData, for
            // example 5944 for LicenseDetectionArea. A stream without that entry yields null, and
            // ?? supplies the default Rectangle before the cast.
            LicenseDetectionArea = (Rectangle)(TryGetValue(serializationInfo,
                                                           G74FyjEUog(5944),
                                                           typeof(Rectangle)) ?? LicenseDetectionArea);
            Country = (string)(TryGetValue(serializationInfo,
                                           G74FyjEUog(1312),
                                           typeof(string)) ?? Country);
            // A deserialized list replaces the empty list from SetDefaults; if the stream carries
            // no entry, that empty list stays.
            NeighboringCountries = (List<string>)(TryGetValue(serializationInfo,
                                                              G74FyjEUog(5988),
                                                              typeof(List<string>)) ?? NeighboringCountries);
            ActionTriggerType = (ActionTriggerTypes)(TryGetValue(serializationInfo,
                                                                 G74FyjEUog(6032),
                                                                 typeof(ActionTriggerTypes)) ?? ActionTriggerType);
            LicenseToTriggerActions = (List<string>)(TryGetValue(serializationInfo,
                                                                 G74FyjEUog(6070),
                                                                 typeof(List<string>)) ?? LicenseToTriggerActions);
            ShowDetectionAreaBorder = (bool)(TryGetValue(serializationInfo,
                                                         G74FyjEUog(6120),
                                                         typeof(bool)) ?? ShowDetectionAreaBorder);
            LicensePlateHighlightColor = (Color)(TryGetValue(serializationInfo,
                                                             G74FyjEUog(6170),
                                                             typeof(Color)) ?? LicensePlateHighlightColor);
            IsToShowLicensePlateBorder = (bool)(TryGetValue(serializationInfo,
                                                            G74FyjEUog(6226),
                                                            typeof(bool)) ?? IsToShowLicensePlateBorder);
            IsToOverlayLicenseNumber = (bool)(TryGetValue(serializationInfo,
                                                          G74FyjEUog(6282),
                                                          typeof(bool)) ?? IsToOverlayLicenseNumber);
            IsToOverlayAccuracyLevel = (bool)(TryGetValue(serializationInfo,
                                                          G74FyjEUog(6334),
                                                          typeof(bool)) ?? IsToOverlayAccuracyLevel);
            IsToSaveDetectedLicense = (bool)(TryGetValue(serializationInfo,
                                                         G74FyjEUog(6386),
                                                         typeof(bool)) ?? IsToSaveDetectedLicense);
            LicenseStoreFilePath = (string)(TryGetValue(serializationInfo,
                                                        G74FyjEUog(6436),
                                                        typeof(string)) ?? LicenseStoreFilePath);
        }

        #endregion

        #region Instance Properties

        /// <inheritdoc />
        public Rectangle LicenseDetectionArea { get; set; }

        /// <inheritdoc />
        public string Country { get; set; }

        /// <inheritdoc />
        public List<string> NeighboringCountries { get; set; }

        /// <inheritdoc />
        public ActionTriggerTypes ActionTriggerType { get; set; }

        /// <inheritdoc />
        public List<string> LicenseToTriggerActions { get; set; }

        /// <inheritdoc />
        public bool ShowDetectionAreaBorder { get; set; }

        /// <inheritdoc />
        public Color LicensePlateHighlightColor { get; set; }

        /// <inheritdoc />
        public bool IsToShowLicensePlateBorder { get; set; }

        /// <inheritdoc />
        public bool IsToOverlayLicenseNumber { get; set; }

        /// <inheritdoc />
        public bool IsToOverlayAccuracyLevel { get; set; }

        /// <inheritdoc />
        public bool IsToSaveDetectedLicense { get; set; }

        /// <inheritdoc />
        public string LicenseStoreFilePath { get; set; }

        #endregion

        #region Instance Methods

        /// <inheritdoc />
        public bool CriticalSettingsEquals( ILicensePlateDetectionSettings licensePlateDetectionSettings)
        {
            // Compares only the country and the neighbouring-country sequence and ignores the
            // display and trigger options. Neighbour order matters, since SequenceEqual compares
            // element by element, so [A, B] and [B, A] are not equal.
            return Country.Equals(licensePlateDetectionSettings.Country) &&
                   NeighboringCountries.SequenceEqual(licensePlateDetectionSettings.
                                                      NeighboringCountries);
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public object Clone()
        {
            // The new instance runs SetDefaults first, including the default country lookup, and
            // each value is then overwritten below.
            LicensePlateDetectionSettings clone = new LicensePlateDetectionSettings();
            clone.LicenseDetectionArea = new Rectangle(LicenseDetectionArea.Location,
                                                       LicenseDetectionArea.Size);
            clone.Country = Country;
            // Both lists are copied into new List instances, so adding or removing entries on the
            // clone leaves this instance's lists unchanged; the string elements themselves are
            // shared.
            clone.NeighboringCountries = new List<string>(NeighboringCountries);
            clone.ActionTriggerType = ActionTriggerType;
            clone.LicenseToTriggerActions = new List<string>(LicenseToTriggerActions);
            clone.ShowDetectionAreaBorder = ShowDetectionAreaBorder;
            clone.LicensePlateHighlightColor = LicensePlateHighlightColor;
            clone.IsToShowLicensePlateBorder = IsToShowLicensePlateBorder;
            clone.IsToOverlayLicenseNumber = IsToOverlayLicenseNumber;
            clone.IsToOverlayAccuracyLevel = IsToOverlayAccuracyLevel;
            clone.IsToSaveDetectedLicense = IsToSaveDetectedLicense;
            clone.LicenseStoreFilePath = LicenseStoreFilePath;

            return clone;
        }

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info,
                                  StreamingContext context)
        {
            // The keys and types written here must match the reads in the serialization
            // constructor; a key written under a different index would be missing on reading back
            // and leave that property at its default.
            if (info == null)
                throw new ArgumentNullException(G74FyjEUog(2000));

            // The explicit type argument records Rectangle as the declared type of the stored
            // value, matching the typeof passed to TryGetValue on the reading side.
            info.AddValue(G74FyjEUog(5944),
                          LicenseDetectionArea,
                          typeof(Rectangle));
            info.AddValue(G74FyjEUog(1312),
                          Country,
                          typeof(string));
            info.AddValue(G74FyjEUog(5988),
                          NeighboringCountries,
                          typeof(List<string>));
            info.AddValue(G74FyjEUog(6032),
                          ActionTriggerType,
                          typeof(ActionTriggerTypes));
            info.AddValue(G74FyjEUog(6070),
                          LicenseToTriggerActions,
                          typeof(List<string>));
            info.AddValue(G74FyjEUog(6120),
                          ShowDetectionAreaBorder,
                          typeof(bool));
            info.AddValue(G74FyjEUog(6170),
                          LicensePlateHighlightColor,
                          typeof(Color));
            info.AddValue(G74FyjEUog(6226),
                          IsToShowLicensePlateBorder,
                          typeof(bool));
            info.AddValue(G74FyjEUog(6282),
                          IsToOverlayLicenseNumber,
                          typeof(bool));
            info.AddValue(G74FyjEUog(6334),
                          IsToOverlayAccuracyLevel,
                          typeof(bool));
            info.AddValue(G74FyjEUog(6386),
                          IsToSaveDetectedLicense,
                          typeof(bool));
            info.AddValue(G74FyjEUog(6436),
                          LicenseStoreFilePath,
                          typeof(string));
        }

        /// <inheritdoc />
        public bool Equals(ISettings other)
        {
            // The as cast turns any ISettings that is not an ILicensePlateDetectionSettings into
            // null, which the private overload answers with false; the call binds to that private
            // overload, not to Equals(object).
            return Equals(other as ILicensePlateDetectionSettings);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // The same reference skips the full member comparison.
            if (ReferenceEquals(this, obj))
                return true;

            // Only the concrete class is accepted here, while Equals(ISettings) takes any
            // interface implementation; the double cast selects the private
            // Equals(ILicensePlateDetectionSettings) overload instead of recursing into this
            // method.
            return obj is LicensePlateDetectionSettings && 
                   Equals((ILicensePlateDetectionSettings)(LicensePlateDetectionSettings)obj);
        }

        /// <inheritdoc />
        public void SetDefaults()
        {
            // The rectangle starts at X 20, Y 60 with width 60 and height 20, so its Right is 20 +
            // 60 = 80 and its Bottom is 60 + 20 = 80.
            LicenseDetectionArea = new Rectangle(20, 60, 60, 20);
            // CountryListProvider keeps its answer in a static field, so later instances and
            // clones reuse it.
            Country = CountryListProvider.LoadDefaultCountry();
            NeighboringCountries = new List<string>();
            ActionTriggerType = ActionTriggerTypes.ForAllLicenseNumbers;
            LicenseToTriggerActions = new List<string>();
            ShowDetectionAreaBorder = false;
            LicensePlateHighlightColor = Color.Red;
            IsToShowLicensePlateBorder = true;
            IsToOverlayLicenseNumber = true;
            IsToOverlayAccuracyLevel = false;
            IsToSaveDetectedLicense = true;
            // The store path is the user's Personal folder joined with a file name taken from the
            // string table.
            LicenseStoreFilePath = DSUtilities.IO.FileSystemUtilities.Path.Combine(Environment.
                                                                        GetFolderPath(Environment.
                                                                                      SpecialFolder.
                                                                                      Personal),
                                                                    G74FyjEUog(6480));
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The lists add their lengths, as Equals compares their contents with SequenceEqual.
            int hashCode = LicenseDetectionArea.GetHashCode();

            // Each step multiplies the running value by 397 and XORs in the next member, so member
            // order changes the result; with a running value of 1 and a next term of 5, the step
            // gives 397 ^ 5 = 392.
            hashCode = (hashCode * 397) ^ Country.GetHashCode();
            // Equal settings have equal list lengths and so hash alike; lists of the same length
            // with different contents share this term, and Equals tells them apart.
            hashCode = (hashCode * 397) ^ NeighboringCountries.Count;
            hashCode = (hashCode * 397) ^ ActionTriggerType.GetHashCode();
            hashCode = (hashCode * 397) ^ LicenseToTriggerActions.Count;
            hashCode = (hashCode * 397) ^ ShowDetectionAreaBorder.GetHashCode();
            hashCode = (hashCode * 397) ^ LicensePlateHighlightColor.GetHashCode();
            hashCode = (hashCode * 397) ^ IsToShowLicensePlateBorder.GetHashCode();
            hashCode = (hashCode * 397) ^ IsToOverlayLicenseNumber.GetHashCode();
            hashCode = (hashCode * 397) ^ IsToOverlayAccuracyLevel.GetHashCode();
            hashCode = (hashCode * 397) ^ IsToSaveDetectedLicense.GetHashCode();
            hashCode = (hashCode * 397) ^ LicenseStoreFilePath.GetHashCode();
            return hashCode;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Indicates whether the values of two <see cref="LicensePlateDetectionSettings"/> 
        /// objects are equal.
        /// </summary>
        /// <param name="lvalue">
        /// Left-side.
        /// </param>
        /// <param name="rvalue">
        /// Right-side.
        /// </param>
        /// <returns>
        /// true if the <paramref name="lvalue"/> and <paramref name="rvalue"/> parameters have the
        /// same value; otherwise, false.
        /// </returns>
        public static bool operator ==(LicensePlateDetectionSettings lvalue,
                                       LicensePlateDetectionSettings rvalue)
        {
            // This is the static object.Equals(object, object): the same reference or two nulls
            // give true, exactly one null gives false, and otherwise the Equals(object) override
            // decides.
            return Equals(lvalue, rvalue);
        }

        /// <summary>
        /// Indicates whether the values of two <see cref="LicensePlateDetectionSettings"/> 
        /// objects are not equal.
        /// </summary>
        /// <param name="lvalue">
        /// Left-side.
        /// </param>
        /// <param name="rvalue">
        /// Right-side.
        /// </param>
        /// <returns>
        /// true if the value of <paramref name="lvalue"/> is different from the value of 
        /// <paramref name="rvalue"/>; otherwise, false.
        /// </returns>
        public static bool operator !=(LicensePlateDetectionSettings lvalue,
                                       LicensePlateDetectionSettings rvalue)
        {
            // Negates the same static comparison, so null handling matches the == operator.
            return !Equals(lvalue, rvalue);
        }

        #endregion

        #region Others

        /// <summary>
        /// Lets the serialization constructor accept streams with absent entries: GetValue throws
        /// SerializationException when no entry has the given name, and only that exception is
        /// turned into null.
        /// </summary>
        private object TryGetValue( SerializationInfo serializationInfo,
                                    string propertyName,
                                    Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName,
                                                  propertyType);
            }
            catch (SerializationException)
            {
                return null;
            }
        }


        /// <summary>
        /// Shared comparison behind both public Equals methods; a null argument, which is what a
        /// failed as cast produces, gives false.
        /// </summary>
        private bool Equals(ILicensePlateDetectionSettings other)
        {
            if (other == null)
                return false;

            // Every property takes part. Strings are compared ordinally through string.Equals and
            // lists by element order through SequenceEqual, and the && chain stops at the first
            // difference.
            return LicenseDetectionArea.Equals(other.LicenseDetectionArea) &&
                   string.Equals(Country,
                                 other.Country) &&
                   NeighboringCountries.SequenceEqual(other.NeighboringCountries) &&
                   ActionTriggerType == other.ActionTriggerType &&
                   LicenseToTriggerActions.SequenceEqual(other.LicenseToTriggerActions) &&
                   ShowDetectionAreaBorder == other.ShowDetectionAreaBorder &&
                   LicensePlateHighlightColor.Equals(other.LicensePlateHighlightColor) &&
                   IsToShowLicensePlateBorder == other.IsToShowLicensePlateBorder &&
                   IsToOverlayLicenseNumber == other.IsToOverlayLicenseNumber &&
                   IsToOverlayAccuracyLevel == other.IsToOverlayAccuracyLevel &&
                   IsToSaveDetectedLicense == other.IsToSaveDetectedLicense &&
                   string.Equals(LicenseStoreFilePath,
                                 other.LicenseStoreFilePath);
        }

        #endregion
    }
}
