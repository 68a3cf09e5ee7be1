using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// File capture failed event arguments
    /// </summary>
    public sealed class CaptureFailedEventArgs : EventArgs
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureFailedEventArgs" /> class.
        /// </summary>
        /// <param name="failureReason">The failure reason.</param>
        /// <param name="failureDescription">The failure description.</param>
        public CaptureFailedEventArgs(CaptureFailureReason failureReason, string failureDescription)
        {
            // The reason suits code that branches, and the description suits display; both are
            // fixed at construction.
            FailureReason = failureReason;
            FailureDescription = failureDescription;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Gets the failure reason.
        /// </summary>
        /// <value>The failure reason.</value>
        public CaptureFailureReason FailureReason { get; private set; }

        /// <summary>
        /// Gets the failure description.
        /// </summary>
        /// <value>The failure description.</value>
        public string FailureDescription { get; private set; }

        #endregion Public Properties
    }
}
