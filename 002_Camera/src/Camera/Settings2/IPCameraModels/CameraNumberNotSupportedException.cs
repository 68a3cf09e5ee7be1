using System;
using System.Runtime.Serialization;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Represents an exception to be thrown when a camera number is not supported
    /// or does not exist
    /// </summary>
    [Serializable]
    internal sealed class CameraNumberNotSupportedException : Exception
    {
        /// <summary>
        /// Creates a new CameraNumberNotSupportedException
        /// </summary>
        public CameraNumberNotSupportedException()
        {
        }

        /// <summary>
        /// Creates a new CameraNumberNotSupportedException
        /// </summary>
        /// <param name="message">A message to describe the exception</param>
        public CameraNumberNotSupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new CameraNumberNotSupportedException
        /// </summary>
        private CameraNumberNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContent)
            : base(serializationInfo, streamingContent)
        {
        }
    }
}
