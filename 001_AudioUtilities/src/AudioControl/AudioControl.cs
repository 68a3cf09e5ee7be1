/*
 * A WinForms user control that lets the user pick an audio capture device, hear it live through an
 * output device, and set the playback volume. State objects from the States namespace are passed
 * to ApplyState, which decides which child controls are enabled and which warnings show.
 * UpdateControlState chooses a state by checking, in order, the audio service, whether any devices
 * are listed, whether one is selected, and whether that selection is unplugged. During playback,
 * the grabber raises a capture-started event, which creates the AudioPlayer from the grabber's
 * wave format; after that, each grabbed buffer is passed to the player. Handlers for the singleton
 * device monitor keep the drop-down list in sync, and any handler raised off the UI thread
 * re-posts itself through BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AudioUtilities.AudioControl.States;
using CoreAudio;
using DSUtilities;
using DSUtilities.Controls;
using DSUtilities.CustomMessageBox;
using MediaInputDeviceUtilities;
using NAudio.Wave;
using PlaybackButtons;

namespace AudioUtilities.AudioControl
{
	public class AudioControl : UserControl
	{
		/// <summary>
		/// Grabber for the selected capture device. A new one is created on each StartPlayback, and
		/// StopPlayback sets it back to null.
		/// </summary>
		private AudioGrabber.IAudioGrabber m_listener;

		/// <summary>
		/// Stays null until capture reports that it has started, because the player needs the
		/// grabber's wave format. StopPlayback sets it to null again.
		/// </summary>
		private AudioPlayer.AudioPlayer m_audioPlayer;

		private bool m_isPlaying;

		private IContainer components;

		private ToolTip toolTip;

		private PictureBox warningIcon;

		private ToolStrip audioDevicesToolBar;

		private DevicesDropDownButton audioDevicesDropDownBtn;

		private InfoTip infoTip;

		private Label speakersIcon;

		private PlayStopButton playStopButton;

		private VolumeSlider volumeSlider;

		private Button settingsButton;

		private Panel mainPanel;

		/// <summary>
		/// Null when nothing is selected in the drop-down.
		/// </summary>
		public DeviceInfo? SelectedDeviceInfo
		{
			get
			{
				return audioDevicesDropDownBtn.SelectedDevice;
			}
		}

		/// <summary>
		/// Returns an empty string rather than null when no device is selected.
		/// </summary>
		public string SelectedDeviceName
		{
			get
			{
				if (!audioDevicesDropDownBtn.SelectedDevice.HasValue)
				{
					return string.Empty;
				}
				return audioDevicesDropDownBtn.SelectedDevice.Value.friendlyName;
			}
		}

		public bool IsPlaying
		{
			get
			{
				return m_isPlaying;
			}
			private set
			{
				m_isPlaying = value;
			}
		}

		public int Volume
		{
			get
			{
				return volumeSlider.Value;
			}
		}

		public bool VolumeSliderEnabled
		{
			set
			{
				volumeSlider.Enabled = value;
			}
		}

		public bool SpeakersIconEnabled
		{
			set
			{
				speakersIcon.Enabled = value;
			}
		}

		public bool PlayStopButtonEnabled
		{
			set
			{
				playStopButton.Enabled = value;
			}
		}

		public bool SettingsButtonEnabled
		{
			set
			{
				settingsButton.Enabled = value;
			}
		}

		public bool DevicesDropDownBtnEnabled
		{
			set
			{
				audioDevicesDropDownBtn.Enabled = value;
			}
		}

		public bool PlayStopButtonVisible
		{
			set
			{
				playStopButton.Visible = value;
				// The icon is re-derived from IsPlaying on every assignment, so a button that
				// becomes visible shows stop while playing and play otherwise.
				if (IsPlaying)
				{
					playStopButton.SetStopIcon();
				}
				else
				{
					playStopButton.SetPlayIcon();
				}
			}
		}

		public ControlState InfoTipState
		{
			set
			{
				infoTip.Visible = value.Visible;
				// Text is only applied when the tip is shown; a hidden state leaves the previous
				// text in place.
				if (value.Visible)
				{
					infoTip.InfoTipText = value.Text;
				}
			}
		}

		public ControlState WarningIconState
		{
			set
			{
				warningIcon.Visible = value.Visible;
				// The tooltip is only updated when the icon is shown; hiding the icon keeps its
				// old tooltip text.
				if (value.Visible)
				{
					toolTip.SetToolTip(warningIcon, value.ToolTipText);
				}
			}
		}

		public string DevicesDropDownBtnText
		{
			set
			{
				audioDevicesDropDownBtn.Text = value;
			}
		}

		/// <summary>
		/// Hides Control.Enabled, and the getter reports the slider's flag rather than the
		/// control's own. Setting true does not enable everything; it re-derives the state from the
		/// service and the devices. Setting false applies the Disabled state and stops any running
		/// playback.
		/// </summary>
		public new bool Enabled
		{
			get
			{
				return volumeSlider.Enabled;
			}
			set
			{
				if (value)
				{
					UpdateControlState();
				}
				else
				{
					ApplyState(new AudioUtilities.AudioControl.States.Disabled());
					if (IsPlaying)
					{
						StopPlayback();
					}
				}
			}
		}

		/// <summary>
		/// The checks run in priority order. For example, a stopped audio service yields
		/// ServicesStoppedState even when devices are listed, and an empty list yields
		/// NoDevicesState before the selection is examined.
		/// </summary>
		private void UpdateControlState()
		{
			if (!IsAudioServiceRunning())
			{
				ApplyState(new ServicesStoppedState());
				return;
			}
			if (!HasDevices())
			{
				ApplyState(new NoDevicesState());
				return;
			}
			if (IsAnyDeviceSelected())
			{
				if (IsSelectedDeviceUnplugged())
				{
					ApplyState(new UnpluggedState());
				}
				else
				{
					ApplyState(new ReadyState());
				}
			}
			else
			{
				ApplyState(new NoSelectionState());
			}
		}

		private static bool IsAudioServiceRunning()
		{
			return AudioServiceHelper.IsAudioServicesRunning();
		}

		private void ApplyState(AudioUtilities.AudioControl.States.State state)
		{
			state.Apply(this);
		}

		private bool HasDevices()
		{
			return !audioDevicesDropDownBtn.IsEmpty;
		}

		public bool IsAnyDeviceSelected()
		{
			return audioDevicesDropDownBtn.IsAnyDeviceSelected;
		}

		private bool IsSelectedDeviceUnplugged()
		{
			return audioDevicesDropDownBtn.IsSelectedDeviceUnplugged();
		}

		/// <summary>
		/// The order matters here. SetupForm uses the child controls that InitializeComponent
		/// creates, and SetupVolumeImage reads the slider, which the designer sets to 75, so the
		/// speaker starts unmuted.
		/// </summary>
		public AudioControl()
		{
			InitializeComponent();
			SetupForm();
			SetupVolumeImage();
		}

		private void SetupForm()
		{
			// Devices are loaded only while the service runs. Otherwise the list stays empty and
			// UpdateControlState picks ServicesStoppedState.
			if (AudioServiceHelper.IsAudioServicesRunning())
			{
				audioDevicesDropDownBtn.AddRange(AudioVideoMapper.GetSystemAudioDevices());
			}
			UpdateControlState();
			WireDeviceMonitorEvents();
		}

		private void WireDeviceMonitorEvents()
		{
			// Subscribes to the process-wide monitor; RemoveEventHandlers undoes this when the
			// control is disposed.
			AudioDeviceMonitor.Instance.DeviceConnected += AudioDeviceMonitor_DeviceConnected;
			AudioDeviceMonitor.Instance.DeviceDisconnected += AudioDeviceMonitor_DeviceDisconnected;
		}

		private void SetupVolumeImage()
		{
			// A volume of 0 counts as muted. Any other value shows the speaker image and a tooltip
			// built from the Volume format, for example with 75.
			if (IsMuted())
			{
				speakersIcon.Image = Properties.Resources.Mute_16;
				toolTip.SetToolTip(speakersIcon, Properties.Resources.VolumeMuted);
			}
			else
			{
				speakersIcon.Image = Properties.Resources.Speaker;
				toolTip.SetToolTip(speakersIcon, string.Format(Properties.Resources.Volume, Volume));
			}
		}

		private bool IsMuted()
		{
			return Volume == 0;
		}

		/// <summary>
		/// Rebuilds the list and resets the volume to 75, then applies Disabled no matter which
		/// devices were found.
		/// </summary>
		public void SetDefaults()
		{
			audioDevicesDropDownBtn.Clear();
			if (AudioServiceHelper.IsAudioServicesRunning())
			{
				audioDevicesDropDownBtn.AddRange(AudioVideoMapper.GetSystemAudioDevices());
			}
			SetupVolumeControl();
			ApplyState(new AudioUtilities.AudioControl.States.Disabled());
		}

		private void SetupVolumeControl()
		{
			volumeSlider.Value = 75;
		}

		private void AudioDeviceMonitor_DeviceConnected(object sender, DeviceAddedEventArgs e)
		{
			// Monitor events can arrive on another thread. BeginInvoke re-posts the call to the UI
			// thread and returns, so the body runs only once, on the UI thread.
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate
				{
					AudioDeviceMonitor_DeviceConnected(sender, e);
				});
				return;
			}
			// Only capture devices are tracked; render device changes are ignored.
			if (!IsCaptureDevice(e.DeviceDetails.DeviceType))
			{
				return;
			}
			string deviceIdentifier = e.DeviceDetails.DevicePath;
			DeviceInfo device = FindConnectedDevice(deviceIdentifier).Value;
			// A device already listed, such as one kept after being unplugged, is replaced with
			// fresh info and re-enabled, and if it is the selection the state returns to Ready. A
			// device not yet listed is appended.
			if (IsDevicePresent(deviceIdentifier))
			{
				audioDevicesDropDownBtn.ReplaceDevice(device);
				audioDevicesDropDownBtn.EnableAudioDevice(device);
				if (audioDevicesDropDownBtn.IsSelected(deviceIdentifier))
				{
					ApplyState(new ReadyState());
				}
			}
			else
			{
				audioDevicesDropDownBtn.Add(device);
			}
			// A list that now has devices but no selection moves to NoSelectionState.
			if (HasDevices() && !IsAnyDeviceSelected())
			{
				ApplyState(new NoSelectionState());
			}
		}

		private static bool IsCaptureDevice(IMMDeviceEnumeratorClass.EDataFlow dataFlow)
		{
			return dataFlow == IMMDeviceEnumeratorClass.EDataFlow.eCapture;
		}

		/// <summary>
		/// Returns the first system device whose path matches exactly, or null.
		/// </summary>
		private static DeviceInfo? FindConnectedDevice(string devicePath)
		{
			foreach (DeviceInfo connectedDevice in AudioVideoMapper.GetSystemAudioDevices().Where((DeviceInfo device) => device.devicePath.Equals(devicePath)))
			{
				return connectedDevice;
			}
			return null;
		}

		private bool IsDevicePresent(string devicePath)
		{
			return audioDevicesDropDownBtn.IsPresent(devicePath);
		}

		private void AudioDeviceMonitor_DeviceDisconnected(object sender, DeviceRemovedEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate
				{
					AudioDeviceMonitor_DeviceDisconnected(sender, e);
				});
				return;
			}
			if (!IsCaptureDevice(e.DeviceDetails.DeviceType))
			{
				return;
			}
			string deviceIdentifier = e.DeviceDetails.DevicePath;
			// The entry is not removed here. If the selected device was unplugged, only playback
			// stops; otherwise, once the list is empty, the state becomes NoDevicesState.
			if (audioDevicesDropDownBtn.IsSelected(deviceIdentifier))
			{
				if (IsPlaying)
				{
					StopPlayback();
				}
			}
			else if (audioDevicesDropDownBtn.IsEmpty)
			{
				ApplyState(new NoDevicesState());
			}
		}

		/// <summary>
		/// Capture stops before the handlers are unhooked and the grabber disposed. Both fields are
		/// then nulled, so the next StartPlayback builds fresh objects and late sample events find
		/// no player. The player check covers a stop that happens before the capture-started event
		/// created one.
		/// </summary>
		public void StopPlayback()
		{
			m_listener.StopCapture();
			RemoveAudioListenerEvents();
			m_listener.Dispose();
			if (m_audioPlayer != null)
			{
				m_audioPlayer.Dispose();
			}
			m_listener = null;
			m_audioPlayer = null;
			IsPlaying = false;
			playStopButton.SetPlayIcon();
		}

		/// <summary>
		/// Must mirror WireEventListeners exactly, so that a disposed grabber keeps no reference to
		/// this control.
		/// </summary>
		private void RemoveAudioListenerEvents()
		{
			m_listener.AudioCapturingStarted -= m_audioGrabber_AudioCapturingStarted;
			m_listener.AudioSampleGrabbed -= m_audioGrabber_AudioSampleGrabbed;
			m_listener.AudioCapturingFailed -= m_audioGrabber_AudioCapturingFailed;
		}

		public void RemoveAudioDevice(string devicePath)
		{
			audioDevicesDropDownBtn.Remove(devicePath);
			UpdateControlState();
		}

		public void DisableAudioDevice(string devicePath)
		{
			audioDevicesDropDownBtn.DisableAudioDevice(devicePath);
			UpdateControlState();
		}

		/// <summary>
		/// Picking a device stops playback on the old one, pushes the slider value to the icon and
		/// any player, and applies Ready. When the service is down, it tries to start the service
		/// instead.
		/// </summary>
		private void AudioDevicesToolBar_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (IsAudioServiceRunning())
			{
				if (IsPlaying)
				{
					StopPlayback();
				}
				OnVolumeChanged();
				ApplyState(new ReadyState());
			}
			else
			{
				StartAudioServiceAndRecheck();
			}
		}

		private void StartAudioServiceAndRecheck()
		{
			// After a successful start, entries the system no longer reports are pruned, then the
			// state is recomputed. A failed start leaves ServicesStoppedState.
			if (AudioServiceHelper.TryStartAudioService())
			{
				RemoveUnpluggedDevices();
				if (IsSelectedDeviceUnplugged())
				{
					ApplyState(new UnpluggedState());
				}
				else
				{
					UpdateControlState();
				}
			}
			else
			{
				ApplyState(new ServicesStoppedState());
			}
		}

		private void RemoveUnpluggedDevices()
		{
			// HasExistEntryAlready re-queries the system list for each entry. A missing device
			// that is selected is disabled rather than removed, so the selection survives.
			foreach (DeviceInfo device in audioDevicesDropDownBtn.Devices.Where((DeviceInfo listedDevice) => !HasExistEntryAlready(listedDevice)))
			{
				if (audioDevicesDropDownBtn.IsSelected(device.devicePath))
				{
					audioDevicesDropDownBtn.DisableAudioDevice(device.devicePath);
				}
				else
				{
					audioDevicesDropDownBtn.Remove(device.devicePath);
				}
			}
		}

		private static bool HasExistEntryAlready(DeviceInfo device)
		{
			return AudioVideoMapper.GetSystemAudioDevices().Any((DeviceInfo connectedDevice) => connectedDevice.devicePath == device.devicePath);
		}

		private void AudioControl_PlayStopToggled(object sender, EventArgs e)
		{
			// Priority order: a stopped service is handled first, then a missing output device,
			// and only then the play/stop toggle.
			if (!IsAudioServiceRunning())
			{
				StartAudioServiceAndRecheck();
			}
			else if (!HasOutputDevice())
			{
				ShowPlaybackDevicesDialog();
			}
			else if (IsPlaying)
			{
				StopPlayback();
			}
			else
			{
				StartPlayback();
			}
		}

		private static bool HasOutputDevice()
		{
			// NAudio's WaveOut.DeviceCount is the number of output devices; zero means there is
			// nowhere to play.
			return WaveOut.DeviceCount > 0;
		}

		private static void ShowPlaybackDevicesDialog()
		{
			// The system playback devices dialog opens only when the user picks the Properties
			// result.
			if (NoPlaybackDeviceFoundDialog() == CustomDialogResult.Properties)
			{
				SystemDialogs.ShowPlaybackDevicesDialog();
			}
		}

		private static CustomDialogResult NoPlaybackDeviceFoundDialog()
		{
			string messageText = string.Format(StringKeys.GetString(1154), StringResources.Strings.UnableToPlayAudio, Environment.NewLine, StringResources.Strings.PleaseEnablePlaybackDeviceOrInstallUpdatedSoundDrivers);
			string caption = StringResources.Strings.PlaybackDeviceNotFound;
			using (EnableDeviceCancelMsgBox enableDeviceCancelMsgBox = new EnableDeviceCancelMsgBox(messageText, caption, MessageBoxIcon.Hand))
			{
				return enableDeviceCancelMsgBox.ShowDialog();
			}
		}

		private void InitializeAudioListener()
		{
			// With no selection, no listener is created and m_listener keeps its previous value.
			if (!audioDevicesDropDownBtn.SelectedDevice.HasValue)
			{
				return;
			}
			string soundCaptureDeviceCode = audioDevicesDropDownBtn.SelectedDevice.Value.devicePath;
			m_listener = new AudioGrabber.AudioGrabberUsingNAudio(soundCaptureDeviceCode);
			WireEventListeners();
		}

		private void WireEventListeners()
		{
			m_listener.AudioCapturingStarted += m_audioGrabber_AudioCapturingStarted;
			m_listener.AudioSampleGrabbed += m_audioGrabber_AudioSampleGrabbed;
			m_listener.AudioCapturingFailed += m_audioGrabber_AudioCapturingFailed;
		}

		private void m_audioGrabber_AudioCapturingFailed(object sender, EventArgs e)
		{
			// A capture failure is marshalled to the UI thread, where it tears down both grabber
			// and player.
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate
				{
					m_audioGrabber_AudioCapturingFailed(sender, e);
				});
				return;
			}
			StopPlayback();
		}

		/// <summary>
		/// Runs on whatever thread the grabber raises it on, without marshalling. Buffers that
		/// arrive before the player exists, or after a stop, are dropped.
		/// </summary>
		private void m_audioGrabber_AudioSampleGrabbed(object sender, AudioGrabber.AudioSampleGrabbedEventArgs e)
		{
			if (m_audioPlayer != null)
			{
				m_audioPlayer.Play(e.Buffer);
			}
		}

		private void m_audioGrabber_AudioCapturingStarted(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate
				{
					m_audioGrabber_AudioCapturingStarted(sender, e);
				});
				return;
			}
			// The player is built here because the wave format is only known once capture has
			// started. If the slider is at 0, it is reset to 75 first, so the player is created
			// with volume 75 rather than silent.
			IsPlaying = true;
			if (IsMuted())
			{
				SetupVolumeControl();
				SetupVolumeImage();
			}
			playStopButton.SetStopIcon();
			int bitsPerSample = m_listener.WaveFormat.BitsPerSample;
			int sampleRate = m_listener.WaveFormat.SampleRate;
			int channels = m_listener.WaveFormat.Channels;
			int initialVolume = volumeSlider.Value;
			m_audioPlayer = new AudioPlayer.AudioPlayer(sampleRate, bitsPerSample, channels, initialVolume);
		}

		/// <summary>
		/// Only starts capture. Audible playback begins asynchronously, when the capture-started
		/// handler creates the player.
		/// </summary>
		public void StartPlayback()
		{
			InitializeAudioListener();
			m_listener.StartCapture();
		}

		private void VolumeSlider_ValueChanged(object sender, EventArgs e)
		{
			// While the service is down and the control is enabled, moving the slider tries to
			// restart the service instead of applying the volume.
			if (IsAudioServiceRunning())
			{
				OnVolumeChanged();
			}
			else if (Enabled)
			{
				StartAudioServiceAndRecheck();
			}
		}

		private void OnVolumeChanged()
		{
			// The player's volume is updated only while playing; otherwise the slider value is
			// read when the next player is created.
			if (m_audioPlayer != null)
			{
				m_audioPlayer.Volume = volumeSlider.Value;
			}
			SetupVolumeImage();
		}

		private void PreDevicesTBtn_Click(object sender, EventArgs e)
		{
			// The settings button opens the system recording devices dialog, or tries to restart
			// the service if it is stopped.
			if (IsAudioServiceRunning())
			{
				SystemDialogs.ShowRecordingDevicesDialog();
			}
			else
			{
				StartAudioServiceAndRecheck();
			}
		}

		public void SelectBuiltInMicrophone(string webcamMoniker)
		{
			if (AudioServiceHelper.IsAudioServicesRunning())
			{
				// Maps the webcam moniker to its audio device. An empty path leaves the selection
				// unchanged, and the state is recomputed either way.
				MappingResult mappingResult = AudioVideoMapper.FindAudioDeviceFor(webcamMoniker);
				if (!string.IsNullOrEmpty(mappingResult.devicePath))
				{
					audioDevicesDropDownBtn.SelectAudioDevice(mappingResult.devicePath);
				}
			}
			UpdateControlState();
		}

		public void LoadAudioDevice(DeviceInfo device, int volume)
		{
			// Restores a saved device and volume. A device that is not listed is added as a
			// disabled entry so it can still be selected; UpdateControlState then picks the
			// resulting state.
			if (!audioDevicesDropDownBtn.IsPresent(device.devicePath))
			{
				DeviceInfo disabledDevice = DisableUnpluggedDevice(device);
				audioDevicesDropDownBtn.Add(disabledDevice);
				audioDevicesDropDownBtn.DisableAudioDevice(disabledDevice.devicePath);
			}
			audioDevicesDropDownBtn.SelectAudioDevice(device.devicePath);
			volumeSlider.Value = volume;
			UpdateControlState();
		}

		/// <summary>
		/// DeviceInfo is a value type, since it is used as DeviceInfo?, so this changes and returns
		/// a copy and the caller's argument is untouched.
		/// </summary>
		private static DeviceInfo DisableUnpluggedDevice(DeviceInfo device)
		{
			device.deviceIndex = StringKeys.GetString(1176);
			return device;
		}

		/// <summary>
		/// Grabber handlers are detached before disposal, and the monitor subscriptions are
		/// dropped; otherwise the singleton would keep this control referenced.
		/// </summary>
		private void ReleaseManagedResources()
		{
			if (m_listener != null)
			{
				RemoveAudioListenerEvents();
				m_listener.Dispose();
			}
			if (m_audioPlayer != null)
			{
				m_audioPlayer.Dispose();
			}
			RemoveEventHandlers();
		}

		private void RemoveEventHandlers()
		{
			AudioDeviceMonitor.Instance.DeviceConnected -= AudioDeviceMonitor_DeviceConnected;
			AudioDeviceMonitor.Instance.DeviceDisconnected -= AudioDeviceMonitor_DeviceDisconnected;
		}

		protected override void Dispose(bool disposing)
		{
			// Designer components are disposed only on explicit disposal; the grabber, the player
			// and the monitor subscriptions are released after base disposal.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
			ReleaseManagedResources();
		}

		/// <summary>
		/// Designer layout: wires the drop-down item click, the settings click, the slider's
		/// ValueChanged and the play/stop click, and sets the slider to its initial value of 75.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AudioControl));
			toolTip = new ToolTip(components);
			warningIcon = new PictureBox();
			audioDevicesToolBar = new ToolStrip();
			audioDevicesDropDownBtn = new DevicesDropDownButton();
			infoTip = new InfoTip();
			speakersIcon = new Label();
			settingsButton = new Button();
			mainPanel = new Panel();
			volumeSlider = new VolumeSlider();
			playStopButton = new PlayStopButton();
			((ISupportInitialize)warningIcon).BeginInit();
			audioDevicesToolBar.SuspendLayout();
			((ISupportInitialize)infoTip).BeginInit();
			mainPanel.SuspendLayout();
			SuspendLayout();
			toolTip.AutoPopDelay = 5000;
			toolTip.InitialDelay = 1000;
			toolTip.ReshowDelay = 100;
			warningIcon.Image = (Image)componentResourceManager.GetObject(StringKeys.GetString(1184));
			warningIcon.ImeMode = ImeMode.NoControl;
			warningIcon.Location = new Point(78, 10);
			warningIcon.Name = StringKeys.GetString(1228);
			warningIcon.Size = new Size(16, 16);
			warningIcon.SizeMode = PictureBoxSizeMode.Zoom;
			warningIcon.TabIndex = 145;
			warningIcon.TabStop = false;
			warningIcon.Visible = false;
			audioDevicesToolBar.BackColor = Color.Transparent;
			audioDevicesToolBar.Dock = DockStyle.None;
			audioDevicesToolBar.GripMargin = new Padding(0);
			audioDevicesToolBar.Items.AddRange(new ToolStripItem[] {
            audioDevicesDropDownBtn});
			audioDevicesToolBar.LayoutStyle = ToolStripLayoutStyle.Flow;
			audioDevicesToolBar.Location = new Point(2, 36);
			audioDevicesToolBar.Margin = new Padding(0, 0, 7, 0);
			audioDevicesToolBar.Name = StringKeys.GetString(1260);
			audioDevicesToolBar.Padding = new Padding(0);
			audioDevicesToolBar.RenderMode = ToolStripRenderMode.System;
			audioDevicesToolBar.Size = new Size(93, 27);
			audioDevicesToolBar.TabIndex = 10;
			audioDevicesToolBar.TabStop = true;
			audioDevicesDropDownBtn.AutoSize = false;
			audioDevicesDropDownBtn.BackColor = Color.Transparent;
			audioDevicesDropDownBtn.DisplayStyle = ToolStripItemDisplayStyle.Text;
			audioDevicesDropDownBtn.ImageAlign = ContentAlignment.MiddleLeft;
			audioDevicesDropDownBtn.ImageTransparentColor = Color.Magenta;
			audioDevicesDropDownBtn.Margin = new Padding(0, 1, 0, 1);
			audioDevicesDropDownBtn.Name = StringKeys.GetString(1290);
			audioDevicesDropDownBtn.Padding = new Padding(3);
			audioDevicesDropDownBtn.Size = new Size(93, 25);
			audioDevicesDropDownBtn.Text = StringKeys.GetString(1336);
			audioDevicesDropDownBtn.TextAlign = ContentAlignment.MiddleLeft;
			audioDevicesDropDownBtn.ToolTipText = StringKeys.GetString(1336);
			audioDevicesDropDownBtn.DropDownItemClicked += this.AudioDevicesToolBar_DropDownItemClicked;
			infoTip.ErrorImage = null;
			infoTip.Image = (Image)componentResourceManager.GetObject(StringKeys.GetString(1360));
			infoTip.InfoTipText = "";
			infoTip.InfoTipTitle = "";
			infoTip.InitialImage = null;
			infoTip.Location = new Point(102, 42);
			infoTip.Margin = new Padding(0);
			infoTip.Name = StringKeys.GetString(1390);
			infoTip.Size = new Size(16, 16);
			infoTip.SizeMode = PictureBoxSizeMode.StretchImage;
			infoTip.TabIndex = 146;
			infoTip.TabStop = false;
			speakersIcon.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			speakersIcon.BackColor = Color.Transparent;
			speakersIcon.Image = (Image)componentResourceManager.GetObject(StringKeys.GetString(1408));
			speakersIcon.Location = new Point(41, 177);
			speakersIcon.Margin = new Padding(0);
			speakersIcon.Name = StringKeys.GetString(1454);
			speakersIcon.Size = new Size(23, 23);
			speakersIcon.TabIndex = 148;
			speakersIcon.TextAlign = ContentAlignment.MiddleCenter;
			settingsButton.Image = (Image)componentResourceManager.GetObject(StringKeys.GetString(1488));
			settingsButton.Location = new Point(36, 3);
			settingsButton.Name = StringKeys.GetString(1526);
			settingsButton.Size = new Size(28, 28);
			settingsButton.TabIndex = 5;
			settingsButton.UseVisualStyleBackColor = true;
			settingsButton.Click += this.PreDevicesTBtn_Click;
			mainPanel.Controls.Add(settingsButton);
			mainPanel.Controls.Add(volumeSlider);
			mainPanel.Controls.Add(playStopButton);
			mainPanel.Controls.Add(speakersIcon);
			mainPanel.Controls.Add(infoTip);
			mainPanel.Controls.Add(audioDevicesToolBar);
			mainPanel.Controls.Add(warningIcon);
			mainPanel.Dock = DockStyle.Fill;
			mainPanel.Location = new Point(0, 0);
			mainPanel.Name = StringKeys.GetString(1552);
			mainPanel.Size = new Size(127, 210);
			mainPanel.TabIndex = 150;
			volumeSlider.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			volumeSlider.BackColor = Color.Transparent;
			volumeSlider.BarInnerColor = Color.LimeGreen;
			volumeSlider.BorderRoundRectSize = new Size(8, 8);
			volumeSlider.ElapsedInnerColor = SystemColors.Control;
			volumeSlider.ElapsedOuterColor = SystemColors.Control;
			volumeSlider.LargeChange = 5u;
			volumeSlider.Location = new Point(40, 70);
			volumeSlider.Name = StringKeys.GetString(1586);
			volumeSlider.Orientation = Orientation.Vertical;
			volumeSlider.Size = new Size(19, 104);
			volumeSlider.SmallChange = 1u;
			volumeSlider.TabIndex = 149;
			volumeSlider.ThumbRoundRectSize = new Size(8, 8);
			volumeSlider.Value = 75;
			volumeSlider.ValueChanged += this.VolumeSlider_ValueChanged;
			playStopButton.BackColor = Color.White;
			playStopButton.BackgroundImageLayout = ImageLayout.None;
			playStopButton.FlatAppearance.BorderColor = Color.FromArgb(255, 255, 255);
			playStopButton.FlatAppearance.BorderSize = 0;
			playStopButton.FlatStyle = FlatStyle.Flat;
			playStopButton.Image = (Image)componentResourceManager.GetObject(StringKeys.GetString(1614));
			playStopButton.Location = new Point(102, 38);
			playStopButton.Margin = new Padding(0);
			playStopButton.Name = StringKeys.GetString(1652);
			playStopButton.Size = new Size(22, 25);
			playStopButton.TabIndex = 4;
			playStopButton.TabStop = false;
			playStopButton.UseVisualStyleBackColor = true;
			playStopButton.Click += this.AudioControl_PlayStopToggled;
			// 
			// AudioControl
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.BackColor = Color.Transparent;
			this.Controls.Add(mainPanel);
			this.ForeColor = SystemColors.ControlText;
			this.Name = StringKeys.GetString(1678);
			this.Size = new Size(127, 210);
			((ISupportInitialize)warningIcon).EndInit();
			audioDevicesToolBar.ResumeLayout(false);
			audioDevicesToolBar.PerformLayout();
			((ISupportInitialize)infoTip).EndInit();
			mainPanel.ResumeLayout(false);
			mainPanel.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
