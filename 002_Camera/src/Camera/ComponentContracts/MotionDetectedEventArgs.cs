using System;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Motion detection event arguments
    /// </summary>
    public class MotionDetectedEventArgs : EventArgs
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionDetectedEventArgs" /> class.
        /// </summary>
        /// <param name="motionLevel">The motion level.</param>
        public MotionDetectedEventArgs(double motionLevel)
        {
            // The level is stored as given, with no range check.
            MotionLevel = motionLevel;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Gets the motion level.
        /// </summary>
        /// <value>The motion level.</value>
        public double MotionLevel { get; private set; }

        #endregion Public Properties
    }
}
