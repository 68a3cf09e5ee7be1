using System;
using System.Drawing;
using System.Windows.Forms;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;
using SettingsFactory = Camera.Settings2.SettingsFactory;
using DrawingUtilities = DSUtilities.Drawing.DrawingUtilities;
using DpiScaleFactors = DSUtilities.DpiScaleFactors;

namespace ThumbnailStripControl
{
    /// <summary>
    /// Panel that shows a scaled live preview of one camera, optionally rotated and overlaid with
    /// motion-detection areas, plus a centered status message and an optional retry link.
    /// </summary>
    public sealed class CameraPreviewPanel : Panel
    {
        #region ---------------------------- Fields ----------------------------

        /// <summary>
        /// Guards the rotation filter and the picture box image, which are used both by the frame
        /// callback and by the UI thread.
        /// </summary>
        private readonly object _syncLock;
        private readonly PictureBox _pictureBox;
        /// <summary>
        /// Built on first use so that MonitoringSettings can be assigned after construction; it
        /// must be set before EnableMaskArea is turned on, and later changes to it are not picked
        /// up once the filter exists.
        /// </summary>
        private readonly Lazy<IFrameFilter> _maskAreaFilter;
        private ICamera _camera;
        private Label _shortMessageLabel;
        private IFrameFilter _rotationFilter;
        private ToolTip _tooltip;
        private LinkLabel _tryAgainLinkLabel;
        private int _rotationAngle;
        private IFrameStream _previewFrameStream;

        #endregion ////////////////////////// Fields ///////////////////////////

        #region ------------------------- Properties --------------------------

        /// <summary>
        /// Determines whether to show <see cref="_tryAgainLinkLabel"/> in case of <see cref="CaptureState.CaptureFailed"/>.
        /// </summary>
        public bool IsToShowRetryLinkLabel { get; set; }

        /// <summary>
        /// Determines whether to show/hide <see cref="_tryAgainLinkLabel"/> on <see cref="CaptureState.CaptureFailed"/> event.
        /// </summary>
        public bool IsCameraAddedInApplication { get; set; }

        /// <summary>
        /// Gets or sets the rotation of the preview being displayed.
        /// </summary>
        public int RotationAngle
        {
            get
            {
                return _rotationAngle;
            }

            set
            {
                // Skips rebuilding the filter when the angle is unchanged; the compare happens
                // outside the lock, so concurrent setters may both rebuild.
                if (_rotationAngle == value) return;
                lock (_syncLock)
                {
                    // The old filter is disposed and replaced under the same lock that
                    // OnNewFrameArrived holds while rotating, so a frame never reaches a disposed
                    // filter.
                    _rotationAngle = value;

                    DisposeObj(ref _rotationFilter);
                    CreateRotationFilter(_rotationAngle);
                }
            }
        }

        #region ---------------- PreviewStarted ----------------

        /// <summary>
        /// Occurs when the video preview has started.
        /// </summary>
        public event EventHandler PreviewStarted;

        /// <summary>
        /// Raises the <see cref="PreviewStarted" /> event.
        /// </summary>
        private void OnPreviewStarted()
        {
            // Copies the delegate first so a handler removed on another thread between the null
            // check and the call cannot cause a NullReferenceException.
            var eLocal = PreviewStarted;
            if (eLocal != null)
                eLocal(this, EventArgs.Empty);
        }

        #endregion ------------- PreviewStarted --------------

        /// <summary>
        /// Gets or sets a value indicating whether the ROI markings for motion detection should be shown.
        /// </summary>
        public bool EnableMaskArea { get; set; }

