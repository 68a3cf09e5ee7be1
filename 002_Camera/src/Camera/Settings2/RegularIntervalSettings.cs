namespace Camera.Settings2
{
    using System;
    using System.Runtime.Serialization;
    using SettingsContract;

    /// <summary>
    /// serializable settings class that holds
    /// a regular time interval
    /// </summary>
    [Serializable]
    public sealed class RegularIntervalSettings : IRegularIntervalSettings, ISerializable
    {
        #region Serialization Key
        /// <summary>
        /// Field name under which Interval is written and read; changing it leaves previously saved
        /// data unreadable, and the deserializing constructor then silently falls back to the
        /// default.
        /// </summary>
        readonly string _intervalKey = "37D8B7F4-43F5-ABCA-AEC5-B37BAA392607";
        #endregion Serialization Key

        #region Constructor

		/// <summary>
		/// public no-arg constructor.
		/// creates an <see cref="IRegularIntervalSettings"/> 
		/// instance and initializes it with 
		/// default values
		/// </summary>
		public RegularIntervalSettings()
        {
            // Every new instance starts at the 5 minute default, so Clone's object initializer
            // overwrites a value that is already valid.
            SetDefaults();
        }

        /// <summary>
		/// handles deserializing 
		/// an <see cref="IRegularIntervalSettings"/> instance that
		/// has been serialized/persisted to <see cref="IPersistable"/>
		/// storage; the object is first initialized to default values via <see cref="SetDefaults"/>
		/// and then takes the stored value when one is present.
		/// </summary>
		/// <param name="serializationInfo">data needed to serialize or deserialize an object</param>
		/// <param name="context">describes the source and destination context of a given serialized stream</param>
		private RegularIntervalSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");

            // Defaults come first so that Interval already holds 5 minutes when the stored value
            // is missing and the fallback below reuses it.
            SetDefaults();

            // A missing or unreadable entry yields null, and the null-coalescing keeps the
            // default; for example, data without this key restores as 5 minutes.
            Interval = 
                (TimeSpan)(TryGetValue(serializationInfo, _intervalKey, typeof(TimeSpan)) 
                ?? Interval);
        }

        /// <summary>
        /// Returns null instead of throwing when the name is absent or the value cannot be
        /// converted, letting the caller choose a fallback.
        /// </summary>
        static object TryGetValue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                // GetValue throws SerializationException when the name is not in the stored data;
                // only that exception is caught, so other failures still propagate.
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        #endregion Constructors

        #region IRegularIntervalSettings Members

        /// <summary>
        /// interval in regular intervals, to save captured
        /// snapshots from the image output stream.
        /// default value is 5 minutes
        /// </summary>
        public TimeSpan Interval
        { get; set; }

        /// <summary>
        /// returns a string representation of <see cref="Interval"/>
        /// that is marked for localization
        /// </summary>
        public string IntervalString
        {
            get
            {
                // Below one minute the value is shown in seconds, otherwise in minutes with one
                // decimal; 45 seconds gives "45.0" with the seconds label, and 90 seconds gives
                // "1.5" with the minutes label.
                return Interval.TotalSeconds < 60 ? string.Format("{0:f1} {1}", Interval.TotalSeconds, Diagnostics2.ActionNames.SecondsLabel()) : string.Format("{0:f1} {1}", Interval.TotalMinutes, Diagnostics2.ActionNames.MinutesLabel());
            }
        }

        #endregion IRegularIntervalSettings Members

        #region Defaults

        /// <summary>
        /// sets default values of properties
        /// </summary>
        public void SetDefaults()
        {
            Interval = TimeSpan.FromMinutes(5);
        }

        #endregion Defaults

        #region Implementation of ISerializable

        /// <summary>
        /// called when <see cref="IPersistable"/> attempts to serialize
        /// the object
        /// </summary>
        /// <param name="info">contains data needed to serialize/deserialize the current object</param>
        /// <param name="context">describes the source and destination context of the serialized stream</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // ReSharper disable HeuristicUnreachableCode
            if (info == null) throw new ArgumentNullException("info");
            // ReSharper restore HeuristicUnreachableCode

            info.AddValue(_intervalKey, Interval, typeof(TimeSpan));
        }

        #endregion Implementation of ISerializable

        #region Overriden Methods

        /// <summary>
        /// serves as a hash function for this particular type,
        /// suitable for use in hashing structures like hashtables, dictionaries, etc
        /// </summary>
        /// <returns>int</returns>
        public override int GetHashCode()
        {
            // Hashes only Interval, the same single field Equals compares, so equal objects always
            // hash alike.
            return Interval.GetHashCode();
        }

        #endregion Overriden Methods

        #region Implementation Of ISettings

        /// <summary>
        /// tests two <see cref="IRegularIntervalSettings"/> objects for equality
        /// </summary>
        /// <param name="other">the item being compared to this one</param>
        /// <returns>true if the two are equal; false otherwise</returns>
        public bool Equals(ISettings other)
        {
            // A non-null ISettings of another kind becomes null after the cast and compares
            // unequal.
            return Equals(other as IRegularIntervalSettings);
        }

        #endregion Implementation Of ISettings

        #region Clones the object

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // TimeSpan is a value type, so the clone shares no state with this instance.
            return new RegularIntervalSettings { Interval = Interval };
        }

        #endregion Clones the object

        #region Implementation of IEquatable<IRegularIntervalSettings>

        /// <summary>
        /// indicates whether the current object is equal to another object of the same type.
        /// returns true if these objects are logically equal.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter;
        /// otherwise, false.
        /// </returns>
        /// <param name="other">the other object to compare testing for equality</param>
        bool Equals(IRegularIntervalSettings other)
        {
            // Null, including a failed cast from Equals(ISettings), is never equal.
            if (other == null) return false;
            // Only Interval takes part in equality; any IRegularIntervalSettings implementation
            // with the same interval counts as equal here.
            return Interval.Equals(other.Interval);
        }

        #endregion Implementation of IEquatable<IRegularIntervalSettings>

        #region Overrides of Object

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <returns>
        /// true if obj and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current instance. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            // if the 'other' object is null
            if (obj == null) return false;

            // ReSharper disable PossibleNullReferenceException
            // if this instance is the same exact object as the 'other' instance
            if (ReferenceEquals(this, obj)) return true;

            // ReSharper disable CanBeReplacedWithTryCastAndCheckForNull
            // if these are not the same type of object
            if (!(obj is RegularIntervalSettings)) return false;
            // ReSharper restore CanBeReplacedWithTryCastAndCheckForNull

            return Equals((IRegularIntervalSettings)(RegularIntervalSettings)obj);
            // ReSharper restore PossibleNullReferenceException
        }

        #endregion Overrides of Object

        #region Equality Operators

        /// <summary>
        /// test equality of two <see cref="IRegularIntervalSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are the same; false otherwise.</returns>
        public static bool operator ==(RegularIntervalSettings lvalue, RegularIntervalSettings rvalue)
        {
            // Calls object.Equals(object, object), which handles two nulls and one null before
            // reaching the Equals override, so this operator does not recurse into itself.
            return Equals(lvalue, rvalue);
        }

        /// <summary>
        /// test inequality of two <see cref="IRegularIntervalSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are different; false otherwise.</returns>
        public static bool operator !=(RegularIntervalSettings lvalue, RegularIntervalSettings rvalue)
        {
            // Negates the same static comparison, keeping == and != exact opposites.
            return !Equals(lvalue, rvalue);
        }

        #endregion Equality Operators
    }
}
