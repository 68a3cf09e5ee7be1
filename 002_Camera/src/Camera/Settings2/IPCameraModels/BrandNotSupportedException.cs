using System;
using System.Runtime.Serialization;


namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Exception to throw when a camera Brand is not suported
    /// </summary>
    [global::System.Serializable]
    public sealed class BrandNotSupportedException : global::System.Exception
    {
        /// <summary>
        /// Creates a new instance of BrandNotSupportedException
        /// </summary>
        public BrandNotSupportedException() { }

        /// <summary>
        /// Creates a new instance of BrandNotSupportedException with the standard exception parameters supplied.
        /// </summary>
        /// <param name="message">
        /// Relayed to the following base constructor: <cref>public Exception(string message) : base(message)</cref>
        /// </param>
        public BrandNotSupportedException(string message) : base(message) { }

        /// <summary>
        /// Creates a new instance of BrandNotSupportedException with serialized data.
        /// </summary>
        /// <param name="serializationInfo">
        /// Relayed to the following base constructor: <cref>protected Exception(SerializationInfo serializationInfo, StreamingContext streamingContent) : base(serializationInfo, streamingContent)</cref>
        /// </param>
        /// <param name="streamingContent">
        /// Relayed to the following base constructor: <cref>protected Exception(SerializationInfo serializationInfo, StreamingContext streamingContent) : base(serializationInfo, streamingContent)</cref>
        /// </param>
        private BrandNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContent)
            : base(serializationInfo, streamingContent) { }
    }
}
