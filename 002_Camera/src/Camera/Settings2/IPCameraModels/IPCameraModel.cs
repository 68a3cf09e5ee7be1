/*
 * Wraps one IIPCameraModelData record, answers which features a camera model supports, and builds
 * request commands from the record's templates. Each capability flag comes from whether a template
 * field is null, and each per-format lookup switches on one VideoFormats value, with the H.264
 * field taking every other value. The command builders first pick a template. They then fill it
 * with values looked up by key in the SupportedCameraNumbers and SupportedDimensions tables,
 * replacing Properties.AxuUaE3mMdznsbGWV2.OBywCwLU6n and Properties.AxuUaE3mMdznsbGWV2.btOoAlTny9.
 * The class has no state apart from the data reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Camera.ComponentContracts;

namespace Camera.Settings2.IPCameraModels
{
    [Serializable]
    internal sealed class IPCameraModel : IIPCameraModel
    {
        /// <summary>
        /// This is the only state. Every property and method reads its templates and lookup tables
        /// through this field.
        /// </summary>
        private readonly IIPCameraModelData _ipCameraModelData;

        /// <summary>
        /// Keeps the given reference without checking it, so a null argument only fails when a
        /// member is first used.
        /// </summary>
        internal IPCameraModel(IIPCameraModelData ipCameraModelData)
        {
            _ipCameraModelData = ipCameraModelData;
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method is a simple list retriever.")]
        private IList<string> RetrieveZoomCmd(ZoomDirection zoomMode)
        {
            // Only the two named directions map to a list. Any other value gives null, which the
            // public GetZoomCmds overload returns as is.
            switch (zoomMode)
            {
                case ZoomDirection.ZoomIn:
                    return _ipCameraModelData.ZoomInCmds;
                case ZoomDirection.ZoomOut:
                    return _ipCameraModelData.ZoomOutCmds;
                default:
                    return null;
            }
        }

        private static IEnumerable<string> ReplaceCameraNumberInMovementCmds(IEnumerable<string> movementCmds, string cameraNumberValue)
        {
            // ToList builds a new list, so the substitution below rewrites the copies and leaves
            // the lists held by the model data unchanged.
            List<string> commands = movementCmds.ToList();

            // Every occurrence of the camera-number placeholder in each command is replaced, so a
            // command that holds it twice gets the value twice.
            for (int i = 0; i < commands.Count; i++)
                commands[i] = commands[i].Replace(Properties.AxuUaE3mMdznsbGWV2.OBywCwLU6n, cameraNumberValue.ToString(CultureInfo.InvariantCulture));

            return commands;
        }

        private string GetCustomCameraIdCmd(VideoFormats videoFormat)
        {
            // Any format other than Jpeg, Mjpeg and Mpeg4, including Unknown or a combination of
            // flags, falls through to the H.264 template.
            switch (videoFormat)
            {
                case VideoFormats.Jpeg:
                    return _ipCameraModelData.JpegWithCustomCameraIdCmd;
                case VideoFormats.Mjpeg:
                    return _ipCameraModelData.MjpegWithCustomCameraIdCmd;
                case VideoFormats.Mpeg4:
                    return _ipCameraModelData.Mpeg4WithCustomCameraIdCmd;
                default:
                    return _ipCameraModelData.H264WithCustomCameraIdCmd;
            }
        }

        private string GetCameraNumberValue(string cameraNumber)
        {
            string cameraNumberValue;
            // A camera number missing from the table gives null instead of an exception;
            // ReplaceCameraNumber turns that null into no command at all.
            if (!_ipCameraModelData.SupportedCameraNumbers.TryGetValue(cameraNumber, out cameraNumberValue))
            {
                return null;
            }

            return cameraNumberValue;
        }

        /// <summary>
        /// Puts the camera number's value into the command; a camera number that is not listed
        /// gives no command.
        /// </summary>
        private string ReplaceCameraNumber(string cmd, string cameraNumber)
        {
            string cameraNumberValue = GetCameraNumberValue(cameraNumber);
            // The stored value is inserted as it is: if key "Camera 2" maps to "2", every
            // placeholder becomes "2".
            return cameraNumberValue == null ? null : cmd.Replace(Properties.AxuUaE3mMdznsbGWV2.OBywCwLU6n,
                cameraNumberValue);
        }

        private string GetCustomCmd(VideoFormats videoFormat)
        {
            switch (videoFormat)
            {
                case VideoFormats.Jpeg:
                    return _ipCameraModelData.JpegCustomCmd;
                case VideoFormats.Mjpeg:
                    return _ipCameraModelData.MjpegCustomCmd;
                case VideoFormats.Mpeg4:
                    return _ipCameraModelData.Mpeg4CustomCmd;
                default:
                    return _ipCameraModelData.H264CustomCmd;
            }
        }

        private string GetDimensionValue(string dimension)
        {
            string dimensionValue;
            // An unlisted dimension gives null. Callers pass that null to string.Replace, which
            // then deletes the placeholder instead of inserting a value.
            if (!_ipCameraModelData.SupportedDimensions.TryGetValue(dimension, out dimensionValue))
            {
                return null;
            }

            return dimensionValue;
        }

        private string GetCustomDimensionCmd(VideoFormats videoFormat)
        {
            switch (videoFormat)
            {
                case VideoFormats.Jpeg:
                    return _ipCameraModelData.JpegWithCustomDimensionCmd;
                case VideoFormats.Mjpeg:
                    return _ipCameraModelData.MjpegWithCustomDimensionCmd;
                case VideoFormats.Mpeg4:
                    return _ipCameraModelData.Mpeg4WithCustomDimensionCmd;
                default:
                    return _ipCameraModelData.H264WithCustomDimensionCmd;
            }
        }

        #region IIPCameraModel Members

        public string BrandName
        {
            get { return _ipCameraModelData.BrandName; }
        }

        public string ModelName
        {
            get { return _ipCameraModelData.ModelName; }
        }

        public IEnumerable<string> DeprecatedNames
        {
            get { return _ipCameraModelData.DeprecatedNames; }
        }

        public IEnumerable<string> Dimensions
        {
            get
            {
                // Gives null when the model has no dimension table, so callers must check before
                // enumerating; an empty table gives an empty key collection.
                if (_ipCameraModelData.SupportedDimensions == null)
                {
                    return null;
                }

                return _ipCameraModelData.SupportedDimensions.Keys;
            }
        }

        public string DimensionCmd
        {
            get { return _ipCameraModelData.DimensionCmd; }
        }

        public bool IsVideoServer
        {
            // A model counts as a video server whenever it has a camera-number table at all, even
            // an empty one.
            get { return (_ipCameraModelData.SupportedCameraNumbers != null); }
        }

        public bool PreventCaching
        {
            get { return _ipCameraModelData.PreventCaching; }
        }

        public Dictionary<string, string> SupportedCameraNumbers
        {
            get { return _ipCameraModelData.SupportedCameraNumbers; }
        }

        public string ChannelCmd
        {
            get { return _ipCameraModelData.ChannelCmd; }
        }

        /// <summary>
        /// These Has flags test only for a non-null template, so an empty string still counts as
        /// present.
        /// </summary>
        public bool HasChannelCmd
        {
            get { return (_ipCameraModelData.ChannelCmd != null); }
        }

        public bool HasSetResolutionUrl
        {
            get { return (_ipCameraModelData.DimensionCmd != null); }
        }

        public bool HasHomeCmd
        {
            get { return (_ipCameraModelData.HomeCmds != null); }
        }

        public bool HasPanSupport
        {
            // Either direction alone is enough to report support, so one of the two lists can
            // still be null when this is true.
            get { return ((_ipCameraModelData.PanLeftCmds != null) || (_ipCameraModelData.PanRightCmds != null)); }
        }

        public string StopPanTiltCmd
        {
            get { return _ipCameraModelData.StopPanTiltCmd; }
        }

        public bool HasTiltSupport
        {
            get { return ((_ipCameraModelData.TiltUpCmds != null) || (_ipCameraModelData.TiltDownCmds != null)); }
        }

        public bool HasZoomSupport
        {
            // True when only one zoom direction exists, so GetZoomCmds can pass this check and
            // still return null for the other direction.
            get { return ((_ipCameraModelData.ZoomInCmds != null) || (_ipCameraModelData.ZoomOutCmds != null)); }
        }

        public bool HasDiagonalCommandSupport
        {
            get
            {
                return _ipCameraModelData.MoveUpRightCmds != null || _ipCameraModelData.MoveUpLeftCmds != null ||
                    _ipCameraModelData.MoveDownLeftCmds != null || _ipCameraModelData.MoveDownRightCmds != null;
            }
        }

        public VideoFormats SupportedVideoFormats
        {
            get
            {
                // Starts from Unknown and ORs in one flag for each format that has a default
                // command list. A model with only Mjpeg and H264 lists gives Mjpeg | H264.
                VideoFormats videoFormats = VideoFormats.Unknown;

                if (_ipCameraModelData.MjpegDefaultCmd != null)
                {
                    videoFormats |= VideoFormats.Mjpeg;
                }

                if (_ipCameraModelData.JpegDefaultCmd != null)
                {
                    videoFormats |= VideoFormats.Jpeg;
                }

                if (_ipCameraModelData.Mpeg4DefaultCmd != null)
                {
                    videoFormats |= VideoFormats.Mpeg4;
                }

                if (_ipCameraModelData.H264DefaultCmd != null)
                {
                    videoFormats |= VideoFormats.H264;
                }

                return videoFormats;
            }
        }

        public IDictionary<string, string> SupportedDimensions
        {
            get { return _ipCameraModelData.SupportedDimensions; }
        }

        public string StreamInfoRetrievalCmd
        {
            get { return _ipCameraModelData.StreamInfoRetrievalCmd; }
        }

        public bool HasCustomCameraCmd(VideoFormats videoFormat)
        {
            // Unlike the Get methods, these checks treat an empty template as missing. Any value
            // other than the four single formats, such as a combination of flags, gives false.
            switch (videoFormat)
            {
                case VideoFormats.Mjpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.MjpegWithCustomCameraIdCmd);
                case VideoFormats.Jpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.JpegWithCustomCameraIdCmd);
                case VideoFormats.Mpeg4:
                    return !String.IsNullOrEmpty(_ipCameraModelData.Mpeg4WithCustomCameraIdCmd);
                case VideoFormats.H264:
                    return !String.IsNullOrEmpty(_ipCameraModelData.H264WithCustomCameraIdCmd);
                default:
                    return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method is a simple property check.")]
        public bool HasCustomCmd(VideoFormats videoFormat)
        {
            // Same rules as HasCustomCameraCmd, applied to the plain custom templates.
            switch (videoFormat)
            {
                case VideoFormats.Mjpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.MjpegCustomCmd);
                case VideoFormats.Jpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.JpegCustomCmd);
                case VideoFormats.Mpeg4:
                    return !String.IsNullOrEmpty(_ipCameraModelData.Mpeg4CustomCmd);
                case VideoFormats.H264:
                    return !String.IsNullOrEmpty(_ipCameraModelData.H264CustomCmd);
                default:
                    return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method is a simple property check.")]
        public bool HasCustomDimensionCmd(VideoFormats videoFormat)
        {
            // Same rules again, applied to the custom-dimension templates.
            switch (videoFormat)
            {
                case VideoFormats.Mjpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.MjpegWithCustomDimensionCmd);
                case VideoFormats.Jpeg:
                    return !String.IsNullOrEmpty(_ipCameraModelData.JpegWithCustomDimensionCmd);
                case VideoFormats.Mpeg4:
                    return !String.IsNullOrEmpty(_ipCameraModelData.Mpeg4WithCustomDimensionCmd);
                case VideoFormats.H264:
                    return !String.IsNullOrEmpty(_ipCameraModelData.H264WithCustomDimensionCmd);
                default:
                    return false;
            }
        }

        public List<string> GetDefaultImageCommands(VideoFormats videoFormat)
        {
            // Any other value, including Unknown or a combination of flags, returns the H.264
            // list, which may itself be null.
            switch (videoFormat)
            {
                case VideoFormats.Jpeg:
                    return _ipCameraModelData.JpegDefaultCmd;
                case VideoFormats.Mjpeg:
                    return _ipCameraModelData.MjpegDefaultCmd;
                case VideoFormats.Mpeg4:
                    return _ipCameraModelData.Mpeg4DefaultCmd;
                default:
                    return _ipCameraModelData.H264DefaultCmd;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method will always have a complexity of 5.")]
        public string GetCustomCameraNumberImageCommand(VideoFormats videoFormat, string cameraNumber)
        {
            // The template depends on whether the model lists any dimension. If it lists one or
            // more, the camera-id template for the format is used; otherwise the plain custom
            // template is used. Either way the camera number is then filled in.
            if (Dimensions != null && Dimensions.Count() != 0)
            {
                string cmd = GetCustomCameraIdCmd(videoFormat);

                if (cmd == null)
                {
                    return null;
                }

                return ReplaceCameraNumber(cmd, cameraNumber);
            }
            else
            {
                string cmd = GetCustomCmd(videoFormat);

                if (cmd == null)
                {
                    return null;
                }

                return ReplaceCameraNumber(cmd, cameraNumber);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method will always have a complexity of five.")]
        public string GetCustomResolutionImageCommand(VideoFormats videoFormat, string resolution)
        {
            // Branches on camera numbers, not dimensions; both branches give null when the model
            // has no template for the format.
            if (SupportedCameraNumbers != null && SupportedCameraNumbers.Count != 0)
            {
                // The dimension template is filled only at the dimension placeholder here; the
                // camera number is not substituted.
                string cmd = GetCustomDimensionCmd(videoFormat);

                return cmd == null ? null : cmd.Replace(
                    Properties.AxuUaE3mMdznsbGWV2.btOoAlTny9, GetDimensionValue(resolution));
            }
            else
            {
                string cmd = GetCustomCmd(videoFormat);

                if (cmd == null)
                {
                    return null;
                }

                // An unlisted resolution passes null to Replace, which strips the placeholder, so
                // this branch never returns null once a template exists.
                return cmd.Replace(Properties.AxuUaE3mMdznsbGWV2.btOoAlTny9,
                    GetDimensionValue(resolution));
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method will always have a complexity of five.")]
        public string GetCustomCameraNumberAndResolutionImageUrl(VideoFormats videoFormat, string cameraNumber,
            string resolution)
        {
            // Camera number is substituted first, then resolution; an unlisted camera number gives
            // no command, and an unlisted resolution removes its placeholder.
            string cmd = GetCustomCmd(videoFormat);

            if (cmd == null)
            {
                return null;
            }

            string cmdWithCameraNumber = ReplaceCameraNumber(cmd, cameraNumber);
            return cmdWithCameraNumber == null ? null : cmdWithCameraNumber.Replace(Properties.AxuUaE3mMdznsbGWV2.btOoAlTny9,
                    GetDimensionValue(resolution));
        }

        public string GetChannelCmd(string cameraNumber)
        {
            // Gives null when the model has no channel template. Calling ToString on the looked-up
            // string returns that same string, so the culture argument changes nothing.
            return HasChannelCmd ? _ipCameraModelData.ChannelCmd.Replace(
                Properties.AxuUaE3mMdznsbGWV2.OBywCwLU6n,
                GetCameraNumberValue(cameraNumber).ToString(CultureInfo.InvariantCulture)) :
                null;
        }

        public string GetCustomDimensionCmd(string dimension)
        {
            // Without a DimensionCmd template there is nothing to fill, so null here means the
            // resolution cannot be set. An unlisted dimension only removes the placeholder.
            if (!HasSetResolutionUrl)
            {
                return null;
            }

            return _ipCameraModelData.DimensionCmd.Replace(Properties.AxuUaE3mMdznsbGWV2.btOoAlTny9,
                GetDimensionValue(dimension));
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "The method is a simple value retriever.")]
        public IEnumerable<string> GetMovementCmds(MovementDirection direction)
        {
            // Returns the stored commands for the direction with their placeholders unfilled. A
            // direction the model lacks gives null.
            switch (direction)
            {
                case MovementDirection.Left:
                    return _ipCameraModelData.PanLeftCmds;
                case MovementDirection.Right:
                    return _ipCameraModelData.PanRightCmds;
                case MovementDirection.Up:
                    return _ipCameraModelData.TiltUpCmds;
                case MovementDirection.Down:
                    return _ipCameraModelData.TiltDownCmds;
                case MovementDirection.Home:
                    return _ipCameraModelData.HomeCmds;
                case MovementDirection.UpLeft:
                    return _ipCameraModelData.MoveUpLeftCmds;
                case MovementDirection.UpRight:
                    return _ipCameraModelData.MoveUpRightCmds;
                case MovementDirection.DownLeft:
                    return _ipCameraModelData.MoveDownLeftCmds;
                case MovementDirection.DownRight:
                    return _ipCameraModelData.MoveDownRightCmds;
                default:
                    return null;
            }
        }

        public IEnumerable<string> GetMovementCmds(MovementDirection direction, string cameraNumber)
        {
            // Looks up the stored commands, then fills in the camera number on copies of them
            // through ReplaceCameraNumberInMovementCmds.
            IEnumerable<string> cmds = GetMovementCmds(direction);
            return ReplaceCameraNumberInMovementCmds(cmds, GetCameraNumberValue(cameraNumber));
        }

        public IList<string> GetZoomCmds(ZoomDirection zoomMode)
        {
            // Checks HasZoomSupport first; the stored list comes back with its camera-number
            // placeholder still unfilled.
            return HasZoomSupport ? RetrieveZoomCmd(zoomMode) : null;
        }

        public IEnumerable<string> GetZoomCmds(ZoomDirection zoomMode, string cameraNumber)
        {
            if (!HasZoomSupport)
            {
                return null;
            }

            // Copies the stored list so that filling in the camera number below leaves the model
            // data unchanged.
            IList<string> cmds = new List<string>(RetrieveZoomCmd(zoomMode));
            for (int i = 0; i < cmds.Count; i++)
                cmds[i] = cmds[i].Replace(Properties.AxuUaE3mMdznsbGWV2.OBywCwLU6n,
                    GetCameraNumberValue(cameraNumber).ToString(CultureInfo.InvariantCulture));

            return cmds;
        }

        #endregion
    }
}
