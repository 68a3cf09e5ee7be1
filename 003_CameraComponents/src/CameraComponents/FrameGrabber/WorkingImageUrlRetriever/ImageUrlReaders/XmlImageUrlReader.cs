/*
 * Turns a camera model's XML command data into a list of frame-grabbing URL commands for given
 * capture settings. The public ReadImageUrls(settings) uses the settings' camera number and
 * resolution to choose which overload to run: camera number plus resolution, camera number alone,
 * or resolution alone. The last two overloads return null for models with a channel or dimension
 * command. Otherwise each overload tries H264, Mpeg4_ASP, Mjpeg and JPEG in that order, fills the
 * [CAMERA_ID] and [DIMENSION] placeholders of the model's templates through lookup tables, and
 * tags each command with the model name. The overloads store the resolution and camera number in
 * fields that their helpers read, so helpers only see the values of the latest overload call. The
 * model's default commands are appended afterwards, and GetUrlForSettingVideoDimension separately
 * builds a full configuration URL for models with a dimension command.
 */
namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlReaders {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using IpCameraXmlReader;

    public class XmlImageUrlReader {
        #region Data Members

        /// <summary>
        /// Model data read from the camera XML; every template, lookup table and the model name
        /// used below come from here.
        /// </summary>
        private readonly IpCameraXmlData ipCameraXmlData;
        /// <summary>
        /// Set by the public ReadImageUrls overloads before their helpers run. The helpers read
        /// these fields rather than parameters, so a new call on the same instance replaces the
        /// values an earlier call was using.
        /// </summary>
        private string resolution;
        private int cameraNumber;

        #endregion

        #region Constructions

        public XmlImageUrlReader(IpCameraXmlData ipCameraXmlData) {
            this.ipCameraXmlData = ipCameraXmlData;
        }

        #endregion

        #region Public Methods
        
        #region NEW

        /// <summary>
        /// Reads all image urls according the given capture settings.
        /// </summary>
        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraCaptureSettings captureSettings) {
            // Commands from the settings-specific overloads are added first, then the special case
            // or the defaults below, so specific commands come before generic ones.
            var urls = new List<ImageCommand>();

            // Below are the ultimate combinations of reading urls.
            //
            // 1. captureSettings.CameraNumber != null && captureSettings.VideoResolution != null
            // 2. captureSettings.CameraNumber != null && captureSettings.VideoResolution == null
            // 3. captureSettings.CameraNumber == null && captureSettings.VideoResolution != null
            // 
            if (needCameraNumber(captureSettings) && needResolution(captureSettings)) {
                // int.Parse throws FormatException for a non-numeric camera number; "-1" and "-2"
                // never reach here because needCameraNumber filters them out.
                int cameraNumber = int.Parse(captureSettings.CameraNumber);
                // A resolution of 640 by 480 becomes the key "640x480", used to look up the
                // model's dimension value.
                string resolution = formatResolution(captureSettings.VideoResolution);
                // The combined overload never returns null, so no null check is needed here.
                var nextUrls = ReadImageUrls(cameraNumber, resolution);
                urls.AddRange(nextUrls);
            } else {
                // At most one of these two branches runs, since the case where both are needed is
                // handled above; the null checks cover the overloads that return null for models
                // with a channel or dimension command.
                if (needCameraNumber(captureSettings)) {
                    int cameraNumber = int.Parse(captureSettings.CameraNumber);
                    var nextUrls = ReadImageUrls(cameraNumber);
                    if (nextUrls != null)
                        urls.AddRange(nextUrls);
                }

                if (needResolution(captureSettings)) {
                    string resolution = formatResolution(captureSettings.VideoResolution);
                    var nextUrls = ReadImageUrls(resolution);
                    if (nextUrls != null)
                        urls.AddRange(nextUrls);
                }
            }

            // Settings matching this one fixed address and brand name get a single fixed MJPEG
            // command and skip the model's default commands.
            if (string.Equals(captureSettings.IPAddress, "192.168.10.58") && string.Equals(captureSettings.BrandName, "China")) {
                urls.Add(new ImageCommand("video.cgi?resolution=new&action=nextframe&subformat=0&[DEVICE_ID]&[TIMESTAMP]", VideoFormats.Mjpeg));

                return urls;
            } else {
                // Default commands for the four formats, in the same order as the specific ones,
                // appended after them.
                urls.AddRange(ReadRemainingFormats(VideoFormats.H264));
                urls.AddRange(ReadRemainingFormats(VideoFormats.Mpeg4_ASP));
                urls.AddRange(ReadRemainingFormats(VideoFormats.Mjpeg));
                urls.AddRange(ReadRemainingFormats(VideoFormats.JPEG));
                return urls;
            }
        }

        /// <summary>
        /// Null stays null; otherwise width and height are joined by "x", e.g. Size(1280, 720)
        /// gives "1280x720".
        /// </summary>
        private static string formatResolution(Size? resolution) {
            return resolution == null
                ? null
                : string.Format("{0}x{1}", resolution.Value.Width, resolution.Value.Height);
        }

        /// <summary>
        /// A missing or empty camera number, or one of the values "-1" and "-2", means no specific
        /// camera is requested.
        /// </summary>
        private static bool needCameraNumber(IIPCameraCaptureSettings captureSettings) {
            if (string.IsNullOrEmpty(captureSettings.CameraNumber))
                return false;
            return !isValidCameraNumber(captureSettings.CameraNumber);
        }

        private static bool isValidCameraNumber(string cameraNumber) {
            // Exact string comparison, so a value such as " -1" does not match and goes on to
            // int.Parse.
            return cameraNumber.Equals("-1") || cameraNumber.Equals("-2");
        }

        private static bool needResolution(IIPCameraCaptureSettings captureSettings) {
            return captureSettings.VideoResolution != null;
        }

        /// <summary>
        /// Every default command for the format becomes an ImageCommand tagged with the model name;
        /// a null list in the model data yields an empty result.
        /// </summary>
        private IEnumerable<ImageCommand> ReadRemainingFormats(VideoFormats videoFormat) {
            var urls = new List<ImageCommand>();

            var nextUrls = anchorRemainingFormats(videoFormat);
            if (nextUrls != null)
                urls.AddRange(nextUrls.Select(imageCommand => getImageCommand(videoFormat, imageCommand)));

            return urls;
        }

        private ImageCommand getImageCommand(VideoFormats videoFormat, string url) {
            var imageCommand = new ImageCommand(url, videoFormat);
            // Each command records the model it came from through SupportingModels.
            imageCommand.SupportingModels.Add(ipCameraXmlData.ModelName);
            return imageCommand;
        }

        private List<string> anchorRemainingFormats(VideoFormats videoFormat) {
            // Any format other than JPEG, Mjpeg and Mpeg4_ASP falls through to the H264 defaults;
            // the three other format switches below follow the same rule.
            switch (videoFormat) {
                case VideoFormats.JPEG:
                    return ipCameraXmlData.JpegDefaultCmd;
                case VideoFormats.Mjpeg:
                    return ipCameraXmlData.MjpegDefaultCmd;
                case VideoFormats.Mpeg4_ASP:
                    return ipCameraXmlData.Mpeg4DefaultCmd;
                }

            return ipCameraXmlData.H264DefaultCmd;
        }
        #endregion

        #region OLD

        public IEnumerable<ImageCommand> ReadImageUrls(string resolution) {
            List<ImageCommand> urls = new List<ImageCommand>();

            // Stored for readUsingWithCustomDimension, which reads the field rather than a
            // parameter.
            this.resolution = resolution;

            // If the model has its own dimension command...
            bool dimensionSupported = ipCameraXmlData.DimensionCmd != null;
            // Models with their own dimension command get null here and no URLs;
            // GetUrlForSettingVideoDimension is the method that serves such models.
            if (dimensionSupported)
                return null;

            urls.AddRange(readUsingWithCustomDimension(VideoFormats.H264));
            urls.AddRange(readUsingWithCustomDimension(VideoFormats.Mpeg4_ASP));
            urls.AddRange(readUsingWithCustomDimension(VideoFormats.Mjpeg));
            urls.AddRange(readUsingWithCustomDimension(VideoFormats.JPEG));

            return urls;
        }

        private IEnumerable<ImageCommand> readUsingWithCustomDimension(VideoFormats videoFormat) {
            var list = new List<ImageCommand>();

            // A null command, from a missing template, leaves the list empty, so this format
            // contributes nothing.
            string command = getCommandWithDimension(videoFormat, resolution);
            if (command != null)
                list.Add(getImageCommand(videoFormat, command));

            return list;
        }

        private string getCommandWithDimension(VideoFormats videoFormat, string resolution) {
            // When the model lists camera numbers, the resolution-only URL comes from the
            // WithCustomDimension template, otherwise from the plain custom template. In both
            // cases [DIMENSION] gets the model's value for the resolution key; a key not listed
            // yields null, and String.Replace with null removes the placeholder.
            ICollection<string> cameraNumbers = ipCameraXmlData.SupportedCameraNumbers == null
                ? null
                : ipCameraXmlData.SupportedCameraNumbers.Keys;
            if (cameraNumbers != null && cameraNumbers.Count > 0) {
                string urlFormat = getCustomDimensionUrlFormat(videoFormat);
                if (urlFormat != null) {
                    return urlFormat.Replace("[DIMENSION]", getDimensionValue(resolution));
                }
                return null;
            }

            string customCmd = getCustomCommand(videoFormat);
            if (customCmd != null)
                return customCmd.Replace("[DIMENSION]", getDimensionValue(resolution));
            return null;
        }

        private string getCustomDimensionUrlFormat(VideoFormats videoFormat) {
            switch (videoFormat) {
                case VideoFormats.JPEG:
                    return ipCameraXmlData.JpegWithCustomDimensionCmd;
                case VideoFormats.Mjpeg:
                    return ipCameraXmlData.MjpegWithCustomDimensionCmd;
                case VideoFormats.Mpeg4_ASP:
                    return ipCameraXmlData.Mpeg4WithCustomDimensionCmd;
            }

            return ipCameraXmlData.H264WithCustomDimensionCmd;
        }

        /// <summary>
        /// Null when the model lists no dimensions or not this one; throws if resolution is null.
        /// </summary>
        private string getDimensionValue(string resolution) {
            string dimension;
            return ipCameraXmlData.SupportedDimensions != null && ipCameraXmlData.SupportedDimensions.TryGetValue(resolution, out dimension)
                ? dimension
                : null;
        }

        private string getCustomCommand(VideoFormats videoFormat) {
            switch (videoFormat) {
                case VideoFormats.JPEG:
                    return ipCameraXmlData.JpegCustomCmd;
                case VideoFormats.Mjpeg:
                    return ipCameraXmlData.MjpegCustomCmd;
                case VideoFormats.Mpeg4_ASP:
                    return ipCameraXmlData.Mpeg4CustomCmd;
            }

            return ipCameraXmlData.H264CustomCmd;
        }

        #endregion
        #region With Custom CamID

        public IEnumerable<ImageCommand> ReadImageUrls(int cameraNumber) {
            // If the model has a channel concept...
            bool channelSupported = ipCameraXmlData.ChannelCmd != null;
            // Models with a channel command get null, which the settings-based caller skips.
            if (channelSupported)
                return null;

            List<ImageCommand> urls = new List<ImageCommand>();

            // Stored for readUsingWithCustomCamId, which reads the field rather than a parameter.
            this.cameraNumber = cameraNumber;

            urls.AddRange(readUsingWithCustomCamId(VideoFormats.H264));
            urls.AddRange(readUsingWithCustomCamId(VideoFormats.Mpeg4_ASP));
            urls.AddRange(readUsingWithCustomCamId(VideoFormats.Mjpeg));
            urls.AddRange(readUsingWithCustomCamId(VideoFormats.JPEG));

            return urls;
        }

        private IEnumerable<ImageCommand> readUsingWithCustomCamId(VideoFormats videoFormat) {
            var list = new List<ImageCommand>();

            // Invariant culture keeps the lookup key independent of the current culture's number
            // formatting.
            var command = getCommandWithCameraId(videoFormat, cameraNumber.ToString(CultureInfo.InvariantCulture));
            if (command != null)
                list.Add(getImageCommand(videoFormat, command));

            return list;
        }

        private string getCommandWithCameraId(VideoFormats videoFormat, string id) {
            // An unknown camera number gives a null id, and no command is built for it.
            string cameraId = getCameraIdValue(id);
            if (cameraId == null)
                return null;

            // Mirrors getCommandWithDimension: if the model also lists dimensions, the
            // WithCustomCameraId template is used, otherwise the plain custom template, and
            // [CAMERA_ID] is replaced by the looked-up id.
            ICollection<string> dimensions = ipCameraXmlData.SupportedDimensions == null
                ? null
                : ipCameraXmlData.SupportedDimensions.Keys;
            if (dimensions != null && dimensions.Count > 0) {
                string command = getCustomCameraIdCommand(videoFormat);
                if (command != null) {
                    return command.Replace("[CAMERA_ID]", cameraId);
                }
                return null;
            }

            string customCmd = getCustomCommand(videoFormat);
            if (customCmd != null)
                return customCmd.Replace("[CAMERA_ID]", cameraId);
            return null;
        }

        private string getCustomCameraIdCommand(VideoFormats videoFormat) {
            switch (videoFormat) {
                case VideoFormats.JPEG:
                    return ipCameraXmlData.JpegWithCustomCameraIdCmd;
                case VideoFormats.Mjpeg:
                    return ipCameraXmlData.MjpegWithCustomCameraIdCmd;
                case VideoFormats.Mpeg4_ASP:
                    return ipCameraXmlData.Mpeg4WithCustomCameraIdCmd;
            }

            return ipCameraXmlData.H264WithCustomCameraIdCmd;
        }

        /// <summary>
        /// Keys are invariant-culture strings of the camera number, e.g. 2 becomes "2". Null when
        /// the model lists no camera numbers or not this one.
        /// </summary>
        private string getCameraIdValue(string idKey) {
            string id;
            return ipCameraXmlData.SupportedCameraNumbers != null && ipCameraXmlData.SupportedCameraNumbers.TryGetValue(idKey, out id)
                ? id
                : null;
        }
        #endregion
        #region With Custom CamID and Dimension

        public IEnumerable<ImageCommand> ReadImageUrls(int cameraNumber, string resolution) {
            // Both fields must be set before the helpers run, because
            // readUsingWithCustomCamIdAndDimension reads them. Unlike the single-value overloads,
            // this one never returns null and does not check ChannelCmd or DimensionCmd.
            this.resolution = resolution;
            this.cameraNumber = cameraNumber;

            List<ImageCommand> urls = new List<ImageCommand>();

            urls.AddRange(readUsingWithCustomCamIdAndDimension(VideoFormats.H264));
            urls.AddRange(readUsingWithCustomCamIdAndDimension(VideoFormats.Mpeg4_ASP));
            urls.AddRange(readUsingWithCustomCamIdAndDimension(VideoFormats.Mjpeg));
            urls.AddRange(readUsingWithCustomCamIdAndDimension(VideoFormats.JPEG));

            return urls;
        }

        private IEnumerable<ImageCommand> readUsingWithCustomCamIdAndDimension(VideoFormats videoFormat) {
            var list = new List<ImageCommand>();

            string id = cameraNumber.ToString(CultureInfo.InvariantCulture);

            string command = getCommand(videoFormat, id, resolution);
            if (command != null)
                list.Add(getImageCommand(videoFormat, command));

            return list;
        }

        /// <summary>
        /// Both placeholders are filled in one template; an unknown camera number gives no
        /// command, and an unknown resolution removes the [DIMENSION] placeholder as in
        /// getCommandWithDimension.
        /// </summary>
        private string getCommand(VideoFormats videoFormat, string id, string resolution) {
            // Only the plain custom template is used here, whichever lookup tables the model
            // lists.
            string command = getCustomCommand(videoFormat);
            string cameraId = getCameraIdValue(id);
            if (command != null && cameraId != null)
                return command
                    .Replace("[CAMERA_ID]", cameraId)
                    .Replace("[DIMENSION]", getDimensionValue(resolution));
            return null;
        }

        public string GetUrlForSettingVideoDimension(IIPCameraCaptureSettings captureSettings) {
            // If the camera doesn't have any support to resolution then...
            if (ipCameraXmlData.DimensionCmd == null)
                return null;

            string webUrl = "http://" + captureSettings.IPAddress + ":" + captureSettings.HttpPort;
            string resolutionKey = formatResolution(captureSettings.VideoResolution);
            // A resolution the model does not list gives null, and Replace then drops [DIMENSION]
            // from the command.
            string dimensionValue = getDimensionValue(resolutionKey);
            string videoDimensionCmd = ipCameraXmlData.DimensionCmd.Replace("[DIMENSION]", dimensionValue);
            string configCommand = webUrl + videoDimensionCmd;
            return replaceParams(captureSettings, configCommand);
        }

        #endregion

        #endregion

        #region Auxiliary

        /// <summary>
        /// [PASSWORD] is filled only when [USERNAME] is also present, so a URL with only a password
        /// placeholder comes back unchanged. Null credentials remove their placeholders, since
        /// String.Replace with a null new value deletes the match.
        /// </summary>
        private static string replaceParams(IIPCameraCaptureSettings config, string imageUrl) {
            if (imageUrl.Contains("[USERNAME]"))
                return imageUrl.Contains("[PASSWORD]")
                    ? imageUrl
                        .Replace("[USERNAME]", config.UserName)
                        .Replace("[PASSWORD]", config.Password)
                    : imageUrl.Replace("[USERNAME]", config.UserName);
            return imageUrl;
        }

        #endregion
    }
}
