using System;

namespace Camera
{
    /// <summary> Event argument for the TakePhotoActionStopped event in the <see cref="Camera.Camera"/> class </summary>
    public class TakePhotoActionStoppedEventArgs : EventArgs
    {
        /// <summary> The number of photos taken from the beginning to the end of the TakePhoto action</summary>
        public int NumberOfPhotos { get; private set; }

        /// <summary> Create a new instance of the event argument </summary>
        public TakePhotoActionStoppedEventArgs(int numberOfPhotos)
        {
            // The count covers the action from start until it was stopped.
            NumberOfPhotos = numberOfPhotos;
        }
    }
}
