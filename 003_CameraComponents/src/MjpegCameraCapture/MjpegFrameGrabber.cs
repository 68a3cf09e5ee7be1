using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.Drawing;

namespace MjpegCameraCapture
{
    using CameraComponents.FrameGrabber;
    using CameraComponents.FrameGrabber.WorkingImageUrlRetriever;
    using CameraConfiguration;
    using RequestDecoratorContract;
    using ResourceStrings;

    /// <summary>
    /// Keeps one GET open on a camera's MJPEG stream (multipart/x-mixed-replace) on a background
    /// thread, cuts the stream into its parts by the boundary and raises each JPEG as a frame.
    /// Each run reports at most one error, then ends.
    /// </summary>
    internal sealed class MjpegFrameGrabber : FrameGrabber
    {
        private const int TIMEOUT_MILLISECONDS = 30 * 1000;

        private readonly string _url;
        private readonly string _login;
        private readonly string _password;
        private readonly string _deviceVendor;
        private readonly string _deviceModel;
        private readonly string _host;
        private readonly object _runLock = new object();
        private Run _run;

        /// <summary>
        /// The grabbers not yet disposed, which hear of network changes.
        /// </summary>
        private static readonly List<MjpegFrameGrabber> Grabbers = new List<MjpegFrameGrabber>();

        /// <summary>
        /// One start of the grabber: its stop flag and the request it keeps open.
        /// </summary>
        private sealed class Run
        {
            public volatile bool Stopped;
            public HttpWebRequest Request;
        }

