/*
 * Carries one frame image to NewFrameArrived handlers; the constructor keeps the reference it is
 * given.
 */
using System;
using System.Drawing;

namespace Camera
{
    public class NewFrameArrivedEventArgs:EventArgs
    {
        public Image Frame { get; private set; }

        public NewFrameArrivedEventArgs(Image frame)
        {
            this.Frame = frame;
        }
    }
}
