namespace Camera.Settings2
{
    using System;
    using System.Runtime.Serialization;
    using SettingsContract;

    /// <summary>
    /// serializable sms settings class used to send
    /// sms messages
    /// </summary>
    [Serializable]
    public sealed class SmsSettings : ISmsSettings, ISerializable
    {
        #region Constructor

        /// <summary>
        /// initializes a new instance of this object with default property values.
        /// </summary>
        public SmsSettings()
        {
            // Supplies a default message and a 120 second gap before any values are assigned.
            SetDefaults();
        }

        /// <summary>
        /// clone instance
        /// </summary>
        /// <returns>an instance clone of this object</returns>
        public object Clone()
        {
            // The message is cloned so that edits to the copy do not reach this instance; a null
            // EmailMessage throws here.
            return new SmsSettings
            {
                EmailMessage = (IEmailMessage)EmailMessage.Clone(),
                IntervalBetweenConsecutiveSms = IntervalBetweenConsecutiveSms
            };
        }

        /// <summary>
        /// handles deserializing 
        /// an <see cref="ISmsSettings"/> instance that
        /// has been serialized/persisted to <see cref="IPersistable"/>
        /// storage; the property values are restored from the stored data.
        /// </summary>
        /// <param name="serializationInfo">data needed to serialize or deserialize an object</param>
        /// <param name="context">describes the source and destination context of a given serialized stream</param>
        SmsSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");

            // Both values must be present in the stored data; GetValue throws if either key is
            // missing, and no defaults are applied first.
            EmailMessage = 
                (IEmailMessage)serializationInfo.GetValue(Localization2.StringTable.Get(3570), typeof(IEmailMessage));

            // The stored interval is taken as it stands, with no range check.
            IntervalBetweenConsecutiveSms = 
                (TimeSpan)serializationInfo.GetValue(Localization2.StringTable.Get(8130), typeof(TimeSpan));
        }

        #endregion Constructor

        #region Implementation Of ISerializable

        /// <summary>
        /// method that handles serialization of the current
        /// object
        /// </summary>
        /// <param name="info">the information required for the operation</param>
        /// <param name="context">the context of the caller</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // ReSharper disable HeuristicUnreachableCode
            if (info == null) throw new ArgumentNullException(Localization2.StringTable.Get(2000));
            // ReSharper restore HeuristicUnreachableCode

            info.AddValue(Localization2.StringTable.Get(3570), EmailMessage, typeof(IEmailMessage));

            // Must use the same keys the deserializing constructor reads, or saved settings cannot
            // be restored.
            info.AddValue(Localization2.StringTable.Get(8130), IntervalBetweenConsecutiveSms, typeof(TimeSpan));
        }
        #endregion Implementation Of ISerializable

        #region Implementation Of ISettings

        /// <summary>
        /// tests two <see cref="ISmsSettings"/> objects for equality
        /// </summary>
        /// <param name="other">the item being compared to this one</param>
        /// <returns>true if the two are equal; false otherwise</returns>
        public bool Equals(ISettings other)
        {
            return Equals(other as ISmsSettings);
        }

        #endregion Implementation Of ISettings

        #region Implementation Of ISmsSettingsSettings

        /// <summary>
        /// <see cref="IEmailMessage"/> instance to use to send
        /// sms messages.
        /// </summary>
        public IEmailMessage EmailMessage
        { get; set; }

        /// <summary>
        /// sets defaul values for each object property
        /// </summary>
        public void SetDefaults()
        {
            // A new message carrying only the localized SMS subject; Equals compares its To value.
            EmailMessage = new EmailMessage { Subject = Diagnostics2.ActionNames.SmsSubject() };

            // Two minutes by default between consecutive SMS alerts.
            IntervalBetweenConsecutiveSms = TimeSpan.FromSeconds(120);
        }

        /// <summary>
        /// interval of time required to wait before sending 
        /// the next sms alert to the recipient. this is done as a courtesy so
        /// the recipient is not bombarded with SMSes in case the 
        /// camera view is obscured
        /// </summary>
        public TimeSpan IntervalBetweenConsecutiveSms
        { get; set; }

        #endregion Implementation Of ISmsSettingsSettings

        #region IEquatable

        /// <summary>
        /// indicates if two objects of the same type are equal
        /// </summary>
        /// <param name="other">the object that we are comparing to this one</param>
        /// <returns>true if the two objects are the same; false otherwise</returns>
        bool Equals(ISmsSettings other)
        {
            // ReSharper disable PossibleNullReferenceException
            if (other == null) return false;
            // Equality compares only the recipients and the interval, not the subject or other
            // message fields; a null EmailMessage on either side throws.
            if (ReferenceEquals(this, other)) return true;
            // ReSharper restore PossibleNullReferenceException

            return Equals(other.EmailMessage.To, EmailMessage.To) &&
                   other.IntervalBetweenConsecutiveSms == IntervalBetweenConsecutiveSms;
        }

        #endregion IEquatable

        #region Overriden Methods

        /// <summary>
        /// defines value equality
        /// </summary>
        /// <param name="obj">the object to compare with</param>
        /// <returns>true if both objects have the same type and value</returns>
        public override bool Equals(object obj)
        {
            // Any ISmsSettings implementation can compare equal, and values that are not
            // ISmsSettings give false.
            return Equals(obj as ISmsSettings);
        }

        /// <summary>
        /// serves as a hash function for this particular type,
        /// suitable for use in hashing structures like hashtables, dictionaries, etc
        /// </summary>
        /// <returns>int</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null-guarded here even though Equals dereferences EmailMessage directly.
                var result = (EmailMessage != null && EmailMessage.To != null ? EmailMessage.To.GetHashCode() : 0);
                // Unchecked wraps on overflow; only the message's To value feeds in, as in Equals.
                result = (result * 387) ^
                         IntervalBetweenConsecutiveSms.GetHashCode();
                return result;
            }
        }

        #endregion Overriden Methods

        #region IEquatable operators

        /// <summary>
        /// test equality of two <see cref="ISmsSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are the same; false otherwise.</returns>
        public static bool operator ==(SmsSettings lvalue, SmsSettings rvalue)
        {
            // object.Equals(object, object) handles nulls and then defers to the Equals override.
            return Equals(lvalue, rvalue);
        }

        /// <summary>
        /// test inequality of two <see cref="ISmsSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are different; false otherwise.</returns>
        public static bool operator !=(SmsSettings lvalue, SmsSettings rvalue)
        {
            // Kept as the exact negation of ==.
            return !Equals(lvalue, rvalue);
        }

        #endregion IEquatable operators
    }
}
