/*
 * Builds the list of image commands an IP camera model offers for a given camera number and
 * resolution. ReadImageUrls stores its arguments in fields, then asks the model once per video
 * format. Each non-null URL becomes one ImageCommand tagged with the model name, so each format
 * adds at most one entry.
 */
using System.Collections.Generic;
using System.Globalization;
using Camera.ComponentContracts;
using Camera.Settings2;
using Camera.Settings2.IPCameraModels;


namespace CameraComponents.FrameGrabber.ImageUrlReaders
{
    public class CustomCameraNumberAndResolutionImageUrlReader : ICustomCameraNumberAndResolutionImageUrlReader
    {
        List<ImageCommand> parsedImageUrls;

        IIPCameraModel ipCameraModel;
        string cameraNumber;
        string resolution;

        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, int cameraNumber, string resolution)
        {
            this.resolution = resolution;
            this.ipCameraModel = ipCameraModel;
            // The number is converted once with the invariant culture, so the text passed to the
            // model does not depend on the current culture.
            this.cameraNumber = cameraNumber.ToString(CultureInfo.InvariantCulture);
            parsedImageUrls = new List<ImageCommand>();

            // This call order sets the list order: if only MJPEG and H264 return URLs, the result
            // is [H264, MJPEG].
            ReadFormat(VideoFormats.H264);
            ReadFormat(VideoFormats.MPEG4);
            ReadFormat(VideoFormats.MJPEG);
            ReadFormat(VideoFormats.MxPEG);

            return parsedImageUrls;
        }

        void ReadFormat(VideoFormats e)
        {
            var imageCommand = ipCameraModel.GetCustomCameraNumberAndResolutionImageUrl(e, cameraNumber, resolution);
            if (imageCommand != null)
                parsedImageUrls.Add(ParseImageUrl(e, imageCommand));
        }

        ImageCommand ParseImageUrl(VideoFormats e, string o)
        {
            var result = new ImageCommand(o, e);

            result.SupportingModels.Add(ipCameraModel.ModelName);

            return result;
        }
    }
}
