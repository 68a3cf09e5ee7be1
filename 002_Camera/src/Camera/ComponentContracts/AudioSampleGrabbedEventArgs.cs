using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Grabbed audio sample event arguments
    /// </summary>
    public sealed class AudioSampleGrabbedEventArgs : EventArgs
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioSampleGrabbedEventArgs" /> class.
        /// </summary>
        /// <param name="audioSample">Grabbed audio sample buffer</param>
        public AudioSampleGrabbedEventArgs(byte[] audioSample)
        {
            // The buffer is stored by reference, so a handler that changes it changes what other
            // handlers see.
            AudioSample = audioSample;
        }

        #endregion Construction

        #region Public properties

        /// <summary>
        /// Gets the Audio sample
        /// </summary>
        public byte[] AudioSample { get; private set; }

        #endregion Public properties
    }
}
