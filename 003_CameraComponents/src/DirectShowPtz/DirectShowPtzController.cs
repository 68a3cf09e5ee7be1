/*
 * Drives pan, tilt and zoom of a DirectShow capture device through its IAMCameraControl interface.
 * The device filter is bound lazily from the moniker display name in the webcam capture settings,
 * then kept in a field that the capability checks, moves and reset all reuse. Each move reads the
 * current value and the property's range, then sets the value one stepping delta further in manual
 * mode, or leaves it alone if that step would leave the range. Dispose releases the filter, and
 * the next call binds it again.
 */
namespace DirectShowPtz {
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using DirectShowLib;
    using PtzCameraControl;

    internal sealed class DirectShowPtzController : PtzHelperBase {
        private readonly ICaptureSettings captureSettings;
        /// <summary>
        /// Written by each Supports property with the range of whichever property was queried last;
        /// the move methods read their own range instead.
        /// </summary>
        private int rangeMax;
        private int rangeMin;
        private IWebcamCaptureSettings webcamCaptureSettings;
        /// <summary>
        /// Null until a bind succeeds, and again after Dispose; while binding fails it stays null,
        /// so every later call tries the bind again.
        /// </summary>
        private IBaseFilter videoDevice;

        public override bool SupportsPan {
            // Each read queries the device anew: false when no filter could be bound (null is not
            // IAMCameraControl) or when the driver does not report Manual for pan.
            get { return GetVideoDevice() is IAMCameraControl && SupportsManualControl((IAMCameraControl)GetVideoDevice(), CameraControlProperty.Pan, out rangeMax, out rangeMin); }
        }

