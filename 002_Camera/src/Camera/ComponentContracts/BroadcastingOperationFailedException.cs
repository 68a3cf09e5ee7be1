using System;
using System.Runtime.Serialization;

namespace Camera.ComponentContracts
{
    /// <summary>
    /// Broadcasting operation failed exception
    /// </summary>
    [Serializable]
    public sealed class BroadcastingOperationFailedException : Exception
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastingOperationFailedException" /> class.
        /// </summary>
        /// <param name="message">Error message that explains the reason for the exception</param>
        public BroadcastingOperationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastingOperationFailedException" /> class.
        /// </summary>
        /// <param name="message">Error message that explains the reason for the exception</param>
        /// <param name="innerException">The exception that is the cause of the current exception</param>
        public BroadcastingOperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastingOperationFailedException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> object that holds the serialized object data.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/> object that holds the contextual information about the source or destination.</param>
        private BroadcastingOperationFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        #endregion Serialization

        #endregion Construction
    }
}
