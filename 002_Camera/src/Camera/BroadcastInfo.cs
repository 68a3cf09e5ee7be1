namespace Camera
{

    /// <summary>
    /// Contains the information of a broadcast of the camera video to web clients.
    /// </summary>
    public sealed class BroadcastInfo
    {
        #region Public Properties

        /// <summary>
        /// Gets the URL of the broadcast.
        /// </summary>
        public string BroadcastUrl { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.BroadcastInfo"/> class.
        /// </summary>
        /// <param name="broadcastUrl">The URL of the broadcast.</param>
        public BroadcastInfo(string broadcastUrl)
        {
            // Stored as given with no validation; a null or malformed URL reaches readers
            // unchanged, and the private setter keeps it fixed afterwards.
            BroadcastUrl = broadcastUrl;
        }

        #endregion
    }
}
