using System;

namespace Camera
{
    /// <summary>
    /// Only the file name is public; the start and end times are kept in private properties.
    /// </summary>
    public sealed class RecordingCompletedEventArgs : EventArgs
    {
        public string RecordingFileFullName { get; private set; }
        /// <summary>
        /// The times are stored unchecked, so endTime earlier than startTime is accepted.
        /// </summary>
        public RecordingCompletedEventArgs(string recordingFileFullName, DateTime startTime, DateTime endTime)
        {
            RecordingFileFullName = recordingFileFullName;
            StartTime = startTime;
            EndTime = endTime;
        }

        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Private, so callers outside this class cannot read the recording start time.
        /// </summary>
        private DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }

        private DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }
    }
}
