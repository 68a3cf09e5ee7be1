using System;
using System.Collections.Generic;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Encapsulates video urls
    /// </summary>
    [Serializable]
    internal sealed class VideoUrls : ICloneable
    {
        #region Private data

        /// <summary>
        /// Video urls
        /// </summary>
        private readonly IDictionary<string, string> _videoUrls;

        #endregion Private data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoUrls" /> class.
        /// </summary>
        /// <param name="videoUrls">Video urls</param>
        public VideoUrls(IDictionary<string, string> videoUrls)
        {
            // Stored by reference with no null check; every property below indexes it directly and
            // so throws when it is null.
            _videoUrls = videoUrls;
        }

        #endregion Construction

        #region VideoUrls properties

        /// <summary>
        /// Gets JPEG url setting for custom values of port, and httpjpegport
        /// </summary>
        public string JpegCustomUrl => _videoUrls[ImageCommandTypes.JpegCustom];

        /// <summary>
        /// Gets JPEG url setting for default settings
        /// </summary>
        public string JpegDefaultUrl => _videoUrls[ImageCommandTypes.JpegDefault];

        /// <summary>
        /// Gets JPEG url setting for custom values of port, httpjpegport and cameraID
        /// </summary>
        public string JpegWithCustomCameraIdUrl => _videoUrls[ImageCommandTypes.JpegCustomWithCameraId];

        /// <summary>
        /// Gets JPEG with custom dimension url setting for custom values of port, httpjpegport, height and width
        /// </summary>
        public string JpegWithCustomDimensionUrl => _videoUrls[ImageCommandTypes.JpegCustomWithCameraSize];

        /// <summary>
        /// Gets MJPEG url setting for custom values of port, and httpjpegport
        /// </summary>
        public string MjpegCustomUrl => _videoUrls[ImageCommandTypes.MjpegCustom];

        /// <summary>
        /// Gets MJPEG url setting for default settings
        /// </summary>
        public string MjpegDefaultUrl => _videoUrls[ImageCommandTypes.MjpegDefault];

        /// <summary>
        /// Gets MJPEG url setting for custom values of port, httpjpegport and cameraID
        /// </summary>
        public string MjpegWithCustomCameraIdUrl => _videoUrls[ImageCommandTypes.MjpegCustomWithCameraId];

        /// <summary>
        /// Gets MJPEG with custom dimension url setting for custom values of port, httpjpegport, height and width
        /// </summary>
        public string MjpegWithCustomDimensionUrl => _videoUrls[ImageCommandTypes.MjpegCustomWithCameraSize];

        /// <summary>
        /// Gets MPEG4 url setting for custom values of port, and httpjpegport
        /// </summary>
        public string Mpeg4CustomUrl => _videoUrls[ImageCommandTypes.Mpeg4Custom];

        /// <summary>
        /// Gets MPEG4 url setting for default settings
        /// </summary>
        public string Mpeg4DefaultUrl => _videoUrls[ImageCommandTypes.Mpeg4Default];

        /// <summary>
        /// Gets MPEG4 url setting for custom values of port, httpjpegport and cameraID
        /// </summary>
        public string Mpeg4WithCustomCameraIdUrl => _videoUrls[ImageCommandTypes.Mpeg4CustomWithCameraId];

        /// <summary>
        /// Gets MPEG4 with custom dimension url setting for custom values of port, httpjpegport, height and width
        /// </summary>
        public string Mpeg4WithCustomDimensionUrl => _videoUrls[ImageCommandTypes.Mpeg4CustomWithCameraSize];

        /// <summary>
        /// Gets H264 url setting for custom values of port, and httpjpegport
        /// </summary>
        public string H264CustomUrl => _videoUrls[ImageCommandTypes.H264Custom];

        /// <summary>
        /// Gets H264 url setting for default settings
        /// </summary>
        public string H264DefaultUrl => _videoUrls[ImageCommandTypes.H264Default];

        /// <summary>
        /// Gets H264 url setting for custom values of port, httpjpegport and cameraID
        /// </summary>
        public string H264WithCustomCameraIdUrl => _videoUrls[ImageCommandTypes.H264CustomWithCameraId];

        /// <summary>
        /// Gets H264 with custom dimension url setting for custom values of port, httpjpegport, height and width
        /// </summary>
        public string H264WithCustomDimensionUrl => _videoUrls[ImageCommandTypes.H264CustomWithCameraSize];

        #endregion VideoUrls properties

        /// <summary>
        /// Determines whether custom url setting specified by video format is set or not
        /// </summary>
        /// <param name="videoFormats">Video format</param>
        /// <returns>true if custom url setting present; false otherwise</returns>
        public bool HasCustomUrl(VideoFormats videoFormats)
        {
            // Each format maps to its own custom key; the properties throw KeyNotFoundException
            // for a missing key, so callers check here before reading them.
            if (videoFormats == VideoFormats.Jpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.JpegCustom);
            if (videoFormats == VideoFormats.Mpeg4)
                return _videoUrls.ContainsKey(ImageCommandTypes.Mpeg4Custom);
            if (videoFormats == VideoFormats.H264)
                return _videoUrls.ContainsKey(ImageCommandTypes.H264Custom);
            if (videoFormats == VideoFormats.Mjpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.MjpegCustom);

            // Any format other than the four handled here reports no custom url.
            return false;
        }

        /// <summary>
        /// Determines whether custom dimension url setting specified by video format
        /// is set or not
        /// </summary>
        /// <param name="videoFormats">Video format</param>
        /// <returns>true if custom url setting present; false otherwise</returns>
        public bool HasCustomDimensionUrl(VideoFormats videoFormats)
        {
            // Same pattern as HasCustomUrl but for the keys that carry height and width, e.g. H264
            // checks the H264 custom-size key.
            if (videoFormats == VideoFormats.Jpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.JpegCustomWithCameraSize);
            if (videoFormats == VideoFormats.H264)
                return _videoUrls.ContainsKey(ImageCommandTypes.H264CustomWithCameraSize);
            if (videoFormats == VideoFormats.Mpeg4)
                return _videoUrls.ContainsKey(ImageCommandTypes.Mpeg4CustomWithCameraSize);
            if (videoFormats == VideoFormats.Mjpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.MjpegCustomWithCameraSize);

            // Unhandled formats report false so callers fall back to another url.
            return false;
        }

        /// <summary>
        /// Determines whether camera custom dimension url setting specified by video format
        /// is set or not
        /// </summary>
        /// <param name="videoFormats">Video format</param>
        /// <returns>true if custom url setting present; false otherwise</returns>
        public bool HasCustomCameraUrl(VideoFormats videoFormats)
        {
            // Checks the keys that take a camera id, despite the summary mentioning dimensions.
            if (videoFormats == VideoFormats.Jpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.JpegCustomWithCameraId);
            if (videoFormats == VideoFormats.H264)
                return _videoUrls.ContainsKey(ImageCommandTypes.H264CustomWithCameraId);
            if (videoFormats == VideoFormats.Mpeg4)
                return _videoUrls.ContainsKey(ImageCommandTypes.Mpeg4CustomWithCameraId);
            if (videoFormats == VideoFormats.Mjpeg)
                return _videoUrls.ContainsKey(ImageCommandTypes.MjpegCustomWithCameraId);

            // Unhandled formats report false.
            return false;
        }

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// 
        /// This is shallow copy. No need to perform deep copy of _videoUrls because it is 
        /// read-only
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies the dictionary so the clone can be changed without affecting this instance;
            // the strings themselves are immutable, so nothing deeper is needed.
            return new VideoUrls(new Dictionary<string, string>(_videoUrls));
        }

        #endregion ICloneable Members
    }
}
