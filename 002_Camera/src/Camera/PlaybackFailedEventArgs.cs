/*
 * Event data giving the reason a playback failed, set once by the constructor.
 */
using System;

namespace Camera
{
    public class PlaybackFailedEventArgs:EventArgs
    {
        public PlaybackFailureReason Reason { get; private set; }
        public PlaybackFailedEventArgs(PlaybackFailureReason reason)
        {
            Reason = reason;
        }
    }
}
