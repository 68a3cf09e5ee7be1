namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the BroadcastingStarted events.
    /// </summary>
    public sealed class BroadcastingStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Kept as a readonly field rather than an auto-property, but it behaves the same way: set
        /// only in the constructor and exposed read-only through BroadcastingUrl.
        /// </summary>
        private readonly string _broadcastingUrl;

        /// <summary>
        /// Gets the reason that triggered the start of the broadcast.
        /// </summary>
        public ReasonForStartingBroadcasting Reason { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.BroadcastingStartedEventArgs"/> class.
        /// </summary>
        /// <param name="broadcastingUrl">The URL that is being broadcasted.</param>
        /// <param name="startReason">The reason that triggered the broadcast.</param>
        public BroadcastingStartedEventArgs(string broadcastingUrl, ReasonForStartingBroadcasting startReason)
        {
            // Stored without checks; a null URL is passed through to handlers unchanged.
            _broadcastingUrl = broadcastingUrl;
            Reason = startReason;
        }

        /// <summary>
        /// Gets the URL that is being used for broadcasting.
        /// </summary>
        public string BroadcastingUrl
        {
            get
            {
                // Returns the value captured at construction, so later changes to the broadcast
                // address do not show here.
                return _broadcastingUrl;
            }
        }
    }
}
