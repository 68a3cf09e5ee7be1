namespace RtspBasedImageUrlTester
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using Camera.ComponentContracts;
    using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters;

    /// <summary>
    /// Checks an RTSP command by asking the camera to DESCRIBE it. A 401 is answered once with
    /// the login, in the scheme the camera asks for (Basic or Digest).
    /// </summary>
    public class RtspUrlTester : IImageUrlTester
    {
        public RtspUrlTester()
        {
            RequestTimeout = TimeSpan.FromSeconds(30);
        }

        public TimeSpan RequestTimeout { get; set; }

        public CaptureFailureReason FailureReason { get; private set; }

        public string FailureDescription { get; private set; }

        public bool IsImageUrlWorking(string imagePath, string ipAddress, int port, string userName, string password)
        {
            var url = string.Format(CultureInfo.InvariantCulture, "rtsp://{0}:{1}/{2}", ipAddress, port, imagePath);
            try
            {
                using (var client = new TcpClient())
                {
                    var connecting = client.BeginConnect(ipAddress, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(RequestTimeout))
                        return Fail(CaptureFailureReason.HostNotAvailable, "Host not available.");
                    client.EndConnect(connecting);
                    client.ReceiveTimeout = client.SendTimeout = (int)RequestTimeout.TotalMilliseconds;
                    var stream = client.GetStream();
                    string challenge;
                    var status = Describe(stream, url, 1, null, out challenge);
                    if (status == 401 && !string.IsNullOrEmpty(userName) && challenge != null)
                        status = Describe(stream, url, 2, CreateAuthorization(challenge, url, userName, password), out challenge);
                    if (status == 200)
                        return true;
                    if (status == 401 || status == 403)
                        return Fail(CaptureFailureReason.AccessDenied, "Access denied.");
                    return Fail(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
                }
            }
            catch (SocketException)
            {
            }
            catch (IOException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
                // Port 0, as an address without an RTSP port gives: no RTSP server can be there.
            }
            // Like the HTTP requests: an unreachable camera may come from having no network at all.
            return NetworkInterface.GetIsNetworkAvailable()
                ? Fail(CaptureFailureReason.HostNotAvailable, "Host not available.")
                : Fail(CaptureFailureReason.ConnectionNotAvailable, "Connection not available.");
        }

        private bool Fail(CaptureFailureReason reason, string description)
        {
            FailureReason = reason;
            FailureDescription = description;
            return false;
        }

        /// <summary>
        /// Sends one DESCRIBE and reads the whole answer; gives its status code and the camera's
        /// authentication challenge (Digest preferred), if any.
        /// </summary>
        private static int Describe(NetworkStream stream, string url, int sequence, string authorization, out string challenge)
        {
            var request = new StringBuilder();
            request.AppendFormat(CultureInfo.InvariantCulture, "DESCRIBE {0} RTSP/1.0\r\nCSeq: {1}\r\nAccept: application/sdp\r\n", url, sequence);
            if (authorization != null)
                request.Append("Authorization: ").Append(authorization).Append("\r\n");
            request.Append("\r\n");
            var bytes = Encoding.ASCII.GetBytes(request.ToString());
            stream.Write(bytes, 0, bytes.Length);

            var statusLine = ReadLine(stream).Split(' ');
            int status;
            if (statusLine.Length < 2 || !statusLine[0].StartsWith("RTSP/", StringComparison.Ordinal) ||
                !int.TryParse(statusLine[1], NumberStyles.None, CultureInfo.InvariantCulture, out status))
                throw new IOException("Not an RTSP answer.");
            challenge = null;
            var contentLength = 0;
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                var colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out contentLength);
                else if (name.Equals("WWW-Authenticate", StringComparison.OrdinalIgnoreCase) && (challenge == null || value.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)))
                    challenge = value;
            }
            var content = new byte[contentLength];
            for (int read = 0, count; read < contentLength; read += count)
                if ((count = stream.Read(content, read, contentLength - read)) == 0)
                    throw new IOException("The answer ended early.");
            return status;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int next;
            while ((next = stream.ReadByte()) != '\n')
            {
                if (next < 0)
                    throw new IOException("The connection was closed.");
                if (next != '\r')
                    line.Append((char)next);
            }
            return line.ToString();
        }

        private static string CreateAuthorization(string challenge, string url, string userName, string password)
        {
            if (!challenge.StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            var realm = ReadParameter(challenge, "realm");
            var nonce = ReadParameter(challenge, "nonce");
            var response = Md5(Md5(userName + ":" + realm + ":" + password) + ":" + nonce + ":" + Md5("DESCRIBE:" + url));
            return string.Format(CultureInfo.InvariantCulture, "Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
                userName, realm, nonce, url, response);
        }

        private static string ReadParameter(string challenge, string name)
        {
            var match = Regex.Match(challenge, name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
