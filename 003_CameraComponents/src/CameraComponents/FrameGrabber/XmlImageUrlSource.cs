/*
 * Builds a list of image commands from IP camera capture settings, picking readers by whether the
 * settings use a non-default camera number, a custom resolution, or both. When both apply, only
 * the combined camera-number-and-resolution command is added; otherwise each custom case adds its
 * own commands. The default command is appended after any custom ones.
 */
using System.Collections.Generic;
using System.Drawing;
using Camera.ComponentContracts;
using Camera.Settings2;
using CameraComponents.FrameGrabber.ImageUrlReaders;

namespace CameraComponents.FrameGrabber
{
    public partial class XmlImageUrlSource : IImageUrlSource, System.IDisposable
    {
        /// <summary>
        /// Each reader serves one combination of camera number and resolution, matching the
        /// branches in GetImageUrls.
        /// </summary>
        private readonly IDefaultImageUrlReader _defaultImageUrlReader;
        private readonly ICustomResolutionImageUrlReader _customResolutionImageUrlReader;
        private readonly ICustomCameraNumberImageUrlReader _customCameraNumberImageUrlReader;
        private readonly ICustomCameraNumberAndResolutionImageUrlReader _customCameraNumberAndResolutionImageUrlReader;

        public XmlImageUrlSource(IDefaultImageUrlReader defaultImageUrlReader,
            ICustomResolutionImageUrlReader customResolutionImageUrlReader,
            ICustomCameraNumberImageUrlReader customCameraNumberImageUrlReader,
            ICustomCameraNumberAndResolutionImageUrlReader customCameraNumberAndResolutionImageUrlReader)
        {
            _defaultImageUrlReader = defaultImageUrlReader;
            _customResolutionImageUrlReader = customResolutionImageUrlReader;
            _customCameraNumberImageUrlReader = customCameraNumberImageUrlReader;
            _customCameraNumberAndResolutionImageUrlReader = customCameraNumberAndResolutionImageUrlReader;
        }

        public IEnumerable<ImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            var imageCommands = new List<ImageCommand>();
            // Settings with camera number "2" and a 640x480 resolution take this branch and skip
            // the separate camera-number and resolution commands, provided "2" is not one of the
            // two default constants.
            if (IsUsingCustomCameraNumber(ipCameraCaptureSettings) && UsingCustomResolution(ipCameraCaptureSettings))
            {
                GetCustomCameraNumberAndResolutionImageCommand(imageCommands, ipCameraCaptureSettings);
            }
            else
            {
                if (IsUsingCustomCameraNumber(ipCameraCaptureSettings)) GetCustomCameraNumberImageCommands(imageCommands, ipCameraCaptureSettings);
                if (UsingCustomResolution(ipCameraCaptureSettings)) GetCustomResolutionImageCommands(imageCommands, ipCameraCaptureSettings);
            }
            // Runs in every case, so custom commands always come before the default one.
            GetDefaultImageCommand(imageCommands, ipCameraCaptureSettings);
            return imageCommands;
        }

        private static bool IsUsingCustomCameraNumber(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // A null or empty number counts as default, which also keeps Equals below from being
            // called on null.
            if (string.IsNullOrEmpty(ipCameraCaptureSettings.CameraNumber)) return false;
            return !IsDefaultCameraNumber(ipCameraCaptureSettings.CameraNumber);
        }

        private static bool IsDefaultCameraNumber(string settingsCameraNumber)
        {
            // Matching is ordinal and case-sensitive, and both the standard and timelapse defaults
            // count as default.
            return settingsCameraNumber.Equals(IpCameraCaptureSettings.DEFAULT_CAMERA_NUMBER) ||
                   settingsCameraNumber.Equals(IpCameraCaptureSettings.DEFAULT_CAMERA_NUMBER_TIMELAPSE);
        }

        private static string GetResolutionString(System.Drawing.Size? captureSettingsVideoResolution)
        {
            // A 640x480 size gives "640x480"; no size gives null.
            return captureSettingsVideoResolution.HasValue
                ? string.Format("{0}x{1}", captureSettingsVideoResolution.Value.Width,
                    captureSettingsVideoResolution.Value.Height)
                : null;
        }

        private static bool UsingCustomResolution(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // Any set resolution counts as custom, whatever its value.
            return ipCameraCaptureSettings.VideoResolution != null;
        }
    }
}
