using System;
using System.Runtime.Serialization;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// ModelNameNotSupported Exception that indicates an attempt is made to get an instance
    /// of model that does not exist in the repository. i.e. model name does not match or
    /// is not in the list yet
    /// 
    /// </summary>
    [Serializable]
    public sealed class ModelNameNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelNameNotSupportedException" /> class.
        /// </summary>
        public ModelNameNotSupportedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelNameNotSupportedException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ModelNameNotSupportedException(string message)
            : base(message)
        {
        }

        #region [Serialization]

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelNameNotSupportedException"/> class with serialized data.
        /// </summary>
        /// <param name="serializationInfo">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="streamingContent">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        private ModelNameNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContent)
            : base(serializationInfo, streamingContent)
        {
        }

        #endregion [Serialization]
    }
}
