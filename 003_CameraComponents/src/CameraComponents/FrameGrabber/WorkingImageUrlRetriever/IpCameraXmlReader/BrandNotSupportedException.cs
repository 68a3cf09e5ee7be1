using System;
using System.Runtime.CompilerServices;

namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader
{
    /// <summary>
    /// Signals that the model data has no entry for the requested brand.
    /// </summary>
    public sealed class BrandNotSupportedException : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrandNotSupportedException(string message) : base(message)
        {
        }
    }
}
