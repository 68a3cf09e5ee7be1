/*
 * Holds motion detection options: trigger level, highlighting, suppression interval and mask areas
 * made of point arrays. It provides defaults, deep copying, serialization and value equality. Both
 * constructors first set the fixed entry names and then apply SetDefaults, so every property has a
 * value before anything is read. On deserialization each entry is read tolerantly, and a missing
 * entry leaves the default in place. Mask areas stored together with a panel size have their
 * points rescaled to percentages of that size. Equality compares mask areas point by point, while
 * hashing uses only their count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using SettingsContract;
using Camera.Settings2;

namespace Camera.Settings2
{
    [Serializable]
    public sealed class MotionDetectionSettings: IMotionDetectionSettings, ISerializable
    {
        #region Serialization properties.

        /// <summary>
        /// These entry names are used both to write and to read serialized data. Renaming one
        /// changes which stored entries are found, and entries no longer found silently fall back
        /// to defaults when read.
        /// </summary>
        private readonly string _motionTriggerLevelKey;
        private readonly string _enableMotionAreaHighlightingKey;
        private readonly string _motionHighlightColorKey;
        private readonly string _enableCameraBorderHighlightingKey;
        private readonly string _highlightPreviewTypeKey;
        private readonly string _intervalToSuppressMotionDetectionKey;
        private readonly string _enableMaskAreaKey;
        private readonly string _maskAreaListKey;
        /// <summary>
        /// This key is read but never written by GetObjectData; its presence in stored data selects
        /// the rescaling path in the deserialization constructor.
        /// </summary>
        private readonly string _maskAreaPanelDimensionKey;
        private readonly string _isToInvertMaskKey;
        private readonly string _showMaskAreaOnCameraPreviewKey;

        #endregion Serialization properties.

        public int MotionTriggerLevel { get; set; }
        public bool EnableMotionAreaHighlighting { get; set; }
        public Color MotionHighlightColor { get; set; }
        public bool EnableCameraBorderHighlighting { get; set; }
        public PreviewType HighlightPreviewType { get; set; }

        public TimeSpan IntervalToSuppressMotionDetection { get; set; }

        public bool EnableMaskArea { get; set; }
        public List<PointF[]> MaskAreaList { get; set; }
        public bool IsToInvertMask { get; set; }

        public bool ShowMaskAreaOnCameraPreview { get; set; }

        public MotionDetectionSettings()
        {
            _motionTriggerLevelKey = "MotionTriggerLevel";
            _enableMotionAreaHighlightingKey = "EnableMotionAreaHighlighting";
            _motionHighlightColorKey = "MotionHighlightColor";
            _enableCameraBorderHighlightingKey = "EnableCameraBorderHighlighting";
            _highlightPreviewTypeKey = "HighlightPreviewType";
            _intervalToSuppressMotionDetectionKey = "IntervalToSuppressMotionDetection";
            _enableMaskAreaKey = "EnableMaskArea";
            _maskAreaListKey = "MaskAreaList";
            _maskAreaPanelDimensionKey = "MaskAreaPanelDimension";
            _isToInvertMaskKey = "IsToInvertMask";
            _showMaskAreaOnCameraPreviewKey = "ShowMaskAreaOnCameraPreview";

            SetDefaults();
        }

        /// <summary>
        /// Also serves as a reset. It replaces MaskAreaList with a new empty list rather than
        /// clearing the existing one, so a list reference held elsewhere is left untouched.
        /// </summary>
        public void SetDefaults()
        {
            MotionTriggerLevel = 30;
            EnableMotionAreaHighlighting = false;
            IntervalToSuppressMotionDetection = TimeSpan.FromSeconds(5d);
            MotionHighlightColor = Color.Lime;
            EnableCameraBorderHighlighting = true;
            HighlightPreviewType = PreviewType.Both;

            EnableMaskArea = false;
            MaskAreaList = new List<PointF[]>();
            IsToInvertMask = false;
            ShowMaskAreaOnCameraPreview = true;
        }

        #region Serialization code.

        /// <summary>
        /// The serialization infrastructure calls this instead of the public constructor, so the
        /// key fields must be assigned here as well; being readonly, they can only be set in a
        /// constructor.
        /// </summary>
        private MotionDetectionSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            _motionTriggerLevelKey = "MotionTriggerLevel";

            _enableMotionAreaHighlightingKey = "EnableMotionAreaHighlighting";
            _motionHighlightColorKey = "MotionHighlightColor";

            _enableCameraBorderHighlightingKey = "EnableCameraBorderHighlighting";
            _highlightPreviewTypeKey = "HighlightPreviewType";
            _intervalToSuppressMotionDetectionKey = "IntervalToSuppressMotionDetection";

            _enableMaskAreaKey = "EnableMaskArea";
            _maskAreaListKey = "MaskAreaList";
            _maskAreaPanelDimensionKey = "MaskAreaPanelDimension";

            _isToInvertMaskKey = "IsToInvertMask";
            _showMaskAreaOnCameraPreviewKey = "ShowMaskAreaOnCameraPreview";

            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");
            
            // Defaults go in first so that each ?? below has a value to fall back on; for example,
            // stored data without an IsToInvertMask entry yields false.
            SetDefaults();

            // TryGetValue returns a boxed value or null. When the entry is missing, the ?? boxes
            // the current default instead, and the cast unboxes whichever was chosen.
            MotionTriggerLevel = (int)(TryGetValue(serializationInfo, _motionTriggerLevelKey, typeof(int)) ?? MotionTriggerLevel);
            
            EnableMotionAreaHighlighting = (bool)(TryGetValue(serializationInfo, _enableMotionAreaHighlightingKey, typeof(bool)) ?? EnableMotionAreaHighlighting);
            MotionHighlightColor = (Color)(TryGetValue(serializationInfo, _motionHighlightColorKey, typeof(Color)) ?? MotionHighlightColor);

            EnableCameraBorderHighlighting = (bool)(TryGetValue(serializationInfo, _enableCameraBorderHighlightingKey, typeof(bool)) ?? EnableCameraBorderHighlighting);
            HighlightPreviewType = (PreviewType)(TryGetValue(serializationInfo, _highlightPreviewTypeKey, typeof(PreviewType)) ?? HighlightPreviewType);
            IntervalToSuppressMotionDetection = (TimeSpan)(TryGetValue(serializationInfo, _intervalToSuppressMotionDetectionKey, typeof(TimeSpan)) ?? IntervalToSuppressMotionDetection);
            
            EnableMaskArea = (bool)(TryGetValue(serializationInfo, _enableMaskAreaKey, typeof(bool)) ?? EnableMaskArea);
            // Casting to Size? unboxes a stored Size, or passes null through when the entry is
            // absent.
            var maskAreaPanelDimension = (Size?)TryGetValue(serializationInfo, _maskAreaPanelDimensionKey, typeof(Size));
            // When the entry is missing, this falls back to the default list object itself, so
            // maskAreaList and MaskAreaList are then the same empty list.
            var maskAreaList = (List<PointF[]>)(TryGetValue(serializationInfo, _maskAreaListKey, typeof(List<PointF[]>)) ?? MaskAreaList);
            // With a panel size, each point becomes a percentage of it: for a 200 x 100 panel,
            // (50, 25) becomes (25, 25). If the fallback list is the same object, clearing first
            // leaves nothing to copy, so the result is an empty list.
            if (maskAreaPanelDimension != null)
            {
                MaskAreaList.Clear();
                foreach (var maskArea in maskAreaList)
                    MaskAreaList.Add(maskArea.Select(pathPoint => new PointF((100f * pathPoint.X) / maskAreaPanelDimension.Value.Width, (100f * pathPoint.Y) / maskAreaPanelDimension.Value.Height)).ToArray());
            }
            else
                MaskAreaList = maskAreaList;

            IsToInvertMask = (bool)(TryGetValue(serializationInfo, _isToInvertMaskKey, typeof(bool)) ?? IsToInvertMask);
            ShowMaskAreaOnCameraPreview = (bool)(TryGetValue(serializationInfo, _showMaskAreaOnCameraPreviewKey, typeof(bool)) ?? ShowMaskAreaOnCameraPreview);
        }

        /// <summary>
        /// Turns the SerializationException that GetValue throws for a missing entry into null, so
        /// callers can apply their own default. Other exceptions, such as an InvalidCastException
        /// from a failed type conversion, still propagate.
        /// </summary>
        private object TryGetValue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        #region Implementation of ICloneable

        public object Clone()
        {
            // The object initializer runs the public constructor first, so the clone starts with
            // defaults, including its own empty MaskAreaList.
            var clone = new MotionDetectionSettings
                            {
                                EnableMotionAreaHighlighting = EnableMotionAreaHighlighting,
                                MotionTriggerLevel = MotionTriggerLevel,
                                IntervalToSuppressMotionDetection = IntervalToSuppressMotionDetection,
                                MotionHighlightColor = MotionHighlightColor,
                                EnableCameraBorderHighlighting = EnableCameraBorderHighlighting,
                                HighlightPreviewType = HighlightPreviewType,

                                EnableMaskArea = EnableMaskArea,
                                IsToInvertMask = IsToInvertMask,
                                ShowMaskAreaOnCameraPreview = ShowMaskAreaOnCameraPreview
                            };
            // The list and its point arrays are new, so editing points in the clone leaves this
            // object unchanged.
            if (MaskAreaList != null)
            {
                clone.MaskAreaList.Clear();
                // Array.Clone copies the PointF values, which are structs, so each copied array is
                // independent of the original.
                foreach (var maskArea in MaskAreaList)
                    clone.MaskAreaList.Add((PointF[])maskArea.Clone());
            }
            // A null MaskAreaList is not carried over; the clone keeps its default empty list
            // instead.
            return clone;
        }

        #endregion Implementation of ICloneable

        #region Implementation of ISerializable

        /// <summary>
        /// Writes every property under its key but writes no panel size, so data written here is
        /// read back without rescaling and mask points keep their stored values.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue(_motionTriggerLevelKey, MotionTriggerLevel, typeof(int));

            info.AddValue(_enableMotionAreaHighlightingKey, EnableMotionAreaHighlighting, typeof(bool));
            info.AddValue(_motionHighlightColorKey, MotionHighlightColor, typeof(Color));

            info.AddValue(_enableCameraBorderHighlightingKey, EnableCameraBorderHighlighting, typeof(bool));
            info.AddValue(_highlightPreviewTypeKey, HighlightPreviewType, typeof(PreviewType));
            info.AddValue(_intervalToSuppressMotionDetectionKey, IntervalToSuppressMotionDetection, typeof(TimeSpan));

            info.AddValue(_enableMaskAreaKey, EnableMaskArea, typeof(bool));
            info.AddValue(_maskAreaListKey, MaskAreaList, typeof(List<PointF[]>));

            info.AddValue(_isToInvertMaskKey, IsToInvertMask, typeof(bool));
            info.AddValue(_showMaskAreaOnCameraPreviewKey, ShowMaskAreaOnCameraPreview, typeof(bool));
        }

        #endregion Implementation of ISerializable

        #endregion Serialization code.

        #region Hashcode and Equality.

        public override int GetHashCode()
        {
            // Starts from the trigger level and folds in each value in turn; the multiply and XOR
            // wrap around on overflow in the default unchecked context.
            int hash = MotionTriggerLevel;
            hash = (hash * 397) ^ EnableMotionAreaHighlighting.GetHashCode();
            hash = (hash * 397) ^ MotionHighlightColor.GetHashCode();
            hash = (hash * 397) ^ EnableCameraBorderHighlighting.GetHashCode();
            hash = (hash * 397) ^ (int) HighlightPreviewType;
            hash = (hash * 397) ^ IntervalToSuppressMotionDetection.GetHashCode();

            hash = (hash * 397) ^ EnableMaskArea.GetHashCode();
            // Uses the list's length, as Equals compares its contents.
            hash = (hash * 397) ^ MaskAreaList.Count;
            hash = (hash * 397) ^ IsToInvertMask.GetHashCode();

            hash = (hash * 397) ^ ShowMaskAreaOnCameraPreview.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Accepts any IMotionDetectionSettings implementation, not only this class; any other
        /// settings type becomes null through the as-cast and compares false.
        /// </summary>
        public bool Equals(ISettings other)
        {
            return Equals(other as IMotionDetectionSettings);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the runtime type to be this class before delegating. An object implementing
            // only the interface therefore compares false here, even when Equals(ISettings) would
            // return true.
            return obj is MotionDetectionSettings && Equals((ISettings) obj);
        }

        /// <summary>
        /// The Count check must come before Zip, which stops at the shorter list; without it, areas
        /// [A] and [A, B] would compare equal. SequenceEqual then compares each pair of arrays
        /// point by point, using exact float equality.
        /// </summary>
        private bool Equals(IMotionDetectionSettings other)
        {
            if (other == null) return false;

            return MotionTriggerLevel == other.MotionTriggerLevel &&
                   EnableMotionAreaHighlighting == other.EnableMotionAreaHighlighting &&
                   MotionHighlightColor.Equals(other.MotionHighlightColor) &&
                   EnableCameraBorderHighlighting == other.EnableCameraBorderHighlighting &&
                   HighlightPreviewType == other.HighlightPreviewType &&
                   IntervalToSuppressMotionDetection.Equals(other.IntervalToSuppressMotionDetection) &&
                   other.EnableMaskArea == EnableMaskArea &&
                   other.IsToInvertMask.Equals(IsToInvertMask) &&
                   other.ShowMaskAreaOnCameraPreview.Equals(ShowMaskAreaOnCameraPreview) &&
                   MaskAreaList.Count == other.MaskAreaList.Count &&
                   MaskAreaList.Zip(other.MaskAreaList, (maskArea, otherMaskArea) => maskArea.SequenceEqual(otherMaskArea)).All(isEqual => isEqual);
        }

        /// <summary>
        /// Static object.Equals handles nulls before calling the overridden Equals: two nulls give
        /// true, and a single null gives false.
        /// </summary>
        public static bool operator ==(MotionDetectionSettings lvalue, MotionDetectionSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(MotionDetectionSettings lvalue, MotionDetectionSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }

        #endregion Hashcode and Equality.
    }
}
