using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// A class used to create IIPCameraModel and IIPCameraModelData objects
    /// </summary>
    public sealed class Factory
    {
        /// <summary>
        /// Lazy with the default thread-safety mode creates exactly one Factory even when Instance
        /// is first read from several threads at once.
        /// </summary>
        private static readonly System.Lazy<Factory> LazyInstance = new System.Lazy<Factory>(() => new Factory());

        /// <summary>
        /// The instance of the IPCameraModel factory
        /// </summary>
        public static Factory Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Creates a new instance of the IIPCameraModel factory class
        /// </summary>
        private Factory()
        {
        }

        /// <summary>
        /// Creates a new IIPCameraModelData instance
        /// </summary>
        /// <returns>An instance of an object implementing IIPCameraModelData</returns>
        public IIPCameraModelData CreateIPCameraModelData()
        {
            return new IPCameraModelData();
        }

        /// <summary>
        /// Creates a new IIPCameraModel instance
        /// </summary>
        /// <param name="ipCameraModelData">A IIPCameraModelData instance</param>
        /// <returns>An instance of an object implementing IIPCameraModel</returns>
        public IIPCameraModel CreateIPCameraModel(IIPCameraModelData ipCameraModelData)
        {
            return new IPCameraModel(ipCameraModelData);
        }

        /// <summary>
        /// Creates a new IIPCameraModel instance
        /// </summary>
        /// <param name="brandName">The camera brand name</param>
        /// <param name="modelName">The camera model name</param>
        /// <returns>An instance of an object implementing IIPCameraModel</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", Justification = "The ICameraModelReader interface determines the string comparer.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ICameraModelReader.GetModel(System.String,System.String)", Justification = "These literals should not be localized.")]
        public IIPCameraModel CreateIPCameraModel(string brandName, string modelName)
        {
            // The model file is resolved against the application startup folder, not the current
            // working directory, so it must ship beside the executable.
            string modelFile = Path.Combine(Application.StartupPath, Properties.AxuUaE3mMdznsbGWV2.f2Tr0bW4zU);
            // A new reader is created on every call, so the model file is read again for each
            // lookup; cache the result if this is called often.
            ICameraModelReader cameraModelReader = SettingsFactory.Instance.CreateIPCameraModelReader(Properties.AxuUaE3mMdznsbGWV2.PcCj16HhB1, modelFile);
            // The reader decides how brand and model names are compared and what happens when no
            // match exists.
            return cameraModelReader.GetModel(brandName, modelName);
        }
    }
}
