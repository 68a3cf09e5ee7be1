namespace CaptureErrors {
    using Camera.ComponentContracts;

    /// <summary>
    /// A capture failure as HResultConverter reports it: the reason and a short message.
    /// </summary>
    internal sealed class CaptureErrorInfo {
        private readonly CaptureFailureReason failureReason;
        private readonly string description;

        public CaptureErrorInfo(CaptureFailureReason failureReason, string description) {
            this.failureReason = failureReason;
            this.description = description;
        }

        public CaptureFailureReason GetFailureReason() {
            return failureReason;
        }

        public string GetFailureDescription() {
            return description;
        }
    }
}
