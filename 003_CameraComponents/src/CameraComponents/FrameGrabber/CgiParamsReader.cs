/*
 * Fetches a camera's CGI parameter text over HTTP and returns it as a string. GetParams builds the
 * request from the capture settings and reads the body as text. A failed response, or a stream
 * read that is dropped, canceled or timed out, gives null instead of text, so callers test for
 * null. Other stream errors still throw.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Camera.Settings2;

namespace CameraComponents.FrameGrabber
{
    public partial class CgiParamsReader : ICgiParamsReader
    {
        public string GetParams(IIPCameraCaptureSettings captureSettings)
        {
            var webRequest = GetWebRequest(captureSettings);
            // The response is closed on every way out, so its connection is not held.
            using (var response = GetWebResponse(webRequest))
            {
                // A using block accepts a null resource, so this early return needs no special
                // handling for disposal.
                if (response == null)
                {
                    return null;
                }

                var responseStream = GetResponseStream(response);
                if (responseStream == null)
                {
                    return null;
                }

                var responseString = GetResponseString(responseStream);
                responseStream.Dispose();
                return responseString;
            }
        }

        private static Stream GetResponseStream(WebResponse response)
        {
            try
            {
                return response.GetResponseStream();
            }
            catch (WebException webException)
            {
                if (webException.Status == WebExceptionStatus.ConnectionClosed ||
                    webException.Status == WebExceptionStatus.RequestCanceled ||
                    webException.Status == WebExceptionStatus.Timeout)
                {
                    return null;
                }

                // A WebException with any other status reaches the caller.
                throw;
            }
        }

        private static WebResponse GetWebResponse(WebRequest webRequest)
        {
            try
            {
                return webRequest.GetResponse();
            }
            catch (Exception)
            {
                // Any failure becomes null here, including the HTTP error statuses that
                // GetResponse raises as WebException.
                return null;
            }
        }

        private static string GetResponseString(Stream responseStream)
        {
            // UTF-8 is the fallback encoding, and a byte order mark in the body overrides it.
            using (var streamReader = new StreamReader(responseStream, Encoding.UTF8, true))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
