using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Camera.ComponentContracts;
using Camera.Settings2;
using DirectShowCapture;
using DirectShowLib;
using WebcamMonikers;

namespace DirectShowGraph
{
    /// <summary>
    /// DirectShow graph for one webcam: capture filter, sample grabber (RGB24, frames through
    /// SampleGrabberCallback.BufferCB) and null renderer, with the configured resolution set on the
    /// capture pin. The graph is built on construction; failed DirectShow calls are thrown as
    /// COMException carrying their HRESULT, a device that cannot be bound as CaptureDeviceException.
    /// </summary>
    internal sealed class CaptureGraph : IDisposable
    {
        private readonly IWebcamCaptureSettings settings;
        private readonly SampleGrabberCallback grabberCallback;
        private IGraphBuilder graph;
        private ICaptureGraphBuilder2 captureGraphBuilder;
        private IBaseFilter videoDevice;
        private IBaseFilter sampleGrabber;
        private IBaseFilter nullRenderer;
        private bool isRunning;

        public sealed class CaptureDeviceException : Exception
        {
            public CaptureDeviceException(string message) : base(message)
            {
            }
        }

        public CaptureGraph(IWebcamCaptureSettings settings)
        {
            this.settings = settings;
            grabberCallback = new SampleGrabberCallback();
            try
            {
                BuildGraph();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Adds a frame handler.
        /// </summary>
        public void AddFrameGrabbedHandler(EventHandler<FrameGrabbedEventArgs> handler)
        {
            grabberCallback.AddFrameGrabbedHandler(handler);
        }

        /// <summary>
        /// Removes a frame handler.
        /// </summary>
        public void RemoveFrameGrabbedHandler(EventHandler<FrameGrabbedEventArgs> handler)
        {
            grabberCallback.RemoveFrameGrabbedHandler(handler);
        }

        /// <summary>
        /// Runs the graph.
        /// </summary>
        public void Run()
        {
            grabberCallback.Start();
            try
            {
                DsError.ThrowExceptionForHR(((IMediaControl) graph).Run());
                isRunning = true;
            }
            catch
            {
                grabberCallback.Stop();
                throw;
            }
        }

        /// <summary>
        /// Stops the graph.
        /// </summary>
        public void Stop()
        {
            if (isRunning) ((IMediaControl) graph).Stop();
            isRunning = false;
            grabberCallback.Stop();
        }

        private void BuildGraph()
        {
            graph = (IGraphBuilder) new FilterGraph();
            captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
            DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph(graph));

            videoDevice = (IBaseFilter) WebcamMonikerFactory.GetInstance().GetMonikerObject(settings);
            if (videoDevice == null)
                throw new CaptureDeviceException("The video capture device could not be found.");
            DsError.ThrowExceptionForHR(graph.AddFilter(videoDevice, "Video Capture"));

            sampleGrabber = (IBaseFilter) new SampleGrabber();
            ConfigureSampleGrabber((ISampleGrabber) sampleGrabber);
            DsError.ThrowExceptionForHR(graph.AddFilter(sampleGrabber, "Sample Grabber"));

            if (settings.VideoResolution.HasValue)
                SetResolution(settings.VideoResolution.Value);

            nullRenderer = (IBaseFilter) new NullRenderer();
            DsError.ThrowExceptionForHR(graph.AddFilter(nullRenderer, "Null Renderer"));

            DsError.ThrowExceptionForHR(captureGraphBuilder.RenderStream(PinCategory.Capture, MediaType.Video, videoDevice, sampleGrabber, nullRenderer));

            grabberCallback.SetFrameSize(GetConnectedFrameSize((ISampleGrabber) sampleGrabber));
        }

        /// <summary>
        /// Only 24-bit RGB is accepted, and every frame goes to BufferCB.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber grabber)
        {
            var mediaType = new AMMediaType {majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo};
            try
            {
                DsError.ThrowExceptionForHR(grabber.SetMediaType(mediaType));
            }
            finally
            {
                DsUtils.FreeAMMediaType(mediaType);
            }
            DsError.ThrowExceptionForHR(grabber.SetBufferSamples(false));
            DsError.ThrowExceptionForHR(grabber.SetOneShot(false));
            DsError.ThrowExceptionForHR(grabber.SetCallback(grabberCallback, 1));
        }

        /// <summary>
        /// Sets the first capability of the capture pin with the requested size. When the device
        /// lists no such size its current format is kept.
        /// </summary>
        private void SetResolution(Size resolution)
        {
            object streamConfigObject;
            DsError.ThrowExceptionForHR(captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, videoDevice, typeof(IAMStreamConfig).GUID, out streamConfigObject));
            var streamConfig = (IAMStreamConfig) streamConfigObject;
            try
            {
                int count, size;
                DsError.ThrowExceptionForHR(streamConfig.GetNumberOfCapabilities(out count, out size));
                var caps = Marshal.AllocCoTaskMem(size);
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        AMMediaType media;
                        if (streamConfig.GetStreamCaps(i, out media, caps) != 0) continue;
                        try
                        {
                            if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero) continue;
                            var header = (VideoInfoHeader) Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                            if (header.BmiHeader.Width != resolution.Width || Math.Abs(header.BmiHeader.Height) != resolution.Height) continue;
                            DsError.ThrowExceptionForHR(streamConfig.SetFormat(media));
                            return;
                        }
                        finally
                        {
                            DsUtils.FreeAMMediaType(media);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(caps);
                }
            }
            finally
            {
                ReleaseComObject(streamConfigObject);
            }
        }

        private static Size GetConnectedFrameSize(ISampleGrabber grabber)
        {
            var media = new AMMediaType();
            DsError.ThrowExceptionForHR(grabber.GetConnectedMediaType(media));
            try
            {
                var header = (VideoInfoHeader) Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                return new Size(header.BmiHeader.Width, Math.Abs(header.BmiHeader.Height));
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
            }
        }

        /// <summary>
        /// Stops a running graph and releases the filters, the builder and the graph; safe to call
        /// more than once and on a graph that was only partly built.
        /// </summary>
        public void Dispose()
        {
            if (isRunning) Stop();
            ReleaseComObject(nullRenderer);
            ReleaseComObject(sampleGrabber);
            ReleaseComObject(videoDevice);
            ReleaseComObject(captureGraphBuilder);
            ReleaseComObject(graph);
            nullRenderer = sampleGrabber = videoDevice = null;
            captureGraphBuilder = null;
            graph = null;
        }

        private static void ReleaseComObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }
    }
}
