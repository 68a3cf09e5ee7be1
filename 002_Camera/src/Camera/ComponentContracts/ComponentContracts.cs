/*
 * Declares an exception that carries a capture failure reason and description, and event arguments
 * that pass a grabbed frame image to handlers.
 */
using System;
using System.Drawing;

namespace Camera.ComponentContracts
{
    public class WorkingImageUrlRetrievalFailed : Exception
    {
        public CaptureFailureReason FailureReason { get; private set; }
        public string FailureDescription { get; private set; }

        /// <summary>
        /// No message is passed to the base Exception, so callers should read the failure details
        /// from these two properties rather than from Message.
        /// </summary>
        public WorkingImageUrlRetrievalFailed(CaptureFailureReason failureReason, string failureDescription)
        {
            FailureReason = failureReason;
            FailureDescription = failureDescription;
        }
    }
        
    public sealed class FrameGrabbedEventArgs : EventArgs
    {
        /// <summary>
        /// The setter is internal, so only code in this assembly can replace the frame after
        /// construction.
        /// </summary>
        public Image Frame { get; internal set; }

        public FrameGrabbedEventArgs(Image frame)
        {
            Frame = frame;
        }
    }
}
