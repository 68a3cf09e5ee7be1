namespace CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader
{
    using System;

    /// <summary>
    /// Exception class for a case where the model name we requested is not supported
    /// either because it is wrong or it is not camera.
    /// </summary>
    public sealed class ModelNameNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelNameNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">Message passed to base.</param>
        public ModelNameNotSupportedException(string message)
            : base(message)
        {
        }
    }
}
