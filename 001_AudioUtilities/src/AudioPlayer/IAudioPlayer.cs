using System;

namespace AudioUtilities.AudioPlayer
{
    /// <summary>
    /// Interface for an object that can play audio samples
    /// </summary>
    public interface IAudioPlayer
    {
        /// <summary>
        /// Invoked when playback is stopped
        /// </summary>
        event EventHandler PlaybackStopped;
        /// <summary>
        /// Invoked when playback encounters an error
        /// </summary>
        event EventHandler PlaybackFailed;

        /// <summary>
        /// Play an audio sample
        /// </summary>
        /// <param name="audioSample">buffer that contains the sample</param>
        void Play(byte[] audioSample); 
        /// <summary>
        /// Release all resources backing this object
        /// </summary>
        void Dispose();
    }
}
