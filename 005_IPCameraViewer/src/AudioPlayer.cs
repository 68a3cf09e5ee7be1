using System;
using Cameras.AudioGrabber;

namespace IPCameraViewer
{
	public class AudioPlayer : IDisposable, IAudioPlayer
	{
		readonly IAudioGrabberFactory audioGrabberFactory;
		IStatefulAudioGrabber audioGrabber;
		bool disposedValue;

		public AudioPlayer(IAudioGrabberFactory audioGrabberFactory)
		{
			this.audioGrabberFactory = audioGrabberFactory;
		}

		public void Start(string audioDeviceId, string audioDeviceName)
		{
			// Releases any grabber from an earlier Start, so only one capture device is held at a
			// time.
			Stop();
			audioGrabber = audioGrabberFactory.CreateStatefulAudioGrabber(audioDeviceId, audioDeviceName);
			// Playback is turned on before capture starts, so captured sound reaches the speakers
			// from the beginning.
			audioGrabber.EnablePlayback(true);
			audioGrabber.StartCapture();
		}

		public void Stop()
		{
			if (audioGrabber != null) {
				audioGrabber.Dispose();
				audioGrabber = null;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing).
			Dispose(true);
		}

		/// <summary>
		/// IDispose implementation to clean up unmanaged resources (but not managed ones during garbage collection).
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> dispose is being called by user code, if set to <c>false</c> dispose is being called by garbage collection.</param>
		void Dispose(bool disposing)
		{
			// Later Dispose calls return here and do nothing.
			if (disposedValue) {
				return;
			}
			// The grabber is disposed only when called from user code, and only if Start has
			// created one.
			if (disposing && audioGrabber != null) {
				audioGrabber.Dispose();
			}
			disposedValue = true;
		}
	}
}
