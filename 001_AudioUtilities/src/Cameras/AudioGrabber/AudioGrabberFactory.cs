namespace Cameras.AudioGrabber
{
    public class AudioGrabberFactory : IAudioGrabberFactory
    {
        /// <summary>
        /// The ID alone finds the device; the name only labels it for the user.
        /// </summary>
        public IStatefulAudioGrabber CreateStatefulAudioGrabber(string audioDeviceId, string audioDeviceName)
        {
            return new StatefulAudioGrabber(audioDeviceId);
        }
    }
}
