namespace AudioUtilities.AudioPlayer
{
    /// <summary>
    /// Interface for factory methods that create <see cref="IAudioPlayer"/> objects
    /// </summary>
    public interface IAudioPlayerFactory
    {
        /// <summary>
        ///  factory method for creating an audio player
        /// </summary>
        /// <param name="sampleRate">number of sample per second of the audio sample to be played by this player</param>
        /// <param name="bitsPerSample">number of bits per sample of the audio sample to be played by this player</param>
        /// <param name="channels">number of channels of the audio sample to be played by this player</param>
        /// <returns>newly created audio player</returns>
        IAudioPlayer CreateAudioPlayer(int sampleRate, int bitsPerSample, int channels);
    }
}
