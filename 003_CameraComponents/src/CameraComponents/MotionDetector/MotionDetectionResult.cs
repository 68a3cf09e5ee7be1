namespace CameraComponents.MotionDetector
{
    /// <summary>
    /// Motion detection result information.
    /// </summary>
    public sealed class MotionDetectionResult
    {
        /// <summary>
        /// Motion detection flag. Returns true if motion is detected, otherwise false.
        /// </summary>
        public bool MotionDetected { get; private set; }

        /// <summary>
        /// Level of motion, 0 to 100.
        /// <remarks>Value specifies, which percentage of the image is occupied by moving detected objects.</remarks>
        /// </summary>
        public double MotionLevel { get; private set; }

        /// <summary>
        /// Motion detection result information.
        /// </summary>
        /// <param name="motionDetected">Motion detection flag. Returns true if motion is detected, otherwise false.</param>
        /// <param name="motionLevel">Level of motion, 0 to 100.</param>
        public MotionDetectionResult(bool motionDetected, double motionLevel)
        {
            // Stored as given, without checking the 0 to 100 range. The setters are private, so
            // neither value can change after construction.
            this.MotionLevel = motionLevel;
            // Not derived from the level, so a caller can report motion with a level of zero.
            this.MotionDetected = motionDetected;
        }
    }
}
