/*
 * Finds an image URL and video format on an IP camera that a tester confirms as working. For ONVIF
 * cameras the camera is asked for its URL, which is then probed as RTSP or as MJPEG then JPEG. For
 * other cameras a candidate list comes from a generic URL, brand/model XML data or a composite
 * reader, and the candidates are probed in order. Every probe goes through IsImageCommandWorking,
 * which copies the tester's failure reason and description into FailureReason and
 * FailureDescription. After a null result those properties describe the last probe that completed,
 * or the ONVIF connect failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Camera.ComponentContracts;
using Camera.Settings2;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlReaders;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader;
using DSUtilities;
using DSUtilities.Net;
using DSUtilities.Url;
using Onvif;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever
{
    public class WorkingImageUrlRetriever : IWorkingImageUrlRetriever
    {
        private readonly IpCameraXmlReader.IpCameraXmlReader _ipCameraXmlReader;
        private readonly ImageUrlTesterFactory _imageUrlTesterFactory;
        /// <summary>
        /// Replaced on every probe, so it holds the tester from the most recent
        /// IsImageCommandWorking call.
        /// </summary>
        private IImageUrlTester _imageUrlTester;
        private ImageUrlSourceFactory _instance;
        private ImageUrlTesterFactory _injectedImageUrlTesterFactory;
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CaptureFailureReason FailureReason
        {
            get;
            private set;
        }
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string FailureDescription
        {
            get;
            private set;
        }
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TimeSpan RequestTimeout
        {
            get;
            set;
        }
        public WorkingImageUrlRetriever()
        {
            _ipCameraXmlReader = new IpCameraXmlReader.IpCameraXmlReader();
            _imageUrlTesterFactory = new ImageUrlTesterFactory();
        }
        public WorkingImageUrlRetriever(ImageUrlSourceFactory instance, ImageUrlTesterFactory imageUrlTesterFactory)
        {
            _instance = instance;
            _injectedImageUrlTesterFactory = imageUrlTesterFactory;
            _ipCameraXmlReader = new IpCameraXmlReader.IpCameraXmlReader();
            _imageUrlTesterFactory = imageUrlTesterFactory;
        }
        /// <summary>
        /// Returns the first command a tester accepts, or null when none does.
        /// </summary>
        public ImageCommand GetWorkingImageUrl(IIPCameraCaptureSettings cs)
        {
            if (cs.IsOnvifCamera)
            {
                return GetWorkingImageUrlViaOnvif(cs);
            }
            IEnumerable<ImageCommand> imageCommands = GetImageCommands(cs);
            return FindWorkingImageCommand(imageCommands, cs);
        }

        private ImageCommand GetWorkingImageUrlViaOnvif(IIPCameraCaptureSettings settings)
        {
            // The using block disposes the camera on every path, the early returns included.
            using (OnvifCamera camera = CreateOnvifCamera(settings))
            {
                // A failed connect is classified by SetOnvifFailure before null is returned.
                if (!camera.Connect())
                {
                    SetOnvifFailure(camera);
                    return null;
                }
                string imageUrl = camera.GetImageUrl();
                if (imageUrl != null)
                {
                    VideoFormats videoFormat = DetermineVideoFormat(imageUrl, settings);
                    if (videoFormat == VideoFormats.Unknown)
                    {
                        return null;
                    }
                    return new ImageCommand(imageUrl, videoFormat);
                }
            }
            return null;
        }

        private VideoFormats DetermineVideoFormat(string imageUrl, IIPCameraCaptureSettings settings)
        {
            // A URL whose split has a nonzero RTSP port is tried only as RTSP on that port;
            // otherwise it is tried as MJPEG and then JPEG on the HTTP port, and the first format
            // that works wins. For example, a URL with no RTSP port that fails as MJPEG but works
            // as JPEG yields Jpeg.
            SplittedImageUrl splittedImageUrl = new ImageurlSplitter().Split(imageUrl);
            List<VideoFormats> list = new List<VideoFormats>();
            if (splittedImageUrl.RtspPort != 0)
            {
                list.Add(VideoFormats.Rtsp);
            }
            else
            {
                list.Add(VideoFormats.Mjpeg);
                list.Add(VideoFormats.Jpeg);
            }
            foreach (VideoFormats item in list)
            {
                int port = ((item == VideoFormats.Rtsp) ? splittedImageUrl.RtspPort : splittedImageUrl.HttpPort);
                // The probe sends the URL part from the split, with the port passed separately.
                if (IsImageCommandWorking(new ImageCommand(splittedImageUrl.ImageUrl, item), port, settings))
                {
                    return item;
                }
            }
            return VideoFormats.Unknown;
        }

        private static OnvifCamera CreateOnvifCamera(IIPCameraCaptureSettings settings)
        {
            Credentials credentials = new Credentials
            {
                UserName = settings.UserName,
                Password = settings.Password
            };
            return new OnvifCamera(settings.IPAddress, settings.HttpPort, credentials);
        }

        private void SetOnvifFailure(IOnvifCamera camera)
        {
            // The order decides the result: NotAuthorized wins over the network check, and
            // HostNotAvailable is reported only when the camera was authorized and a network is
            // available.
            if (camera.LastError == ErrorType.NotAuthorized)
            {
                FailureReason = CaptureFailureReason.AccessDenied;
                FailureDescription = "Access denied.";
                return;
            }
            if (!IsNetworkAvailable())
            {
                FailureReason = CaptureFailureReason.ConnectionNotAvailable;
                FailureDescription = "Connection not available.";
                return;
            }
            FailureReason = CaptureFailureReason.HostNotAvailable;
            FailureDescription = "Host not available.";
        }

        private static bool IsNetworkAvailable()
        {
            return new NetworkUtilities().IsNetworkAvailable;
        }
        private IEnumerable<ImageCommand> GetImageCommands(IIPCameraCaptureSettings settings)
        {
            // A configured generic URL overrides everything; without a model name the composite
            // reader supplies candidates. Otherwise the brand/model XML data is read, and
            // XmlImageUrlReader is used when it has no StreamInfoRetrievalCmd, CgiImageUrlReader
            // when it has one.
            if (!string.IsNullOrEmpty(settings.GenericImageUrl))
            {
                return CreateGenericImageCommands(settings.GenericImageUrl);
            }
            if (IsEmpty(settings.ModelName))
            {
                return new CompositeImageUrlReader().GetImageUrls(settings);
            }
            IpCameraXmlData xmlData = _ipCameraXmlReader.ReadXmlData(settings.BrandName, settings.ModelName);
            if (IsEmpty(xmlData.StreamInfoRetrievalCmd))
            {
                return new XmlImageUrlReader(xmlData).ReadImageUrls(settings);
            }
            return new CgiImageUrlReader(xmlData).GetImageUrls(settings);
        }

        private static IEnumerable<ImageCommand> CreateGenericImageCommands(string imageUrl)
        {
            // The same URL is offered in all three formats in the order RTSP, MJPEG, JPEG, so the
            // first format the tester accepts is the one returned.
            return new List<ImageCommand>
            {
                new ImageCommand(imageUrl, VideoFormats.Rtsp),
                new ImageCommand(imageUrl, VideoFormats.Mjpeg),
                new ImageCommand(imageUrl, VideoFormats.Jpeg)
            };
        }
        private static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
        private ImageCommand FindWorkingImageCommand(IEnumerable<ImageCommand> imageCommands, IIPCameraCaptureSettings settings)
        {
            foreach (ImageCommand imageCommand in imageCommands)
            {
                // User name and password tags in the command are filled from the settings before
                // the port is chosen and the probe is sent.
                imageCommand.ReplaceUserNameTag(settings.UserName);
                imageCommand.ReplacePasswordTag(settings.Password);
                // DeterminePortToUse chooses between the configured HTTP and RTSP ports for this
                // particular command.
                int port = imageCommand.DeterminePortToUse(settings.HttpPort, settings.RtspPort);
                if (IsImageCommandWorking(imageCommand, port, settings))
                {
                    return imageCommand;
                }
            }
            return null;
        }
        private bool IsImageCommandWorking(ImageCommand command, int port, IIPCameraCaptureSettings settings)
        {
            // A new tester is created for each probe because the factory picks it from the command
            // together with brand and model.
            _imageUrlTester = CreateImageUrlTester(command, settings);
            try
            {
                bool isWorking = _imageUrlTester.IsImageUrlWorking(command.Command, settings.IPAddress, port, settings.UserName, settings.Password);
                // Failure details are copied after every completed probe, successful ones
                // included.
                FailureReason = _imageUrlTester.FailureReason;
                FailureDescription = _imageUrlTester.FailureDescription;
                return isWorking;
            }
            catch (Exception)
            {
            }
            // An exception thrown while probing, including the NullReferenceException that a null
            // tester produces, counts as not working. FailureReason and FailureDescription then
            // keep their earlier values.
            return false;
        }

        private IImageUrlTester CreateImageUrlTester(ImageCommand command, IIPCameraCaptureSettings settings)
        {
            IImageUrlTester imageUrlTester = _imageUrlTesterFactory.CreateImageUrlTester(command, settings.BrandName, settings.ModelName);
            if (imageUrlTester == null)
            {
                return null;
            }
            // Every tester made here gets a fixed 30-second request timeout.
            imageUrlTester.RequestTimeout = TimeSpan.FromSeconds(30.0);
            return imageUrlTester;
        }

        public void Stop()
        {
        }
    }
}
