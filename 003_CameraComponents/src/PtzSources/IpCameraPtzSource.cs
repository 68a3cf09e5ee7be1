namespace PtzSources {
    using System.Threading;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using Onvif;
    using PtzCameraControl;

    /// <summary>
    /// Moves an ONVIF camera through its PTZ service. Pan and tilt run as continuous moves until
    /// StopPanTiltAction; a zoom is a short continuous zoom, one step per call, as the other
    /// sources zoom.
    /// </summary>
    internal sealed class IpCameraPtzSource : PtzHelperBase {
        private const float Speed = 0.5f;
        private const int ZoomStepMilliseconds = 200;

        private readonly IIPCameraCaptureSettings captureSettings;
        private OnvifCamera camera;

        public IpCameraPtzSource(IIPCameraCaptureSettings captureSettings, int customDegree)
            : base(customDegree) {
            this.captureSettings = captureSettings;
        }

        /// <summary>
        /// The camera tells only whether it has a PTZ service, so pan, tilt, zoom and home all
        /// follow that.
        /// </summary>
        public override bool SupportsPan {
            get { return GetCamera() != null && camera.IsPtzSupported; }
        }

        public override bool SupportsTilt {
            get { return SupportsPan; }
        }

        public override bool SupportsZoom {
            get { return SupportsPan; }
        }

        public override bool SupportsReset {
            get { return SupportsPan; }
        }

        /// <summary>
        /// Connects on first use and keeps the connection; a failed connection is not kept, so
        /// the next call tries again.
        /// </summary>
        private OnvifCamera GetCamera() {
            if (camera != null) return camera;
            var credentials = new Credentials { UserName = captureSettings.UserName, Password = captureSettings.Password };
            var connecting = new OnvifCamera(captureSettings.IPAddress, captureSettings.HttpPort, credentials);
            if (connecting.Connect()) camera = connecting;
            else connecting.Dispose();
            return camera;
        }

        protected override void ApplyPan(PanDirection panDirection) {
            // ONVIF velocities are positive to the right and up.
            Move(panDirection == PanDirection.Left ? -Speed : Speed, 0, 0);
        }

        protected override void ApplyTilt(TiltDirection tiltDirection) {
            Move(0, tiltDirection == TiltDirection.Up ? Speed : -Speed, 0);
        }

        public override void Zoom(ZoomDirection direction) {
            if (!Move(0, 0, direction == ZoomDirection.ZoomIn ? Speed : -Speed)) return;
            Thread.Sleep(ZoomStepMilliseconds);
            camera.StopMove();
        }

        private bool Move(float panSpeed, float tiltSpeed, float zoomSpeed) {
            return GetCamera() != null && camera.ContinuousMove(panSpeed, tiltSpeed, zoomSpeed);
        }

        public override void StopPanTiltAction() {
            if (GetCamera() != null) camera.StopMove();
        }

        public override void Reset() {
            if (GetCamera() != null) camera.GoToHomePosition();
        }

        public override void Dispose() {
            if (camera != null) camera.Dispose();
            camera = null;
        }
    }
}
