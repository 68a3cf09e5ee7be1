/*
 * Collects the image commands an IP camera model defines for a camera number alone. It returns
 * null rather than an empty list when the model has a channel command. Otherwise it makes the same
 * per-format pass as the other readers and adds at most one ImageCommand per format.
 */
using System.Collections.Generic;
using System.Globalization;
using Camera.ComponentContracts;
using Camera.Settings2;
using Camera.Settings2.IPCameraModels;


namespace CameraComponents.FrameGrabber.ImageUrlReaders
{
    public class CustomCameraNumberImageUrlReader : ICustomCameraNumberImageUrlReader
    {
        List<ImageCommand> parsedImageUrls;
        /// <summary>
        /// Kept as an int and formatted with the invariant culture inside ReadFormat, once per
        /// video format.
        /// </summary>
        int cameraNumber;

        IIPCameraModel ipCameraModel;

        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, int cameraNumber)
        {
            // This check runs before any field is set, so a null return leaves the fields from the
            // previous call untouched.
            if (ipCameraModel.HasChannelCmd)
                return null;

            this.ipCameraModel = ipCameraModel;
            this.cameraNumber = cameraNumber;

            parsedImageUrls = new List<ImageCommand>();

            ReadFormat(VideoFormats.H264);
            ReadFormat(VideoFormats.MPEG4);
            ReadFormat(VideoFormats.MJPEG);
            ReadFormat(VideoFormats.MxPEG);

            return parsedImageUrls;
        }

        void ReadFormat(VideoFormats e)
        {
            var imageCommand = ipCameraModel.GetCustomCameraNumberImageCommand(e, cameraNumber.ToString(CultureInfo.InvariantCulture));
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
