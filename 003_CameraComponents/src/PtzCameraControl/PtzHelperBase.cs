/*
 * Turns pan and tilt requests into device moves according to a fixed image rotation in degrees, so
 * subclasses only implement unrotated moves. At 0 or 360 degrees Pan and Tilt pass straight to
 * ApplyPan and ApplyTilt; any other value goes through 90-degree sectors centred on 0, 90, 180 and
 * 270. Zoom, reset, stopping and disposal are left wholly to the subclass.
 */
namespace PtzCameraControl {
    using System;
    using System.Drawing;
    using Camera.ComponentContracts;

    internal abstract class PtzHelperBase : IPtzHelper, IDisposable {
        /// <summary>
        /// Set once by the constructor; values below 0 or above 360 match no sector, so rotated pan
        /// and tilt then do nothing.
        /// </summary>
        private readonly int rotationDegree;

        public abstract bool SupportsPan { get; }
        public abstract bool SupportsTilt { get; }
        public abstract bool SupportsZoom { get; }
        public abstract bool SupportsReset { get; }


        protected abstract void ApplyPan(PanDirection panDirection);
        protected abstract void ApplyTilt(TiltDirection tiltDirection);
        public abstract void StopPanTiltAction();
        public abstract void Zoom(ZoomDirection direction);
        public abstract void Reset();
        public abstract void Dispose();

        protected PtzHelperBase(int customDegree) {
            rotationDegree = customDegree;
        }

        public void Pan(PanDirection panDirection) {
            if (IsRotated()) PanRotated(panDirection);
            else
                ApplyPan(panDirection);
        }

        private bool IsRotated() {
            // 360 counts as unrotated like 0; a value such as 30 counts as rotated, but its sector
            // maps each move to itself.
            return rotationDegree != 0 && rotationDegree != 360;
        }

        private void PanRotated(PanDirection panDirection) {
            switch (panDirection) {
                case PanDirection.Left: {
                    // The four ranges are disjoint, so at most one Apply call runs. Example: at 90
                    // degrees a Left pan becomes Tilt Up, at 180 a Right pan, at 270 Tilt Down.
                    if ((rotationDegree >= 315 && rotationDegree <= 360) || (rotationDegree >= 0 && rotationDegree < 45))
                        ApplyPan(PanDirection.Left);
                    if (rotationDegree >= 45 && rotationDegree < 135)
                        ApplyTilt(TiltDirection.Up);
                    if (rotationDegree >= 135 && rotationDegree < 225)
                        ApplyPan(PanDirection.Right);
                    if (rotationDegree >= 225 && rotationDegree < 315)
                        ApplyTilt(TiltDirection.Down);
                } break;
                case PanDirection.Right: {
                    if ((rotationDegree >= 315 && rotationDegree <= 360) || (rotationDegree >= 0 && rotationDegree < 45))
                        ApplyPan(PanDirection.Right);
                    if (rotationDegree >= 45 && rotationDegree < 135)
                        ApplyTilt(TiltDirection.Down);
                    if (rotationDegree >= 135 && rotationDegree < 225)
                        ApplyPan(PanDirection.Left);
                    if (rotationDegree >= 225 && rotationDegree < 315)
                        ApplyTilt(TiltDirection.Up);
                } break;
            }
        }

        public void Tilt(TiltDirection tiltDirection) {
            if (IsRotated()) TiltRotated(tiltDirection);
            else
                ApplyTilt(tiltDirection);
        }

        /// <summary>
        /// Uses the same sectors as PanRotated, applied to tilt: at 90 degrees Up becomes a Right
        /// pan and at 270 a Left pan; at 180 Up and Down swap.
        /// </summary>
        private void TiltRotated(TiltDirection tiltDirection) {
            switch (tiltDirection) {
                case TiltDirection.Up: {
                    if ((rotationDegree >= 315 && rotationDegree <= 360) || (rotationDegree >= 0 && rotationDegree < 45))
                        ApplyTilt(TiltDirection.Up);
                    if (rotationDegree >= 45 && rotationDegree < 135)
                        ApplyPan(PanDirection.Right);
                    if (rotationDegree >= 135 && rotationDegree < 225)
                        ApplyTilt(TiltDirection.Down);
                    if (rotationDegree >= 225 && rotationDegree < 315)
                        ApplyPan(PanDirection.Left);
                } break;
                case TiltDirection.Down: {
                    if ((rotationDegree >= 315 && rotationDegree <= 360) || (rotationDegree >= 0 && rotationDegree < 45))
                        ApplyTilt(TiltDirection.Down);
                    if (rotationDegree >= 45 && rotationDegree < 135)
                        ApplyPan(PanDirection.Left);
                    if (rotationDegree >= 135 && rotationDegree < 225)
                        ApplyTilt(TiltDirection.Up);
                    if (rotationDegree >= 225 && rotationDegree < 315)
                        ApplyPan(PanDirection.Right);
                } break;
            }
        }

        /// <summary>
        /// The default leaves the image untouched; DirectShowPtzController does not override it.
        /// </summary>
        public virtual void ApplyDigitalPtzToImage(ref Image image) {
        }
    }
}
