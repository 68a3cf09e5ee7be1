using System;

namespace Camera
{
    /// <summary> Event argument for the TakePhotoActionCompleted event in the <see cref="Camera.Camera"/> class </summary>
    public class TakePhotoActionCompletedEventArgs : EventArgs
    {
        /// <summary> The number of photos taken from the beginning to the end of the TakePhoto action</summary>
        public int NumberOfPhotos { get; private set; }
        
        /// <summary> Create a new instance of the event argument </summary>
        public TakePhotoActionCompletedEventArgs(int numberOfPhotos)
        {
            // The count covers the whole action, from its start to its end.
            NumberOfPhotos = numberOfPhotos;
        }
    }
}
