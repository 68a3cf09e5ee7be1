/*
 * Carries the FailureReason of a failed audio capture in an event argument; the reason is set once
 * by the constructor.
 */
using System;

namespace AudioUtilities.AudioGrabber
{
    public class AudioCapturingFailedEventAgrs : EventArgs
    {
        public FailureReason Reason
        {
            get { return _Reason; }
            private set { _Reason = value; }
        }


        public AudioCapturingFailedEventAgrs(FailureReason reason)
        {
            Reason = reason;
        }

        FailureReason _Reason;
    }
}
