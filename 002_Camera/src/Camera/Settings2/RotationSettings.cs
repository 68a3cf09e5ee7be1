namespace Camera.Settings2
{
    using System;
    using System.Runtime.Serialization;
    using SettingsContract;

    /// <summary>
    /// object that aggregates settings properties to use 
    /// when rotating video frames
    /// </summary>
    [Serializable]
    public sealed class RotationSettings : IRotationSettings, ISerializable
    {
        #region Constructor

        /// <summary>
        /// initializes this object with its default values; should also
        /// be called when restoring default settings for a video capture
        /// object
        /// </summary>
        public RotationSettings()
        {
            // Rotation is off by default, with 180 degrees ready for when it is turned on.
            SetDefaults();
        }

        /// <summary>
        /// handles deserializing 
        /// an <see cref="IRotationSettings"/> instance that
        /// has been serialized/persisted to <see cref="IPersistable"/>
        /// storage; if the stored angle is out of range
        /// the object is re-initialized to default values via <see cref="SetDefaults"/>.
        /// </summary>
        /// <param name="serializationInfo">data needed to serialize or deserialize an object</param>
        /// <param name="context">describes the source and destination context of a given serialized stream</param>
        RotationSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");

            // Unlike the interval settings, a missing entry is not caught here; GetValue throws
            // and deserialization fails.
            EnableRotation = (bool)serializationInfo.GetValue(Localization2.StringTable.Get(4508), typeof(bool));

            // GetInt32 also throws when the key is absent.
            RotationAngle = serializationInfo.GetInt32(Localization2.StringTable.Get(4478));

            // Only angles in 1 to 359 are kept; 0 or 360 resets both fields, so a stored
            // EnableRotation of true is also lost in that case.
            if (RotationAngle <= 0 || RotationAngle >= 360) SetDefaults();
        }

        #endregion Constructors

        #region Serialization
        /// <summary>
        /// takes this object and serializes it for persisted storage
        /// </summary>
        /// <param name="info">the information required for the operation</param>
        /// <param name="context">the context of the caller</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // ReSharper disable HeuristicUnreachableCode
            if (info == null) throw new ArgumentNullException("info");
            // ReSharper restore HeuristicUnreachableCode

            info.AddValue(Localization2.StringTable.Get(4508), EnableRotation, typeof(bool));

            // Written without range checks; an out-of-range angle saved here is replaced on the
            // next load.
            info.AddValue(Localization2.StringTable.Get(4478), RotationAngle);
        }
        #endregion Serialization

        #region Clones the object

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Both members are value types, so the copy is independent.
            return new RotationSettings {EnableRotation = EnableRotation, RotationAngle = RotationAngle};
        }
        #endregion Clones the object

        #region Implementation Of ISettings

        /// <summary>
        /// tests two <see cref="IRotationSettings"/> objects for equality
        /// </summary>
        /// <param name="other">the item being compared to this one</param>
        /// <returns>true if the two are equal; false otherwise</returns>
        public bool Equals(ISettings other)
        {
            // Other settings kinds cast to null and compare unequal.
            return Equals(other as IRotationSettings);
        }

        #endregion Implementation Of ISettings

        #region Defaults

        /// <summary>
        /// set default values for public properties
        /// </summary>
        public void SetDefaults()
        {
            EnableRotation = false;
            // A default inside the 1 to 359 range that the deserializing constructor enforces.
            RotationAngle = 180;
        }
        #endregion Defaults

        #region IRotationSettings Members

        /// <summary>
        /// tests two <see cref="IRotationSettings"/> objects for equality
        /// </summary>
        /// <param name="other">the item being compared to this one</param>
        /// <returns>true if the two are equal; false otherwise</returns>
        bool Equals(IRotationSettings other)
        {
            // ReSharper disable PossibleNullReferenceException
            if (other == null) return false;
            // Shortcut for the same instance; the field comparison below would give the same
            // answer.
            if (ReferenceEquals(this, other)) return true;
            // ReSharper restore PossibleNullReferenceException
            return other.EnableRotation == EnableRotation && other.RotationAngle == RotationAngle;
        }

        /// <summary>
        /// indicates whether to enable rotation of frames captured from the source
        /// </summary>
        public bool EnableRotation
        { get; set; }

        /// <summary>
        /// angle in degrees to rotate the frames; has to be greater than zero,
        /// and less than 360 degrees.
        /// </summary>
        public int RotationAngle
        { get; set; }

        /// <summary>
        /// defines value equality given an <see cref="object"/>
        /// </summary>
        /// <param name="obj">the object to compare with this instance</param>
        /// <returns>true if the two objects are equal; false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Accepts any IRotationSettings implementation, not only this class, so equality
            // across implementations is by field values.
            return Equals(obj as IRotationSettings);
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
                // Combines the same two fields that Equals compares; unchecked lets the multiply
                // wrap on overflow instead of throwing.
                return (EnableRotation.GetHashCode() * 397) ^ RotationAngle;
            }
        }

        #endregion IRotationSettings Members

        #region Equality Operators

        /// <summary>
        /// test equality of two <see cref="IRotationSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are the same; false otherwise.</returns>
        public static bool operator ==(RotationSettings lvalue, RotationSettings rvalue)
        {
            // Routes through object.Equals(object, object), which deals with nulls before calling
            // the override.
            return Equals(lvalue, rvalue);
        }

        /// <summary>
        /// test inequality of two <see cref="IRotationSettings"/> objects
        /// </summary>
        /// <param name="lvalue">object on the left</param>
        /// <param name="rvalue">object on the right</param>
        /// <returns>true if the two objects are different; false otherwise.</returns>
        public static bool operator !=(RotationSettings lvalue, RotationSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }

        #endregion Equality Operators
    }
}
