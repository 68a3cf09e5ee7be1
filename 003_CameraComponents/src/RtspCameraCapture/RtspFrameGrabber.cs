using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.Drawing;

namespace RtspCameraCapture
{
    using CameraComponents.FrameGrabber;
    using CameraConfiguration;

    /// <summary>
    /// Hands the camera's RTSP stream to ffmpeg (the program on the PATH; Debian's package
    /// "ffmpeg"), which decodes it and writes every picture back as a JPEG on its standard output.
    /// Each JPEG is raised as a frame. When ffmpeg ends without being stopped, its messages give
    /// the failure reason. Each run reports at most one error, then ends.
    /// </summary>
    internal sealed class RtspFrameGrabber : FrameGrabber
    {
        private const string DECODER = "ffmpeg";

        /// <summary>
        /// Socket timeout of ffmpeg's RTSP client, in microseconds.
        /// </summary>
        private const int SOCKET_TIMEOUT_MICROSECONDS = 30 * 1000 * 1000;

        private readonly string _url;
        private readonly object _runLock = new object();
        private Run _run;

        /// <summary>
        /// One start of the grabber: its stop flag, the decoder and what the decoder said.
        /// </summary>
        private sealed class Run
        {
            public volatile bool Stopped;
            public Process Decoder;
            public readonly StringBuilder Messages = new StringBuilder();
            public bool AnyFrame;
        }

        public RtspFrameGrabber(string sourceURL, IIPCameraCaptureSettings captureSettings)
        {
            _url = AddLogin(sourceURL, captureSettings.UserName, captureSettings.Password);
            CameraResolutionSetter.ApplyCameraSettings(captureSettings);
        }

        public override void Start()
        {
            lock (_runLock)
            {
                if (_run != null && !_run.Stopped)
                    return;
                base.Start();
                var run = _run = new Run();
                new Thread(() => Decode(run)) { Name = "RTSP decoding", IsBackground = true }.Start();
            }
        }

        protected override void StopGrabber()
        {
            lock (_runLock)
            {
                if (_run == null)
                    return;
                _run.Stopped = true;
                EndDecoder(_run.Decoder);
            }
        }

        /// <summary>
        /// "rtsp://host:554/live" with user "admin" gives "rtsp://admin:password@host:554/live".
        /// </summary>
        private static string AddLogin(string url, string userName, string password)
        {
            var authorityStart = url.IndexOf("://", StringComparison.Ordinal) + 3;
            if (string.IsNullOrEmpty(userName) || authorityStart < 3)
                return url;
            return url.Substring(0, authorityStart) + Uri.EscapeDataString(userName) + ":" +
                Uri.EscapeDataString(password ?? string.Empty) + "@" + url.Substring(authorityStart);
        }

        private void Decode(Run run)
        {
            var decoder = new Process
            {
                StartInfo = new ProcessStartInfo(DECODER,
                    "-nostdin -hide_banner -loglevel error -analyzeduration 1000000 -rtsp_transport tcp -timeout " + SOCKET_TIMEOUT_MICROSECONDS +
                    " -i \"" + _url + "\" -an -f image2pipe -c:v mjpeg -q:v 4 pipe:1")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            decoder.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                    lock (run.Messages)
                        run.Messages.AppendLine(e.Data);
            };
            try
            {
                lock (_runLock)
                {
                    if (run.Stopped)
                        return;
                    decoder.Start();
                    run.Decoder = decoder;
                }
                decoder.BeginErrorReadLine();
                ReadPictures(run, new BufferedStream(decoder.StandardOutput.BaseStream));
                decoder.WaitForExit();
                ReportEnd(run);
            }
            catch (Win32Exception)
            {
                ReportError(run, CaptureFailureReason.ComponentFailure, "The video decoder (" + DECODER + ") could not be started.");
            }
            catch (IOException)
            {
                ReportEnd(run);
            }
            catch (ArgumentException)
            {
                // A picture that is no image.
                ReportError(run, CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
            }
            finally
            {
                EndDecoder(decoder);
                decoder.Dispose();
            }
        }

        /// <summary>
        /// The pictures follow each other from a start marker (FF D8) to an end marker (FF D9); the
        /// end marker can't occur inside a JPEG's coded data.
        /// </summary>
        private void ReadPictures(Run run, Stream pictures)
        {
            var picture = new MemoryStream();
            var inPicture = false;
            int previous = -1, next;
            while (!run.Stopped && (next = pictures.ReadByte()) >= 0)
            {
                if (inPicture)
                {
                    picture.WriteByte((byte)next);
                    if (previous == 0xFF && next == 0xD9)
                    {
                        RaiseFrame(run, picture.ToArray());
                        inPicture = false;
                        next = -1;
                    }
                }
                else if (previous == 0xFF && next == 0xD8)
                {
                    picture.SetLength(0);
                    picture.WriteByte(0xFF);
                    picture.WriteByte(0xD8);
                    inPicture = true;
                }
                previous = next;
            }
        }

        private void RaiseFrame(Run run, byte[] image)
        {
            Bitmap frame;
            using (var imageStream = new MemoryStream(image))
            using (var decoded = new Bitmap(imageStream))
                frame = ImageUtilities.CreateDeepCopy(decoded);
            if (run.Stopped)
            {
                frame.Dispose();
                return;
            }
            run.AnyFrame = true;
            RaiseNewFrameGrabbedEvent(new FrameGrabbedEventArgs(frame));
        }

        /// <summary>
        /// ffmpeg's messages name the RTSP status or the socket error.
        /// </summary>
        private void ReportEnd(Run run)
        {
            string messages;
            lock (run.Messages)
                messages = run.Messages.ToString();
            if (messages.Contains("401 Unauthorized") || messages.Contains("403 Forbidden"))
                ReportError(run, CaptureFailureReason.AccessDenied, "Access denied.");
            else if (messages.Contains("Connection refused") || messages.Contains("timed out") || messages.Contains("No route to host"))
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                    ReportError(run, CaptureFailureReason.HostNotAvailable, "Host not available.");
                else
                    ReportError(run, CaptureFailureReason.ConnectionNotAvailable, "Connection not available.");
            }
            else if (run.AnyFrame)
                ReportError(run, CaptureFailureReason.VideoSourceOffline, "Video source offline.");
            else
                ReportError(run, CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
        }

        private void ReportError(Run run, CaptureFailureReason reason, string description)
        {
            lock (_runLock)
            {
                if (run.Stopped)
                    return;
                run.Stopped = true;
            }
            RaiseFrameGrabbingErrorEvent(new CaptureFailedEventArgs(reason, description));
        }

        private static void EndDecoder(Process decoder)
        {
            try
            {
                if (decoder != null && !decoder.HasExited)
                    decoder.Kill();
            }
            catch (InvalidOperationException)
            {
                // Not started, or already gone.
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
