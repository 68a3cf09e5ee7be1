/*
 * Event data recording why monitoring stopped; the reason is set by the constructor and cannot
 * change from outside.
 */
using System;

namespace Camera
{
    public sealed class MonitoringStoppedEventArgs : EventArgs
    {
        public MonitoringStopReason Reason { get; private set; }

        public MonitoringStoppedEventArgs(MonitoringStopReason reason)
        {
            this.Reason = reason;
        }
    }
}
