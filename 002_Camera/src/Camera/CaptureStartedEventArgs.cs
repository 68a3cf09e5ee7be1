namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the CaptureStarted events.
    /// </summary>
    public class CaptureStartedEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets the reason that triggered the push of the capture button.
        /// </summary>
        public CaptureStartReason Reason { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.CaptureStartedEventArgs"/> class.
        /// </summary>
        /// <param name="reason">The reason that triggered the push of the capture button.</param>
        public CaptureStartedEventArgs(CaptureStartReason reason)
        {
            // Fixed once constructed through the private setter, so every handler reads the same
            // reason.
            Reason = reason;
        }

        #endregion
    }
}
