/*
 * Event data for detected motion: its level and the time its frame arrived, both set once by the
 * constructor.
 */
using System;

namespace Camera
{
    public sealed class MotionDetectedEventArgs:EventArgs
    {
        public MotionDetectedEventArgs(double motionLevel,DateTime motionFrameArrivedTime)
        {
            MotionLevel = motionLevel;
            MotionFrameArrivedTime=motionFrameArrivedTime;
        }

        public double MotionLevel { get; private set; }

        public DateTime MotionFrameArrivedTime { get; private set; }
    }
}
