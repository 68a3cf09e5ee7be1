/*
 * Event data recording why monitoring started; the reason is set by the constructor and cannot
 * change from outside.
 */
using System;

namespace Camera
{
    public sealed class MonitoringStartedEventArgs : EventArgs
    {
        public MonitoringStartReason Reason { get; private set; }

        public MonitoringStartedEventArgs(MonitoringStartReason reason)
        {
            this.Reason = reason;
        }
    }
}
