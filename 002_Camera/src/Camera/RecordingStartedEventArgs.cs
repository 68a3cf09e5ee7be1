using System;

namespace Camera
{

    /// <summary> event argument for the <see cref="Camera.RecordingStarted"/> event </summary>
    public class RecordingStartedEventArgs : EventArgs
    {
        /// <summary> The filename of the captured recording. For IP cameras, this would be the video filename only</summary>
        public string RecordingFilename { get; private set; }
        /// <summary> Reason for recording stop or start</summary>
        public RecordingStartReason Reason { get; private set; }
       
        /// <summary> Constructor to pass back a recording filename (FileNamePrefix + DateTimeString)</summary>
        public RecordingStartedEventArgs(string recordingFileName, RecordingStartReason reason)
        {
            // The file name is stored as passed. For IP cameras it is the video file name only.
            RecordingFilename = recordingFileName;
            Reason = reason;
        }
    }
}
