/*
 * Gathers image commands for every model of a camera's brand when the model name is not known.
 * GetImageUrls clones the settings and sets each model name in turn. For each model it asks a
 * factory-made source for that model's commands. It merges the results so that each distinct
 * command string appears once, and it records extra models that share a command. The merged list
 * is then reordered by video format.
 */
using System.Collections.Generic;
using System.Linq;
using Camera.ComponentContracts;
using Camera.Settings2;
using Camera.Settings2.IPCameraModels;

namespace CameraComponents.FrameGrabber
{
    public partial class CompositeImageUrlSource2 : IImageUrlSource, System.IDisposable
    {
        private readonly ICameraModelReader _cameraModelReader;
        private readonly IImageUrlSourceFactory _imageUrlSourceFactory;

        public CompositeImageUrlSource2(ICameraModelReader cameraModelReader, IImageUrlSourceFactory imageUrlSourceFactory)
        {
            _cameraModelReader = cameraModelReader;
            _imageUrlSourceFactory = imageUrlSourceFactory;
        }

        public IEnumerable<ImageCommand> GetImageUrls(IIPCameraCaptureSettings captureSettingsWithoutModelName)
        {
            // Cloning keeps the per-model ModelName changes off the caller's settings object.
            var captureSettings = (IIPCameraCaptureSettings) captureSettingsWithoutModelName.Clone();

            var modelNamesForCurrentBrand = _cameraModelReader.GetAllModelNames(captureSettings.BrandName);
            var imageCommandsByCommand = new List<ImageCommand>();
            foreach (var modelName in modelNamesForCurrentBrand)
            {
                captureSettings.ModelName = modelName;
                var imageCommandForCurrentModel = GetImageCommandFromSource(captureSettings);
                foreach (var imageCommand in imageCommandForCurrentModel)
                {
                    var alreadyListed = false;
                    foreach (var imageCommandByCommand in imageCommandsByCommand)
                    {
                        // Commands are matched only by their Command string. The first occurrence
                        // is kept with its format, and each later model that returns the same
                        // string is added to its SupportingModels. Example: if models X and Y both
                        // return "a", there is one entry whose SupportingModels gains Y.
                        if (imageCommandByCommand.Command == imageCommand.Command)
                        {
                            imageCommandByCommand.SupportingModels.Add(modelName);
                            alreadyListed = true;
                            break;
                        }
                    }
                    if (!alreadyListed)
                    {
                        imageCommandsByCommand.Add(imageCommand);
                    }
                }
            }

            return SortByVideoFormat(imageCommandsByCommand);

        }

        private IEnumerable<ImageCommand> GetImageCommandFromSource(IIPCameraCaptureSettings captureSettings)
        {
            var source = GetImageUrlSource(captureSettings);
            return source.GetImageUrls(captureSettings);
        }

        private static IEnumerable<ImageCommand> SortByVideoFormat(List<ImageCommand> imageCommands)
        {
            // The order is MJPEG, then RTSP, JPEG and BMP, and each group keeps first-seen order.
            // Commands with any other format are left out.
            var returnValue = imageCommands.Where(t => t.VideoFormat == VideoFormats.MJPEG).ToList();
            returnValue.AddRange(imageCommands.Where(t => t.VideoFormat == VideoFormats.RTSP));
            returnValue.AddRange(imageCommands.Where(t => t.VideoFormat == VideoFormats.JPEG));
            returnValue.AddRange(imageCommands.Where(t => t.VideoFormat == VideoFormats.BMP));
            return returnValue;
        }
    }
}
