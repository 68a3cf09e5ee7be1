using Camera;
using Camera.ComponentContracts;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ThumbnailStripControl
{
    /// <summary>
    /// This is a thumbnail for previewing a camera under test. It shows rotated live frames, or a
    /// not-configured banner when no camera is running.
    /// </summary>
    public class CameraPreviewTester : CameraThumbnail
    {
        #region Private data members

        string _bannerMessage;
        Bitmap _bannerBitmap;
        readonly object _bannerLock;
        PictureBox _notConfiguredCameraPictureBox;
        Image _cameraFrame;
        #endregion

        #region Events

        public event EventHandler<CaptureFailedEventArgs> CameraCaptureFailed;

        #endregion

        #region Properties

        public int RotationAngle { get; private set; }

        public string BannerMessage
        {
            get
            {
                return _bannerMessage;
            }
            set
            {
                // Null, empty and whitespace-only values are ignored, so the previous message and
                // banner stay in place.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value)) return; // Ignore invalid input

                _bannerMessage = value;
                UpdateBannerImage();
                DrawNotConfiguredCameraThumbnail();
            }
        }

        #endregion

        #region Private methods

        void UpdateBannerImage()
        {
            // The message is split on '\n' only. The Trim below removes the '\r' that
            // Environment.NewLine leaves on each line.
            var lines = BannerMessage.Split('\n');
            var maxLineWidth = 0;
            var textHeight = 0;
            foreach (var lineSize in lines.Select(line => MeasureString(line.Trim())))
            {
                // The banner is as wide as its widest line and as tall as all lines together.
                // Lines measuring 70x15 and 90x15 give a 90x30 bitmap.
                maxLineWidth = Convert.ToInt32(Math.Max(maxLineWidth, lineSize.Width));
                textHeight = Convert.ToInt32(textHeight + lineSize.Height);
            }

            // The old bitmap is taken before the lock and disposed only after it. The swap happens
            // under _bannerLock, so DrawNotConfiguredCameraThumbnail, which draws under the same
            // lock, never sees a bitmap that is already disposed.
            var toBeDisposed = _bannerBitmap;
            lock (_bannerLock)
            {
                _bannerBitmap = new Bitmap(maxLineWidth, textHeight, PixelFormat.Format32bppArgb);
                DrawString(_bannerBitmap);
            }

            toBeDisposed?.Dispose();
        }

        void DrawNotConfiguredCameraThumbnail()
        {
            // The previous PictureBox image is disposed only after the new one is assigned, so the
            // box never holds a disposed image.
            var toBeDisposed = _notConfiguredCameraPictureBox.Image;
            var image = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(image))
            {
                SetGraphicsProperties(graphics);
                if (RotationAngle != 0)
                {
                    graphics.TranslateTransform(image.Width / 2f, image.Height / 2f);
                    graphics.RotateTransform(RotationAngle);
                    graphics.TranslateTransform(-image.Width / 2f, -image.Height / 2f);
                }

                // The banner bitmap is built lazily here if it has been cleared or never made.
                if (_bannerBitmap == null) UpdateBannerImage();
                if (_bannerBitmap != null)
                {
                    lock (_bannerLock)
                    {
                        // The banner is centred. On a 120x90 tile, an 80x30 banner is drawn at
                        // (20, 30).
                        graphics.DrawImageUnscaled(_bannerBitmap, 
                            (image.Width - _bannerBitmap.Width) / 2, (image.Height - _bannerBitmap.Height) / 2);
                    }
                }
            }

            _notConfiguredCameraPictureBox.Image = image;

            toBeDisposed?.Dispose();
        }

        static void SetGraphicsProperties(Graphics graphics)
        {
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        }

        SizeF MeasureString(string text)
        {
            SizeF stringSize;
            // The 10x10 bitmap exists only to supply a Graphics for measuring. The 10-point font
            // must match the one used in DrawString, or the lines will not fit the bitmap sized
            // from these measurements.
            using (var notionalMeasureBitmap = new Bitmap(10, 10, PixelFormat.Format32bppArgb))
            using (var notionalGraphics = Graphics.FromImage(notionalMeasureBitmap))
            using (var font = new Font(Font.FontFamily, 10))
            {
                stringSize = notionalGraphics.MeasureString(text, font);
            }

            return stringSize;
        }

        void DrawString(Image bitmap)
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                SetGraphicsProperties(graphics);

                var lines = BannerMessage.Split('\n');
                var bitmapWidth = bitmap.Width;
                var height = 0f;
                foreach (var line in lines)
                {
                    var currentLine = line.Trim();
                    var stringSize = MeasureString(currentLine);
                    // Each line is centred horizontally. A 60-wide line in a 90-wide bitmap starts
                    // at 15.
                    var left = (bitmapWidth - stringSize.Width) / 2.0f;

                    using (var font = new Font(Font.FontFamily, 10))
                    {
                        graphics.DrawString(currentLine, font, Brushes.White, left, height);
                    }

                    // Lines stack downward by their measured heights, matching the total height
                    // used when the bitmap was sized.
                    height += stringSize.Height;
                }
            }
        }

        #endregion

        #region Properties

        public override ICamera Camera
        {
            get
            {
                return base.Camera;
            }
            set
            {
                base.Camera = value;

                // Setting a null camera leaves the banner's visibility as it was. Callers such as
                // ResetTestCameraPreview show it themselves.
                if (value == null) return;

                _notConfiguredCameraPictureBox.Visible = false;
            }
        }

        #endregion

        #region Constructor

        public CameraPreviewTester()
        {
            _bannerLock = new object();
            // This is set before SetUp, so the inherited status icon is off before any drawing.
            ShowStatusIcon = false;
            SetUp();
        }

        void SetUp()
        {
            BackColor = Color.Black;
            FlatStyle = FlatStyle.Flat;
            Text = string.Empty;
            _notConfiguredCameraPictureBox = new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.CenterImage,
            };
            Controls.Add(_notConfiguredCameraPictureBox);
            Size = new Size(120, 90);

            // The format argument places a line break in the not-configured message. Setting
            // BannerMessage also builds and draws the banner.
            BannerMessage = string.Format(Messages.CameraNotConfiguredMessage, Environment.NewLine);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// With no camera, the base painting is skipped so the docked banner PictureBox is what
        /// shows.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // A null camera means the Not Configured banner should be drawn instead
            if (Camera == null) return;

            base.OnPaint(pevent);
        }
        #endregion

        #region Overriden methods

        public bool ShowStatusIcon
        {
            set
            {
                // Disable the status icon drawn for the CameraThumbnail inherited instance
                base.ShowStatusIcon = value;
                // Instead simply draw a "not configured" thumbnail for the Camera Preview Tester
            }
        }

        protected override void InitFrameStream()
        {
            lock (FrameStreamLock)
            {
                // This check and the one below run under FrameStreamLock, so at most one raw frame
                // stream is created and subscribed.
                if (IsDisposing) return; // The form is being closed - do not renew so will remain null
                if (_frameStream != null) return; // Already been Initialized - nothing more to do

                _frameStream = Camera.CreateRawFrameStream();
                _frameStream.NewFrameArrived += OnNewFrameArrived;
            }
        }

        protected override Image GetCameraPreviewFrame()
        {
            // A null camera means the Not Configured banner will be drawn instead
            if (Camera == null) return null;

            // No camera frame has been supplied yet
            if (_cameraFrame == null) return null;

            // On the other hand if a camera frame has been supplied apply rotation
            if (RotationAngle != 0) ApplyRotation(ref _cameraFrame, RotationAngle);
            return _cameraFrame;
        }

        static void ApplyRotation(ref Image image, int angle)
        {
            // A rotation filter is built for every call, using the angle passed in.
            var rotationSettings = global::Camera.Settings2.SettingsFactory.Instance.CreateRotationSettings();
            rotationSettings.EnableRotation = true;
            rotationSettings.RotationAngle = angle;

            var rotationFilter = new CameraComponents.Factory().CreateRotationFilter(rotationSettings.RotationAngle);

            // Rotate the preview frame
            rotationFilter.Apply(image);
        }
        #endregion

        #region Protected overriden methods

        protected override void OnNewFrameArrived(object sender, NewFrameArrivedEventArgs e)
        {
            // Dispose of the previous camera frame
            if (_cameraFrame != null)
            {
                _cameraFrame.Dispose();
                _cameraFrame = null;
            }

            // The tile owns the frame from here on. It is disposed when the next frame arrives.
            _cameraFrame = e.Frame;
            UpdatePreviewImage();
        }

        // Updates the thumbnail Image with the latest camera frame
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void UpdatePreviewImage()
        {
            // Wait for the previous image to complete OnPaint, otherwise a dispose error will occur
            if (!CanUpdatePreviewImage())
                return;

            var image = GetCameraPreviewFrame();

            // A null image means the Not Configured banner will be drawn
            if (image == null) return;

            // Resize the new image to fit the thumbnail and creat a new image to refrence it from
            var newSize = GetResizedDimensions(image.Size);
            // The frame is copied into a new bitmap at thumbnail size, so ThumbnailImage does not
            // share the camera frame.
            ThumbnailImage = new Bitmap(image, newSize.Width, newSize.Height);

            // Redraw so that the new image is displayed
            RedrawBuffer();
        }
        /// <summary>
        /// The test tile gets frames only from the raw frame stream, not from the timer.
        /// </summary>
        protected override void OnImageUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // No camera preview image is updated from the test camera preview
        }

        protected override void OnMotionDetection()
        {
            // Do not detect any motion events in the test thumbnail
        }

        protected override void OnThumbnailStripVisibilityChanged(ThumbnailStripVisibilityChangedEventArgs e)
        {
            // No motion status icon so do nothing
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_notConfiguredCameraPictureBox != null)
                {
                    _notConfiguredCameraPictureBox.Dispose();
                    _notConfiguredCameraPictureBox = null;
                }

                // The banner is released under the same lock that guards drawing it.
                lock (_bannerLock)
                {
                    if (_bannerBitmap != null)
                    {
                        _bannerBitmap.Dispose(); 
                        _bannerBitmap = null;
                    }
                }

                // Remove all event handlers
                if (Camera != null)
                {
                    Camera.CaptureFailed -= OnCameraCaptureFailed;
                    // The test camera is stopped and released with the tile.
                    (Camera as IDisposable)?.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The camera is created and subscribed to CaptureFailed only on the first call. Later
        /// calls reuse it and only re-apply the capture settings.
        /// </summary>
        public void Start(Camera.Settings2.ICaptureSettings cameraCaptureSettings)
        {
            // Camera is null only during the initial preview capture process
            if (Camera == null)
            {
                _notConfiguredCameraPictureBox.Visible = false; // This will cause the thumbnail to be drawn with a Camera instead

                var cameraSettings = global::Camera.Settings2.SettingsFactory.Instance.CreateCameraSettings();
                cameraSettings.CaptureSettings = cameraCaptureSettings;

                Camera = new global::Camera.Camera(cameraSettings, new CameraComponents.Factory());
                Camera.CaptureFailed += OnCameraCaptureFailed;
            }

            ApplyCameraCaptureSettings(Camera, cameraCaptureSettings);

            // Default case - attempt to start the camera
            if (Camera.CaptureStatus == CaptureState.NotConfigured || 
                Camera.CaptureStatus == CaptureState.Stopped ||
                Camera.CaptureStatus == CaptureState.StoppedWithErrors) 
            {
                _notConfiguredCameraPictureBox.Visible = false; // This will cause the thumbnail to be drawn with a Camera instead
                Camera.Start();
            }
        }

        static void ApplyCameraCaptureSettings(Camera.ICamera camera, Camera.Settings2.ICaptureSettings cameraCaptureSettings)
        {
            var cameraSettings = camera.Settings;
            cameraSettings.CaptureSettings = cameraCaptureSettings;
            camera.ApplySettings(cameraSettings);
        }

        void OnCameraCaptureFailed(object sender, CaptureFailedEventArgs e)
        {
            PerformCameraCapturedFailed(e);
        }

        void PerformCameraCapturedFailed(CaptureFailedEventArgs e)
        {
            CameraCaptureFailed?.Invoke(this, e);
        }

        public void Stop()
        {
            // The camera is stopped only while capturing or starting, but the banner is shown in
            // every case.
            if (Camera != null && (Camera.CaptureStatus == CaptureState.Capturing || 
                Camera.CaptureStatus == CaptureState.StartingCapture))
                Camera.Stop(CaptureStopReason.Manual);
            _notConfiguredCameraPictureBox.Visible = true; // This will cause the thumbnail to be drawn with an "invalid" banner instead
        }

        public void ApplyRotation(int rotationAngle)
        {
            // The angle is stored even without a camera, so it applies to frames once one starts.
            RotationAngle = rotationAngle;
            // No rotation change while there is no camera
            if (Camera == null) return;

            _notConfiguredCameraPictureBox.Visible = false; // This will cause the thumbnail to be drawn with a Camera instead
        }

        public void ResetTestCameraPreview()
        {
            // Setting the camera to null makes OnPaint and GetCameraPreviewFrame fall back to the
            // banner. The test camera is stopped and released first.
            (Camera as IDisposable)?.Dispose();
            Camera = null;
            _notConfiguredCameraPictureBox.Visible = true; // This will cause the thumbnail to be drawn with a banner instead
        }

        public void ResetBannerMessage()
        {
            BannerMessage = string.Format(Messages.CameraNotConfiguredMessage, Environment.NewLine);
        }
        #endregion
    }
}
