namespace Camera
{

    /// <summary>
    /// Contains the information about a computer that is watching the broadcast.
    /// </summary>
    public sealed class BroadcastViewerInfo
    {
        /// <summary>
        /// All three fields are readonly, so a viewer's details cannot change after construction;
        /// the object can be shared between threads without copying.
        /// </summary>
        private readonly string _ipAddress;
        /// <summary>
        /// No range check is made; any int, including zero or negative values, is kept as given.
        /// </summary>
        private readonly int _port;
        private readonly string _dnsName;

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastViewerInfo" /> class.
        /// </summary>
        /// <param name="ipAddress">The IP Address of the computer.</param>
        /// <param name="port">The port used for broadcasting.</param>
        /// <param name="dnsName">The Name of the computer on the DNS.</param>
        public BroadcastViewerInfo(string ipAddress, int port, string dnsName)
        {
            // Values are stored exactly as given: no parsing of the address and no DNS lookup, so
            // a null or empty name stays that way.
            _ipAddress = ipAddress;
            _port = port;
            _dnsName = dnsName;
        }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
        }

        /// <summary>
        /// Gets the port that is used for broadcasting.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
        }

        /// <summary>
        /// Gets the name of the computer on the DNS.
        /// </summary>
        public string DnsName
        {
            get
            {
                return _dnsName;
            }
        }
    }
}
