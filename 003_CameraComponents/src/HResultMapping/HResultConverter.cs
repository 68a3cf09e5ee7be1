/*
 * Maps a capture error number to a failure reason and a matching message, wrapped in a
 * CaptureErrorInfo.
 */
namespace HResultMapping {
    using Camera.ComponentContracts;

    internal static class HResultConverter {
        public static CaptureErrors.CaptureErrorInfo ToFailureResult(int errorNumber) {
            string failureReasonStr;
            CaptureFailureReason failureReason;
            switch (errorNumber) {
                // These hex constants exceed int.MaxValue, so unchecked casts turn them into the
                // negative int values that the error numbers arrive as.
                case unchecked((int) 0x80004003):
                    failureReason = CaptureFailureReason.FlowGraphCannotBeCreated;
                    failureReasonStr = "Graph cannot be created.";
                    break;
                case unchecked((int) 0x800705AA):
                    failureReason = CaptureFailureReason.UnableToGetCameraResolution;
                    failureReasonStr = "Unable to obtain camera resolution.";
                    break;
                // Both codes map to the same reason and message.
                case unchecked((int) 0x80040217):
                case unchecked((int) 0x8007001F):
                    failureReason = CaptureFailureReason.VideoCaptureFormatMightNotBeCompatible;
                    failureReasonStr = "Capture format used might not be compatible.";
                    break;
                // Any code not listed above, zero included, maps to Unknown with a generic
                // message.
                default:
                    failureReason = CaptureFailureReason.Unknown;
                    failureReasonStr = "Unknown reason.";
                    break;
            }

            return new CaptureErrors.CaptureErrorInfo(failureReason, failureReasonStr);
        }
    }
}
