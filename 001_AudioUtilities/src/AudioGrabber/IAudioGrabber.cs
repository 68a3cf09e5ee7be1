using System;

namespace AudioUtilities.AudioGrabber
{
                /// <summary>
    /// Interface for an object that will capture audio
    /// </summary>
    public interface IAudioGrabber : IDisposable
    {
        /// <summary>
        /// Invoked when audio capturing is started
        /// </summary>
        event EventHandler AudioCapturingStarted;
        /// <summary>
        /// Invoked when audio capturing is stoped
        /// </summary>
        event EventHandler AudioCapturingStopped;
        /// <summary>
        /// Invoked when an audio sample is grabbed
        /// </summary>
        event EventHandler<AudioSampleGrabbedEventArgs> AudioSampleGrabbed;
        /// <summary>
        /// Invoked when audio capturing encounters an error and has to stop
        /// </summary>
        event EventHandler<AudioCapturingFailedEventAgrs> AudioCapturingFailed;
        /// <summary>
        /// Wave format of captured audio
        /// </summary>
        WaveFormat WaveFormat { get; }
        /// <summary>
        /// Start listening for audio samples
        /// </summary>
        void StartCapture();
        /// <summary>
        /// Stop listening for audio samples
        /// </summary>
        void StopCapture();
    }
}
