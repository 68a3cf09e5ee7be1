/*
 * Represents an email as sender, recipient, subject, body text with an HTML flag, a list of
 * embedded images and a list of attachment paths. Clone copies both lists item by item, and
 * equality compares every field, the lists element by element in order, while the hash folds in
 * only the list lengths.
 */
#region using

using System;
using System.Collections.Generic;

#endregion

namespace Camera.Settings2
{
    [Serializable]
    public sealed class EmailMessage : IEmailMessage, IEquatable<IEmailMessage>, ICloneable
    {
        /// <summary>
        /// All four strings start empty and both lists empty; IsBodyHtml stays false.
        /// </summary>
        public EmailMessage()
        {
            Subject = Body
                    = To = From
                    = string.Empty;
            EmbeddedImages = new List<IEmbeddedImage>();
            AttachmentPathList = new List<string>();
        }

        /// <summary>
        /// Body is not set here and stays null, unlike the parameterless constructor which makes it
        /// empty; the lists still start empty.
        /// </summary>
        public EmailMessage(string from, string to, string subject)
        {
            From = from;
            To = to;
            Subject = subject;
            EmbeddedImages = new List<IEmbeddedImage>();
            AttachmentPathList = new List<string>();
        }

        #region Implementation of ICloneable

        /// <summary>
        /// Each embedded image is copied through its own Clone and each path through string.Copy
        /// into fresh lists, so adding to or removing from the clone's lists does not affect the
        /// original. A null list on the original becomes an empty list on the clone.
        /// </summary>
        public object Clone()
        {
            EmailMessage clone = new EmailMessage
                                 {
                                     From = From,
                                     To = To,
                                     Subject = Subject,
                                     IsBodyHtml = IsBodyHtml,
                                     Body = Body,
                                     EmbeddedImages = new List<IEmbeddedImage>(),
                                     AttachmentPathList = new List<string>()
                                 };

            if (EmbeddedImages != null)
            {
                foreach (IEmbeddedImage image in EmbeddedImages)
                {
                    clone.EmbeddedImages.Add((IEmbeddedImage) image.Clone());
                }
            }

            if (AttachmentPathList != null)
            {
                foreach (string path in AttachmentPathList)
                {
                    clone.AttachmentPathList.Add(string.Copy(path));
                }
            }

            return clone;
        }

        #endregion

        #region Implementation of IEmailMessage

        public string From { get; set; }
        public string To { get; set; }

        public string Subject { get; set; }

        public bool IsBodyHtml { get; set; }

        public string Body { get; set; }

        public List<IEmbeddedImage> EmbeddedImages { get; set; }

        public List<string> AttachmentPathList { get; set; }

        #endregion

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(EmailMessage)) return false;
            return Equals((IEmailMessage)obj);
        }

        /// <summary>
        /// Requires the same runtime type, so other IEmailMessage implementations never compare
        /// equal; strings compare by value through ==.
        /// </summary>
        public bool Equals(IEmailMessage emailMessage)
        {
            if (emailMessage == null || GetType() != emailMessage.GetType())
            {
                return false;
            }

            return From == emailMessage.From &&
                   To == emailMessage.To &&
                   Subject == emailMessage.Subject &&
                   IsBodyHtml == emailMessage.IsBodyHtml &&
                   Body == emailMessage.Body &&
                   CompareEmbeddedImages(EmbeddedImages, emailMessage.EmbeddedImages) &&
                   CompareAttachments(AttachmentPathList, emailMessage.AttachmentPathList);
        }

        /// <summary>
        /// Lists must match in length and order; a null list on either side yields false, and each
        /// pair is compared with the image's own Equals.
        /// </summary>
        private static bool CompareEmbeddedImages(List<IEmbeddedImage> list1, List<IEmbeddedImage> list2)
        {
            if (list1 == null || list2 == null) return false;
            if (list1.Count != list2.Count) return false;

            for (int x = 0; x < list1.Count; x++)
                if (!list1[x].Equals(list2[x])) return false;

            return true;
        }

        /// <summary>
        /// Same ordered comparison for paths, using ordinal string equality.
        /// </summary>
        private static bool CompareAttachments(IList<string> list1, IList<string> list2)
        {
            if (list1 == null || list2 == null) return false;
            if (list1.Count != list2.Count) return false;

            for (int x = 0; x < list1.Count; x++)
                if (!list1[x].Equals(list2[x])) return false;

            return true;
        }

        /// <summary>
        /// Static object.Equals handles null operands before calling Equals(object), so two null
        /// messages are equal.
        /// </summary>
        public static bool operator ==(EmailMessage left, EmailMessage right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EmailMessage left, EmailMessage right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// The lists contribute their length, so messages with equal lists hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null strings contribute 0. Example: two messages alike except that one has an
                // extra attachment differ only through the final XOR with the attachment count.
                int result = (From != null ? From.GetHashCode() : 0);
                result = (result * 397) ^ (To != null ? To.GetHashCode() : 0);
                result = (result * 397) ^ (Subject != null ? Subject.GetHashCode() : 0);
                result = (result * 397) ^ IsBodyHtml.GetHashCode();
                result = (result * 397) ^ (Body != null ? Body.GetHashCode() : 0);
                result = (result * 397) ^ (EmbeddedImages != null ? EmbeddedImages.Count : 0);
                result = (result * 397) ^ (AttachmentPathList != null ? AttachmentPathList.Count : 0);
                return result;
            }
        }
    }
}
