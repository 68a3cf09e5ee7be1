using Camera.Settings2;

namespace CameraComponents.FrameGrabber
{
    public partial class CompositeImageUrlSource2
    {
        /// <summary>
        /// The source for the model now set in the settings, chosen by whether the catalogue gives
        /// the model a parameter page.
        /// </summary>
        private IImageUrlSource GetImageUrlSource(IIPCameraCaptureSettings captureSettings)
        {
            var model = _cameraModelReader.GetModel(captureSettings.BrandName, captureSettings.ModelName);
            return _imageUrlSourceFactory.CreateImageUrlSource(captureSettings.BrandName, captureSettings.ModelName, model.StreamInfoRetrievalCmd);
        }

        /// <summary>
        /// Nothing is held between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
