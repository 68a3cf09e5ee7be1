namespace Camera.ComponentContracts
{
    /// <summary>
    /// State of a camera's capture. The parts name the same states differently; those names are
    /// aliases of one value. Stopped is the value a new camera starts with.
    /// </summary>
    public enum CaptureState
    {
        Stopped = 0,
        CaptureStopped = Stopped,
        Starting,
        CaptureStarting = Starting,
        StartingCapture = Starting,
        Started,
        CaptureInProgress = Started,
        Capturing = Started,
        Stopping,
        Failed,
        CaptureFailed = Failed,
        StoppedWithErrors = Failed,
        NotConfigured,
        CaptureNotStarted = NotConfigured
    }

    public enum AudioCaptureState
    {
        Idle = 0,
        NotCapturing = Idle,
        StartingCapture,
        Starting = StartingCapture,
        Capturing,
        Failed
    }

    /// <summary>
    /// Why capture failed. Names of the parts that mean the same failure are aliases of one value.
    /// </summary>
    public enum CaptureFailureReason
    {
        Unknown = 0,
        CameraUnplugged,
        DeviceDisconnected = CameraUnplugged,
        PreviewStopped = CameraUnplugged,
        // A camera that cannot be reached, under the names the grabbers and the URL testers set.
        ConnectionFailed,
        HostNotAvailable = ConnectionFailed,
        ConnectionNotAvailable = ConnectionFailed,
        VideoSourceOffline = ConnectionFailed,
        NoNetwork,
        HttpResponseInvalid,
        AccessDenied,
        AccessProhibitedByProxy,
        BadGateway,
        WebRequestCanceled,
        NoImageCaptured,
        ComponentFailure,
        CoreCaptureFailureReasonErr = ComponentFailure,
        FlowGraphCannotBeCreated,
        CannotOpenDevice,
        DeviceNotSupported = CannotOpenDevice,
        UnableToGetCameraResolution,
        ResolutionNotAvailable = UnableToGetCameraResolution,
        VideoCaptureFormatMightNotBeCompatible,
        ColorFormatNotSupported = VideoCaptureFormatMightNotBeCompatible,
        FrameRateNotSupported,
        FailedToGetCameraVersion,
        FailedToGetCameraHardwareIdAsync,
        InvalidTextureFormat,
        TextureCreationFailed,
        BandwidthExceedErrorNotSet,
        AdjustDelayBeforeRetry
    }

    public enum CaptureStopReason
    {
        None = 0,
        Explicit,
        Manual = Explicit,
        CriticalSettingsChanged,
        UsbCameraUnplugged,
        VideoResolutionChanged
    }

    public enum PanDirection
    {
        Left,
        Right
    }

    public enum TiltDirection
    {
        Up,
        Down
    }

    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut
    }
}
