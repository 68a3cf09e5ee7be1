using System;

namespace Camera
{
    /// <summary> event argument for the <see cref="Camera.RecordingStopped"/> event </summary>
    public class RecordingStoppedEventArgs : EventArgs
    {
        /// <summary> The full filename (path and name) of the recording file </summary>
        public string RecordingFileFullName { get; private set; }
        /// <summary> Reason for recording stop or start</summary>
        public RecordingStopReason Reason { get; private set; }
        /// <summary> Constructor to pass back a recording filename (FileNamePrefix + DateTimeString)</summary>
        public RecordingStoppedEventArgs(RecordingStopReason reason, string recordingFileName)
        {
            // Note that the reason comes first in this constructor, the reverse of
            // RecordingStartedEventArgs.
            Reason = reason;
            RecordingFileFullName = recordingFileName;
        }
    }
}
