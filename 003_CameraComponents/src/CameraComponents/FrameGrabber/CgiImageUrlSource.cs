/*
 * Builds the image commands for an IP camera by asking the camera for its CGI parameters and
 * merging what they yield with the default reader's URLs. If no parameter text comes back, the
 * default reader's result is returned as it is and the prioritizer is skipped. Otherwise the CGI
 * commands come first in the sequence handed to the prioritizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Camera.ComponentContracts;
using Camera.Settings2;
using CameraComponents.FrameGrabber.ImageUrlReaders;

namespace CameraComponents.FrameGrabber
{
    public partial class CgiImageUrlSource : IImageUrlSource, IDisposable
    {
        private readonly ICgiParamsReader _cgiParamsReader;
        private readonly ICgiImageUrlExtractor _cgiImageUrlExtractor;
        private readonly IDefaultImageUrlReader _defaultImageUrlReader;
        private readonly IImageUrlPrioritizer _imageUrlPrioritizer;

        public CgiImageUrlSource(
            ICgiParamsReader cgiParamsReader,
            ICgiImageUrlExtractor cgiImageUrlExtractor,
            IDefaultImageUrlReader defaultImageUrlReader,
            IImageUrlPrioritizer imageUrlPrioritizer)
        {
            _cgiParamsReader = cgiParamsReader;
            _cgiImageUrlExtractor = cgiImageUrlExtractor;
            _defaultImageUrlReader = defaultImageUrlReader;
            _imageUrlPrioritizer = imageUrlPrioritizer;
        }

        public IEnumerable<ImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            var cgiParams = _cgiParamsReader.GetParams(ipCameraCaptureSettings);
            // With CgiParamsReader, null means the request failed or the response stream could not
            // be read.
            if (cgiParams == null)
            {
                return GetImageUrlsFromDefaultReader(ipCameraCaptureSettings);
            }

            var imageUrls = _cgiImageUrlExtractor.GetImageUrls(cgiParams);
            // IsAnythingInCgi checks only for null, so an empty extracted list still takes the
            // Concat branch, which then yields just the default URLs.
            var combinedImageUrls = IsAnythingInCgi(imageUrls)
                ? imageUrls.Concat(GetImageUrlsFromDefaultReader(ipCameraCaptureSettings))
                : GetImageUrlsFromDefaultReader(ipCameraCaptureSettings);
            return _imageUrlPrioritizer.Prioritize(combinedImageUrls);
        }

        private static bool IsAnythingInCgi(IEnumerable<ImageCommand> imageUrls)
        {
            return imageUrls != null;
        }
    }
}
