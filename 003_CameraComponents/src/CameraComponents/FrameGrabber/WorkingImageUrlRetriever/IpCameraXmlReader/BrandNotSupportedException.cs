/*
 * Sealed exception that carries only a caller-supplied message and adds no other data.
 */
using System;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader
{
    public sealed class BrandNotSupportedException : Exception
    {
        public BrandNotSupportedException(string message) : base(message)
        {
        }
    }
}
