/*
 * Watches grabbed camera frames for motion and, when the detector fires, raises the camera's
 * motion event and starts the base class's monitoring actions. Frames enter through
 * OnFrameGrabbed, which is gated by a processing flag and a FrameTimer. The detector is set up
 * again on the next processed frame after a settings change, so it gets that frame's size and
 * masks built from configured cells and from labels opaque enough to hide motion.
 * SuppressMotionDetection pauses frame processing until a timer elapses, which resets the detector
 * and resumes processing. The frame path, the timer callback and the settings calls share state
 * under the base syncLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using Camera;
using Camera.Settings2;
using Camera.ComponentContracts;

using ImageManager;
using FrameTiming;
using LabelGeometry;
using MotionMonitoring;

namespace App.MotionDetection {
    internal class MotionDetectionTask : MonitoringControllerBase
    {
        private IFilterSettings _filterSettings;
        private IMotionDetector _motionDetector;
        /// <summary>
        /// Set when filter or mask settings change. The next processed frame clears it by
        /// reconfiguring the existing detector rather than creating another one.
        /// </summary>
        private bool _toCreateNewMotionDetector = false;
        /// <summary>
        /// Only frames for which Elapsed() returns true reach the detector.
        /// </summary>
        private readonly FrameTimer _frameTimer;
        private System.Timers.Timer _suppressMotionDetectionTimer;
        /// <summary>
        /// Cleared by SuppressMotionDetection and set again by the suppression timer tick. While it
        /// is false, every grabbed frame is dropped.
        /// </summary>
        private bool _toProcessEvents;
		
        
        public MotionDetectionTask(Camera.Camera camera, Camera.ComponentContracts.IFactory factory)
            : base(camera, factory) {
            _filterSettings = camera.Settings.FilterSettings;
            // Builds the detector and suppression timer before the flags below are set, so the
            // first processed frame applies its size and masks to that detector.
            StartMonitoringCore();
            _toCreateNewMotionDetector = true;
            _toProcessEvents = true;
			_frameTimer = new FrameTimer(12);
        }

        /// <summary>
        /// Copies the highlight and trigger settings from CurrentSettings onto a factory-made
        /// detector. Mask and frame-size setup is left to CreateNewMotionDetector.
        /// </summary>
        private void CreateMotionDetector() {
			IMotionDetectionSettings anMotionDetectionSettings = CurrentSettings.MonitoringSettings.MotionDetectionSettings;
            _motionDetector = ComponentFactory.CreateMotionDetector();
            _motionDetector.HighlightMotionRegions = anMotionDetectionSettings.EnableMotionAreaHighlighting;
            _motionDetector.HighlightColor = anMotionDetectionSettings.MotionHighlightColor;
            _motionDetector.TriggerLevel = anMotionDetectionSettings.MotionTriggerLevel;
            // Raises the camera event and starts monitoring under syncLock, so these calls do not
            // interleave with settings changes or frame processing.
            _motionDetector.MotionDetected += delegate(object theSender, Camera.ComponentContracts.MotionDetectedEventArgs theEventArgs) {
                lock (syncLock)
                {
                    camera.RaiseMotionDetectedEvent(theEventArgs.MotionLevel);
                    StartMonitoring();
                }
            };
        }
        
        protected sealed override void StartMonitoringCore()
        {
            base.StartMonitoringCore();
            CreateMotionDetector();
            CreateSuppressMotionDetection();
        }
		
		    private void CreateSuppressMotionDetection()
			{				
_suppressMotionDetectionTimer = CreateTimer();
// The suppression window length comes from the settings at creation time. ApplySettings does not
// change it later.
_suppressMotionDetectionTimer.Interval					= CurrentSettings.MonitoringSettings.MotionDetectionSettings.IntervalToSuppressMotionDetection.TotalMilliseconds;
_suppressMotionDetectionTimer.Elapsed 			+= SuppressMotionDetectionTimerTicks;				
			}

        /// <summary>
        /// Resets the detector when the suppression window ends, then allows frames through again.
        /// </summary>
        private void SuppressMotionDetectionTimerTicks(object theSender, System.Timers.ElapsedEventArgs theEventArgs)
        {
            lock (syncLock) {
                _motionDetector.Reset();
            }
            _toProcessEvents	= true;
        }
		
        protected override double GetPhotoIntervalMs() {
			// Reads camera.Settings directly, unlike the other overrides, which use
			// CurrentSettings.
			ICameraSettings aSettings	= camera.Settings;
			return aSettings.PhotoSettings.PhotoInterval.TotalMilliseconds;
        }

        protected override int GetRequiredPhotoCount() {
            // Integer count of photos that fit in the duration. For example, 10 s / 2 s gives 5,
            // and 10 s / 3 s gives 3.33, which the cast truncates to 3.
            return (int)(CurrentSettings.PhotoSettings.Duration.TotalMilliseconds / CurrentSettings.PhotoSettings.PhotoInterval.TotalMilliseconds);
        }

        public override void OnFrameGrabbed(FrameGrabbedEventArgs theEventArgs) {
            lock (syncLock)
            {
                // The checks run in this order: suppression first, then the frame throttle, then
                // any pending reconfiguration before detection.
                if (!_toProcessEvents)
                    return;

                if (!_frameTimer.Elapsed())
                    return;
 
                if (_toCreateNewMotionDetector)
                    CreateNewMotionDetector(theEventArgs);
                
                _motionDetector.DetectMotion(theEventArgs.Frame);
            }
        }

        protected override void SendEmail() {
            camera.SendEmail(SendEmailReason.MotionDetected, String.Empty);
        }

        protected override void SendSms() {
            camera.SendSms(SendSmsReason.MotionDetected, String.Empty);
        }

        protected override void LaunchProgramAsync() {
            programLauncher.LaunchProgramAsync();
        }

        /// <summary>
        /// Clears prior state and masks before adding new ones. Configured mask cells are added
        /// before the label masks, and the frame size comes from the current frame.
        /// </summary>
        private void CreateNewMotionDetector(FrameGrabbedEventArgs theEventArgs) {
            _motionDetector.Reset();
            _motionDetector.ClearMasks();
            _motionDetector.FrameDimension = theEventArgs.Frame.Size;
            EnableMaskingArea();
            CreateMaskingArea(theEventArgs.Frame);
            _toCreateNewMotionDetector = false;
        }

        private void EnableMaskingArea() {
            IMotionDetectionSettings aMonitoringSettings = CurrentSettings.MonitoringSettings.MotionDetectionSettings;
            if (aMonitoringSettings.EnableMaskArea)
                _motionDetector.AddMaskCells(aMonitoringSettings.MaskAreaList, aMonitoringSettings.IsToInvertMask);
        }

        private void CreateMaskingArea(Image theBackgroundImage) {
            List<PointF[]> aMotionMaskList = new List<PointF[]>();
            if (IsAtLeastOneImageLabelEnabled()) CreateMaskOfEnabledImageLabels(aMotionMaskList);
            if (IsAtLeastOneTextLabelEnabled()) CreateMaskOfEnabledTextLabels(theBackgroundImage, aMotionMaskList);
            if (IsDateTimeLabelEnabled()) aMotionMaskList.Add(LabelGeometryCalculator.GetGenericTextLabelCorners(_filterSettings.DateTimeLabel, theBackgroundImage));
            // Labels are masked so that their own changes do not count as motion. If nothing
            // qualifies, no call is made.
            if (aMotionMaskList.Any()) _motionDetector.AddMaskCells(aMotionMaskList, false);
        }
        
        private bool IsAtLeastOneImageLabelEnabled()
        {
            // True if any image label exists, enabled or not. The per-label Enabled check happens
            // inside CreateMaskOfEnabledImageLabels.
            return _filterSettings.ImageLabels.Any();
        }

        private void CreateMaskOfEnabledImageLabels(ICollection<PointF[]> theMaskImageLabels) {
            foreach (IImageLabelSettings anImageLabel in _filterSettings.ImageLabels) {
                if (anImageLabel.Enabled && IsToMaskImageLabel(anImageLabel)) {
                    theMaskImageLabels.Add(LabelGeometryCalculator.GetImageLabelCorners(anImageLabel));
                }
            }
        }

        private static bool IsToMaskImageLabel(IImageLabelSettings theImageLabel) {
            // An image label without transparency is always masked.
            if (!theImageLabel.EnableTransparency) return true;
            return IsToMaskLabel(theImageLabel.AlfaValue);
        }

        private static bool IsToMaskLabel(int theAlphaValue) {
            // A label is masked when it is less than 60 percent transparent. Alpha 102 gives
            // exactly 60 and is not masked; alpha 103 gives 59 and is masked.
            return TransparencyPercent(theAlphaValue) < 60;
        }

        private static int TransparencyPercent(int theAlphaValue) {
            // Integer arithmetic: alpha 255 gives 0 percent and alpha 0 gives 100 percent, with
            // the result truncated.
            int aTransparency = 255 - theAlphaValue;
            return aTransparency * 100 / 255;
        }

        private bool IsAtLeastOneTextLabelEnabled() {
            return _filterSettings.TextLabels.Any();
        }

        private void CreateMaskOfEnabledTextLabels(Image theBackgroundImage, ICollection<PointF[]> theMaskTextLabels) {
            // Unlike image labels, a text label has no transparency switch; only its alpha value
            // decides masking.
            foreach (var aTextLabel in _filterSettings.TextLabels) if (aTextLabel.Enabled && IsToMaskTextLabel(aTextLabel)) theMaskTextLabels.Add(LabelGeometryCalculator.GetGenericTextLabelCorners(aTextLabel, theBackgroundImage));
        }

        private static bool IsToMaskTextLabel(IGenericTextLabelSettings theGenericTextLabel) {
            return IsToMaskLabel(theGenericTextLabel.AlphaValue);
        }

        private bool IsDateTimeLabelEnabled()
        {
            IDateTimeLabelSettings aDateTime = _filterSettings.DateTimeLabel;
            // Requires the label to be enabled and opaque enough to be masked.
            return aDateTime.Enabled && IsToMaskLabel(aDateTime.AlphaValue);
        }
		
		    public void SuppressMotionDetection()
			{
				_toProcessEvents	= false;
				// Restarting a running timer makes the suppression window count from the latest
				// call instead of the first.
				if (_suppressMotionDetectionTimer.Enabled)
					RestartSuppressMotionDetectionTimer();
				else
					_suppressMotionDetectionTimer.Start();
			}

		    private void RestartSuppressMotionDetectionTimer()
			{
				_suppressMotionDetectionTimer.Stop();
				_suppressMotionDetectionTimer.Start();
			}
		
		    public void OnFilterSettingsSet(IFilterSettings theSettings)
			{					
				lock (syncLock) {
					_filterSettings = theSettings;
					// The new filter settings take effect on the next processed frame, when the
					// masks are rebuilt.
					_toCreateNewMotionDetector = true;
				}
			}
			
        public override void ApplySettings(ICameraSettings theSettings) {
            lock (syncLock) {
                IMonitoringSettings aCurrentMonitoringSettings = CurrentSettings.MonitoringSettings;
                IMonitoringSettings aNewMonitoringSettings     = theSettings.MonitoringSettings;
                // Highlight and trigger values are applied to the live detector at once. Mask
                // changes only set the flag, deferring the mask rebuild to the next frame.
                // CurrentSettings is read before base.ApplySettings is called.
                if (!aNewMonitoringSettings.Equals(aCurrentMonitoringSettings)) {
                    _motionDetector.HighlightMotionRegions = aNewMonitoringSettings.MotionDetectionSettings.EnableMotionAreaHighlighting;
                    _motionDetector.HighlightColor = aNewMonitoringSettings.MotionDetectionSettings.MotionHighlightColor;
                    _motionDetector.TriggerLevel = aNewMonitoringSettings.MotionDetectionSettings.MotionTriggerLevel;

                    if (IsMotionDetectorSettingsChanged(aCurrentMonitoringSettings.MotionDetectionSettings, aNewMonitoringSettings.MotionDetectionSettings))
                        _toCreateNewMotionDetector = true;
                }

                base.ApplySettings(theSettings);
            }
        }

        /// <summary>
        /// Only mask-related settings require a rebuild: the enable flag, the invert flag and the
        /// cell list.
        /// </summary>
        private bool IsMotionDetectorSettingsChanged(IMotionDetectionSettings theCurrentMotionDetectionSettings, IMotionDetectionSettings theNewMotionDetectionSettings) {
            if (theCurrentMotionDetectionSettings.EnableMaskArea != theNewMotionDetectionSettings.EnableMaskArea)
                return true;

            if (theCurrentMotionDetectionSettings.IsToInvertMask != theNewMotionDetectionSettings.IsToInvertMask) return true;

            if (!CompareMaskArea(theCurrentMotionDetectionSettings.MaskAreaList, theNewMotionDetectionSettings.MaskAreaList))
                return true;

            return false;
        }

        private static bool CompareMaskArea(IList<PointF[]> theCurrentMaskAreaList, IList<PointF[]> theNewMaskAreaList) {
            // The comparison is order-sensitive and uses element-wise PointF equality. For
            // example, the same two cells in swapped order count as a change.
            if (theCurrentMaskAreaList.Count != theNewMaskAreaList.Count) 
                return false;

            for (int aCellIndex = 0; aCellIndex < theCurrentMaskAreaList.Count; aCellIndex++)
                if (!theNewMaskAreaList[aCellIndex].SequenceEqual(theCurrentMaskAreaList[aCellIndex]))
                    return false;

            return true;
        }		

        public override void OnEmailSettingsChanged(IEmailSettings theSettings) {
			// The interval is stored before the base handler runs.
			EmailIntervalMs	= theSettings.IntervalBetweenConsecutiveEmails.TotalMilliseconds;
            base.OnEmailSettingsChanged(theSettings);
        }

		    public override void OnSmsSettingsChanged(ISmsSettings theSettings)
			{
        		SmsIntervalMs = theSettings.IntervalBetweenConsecutiveSms.TotalMilliseconds;
            base.OnSmsSettingsChanged(theSettings);
			}
		    	
        protected override TakePhotoActionStartedEventArgs CreateTakePhotoStartedArgs() {
            return new TakePhotoActionStartedEventArgs(
                CurrentSettings.PhotoSettings.PhotoInterval,
                TimeSpan.FromSeconds((int)CurrentSettings.PhotoSettings.Duration.TotalSeconds),
                ReasonOfStartingTakePhotoAction.MotionDetection
                );
        }

        public override void Dispose() {
            base.Dispose();
			// The tick handler is detached before the timer is disposed, and the detector it
			// resets is disposed last.
			_suppressMotionDetectionTimer.Elapsed -= SuppressMotionDetectionTimerTicks;
			DisposeTimer(ref _suppressMotionDetectionTimer);
			_frameTimer.Dispose();
            DisposeOfMotionDetector();
        }

        private void DisposeOfMotionDetector() {
            // When the detector is already null, a second call does nothing.
            if (_motionDetector == null)
                return;

            lock (syncLock) {
                _motionDetector.Dispose();
                _motionDetector = null;
            }
        }

    }
}
