using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Event arguments for broadcasting operation failure.
    /// </summary>
    public sealed class BroadcastingFailedEventArgs : EventArgs
    {
        #region Private members

        /// <summary>
        /// Failure message.
        /// </summary>
        private readonly string _message;

        #endregion Private members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastingFailedEventArgs" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public BroadcastingFailedEventArgs(string message)
        {
            // May be null; it is passed on as given.
            _message = message;
        }

        #endregion Construction

        #region Public properties

        /// <summary>
        /// Gets message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            // Read-only so every handler sees the same text.
            get { return _message; }
        }

        #endregion Public properties
    }
}
