/*
 * Chooses an IImageUrlTester for a camera image command: either an HTTP tester bound to the brand,
 * model and video format, or an RTSP tester.
 */
namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters
{
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using RtspBasedImageUrlTester;

    public class ImageUrlTesterFactory
    {
        public IImageUrlTester CreateHttpBasedImageUrlTester(string brandName, string modelName, VideoFormats videoFormat)
        {
            return new HttpBasedImageUrlTester(brandName, modelName, videoFormat);
        }

        public IImageUrlTester CreateRtspBasedImageUrlTester()
        {
            return new RtspUrlTester();
        }

        public IImageUrlTester CreateImageUrlTester(ImageCommand imageCommand, string brandName, string modelName)
        {
            // HTTP is checked before RTSP, and a command that is neither yields null, which
            // callers must handle.
            return imageCommand.IsHttpBasedImageUrl()
                ? CreateHttpBasedImageUrlTester(brandName, modelName, imageCommand.VideoFormat)
                : (imageCommand.IsRtspBasedImageUrl() ? CreateRtspBasedImageUrlTester() : null);
        }
    }
}
