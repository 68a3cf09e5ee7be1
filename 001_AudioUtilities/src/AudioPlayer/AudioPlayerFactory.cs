using AudioUtilities.AudioDevice;

namespace AudioUtilities.AudioPlayer
{
    public class AudioPlayerFactory : IAudioPlayerFactory
    {
        public IAudioPlayer CreateAudioPlayer(int sampleRate, int bitsPerSample, int channels)
        {
            // IAudioPlayer has no volume, so players play at full volume.
            return new AudioPlayer(sampleRate, bitsPerSample, channels, 100);
        }
    }
}
