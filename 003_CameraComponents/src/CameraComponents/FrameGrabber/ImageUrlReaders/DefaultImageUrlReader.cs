/*
 * Gathers every default image command an IP camera model lists across the four video formats.
 * Unlike the custom readers, a single format can add several commands here.
 */
using System.Collections.Generic;
using System.Linq;
using Camera.ComponentContracts;
using Camera.Settings2;
using Camera.Settings2.IPCameraModels;

namespace CameraComponents.FrameGrabber.ImageUrlReaders
{
    public class DefaultImageUrlReader : IDefaultImageUrlReader
    {
        List<ImageCommand> parsedImageUrls;
        IIPCameraModel ipCameraModel;

        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel)
        {
            this.ipCameraModel = ipCameraModel;
            parsedImageUrls = new List<ImageCommand>();

            ReadFormat(VideoFormats.H264);
            ReadFormat(VideoFormats.MPEG4);
            ReadFormat(VideoFormats.MJPEG);
            ReadFormat(VideoFormats.MxPEG);

            return parsedImageUrls;
        }

        void ReadFormat(VideoFormats videoFormat)
        {
            // A null collection means the format has no commands and is skipped; an empty
            // collection adds nothing.
            var imageCommands = ipCameraModel.GetDefaultImageCommands(videoFormat);

            if (imageCommands != null)
                parsedImageUrls.AddRange(imageCommands.Select(imageCommand => ParseImageUrl(videoFormat, imageCommand)));
        }

        ImageCommand ParseImageUrl(VideoFormats e, string o)
        {
            var result = new ImageCommand(o, e);

            result.SupportingModels.Add(ipCameraModel.ModelName);

            return result;
        }
    }
}
