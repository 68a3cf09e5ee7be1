namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the BroadcastingIPAddressChanged events.
    /// </summary>
    public sealed class BroadcastingIPAddressChangedEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets the new IP address of the computer to use for broadcasting.
        /// </summary>
        public string IPAddress { get; private set; }

        /// <summary>
        /// Gets the new broadcasting URL.
        /// </summary>
        public string BroadcastingUrl { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.BroadcastingIPAddressChangedEventArgs"/> class.
        /// </summary>
        /// <param name="newIPAddress">The new IP address of the computer to use for broadcasting.</param>
        /// <param name="newBroadcastingUrl">The new broadcasting URL.</param>
        public BroadcastingIPAddressChangedEventArgs(string newIPAddress, string newBroadcastingUrl)
        {
            // Both values are stored as given; nothing here checks that the URL actually contains
            // this address, so the two can disagree if the caller passes mismatched strings.
            IPAddress = newIPAddress;
            // Both setters are private, so the pair stays as raised and handlers cannot change
            // what later handlers see.
            BroadcastingUrl = newBroadcastingUrl;
        }
    }
}
