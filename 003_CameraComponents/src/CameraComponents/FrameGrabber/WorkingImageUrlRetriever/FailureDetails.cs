using System.Diagnostics;
using System.Runtime.CompilerServices;
using Camera.ComponentContracts;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever
{
    /// <summary>
    /// Pairs a capture failure reason with a readable message for that failure. The default value
    /// carries the default reason and a null description.
    /// </summary>
    public struct FailureDetails
    {
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CaptureFailureReason Reason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FailureDetails(CaptureFailureReason reason, string description)
        {
            // A struct constructor must assign every field before auto-property setters can run,
            // so the whole value is zeroed first.
            this = default(FailureDetails);
            Reason = reason;
            Description = description;
        }
    }
}
