using System;
using System.Collections.Generic;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Encapsulates Pan/Tilt/Zoom urls
    /// </summary>
    [Serializable]
    internal sealed class ZoomUrls : ICloneable
    {
        #region Private data

        /// <summary>
        /// Zoom IN urls
        /// </summary>
        private readonly IList<string> _zoomInUrls;

        /// <summary>
        /// Zoom OUT urls
        /// </summary>
        private readonly IList<string> _zoomOutUrls;

        #endregion Private data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomUrls" /> class.
        /// </summary>
        /// <param name="zoomInUrls">Zoom IN urls</param>
        /// <param name="zoomOutUrls">Zoom OUT urls</param>
        public ZoomUrls(IList<string> zoomInUrls, IList<string> zoomOutUrls)
        {
            // Both lists are kept as passed; either may be null, and Clone keeps it null.
            _zoomInUrls = zoomInUrls;
            _zoomOutUrls = zoomOutUrls;
        }

        #endregion Construction

        #region ZoomUrls properties

        /// <summary>
        /// Gets Zoom IN url setting
        /// </summary>
        public IList<string> ZoomInUrls => _zoomInUrls;

        /// <summary>
        /// Gets Zoom OUT url setting
        /// </summary>
        public IList<string> ZoomOutUrls => _zoomOutUrls;

        #endregion ZoomUrls properties

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// 
        /// The url lists are copied into new lists.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // New lists are made so adding to or removing from the clone's lists leaves the
            // original alone; a null list stays null.
            return new ZoomUrls(_zoomInUrls != null ? new List<string>(_zoomInUrls) : null,
                                _zoomOutUrls != null ? new List<string>(_zoomOutUrls) : null);
        }

        #endregion ICloneable Members
    }
}
