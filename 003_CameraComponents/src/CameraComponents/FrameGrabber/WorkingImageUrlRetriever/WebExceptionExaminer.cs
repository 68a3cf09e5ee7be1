/*
 * Turns a WebException from an HTTP request into a FailureDetails value. GetFailureDetails
 * switches on the exception status. Protocol errors are classified by the response's HTTP status
 * code, and closed connections by whether that status was OK. Afterwards, host-unavailable or
 * invalid-response results become ConnectionNotAvailable when the machine reports no usable
 * network. The helpers are static and the class keeps no state.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Camera.ComponentContracts;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever
{
    public class WebExceptionExaminer
    {
        /// <summary>
        /// Throws ArgumentNullException for null input and otherwise returns a result for every
        /// status, since any status not listed falls to HttpResponseInvalid.
        /// </summary>
        public FailureDetails GetFailureDetails(WebException exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }
            FailureDetails failureDetails;
            switch (exception.Status)
            {
                // A refused connection and a timeout both map to HostNotAvailable here, though the
                // network check below may still replace that.
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.Timeout:
                    failureDetails = CreateDetails(CaptureFailureReason.HostNotAvailable, "Host not available.");
                    break;
                case WebExceptionStatus.ProtocolError:
                    failureDetails = GetProtocolErrorDetails((HttpWebResponse)exception.Response);
                    break;
                case WebExceptionStatus.RequestProhibitedByProxy:
                    failureDetails = CreateDetails(CaptureFailureReason.AccessProhibitedByProxy, "Access prohibited by proxy.");
                    break;
                case WebExceptionStatus.ServerProtocolViolation:
                    failureDetails = CreateDetails(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
                    break;
                case WebExceptionStatus.RequestCanceled:
                    failureDetails = CreateDetails(CaptureFailureReason.WebRequestCanceled, "Web request canceled.");
                    break;
                case WebExceptionStatus.ConnectionClosed:
                {
			// A closed connection may carry no response; NotFound is used as the status then,
			// which GetConnectionClosedDetails turns into HttpResponseInvalid.
			HttpWebResponse httpWebResponse = (HttpWebResponse)exception.Response;
			failureDetails = GetConnectionClosedDetails((httpWebResponse == null) ? HttpStatusCode.NotFound : httpWebResponse.StatusCode);
                    break;
                }
                default:
                    failureDetails = CreateDetails(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
                    break;
            }
            // Only the two generic reasons are re-examined. For example, a Timeout on a machine
            // with no network available yields ConnectionNotAvailable instead of HostNotAvailable,
            // while AccessDenied is kept whatever the network state.
            if ((failureDetails.Reason == CaptureFailureReason.HostNotAvailable || failureDetails.Reason == CaptureFailureReason.HttpResponseInvalid) && IsNetworkUnavailable())
            {
                failureDetails = CreateDetails(CaptureFailureReason.ConnectionNotAvailable, "Connection not available.");
            }
            return failureDetails;
        }

        private static FailureDetails CreateDetails(CaptureFailureReason reason, string description)
        {
            return new FailureDetails(reason, description);
        }
        private static FailureDetails GetProtocolErrorDetails(HttpWebResponse response)
        {
            // Gateway, authorization and proxy codes each get their own reason. 404, 408 and 503
            // and every code not listed fall to HttpResponseInvalid, the last through the return
            // after the switch.
            switch (response.StatusCode)
            {
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.GatewayTimeout:
                    return CreateDetails(CaptureFailureReason.BadGateway, "Bad gateway.");
                case HttpStatusCode.NotFound:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.ServiceUnavailable:
                    return CreateDetails(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return CreateDetails(CaptureFailureReason.AccessDenied, "Access denied.");
                case HttpStatusCode.UseProxy:
                case HttpStatusCode.ProxyAuthenticationRequired:
                    return CreateDetails(CaptureFailureReason.AccessProhibitedByProxy, "Access prohibited by proxy.");
            }
            return CreateDetails(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
        }

        private static bool IsNetworkUnavailable()
        {
            return !NetworkInterface.GetIsNetworkAvailable();
        }

        private static FailureDetails GetConnectionClosedDetails(HttpStatusCode statusCode)
        {
            // A closed connection whose status was OK is reported as VideoSourceOffline; any other
            // status, including the NotFound used for a missing response, is HttpResponseInvalid.
            return (statusCode == HttpStatusCode.OK) ? CreateDetails(CaptureFailureReason.VideoSourceOffline, "Video source offline.") : CreateDetails(CaptureFailureReason.HttpResponseInvalid, "Http response invalid.");
        }
    }
}
