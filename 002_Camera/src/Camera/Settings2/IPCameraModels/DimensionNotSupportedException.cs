using System;
using System.Runtime.Serialization;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Represents an exception to be thrown when a dimension is not supported
    /// or does not exist
    /// </summary>
    [Serializable]
    internal sealed class DimensionNotSupportedException : Exception
    {
        /// <summary>
        /// Creates a new DimensionNotSupportedException
        /// </summary>
        public DimensionNotSupportedException()
        {
        }

        /// <summary>
        /// Creates a new DimensionNotSupportedException
        /// </summary>
        /// <param name="message">A message to describe the exception</param>
        public DimensionNotSupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new DimensionNotSupportedException
        /// </summary>
        private DimensionNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContent)
            : base(serializationInfo, streamingContent)
        {
        }
    }
}