        /// <summary>
        /// Sets the camera to display in the control.
        /// </summary>
        public ICamera Camera
        {
            get
            {
                return _camera;
            }

            set
            {
                // Detaches from the previous camera before anything else so its stream and events
                // stop feeding this panel while the new one is wired up.
                if (_camera != null)
                {
                    DisposeFrameStream();
                    RemoveCameraEventHandlers(_camera);
                }

                // Invoke rather than BeginInvoke: the "no camera" text must be in place before the
                // new camera's status message below overwrites it. Invoke needs a handle, hence
                // the check; it blocks if the setter runs on a non-UI thread.
                if (IsHandleCreated)
                {
                    Invoke((MethodInvoker)SetDefaultCameraShortMessage);
                }

                // The stream was already disposed above when _camera was non-null, so this call
                // finds a null stream and returns.
                if (value == null && _camera != null)
                    DisposeFrameStream();
                _camera = value;

                // A null camera leaves the panel showing the "no camera" message with no stream
                // attached.
                if (_camera == null) return;

                // A camera that is already capturing will not raise CaptureStarted again, so
                // PreviewStarted is raised here instead.
                if (_camera.CaptureStatus == CaptureState.CaptureInProgress)
                    OnPreviewStarted();

                AddCameraEventHandlers(_camera);
                // Runs on the calling thread and touches the labels directly, so the setter is
                // expected to be called from the UI thread.
                SetPreviewMessage(_camera.CaptureStatus);
                // The frame handler is attached last, after _camera is assigned, because
                // OnNewFrameArrived returns early while _camera is null.
                _previewFrameStream = _camera.CreateRawFrameStream();
                _previewFrameStream.NewFrameArrived += OnNewFrameArrived;
            }
        }

        private void DisposeFrameStream()
        {
            // Safe to call repeatedly; the null check makes a second call a no-op.
            if (_previewFrameStream == null)
                return;
            // Unsubscribes before disposing so no further frames reach the handler from a stream
            // being torn down.
            _previewFrameStream.NewFrameArrived -= OnNewFrameArrived;
            _previewFrameStream.Dispose();
            _previewFrameStream = null;
        }

        /// <summary>
        /// Gets or sets motion detection related settings.
        /// </summary>
        public IMonitoringSettings MonitoringSettings { get; set; }

        #endregion ////////////////////// Properties ///////////////////////

        #region -------------------------- Ctor -------------------------

        /// <summary>
        /// Initializes a new instance of <see cref="CameraPreviewPanel"/> class.
        /// </summary>
        public CameraPreviewPanel()
        {
            // Created before anything else because the RotationAngle setter and the frame handler
            // lock on it.
            _syncLock = new object();
            SetStyles();
            IsToShowRetryLinkLabel = true;
            BackColor = System.Drawing.Color.Black;

            _pictureBox = CreatePictureBox();
            _shortMessageLabel = CreateShortMessageLabel();
            // Both labels must exist before this call because it positions the link under
            // _shortMessageLabel.Bottom.
            _tryAgainLinkLabel = CreateTryAgainLinkLabel();

            // The labels are children of the picture box, not the panel, so they draw over the
            // image and are hidden with it.
            _pictureBox.Controls.Add(_shortMessageLabel);
            _pictureBox.Controls.Add(_tryAgainLinkLabel);

            Controls.Add(_pictureBox);
            AddLabelEventHandler();
            _tooltip = new ToolTip {AutoPopDelay = 20000, InitialDelay = 1000};
            // Must come after AddLabelEventHandler is wired and after the labels are created; the
            // default state is "no camera".
            SetCameraMessage(Messages.NoCamera(), false);
            // Default thumbnail size of 120 x 90 pixels, a 4:3 box; it raises OnResize, which
            // recentres the message label.
            Size = new System.Drawing.Size(120, 90);
            _maskAreaFilter = GetLazyMaskAreaFilter();
        }

        #endregion ///////////////////////// Ctor //////////////////////////

        // ------------------------- Overridden Control methods -------------------------

        /// <summary>
        /// Handles the Resize event of the control.
        /// </summary>
        /// <param name="eventargs">The EventArgs object that contains the event data.</param>
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // Only the message label is recentred here; the retry link is repositioned only when
            // it is next shown.
            _shortMessageLabel.Location = ComputeCenterLocation(_shortMessageLabel);
        }

        #region ------------------------- CreateTryAgainLinkLabel -------------------------

