/*
 * Checks whether a camera image URL answers with content of the expected video format.
 * IsImageUrlWorking fills a URL template, then creates an HttpWebRequest that may be passed
 * through a brand- and model-specific RequestDecorator. It adds credentials, a timeout and a
 * unique connection group, and checks only the response's ContentType. CreateRequest must store
 * the user name, password and host in fields before the decorator is built, because
 * CreateConfiguredDecorator reads them from there. A WebException is recorded in FailureReason and
 * FailureDescription, and the method returns false.
 */
namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters
{
    using System;
    using System.Globalization;
    using System.Net;
    using AlternateDecorators;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using DecoratorImplementations;
    using FallbackDecorators;
    using RequestDecoratorContract;
    using ResourceStrings;
    using ThirdDecorators;

    public class HttpBasedImageUrlTester : IImageUrlTester
    {
        private readonly string brandName;
        private readonly string modelName;
        private HttpWebRequest request;
        /// <summary>
        /// userName, password and host are overwritten by every CreateRequest call and then read by
        /// CreateConfiguredDecorator, so they always reflect the latest test.
        /// </summary>
        private string userName;
        private string password;

        private string host;

        private readonly VideoFormats videoFormat;

        public HttpBasedImageUrlTester(string brandName, string modelName,
            VideoFormats videoFormat)
        {
            // The 100 second default becomes 100000 when CreateRequest casts TotalMilliseconds to
            // int for HttpWebRequest.Timeout.
            RequestTimeout = TimeSpan.FromSeconds(100);
            this.modelName = modelName;
            this.brandName = brandName;
            this.videoFormat = videoFormat;
        }

        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Written only when a WebException is caught, so a later successful call leaves an earlier
        /// failure's values in place.
        /// </summary>
        public CaptureFailureReason FailureReason { get; private set; }

        public string FailureDescription { get; private set; }

        public bool IsImageUrlWorking(
            string imagePath,
            string ipAddress,
            int httpPort,
            string userName,
            string password)
        {
            try
            {
                string imageUrl = BuildImageUrl(
                    imagePath, ipAddress, httpPort, userName,
                    password);
                request = CreateRequest(ipAddress, httpPort,
                    userName, password, imageUrl);
                // The response is closed right after its ContentType is read, and the body is
                // never downloaded.
                WebResponse webResponse = request.GetResponse();
                string contentType = webResponse.ContentType;
                webResponse.Close();
                // Mjpeg and MP4 share one substring test, JPEG needs a case-insensitive prefix
                // match, and any other format counts as not working even when the request
                // succeeds.
                switch (videoFormat)
                {
                    case VideoFormats.Mjpeg:
                    case VideoFormats.MP4:
                        return contentType.Contains(StringTable.GetString(2924));
                    case VideoFormats.JPEG:
                        return contentType.StartsWith(StringTable.GetString(6402),
                            StringComparison.OrdinalIgnoreCase);
                    default:
                        return false;
                }
            }
            catch (WebException ex)
            {
                // Only WebException is handled here, and other exception types propagate to the
                // caller.
                var webExceptionExaminer = new WebExceptionExaminer();
                FailureDetails failureDetails =
                    webExceptionExaminer.GetFailureDetails(ex);
                FailureReason = failureDetails.Reason;
                FailureDescription = failureDetails.Description;
            }

            // Reached only after a caught WebException.
            return false;
        }

        private static string BuildImageUrl(
            string imagePath,
            string ipAddress,
            int httpPort,
            string userName,
            string password)
        {
            // The template gets the IP address, port and path as arguments 0, 1 and 2. Two further
            // tokens are then replaced with the user name and password, so credentials can end up
            // inside the URL itself.
            var str = string.Format(CultureInfo.InvariantCulture,
                StringTable.GetString(6418),
                ipAddress, httpPort, imagePath);
            str = str.Replace(
                StringTable.GetString(6458),
                userName);
            str = str.Replace(
                StringTable.GetString(6482),
                password);
            return str;
        }

        private HttpWebRequest CreateRequest(string ipAddress, int httpPort, string userName,
            string password, string imageUrl)
        {
            this.userName = userName;
            this.password = password;
            // Host is built from the IP address and port by its own template and is later handed
            // to the decorator.
            host = string.Format(CultureInfo.InvariantCulture,
                StringTable.GetString(6506),
                ipAddress, httpPort);
            // Relies on the three fields assigned just above, since the decorator copies them.
            HttpWebRequest httpWebRequest = CreateDecoratedRequest(imageUrl);
            httpWebRequest.Timeout =
                (int)RequestTimeout.TotalMilliseconds;
            SetCredentials(httpWebRequest, userName, password);
            httpWebRequest.ConnectionGroupName = CreateConnectionGroupName();
            return httpWebRequest;
        }

        private HttpWebRequest CreateDecoratedRequest(string imageUrl)
        {
            RequestDecorator o = CreateConfiguredDecorator();
            var httpWebRequest =
                (HttpWebRequest)WebRequest.Create(imageUrl);
            return o != null ? o.PrepareHttpWebRequest(httpWebRequest) : httpWebRequest;
        }

        private RequestDecorator CreateConfiguredDecorator()
        {
            var mdigestAuthHeader = SelectDecorator();
            if (mdigestAuthHeader != null)
            {
                mdigestAuthHeader.UserName = userName;
                mdigestAuthHeader.Password = password;
                mdigestAuthHeader.Host = host;
            }

            return mdigestAuthHeader;
        }

        private RequestDecorator SelectDecorator()
        {
            // The first supported decorator in this fixed order wins, and null means the plain
            // request is used unchanged.
            if (DefaultRequestDecorator.IsSupported(brandName, modelName))
                return new DefaultRequestDecorator();
            if (AlternateFormatTester.IsSupported(brandName, modelName))
                return new AlternateFormatTester();
            if (LegacyFormatTester.IsSupported(brandName, modelName))
                return new LegacyFormatTester();
            return FallbackRequestDecorator.IsSupported(brandName, modelName)
                ? new FallbackRequestDecorator()
                : null;
        }

        private static void SetCredentials(
            HttpWebRequest request,
            string userName,
            string password)
        {
            var networkCredential = new NetworkCredential()
            {
                UserName = userName,
                Password = password
            };
            // Credentials are sent twice, as two custom headers and as a NetworkCredential for the
            // framework's own authentication handling.
            request.Headers.Add(
                StringTable.GetString(2884), userName);
            request.Headers.Add(
                StringTable.GetString(2904), password);
            request.Credentials = networkCredential;
        }

        private string CreateConnectionGroupName()
        {
            // A fresh Guid per call gives every request its own connection group, so connections
            // are not reused between tests.
            return string.Format(
                StringTable.GetString(6524),
                GetHashCode().ToString(CultureInfo.InvariantCulture),
                Guid.NewGuid());
        }
    }
}
