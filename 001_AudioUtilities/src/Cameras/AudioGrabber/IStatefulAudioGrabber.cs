using System;

namespace Cameras.AudioGrabber
{
    /// <summary>
    /// Interface for an audio grabber that can also play what it captures
    /// </summary>
    public interface IStatefulAudioGrabber : IDisposable
    {
        /// <summary>
        /// Turn playing of the captured audio on or off, before or while capturing
        /// </summary>
        void EnablePlayback(bool enable);
        /// <summary>
        /// Start capturing audio
        /// </summary>
        void StartCapture();
    }
}
