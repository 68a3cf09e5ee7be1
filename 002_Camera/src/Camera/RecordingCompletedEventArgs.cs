/*
 * All three values are assigned once by the constructor through private setters; the file name is
 * an auto-property while the two times use explicit backing fields.
 */
using System;

namespace Camera
{
    /// <summary>
    /// The recorded file with the times its recording started and ended.
    /// </summary>
    public sealed class RecordingCompletedEventArgs : EventArgs
    {
        public string RecordingFileFullName { get; private set; }
        /// <summary>
        /// No check relates the two times, so an end time earlier than the start is stored as
        /// given.
        /// </summary>
        public RecordingCompletedEventArgs(string recordingFileFullName, DateTime startTime, DateTime endTime)
        {
            RecordingFileFullName = recordingFileFullName;
            StartTime = startTime;
            EndTime = endTime;
        }

        private DateTime _startTime;
        private DateTime _endTime;
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            private set
            {
                _startTime = value;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            private set
            {
                _endTime = value;
            }
        }
    }
}
