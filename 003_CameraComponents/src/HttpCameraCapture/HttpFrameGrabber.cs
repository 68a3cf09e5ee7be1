/*
 * Grabs still images from an HTTP camera on a background thread, one request per image. Each pass
 * builds a request, optionally dressed by a decorator chosen from the camera's vendor and model,
 * reads the whole response into a buffer, converts it to a Bitmap and raises the new-frame event,
 * then starts over until the stop flag is set. Failures go through HandleException, which either
 * retries (a 503 answer, a timeout inside the read window, an IOException while the network is up)
 * or reports once and sets the stop flag. The stop flag and the network flag are shared by the
 * worker, the network-change callback, Start and StopGrabber, while the thread field is guarded by
 * its own lock.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.Drawing;

namespace HttpCameraCapture
{
    using System.Diagnostics;

    using CameraComponents.FrameGrabber;
    using CameraConfiguration;
    using RequestDecoratorContract;
    using ResourceStrings;

    internal sealed class HttpFrameGrabber : FrameGrabber
    {
        /// <summary>
        /// Each read asks for at most KB bytes into this buffer, which SaveImage reuses from offset
        /// zero when it nears the end.
        /// </summary>
        private const int BUFFER_SIZE_BYTES = 512 * 1024;
        private const int KB = 1024;
        private const int READ_TIMEOUT_MILLISECONDS = 30 * 1000;

        private readonly bool _addTicksToQuery;
        private readonly string _deviceModel;
        private readonly string _deviceVendor;
        private bool _keepAlive;
        private readonly string _login;
        private readonly string _password;
        /// <summary>
        /// Times GetResponse and then each single read, so after a timeout it holds the duration of
        /// the step that failed, which ReadingTimeElapsed compares with _readTimeout.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly string _url;

        private string _host;
        /// <summary>
        /// Volatile because the network-change callback sets it from another thread; it also marks
        /// that a failure was already reported, so later failures in the same run raise no further
        /// event until Start clears it.
        /// </summary>
        private volatile bool _networkUnavailable;
        private ImageConverter _imageConverter = new ImageConverter();
        private Thread _thread;
        private readonly object _threadLock = new object();
        private HttpWebRequest _webRequest;
        private int _readTimeout = READ_TIMEOUT_MILLISECONDS;
        private WebResponse _webResponse;
        /// <summary>
        /// Ends both the worker loop and the read loop; set by StopGrabber, the failure handlers
        /// and the network callback, and cleared only by Start.
        /// </summary>
        private bool _stopSignal;
        private Stream _stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpFrameGrabber"/> class.
        /// </summary>
        public HttpFrameGrabber(string sourceURL, IIPCameraCaptureSettings captureSettings)
        {
            _login = captureSettings.UserName;
            _password = captureSettings.Password;
            _deviceVendor = captureSettings.BrandName;
            _deviceModel = captureSettings.ModelName;
            _url = sourceURL;
            // Uri throws UriFormatException for a malformed or relative URL, so such a grabber
            // fails here before it subscribes to network changes.
            _host = new Uri(sourceURL).Host;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            CameraResolutionSetter.ApplyCameraSettings(captureSettings);
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Network changes matter only while a worker thread is running.
            if (!this.IsRunning())
            {
                return;
            }
            if (_networkUnavailable)
            {
                return;
            }
            // Set before reporting, so a later notification in the same run returns at the check
            // above.
            _networkUnavailable = true;
            if (!_stopSignal)
            {
                // A lost network is reported as NoNetwork; a change while the network is available
                // still ends the run, reported as a component failure.
                if (!e.IsAvailable)
                    RaiseFrameGrabbingErrorEvent(
                        new CaptureFailedEventArgs(CaptureFailureReason.NoNetwork,
                                                   StringTable.Get(3770)));
                else
                    RaiseFrameGrabbingErrorEvent(
                        new CaptureFailedEventArgs(CaptureFailureReason.ComponentFailure,
                                                   StringTable.Get(3816)));
            }
            _stopSignal = true;
            // Aborting the request and closing the response make a worker blocked in GetResponse
            // or Read fail, so it returns to the stop flag.
            AbortWebRequest();
            CloseWebResponse();
        }

        private static CaptureFailedEventArgs CreateArgs(CaptureFailureReason exceptionReason, string exceptionDescription)
        {
            return new CaptureFailedEventArgs(exceptionReason, exceptionDescription);
        }

        #region IPlugin members

        public override void Start()
        {
            Thread thread;
            lock (_threadLock)
                thread = _thread;
            // A worker still finishing after Stop would end on the stop flag that this start
            // clears, so it is waited for and a new one is started.
            if (_stopSignal && thread != null)
                thread.Join();
            // A second Start while the worker runs does nothing.
            if (IsRunning())
            {
                return;
            }
            base.Start();
            // Both flags are cleared before the thread starts; a set stop flag would end the new
            // loop at once, and a set network flag would silence its first failure report.
            _stopSignal = false;
            _networkUnavailable = false;
            StartThread();
        }

        /// <summary>
        /// Return true, if worker thread has been created and is running.
        /// </summary>
        private bool IsRunning()
        {
            lock (_threadLock)
            {
                // Join(0) does not wait; it returns true only if the thread has already ended.
                return _thread != null && _thread.IsAlive && !_thread.Join(0);
            }
        }

        private void StartThread()
        {
            lock (_threadLock)
            {
                // Background, so it does not keep the process alive; it runs at the lowest
                // priority and is named after the source URL.
                _thread = new Thread(StartNewThreadMethod) { Priority = ThreadPriority.Lowest, Name = _url, IsBackground = true };
                _thread.Start();
            }
        }

        private void StartNewThreadMethod()
        {
            while (!_stopSignal)
            {
                GetFramesFromWebRequest(); //repeat recreate WebRequest if it failed by any reason, except stopSignal
            }
            // Clearing the field under the lock makes IsRunning false, so Start can launch a new
            // worker.
            lock (_threadLock)
            {
                _thread = null;
            }
        }

        private void GetFramesFromWebRequest()
        {
            try
            {
                // A fresh buffer per pass keeps bytes of the previous image out of this one, and
                // writing starts at offset zero.
                int position = 0;
                var readBuffer = new byte[BUFFER_SIZE_BYTES];
                // Leftovers of an earlier pass are released before a new request is made.
                AbortWebRequest();
                CloseWebResponse();
                MakeRequest();
                // The stopwatch measures only GetResponse here; SaveImage restarts it for each
                // read.
                _stopwatch.Reset(); _stopwatch.Start();
                _webResponse = _webRequest.GetResponse();
                _stopwatch.Stop();
                _stream = _webResponse.GetResponseStream();
                SaveImage(readBuffer, ref position);
                // A stop during reading skips conversion, so a partial image is not reported.
                if (!_stopSignal)
                    TryCallSnapshot(readBuffer);
                CloseWebResponse();
                AbortWebRequest();
                CloseStream();
            }
            catch (Exception ex)
            {
                // HandleException may run a whole new pass inside itself through RepeatReading
                // before this catch ends.
                HandleException(ex);
                // An answer with an error status such as 503 comes with a response of its own,
                // which is closed so that its connection is not held.
                var webException = ex as WebException;
                if (webException != null && webException.Response != null)
                    webException.Response.Close();
            }
            finally
            {
                // Cleanup repeats the releases; each helper nulls its field, so a second call does
                // nothing.
                Cleanup();
            }
        }

        private void AbortWebRequest()
        {
            if (_webRequest == null)
                return;
            _webRequest.Abort();
            _webRequest = null;
        }

        private void CloseWebResponse()
        {
            if (_webResponse == null)
                return;
            _webResponse.Close();
            _webResponse = null;
        }
        
        private void MakeRequest()
        {
            // Uses either the plain URL or one with a random query value added.
            string sp = _addTicksToQuery ? GetCalacedUrl() : _url;
            _webRequest = CreateHttpWebRequest(sp);
            _webRequest.Timeout = _readTimeout;
            if (!string.IsNullOrEmpty(_login))
            {
                // Credentials are attached only when a login exists; the password is passed as it
                // is, even if empty or null.
                _webRequest.Credentials = new NetworkCredential(_login, _password);
            }
            if (_keepAlive)
            {
                // The object's hash code serves as the connection group, so this grabber's
                // connections are pooled apart from those of other requests.
                _webRequest.ConnectionGroupName = GetHashCode().ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Appends '?' when the URL has no query yet and '&amp;' otherwise, then a random number,
        /// through a format string from the table; a URL already holding '?a=1' gets '&amp;' before
        /// the number.
        /// </summary>
        private string GetCalacedUrl()
        {
            // The seed is the tick count cast to int, keeping only its low 32 bits.
            var rnd = new Random((int)DateTime.Now.Ticks);
            return
string.Format(CultureInfo.InvariantCulture, StringTable.Get(3854), 
                    _url.Trim(),
                    _url.IndexOf('?') == -1 ? '?' : '&',
                    rnd.Next());
        }

        private HttpWebRequest CreateHttpWebRequest(string url)
        {
            // A new decorator is built for every request, and a null one leaves the request
            // untouched.
            RequestDecorator urlRetriever = GetWorkingImageUrlRetriever();
            var request = (HttpWebRequest)WebRequest.Create(url);
            return urlRetriever != null ? urlRetriever.PrepareHttpWebRequest(request) : request;
        }

        private RequestDecorator GetWorkingImageUrlRetriever()
        {
            RequestDecorator retriever = BuildRetriever(_deviceVendor, _deviceModel);
            if (retriever != null) {
                retriever.UserName = _login;
                retriever.Password = _password;
                retriever.Host = _host;
            }
            return retriever;
        }

        internal static RequestDecorator BuildRetriever(string deviceVendor, string deviceModel)
        {
            // Decorators are checked in a fixed order and the first match wins, so a vendor and
            // model accepted by two decorators always gets the earlier one; null is returned when
            // none accepts them.
            if (DecoratorImplementations.DefaultRequestDecorator.IsSupported(deviceVendor, deviceModel))
            {
                return new DecoratorImplementations.DefaultRequestDecorator();
            }
            if (AlternateDecorators.AlternateFormatTester.IsSupported(deviceVendor, deviceModel))
            {
                return new AlternateDecorators.AlternateFormatTester();
            }
            if (ThirdDecorators.LegacyFormatTester.IsSupported(deviceVendor, deviceModel))
            {
                return new ThirdDecorators.LegacyFormatTester();
            }
            return FallbackDecorators.FallbackRequestDecorator.IsSupported(deviceVendor, deviceModel)
                       ? new FallbackDecorators.FallbackRequestDecorator()
                       : null;
        }

        private void CloseStream()
        {
            if (_stream == null)
            {
                return;
            }
            _stream.Close();
            _stream.Dispose();
            _stream = null;
        }

        private void HandleException(Exception exception)
        {
            // WebException is tested first, then IOException, and everything else counts as an
            // unknown failure.
            if (exception is WebException)
            {
                HandleWebException((WebException)exception);
                return;
            }
            if (exception is IOException)
            {
                // An IOException while the network is down stops the run quietly; any other
                // IOException is ignored and the loop retries, and the next request tells
                // whether the camera is still there.
                if (!NetworkInterface.GetIsNetworkAvailable())
                    HandleIOException();
                return;
            }
            HandleUnknownException(exception);
        }

        private void HandleWebException(WebException exception)
        {
            // A 503 answer only pauses 250 ms and returns with the flags untouched, so the worker
            // loop makes a new request.
            if (HandleWebExceptionIfRepeatingRequired(exception))
                return;
            if (IsTimeoutException(exception))
            {
                // ReadingTimeElapsed is true while the stopwatch is below _readTimeout: a timeout
                // after 12000 ms of 30000 repeats at once, while one at 30000 ms or more is
                // treated as a failure.
                if (ReadingTimeElapsed())
                {
                    RepeatReading();
                    return;
                }
            }
            HandleExceptionAndAbortReading(exception);
        }

        private bool HandleWebExceptionIfRepeatingRequired(WebException exception)
        {
            if (exception.Response != null && CheckIfRequestsFrequentlyForbidden(exception)) {
                InvokeFrameGrabbingError();
                return true;
            }
            return false;
        }

        private static bool CheckIfRequestsFrequentlyForbidden(WebException exception)
        {
            // The response is cast to HttpWebResponse, and only status 503 counts.
            return ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.ServiceUnavailable;
        }

        private void InvokeFrameGrabbingError()
        {
            // Only pauses the worker thread; no event is raised.
            Thread.Sleep(250);
        }

        private bool IsTimeoutException(WebException exception)
        {
            return exception.Status == WebExceptionStatus.Timeout;
        }

        private bool ReadingTimeElapsed()
        {
            return _stopwatch.ElapsedMilliseconds < _readTimeout;
        }

        private void HandleExceptionAndAbortReading(WebException exception)
        {
            _stopwatch.Stop();
            if (_networkUnavailable)
                return;
            _networkUnavailable = true;
            // Reason and description come from WebExceptionExaminer; the event is raised only if
            // no stop was requested, so the abort from StopGrabber ends quietly.
            var details = new CameraComponents.FrameGrabber.WorkingImageUrlRetriever.WebExceptionExaminer().GetFailureDetails(exception);
            if (!_stopSignal)
                RaiseFrameGrabbingErrorEvent(new CaptureFailedEventArgs(details.Reason, details.Description));
            _stopSignal = true;
            // The pause runs on the worker thread before it returns to the loop, which then exits
            // on the stop flag.
            Thread.Sleep(250);
        }

        private void RepeatReading()
        {
            _stopwatch.Stop();
            // The new pass runs on the same thread inside the failing one, with its own cleanup;
            // each nested timeout adds a stack frame until one pass ends without repeating.
            GetFramesFromWebRequest();
        }

        /// <summary>
        /// An answer that is no image, or any other failure that is no web or IO error, is
        /// reported once and stops the loop, as a web error does.
        /// </summary>
        private void HandleUnknownException(Exception exception)
        {
            if (_networkUnavailable)
                return;
            _networkUnavailable = true;
            if (!_stopSignal)
                RaiseFrameGrabbingErrorEvent(new CaptureFailedEventArgs(CaptureFailureReason.HttpResponseInvalid, "Http response invalid."));
            _stopSignal = true;
        }

        private void HandleIOException()
        {
            // Stops the run without raising any event.
            _stopSignal = true;
            AbortWebRequest();
            CloseWebResponse();
        }

        private void SaveImage(byte[] readBuffer, ref int position)
        {
            while (!_stopSignal) {
                // Before each read the position is at most 523264 (524288 minus 1024), so a
                // 1024-byte read ends inside the buffer; at 523265 or more it wraps to 0, and
                // later bytes overwrite the start.
                if (position > BUFFER_SIZE_BYTES - KB)
                    position = 0;
                _stopwatch.Reset();
                _stopwatch.Start();
                int bytesRead;
                // Read returning 0 marks the end of the response and ends the loop, with position
                // at the number of bytes kept.
                if ((bytesRead = _stream.Read(readBuffer, position, KB)) == 0)
                {
                    _stopwatch.Stop();
                    return;
                }
                _stopwatch.Stop();
                position += bytesRead;
            }
        }

        private void TryCallSnapshot(System.Collections.IEnumerable buffer)
        {
            if (_stopSignal)
            {
                return;
            }
            Bitmap source;
            // The whole buffer is handed over, trailing zeros included; the converted frame is
            // disposed at the end of the using block, and only its copy goes on.
            using (var firstFrame = (Bitmap)_imageConverter.ConvertFrom(buffer))
            {
                source = ImageUtilities.CreateDeepCopy(firstFrame);
            }
            // A null copy ends the pass without an event.
            if (source == null)
                return;
            if (_stopSignal)
            {
                // Disposed here because no receiver will take it once the stop flag is set.
                source.Dispose();
                return;
            }
            // From here the event arguments carry the bitmap; the grabber keeps no reference to
            // it.
            RaiseNewFrameGrabbedEvent(new Camera.ComponentContracts.FrameGrabbedEventArgs(source));
        }

        private void Cleanup()
        {
            AbortWebRequest();
            CloseStream();
            CloseWebResponse();
        }

        protected override void StopGrabber()
        {
            // Does nothing when no worker runs, so the stop flag stays as it was.
            if (!IsRunning())
                return;
            _stopSignal = true;
            // The field is copied first because the worker may set it to null between the test and
            // the Abort call; aborting makes a blocked GetResponse throw, and as the stop flag is
            // already set, no error event follows.
            var webRequest = _webRequest;
            if (webRequest != null)
                webRequest.Abort();
        }

        public override void Dispose()
        {
            base.Dispose();
            _imageConverter = null;
        }

        #endregion
    }
}