        /// <summary>
        /// Creates Label for "try again" option.
        /// </summary>
        /// <returns>Returns LinkLabel object.</returns>
        private LinkLabel CreateTryAgainLinkLabel()
        {
            // Assigns the field as well as returning it because RePositionRetryLink reads
            // _tryAgainLinkLabel.
            _tryAgainLinkLabel = new LinkLabel();
            _tryAgainLinkLabel.Click += OnClicked;
            _tryAgainLinkLabel.AutoSize = true;
            _tryAgainLinkLabel.BackColor = System.Drawing.Color.Transparent;
            _tryAgainLinkLabel.Font = new System.Drawing.Font(Font.FontFamily, 10f);
            _tryAgainLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            _tryAgainLinkLabel.LinkColor = SystemColors.HotTrack;
            // Keeps the same color while the link is pressed so clicking gives no color flash.
            _tryAgainLinkLabel.ActiveLinkColor = _tryAgainLinkLabel.LinkColor;
            _tryAgainLinkLabel.Text = Messages.TryAgainLinkText();
            // Positioned at this point against the panel's default size; it is placed again by
            // EnableTryAgainLinkLabel before it is ever shown.
            RePositionRetryLink();
            return _tryAgainLinkLabel;
        }

        #endregion ----------------------- CreateTryAgainLinkLabel -----------------------

        // ------------------------- Helper methods -------------------------

        #region ----------------------- CreateRotationFilter ----------------------

        /// <summary>
        /// Creates rotation filter depending on rotation angle.
        /// </summary>
        private void CreateRotationFilter(int rotationAngle)
        {
            IRotationSettings set = SettingsFactory.Instance.CreateRotationSettings();
            // Rotation is always enabled here; a zero angle is instead filtered out in
            // OnNewFrameArrived, which skips the filter.
            set.EnableRotation = true;
            set.RotationAngle = rotationAngle;
            _rotationFilter = new CameraComponents.Factory().CreateRotationFilter(set.RotationAngle);
        }

        #endregion ------------------ CreateRotationFilter -------------------

        #region --------------------- SetPreviewMessage ---------------------

        /// <summary>
        /// Sets image and tryAgain status according to the given <see cref="CaptureState"/>.
        /// </summary>
        private void SetPreviewMessage(CaptureState captureState)
        {
            switch (captureState)
            {
                case CaptureState.CaptureInProgress:
                    HideMessages();
                    break;
                case CaptureState.CaptureStarting:
                    SetCameraMessage(Messages.StartingPreview(), false);
                    break;
                case CaptureState.CaptureFailed:
                    // Reads the reason from the camera itself, since no event arguments exist when
                    // a camera is assigned while already failed.
                    SetCameraMessage(
                        GetCaptureFailureReasonMessage(_camera.CaptureFailureReason),
                        IsCaptureFailureReasonShouldShowRetryLink(_camera.CaptureFailureReason));
                    break;
                case CaptureState.CaptureNotStarted:
                // Not started and stopped share the same "preview stopped" text.
                case CaptureState.CaptureStopped:
                    SetCameraMessage(Messages.PreviewStopped(), false);
                    break;
            }
        }

        #endregion -------------------- SetPreviewMessage ---------------------

        /// <summary>
        /// Create lazy object for mask area filter.
        /// </summary>
        private Lazy<IFrameFilter> GetLazyMaskAreaFilter()
        {
            // MonitoringSettings is read only when Value is first taken, so a null
            // MonitoringSettings at that point throws inside the lazy factory. The filter scales
            // the areas by the DPI factors so they match the scaled UI.
            return new Lazy<IFrameFilter>(() => new CameraComponents.Factory().CreateMaskAreaFilter(MonitoringSettings));
        }

        #region ------------------------- SetStyles -------------------------

