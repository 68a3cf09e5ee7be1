namespace Cameras.AudioGrabber
{
    /// <summary>
    /// Interface for factory methods that create <see cref="IStatefulAudioGrabber"/> objects
    /// </summary>
    public interface IAudioGrabberFactory
    {
        /// <summary>
        /// factory method for a grabber of a local audio input
        /// </summary>
        /// <param name="audioDeviceId">endpoint path of the input</param>
        /// <param name="audioDeviceName">name of the input as shown to the user</param>
        IStatefulAudioGrabber CreateStatefulAudioGrabber(string audioDeviceId, string audioDeviceName);
    }
}
