/*
 * Collects the image commands an IP camera model defines for a requested resolution. Each of the
 * four video formats is queried in turn, and every non-null URL becomes an ImageCommand carrying
 * the model name.
 */
using System.Collections.Generic;
using Camera.ComponentContracts;
using Camera.Settings2;
using Camera.Settings2.IPCameraModels;

namespace CameraComponents.FrameGrabber.ImageUrlReaders
{
    public class CustomResolutionImageUrlReader : ICustomResolutionImageUrlReader
    {
        List<ImageCommand> parsedImageUrls;
        IIPCameraModel ipCameraModel;
        string resolution;

        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, string resolution)
        {
            // The list and fields are assigned before the resolution check, so they hold this
            // call's values even when null is returned.
            parsedImageUrls = new List<ImageCommand>();
            this.resolution = resolution;
            this.ipCameraModel = ipCameraModel;

            // Models that have their own set-resolution URL yield null instead of a list.
            if (ipCameraModel.HasSetResolutionUrl)
                return null;

            ReadFormat(VideoFormats.H264);
            ReadFormat(VideoFormats.MPEG4);
            ReadFormat(VideoFormats.MJPEG);
            ReadFormat(VideoFormats.MxPEG);

            return parsedImageUrls;
        }

        void ReadFormat(VideoFormats e)
        {
            var imageCommand = ipCameraModel.GetCustomResolutionImageCommand(e, resolution);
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