        /// <summary>
        /// Set UI styles to improve rendering performance.
        /// </summary>
        private void SetStyles()
        {
            // Double buffering with all painting in WM_PAINT avoids flicker when a new frame is
            // set many times a second.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        #endregion --------------- SetStyles -----------------

        #region ------------------------ AddCameraEventHandlers ------------------------

        /// <summary>
        /// Adds event handler for <see cref="Camera"/> events.
        /// </summary>
        private void AddCameraEventHandlers(ICamera camera)
        {
            camera.CaptureFailed += OnCameraCaptureFailed;
            camera.CaptureStarted += OnCameraCaptureStarted;
            camera.CaptureStarting += OnCameraCaptureStarting;
        }

        #endregion ------------------- AddCameraEventHandlers ---------------------

        #region ------------------------ RemoveCameraEventHandlers ------------------------

        /// <summary>
        /// Removes event handler for <see cref="Camera"/> events.
        /// </summary>
        private void RemoveCameraEventHandlers(ICamera camera)
        {
            camera.CaptureFailed -= OnCameraCaptureFailed;
            camera.CaptureStarted -= OnCameraCaptureStarted;
            camera.CaptureStarting -= OnCameraCaptureStarting;
        }

        #endregion ------------------- RemoveCameraEventHandlers ---------------------

        #region --------------------------- AddLabelEventHandler --------------------------

        /// <summary>
        /// Adds event handler for label event.
        /// </summary>
        private void AddLabelEventHandler()
        {
            _shortMessageLabel.MouseHover += OnMouseHover;
            _shortMessageLabel.MouseLeave += OnMouseLeave;
        }

        #endregion --------------------- AddLabelEventHandler -----------------------

        #region ---------------------- RemoveLabelEventHandler -----------------------

        /// <summary>
        /// Removes event handler for label event.
        /// </summary>
        private void RemoveLabelEventHandler()
        {
            _shortMessageLabel.MouseHover -= OnMouseHover;
            _shortMessageLabel.MouseLeave -= OnMouseLeave;
        }

        #endregion ---------------- RemoveLabelEventHandler -----------------

        #region ------------------------ CreateShortMessageLabel -----------------------

        /// <summary>
        /// Creates Label for interaction.
        /// </summary>
        /// <returns>Returns Label object.</returns>
        private Label CreateShortMessageLabel()
        {
            return new Label
            {
                AutoSize = true,
                BackColor = System.Drawing.Color.Transparent,
                ForeColor = System.Drawing.Color.White,
                Font = new System.Drawing.Font(Font.FontFamily, 10f),
                TextAlign = ContentAlignment.MiddleCenter
            };
        }

        #endregion --------------------- CreateShortMessageLabel -----------------------

        #region --------------------------- CreatePictureBox ---------------------------

        /// <summary>
        /// Creates Picturebox for camera interact.
        /// </summary>
        /// <returns>Returns picturebox object.</returns>
        private static PictureBox CreatePictureBox()
        {
            return new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.CenterImage
            };
        }

        #endregion ------------------------ CreatePictureBox --------------------------

        #region ---------------------- SetCameraMessage -----------------------

        /// <summary>
        /// Sets the given text in the center of picturebox.
        /// </summary>
        /// <param name="text">The message that is shown.</param>
        /// <param name="showRetryLink">Determines whether to show retry link.</param>
        private void SetCameraMessage(string text, bool showRetryLink = false)
        {
            _shortMessageLabel.Text = text;
            // Ellipsis is only switched on when the message text itself ends with the ellipsis
            // character; OnMouseHover uses this flag to decide whether to show the driver-error
            // tooltip.
            _shortMessageLabel.AutoEllipsis = _shortMessageLabel.Text.EndsWith("\u2026");
            // Recentred on every change because AutoSize changes the label width with its text.
            _shortMessageLabel.Location = ComputeCenterLocation(_shortMessageLabel);
            _shortMessageLabel.Show();

            // Every message that does not ask for the link hides it, so a stale retry link never
            // outlives its failure.
            if (showRetryLink)
                EnableTryAgainLinkLabel();
            else
                _tryAgainLinkLabel.Hide();
        }

        #endregion ------------------ SetCameraMessage -----------------------

