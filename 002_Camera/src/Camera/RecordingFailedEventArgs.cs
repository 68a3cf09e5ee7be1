/*
 * Event data for a failed recording: the folder path involved and the failure reason, both set
 * once by the constructor.
 */
using System;

namespace Camera
{
    public class RecordingFailedEventArgs:EventArgs
    {
        public RecordingFailureReason RecordingFailureReason { get; private set; }

        public string FolderPath { get; private set; }

        /// <summary>
        /// The constructor takes the folder path first and the reason second.
        /// </summary>
        public RecordingFailedEventArgs(string folderPath, RecordingFailureReason recordingFailureReason)
        {
            this.RecordingFailureReason = recordingFailureReason;
            this.FolderPath = folderPath;
        }
    }
}
