/*
 * Holds the e-mail options: a message template, whether JPEG photos are included, an RTF comment
 * and the interval between consecutive e-mails. The type also provides defaults, cloning, value
 * equality and custom serialization. The public constructor starts from SetDefaults, while the
 * private serialization constructor fills every property from stored keys and applies no defaults.
 * GetObjectData and that constructor must agree on the same four key names. Equals and GetHashCode
 * read the same four properties.
 */
using System;
using System.Diagnostics;

namespace Camera.Settings2
{
    [Serializable]
    public sealed class EmailSettings : IEmailSettings, global::SettingsContract.ISettings, ICloneable, IEquatable<global::SettingsContract.ISettings>, System.Runtime.Serialization.ISerializable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEmailMessage emailMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool includeJpegPhotos;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string rtfComment;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan intervalBetweenEmails;

        public IEmailMessage EmailMessage
        {
            get
            {
                return emailMessage;
            }
            set
            {
                emailMessage = value;
            }
        }

        public bool IncludeJpegPhotos
        {
            get
            {
                return includeJpegPhotos;
            }
            set
            {
                includeJpegPhotos = value;
            }
        }

        public string RtfComment
        {
            get
            {
                return rtfComment;
            }
            set
            {
                rtfComment = value;
            }
        }

        public TimeSpan IntervalBetweenConsecutiveEmails
        {
            get
            {
                return intervalBetweenEmails;
            }
            set
            {
                intervalBetweenEmails = value;
            }
        }

        public EmailSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// Copies the message through its own Clone, so later edits to the copy's message leave
        /// this instance's message untouched; the string and TimeSpan are immutable, so sharing
        /// them needs no copy.
        /// </summary>
        public object Clone()
        {
            return new EmailSettings
            {
                IncludeJpegPhotos = IncludeJpegPhotos,
                EmailMessage = (IEmailMessage)EmailMessage.Clone(),
                RtfComment = RtfComment,
                IntervalBetweenConsecutiveEmails = IntervalBetweenConsecutiveEmails
            };
        }

        /// <summary>
        /// Called through ISerializable when deserializing; each value is read under the key
        /// GetObjectData wrote, and a missing key throws because no fallback is applied here.
        /// </summary>
        private EmailSettings(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext context)
        {
            if (serializationInfo == null) throw new System.ArgumentNullException("serializationInfo");
            EmailMessage = (IEmailMessage)serializationInfo.GetValue("EmailMessage", typeof(IEmailMessage));
            IncludeJpegPhotos = (bool)serializationInfo.GetValue("IncludeJpegPhotos", typeof(bool));
            RtfComment = serializationInfo.GetString("RtfComment");
            IntervalBetweenConsecutiveEmails = (TimeSpan)serializationInfo.GetValue("IntervalBetweenConsecutiveEmails", typeof(TimeSpan));
        }

        /// <summary>
        /// These key names are the stored format, so renaming one stops the constructor from
        /// reading data written under the old name.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null) throw new System.ArgumentNullException("info");
            info.AddValue("EmailMessage", EmailMessage, typeof(IEmailMessage));
            info.AddValue("IncludeJpegPhotos", IncludeJpegPhotos, typeof(bool));
            info.AddValue("RtfComment", RtfComment);
            info.AddValue("IntervalBetweenConsecutiveEmails", IntervalBetweenConsecutiveEmails, typeof(TimeSpan));
        }

        /// <summary>
        /// A settings object of any other kind casts to null here and so compares unequal.
        /// </summary>
        public bool Equals(global::SettingsContract.ISettings other)
        {
            return Equals(other as IEmailSettings);
        }

        /// <summary>
        /// The default interval of 120 seconds is two minutes; the message is replaced by a fresh
        /// EmailMessage with only its subject set, and RtfComment keeps its current value.
        /// </summary>
        public void SetDefaults()
        {
            IncludeJpegPhotos = true;
            EmailMessage = new EmailMessage { Subject = Diagnostics2.ActionNames.DefaultEmailSubject() };
            IntervalBetweenConsecutiveEmails = TimeSpan.FromSeconds(120);
        }

        /// <summary>
        /// All four properties must match; the message goes through static object.Equals, so two
        /// null messages count as equal and a single null does not.
        /// </summary>
        private bool Equals(IEmailSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The whole message is compared, body, attachments and images included.
            return Equals(other.EmailMessage, EmailMessage) && 
                other.IncludeJpegPhotos == IncludeJpegPhotos && 
                string.Equals(other.RtfComment, RtfComment) &&
                other.IntervalBetweenConsecutiveEmails == IntervalBetweenConsecutiveEmails;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IEmailSettings);
        }

        /// <summary>
        /// Unchecked lets the multiply-xor chain wrap instead of throwing. Example with a null
        /// message, IncludeJpegPhotos true (a bool hashes to 1) and a null comment: 0*397^1 = 1,
        /// then 1*397^0 = 397, then 397*387 = 153639, which is xored with the interval's hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EmailMessage != null ? EmailMessage.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ IncludeJpegPhotos.GetHashCode();
                hashCode = (hashCode * 397) ^ (RtfComment != null ? RtfComment.GetHashCode() : 0);
                hashCode = (hashCode * 387) ^ IntervalBetweenConsecutiveEmails.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false for one null; otherwise it
        /// calls the overridden Equals(object).
        /// </summary>
        public static bool operator ==(EmailSettings lvalue, EmailSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(EmailSettings lvalue, EmailSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }
}
