namespace Camera
{
	using System;

    /// <summary>
    /// Contains the event parameters of the BroadcastingStopped events.
    /// </summary>
    public sealed class BroadcastingStoppedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Camera.BroadcastingStoppedEventArgs"/> class.
        /// </summary>
        /// <param name="reasonForStoppingBroadcasting">The reason For Stopping Broadcasting.</param>
        public BroadcastingStoppedEventArgs(ReasonForStoppingBroadcasting reasonForStoppingBroadcasting)
        {
            // Assigned through the private setter, so the reason stays fixed once the event object
            // exists.
            Reason = reasonForStoppingBroadcasting;
        }

        /// <summary>
        /// Gets the reason, why the broadcasting was stopped.
        /// </summary>
        public ReasonForStoppingBroadcasting Reason { get; private set; }
    }
}
