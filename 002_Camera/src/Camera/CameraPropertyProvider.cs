namespace Camera
{
	using DirectShowLib;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using global::Camera.Settings2;
    using Interop2;

    /// <summary>
	/// This class can be used to retrieve device properties of WebcamDevices, for example to
	/// display the Camera Control Property Page.
    /// </summary>
    public static class CameraPropertyProvider
    {
        /// <summary>
        /// Shared by all calls and written without locking, so concurrent calls overwrite each
        /// other's results. It holds only the most recent HRESULT, and a negative value means
        /// failure.
        /// </summary>
        private static int lastResult = 0;

        /// <summary>
        /// Displays the camera control page of the specified webcam device.
        /// </summary>
        /// <param name="parentWindow">A reference to the handle of the parent window for the property page UI.</param>
        /// <param name="captureSettings">The camera capture settings that contain the device moniker.</param>
        public static void DisplayCameraProperties(IntPtr parentWindow, IWebcamCaptureSettings captureSettings)
        {
            // CreateFilter returns null when the moniker cannot be parsed or bound;
            // DisplayCameraControlPage checks for that, so no guard is needed here.
            var device = (IBaseFilter)CreateFilter(captureSettings.VideoDeviceMoniker);
            DisplayCameraControlPage(device, parentWindow, captureSettings.VideoDeviceName);
            // The filter is created fresh for each call and fully released here, so each dialog
            // works on its own COM instance.
            ReleaseComObject(ref device);
        }

        /// <summary>
        /// Displays the video property page of the specified webcam device.
        /// </summary>
        /// <param name="parentWindow">A reference to the handle of the parent window for the property page UI.</param>
        /// <param name="captureSettings">The camera capture settings that contain the device moniker.</param>
        public static void DisplayCameraVideoProperties(IntPtr parentWindow, IWebcamCaptureSettings captureSettings)
        {
            // The video page path has no null check of its own, so it must return early here
            // before a null device reaches AddFilter.
            var device = (IBaseFilter)CreateFilter(captureSettings.VideoDeviceMoniker);
            if (device == null)
                return;
            DisplayVideoPropertyPage(device, parentWindow, captureSettings);
            ReleaseComObject(ref device);
        }

        /// <summary>
        /// Displays the camera control page of the specified webcam device.
        /// </summary>
        /// <param name="captureSettings">The camera capture settings.</param>
        /// <returns>
        /// True if the camera property page could be displayed, otherwise false.
        /// </returns>
        public static bool DisplayCameraProperties(IIPCameraCaptureSettings captureSettings)
        {
            try
            {
                // Port is formatted with the invariant culture so no culture-specific digits or
                // separators enter the URL; an unreachable address still counts as success,
                // because only failure to start a browser returns false.
                Process.Start(String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/setup.htm", captureSettings.IPAddress, captureSettings.HttpPort.ToString(CultureInfo.InvariantCulture)));
                return true;
            }
            catch (Exception)
            {
                // Any failure to launch, such as no registered URL handler, is reported as false
                // instead of being thrown.
                return false;
            }
        }

        #region Private Support Methods

        /// <summary>
        /// Displays the video property page of the specified webcam device.
        /// </summary>
        /// <param name="device">The device to display the video property page for.</param>
        /// <param name="parentWindow">A reference to the handle of the parent window for the property page UI.</param>
        /// <param name="captureSettings">The camera capture settings.</param>
        /// <remarks>
        /// This method is Security Critical, because it uses AccessViolationException, which is forbidden in Security transparent code.
        /// </remarks>
        [HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
        private static void DisplayVideoPropertyPage(IBaseFilter device, IntPtr parentWindow, IWebcamCaptureSettings captureSettings)
        {
            // create capture graph builder
            var captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            // The device must be added to a graph joined to the capture builder before
            // FindInterface can locate its capture pin's IAMStreamConfig.
            var graph = (IGraphBuilder)new FilterGraph();

            // attach capture graph to the graph
            lastResult = graph.AddFilter(device, "source");
            // On failure this returns before the try block, so the graph and builder created above
            // are released here.
            if (lastResult < 0)
            {
                ReleaseComObject(ref graph);
                ReleaseComObject(ref captureGraph);
                return;
            }
            lastResult = captureGraph.SetFiltergraph(graph);
            if (lastResult < 0)
            {
                ReleaseComObject(ref graph);
                ReleaseComObject(ref captureGraph);
                return;
            }
            // With no stored resolution, 640x480 is requested; if the device lists no exact match,
            // the current format is left unchanged.
            SetResolution(captureGraph, device, captureSettings.VideoResolution ?? new Size(640, 480));

            // get video control interface for its configuration
            object streamConfigObject;

            // The HRESULT is ignored; if no interface is found, the object stays null and the type
            // test below skips the page.
            captureGraph.FindInterface(PinCategory.Capture, MediaType.Video, device, typeof(IAMStreamConfig).GUID, out streamConfigObject);

            try
            {
                // check if the device supports video control configuration
                if (streamConfigObject is ISpecifyPropertyPages)
                {
                    // get property page interface
                    var pageConfig = (ISpecifyPropertyPages)streamConfigObject;

                    // get the property pages
                    DsCAUUID caGuid;
                    pageConfig.GetPages(out caGuid);

                    try
                    {
                        // display the property page
                        try
                        {
                            // This call blocks until the user closes the dialog, so the resolution
                            // read afterwards reflects any change the user made.
                            lastResult = NativeMethods.OleCreatePropertyFrame(parentWindow, 0, 0, captureSettings.VideoDeviceName, 1, ref streamConfigObject, caGuid.cElems, caGuid.pElems, 0, 0, IntPtr.Zero);

                            if (lastResult < 0)
                                return;

                            // update current resolution for the latest settings
                            var videoResolution = GetCurrentResolution(captureGraph, device);
                            // If the new format cannot be read, the previous setting is kept
                            // rather than being cleared to null.
                            captureSettings.VideoResolution = videoResolution ?? captureSettings.VideoResolution;
                        }
                        catch (AccessViolationException)
                        {
                            // ignore access violation
                        }
                    }
                    finally
                    {
                        // The page GUID array is allocated by the device with CoTaskMemAlloc, so
                        // it is freed here whether or not the frame opened.
                        Marshal.FreeCoTaskMem(caGuid.pElems);
                    }
                }
            }
            finally
            {
                // Released in reverse order of use: the config interface first, then the graph,
                // then the builder.
                ReleaseComObject(ref streamConfigObject);
                ReleaseComObject(ref graph);
                ReleaseComObject(ref captureGraph);
            }
        }

        /// <summary>
        /// Displays the camera control page of the specified webcam device.
        /// </summary>
        /// <param name="device">The device to display the camera control page for.</param>
        /// <param name="parentWindow">A reference to the handle of the parent window for the property page UI.</param>
        /// <param name="deviceName">The name of the device.</param>
        private static void DisplayCameraControlPage(IBaseFilter device, IntPtr parentWindow, string deviceName)
        {
            // Covers a null result from CreateFilter in DisplayCameraProperties.
            if (device == null)
                return;

            // get ISpecifyPropertyPages for the device
            if (!(device is ISpecifyPropertyPages))
                return;

            var pPropPages = (ISpecifyPropertyPages)device;
            DsCAUUID caGUID;
            pPropPages.GetPages(out caGUID);

            // create and display the OlePropertyFrame
            object oDevice = device;
            try
            {
                // A frame is only opened when the device reports at least one page; with zero
                // pages nothing is shown.
                if (caGUID.cElems != 0 && caGUID.pElems != IntPtr.Zero)
                {
                    try
                    {
                        lastResult = NativeMethods.OleCreatePropertyFrame(parentWindow, 0, 0, deviceName, 1, ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                    }
                    catch (AccessViolationException)
                    {
                        // ignore access violation
                    }
                }
            }
            finally
            {
                // FreeCoTaskMem accepts IntPtr.Zero, so this is safe even when no pages were
                // returned.
                Marshal.FreeCoTaskMem(caGUID.pElems);
            }
        }

        /// <summary>
        /// Gets the current resolution of the camera device.
        /// </summary>
        /// <param name="captureGraph">The object that constructs the capture graph.</param>
        /// <param name="device">The device to know the resolution for.</param>
        private static Size? GetCurrentResolution(ICaptureGraphBuilder2 captureGraph, IBaseFilter device)
        {
            object streamConfigObject;

            // Re-queried after the dialog closes, because the format may have changed while it was
            // open.
            lastResult = captureGraph.FindInterface(PinCategory.Capture, MediaType.Video, device, typeof(IAMStreamConfig).GUID, out streamConfigObject);

            var size = default(Size);

            if (lastResult < 0)
                return null;

            // The reference is not released on this path or the failed-HRESULT path above, which
            // return before the finally block.
            if (streamConfigObject == null || !(streamConfigObject is IAMStreamConfig))
                return null;

            var streamConfig = (IAMStreamConfig)streamConfigObject;

            AMMediaType amMediaType;
            lastResult = streamConfig.GetFormat(out amMediaType);

            try
            {
                // make sure the call succeeded
                if (lastResult < 0)
                    return null;

                var videoInfoHeader = new VideoInfoHeader();
                // Assumes formatPtr points to a VIDEOINFOHEADER; the media subtype is not checked
                // before reading it.
                Marshal.PtrToStructure(amMediaType.formatPtr, videoInfoHeader);

                size.Width = videoInfoHeader.BmiHeader.Width;
                // BmiHeader.Height can be negative for top-down bitmaps; it is copied without
                // change.
                size.Height = videoInfoHeader.BmiHeader.Height;

                return size;
            }
            finally
            {
                // Both the format block and the interface are freed even when the read succeeds,
                // because the Size returned is a value copy.
                DsUtils.FreeAMMediaType(amMediaType);
                ReleaseComObject(ref streamConfigObject);
            }
        }

        /// <summary>
        /// Sets the resolution to width and height to the specified camera device.
        /// </summary>
        /// <param name="captureGraph">The object that constructs the capture graph.</param>
        /// <param name="device">The device to set the resolution for.</param>
        /// <param name="resolution">The resolution to set.</param>
        private static void SetResolution(ICaptureGraphBuilder2 captureGraph, IBaseFilter device, Size resolution)
        {
            // retrieve the stream config interface
            object streamConfigObject;

            // An exact match is required: for example, a 1280x720 request does nothing on a device
            // that lists only 640x480 and 1920x1080.
            captureGraph.FindInterface(PinCategory.Capture, MediaType.Video, device, typeof(IAMStreamConfig).GUID, out streamConfigObject);

            if (streamConfigObject == null)
                return;

            if (!(streamConfigObject is IAMStreamConfig))
                return;

            var streamConfig = (IAMStreamConfig)streamConfigObject;

            // get the current resolution.
            AMMediaType currMedia;
            // The current format supplies the major type and subtype to match, so the resolution
            // is changed without changing the pixel format.
            lastResult = streamConfig.GetFormat(out currMedia);
            
            try
            {
                // make sure the call succeeded
                if (lastResult < 0)
                    return;


                // define the member fields for tracking the capabilities
                int cap;
                int size;

                // get the actual number of capabilities
                streamConfig.GetNumberOfCapabilities(out cap, out size);

                // Capabilities are scanned in device order, and the first one that matches both
                // format and size is applied.
                for (int i = 0; i < cap; i++)
                {
                    AMMediaType media;

                    // allocate space for the VideoStreamConfigCaps structure
                    var ptrVscc = Marshal.AllocCoTaskMem(size);

                    // Call GetStreamCaps
                    if (streamConfig.GetStreamCaps(i, out media, ptrVscc) == 0)
                    {
                        // check if the majorType and subType are equal
                        if (media.majorType == currMedia.majorType && media.subType == currMedia.subType)
                        {
                            // fetch the properties from the pointer
                            var videoInfoHeader = new VideoInfoHeader();
                            // The capability's format block is read only after the major type and
                            // subtype match, so its layout is expected to be a VIDEOINFOHEADER.
                            Marshal.PtrToStructure(media.formatPtr, videoInfoHeader);

                            if (videoInfoHeader.BmiHeader.Width == resolution.Width && videoInfoHeader.BmiHeader.Height == resolution.Height)
                            {
                                // get the current stream config
                                lastResult = streamConfig.SetFormat(media);
                              
                                // cleanup
                                Marshal.FreeCoTaskMem(ptrVscc);
                                // After cleanup the loop breaks, which skips the shared cleanup
                                // below so nothing is freed twice.
                                DsUtils.FreeAMMediaType(media);
                                break;
                            }
                        }
                    }

                    // cleanup if for some reason the format is not set.
                    Marshal.FreeCoTaskMem(ptrVscc);

                    // When GetStreamCaps fails, media can be null, so it is freed only if it was
                    // set.
                    if (media != null)
                        DsUtils.FreeAMMediaType(media);
                }
            }
            finally
            {
                // Runs on every path, including the early return after a failed GetFormat.
                DsUtils.FreeAMMediaType(currMedia);
                ReleaseComObject(ref streamConfigObject);
            }
        }

        /// <summary>
        /// Creates a graph filter for the specified device.
        /// </summary>
        /// <param name="devicePath">The device path to create</param>
        /// <returns>An object representing the newly created filter, or null if it cannot be created.</returns>
        private static object CreateFilter(string devicePath)
        {
	        // Null stays the result whenever any step fails, and callers check for it.
	        object filter = null;

            // Set up a bind context
	        IBindCtx bindCtx;
	        var eaten = 0;

            // Zero means S_OK; any other result skips binding and leaves the filter null.
            if (NativeMethods.CreateBindCtx(0, out bindCtx) == 0)
            {
                // Convert the string into an device moniker
                IMoniker moniker;
                // The display name is a device moniker string; a value that cannot be parsed
                // returns null without an exception.
                if (NativeMethods.MkParseDisplayName(bindCtx, devicePath, ref eaten, out moniker) == 0)
                {
                    try
	                {
		                // Get a pointer to the new filter (According to IMonker::BindToObject, it is the responsibility of the caller to destroy this guy)
		                var filterId = typeof(IBaseFilter).GUID;
                        moniker.BindToObject(null, null, ref filterId, out filter);
	                }
	                catch (Exception)
                    {
		                // A binding failure is turned into a null result so callers can handle it
		                // with a null check instead of an exception.
		                filter = null;
	                }

                    // We're done with the moniker
                    ReleaseComObject(ref moniker);
                }

	            // We're done with the bind context
	            ReleaseComObject(ref bindCtx);
            }

            // Ownership passes to the caller, which must release the filter through
            // ReleaseComObject.
            return filter;
        }

        /// <summary>
        /// Safety method to release COM references.
        /// </summary>
        /// <typeparam name="T">Type that represents the COM object to release.</typeparam>
        /// <param name="obj">The object to release.</param>
        private static void ReleaseComObject<T>(ref T obj) where T : class
        {
            // Objects that are not COM objects are left alone, so passing a plain managed value
            // has no effect.
            if (obj != null && Marshal.IsComObject(obj))
            {
                // FinalReleaseComObject returns the new reference count, normally zero; passing
                // that count to ThrowExceptionForHR raises nothing when it is zero or positive.
                var val = Marshal.FinalReleaseComObject(obj);
                Marshal.ThrowExceptionForHR(val);
                // The reference is nulled so the caller's variable cannot reach the released
                // object.
                obj = default(T);
            }
        }

        #endregion
    }
}