        /// <summary>
        /// One subscription for the whole program: Mono's NetworkChange on Linux can fail on its
        /// own thread when its last handler is removed and a new one is added.
        /// </summary>
        static MjpegFrameGrabber()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                MjpegFrameGrabber[] grabbers;
                lock (Grabbers)
                    grabbers = Grabbers.ToArray();
                foreach (var grabber in grabbers)
                    grabber.OnNetworkAvailabilityChanged(sender, e);
            };
        }

        public MjpegFrameGrabber(string sourceURL, IIPCameraCaptureSettings captureSettings)
        {
            _url = sourceURL;
            _login = captureSettings.UserName;
            _password = captureSettings.Password;
            _deviceVendor = captureSettings.BrandName;
            _deviceModel = captureSettings.ModelName;
            _host = new Uri(sourceURL).Host;
            lock (Grabbers)
                Grabbers.Add(this);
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
                new Thread(() => ReadStream(run)) { Name = _url, IsBackground = true }.Start();
            }
        }

        protected override void StopGrabber()
        {
            lock (_runLock)
            {
                if (_run == null)
                    return;
                _run.Stopped = true;
                // Aborting makes a blocked GetResponse or Read on the worker thread return at once.
                if (_run.Request != null)
                    _run.Request.Abort();
            }
        }

        public override void Dispose()
        {
            lock (Grabbers)
                Grabbers.Remove(this);
            base.Dispose();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Run run;
            lock (_runLock)
                run = _run;
            if (run == null)
                return;
            // Like the JPEG grabber: any change ends the run; a network that came back is reported
            // as a component failure.
            if (e.IsAvailable)
                ReportError(run, CaptureFailureReason.ComponentFailure, StringTable.Get(3816));
            else
                ReportError(run, CaptureFailureReason.NoNetwork, StringTable.Get(3770));
            if (run.Request != null)
                run.Request.Abort();
        }

        private void ReadStream(Run run)
        {
            try
            {
                var request = CreateRequest();
                lock (_runLock)
                {
                    if (run.Stopped)
                        return;
                    run.Request = request;
                }
                using (var response = request.GetResponse())
                using (var stream = new BufferedStream(response.GetResponseStream()))
                {
                    var boundary = ReadBoundary(response.ContentType);
                    if (boundary == null)
                    {
                        ReportError(run, CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
                        return;
                    }
                    ReadParts(run, stream, boundary);
                }
                ReportError(run, CaptureFailureReason.VideoSourceOffline, "Video source offline.");
            }
            catch (WebException exception)
            {
                if (run.Stopped)
                    return;
                var details = new WebExceptionExaminer().GetFailureDetails(exception);
                ReportError(run, details.Reason, details.Description);
            }
            catch (IOException)
            {
                ReportError(run, CaptureFailureReason.VideoSourceOffline, "Video source offline.");
            }
            catch (ObjectDisposedException)
            {
                ReportError(run, CaptureFailureReason.VideoSourceOffline, "Video source offline.");
            }
            catch (ArgumentException)
            {
                // A part that is no image.
                ReportError(run, CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
            }
        }

        private HttpWebRequest CreateRequest()
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            var decorator = HttpCameraCapture.HttpFrameGrabber.BuildRetriever(_deviceVendor, _deviceModel);
            if (decorator != null)
            {
                decorator.UserName = _login;
                decorator.Password = _password;
                decorator.Host = _host;
                request = decorator.PrepareHttpWebRequest(request);
            }
            request.Timeout = TIMEOUT_MILLISECONDS;
            request.ReadWriteTimeout = TIMEOUT_MILLISECONDS;
            // A connection of its own: the stream holds it for as long as it runs, and no
            // connection left over from an earlier request is taken for it.
            request.ConnectionGroupName = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(_login))
                request.Credentials = new NetworkCredential(_login, _password);
            return request;
        }

        /// <summary>
        /// "multipart/x-mixed-replace; boundary=frame" gives "frame"; null for any other type.
        /// </summary>
        private static string ReadBoundary(string contentType)
        {
            if (contentType == null || !contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (var parameter in contentType.Split(';'))
            {
                var pair = parameter.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("boundary", StringComparison.OrdinalIgnoreCase))
                {
                    var boundary = pair[1].Trim().Trim('"');
                    return boundary.StartsWith("--", StringComparison.Ordinal) ? boundary.Substring(2) : boundary;
                }
            }
            return null;
        }

        /// <summary>
        /// Each part starts after a "--boundary" line and its headers. A part with a Content-Length
        /// is read by that length, one without it up to the next boundary.
        /// </summary>
        private void ReadParts(Run run, Stream stream, string boundary)
        {
            var delimiter = "--" + boundary;
            var nextPartRead = false;
            while (!run.Stopped)
            {
                if (!nextPartRead)
                {
                    string line;
                    while ((line = ReadLine(stream)) != null && line.Trim() != delimiter)
                        if (line.Trim() == delimiter + "--")
                            return;
                    if (line == null)
                        return;
                }
                var contentLength = -1;
                string header;
                while (!string.IsNullOrEmpty(header = ReadLine(stream)))
                {
                    var colon = header.IndexOf(':');
                    if (colon > 0 && header.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        int.TryParse(header.Substring(colon + 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out contentLength);
                }
                if (header == null)
                    return;
                byte[] image;
                if (contentLength >= 0)
                {
                    image = ReadBytes(stream, contentLength);
                    nextPartRead = false;
                }
                else
                {
                    image = ReadUpTo(stream, Encoding.ASCII.GetBytes("\r\n" + delimiter));
                    nextPartRead = true;
                    ReadLine(stream);
                }
                if (image == null)
                    return;
                RaiseFrame(run, image);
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
            RaiseNewFrameGrabbedEvent(new FrameGrabbedEventArgs(frame));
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

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int next;
            while ((next = stream.ReadByte()) != '\n')
            {
                if (next < 0)
                    return line.Length == 0 ? null : line.ToString();
                if (next != '\r')
                    line.Append((char)next);
            }
            return line.ToString();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0, last; read < count; read += last)
                if ((last = stream.Read(bytes, read, count - read)) == 0)
                    return null;
            return bytes;
        }

        /// <summary>
        /// The bytes before the marker; the marker itself is read and dropped.
        /// </summary>
        private static byte[] ReadUpTo(Stream stream, byte[] marker)
        {
            var bytes = new MemoryStream();
            int next;
            while ((next = stream.ReadByte()) >= 0)
            {
                bytes.WriteByte((byte)next);
                if (bytes.Length >= marker.Length && EndsWith(bytes, marker))
                {
                    var content = new byte[bytes.Length - marker.Length];
                    Array.Copy(bytes.GetBuffer(), content, content.Length);
                    return content;
                }
            }
            return null;
        }

        private static bool EndsWith(MemoryStream bytes, byte[] marker)
        {
            var buffer = bytes.GetBuffer();
            var start = (int)bytes.Length - marker.Length;
            for (var i = 0; i < marker.Length; i++)
                if (buffer[start + i] != marker[i])
                    return false;
            return true;
        }
    }
}
