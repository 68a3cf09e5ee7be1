/*
 * Runs license plate recognition on grabbed frames. When detected plates meet the trigger rule, it
 * stores their joined numbers, raises the recognized event and starts the base monitoring actions,
 * whose overrides send e-mail and SMS and launch a program. When saving is on, it appends every
 * detection as CSV rows to a text file under the store path and the camera display name. A new
 * timestamped file starts once the current one passes 10 MB. The shared syncLock guards the
 * detector across recognition, rebuilding and disposal, and ApplySettings reopens the file or
 * rebuilds the detector only when the relevant settings change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;
using Diagnostics2;
using DSUtilities.IO;
using DSUtilities.Net;
using MotionMonitoring;

namespace LicensePlateMonitoring
{
	internal class LicensePlateMonitor : MonitoringControllerBase
	{
		#region Variables

		ILicensePlateDetector m_LicensePlateDetector;
		/// <summary>
		/// This is null when saving is off or after a failure closed it, and the detection handler
		/// then skips writing.
		/// </summary>
		FileStream licenseFileStream;
		string licenseFilePath;
		ILicensePlateDetectionSettings licensePlateDetectionSettings;
		
		string detectedLicenseNumber;
		#endregion

		#region Constructor

		public LicensePlateMonitor(Camera.Camera camera, IFactory factory)
			: base(camera, factory)
		{
			licensePlateDetectionSettings = CurrentSettings.MonitoringSettings.LicensePlateDetectionSettings;
			// OnEmailSettingsChanged and OnSmsSettingsChanged restore these same 100 ms values
			// before calling the base handlers.
			EmailIntervalMs = 100d;
			SmsIntervalMs = 100d;
			// The settings field above must be assigned first, because the overridden
			// StartMonitoringCore reads it through both initializers.
			StartMonitoringCore();
		}

		#endregion

		#region Methods

		#region Private

		#region Override Methods

		protected override void StartMonitoringCore()
		{
			base.StartMonitoringCore();
			InitializeLicensePlateDetector();
			InitializeLicenseFilePath();
		}

		void InitializeLicensePlateDetector()
		{
			lock (syncLock)
			{
				// The factory builds the detector for the configured country and its neighbors,
				// and the handler is subscribed on every rebuild.
				m_LicensePlateDetector = ComponentFactory.CreateLicensePlateDetector(licensePlateDetectionSettings.Country, licensePlateDetectionSettings.NeighboringCountries);
				m_LicensePlateDetector.DetectionArea = licensePlateDetectionSettings.LicenseDetectionArea;
				m_LicensePlateDetector.ShowDetectionAreaBorder = licensePlateDetectionSettings.ShowDetectionAreaBorder;
				m_LicensePlateDetector.LicensePlateHighlightColor = licensePlateDetectionSettings.LicensePlateHighlightColor;
				m_LicensePlateDetector.ShowLicensePlateBorder = licensePlateDetectionSettings.IsToShowLicensePlateBorder;
				m_LicensePlateDetector.OverlayLicenseNumber = licensePlateDetectionSettings.IsToOverlayLicenseNumber;
				m_LicensePlateDetector.OverlayAccuracyLevel = licensePlateDetectionSettings.IsToOverlayAccuracyLevel;
				m_LicensePlateDetector.LicesePlatedetected += licensePlateDetector_LicesePlatedetected;
			}
		}

		void InitializeLicenseFilePath()
		{
			if (licensePlateDetectionSettings.IsToSaveDetectedLicense)
				ChangeLicenseFilePath();
		}

		/// <summary>
		/// A failure in either step closes the stream, reports the failure where it applies, and
		/// leaves licenseFileStream null.
		/// </summary>
		void ChangeLicenseFilePath()
		{
			try
			{
				licenseFilePath = GetLicenseFilePath();
			}
			catch (Exception ex)
			{
				HandleFileWriteFailureIssue(ex);
				return;
			}
			try
			{
				SetLicenseFileStream();
			}
			catch (Exception ex)
			{
				HandleFileWriteFailureIssue(ex);
				return;
			}
		}

		/// <summary>
		/// This returns the newest .txt file in the camera's folder, or an empty string when the
		/// folder was just created or holds no .txt file.
		/// </summary>
		string GetLicenseFilePath()
		{
			string directoryPath = Path.Combine(licensePlateDetectionSettings.LicenseStoreFilePath, camera.Settings.DisplayName);

            if (!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
				// An empty path makes new FileInfo throw in SetLicenseFileStream, and that catch
				// then creates a fresh timestamped file.
				return String.Empty;
			}

		    bool canWrite = CheckWriteAccess(directoryPath);
            if (!canWrite)
            {
                // ChangeLicenseFilePath catches this and reports it as AccessDenied.
                throw new UnauthorizedAccessException();
            }
		        
		    var directory = new DirectoryInfo(directoryPath);
		    // Ordering by LastWriteTime makes appends continue in the most recently written file.
		    FileInfo file = directory.GetFiles("*.txt").OrderByDescending(f=>f.LastWriteTime).FirstOrDefault();
		    
            return file != null ? file.FullName : string.Empty;
		}

        static bool CheckWriteAccess(string directoryPath)
        {
            IDirectoryValidator directoryValidator = IOFactory.Instance.CreateDirectoryValidator();
            return directoryValidator.IsWritePermissionAvailable(directoryPath);
        }

        /// <summary>
        /// Only access denial or an unreachable network store raises the failure event, and any
        /// other exception just closes the stream.
        /// </summary>
        void HandleFileWriteFailureIssue(Exception ex)
		{
			CloseLicenseFileStream();
			if (ex is UnauthorizedAccessException)
				LicensePlateFileWriteFailed(LicensePlateWriteFailureReason.AccessDenied);
			else if (IsNetworkPath() && !IsNetworkAvailable())
				LicensePlateFileWriteFailed(LicensePlateWriteFailureReason.NetworkLocationNotAccessible);
		}

		void LicensePlateFileWriteFailed(LicensePlateWriteFailureReason reason)
		{
			// The reported location is the camera's folder, not the file.
			camera.RaiseLicensePlateWriteFailedEvent(reason,
							   Path.Combine(licensePlateDetectionSettings.LicenseStoreFilePath, camera.Settings.DisplayName));
		}


		bool IsNetworkPath()
		{
			IDirectoryValidator directoryValidator = IOFactory.Instance.CreateDirectoryValidator();
			return directoryValidator.IsNetworkPath(licensePlateDetectionSettings.LicenseStoreFilePath);
		}

		static bool IsNetworkAvailable()
		{
			return (new NetworkUtilities()).IsNetworkAvailable;
		}

		/// <summary>
		/// IOException on close is swallowed, and the field is always nulled so that later writes
		/// are skipped.
		/// </summary>
		void CloseLicenseFileStream()
		{
			try
			{
				if (licenseFileStream != null)
				{
					licenseFileStream.Close();
					licenseFileStream.Dispose();
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				licenseFileStream = null;
			}
		}

		void SetLicenseFileStream()
		{
			try
			{
				// 2^20 × 10 = 10,485,760 bytes. A missing file throws FileNotFoundException and
				// lands in the catch, which also starts a new file.
				if ((new FileInfo(licenseFilePath)).Length > Math.Pow(2, 20) * 10)
					ChangeLicenseFileStream();
				else
					licenseFileStream = new FileStream(licenseFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
			}
			catch (Exception)
			{
				// Exceptions thrown here reach the catch in ChangeLicenseFilePath.
				ChangeLicenseFileStream();
			}
		}

		void ChangeLicenseFileStream()
		{
			licenseFilePath = GetLicenseNewFileName();
			// FileMode.Create replaces a file of the same name, and names repeat within the same
			// minute.
			licenseFileStream = new FileStream(licenseFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
			FileBeginningWrite();
		}

		string GetLicenseNewFileName()
		{
			// The time stamp has minute resolution in month-day-year_hour-minute form.
			return Path.Combine(licensePlateDetectionSettings.LicenseStoreFilePath, camera.Settings.DisplayName ,"LicensePlateInfo_" + DateTime.Now.ToString("MMddyyyy_HHmm")+".txt") ;
		}

		void FileBeginningWrite()
		{
			try
			{
				// The writer is left undisposed, because disposing it would close
				// licenseFileStream. Flush pushes the header out instead.
				StreamWriter streamWriter = new StreamWriter(licenseFileStream, Encoding.UTF8);
				// These columns match the row order written by WriteLicenseInfo.
				streamWriter.WriteLine("{0},{1},{2},{3}", ActionNames.GetLicenseDetectionDateHeader(),
									   ActionNames.Country,
									   ActionNames.GetLicenseNumberHeader(),
									   ActionNames.GetAccuracyHeader());
				streamWriter.Flush();
			}
			catch (Exception ex)
			{
				HandleFileWriteFailureIssue(ex);
			}
		}

		#endregion
		
		#region Application Setting Updates

		public override void ApplySettings(ICameraSettings updatedSettings)
		{
			// The old values are captured before base.ApplySettings so they can be compared with
			// the new ones afterwards.
			ICameraSettings oldSettings = CurrentSettings;
			ILicensePlateDetectionSettings oldLicensePlateDetectionSettings = licensePlateDetectionSettings;
			ILicensePlateDetectionSettings newLicensePlateDetectionSettings = updatedSettings.MonitoringSettings.LicensePlateDetectionSettings;
			base.ApplySettings(updatedSettings);
			licensePlateDetectionSettings = newLicensePlateDetectionSettings;

			bool locationChanged = IsLicenseFileUpdationRequired(oldSettings, updatedSettings);

			if (locationChanged)
				CloseLicenseFileStream();

			// The file is reopened when its location changed while saving stays on, or when saving
			// was just switched on. Switching saving off closes the stream above and skips this.
			if (locationChanged && newLicensePlateDetectionSettings.IsToSaveDetectedLicense ||
				(!oldLicensePlateDetectionSettings.IsToSaveDetectedLicense && newLicensePlateDetectionSettings.IsToSaveDetectedLicense))
				ChangeLicenseFilePath();

			// The detector is built for its countries, so a change of them needs a new one.
			if (!oldLicensePlateDetectionSettings.CriticalSettingsEquals(newLicensePlateDetectionSettings))
			{
				// The old detector is disposed, and a new one is built and subscribed under
				// syncLock.
				InternalDispose();
				InitializeLicensePlateDetector();
			}

			// Display options are pushed to the detector on every settings update, whether or not
			// it was rebuilt.
			m_LicensePlateDetector.DetectionArea = newLicensePlateDetectionSettings.LicenseDetectionArea;
			m_LicensePlateDetector.ShowDetectionAreaBorder = newLicensePlateDetectionSettings.ShowDetectionAreaBorder;
			m_LicensePlateDetector.LicensePlateHighlightColor =
				newLicensePlateDetectionSettings.LicensePlateHighlightColor;
			m_LicensePlateDetector.ShowLicensePlateBorder = newLicensePlateDetectionSettings.IsToShowLicensePlateBorder;
			m_LicensePlateDetector.OverlayLicenseNumber = newLicensePlateDetectionSettings.IsToOverlayLicenseNumber;
			m_LicensePlateDetector.OverlayAccuracyLevel = newLicensePlateDetectionSettings.IsToOverlayAccuracyLevel;
		}

		/// <summary>
		/// This is true when the store path or camera display name changes, or when saving was
		/// switched off.
		/// </summary>
		static bool IsLicenseFileUpdationRequired(ICameraSettings oldCameraSettings, ICameraSettings newCameraSettings)
		{
			ILicensePlateDetectionSettings oldLicensePlateDetectionSettings = oldCameraSettings.MonitoringSettings.LicensePlateDetectionSettings;
			ILicensePlateDetectionSettings newLicensePlateDetectionSettings = newCameraSettings.MonitoringSettings.LicensePlateDetectionSettings;

			bool pathChanged = !oldLicensePlateDetectionSettings.LicenseStoreFilePath.Equals(
				newLicensePlateDetectionSettings.LicenseStoreFilePath);

			bool changedToSaveNotValidLicense = oldLicensePlateDetectionSettings.IsToSaveDetectedLicense &&
												!newLicensePlateDetectionSettings.IsToSaveDetectedLicense;

			bool nameChanged = !oldCameraSettings.DisplayName.Equals(newCameraSettings.DisplayName);

			return pathChanged || changedToSaveNotValidLicense || nameChanged;
		}
		
		#endregion

		#region Event Subscribers

		void licensePlateDetector_LicesePlatedetected(object sender, LicensePlateDetectedEventArgs e)
		{
			if (IsToTriggerAction(e.LicensePlateDetails))
			{
				// Rebuilt on each match as "A,B" and later formatted for e-mail, SMS and the
				// launched program.
				detectedLicenseNumber = "";
				foreach (var licenseDetail in e.LicensePlateDetails)
				{
					detectedLicenseNumber += licenseDetail.LicenseNumber + ",";
				}
				detectedLicenseNumber = detectedLicenseNumber.TrimEnd(',');

				// The recognized event is raised before the base monitoring actions start.
				camera.RaiseLicensePlateRecognizedEvent(e);
				StartMonitoring();
			}
			// Rows are written for every detection, including those that did not trigger actions.
			if (!licensePlateDetectionSettings.IsToSaveDetectedLicense || licenseFileStream == null)
				return;

			WriteLicenseInfo(e.LicensePlateDetails);

		}

		/// <summary>
		/// Matching ignores case. With the list {"AB1"} and the detected plates {"ab1","XY9"}, both
		/// list modes return true, because XY9 is absent from the list. An empty detection list
		/// returns false in both modes, and any other trigger type always returns true.
		/// </summary>
		bool IsToTriggerAction(List<LicensePlateDetails> licenseDetails)
		{
			switch (licensePlateDetectionSettings.ActionTriggerType)
			{
				case ActionTriggerTypes.ForNumbersInLicenseList:
					return licenseDetails.Any(licenseDetail => licensePlateDetectionSettings.LicenseToTriggerActions.Exists(
						lic => (lic.Equals(licenseDetail.LicenseNumber, StringComparison.InvariantCultureIgnoreCase))));
				case ActionTriggerTypes.ForNumbersNotInLicenseList:
					return licenseDetails.Any(
						licenseDetail =>
						!licensePlateDetectionSettings.LicenseToTriggerActions.Exists(
							lic => (lic.Equals(licenseDetail.LicenseNumber, StringComparison.InvariantCultureIgnoreCase))));
			}
			return true;
		}

		void WriteLicenseInfo(List<LicensePlateDetails> licenseDetails)
		{
			try
			{
				// As in FileBeginningWrite, the writer is not disposed so that the shared stream
				// stays open. Each plate produces one line.
				StreamWriter streamWriter = new StreamWriter(licenseFileStream, Encoding.UTF8);
				foreach (LicensePlateDetails licenseDetail in licenseDetails)
					streamWriter.WriteLine("{0},{1},{2},{3}", licenseDetail.DetectionDateTime, licenseDetail.Country,
										   licenseDetail.LicenseNumber, licenseDetail.Accuracy);

				streamWriter.Flush();
			}
			catch (Exception ex)
			{
				HandleFileWriteFailureIssue(ex);
			}
		}

		#endregion

		#endregion

		#region Internal

		#region Override Methods

		protected override double GetPhotoIntervalMs()
		{
			const double photoInterval = 1000d;
			return photoInterval;
		}

		protected override int GetRequiredPhotoCount()
		{
			const int imagesCount = 1;
			return imagesCount;
		}

		public override void OnFrameGrabbed(FrameGrabbedEventArgs e)
		{
			// The lock keeps recognition from running while ApplySettings or Dispose replaces or
			// disposes the detector.
			lock (syncLock)
				m_LicensePlateDetector.Recognize((Bitmap) e.Frame);
		}

		protected override void SendEmail()
		{
			// "AB1,CD2" becomes "AB1, CD2" for the message text.
			camera.SendEmail(SendEmailReason.LicensePlateDetected, detectedLicenseNumber.Trim(' ').Replace(",", ", "));
		}

		protected override TakePhotoActionStartedEventArgs CreateTakePhotoStartedArgs()
		{
			var eventArgs = new TakePhotoActionStartedEventArgs(CurrentSettings.PhotoSettings.PhotoInterval,
							TimeSpan.FromSeconds((int)CurrentSettings.PhotoSettings.Duration.TotalSeconds),
							ReasonOfStartingTakePhotoAction.LicensePlateRecognized);
			return eventArgs;
		}

		protected override void LaunchProgramAsync()
		{
			// The program receives the raw "A,B" form without added spaces.
			programLauncher.LaunchProgramAsync(detectedLicenseNumber);
		}

		protected override void SendSms()
		{
			// This uses the same "A, B" formatting as the e-mail text.
			camera.SendSms(SendSmsReason.LicensePlateDetected, detectedLicenseNumber.Trim(' ').Replace(",", ", "));
		}

		#endregion

		#region New Method

		public override void OnEmailSettingsChanged(IEmailSettings settings)
		{
			EmailIntervalMs = 100d;
			base.OnEmailSettingsChanged(settings);
		}
		public override void OnSmsSettingsChanged(ISmsSettings settings)
		{
			SmsIntervalMs = 100d;
			base.OnSmsSettingsChanged(settings);
		}

		public override void Dispose()
		{
			base.Dispose();
			// The file is closed after base disposal and before the detector is disposed under the
			// lock.
			CloseLicenseFileStream();
			InternalDispose();
		}
		void InternalDispose()
		{
			lock (syncLock)
			{
				if (m_LicensePlateDetector != null)
					m_LicensePlateDetector.Dispose();
			}
		}
		#endregion Methods

		#endregion
		#endregion
	}
}
