/*
 * Holds the placement, size, transparency, rotation and image settings of an image overlay, and
 * supports copying, value comparison and custom binary serialization. Both constructors start from
 * SetDefaults; the deserializing one then overwrites values from stored keys, reading the last
 * five through TryGetValue so a stream without them keeps the defaults. GetObjectData writes
 * exactly the key names the constructor reads, so renaming a key in one place means renaming it in
 * the other. Equality and hashing cover every setting except Image, and the colour list is
 * compared element by element.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Camera.Settings2
{
    [Serializable]
    public sealed class ImageLabelSettings: IImageLabelSettings, SettingsContract.ISettings, ICloneable, IEquatable<SettingsContract.ISettings>, IOrderable, ISerializable
    {

        public System.Drawing.Image Image { get; set; }

        public bool Enabled { get; set; }

        public string ImagePath { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool EnableTransparency { get; set; }

        public int AlfaValue { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// Reading this property creates the backing list on first access. Callers change the
        /// colours by adding to or removing from the returned list, as Clone does on its copy.
        /// </summary>
        public System.Collections.Generic.IList<TransparentColor> TransparentColors 
        {
            get
            {
                return _transparentColor.Value;
            }
        }

        public float RotationAngle { get; set; }

        public bool EnableRotation { get; set; }

        public bool MaintainAspectRatio { get; set; }



        /// <summary>
        /// Deserializing constructor, paired with GetObjectData below.
        /// </summary>
        private ImageLabelSettings(
            System.Runtime.Serialization.SerializationInfo serializationInfo,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Defaults are set before anything is read so that any key read through TryGetValue
            // that is absent falls back to the value set here.
            SetDefaults();

            if (serializationInfo == null)
                throw new ArgumentNullException(nameof(serializationInfo));

            // These keys are required: SerializationInfo throws if any of them is missing, and
            // construction fails.
            ImagePath = serializationInfo.GetString("_imagePath");
            X = (double)serializationInfo.GetValue("X", typeof(double));
            Y = (double)serializationInfo.GetValue("Y", typeof(double));
            Width = (double)serializationInfo.GetValue("Width", typeof(double));
            Height = (double)serializationInfo.GetValue("Height", typeof(double));
            EnableTransparency = (bool)serializationInfo.GetValue("EnableTransparency", typeof(bool));
            AlfaValue = serializationInfo.GetInt32("AlfaValue");
            Level = serializationInfo.GetInt32("Level");
            var transparentColors = (System.Collections.Generic.IList<TransparentColor>)
                serializationInfo.GetValue("_transparentColor", typeof(System.Collections.Generic.IList<TransparentColor>));
            // The stored list replaces the field initializer's Lazy. This is allowed because a
            // readonly field may be assigned inside a constructor.
            _transparentColor = new System.Lazy<System.Collections.Generic.IList<TransparentColor>>(() => transparentColors);

            // If the key is absent, TryGetValue returns null and the ?? keeps the default. For
            // example, RotationAngle stays 180 and EnableRotation stays false.
            RotationAngle = (float) (TryGetValue(serializationInfo, "RotationAngle", typeof(float)) ?? RotationAngle);
            EnableRotation = (bool) (TryGetValue(serializationInfo, "EnableRotation", typeof(bool)) ?? EnableRotation);

            Enabled = (bool) (TryGetValue(serializationInfo, "_enabled", typeof(bool)) ?? Enabled);
            MaintainAspectRatio = (bool) (TryGetValue(serializationInfo, "_maintainAspectRatio", typeof(bool)) ?? MaintainAspectRatio);
            Image = (System.Drawing.Image) (TryGetValue(serializationInfo, "_image", typeof(System.Drawing.Image)) ?? Image);
        }

        public ImageLabelSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// Guards only the copying of the settings and the Image clone. The colour copy further
        /// down runs outside the lock.
        /// </summary>
        private readonly object _imageCloneLock = new object();

        private readonly System.Lazy<System.Collections.Generic.IList<TransparentColor>> _transparentColor
            = new System.Lazy<System.Collections.Generic.IList<TransparentColor>>(()=> new System.Collections.Generic.List<TransparentColor>());

        /// <summary>
        /// Produces an independent copy. Image is duplicated through Image.Clone, and each colour
        /// entry is rebuilt, so changing the copy does not affect this instance.
        /// </summary>
        public object Clone()
        {
            ImageLabelSettings result;
            lock (_imageCloneLock)
            {
                result = new ImageLabelSettings
                {
                    AlfaValue = AlfaValue,
                    Width = Width,
                    Height = Height,
                    EnableTransparency = EnableTransparency,
                    ImagePath = ImagePath,
                    Level = Level,
                    X = X,
                    Y = Y,
                    RotationAngle = RotationAngle,
                    EnableRotation = EnableRotation,
                    Enabled = Enabled,
                    MaintainAspectRatio = MaintainAspectRatio,
                    Image = Image != null ? (System.Drawing.Image)Image.Clone() : null
                };
            }

            // Builds a new TransparentColor for each entry, so the two lists share no elements.
            // Only Color and Intensity are carried over.
            foreach (var transparentColor in TransparentColors.Select(transparentColor => new TransparentColor
            {
                Color = transparentColor.Color,
                Intensity = transparentColor.Intensity
            }))
            {
                result.TransparentColors.Add(transparentColor);
            }

            return result;
        }

        /// <summary>
        /// Order matters here. The lists [A, B] and [B, A] compare unequal, because items are
        /// matched index by index using each TransparentColor's own Equals.
        /// </summary>
        private bool CompareCollections(System.Collections.Generic.IList<TransparentColor> first, System.Collections.Generic.IList<TransparentColor> second)
        {
            if (first.Count != second.Count) return false;
            for (int i = 0; i < first.Count; i++)
            {
                if (!first[i].Equals(second[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception, not only a missing key, yields null. A stored null and an absent key
        /// therefore both leave the default in place.
        /// </summary>
        private object TryGetValue(System.Runtime.Serialization.SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes every setting, including Image, under the key names that the deserializing
        /// constructor expects.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            info.AddValue("_imagePath", ImagePath);
            info.AddValue("X", X, typeof(double));
            info.AddValue("Y", Y, typeof(double));
            info.AddValue("Width", Width, typeof(double));
            info.AddValue("Height", Height, typeof(double));
            info.AddValue("EnableTransparency", EnableTransparency, typeof(bool));
            info.AddValue("AlfaValue", AlfaValue);
            info.AddValue("Level", Level);
            // The colour list is written under this key, not its Lazy wrapper: Mono cannot
            // serialize a Lazy. The deserializing constructor wraps it in a new Lazy.
            info.AddValue("_transparentColor", _transparentColor.Value, typeof(System.Collections.Generic.IList<TransparentColor>));
            info.AddValue("RotationAngle", RotationAngle, typeof(float));
            info.AddValue("EnableRotation", EnableRotation, typeof(bool));
            info.AddValue("_enabled", Enabled, typeof(bool));
            info.AddValue("_maintainAspectRatio", MaintainAspectRatio, typeof(bool));
            info.AddValue("_image", Image, typeof(System.Drawing.Image));
        }

        /// <summary>
        /// If other is null or of another ISettings type, the as cast yields null and the private
        /// Equals returns false.
        /// </summary>
        public bool Equals(SettingsContract.ISettings other)
        {
            return Equals(other as ImageLabelSettings);
        }

        /// <summary>
        /// Resets every scalar setting and the image. It does not touch TransparentColors, so
        /// calling it on an existing instance keeps that instance's colours.
        /// </summary>
        public void SetDefaults()
        {
            Level = 1;
            // Resolved for the current user each time defaults are applied.
            ImagePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            X = 0;
            Y = 0;
            Width = 308;
            Height = 231;
            EnableTransparency = false;
            AlfaValue = 80;
            RotationAngle = 180;
            EnableRotation = false;

            Enabled = false;
            MaintainAspectRatio = false;
            Image = null;
        }

        /// <summary>
        /// Image is left out of the comparison, so two settings that differ only in their loaded
        /// image are equal.
        /// </summary>
        private bool Equals(ImageLabelSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return CompareCollections(other._transparentColor.Value, _transparentColor.Value) 
                    && other.Enabled.Equals(Enabled)
                    && object.Equals(other.ImagePath, ImagePath)
                    && other.X.Equals(X)
                    && other.Y.Equals(Y)
                    && other.Width.Equals(Width)
                    && other.Height.Equals(Height)
                    && other.EnableTransparency.Equals(EnableTransparency)
                    && other.AlfaValue == AlfaValue
                    && other.Level == Level
                    && other.RotationAngle.Equals(RotationAngle)
                    && other.EnableRotation.Equals(EnableRotation)
                    && other.MaintainAspectRatio.Equals(MaintainAspectRatio);

        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required before the cast.
            if (obj.GetType() != typeof(ImageLabelSettings)) return false;
            return Equals((ImageLabelSettings)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only the colour count enters the hash. This is consistent with
                // CompareCollections, because equal lists always have equal counts. For a default
                // instance with an empty list the hash starts at 0, and Enabled false hashes to 0,
                // so it is still 0 after the next step.
                int hashCode = (_transparentColor != null ? _transparentColor.Value.Count : 0);
                hashCode = (hashCode * 397) ^ Enabled.GetHashCode();
                hashCode = (hashCode * 397) ^ (ImagePath != null ? ImagePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                hashCode = (hashCode * 397) ^ Width.GetHashCode();
                hashCode = (hashCode * 397) ^ Height.GetHashCode();
                hashCode = (hashCode * 397) ^ EnableTransparency.GetHashCode();
                hashCode = (hashCode * 397) ^ AlfaValue;
                hashCode = (hashCode * 397) ^ Level;
                hashCode = (hashCode * 397) ^ RotationAngle.GetHashCode();
                hashCode = (hashCode * 397) ^ EnableRotation.GetHashCode();
                hashCode = (hashCode * 397) ^ MaintainAspectRatio.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Resolves to the static object.Equals. Two nulls give true, and a single null gives
        /// false. Otherwise it calls the Equals(object) override.
        /// </summary>
        public static bool operator ==(ImageLabelSettings lvalue, ImageLabelSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(ImageLabelSettings lvalue, ImageLabelSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }
}
