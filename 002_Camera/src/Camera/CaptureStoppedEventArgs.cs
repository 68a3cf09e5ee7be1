namespace Camera
{
	using ComponentContracts;
    using System;

    /// <summary>
    /// Contains the event parameters of the CaptureStoped events.
    /// </summary>
    public class CaptureStoppedEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets the reason which triggered the last release of the capture button.
        /// </summary>
        public CaptureStopReason Reason { get; private set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.CaptureStoppedEventArgs"/> class.
        /// </summary>
        /// <param name="reason">The reason which triggered the last release of the capture button.</param>
        public CaptureStoppedEventArgs(CaptureStopReason reason)
        {
            // Fixed once constructed through the private setter; the class is not sealed, so
            // subclasses can add data but cannot change the reason.
            Reason = reason;
        }

        #endregion
    }
}
