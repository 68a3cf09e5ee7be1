using System.Globalization;
using System.Net;
using Camera.Settings2;

namespace CameraComponents.FrameGrabber
{
    public partial class CgiParamsReader
    {
        /// <summary>
        /// A GET of the parameter page that the camera's model names in the catalogue, with the
        /// login when the camera asks for one.
        /// </summary>
        private static WebRequest GetWebRequest(IIPCameraCaptureSettings captureSettings)
        {
            var model = Camera.Settings2.IPCameraModels.Factory.Instance.CreateIPCameraModel(captureSettings.BrandName, captureSettings.ModelName);
            var webRequest = WebRequest.Create(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}",
                captureSettings.IPAddress, captureSettings.HttpPort, model.StreamInfoRetrievalCmd));
            webRequest.Timeout = 30000;
            if (captureSettings.IsAuthenticationRequired)
                webRequest.Credentials = new NetworkCredential(captureSettings.UserName, captureSettings.Password);
            return webRequest;
        }
    }
}
