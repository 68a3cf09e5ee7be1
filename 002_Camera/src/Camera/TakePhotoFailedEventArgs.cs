using System;
using ImageManager;

namespace Camera
{
    /// <summary> Event argument for the TakePhotoFailed event in the <see cref="Camera.Camera"/> class </summary>
    public class TakePhotoFailedEventArgs : EventArgs
    {
        /// <summary> The reason the photo could not be saved </summary>
        public SavePhotoFailureReason TakePhotoFailureReason { get; private set; }
        
        /// <summary> Create a new instance of the event argument </summary>
        public TakePhotoFailedEventArgs(SavePhotoFailureReason takePhotoFailureReason)
        {
            // The failure reason comes from ImageManager's save step and is passed through
            // unchanged.
            TakePhotoFailureReason = takePhotoFailureReason;
        }
    }
}
