/*
 * Adapts an AudioUtilities player to the IAudioPlayer contract. The constructor builds the inner
 * player from the sample rate, bit depth and channel count of an AudioFormat plus a volume, and
 * subscribes to the inner player's stop and failure events. Those events are raised again with
 * this object as sender and empty arguments. Dispose unsubscribes before disposing the inner
 * player.
 */
using System;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraComponents
{
   public class AudioPlayer : IAudioPlayer
   {
      private readonly AudioUtilities.AudioPlayer.IAudioPlayer player;

      public event EventHandler PlaybackStopped;
      public event EventHandler PlaybackFailed;

      public AudioPlayer(AudioFormat af, int volume)
      {
         player = new AudioUtilities.AudioPlayer.AudioPlayer(af.SampleRate, af.BitsPerSample, af.Channels, volume);
         AddEventHandlers();
      }

      private void AddEventHandlers()
      {
         player.PlaybackStopped += AudioPlayerPlaybackStopped;
         player.PlaybackFailed += AudioPlayerPlaybackFailed;
      }

      private void AudioPlayerPlaybackStopped(object sender, EventArgs args)
      {
         // Copying the delegate first means a subscriber removed between the null check and the
         // call cannot leave a null to invoke.
         var handler = PlaybackStopped;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      private void AudioPlayerPlaybackFailed(object sender, EventArgs args)
      {
         var handler = PlaybackFailed;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      public void Play(byte[] audioSample)
      {
         player.Play(audioSample);
      }

      public void Dispose()
      {
         // Detaching first keeps events raised during the inner player's disposal from reaching
         // this wrapper's subscribers.
         RemoveEventHandlers();
         player.Dispose();
      }

      private void RemoveEventHandlers()
      {
         player.PlaybackStopped -= AudioPlayerPlaybackStopped;
         player.PlaybackFailed -= AudioPlayerPlaybackFailed;
      }
   }
}
