using System.Collections.Generic;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraComponents.FrameGrabber
{
    public partial class CgiImageUrlSource
    {
        /// <summary>
        /// The commands the camera's model lists in the catalogue.
        /// </summary>
        private IEnumerable<ImageCommand> GetImageUrlsFromDefaultReader(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            var model = Camera.Settings2.IPCameraModels.Factory.Instance.CreateIPCameraModel(ipCameraCaptureSettings.BrandName, ipCameraCaptureSettings.ModelName);
            return _defaultImageUrlReader.ReadImageUrls(model);
        }

        /// <summary>
        /// Nothing is held between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