        private IBaseFilter GetVideoDevice() {
            return videoDevice ?? (videoDevice = (IBaseFilter)BindDeviceFromMoniker(GetWebcamCaptureSettings().VideoDeviceMoniker));
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        private object BindDeviceFromMoniker(string displayName) {
            object movingDevice = null;
            IBindCtx bindCtx;
            int result = 0;
            // Any failure yields null: a nonzero HRESULT from creating the bind context or parsing
            // the display name skips the rest, and any exception from BindToObject is swallowed.
            if (Interop2.NativeMethods.CreateBindCtx(0, out bindCtx) == 0) {
                IMoniker moniker;
                if (Interop2.NativeMethods.MkParseDisplayName(bindCtx, displayName, ref result, out moniker) == 0) {
                    try {
                        // BindToObject takes the interface ID by ref; asking for IBaseFilter
                        // returns the device's filter object.
                        Guid filterId = typeof (IBaseFilter).GUID;
                        moniker.BindToObject(null, null, ref filterId, out movingDevice);
                    } catch (DirectoryNotFoundException) {
                        movingDevice = null;
                    } catch (FileNotFoundException) {
                        movingDevice = null;
                    } catch (Exception) {
                        movingDevice = null;
                    }
                    // The moniker and bind context are released whether or not binding worked;
                    // only the bound device is kept.
                    ReleaseComObject(ref moniker);
                }
                ReleaseComObject(ref bindCtx);
            }
            return movingDevice;
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        private static void ReleaseComObject<T>(ref T comObj) where T : class {
            // A null reference is ignored, which lets Dispose and the failure paths call this
            // without checking first. So are objects that are not COM objects (the managed
            // stand-in of the COM runtime), as CameraPropertyProvider does.
            if (comObj == null || !Marshal.IsComObject(comObj))
                return;
            // FinalReleaseComObject drops every reference the runtime wrapper holds at once, so
            // nothing else may use this wrapper afterwards.
            int num = Marshal.FinalReleaseComObject(comObj);
            Marshal.ThrowExceptionForHR(num);
            comObj = default (T);
        }

        private IWebcamCaptureSettings GetWebcamCaptureSettings() {
            // Throws InvalidCastException if the supplied settings do not implement
            // IWebcamCaptureSettings; otherwise the cast result is cached.
            return webcamCaptureSettings ?? (webcamCaptureSettings = (IWebcamCaptureSettings)captureSettings);
        }

        private static bool SupportsManualControl(IAMCameraControl camControl, CameraControlProperty cameraControlType, out int max, out int min) {
            int iStep, iDefault;
            CameraControlFlags cameraControlFlags;
            camControl.GetRange(cameraControlType, out min, out max, out iStep, out iDefault, out cameraControlFlags);
            // Manual in the reported flags means explicit values are accepted for this property;
            // step and default are discarded.
            return (cameraControlFlags & CameraControlFlags.Manual) == CameraControlFlags.Manual;
        }

        public override bool SupportsTilt {
            get { return GetVideoDevice() is IAMCameraControl && SupportsManualControl((IAMCameraControl)GetVideoDevice(), CameraControlProperty.Tilt, out rangeMax, out rangeMin); }
        }

        public override bool SupportsZoom {
            get { return GetVideoDevice() is IAMCameraControl && SupportsManualControl((IAMCameraControl)GetVideoDevice(), CameraControlProperty.Zoom, out rangeMax, out rangeMin); }
        }

        public override bool SupportsReset {
            // Short-circuits in the order zoom, pan, tilt, each one a fresh device query.
            get { return SupportsZoom || SupportsPan || SupportsTilt; }
        }

        public DirectShowPtzController(ICaptureSettings captureSettings, int customDegree)
            : base(customDegree) {
            this.captureSettings = captureSettings;
        }

        /// <summary>
        /// Empty because pan and tilt here are single Set calls, not continuous motion.
        /// </summary>
        public override void StopPanTiltAction() {
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        public override void Zoom(ZoomDirection direction) {
            switch (direction) {
                case ZoomDirection.ZoomIn:
                    IncreaseValue(CameraControlProperty.Zoom);
                    break;
                case ZoomDirection.ZoomOut:
                    DecreaseValue(CameraControlProperty.Zoom);
                    break;
            }
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        private void IncreaseValue(CameraControlProperty cameraControlType) {
            if (GetVideoDevice() == null) return;
            var camControl = (IAMCameraControl)GetVideoDevice();
            // Example: value 100, step 10, max 200 sets 110; at 195 the step would give 205, past
            // max, so the value stays 195 instead of being clamped to 200.
            int value = GetCurrentValue(camControl, cameraControlType);
            int max, min, steppingDelta, defaultValue;
            CameraControlFlags cameraControlFlags;
            camControl.GetRange(cameraControlType, out min, out max, out steppingDelta, out defaultValue, out cameraControlFlags);
            // Without manual control nothing is set, so calls on an automatic-only property change
            // nothing.
            if ((cameraControlFlags & CameraControlFlags.Manual) == CameraControlFlags.Manual && !(value + steppingDelta > max))
                camControl.Set(cameraControlType, value + steppingDelta, CameraControlFlags.Manual);
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        private void DecreaseValue(CameraControlProperty cameraControlType) {
            if (GetVideoDevice() == null) return;
            var camControl = (IAMCameraControl)GetVideoDevice();
            int value = GetCurrentValue(camControl, cameraControlType);
            int max, min, steppingDelta, defaultValue;
            CameraControlFlags cameraControlFlags;
            camControl.GetRange(cameraControlType, out min, out max, out steppingDelta, out defaultValue, out cameraControlFlags);
            // Mirror of IncreaseValue: with min 0 and step 10, a value of 5 stays 5 because 5 - 10
            // falls below min.
            if ((cameraControlFlags & CameraControlFlags.Manual) == CameraControlFlags.Manual && !(value - steppingDelta < min))
                camControl.Set(cameraControlType, value - steppingDelta, CameraControlFlags.Manual);
        }

        private static int GetCurrentValue(IAMCameraControl camControl, CameraControlProperty cameraControlType) {
            int value;
            CameraControlFlags cameraControlFlags;
            camControl.Get(cameraControlType, out value, out cameraControlFlags);
            return value;
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        public override void Reset() {
            ResetPosition();
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        private void ResetPosition() {
            if (GetVideoDevice() == null) return;
            var camControl = (IAMCameraControl)GetVideoDevice();
            // Pan and tilt go to 0 without a range or flag check, while zoom goes to the lowest
            // value GetRange reports.
            camControl.Set(CameraControlProperty.Pan, 0, CameraControlFlags.Manual);
            camControl.Set(CameraControlProperty.Tilt, 0, CameraControlFlags.Manual);
            int min, max, step, defaultValue;
            CameraControlFlags cameraControlFlags;
            camControl.GetRange(CameraControlProperty.Zoom, out min, out max, out step, out defaultValue, out cameraControlFlags);
            // GetRange reports capabilities, not a mode, so zoom is set to Manual like pan and
            // tilt.
            camControl.Set(CameraControlProperty.Zoom, min, CameraControlFlags.Manual);
        }

        /// <summary>
        /// Left lowers the pan value and Right raises it, one stepping delta each; other values do
        /// nothing.
        /// </summary>
        protected override void ApplyPan(PanDirection panDirection) {
            switch (panDirection) {
                case PanDirection.Left:
                    DecreaseValue(CameraControlProperty.Pan);
                    break;
                case PanDirection.Right:
                    IncreaseValue(CameraControlProperty.Pan);
                    break;
            }
        }

        protected override void ApplyTilt(TiltDirection tiltDirection) {
            switch (tiltDirection) {
                case TiltDirection.Up:
                    IncreaseValue(CameraControlProperty.Tilt);
                    break;
                case TiltDirection.Down:
                    DecreaseValue(CameraControlProperty.Tilt);
                    break;
            }
        }

        public override void Dispose() {
            // The field is null afterwards, so a later property or move call on this instance
            // binds the device again.
            if (videoDevice != null) ReleaseComObject(ref videoDevice);
        }
    }
}
