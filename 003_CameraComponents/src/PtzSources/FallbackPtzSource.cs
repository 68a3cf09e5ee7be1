namespace PtzSources {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using Camera.ComponentContracts;
    using Camera.Settings2;
    using Camera.Settings2.IPCameraModels;
    using CameraComponents;
    using PtzCameraControl;

    /// <summary>
    /// Moves a camera that is not ONVIF with the pan, tilt, zoom, home and stop commands its brand
    /// and model list in the camera-model catalogue, sent over HTTP. A camera that is not an IP
    /// camera, or whose model the catalogue doesn't know, has no commands and supports nothing.
    /// </summary>
    internal sealed class FallbackPtzSource : PtzHelperBase {
        private readonly IIPCameraCaptureSettings captureSettings;
        private readonly IIPCameraModel model;

        public FallbackPtzSource(ICaptureSettings captureSettings, int customDegree)
            : base(customDegree) {
            this.captureSettings = captureSettings as IIPCameraCaptureSettings;
            model = ReadModel(this.captureSettings);
        }

        public override bool SupportsPan {
            get { return model != null && model.HasPanSupport; }
        }

        public override bool SupportsTilt {
            get { return model != null && model.HasTiltSupport; }
        }

        public override bool SupportsZoom {
            get { return model != null && model.HasZoomSupport; }
        }

        public override bool SupportsReset {
            get { return model != null && model.HasHomeCmd; }
        }

        /// <summary>
        /// The catalogue ships in the program's folder, as for the image addresses.
        /// </summary>
        private static IIPCameraModel ReadModel(IIPCameraCaptureSettings settings) {
            if (settings == null || string.IsNullOrEmpty(settings.BrandName)) return null;
            var reader = new CameraModelReaderUsingXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.Path), Resources.FileName);
            try {
                return reader.GetModel(settings.BrandName, settings.ModelName);
            } catch (BrandNotSupportedException) {
                return null;
            } catch (ModelNameNotSupportedException) {
                return null;
            }
        }

        /// <summary>
        /// A video server's commands take the number of the camera chosen on it.
        /// </summary>
        private bool HasCameraNumber() {
            return model.IsVideoServer && captureSettings.CameraNumber != null && model.SupportedCameraNumbers.ContainsKey(captureSettings.CameraNumber);
        }

        private void Move(MovementDirection direction) {
            if (model == null) return;
            Send(HasCameraNumber() ? model.GetMovementCmds(direction, captureSettings.CameraNumber) : model.GetMovementCmds(direction));
        }

        protected override void ApplyPan(PanDirection panDirection) {
            Move(panDirection == PanDirection.Left ? MovementDirection.Left : MovementDirection.Right);
        }

        protected override void ApplyTilt(TiltDirection tiltDirection) {
            Move(tiltDirection == TiltDirection.Up ? MovementDirection.Up : MovementDirection.Down);
        }

        public override void Zoom(ZoomDirection direction) {
            if (model == null) return;
            Send(HasCameraNumber() ? model.GetZoomCmds(direction, captureSettings.CameraNumber) : model.GetZoomCmds(direction));
        }

        public override void Reset() {
            Move(MovementDirection.Home);
        }

        public override void StopPanTiltAction() {
            if (model != null && model.StopPanTiltCmd != null) Send(new[] { model.StopPanTiltCmd });
        }

        /// <summary>
        /// Commands are paths on the camera's web server. The answer is not read: its arrival
        /// means the camera took the command. A camera that can't be reached just doesn't move.
        /// </summary>
        private void Send(IEnumerable<string> commands) {
            if (commands == null) return;
            foreach (var command in commands) {
                try {
                    var request = (HttpWebRequest)WebRequest.Create("http://" + captureSettings.IPAddress + ":" + captureSettings.HttpPort + "/" + command.TrimStart('/'));
                    if (captureSettings.IsAuthenticationRequired) {
                        request.PreAuthenticate = true;
                        request.Credentials = new NetworkCredential(captureSettings.UserName, captureSettings.Password);
                    }
                    request.GetResponse().Close();
                } catch (WebException) {
                }
            }
        }

        public override void Dispose() {
        }
    }
}
