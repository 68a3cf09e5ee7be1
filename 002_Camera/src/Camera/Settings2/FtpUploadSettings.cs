/*
 * Holds the FTP upload options: target profile and folder, file name and rename options, image
 * resizing and its size, overwrite and delete-after-upload switches, what to upload, and an
 * image-size filter. The public constructor starts from SetDefaults. The serialization constructor
 * reads the older keys directly and the rest through TryGetValue, so a stream lacking those later
 * keys still loads with fallback values. GetObjectData writes every key the constructor reads,
 * several under names that differ from the property names. Clone, Equals and GetHashCode each
 * cover their own set of properties, so adding a property means checking all three.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;

namespace Camera.Settings2
{
    [Serializable]
    public class FtpUploadSettings : IFtpUploadSettings, global::SettingsContract.ISettings, ICloneable, IEquatable<global::SettingsContract.ISettings>, ISerializable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int appendSequenceNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ftpProfileId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool afterUploadDeleteImageFile;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool resizeImage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool overWriteExistingFiles;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UploadAction uploadAction;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size newImageSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string fileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ftpFolderPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RenamePhotoFileOptions renamePhotoFileOption;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isRenamePhotoFileOptionSelected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int maxSequenceNumber;
        /// <summary>
        /// Private and copied only by Clone; GetObjectData does not write it, so a deserialized
        /// instance holds 0 here.
        /// </summary>
        private int AppendSequenceNumber { get { return appendSequenceNumber; } set { appendSequenceNumber = value; } }
        public string FtpProfileId { get { return ftpProfileId; } set { ftpProfileId = value; } }
        public bool AfterUploadDeleteLocalFiles { get { return afterUploadDeleteImageFile; } set { afterUploadDeleteImageFile = value; } }
        public bool ResizeImage { get { return resizeImage; } set { resizeImage = value; } }
        public bool OverWriteExistingFiles { get { return overWriteExistingFiles; } set { overWriteExistingFiles = value; } }
        public UploadAction UploadAction { get { return uploadAction; } set { uploadAction = value; } }
        public Size NewImageSize { get { return newImageSize; } set { newImageSize = value; } }
        public string FileName { get { return fileName; } set { fileName = value; } }
        public string FtpFolderPath { get { return ftpFolderPath; } set { ftpFolderPath = value; } }

        public RenamePhotoFileOptions RenamePhotoFileOption
        {
            get { return renamePhotoFileOption; }
            set { renamePhotoFileOption = value; }
        }

        public bool IsRenamePhotoFileOptionSelected
        {
            get { return isRenamePhotoFileOptionSelected; }
            set { isRenamePhotoFileOptionSelected = value; }
        }

        public int MaxSequenceNumber
        {
            get { return maxSequenceNumber; }
            set { maxSequenceNumber = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isToApplyImageSizeFilter;
        public bool IsToApplyImageSizeFilter { get { return isToApplyImageSizeFilter; } set { isToApplyImageSizeFilter = value; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DoNotUploadImageSizeOption isLessThanOrIsGreaterThan;
        public DoNotUploadImageSizeOption DoNotUploadImageSizeOption { get { return isLessThanOrIsGreaterThan; } set { isLessThanOrIsGreaterThan = value; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long greaterThanSizeBytes;
        /// <summary>
        /// Defaults to 25, both in SetDefaults and when the key is absent while deserializing.
        /// </summary>
        public long DoNotUploadImageSizeBytes { get { return greaterThanSizeBytes; } set { greaterThanSizeBytes = value; } }

        public FtpUploadSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// The first nine reads call GetString, GetBoolean or GetValue directly, so a stream
        /// missing any of those keys fails to load. SetDefaults runs first, but every value it sets
        /// is overwritten below.
        /// </summary>
        private FtpUploadSettings(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");

            SetDefaults();

            FtpProfileId = serializationInfo.GetString("FtpProfile");
            AfterUploadDeleteLocalFiles = serializationInfo.GetBoolean("AfterUploadDeleteImageFile");
            ResizeImage = serializationInfo.GetBoolean("ResizeImage");
            OverWriteExistingFiles = serializationInfo.GetBoolean("OverWriteExistingFiles");
            UploadAction = (UploadAction)serializationInfo.GetValue("UploadAction", typeof(UploadAction));
            NewImageSize = (Size)serializationInfo.GetValue("NewImageSize", typeof(Size));
            // A stored 0×0 size is treated as unset and replaced by the 320×240 default, so a zero
            // size never survives loading.
            if (NewImageSize.Equals(new Size(0, 0))) NewImageSize = new Size(320, 240);
            FileName = serializationInfo.GetString("FileName");
            FtpFolderPath = (string)TryGetValue(serializationInfo, "FtpFolderPath", typeof(string)) ?? string.Empty;
            // TryGetValue yields null for a missing key and the boxed value unboxes straight into
            // the nullable cast; for example, a stored true loads as true and a missing key loads
            // as false.
            IsRenamePhotoFileOptionSelected = (bool?)TryGetValue(serializationInfo, "IsRenamePhotoFileOptionSelected", typeof(bool)) ?? false;
            // A missing MaxSequenceNumber loads as 10 and a missing rename option as
            // OverwriteFiles; SetDefaults sets neither of these.
            MaxSequenceNumber = (int?)TryGetValue(serializationInfo, "MaxSequenceNumber", typeof(int)) ?? 10;
            RenamePhotoFileOption = (RenamePhotoFileOptions?)TryGetValue(serializationInfo, "RenamePhotoFileOptions",
                        typeof(RenamePhotoFileOptions)) ?? RenamePhotoFileOptions.OverwriteFiles;
            IsToApplyImageSizeFilter = (bool?)TryGetValue(serializationInfo, "IsToApplyImageSizeFilter", typeof(bool)) ?? false;
            DoNotUploadImageSizeOption = (DoNotUploadImageSizeOption?)TryGetValue(serializationInfo, "DoNotUploadImageSizeOption", 
                typeof(DoNotUploadImageSizeOption)) ?? DoNotUploadImageSizeOption.LessThan;
            // GetObjectData stores this as a long, but it is requested here as int and widened
            // back with Convert.ToInt64; if that read throws, 25 is used.
            DoNotUploadImageSizeBytes = Convert.ToInt64(TryGetValue(serializationInfo, "DoNotUploadImageSizeBytes", typeof(int)) ?? 25);     
        }

        /// <summary>
        /// Swallows any exception from GetValue, including the one thrown for a missing key, and
        /// returns null so each caller picks its own fallback with ??. A stored null also comes
        /// back as null and gets the fallback.
        /// </summary>
        private static object TryGetValue(System.Runtime.Serialization.SerializationInfo serializationInfo, string propertyName, Type propertyType)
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
        /// Copies every property, the private AppendSequenceNumber included; Size is a struct and
        /// the strings are immutable, so the copy shares nothing mutable.
        /// </summary>
        public object Clone()
        {
            return new FtpUploadSettings
            {
                FtpProfileId = FtpProfileId,
                AfterUploadDeleteLocalFiles = AfterUploadDeleteLocalFiles,
                ResizeImage = ResizeImage,
                OverWriteExistingFiles = OverWriteExistingFiles,
                UploadAction = UploadAction,
                NewImageSize = NewImageSize,
                FileName = FileName,
                FtpFolderPath = FtpFolderPath,
                IsRenamePhotoFileOptionSelected = IsRenamePhotoFileOptionSelected,
                MaxSequenceNumber = MaxSequenceNumber,
                RenamePhotoFileOption = RenamePhotoFileOption,
                AppendSequenceNumber = AppendSequenceNumber,
                IsToApplyImageSizeFilter = IsToApplyImageSizeFilter,	
                DoNotUploadImageSizeOption = DoNotUploadImageSizeOption, 
                DoNotUploadImageSizeBytes = DoNotUploadImageSizeBytes,
            };
        }

        public bool Equals(global::SettingsContract.ISettings other)
        {
            return Equals(other as IFtpUploadSettings);
        }

        /// <summary>
        /// Compares profile, delete, resize and overwrite flags, upload action, size, file name,
        /// folder and the three size-filter values; the rename option, its selection flag and
        /// MaxSequenceNumber take no part.
        /// </summary>
        private bool Equals(IFtpUploadSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return
                FtpProfileId.Equals(other.FtpProfileId)
                && AfterUploadDeleteLocalFiles == other.AfterUploadDeleteLocalFiles
                && ResizeImage == other.ResizeImage
                && OverWriteExistingFiles == other.OverWriteExistingFiles
                && Equals(UploadAction, other.UploadAction)
                && Equals(NewImageSize, other.NewImageSize)
                && FileName.Equals(other.FileName)
                && FtpFolderPath.Equals(other.FtpFolderPath)
                && IsToApplyImageSizeFilter.Equals(other.IsToApplyImageSizeFilter)
                && DoNotUploadImageSizeOption.Equals(other.DoNotUploadImageSizeOption)
                && DoNotUploadImageSizeBytes.Equals(other.DoNotUploadImageSizeBytes);
        }

        /// <summary>
        /// Rename option, its selection flag and MaxSequenceNumber are not touched, so after the
        /// public constructor they hold the enum's default value, false and 0.
        /// </summary>
        public void SetDefaults()
        {
            FtpProfileId = string.Empty;
            AfterUploadDeleteLocalFiles = false;
            ResizeImage = true;
            OverWriteExistingFiles = false;
            UploadAction = UploadAction.UploadVideosAndPhotos;
            NewImageSize = new Size(320, 240);
            FileName = string.Empty;
            FtpFolderPath = string.Empty;
            IsToApplyImageSizeFilter = false;
            DoNotUploadImageSizeOption = DoNotUploadImageSizeOption.LessThan;
            DoNotUploadImageSizeBytes = 25;           
        }

        /// <summary>
        /// Key names are the stored format and must match the constructor's reads; FtpProfile,
        /// AfterUploadDeleteImageFile and RenamePhotoFileOptions differ from their property names.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext context)
        {
            if (serializationInfo == null) throw new ArgumentNullException("serializationInfo");
            serializationInfo.AddValue("FtpProfile", FtpProfileId);
            serializationInfo.AddValue("AfterUploadDeleteImageFile", AfterUploadDeleteLocalFiles);
            serializationInfo.AddValue("ResizeImage", ResizeImage);
            serializationInfo.AddValue("OverWriteExistingFiles", OverWriteExistingFiles);
            serializationInfo.AddValue("UploadAction", UploadAction, typeof(UploadAction));
            serializationInfo.AddValue("NewImageSize", NewImageSize, typeof(Size));
            serializationInfo.AddValue("FileName", FileName);
            serializationInfo.AddValue("FtpFolderPath", FtpFolderPath);
            serializationInfo.AddValue("IsRenamePhotoFileOptionSelected", IsRenamePhotoFileOptionSelected);
            serializationInfo.AddValue("MaxSequenceNumber", MaxSequenceNumber);
            serializationInfo.AddValue("RenamePhotoFileOptions", RenamePhotoFileOption);
            serializationInfo.AddValue("IsToApplyImageSizeFilter", IsToApplyImageSizeFilter);
            serializationInfo.AddValue("DoNotUploadImageSizeOption", DoNotUploadImageSizeOption);
            serializationInfo.AddValue("DoNotUploadImageSizeBytes", DoNotUploadImageSizeBytes);
        }

        /// <summary>
        /// Hashes only the first eight properties Equals compares, so equal settings still hash
        /// alike. Unchecked lets the chain wrap; for example, with a profile hash h and all three
        /// flags false (false hashes to 0), the value after the flags is h*397*397*397 wrapped to
        /// 32 bits.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = FtpProfileId.GetHashCode();
                hashCode = (hashCode * 397) ^ AfterUploadDeleteLocalFiles.GetHashCode();
                hashCode = (hashCode * 397) ^ ResizeImage.GetHashCode();
                hashCode = (hashCode * 397) ^ OverWriteExistingFiles.GetHashCode();
                hashCode = (hashCode * 397) ^ UploadAction.GetHashCode();
                hashCode = (hashCode * 387) ^ NewImageSize.GetHashCode();
                hashCode = (hashCode * 387) ^ FileName.GetHashCode();
                hashCode = (hashCode * 387) ^ FtpFolderPath.GetHashCode();
                return hashCode;
            }
        }
    }
}
