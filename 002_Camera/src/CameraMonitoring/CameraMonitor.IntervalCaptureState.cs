namespace CameraMonitoring
{
    internal partial class CameraMonitor
    {
        /// <summary>
        /// Where a timed recording or photo series stands between its timer ticks.
        /// </summary>
        private enum IntervalCaptureState
        {
            Undefined,
            RecordingCamera,
            WaitingBeforeNextRecording
        }
    }
}
