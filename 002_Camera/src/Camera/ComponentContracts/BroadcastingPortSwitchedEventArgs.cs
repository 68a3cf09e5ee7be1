using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Broadcasting port switched event arguments.
    /// </summary>
    public sealed class BroadcastingPortSwitchedEventArgs : EventArgs
    {
        #region Private members

        /// <summary>
        /// New broadcasting port.
        /// </summary>
        private readonly int _newBroadcastingPort;

        #endregion Private members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastingPortSwitchedEventArgs" /> class.
        /// </summary>
        /// <param name="port">The port.</param>
        public BroadcastingPortSwitchedEventArgs(int port)
        {
            // No range check is made; the value is reported as given.
            _newBroadcastingPort = port;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Gets new broadcasting port
        /// </summary>
        /// <value>New port.</value>
        public int NewBroadcastingPort
        {
            // Read-only so handlers cannot change the port that others see.
            get { return _newBroadcastingPort; }
        }

        #endregion Public Properties
    }
}
