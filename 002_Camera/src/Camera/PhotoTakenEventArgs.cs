/*
 * Event data for a photo that was taken: its file's full name and the reason it was captured, both
 * fixed at construction.
 */
using System;

namespace Camera
{
    public sealed class PhotoTakenEventArgs : EventArgs
    {
        public string FileFullName { get; private set; }

        public PhotoCaptureReason PhotoCaptureReason { get; private set; }

        public PhotoTakenEventArgs(string fileFullName, PhotoCaptureReason reason)
        {
            this.FileFullName = fileFullName;
            this.PhotoCaptureReason = reason;
        }
    }
}
