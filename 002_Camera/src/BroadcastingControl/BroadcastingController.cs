/*
 * Ties one camera to a single frame broadcaster built from the camera's broadcasting settings. The
 * constructor creates and starts the broadcaster. Frames are forwarded only while the camera
 * reports it is broadcasting, and broadcaster events are relayed to the camera, with port and IP
 * changes copied back into the settings object. A manual reset event tracks whether the
 * broadcaster is running, so disposal can stop it and block until it has actually stopped. A
 * settings change either triggers a camera-driven restart or, when only the IP address differs, is
 * swapped in place.
 */
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System;
using Camera.ComponentContracts;
using Camera;
using System.Net.NetworkInformation;
using Camera.Settings2;
namespace BroadcastingControl {
    internal class BroadcastingController: IDisposable {
        private readonly Camera.Camera camera;
        private IFrameBroadcaster broadcaster;
        /// <summary>
        /// Set while no broadcast is running and reset by BroadcastingStarted; it starts set
        /// because nothing has started yet.
        /// </summary>
        private readonly ManualResetEvent broadcasterStoppedEvent;
        /// <summary>
        /// Held by Dispose and GetActiveViewers so a viewer query never reaches a broadcaster that
        /// is being torn down or has been nulled.
        /// </summary>
        private readonly object syncRoot;
        /// <summary>
        /// The port switch and IP change handlers write into this object, and ApplySettings can
        /// replace it.
        /// </summary>
        private IBroadcastingSettings settings;
        public BroadcastingController(Camera.Camera camera, IFactory factory) {
            this.camera = camera;
            broadcasterStoppedEvent = new ManualResetEvent(true);
            syncRoot = new object();
            settings = this.camera.Settings.BroadcastingSettings;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            StartBroadcaster(factory);
        }
        /// <summary>
        /// Only a loss of network is acted on and regaining it is ignored; even then, only webcam
        /// capture stops broadcasting, while other capture kinds keep going.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) {
            if (e.IsAvailable) {
                return;
            }
            if (IsWebcamCapture(camera)) {
                camera.StopBroadcasting(ReasonForStoppingBroadcasting.NetworkFailure);
            }
        }
        private static bool IsWebcamCapture(Camera.ICamera camera) {
            return camera.Settings.CaptureSettings is IWebcamCaptureSettings;
        }
        private void StartBroadcaster(IFactory factory) {
            // create a fresh broadcaster with the most recent settings
            broadcaster = factory.CreateBroadcaster(settings);
            // the manual reset event must be set to be consistent with the broadcaster status when signal the event
            SubscribeToBroadcasterEvents(broadcaster);
            broadcaster.StartBroadcasting(5);
        }
        private void SubscribeToBroadcasterEvents(IFrameBroadcaster frameBroadcaster) {
            frameBroadcaster.BroadcastingStarted += OnBroadcastingStarted;
            frameBroadcaster.BroadcastingStopped += OnBroadcastingStopped;
            frameBroadcaster.BroadcastingFailed += OnBroadcastingFailed;
            frameBroadcaster.BroadcastingPortSwitched += OnBroadcastingPortSwitched;
            frameBroadcaster.BroadcastingIpAddressChanged += OnBroadcastingIpAddressChanged;
        }
        private void OnBroadcastingStarted(object sender, EventArgs e) {
            broadcasterStoppedEvent.Reset();
        }
        private void OnBroadcastingStopped(object sender, EventArgs e) {
            broadcasterStoppedEvent.Set();
        }
        /// <summary>
        /// Failures are relayed to the camera unchanged; this controller does not stop or reset
        /// anything itself.
        /// </summary>
        private void OnBroadcastingFailed(object sender, BroadcastingFailedEventArgs e) {
            camera.RaiseBroadcastingFailedEvent(e);
        }
        private void OnBroadcastingPortSwitched(object sender, BroadcastingPortSwitchedEventArgs e) {
            settings.Port = e.NewBroadcastingPort;
            camera.RaiseBroadcastingPortSwitchedEvent(e);
        }
        private void OnBroadcastingIpAddressChanged(object sender, Camera.BroadcastingIPAddressChangedEventArgs e) {
            settings.BroadcastingIpAddress = e.IPAddress;
            camera.RaiseIpAddressChangeEvent(e.IPAddress);
        }
        /// <summary>
        /// Frames arriving while the camera is not in the Broadcasting state are silently dropped.
        /// </summary>
        public void BroadcastFrame(Image frame) {
            if (IsBroadcasting()) {
                broadcaster.BroadcastFrame(frame);
            }
        }
        private bool IsBroadcasting() {
            return camera.BroadcastingStatus == BroadcastingState.Broadcasting;
        }
        /// <summary>
        /// Compares against the settings the broadcaster currently holds, not the field. A critical
        /// difference hands the restart to the camera. Otherwise only an IP address change is
        /// applied in place: it updates both the broadcaster and the field and announces the new
        /// address, and identical addresses do nothing.
        /// </summary>
        public void ApplySettings(IBroadcastingSettings newSettings) {
            IBroadcastingSettings currentSettings = broadcaster.Settings;
            bool criticalSettingsChanged = !((ICriticalSettingsEquatable)newSettings).CriticalSettingsEquals(currentSettings);
            if (criticalSettingsChanged) {
                camera.RestartBroadcast(ReasonForStoppingBroadcasting.CriticalBroadcastingSettingsChanged, ReasonForStartingBroadcasting.CriticalBroadcastingSettingsChanged);
            } else {
                bool sameIpAddress = newSettings.BroadcastingIpAddress.Equals(currentSettings.BroadcastingIpAddress);
                if (sameIpAddress) {
                    return;
                }
                broadcaster.Settings = settings = newSettings;
                camera.RaiseIpAddressChangeEvent(newSettings.BroadcastingIpAddress);
            }
        }
        /// <summary>
        /// Order matters: StopBroadcaster waits for BroadcastingStopped, which only reaches this
        /// controller while it is still subscribed, so the unsubscribing in DisposeBroadcaster must
        /// come after it.
        /// </summary>
        public void Dispose() {
            lock (syncRoot) {
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                StopBroadcaster();
                DisposeBroadcaster();
            }
        }
        private void StopBroadcaster() {
            broadcaster.StopBroadcasting();
            broadcasterStoppedEvent.WaitOne();
        }
        private void DisposeBroadcaster() {
            UnsubscribeFromBroadcasterEvents();
            broadcaster.Dispose();
            // Nulling lets GetActiveViewers return null after disposal instead of calling a
            // disposed broadcaster.
            broadcaster = null;
        }
        private void UnsubscribeFromBroadcasterEvents() {
            // unsubscribe from broadcaster events
            broadcaster.BroadcastingStarted -= OnBroadcastingStarted;
            broadcaster.BroadcastingStopped -= OnBroadcastingStopped;
            broadcaster.BroadcastingFailed -= OnBroadcastingFailed;
            broadcaster.BroadcastingPortSwitched -= OnBroadcastingPortSwitched;
            broadcaster.BroadcastingIpAddressChanged -= OnBroadcastingIpAddressChanged;
        }
        public IEnumerable<BroadcastViewerInfo> GetActiveViewers() {
            lock (syncRoot) {
                return broadcaster == null ? null : broadcaster.GetActiveBroadcastViewers();
            }
        }
    }
}