        #region ------------------------ ComputeCenterLocation ----------------------

        /// <summary>
        /// Computes the location of the given control.
        /// </summary>
        /// <param name="control">control whose center location to compute.</param>
        /// <returns>computed location of the given control.</returns>
        private Point ComputeCenterLocation(Control control)
        {
            // Integer halves; for a 120 x 90 client area and an 80 x 20 label the result is (60 -
            // 40, 45 - 10) = (20, 35). A label larger than the panel gets a negative coordinate.
            return new Point(ClientRectangle.Width / 2 - control.Width / 2,
                                ClientRectangle.Height / 2 - control.Height / 2);
        }

        #endregion --------------------- ComputeCenterLocation -----------------------

        #region ------------------- RePositionRetryLink -------------------

        /// <summary>
        /// Repositions the <see cref="_tryAgainLinkLabel"/>.
        /// </summary>
        private void RePositionRetryLink()
        {
            Point centerPoint = ComputeCenterLocation(_tryAgainLinkLabel);
            // Centred horizontally but placed directly under the message label, so the message
            // label must already be positioned.
            _tryAgainLinkLabel.Location = new Point(centerPoint.X, _shortMessageLabel.Bottom);
        }

        #endregion ---------------- RepositionRetryLink --------------

        #region ----------------------- DisposeTryAgainLinkLabel -----------------------

        /// <summary>
        /// Disposes all the resource inside <see cref="_tryAgainLinkLabel"/>.
        /// </summary>
        private void DisposeTryAgainLinkLabel()
        {
            if (_tryAgainLinkLabel == null) return;
            // Unhooked and removed from its parent before Dispose, then nulled so a second call
            // returns early.
            _tryAgainLinkLabel.Click -= OnClicked;
            _pictureBox.Controls.Remove(_tryAgainLinkLabel);
            _tryAgainLinkLabel.Dispose();
            _tryAgainLinkLabel = null;
        }

        #endregion -------------------- DisposeTryAgainLinkLabel --------------------

        #region ------------------------- DisposeShortMessageLabel -------------------------

        /// <summary>
        /// Disposes all resource inside <see cref="_shortMessageLabel"/>.
        /// </summary>
        private void DisposeShortMessageLabel()
        {
            if (_shortMessageLabel == null) return;
            // Handlers must be removed while the field is still set, since RemoveLabelEventHandler
            // dereferences it.
            RemoveLabelEventHandler();
            _pictureBox.Controls.Remove(_shortMessageLabel);
            _shortMessageLabel.Dispose();
            _shortMessageLabel = null;
        }

        #endregion ---------------------- DisposeShortMessageLabel ------------------------

        #region --------------------- IsCaptureFailureReasonShouldShowRetryLink ---------------------

        /// <summary>
        /// Determines whether to show <see cref="_tryAgainLinkLabel"/> according to given <see cref="CaptureFailureReason"/>.
        /// </summary>
        /// <param name="captureFailureReason"><see cref="CaptureFailureReason"/></param>
        /// <returns>Returns true if the <see cref="_tryAgainLinkLabel"/> needs to be displayed otherwise false.</returns>
        private static bool IsCaptureFailureReasonShouldShowRetryLink(CaptureFailureReason captureFailureReason)
        {
            // Only the two bandwidth-related reasons offer a retry; other failures show a message
            // without the link.
            return captureFailureReason == CaptureFailureReason.BandwidthExceedErrorNotSet ||
                captureFailureReason == CaptureFailureReason.AdjustDelayBeforeRetry;
        }

        #endregion ----------------- IsCaptureFailureReasonWithTryAgain -------------------------------

        #region ------------------------- HideMessages -------------------------

        /// <summary>
        /// Hides the UI displayed.
        /// </summary>
        private void HideMessages()
        {
            _shortMessageLabel.Hide();
            _tryAgainLinkLabel.Hide();
            _pictureBox.Show();
        }

        #endregion ---------------------- HideMessages ------------------------

        #region ------------------------- EnableTryAgainLinkLabel -------------------------

