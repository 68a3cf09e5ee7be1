/*
 * Plays raw PCM byte blocks through NAudio. The constructor creates a WaveOutEvent fed by a
 * BufferedWaveProvider in the requested format, sets the volume and starts playback at once, so
 * Play only appends bytes to the buffer. When output stops, HandlePlaybackStopped raises either
 * PlaybackFailed or PlaybackStopped. Dispose stops output, unhooks the handler and releases both
 * objects.
 */
using System;
using System.Linq;
using AudioUtilities.AudioDevice;
using NAudio.Wave;

namespace AudioUtilities.AudioPlayer
{
    public sealed class AudioPlayer : IAudioPlayer
    {
        public event EventHandler PlaybackStopped;
        public event EventHandler PlaybackFailed;

        public int Volume
        {
            set
            {
                // Maps a percentage to NAudio's 0 to 1 scale: 100 gives 1.0 and 50 gives 0.5.
                float newVolume = ConvertToNAudioPercentRangeVolume(value);
                _WaveOutEvent.Volume = newVolume;
            }
        }

        static float ConvertToNAudioPercentRangeVolume(int volume)
        {
            return volume / 100f;
        }

        public AudioPlayer(int sampleRate, int bitsPerSample, int channels, int volume)
        {
            _WaveOutEvent = CreateWaveOutEvent();
            _WaveOutEvent.PlaybackStopped += HandlePlaybackStopped;

            WaveFormat format = CreateWaveFormat(sampleRate, bitsPerSample, channels);
            _BufferedWaveProvider = CreateBufferedWaveProvider(format);

            // Init binds the output to the buffer, so it must come before Play starts pulling
            // samples.
            _WaveOutEvent.Init(_BufferedWaveProvider);
            Volume = volume;

            // Playback starts on an empty buffer, and the provider yields silence until Play adds
            // bytes.
            _WaveOutEvent.Play();
        }

        void HandlePlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Only one event is raised per stop: failure when NAudio reports an exception,
            // otherwise a normal stop.
            if (didStopPlayingBecauseOfAnError(e))
            {
                NotifyPlaybackFailed();
                return;
            }

            NotifyPlaybackStopped();
        }

        static bool didStopPlayingBecauseOfAnError(StoppedEventArgs e)
        {
            return (e.Exception != null);
        }

        void NotifyPlaybackFailed()
        {
            if (PlaybackFailed != null)
                PlaybackFailed(this, EventArgs.Empty);
        }

        void NotifyPlaybackStopped()
        {
            EventHandler handler = PlaybackStopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        static BufferedWaveProvider CreateBufferedWaveProvider(WaveFormat format)
        {
            // When the buffer is full, incoming samples are dropped instead of throwing, so a
            // producer that outpaces playback loses audio rather than failing.
            return new BufferedWaveProvider(format) { DiscardOnBufferOverflow = true };
        }

        static WaveFormat CreateWaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            return new WaveFormat(sampleRate, bitsPerSample, channels);
        }

        static WaveOutEvent CreateWaveOutEvent()
        {
            return new WaveOutEvent();
        }

        public void Play(byte[] audioSample)
        {
            // The whole array is appended; Count() here is the array length.
            _BufferedWaveProvider.AddSamples(audioSample, 0, audioSample.Count());
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_WaveOutEvent.PlaybackState == PlaybackState.Playing)
                _WaveOutEvent.Stop();

            // Unhooking before Dispose keeps later stop callbacks from reaching this instance's
            // events.
            _WaveOutEvent.PlaybackStopped -= HandlePlaybackStopped;
            _WaveOutEvent.Dispose();

            _BufferedWaveProvider.ClearBuffer();
            _BufferedWaveProvider = null;
        }

        #endregion

        readonly IWavePlayer _WaveOutEvent;
        BufferedWaveProvider _BufferedWaveProvider = null;
    }
}
