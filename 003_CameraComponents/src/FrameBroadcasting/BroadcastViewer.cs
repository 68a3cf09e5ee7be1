using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Camera.ComponentContracts;

namespace FrameBroadcasting
{
    /// <summary>
    /// One connection to the broadcast. It reads the viewer's HTTP request on its own thread and
    /// answers a request for the root with an MJPEG stream (multipart/x-mixed-replace) that a
    /// browser shows; any other path gets 404. Each part is the newest frame posted, so a viewer
    /// slower than the camera skips frames instead of holding the others up.
    /// </summary>
    internal sealed class BroadcastViewer
    {
        private const string BOUNDARY = "frame";
        private const int REQUEST_TIMEOUT_MILLISECONDS = 10 * 1000;
        private const int MAX_REQUEST_LENGTH = 8 * 1024;

        private readonly FrameBroadcaster _broadcaster;
        private readonly TcpClient _client;
        private readonly AutoResetEvent _frameReady = new AutoResetEvent(false);
        private byte[] _frame;
        private volatile bool _closed;

        public BroadcastViewer(TcpClient client, FrameBroadcaster broadcaster)
        {
            _client = client;
            _broadcaster = broadcaster;
        }

        /// <summary>
        /// Set once the viewer has asked for the stream; null before.
        /// </summary>
        public BroadcastClientInfo ClientInfo { get; private set; }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true, Name = "FrameBroadcaster.Viewer" }.Start();
        }

        /// <summary>
        /// Replaces any frame the viewer has not sent yet.
        /// </summary>
        public void Post(byte[] jpeg)
        {
            Interlocked.Exchange(ref _frame, jpeg);
            _frameReady.Set();
        }

        /// <summary>
        /// Ends the stream: the connection is closed and the viewer's thread stops.
        /// </summary>
        public void Close()
        {
            _closed = true;
            _client.Close();
            _frameReady.Set();
        }

        private void Serve()
        {
            try
            {
                _client.ReceiveTimeout = REQUEST_TIMEOUT_MILLISECONDS;
                var stream = _client.GetStream();

                if (!IsStreamRequested(ReadRequestLine(stream)))
                {
                    Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    return;
                }

                var endPoint = (IPEndPoint) _client.Client.RemoteEndPoint;
                ClientInfo = new BroadcastClientInfo(endPoint.Address.ToString(), endPoint.Port, GetDnsName(endPoint.Address));

                // Refused once the broadcaster has stopped listening.
                if (!_broadcaster.Join(this)) return;

                Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=" + BOUNDARY +
                              "\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");

                while (!_closed)
                {
                    _frameReady.WaitOne();

                    var jpeg = Interlocked.Exchange(ref _frame, null);
                    if (jpeg == null || _closed) continue;

                    Write(stream, "--" + BOUNDARY + "\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                    stream.Write(jpeg, 0, jpeg.Length);
                    Write(stream, "\r\n");
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                _client.Close();
                if (ClientInfo != null) _broadcaster.Leave(this);
            }
        }

        /// <summary>
        /// Reads the request up to its blank line and returns its first line.
        /// </summary>
        private static string ReadRequestLine(Stream stream)
        {
            var request = new StringBuilder();

            while (request.Length < MAX_REQUEST_LENGTH)
            {
                var b = stream.ReadByte();
                if (b < 0) break;

                request.Append((char) b);
                if (request.Length >= 4 && request.ToString(request.Length - 4, 4) == "\r\n\r\n") break;
            }

            var text = request.ToString();
            var endOfLine = text.IndexOf("\r\n", StringComparison.Ordinal);
            return endOfLine < 0 ? text : text.Substring(0, endOfLine);
        }

        /// <summary>
        /// The stream is served at the root of the broadcast URL: "GET / HTTP/1.1".
        /// </summary>
        private static bool IsStreamRequested(string requestLine)
        {
            var parts = requestLine.Split(' ');
            if (parts.Length < 2 || parts[0] != "GET") return false;

            var path = parts[1].Split('?')[0];
            return path == "/";
        }

        private static string GetDnsName(IPAddress address)
        {
            try
            {
                return Dns.GetHostEntry(address).HostName;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
