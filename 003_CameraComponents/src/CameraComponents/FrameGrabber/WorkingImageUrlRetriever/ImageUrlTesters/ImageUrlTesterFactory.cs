namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters
{
    using System.Runtime.CompilerServices;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using RtspBasedImageUrlTester;

    public class ImageUrlTesterFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IImageUrlTester CreateHttpBasedImageUrlTester(string brandName, string modelName, VideoFormats videoFormat)
        {
            return new HttpBasedImageUrlTester(brandName, modelName, videoFormat);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IImageUrlTester CreateRtspBasedImageUrlTester()
        {
            return new RtspUrlTester();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IImageUrlTester CreateImageUrlTester(ImageCommand imageCommand, string brandName, string modelName)
        {
            return imageCommand.IsHttpBasedImageUrl()
                ? CreateHttpBasedImageUrlTester(brandName, modelName, imageCommand.VideoFormat)
                : (imageCommand.IsRtspBasedImageUrl() ? CreateRtspBasedImageUrlTester() : null);
        }
    }
}
