using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Encapsulates information about the viewer of a broadcast stream
    /// </summary>
    public sealed class BroadcastClientInfo : IEquatable<BroadcastClientInfo>
    {
        #region Private members

        /// <summary>
        /// Unique DNS name of the viewer.
        /// </summary>
        private readonly string _dnsName;

        /// <summary>
        /// Unique IP address of the viewer.
        /// </summary>
        private readonly string _ipAddress;

        /// <summary>
        /// Unique port of the viewer.
        /// </summary>
        private readonly int _port;

        #endregion Private members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastClientInfo" /> class.
        /// </summary>
        /// <param name="ipAddress">IP address of the viewer.</param>
        /// <param name="port">Port of the viewer.</param>
        /// <param name="dnsName">DNS name of the viewer.</param>
        public BroadcastClientInfo(string ipAddress, int port, string dnsName)
        {
            // These three fields together define identity; Equals and GetHashCode use all of them,
            // so a change here must change both.
            _ipAddress = ipAddress;
            _port = port;
            _dnsName = dnsName;
        }

        #endregion Construction

        #region Public properties

        /// <summary>
        /// Gets the IP address of the viewer.
        /// </summary>
        /// <value>The IP address of the  viewer.</value>
        public string IPAddress
        {
            get { return _ipAddress; }
        }

        /// <summary>
        /// Gets the port of the viewer.
        /// </summary>
        /// <value>The port used by the viewer.</value>
        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// Gets the DNS name of the viewer.
        /// </summary>
        /// <value>The DNS name of the viewer.</value>
        public string DnsName
        {
            get { return _dnsName; }
        }

        #endregion Public properties

        #region IEquatable<BroadcastClientInfo> Members

        /// <summary>
        /// Determines whether the specified <see cref="BroadcastClientInfo" /> is equal to the current <see cref="BroadcastClientInfo" />.
        /// </summary>
        /// <param name="other">The <see cref="BroadcastClientInfo" /> to compare with the current <see cref="BroadcastClientInfo" />.</param>
        /// <returns>true if the specified <see cref="BroadcastClientInfo" /> is equal to the current
        /// <see cref="BroadcastClientInfo" />; otherwise, false.</returns>
        public bool Equals(BroadcastClientInfo other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The static object.Equals handles null addresses and names, so two clients with null
            // DNS names still compare equal.
            return Equals(other._ipAddress, _ipAddress) && other._port == _port && Equals(other._dnsName, _dnsName);
        }

        #endregion IEquatable<BroadcastClientInfo> Members
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as BroadcastClientInfo;
            // Objects of another type are never equal, even when they hold the same values.
            return other != null && Equals(other);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (_ipAddress != null ? _ipAddress.GetHashCode() : 0);
                // Multiplying by the prime 397 before each XOR spreads the fields, so swapping
                // values between fields seldom gives the same hash; unchecked lets the product
                // wrap instead of throwing.
                result = (result*397) ^ _port;
                result = (result*397) ^ (_dnsName != null ? _dnsName.GetHashCode() : 0);
                return result;
            }
        }

        public static bool operator ==(BroadcastClientInfo left, BroadcastClientInfo right)
        {
            // Routes through object.Equals, which handles nulls on either side before calling the
            // overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(BroadcastClientInfo left, BroadcastClientInfo right)
        {
            return !Equals(left, right);
        }
    }
}