        /// <summary>
        /// Displays <see cref="_tryAgainLinkLabel"/>.
        /// </summary>
        private void EnableTryAgainLinkLabel()
        {
            // A caller can suppress the link for all failures through IsToShowRetryLinkLabel even
            // when the reason allows it.
            if (!IsToShowRetryLinkLabel) return;
            RePositionRetryLink();
            _tryAgainLinkLabel.Show();
        }

        #endregion ---------------------- EnableTryAgainLinkLabel ------------------------

        #region ------------------------- ProcessImage -------------------------

        /// <summary>
        /// Processes the image.
        /// </summary>
        /// <param name="image">The <see cref="Image"/> to process.</param>
        private void RotateImage(ref System.Drawing.Image image)
        {
            // The filter rotates the image in place. Called under _syncLock so the filter cannot be
            // swapped mid-frame.
            _rotationFilter.Apply(image);
        }

        #endregion ---------------------- ProcessImage ------------------------

        #region --------------------------- GetCaptureFailureReasonMessage ---------------------------

        /// <summary>
        /// Gets the <see cref="CaptureFailureReason"/> message according to camera configuration.
        /// </summary>
        /// <returns>This methods returns the Message when <see cref="CaptureState.CaptureFailed"/> happen.</returns>
        private static string GetCaptureFailureReasonMessage(CaptureFailureReason captureFailureReason)
        {
            switch (captureFailureReason)
            {
                case CaptureFailureReason.FailedToGetCameraVersion:
                case CaptureFailureReason.DeviceNotSupported:
                case CaptureFailureReason.FailedToGetCameraHardwareIdAsync:
                case CaptureFailureReason.ColorFormatNotSupported:
                case CaptureFailureReason.ResolutionNotAvailable:
                case CaptureFailureReason.FrameRateNotSupported:
                case CaptureFailureReason.InvalidTextureFormat:
                case CaptureFailureReason.TextureCreationFailed:
                    return Messages.PreviewNotAvailable();

                case CaptureFailureReason.PreviewStopped:
                    return Messages.PreviewStopped();

                case CaptureFailureReason.CoreCaptureFailureReasonErr:
                    return Messages.StartPreviewError();

                case CaptureFailureReason.BandwidthExceedErrorNotSet:
                    // The localized text has a placeholder filled with a line break so the message
                    // wraps onto two lines.
                    return string.Format(Messages.SelectedFormatNotSupported(), Environment.NewLine);

                case CaptureFailureReason.AdjustDelayBeforeRetry:
                    return Messages.OutOfBandwidth();
                default:
                    // The reasons the grabbers raise for a camera or network that cannot be
                    // reached, and any other.
                    return Messages.PreviewNotAvailable();
            }
        }

        #endregion ------------------------ GetCaptureFailureReasonMessage --------------------------

        #region ------------------------- MaskImageWithOverlayColor -------------------------

