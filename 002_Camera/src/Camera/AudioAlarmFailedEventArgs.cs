namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the AudioAlarmFailed events.
    /// </summary>
    public sealed class AudioAlarmFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and never changed, so every handler of the same event sees
        /// the same exception; a null argument is stored as given.
        /// </summary>
        private readonly Exception _exception;

        /// <summary>
        /// Gets the <see cref="Exception"/> that caused the alarm to fail.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioAlarmFailedEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception that caused the alarm to fail.</param>
        public AudioAlarmFailedEventArgs(Exception exception)
        {
            // No null check: the exception is passed through unchanged, so handlers must allow for
            // a null value.
            _exception = exception;
        }
    }
}
