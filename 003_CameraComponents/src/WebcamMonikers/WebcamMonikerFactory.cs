/*
 * Provides one shared factory that turns the webcam device moniker string from the capture
 * settings into a bound DirectShow filter object. The string is parsed into a moniker through a
 * bind context, and the moniker is bound to an IBaseFilter. Both COM helper objects are then
 * released, and any failure along the way yields null instead of an exception.
 */
namespace WebcamMonikers {
    using System;
    using System.Runtime.InteropServices;
    using DirectShowLib;

    internal sealed class WebcamMonikerFactory {
        /// <summary>
        /// Lazy in its default mode builds the instance once, on the first GetInstance call, even
        /// when several threads make that call at the same time.
        /// </summary>
        private static readonly Lazy<WebcamMonikerFactory> instance = new Lazy<WebcamMonikerFactory>(() => new WebcamMonikerFactory());

        private WebcamMonikerFactory() { }

        public static WebcamMonikerFactory GetInstance() {
            return instance.Value;
        }

        public object GetMonikerObject(Camera.Settings2.IWebcamCaptureSettings captureSettings) {
            return bindToCaptureDevice(captureSettings.VideoDeviceMoniker);
        }

        #region Auxiliary

        [System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        private static object bindToCaptureDevice(string devicePath) {
            int num;
            System.Runtime.InteropServices.ComTypes.IBindCtx ibindCtx;
            // A nonzero result is a failure code; nothing usable has been created yet, so there is
            // nothing to release.
            num = OleInterop.CreateBindCtx(0, out ibindCtx);
            if (num != 0)
                return null;

            // Convert the path into a moniker.
            System.Runtime.InteropServices.ComTypes.IMoniker imoniker;
            int pchEaten = 0;
            // pchEaten receives the number of characters of the path that were parsed; it is not
            // used afterwards.
            num = OleInterop.MkParseDisplayName(ibindCtx, devicePath, ref pchEaten, out imoniker);
            // On this early return only the bind context has been created, so only it is released.
            if (num != 0) {
                release(ref ibindCtx);
                return null;
            }

            // The moniker is released only after binding, since the device object is obtained
            // through it; the bind context is released last.
            object captureDevice = getCaptureDevice(imoniker);

            release(ref imoniker);
            release(ref ibindCtx);

            return captureDevice;
        }

        [System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        private static object getCaptureDevice(System.Runtime.InteropServices.ComTypes.IMoniker devicePath) {
            object retval;
            try {
                // Asks for the object through the IBaseFilter interface ID, so the result is the
                // device's filter.
                var iid = typeof(IBaseFilter).GUID;

                devicePath.BindToObject(null, null, ref iid, out retval);
            } catch (System.IO.DirectoryNotFoundException) {
                retval = null;
            } catch (System.IO.FileNotFoundException) {
                retval = null;
            } catch (Exception) {
                // Every exception, not only the two file-related ones, leads to a null result.
                retval = null;
            }

            return retval;
        }

        [System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        private static void release<T>(ref T comObject) where T : class {
            // Objects that are not COM objects (the managed stand-in of the COM runtime) are left
            // alone, as CameraPropertyProvider does.
            if (comObject == null || !Marshal.IsComObject(comObject))
                return;

            // FinalReleaseComObject drops all wrapper references at once, and clearing the
            // caller's variable through ref stops later use of the released object.
            int retval = Marshal.FinalReleaseComObject(comObject);
            Marshal.ThrowExceptionForHR(retval);
            comObject = null;
        }

        #endregion
    }
}