        /// <summary>
        /// Creates a mask using a semi transparent color.
        /// </summary>
        /// <param name="image">The image to make transperant.</param>
        private Bitmap MaskImageWithOverlayColor(Bitmap image)
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image))
            {
                // Alpha 130 of 255, about 51 percent black, dims the last frame so the failure
                // text stands out. The rectangle uses the panel's client area, not the bitmap
                // size.
                graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(
                    130, System.Drawing.Color.Black)), ClientRectangle);
            }
            return image;
        }

        #endregion ------------------- MaskImageWithOverlayColor -------------------

        #region ------------------------- ProcessImage -------------------------

        /// <summary>
        /// Processes and displays the preview by creating mask area and overlay color.
        /// </summary>
        /// <param name="image">The <see cref="Image"/> to process.</param>
        private void ApplyMaskArea(ref System.Drawing.Image image)
        {
            // The first call creates the filter from MonitoringSettings; see _maskAreaFilter.
            _maskAreaFilter.Value.Apply(image);
        }

        #endregion ---------------------- ProcessImage ------------------------

        #region ------------------------- OnClicked -------------------------

        /// <summary>
        /// Handles the Clicked event of the tryAgain control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnClicked(object source, EventArgs e)
        {
            // Restarts capture on the current camera; progress is then reported through the
            // CaptureStarting and CaptureStarted handlers.
            _camera.Start();
        }

        #endregion ---------------------- OnClicked ------------------------

        #region ----------------------- ClearTooltip -----------------------

        /// <summary>
        /// Removes all the tooltip under the <see cref="Control"/>.
        /// </summary>
        private void OnMouseLeave(object source, EventArgs e)
        {
            _tooltip.RemoveAll();
        }

        #endregion --------------------- ClearTooltip -----------------------

        #region ----------------------- OnMouseHover -----------------------

        /// <summary>
        /// Handles the Mouse hover event of the control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnMouseHover(object source, EventArgs e)
        {
            // The tooltip is only offered when the message was truncated with an ellipsis.
            if (_shortMessageLabel.AutoEllipsis)
                _tooltip.SetToolTip(_shortMessageLabel, Messages.ErrorMessageFromDriverTooltip());
        }

        #endregion ---------------------- OnMouseHover ----------------

        #region ------------------------- OnCameraCaptureStarting -------------------------

        /// <summary>
        /// Displays the "starting preview" message on <see cref="_pictureBox"/> UI.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCameraCaptureStarting(object source, EventArgs e)
        {
            // Camera events may arrive on a worker thread, so UI updates are marshalled; without a
            // handle there is nothing to update and the event is dropped.
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() => SetCameraMessage(Messages.StartingPreview())));
        }

        #endregion ---------------------- OnCameraCaptureStarting ------------------------

        #region --------------------------- OnFrameReceived ---------------------------

        /// <summary>
        /// Sets camera image in <see cref="_pictureBox"/> UI.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NewFrameArrivedEventArgs"/> instance containing the event data.</param>
        private void OnNewFrameArrived(object sender, NewFrameArrivedEventArgs e)
        {
            // Frames can still arrive just after the camera is cleared; they are ignored.
            if (_camera == null)
                return;

            System.Drawing.Image frame = e.Frame;

            lock (_syncLock)
            {
                if (frame == null)
                    return;

                // The filter is skipped at zero degrees, the default, so no rotation filter need
                // exist until an angle is set.
                if (RotationAngle != 0)
                    RotateImage(ref frame);

                if (EnableMaskArea)
                    ApplyMaskArea(ref frame);

                // The image is swapped on the UI thread, which paints it; without a handle the
                // frame is dropped.
                if (IsHandleCreated)
                {
                    var resized = ComputeResizedBounds(frame);

                    // The displayed image is a new copy scaled to fit the box, so the incoming frame
                    // and filter outputs can all be released below.
                    var resizedFrame = new Bitmap(frame, resized.Width, resized.Height);
                    BeginInvoke((MethodInvoker)(() =>
                    {
                        // The previous image is kept until the new one is assigned, so the picture
                        // box never holds a disposed image.
                        System.Drawing.Image tempImage = _pictureBox.Image;
                        _pictureBox.Image = resizedFrame;
                        DisposeObj(ref tempImage);
                    }));
                }

                // If a filter replaced the frame, this disposes the filter output; otherwise it
                // disposes the original frame.
                DisposeObj(ref frame);

                if (IsCameraAddedInApplication == false)
                    e.Frame.Dispose();
            }
            //guaranteed memory cleanup.
            e.Frame.Dispose();
        }

        #endregion -------------------- OnFrameReceived ---------------------

        /// <summary>
        /// Computes the bounds of the given image fitted into <see cref="_pictureBox"/>.
        /// </summary>
        /// <param name="image">The image to fit.</param>
        /// <returns>The resized bounds.</returns>
        private Rectangle ComputeResizedBounds(System.Drawing.Image image)
        {
            return DrawingUtilities.GetResizedDimension(image.Size, _pictureBox.ClientRectangle, true);
        }

        #region ------------------------- OnCaptureStarted -------------------------

        /// <summary>
        /// Sets empty image in <see cref="_pictureBox"/> UI.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="CaptureStartedEventArgs"/> instance containing the event data.</param>
        private void OnCameraCaptureStarted(object source, EventArgs e)
        {
            // PreviewStarted is raised on the camera's thread, not marshalled, so subscribers must
            // handle cross-thread calls themselves.
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)HideMessages);
            OnPreviewStarted();
        }

        #endregion ---------------------- OnCaptureStarted ------------------------

        #region ------------------------- OnCaptureFailed -------------------------

        /// <summary>
        /// Sets the Error UI in <see cref="_pictureBox"/> UI.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="CaptureFailedEventArgs"/> instance containing the event data.</param>
        private void OnCameraCaptureFailed(object source, CaptureFailedEventArgs e)
        {
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() =>
                {
                    lock (_syncLock)
                    {
                        // Dims the last frame in place; it is assigned back to make the picture
                        // box repaint it.
                        if (_pictureBox.Image != null)
                            _pictureBox.Image = MaskImageWithOverlayColor((Bitmap)_pictureBox.Image);
                        // The reason comes from the event arguments, not the camera, so it matches
                        // the failure that was raised.
                        SetCameraMessage(GetCaptureFailureReasonMessage(e.FailureReason),
                        IsCaptureFailureReasonShouldShowRetryLink(e.FailureReason));
                    }
                }));
        }

        #endregion ---------------------- OnCaptureFailed ------------------------

        #region ---------------------------- Dispose ---------------------------

        /// <summary>
        /// Releases all resources used by this CameraPreviewPanel object.
        /// </summary>
        /// <param name="disposing">
        /// True if managed and unmanaged resources are to be disposed,
        /// False if only unmanaged resources should be released.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeObj(ref _tooltip);
                // The last displayed frame is owned by this panel and released here.
                System.Drawing.Image image = _pictureBox.Image;
                DisposeObj(ref image);
                // Stops the stream and detaches events before the labels go, so no late callback
                // touches disposed controls.
                if (_camera != null)
                {
                    DisposeFrameStream();
                    RemoveCameraEventHandlers(_camera);
                }
                // The filters are released under the lock a frame holds while it uses them.
                lock (_syncLock)
                {
                    DisposeObj(ref _rotationFilter);
                    if (_maskAreaFilter.IsValueCreated)
                        _maskAreaFilter.Value.Dispose();
                }
                DisposeTryAgainLinkLabel();
                DisposeShortMessageLabel();
            }
            base.Dispose(disposing);
        }
        #endregion ////////////////////////// Dispose ///////////////////////////

        /// <summary>
        /// Disposes the given object and sets the reference to null.
        /// </summary>
        /// <param name="obj">The object to dispose.</param>
        private static void DisposeObj<T>(ref T obj) where T : class, IDisposable
        {
            // Null-safe and clears the caller's reference so a second call does nothing.
            if (obj == null) return;
            obj.Dispose();
            obj = null;
        }

        #region ------------------- RemoveCameraEventHandlers --------------------------

        /// <summary>
        /// Removes camera capture event handlers.
        /// </summary>
        public void RemoveCameraEventHandlers()
        {
            // Lets the owner stop status updates without releasing the camera or its frame stream.
            if (_camera != null)
                RemoveCameraEventHandlers(_camera);
        }

        #endregion ---------------- RemoveCameraEventHandlers -------------------

        #region ---------------------- OnVisibleChanged ----------------------

        /// <inheritdoc/>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Recentres only while no camera is assigned, when the "no camera" message is the one
            // showing.
            if (Visible == false || _camera != null) return;
            _shortMessageLabel.Location = ComputeCenterLocation(_shortMessageLabel);
        }

        #endregion ---------------- OnVisibleChanged -------------

        /// <summary>
        /// Wrapped as a method so it can be passed to Invoke as a MethodInvoker.
        /// </summary>
        private void SetDefaultCameraShortMessage() => SetCameraMessage(Messages.NoCamera());
    }
}
