using System;

namespace Camera
{
    /// <summary> Event argument for the TakePhotoActionStarted event in the <see cref="Camera.Camera"/> class </summary>
    public class TakePhotoActionStartedEventArgs : EventArgs
    {
        /// <summary> The interval at which two consecutive photos are taken</summary>
        public TimeSpan TakePhotoInterval { get; private set; }
        /// <summary> Amount of time to take photos </summary>
        public TimeSpan TakePhotoDuration { get; private set; }
        /// <summary> Reason for starting the take photo action </summary>
        public ReasonOfStartingTakePhotoAction ReasonOfStartingTakePhoto { get; private set; }
        
        /// <summary> Create a new instance of the event argument </summary>
        public TakePhotoActionStartedEventArgs(TimeSpan takePhotoInterval, TimeSpan takePhotoDuration,
            ReasonOfStartingTakePhotoAction reasonOfStartingTakePhoto)
        {
            // The interval is the gap between two consecutive photos, and the duration is the
            // total time spent taking photos. For example, a 2 second interval over a 10 second
            // duration gives about five photos.
            TakePhotoInterval = takePhotoInterval;
            TakePhotoDuration = takePhotoDuration;
            // The reason records what triggered this take photo action.
            ReasonOfStartingTakePhoto = reasonOfStartingTakePhoto;
        }
    }
}
