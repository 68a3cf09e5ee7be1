namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the AudioCapturingFailed events.
    /// </summary>
    public sealed class AudioCapturingFailedEventArgs : EventArgs
    { 
        #region Public Properties

        /// <summary>
        /// Gets the reason why capturing of audio samples has failed.
        /// </summary>
        public AudioCaptureFailureReason Reason { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.AudioCapturingFailedEventArgs"/> class.
        /// </summary>
        /// <param name="reason">The reason why the capturing of the samples could not be started.</param>
        public AudioCapturingFailedEventArgs(AudioCaptureFailureReason reason)
        {
            // The private setter means the reason can only be set here, so it stays fixed for the
            // lifetime of the event object and all handlers read the same value.
            Reason = reason;
        }

        #endregion
    }
}
