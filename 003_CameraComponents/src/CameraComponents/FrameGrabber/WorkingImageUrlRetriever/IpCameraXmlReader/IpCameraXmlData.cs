namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader
{
    using System.Collections.Generic;

    /// <summary>
    /// (Brand, Model) -> (Camera url, admin all caps access, supported file format) pairs.
    /// </summary>
    public class IpCameraXmlData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IpCameraXmlData"/> class.
        /// </summary>
        public IpCameraXmlData()
        {
        }

        /// <summary>
        ///    Gets or sets the brand name that the camera company uses. e.g. Airlink.
        ///    Mainly to double check our brand entry or IP addr solves to us.
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// Gets or sets the model name of the camera. Mainly to
        /// double check our model entry with ip addr solves to us.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Gets or sets camera models which have the same name, but they are deprecated and the new model
        /// has its adaptive name such as 101->101B.
        /// </summary>
        public IEnumerable<string> DeprecatedNames { get; set; }

        /// <summary>
        /// Gets or sets camera model specific jpeg command string. If null, it means the camera does not
        /// support jpeg or it uses custom command defined in each camera's data fields.
        /// </summary>
        public string JpegCustomCmd { get; set; }

        /// <summary>
        /// Gets or sets default jpeg commands: IP, 80, username, password, without or with 0 camera id.
        /// </summary>
        public List<string> JpegDefaultCmd { get; set; }

        /// <summary>
        /// Gets or sets jpeg command: IP, 80, username, password, camera id.
        /// </summary>
        public string JpegWithCustomCameraIdCmd { get; set; }

        /// <summary>
        /// Gets or sets jpeg command: IP, 80, username, password, camera id, width, height.
        /// </summary>
        public string JpegWithCustomDimensionCmd { get; set; }

        /// <summary>
        /// Gets or sets camera model specific mjpeg command string. If null, it means the camera does not
        /// support jpeg or it uses custom command defined in each camera's data fields.
        /// </summary>
        public string MjpegCustomCmd { get; set; }

        /// <summary>
        /// Gets or sets default mjpeg commands: IP, 80, username, password, without or with 0 camera id.
        /// </summary>
        public List<string> MjpegDefaultCmd { get; set; }

        /// <summary>
        /// Gets or sets mjpeg command: IP, 80, username, password, camera id.
        /// </summary>
        public string MjpegWithCustomCameraIdCmd { get; set; }

        /// <summary>
        /// Gets or sets mjpeg command: IP, 80, username, password, camera id, width, height.
        /// </summary>
        public string MjpegWithCustomDimensionCmd { get; set; }

        /// <summary>
        /// Gets or sets camera model specific mpeg4 command string. If null, it means the camera does not
        /// support jpeg or it uses custom command defined in each camera's data fields.
        /// </summary>
        public string Mpeg4CustomCmd { get; set; }

        /// <summary>
        /// Gets or sets default mpeg4 commands: IP, 80, username, password, without or with 0 camera id.
        /// </summary>
        public List<string> Mpeg4DefaultCmd { get; set; }

        /// <summary>
        /// Gets or sets mpeg4 command: IP, 80, username, password, camera id.
        /// </summary>
        public string Mpeg4WithCustomCameraIdCmd { get; set; }

        /// <summary>
        /// Gets or sets mpeg4 command: IP, 80, username, password, camera id, width, height.
        /// </summary>
        public string Mpeg4WithCustomDimensionCmd { get; set; }

        /// <summary>
        /// Gets or sets camera model specific h264 command string. If null, it means the camera does not
        /// support jpeg or it uses custom command defined in each camera's data fields.
        /// </summary>
        public string H264CustomCmd { get; set; }

        /// <summary>
        /// Gets or sets default h264 commands: IP, 80, username, password, without or with 0 camera id.
        /// </summary>
        public List<string> H264DefaultCmd { get; set; }

        /// <summary>
        /// Gets or sets h264 command: IP, 80, username, password, camera id.
        /// </summary>
        public string H264WithCustomCameraIdCmd { get; set; }

        /// <summary>
        /// Gets or sets h264 command: IP, 80, username, password, camera id, width, height.
        /// </summary>
        public string H264WithCustomDimensionCmd { get; set; }

        /// <summary>
        /// Gets or sets command to stop pan and tilt. If null, it means the camera does not support
        /// pan and tilt.
        /// </summary>
        public string StopPanTiltCmd { get; set; }

        /// <summary>
        /// Gets or sets commands to pan left. Some camera needs to send two commands for this. Or three...
        /// </summary>
        public IList<string> PanLeftCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to pan right. Some camera needs to send two commands for this. Or three...
        /// </summary>
        public IList<string> PanRightCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to tilt up. Some camera needs to send two commands for this. Or three...
        /// </summary>
        public IList<string> TiltUpCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to tilt down. Some camera needs to send two commands for this. Or three...
        /// </summary>
        public IList<string> TiltDownCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to pan and tilt to the zero degree state.
        /// </summary>
        public IList<string> HomeCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to move diagonally to the upper left.
        /// </summary>
        public IList<string> MoveUpLeftCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to move diagonally to the lower left.
        /// </summary>
        public IList<string> MoveDownLeftCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to move diagonally to the upper right.
        /// </summary>
        public IList<string> MoveUpRightCmds { get; set; }

        /// <summary>
        /// Gets or sets commands to move diagonally to the lower right.
        /// </summary>
        public IList<string> MoveDownRightCmds { get; set; }

        /// <summary>
        /// Gets or sets the camera model specific dimension command used in the video_url_file.
        /// </summary>
        public string DimensionCmd { get; set; }

        /// <summary>
        /// Gets or sets the camera supported dimensions. e.g Wanscam HW0011 800x600, 320x240, 160x120.
        /// </summary>
        public IDictionary<string, string> SupportedDimensions { get; set; }

        /// <summary>
        /// Gets or sets camera model specific zoom command.
        /// </summary>
        public IList<string> ZoomInCmds { get; set; }

        /// <summary>
        /// Gets or sets camera model specific zoom command.
        /// </summary>
        public IList<string> ZoomOutCmds { get; set; }

        /// <summary>
        /// Gets or sets the camera supported ids. e.g. _PS200 1, _PS310 1, _PSN200 1..
        /// </summary>
        public Dictionary<string, string> SupportedCameraNumbers { get; set; }

        /// <summary>
        /// Gets or sets the camera model specific channel command. e.g. channel/main or live/main.
        /// </summary>
        public string ChannelCmd { get; set; }

        /// <summary>
        /// Gets or sets gestream info retrieval url cmd.
        /// </summary>
        public string StreamInfoRetrievalCmd { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether set true if camera supports ONVIF.
        /// </summary>
        public bool SupportsOnvif { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether set true if camera prevents caching and
        /// always retrieve the latest picture. For example, if camera returns
        /// the same image due to the cache, setting this true would query new
        /// image every time you ask.
        /// </summary>
        public bool PreventCaching { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether camera supports audio which IPVM don't have
        /// audio settings at all.
        /// </summary>
        public bool SupportsAudio { get; set; }
    }
}
