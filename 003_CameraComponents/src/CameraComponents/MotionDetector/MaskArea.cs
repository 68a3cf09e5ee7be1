using System.Drawing;

namespace CameraComponents.MotionDetector
{
    /// <summary>
    /// Mask area data structure.
    /// Mask area is specified using array of points (polygon) and defines, which
    /// exactly area should not be processed by a motion detection algorithm.
    /// </summary>
    public struct MaskArea
    {
        /// <summary>
        /// Mask polygon's points.
        /// </summary>
        public PointF[] Points { get; set; }

        /// <summary>
        /// Invert flag.
        /// <remarks>By default area defined with <see cref="Points"/> polygon is not proccessed
        /// by a motion detection algorithm, but if the <b>Invert</b> flag is set to <b>true</b>,
        /// then motion is detected only inside the specified polygon.
        /// </remarks>
        /// </summary>
        public bool IsInverted { get; set; }
    }
}
