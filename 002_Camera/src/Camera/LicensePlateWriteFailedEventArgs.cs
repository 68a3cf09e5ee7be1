using System;
using static Camera.Camera;

namespace Camera
{
    /// <summary>
    /// EventArgs describing File save Failed event.
    /// </summary>
    public class LicensePlateWriteFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Reason of failure.
        /// </summary>
        public LicensePlateWriteFailureReason Reason { get; private set; }
        /// <summary>
        /// License Plate file being written.
        /// </summary>
        public string FilePath { get; private set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public LicensePlateWriteFailedEventArgs(LicensePlateWriteFailureReason reason, string filePath)
        {
            // Both values are set only here; the private setters keep them fixed for listeners.
            Reason = reason;
            FilePath = filePath;
        }
    }
}
