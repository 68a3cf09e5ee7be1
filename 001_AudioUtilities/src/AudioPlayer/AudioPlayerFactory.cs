using AudioUtilities.AudioDevice;

namespace AudioUtilities.AudioPlayer
{
    public class AudioPlayerFactory : IAudioPlayerFactory
    {
        public IAudioPlayer CreateAudioPlayer(int sampleRate, int bitsPerSample, int channels)
        {
            // Players start at volume 0, so callers must set Volume before anything is heard.
            return new AudioPlayer(sampleRate, bitsPerSample, channels, 0);
        }
    }
}
