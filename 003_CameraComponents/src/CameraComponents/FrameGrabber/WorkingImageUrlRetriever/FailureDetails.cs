/*
 * Pairs a capture failure reason with a text description. The reason can only be set through the
 * constructor, but the description stays publicly settable.
 */
using System.Diagnostics;
using Camera.ComponentContracts;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever
{
    public struct FailureDetails
    {
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CaptureFailureReason Reason
        {
            get;
            private set;
        }

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Description
        {
            get;
            set;
        }

        public FailureDetails(CaptureFailureReason reason, string description)
        {
            // Assigning default first lets the constructor call the auto-property setters, which a
            // struct constructor may not use until every field is assigned.
            this = default(FailureDetails);
            Reason = reason;
            Description = description;
        }
    }
}
