namespace PtzSources {
    using System.Drawing;
    using Camera.ComponentContracts;
    using PtzCameraControl;

    /// <summary>
    /// Hands every call on to the inner PTZ source under one lock, so a source never sees two
    /// calls at once. The inner source already maps pan and tilt by the mounting rotation; the
    /// rotation given here is not applied again.
    /// </summary>
    internal sealed class PtzHelper : IPtzHelper {
        private readonly object syncRoot = new object();
        private readonly PtzHelperBase inner;

        public PtzHelper(PtzHelperBase inner, int rotationDegree) {
            this.inner = inner;
        }

        public bool SupportsPan {
            get { lock (syncRoot) return inner.SupportsPan; }
        }

        public bool SupportsTilt {
            get { lock (syncRoot) return inner.SupportsTilt; }
        }

        public bool SupportsZoom {
            get { lock (syncRoot) return inner.SupportsZoom; }
        }

        public bool SupportsReset {
            get { lock (syncRoot) return inner.SupportsReset; }
        }

        public void Pan(PanDirection panDirection) {
            lock (syncRoot) inner.Pan(panDirection);
        }

        public void Tilt(TiltDirection tiltDirection) {
            lock (syncRoot) inner.Tilt(tiltDirection);
        }

        public void Zoom(ZoomDirection direction) {
            lock (syncRoot) inner.Zoom(direction);
        }

        public void Reset() {
            lock (syncRoot) inner.Reset();
        }

        public void StopPanTiltAction() {
            lock (syncRoot) inner.StopPanTiltAction();
        }

        public void ApplyDigitalPtzToImage(ref Image image) {
            lock (syncRoot) inner.ApplyDigitalPtzToImage(ref image);
        }

        public void Dispose() {
            lock (syncRoot) inner.Dispose();
        }
    }
}
