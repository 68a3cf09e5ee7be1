/*
 * Writes camera frames and audio samples into one video file. The encoder is opened lazily from
 * the first non-null frame, whose width and height fix the output size. A stopwatch started at
 * that frame supplies the timestamps for every later frame and audio sample. Audio that arrives
 * before the first frame is dropped. Stop closes the encoder and halts the clock, and Dispose also
 * releases and clears the encoder.
 */
using System.Diagnostics;
using System.Drawing;
using Camera.ComponentContracts;
using Video;

namespace CameraComponents.Recorder
{
   public class FrameRecorder : IFrameRecorder
   {
      private Encoder encoder;
      private readonly int audioChannels;
      private readonly int audioSampleRate;
      private readonly Stopwatch stopwatch;
      private readonly int videoBitRate;
      private string VideoFileFullName { get; set; }

      public FrameRecorder(string videoFileFullName, int bitRate, int audioChannels, int audioSampleRate)
      {
         VideoFileFullName = videoFileFullName;
         this.audioChannels = audioChannels;
         this.audioSampleRate = audioSampleRate;
         // The caller's rate is scaled by 1024, so 512 becomes 524288 for the encoder.
         videoBitRate = bitRate * 1024;
         stopwatch = new Stopwatch();
      }

      public void Record(Image frame)
      {
         if (encoder == null && frame != null)
            OpenEncoder(frame);

         if (encoder != null)
         {
            double time;
            // The first encoded frame gets time 0.0 and starts the clock, and later frames use the
            // elapsed seconds since then.
            if (!stopwatch.IsRunning)
            {
               time = 0.0;
               stopwatch.Reset();
               stopwatch.Start();
            }
            else
               time = stopwatch.Elapsed.TotalSeconds;
            encoder.Encode(time, (Bitmap) frame, null);
         }
      }

      private void OpenEncoder(Image firstFrame)
      {
         encoder = new Encoder();

         // With zero or fewer channels, audio is disabled with no codec and a bit rate of 0.
         // Otherwise PCM is written at 128000.
         var audioCodec = audioChannels > 0 ? Encoder.AudioFormat.AR_PCM : Encoder.AudioFormat.AR_None;
         var audioBitRate = audioChannels > 0 ? 128000 : 0;
         encoder.Open(VideoFileFullName,
                      Encoder.VideoFormat.VF_MPEG4,
                      firstFrame.Width,
                      firstFrame.Height,
                      15.0,
                      videoBitRate,
                      audioCodec,
                      audioSampleRate,
                      audioChannels,
                      audioBitRate,
                      1,
                      Encoder.H264Profile.H264BaseProfile);
      }

      public void Record(byte[] audioSample)
      {
         if (encoder == null) return;
         // Audio shares the frame clock, so sound and video stay on one timeline.
         encoder.Encode(stopwatch.Elapsed.TotalSeconds, null, audioSample);
      }

      public void Stop()
      {
         if (encoder != null)
            encoder.Close();
         stopwatch.Stop();
      }

      public void Dispose()
      {
         Stop();
         if (encoder != null)
            encoder.Dispose();
         encoder = null;
      }
   }
}
