/*
 * Shows camera thumbnails as one scrollable row inside a Windows Forms user control, tracks a
 * single selected thumbnail and marks a group of one to three thumbnails around it as in view.
 * Thumbnails are columns of an auto-sized EdgeMarkerPanel that sits in an auto-scrolling Panel
 * between two scroll buttons, and a thumbnail's position in that table's Controls collection is
 * the index used throughout. The fields selectedIndex, controlInViewIndicatorStartIndex and
 * controlInViewCount are shared state that the selection, removal, swap and group-resizing methods
 * read and repair, mostly through UpdateInViewIndicator and UpdateStateOfNavigationButtons.
 * AdjustPanel refits thumbnails, columns and buttons after adds, removals, swaps and resizes.
 * Dragging one thumbnail onto another swaps them, and holding a scroll button starts a delay timer
 * that hands over to a fast repeat timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Themes;
using ThumbnailDragging;
using ThumbnailLayoutControls;
using ThumbnailStripControl.Properties;
using ThumbnailStripControl.Utilities;


namespace ThumbnailStripControl
{
	
	/// <summary>
	/// Raises ThumbnailSelectionChanged and ThumbnailsSwapped per instance, while the
	/// visibility-changed event is static and shared by all strips.
	/// </summary>
	public sealed class CameraThumbnailStrip : UserControl
	{
		
		public CameraThumbnailStrip()
		{
			// InitializeComponent has to run first, because every following step touches the
			// buttons, panels or table it creates.
			this.InitializeComponent();
			// scrollStep starts at 50 pixels and is scaled by the horizontal scale factor, so at a
			// factor of 1.5 each step becomes 75 pixels; the cast drops any fraction.
			this.scrollStep = (int)(this.scrollStep * GeneralUtilities.ScaleFactorX);
			this.ConfigureControls();
			// The three timers come from field initializers, not the designer, so their Tick
			// handlers are attached here and detached again in DisposeTimers.
			this.scrollDelayTimer.Tick += new EventHandler(this.OnScrollDelayTimerTick);
			this.scrollRepeatTimer.Tick += new EventHandler(this.OnScrollRepeatTimerTick);
			this.cycleTimer.Tick += new EventHandler(this.OnCycleTimerTick);
			this.scrollLeftButton.SetImages(Resources.left_arrow_disable, Resources.left_arrow, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable);
			this.scrollRightButton.SetImages(Resources.right_arrow, Resources.right_arrow_1, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow);
			// Removes the two 50 percent styles added by InitializeComponent, so the style list
			// starts empty and then gains exactly one style per added thumbnail, in the same order
			// as Controls, which lets RemoveThumbnail remove both at one index.
			this.imagesTableLayoutPanel.ColumnStyles.Clear();
			this.ApplyDefaultTheme();
			// SystemEvents.UserPreferenceChanged is a static event, so this subscription keeps the
			// control reachable until UnhookEvents removes it during Dispose.
			SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(this.Navigation_UserPreferenceChanged);
			// controlInViewCount is still 0 here, so the setter reaches
			// IncreaseInViewCountByOne(1); with no thumbnails neither branch there marks anything
			// and only the count becomes 1.
			this.ControlInViewCount = 1;
			this.controlInViewIndicatorStartIndex = 0;
			this.navigationDirection = 0;
			base.VisibleChanged += new EventHandler(this.thumbnailsStrip_VisibleChanged);
			// Wheel events are watched on the table, and the handler only updates the scroll
			// buttons' enabled state.
			this.imagesTableLayoutPanel.MouseWheel += new MouseEventHandler(this.Thumbnails_MouseWheel);
			this.ClearDisabledBorderColors();
			base.AllowDrop = true;
			base.DragEnter += new DragEventHandler(this.OnDragEnterThumbnailStrip);
			base.DragLeave += new EventHandler(this.OnDragLeaveThumbnailStrip);
			base.DragDrop += new DragEventHandler(this.OnDragDropThumbnailStrip);
		}

		
		private void OnDragDropThumbnailStrip(object sender, DragEventArgs e)
		{
		}

		
		private void OnDragLeaveThumbnailStrip(object sender, EventArgs e)
		{
		}

		
		private void OnDragEnterThumbnailStrip(object sender, DragEventArgs e)
		{
		}

		
		/// <summary>
		/// Start position of the in-view group. Writes outside 0 to ThumbnailsCount -
		/// ControlInViewCount are ignored without error; accepted values go through
		/// MoveInViewIndicator, which may also move the selection.
		/// </summary>
		public int ControlInViewIndicatorStartIndex
		{
			get
			{
				return this.controlInViewIndicatorStartIndex;
			}
			set
			{
				// For example, with 5 thumbnails and a group of 3 the test is value < 5 - 2, so
				// only 0, 1 and 2 are accepted and the group cannot run past the last thumbnail.
				if (value >= 0 && value < this.imagesTableLayoutPanel.Controls.Count - (this.controlInViewCount - 1))
				{
					this.MoveInViewIndicator(value);
				}
			}
		}

		
		/// <summary>
		/// Only 1, 2 or 3 are accepted and other values are ignored; setting the current value
		/// changes nothing because ChangeInViewCount acts only on a difference.
		/// </summary>
		public int ControlInViewCount
		{
			get
			{
				return this.controlInViewCount;
			}
			set
			{
				if (value >= 1 && value <= 3)
				{
					this.ChangeInViewCount(value);
				}
			}
		}

		
		public Color ControlInViewIndicatorColor
		{
			get
			{
				return this.controlInViewIndicatorColor;
			}
			set
			{
				// Color.Empty is ignored, so neither the stored color nor the theme service
				// receives it from this setter.
				if (value == Color.Empty)
				{
					return;
				}
				this.controlInViewIndicatorColor = value;
				// The color goes to the shared theme service, then only the thumbnails in the
				// current group are told to redraw their buffers.
				ColorPalette.GetThemeService().SetThumbnailInViewRectangle(value);
				this.RedrawThumbnailsInView();
			}
		}

		
		public int ThumbnailsCount
		{
			get
			{
				return this.imagesTableLayoutPanel.Controls.Count;
			}
		}

		
		/// <summary>
		/// Remembers the theme so Navigation_UserPreferenceChanged can reapply it when high
		/// contrast is switched off; a value other than the three handled themes is stored but
		/// changes no colors.
		/// </summary>
		public void SetTheme(ControlsTheme theme)
		{
			this.currentTheme = theme;
			switch (theme)
			{
				case ControlsTheme.midnightBlue:
					this.ApplyMidnightBlueTheme();
					break;
				case ControlsTheme.royal:
					this.ApplyRoyalTheme();
					break;
				case ControlsTheme.aero:
					this.ApplyAeroTheme();
					break;
			}
			// High contrast overrides the theme's panel color with the system control color; the
			// strip's own BackColor keeps the theme value here.
			if (SystemInformation.HighContrast)
			{
				this.thumbnailsPanel.BackColor = SystemColors.Control;
			}
		}

		
		/// <summary>
		/// Appends a thumbnail as the new last column; a null argument throws
		/// ArgumentNullException.
		/// </summary>
		public void AddThumbnail(CameraThumbnail thumbnail)
		{
			if (thumbnail == null)
			{
				throw new ArgumentNullException("thumbnail");
			}
			// These eight handlers drive keyboard navigation, selection on mouse press and
			// drag-and-drop reordering; UnhookThumbnailEvents removes the same eight on removal.
			thumbnail.DragEnter += this.thumbnail_DragEnter;
			thumbnail.DragDrop += this.thumbnail_DragDrop;
			thumbnail.DragLeave += this.thumbnail_DragLeave;
			thumbnail.DragOver += this.thumbnail_DragOver;
			thumbnail.MouseMove += this.thumbnail_MouseMove;
			thumbnail.MouseDown += this.thumbnail_MouseDown;
			thumbnail.KeyDown += this.thumbnail_KeyDown;
			thumbnail.KeyUp += this.thumbnail_KeyUp;
			// The column count grows before the Add so the table has a free column for the new
			// control.
			this.imagesTableLayoutPanel.ColumnCount++;
			// When the strip was empty the first thumbnail becomes the selection, so selectedIndex
			// moves from -1 to 0.
			if (this.imagesTableLayoutPanel.Controls.Count == 0)
			{
				this.selectedIndex = 0;
				thumbnail.IsSelected = true;
			}
			thumbnail.SetIsStripVisible(this.Visible);
			this.imagesTableLayoutPanel.Controls.Add(thumbnail);
			// The scaled 100-pixel width is only a starting value; AdjustPanel below runs
			// ResizeColumns, which sets every column from the client height.
			this.imagesTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, (float)(100.0 * GeneralUtilities.ScaleFactorX)));
			this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 1].Select();
			this.AdjustPanel();
			this.UpdateInViewIndicator();
		}

		
		/// <summary>
		/// Swaps two thumbnails by index from code; if either index is out of range nothing
		/// happens.
		/// </summary>
		public void SwapThumbnails(int firstIndex, int secondIndex)
		{
			if (this.IsValidIndex(firstIndex) && this.IsValidIndex(secondIndex))
			{
				this.swapRequested = true;
				// Passing false means ThumbnailsSwapped is not raised, but EndSwap still raises
				// ThumbnailSelectionChanged and the thumbnail taken from firstIndex becomes the
				// selection at secondIndex.
				this.SwapThumbnailsCore(firstIndex, secondIndex, false);
			}
		}

		
		/// <summary>
		/// Unhooks, releases and removes one thumbnail, then repairs the selection and in-view
		/// group without raising ThumbnailSelectionChanged. A null thumbnail or one not in the
		/// table is ignored.
		/// </summary>
		public void RemoveThumbnail(CameraThumbnail thumbnail)
		{
			if (thumbnail == null || !this.imagesTableLayoutPanel.Controls.Contains(thumbnail))
			{
				return;
			}
			// The index is taken before anything changes, because that same position is then
			// removed from both Controls and ColumnStyles.
			int index = this.imagesTableLayoutPanel.Controls.IndexOf(thumbnail);
			this.UnhookThumbnailEvents(thumbnail);
			if (!this.imagesTableLayoutPanel.Controls.Contains(thumbnail))
			{
				return;
			}
			thumbnail.ReleaseResources();
			this.imagesTableLayoutPanel.Controls.RemoveAt(index);
			this.imagesTableLayoutPanel.ColumnStyles.RemoveAt(index);
			this.imagesTableLayoutPanel.ColumnCount--;
			// When the removed thumbnail sat directly left of the selection, ReselectAfterRemoval
			// keeps the selected thumbnail selected at its shifted index; every other case goes to
			// RefreshAfterRemoval.
			if (index + 1 == this.selectedIndex)
			{
				this.ReselectAfterRemoval(index);
				return;
			}
			this.RefreshAfterRemoval(index);
		}

		
		/// <summary>
		/// Makes index the selection without raising ThumbnailSelectionChanged. An invalid index or
		/// the current selection only refreshes the buttons, plus the in-view group when the
		/// selection lies outside it.
		/// </summary>
		public void SelectControl(int index)
		{
			if (!this.IsValidIndex(index) || this.selectedIndex == index)
			{
				this.UpdateStateOfNavigationButtons();
				if (this.selectedIndex < this.controlInViewIndicatorStartIndex || this.selectedIndex >= this.controlInViewIndicatorStartIndex + this.controlInViewCount)
				{
					this.UpdateInViewIndicator();
					return;
				}
			}
			else
			{
				// The previous selection is cleared only if it still names a thumbnail, since
				// selectedIndex is -1 before the first add and after the strip empties.
				if (this.IsValidIndex(this.selectedIndex))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = false;
				}
				this.selectedIndex = index;
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = true;
				this.imagesTableLayoutPanel.Controls[this.selectedIndex].Select();
				this.UpdateInViewIndicator();
				this.UpdateStateOfNavigationButtons();
			}
		}

		
		/// <summary>
		/// Returns the thumbnail at index, or null for any index outside 0 to ThumbnailsCount - 1.
		/// </summary>
		public CameraThumbnail GetControl(int index)
		{
			if (index >= 0 && index < this.imagesTableLayoutPanel.Controls.Count)
			{
				return (CameraThumbnail)this.imagesTableLayoutPanel.Controls[index];
			}
			return null;
		}

		
		/// <summary>
		/// Disposes the object in a field and sets the field to null through ref, so a later call
		/// on the same field does nothing.
		/// </summary>
		private static void DisposeAndClear<T>(ref T item) where T : class, IDisposable
		{
			if (item != null)
			{
				item.Dispose();
				item = default(T);
			}
		}

		
		private void ApplyDefaultTheme()
		{
			this.SetTheme(ControlsTheme.midnightBlue);
			if (SystemInformation.HighContrast)
			{
				this.thumbnailsPanel.BackColor = SystemColors.Control;
			}
		}

		
		/// <summary>
		/// Makes the disabled border of both scroll buttons transparent; each ColorInformation is
		/// read, changed and assigned back to its button. The theme methods call this again after
		/// setting Theme on the buttons.
		/// </summary>
		private void ClearDisabledBorderColors()
		{
			ColorInformation colorInformation = this.scrollRightButton.ColorInformation;
			colorInformation.DisabledBorderColor = Color.Transparent;
			this.scrollRightButton.ColorInformation = colorInformation;
			ColorInformation colorInformation2 = this.scrollLeftButton.ColorInformation;
			colorInformation2.DisabledBorderColor = Color.Transparent;
			this.scrollLeftButton.ColorInformation = colorInformation2;
		}

		
		/// <summary>
		/// The three theme methods differ only in the background color and the Theme value given to
		/// the buttons; arrow images and border handling are the same in each.
		/// </summary>
		private void ApplyMidnightBlueTheme()
		{
			this.thumbnailsPanel.BackColor = Color.FromArgb(207, 221, 238);
			this.BackColor = Color.FromArgb(207, 221, 238);
			this.scrollLeftButton.SetImages(Resources.left_arrow_disable, Resources.left_arrow, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable);
			this.scrollRightButton.SetImages(Resources.right_arrow, Resources.right_arrow_1, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow);
			this.scrollLeftButton.Theme = ControlsTheme.midnightBlue;
			this.scrollRightButton.Theme = ControlsTheme.midnightBlue;
			this.ClearDisabledBorderColors();
		}

		
		private void ApplyAeroTheme()
		{
			this.thumbnailsPanel.BackColor = Color.FromArgb(163, 163, 163);
			this.BackColor = Color.FromArgb(163, 163, 163);
			this.scrollLeftButton.SetImages(Resources.left_arrow_disable, Resources.left_arrow, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable);
			this.scrollRightButton.SetImages(Resources.right_arrow, Resources.right_arrow_1, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow);
			this.scrollLeftButton.Theme = ControlsTheme.aero;
			this.scrollRightButton.Theme = ControlsTheme.aero;
			this.ClearDisabledBorderColors();
		}

		
		private void ApplyRoyalTheme()
		{
			this.thumbnailsPanel.BackColor = Color.FromArgb(233, 235, 239);
			this.BackColor = Color.FromArgb(233, 235, 239);
			this.scrollLeftButton.SetImages(Resources.left_arrow_disable, Resources.left_arrow, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable, Resources.left_arrow_disable);
			this.scrollRightButton.SetImages(Resources.right_arrow, Resources.right_arrow_1, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow, Resources.right_arrow);
			this.scrollLeftButton.Theme = ControlsTheme.royal;
			this.scrollRightButton.Theme = ControlsTheme.royal;
			this.ClearDisabledBorderColors();
		}

		
		/// <summary>
		/// Handles every removal except the one directly left of the selection; AdjustPanel runs
		/// first so sizes and buttons reflect the smaller count.
		/// </summary>
		private void RefreshAfterRemoval(int removedIndex)
		{
			this.AdjustPanel();
			// A removal left of the selection shifts the selection and the group start down by one
			// so they keep pointing at the same thumbnails. Removing the selected last thumbnail
			// selects the new last one. The group start does not go below 0.
			if (removedIndex < this.selectedIndex || this.selectedIndex == this.imagesTableLayoutPanel.Controls.Count)
			{
				this.selectedIndex--;
				if (this.controlInViewIndicatorStartIndex > 0)
				{
					this.controlInViewIndicatorStartIndex--;
				}
			}
			// When the selected thumbnail itself is removed from the middle, selectedIndex stays
			// put and the thumbnail that slid into that slot is marked selected. Removing the only
			// thumbnail takes selectedIndex from 0 to -1, so nothing is selected.
			if (this.IsValidIndex(this.selectedIndex))
			{
				this.imagesTableLayoutPanel.Controls[this.selectedIndex].Select();
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = true;
			}
			this.UpdateInViewIndicator();
		}

		
		/// <summary>
		/// Reached only when the removed thumbnail was at selectedIndex - 1, so the first test is
		/// true and selectedIndex drops to removedIndex, the same thumbnail at its new position.
		/// For example, removing index 2 while 3 is selected leaves that thumbnail selected at 2;
		/// it is deselected and selected again on the way.
		/// </summary>
		private void ReselectAfterRemoval(int removedIndex)
		{
			if (removedIndex < this.selectedIndex)
			{
				this.selectedIndex--;
			}
			if (this.IsValidIndex(this.selectedIndex))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = false;
			}
			this.selectedIndex = removedIndex;
			if (this.IsValidIndex(this.selectedIndex))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = true;
			}
			// Assigns through the property so the new start is range-checked and applied by
			// MoveInViewIndicator rather than written directly.
			if (this.selectedIndex < this.ControlInViewIndicatorStartIndex || this.selectedIndex >= this.controlInViewIndicatorStartIndex + this.controlInViewCount)
			{
				this.ControlInViewIndicatorStartIndex = this.selectedIndex;
			}
			this.AdjustPanel();
			this.UpdateInViewIndicator();
			this.UpdateStateOfNavigationButtons();
		}

		
		/// <summary>
		/// Shows the scroll buttons only when the table is wider than the control and fits the
		/// scrolling panel between them; otherwise the panel spans the full width.
		/// </summary>
		private void UpdateNavigationButtonsLayout()
		{
			if (this.imagesTableLayoutPanel == null)
			{
				return;
			}
			// With no thumbnails the method returns before touching the buttons, so they keep
			// whatever visibility they had.
			if (this.imagesTableLayoutPanel.Controls.Count <= 0)
			{
				return;
			}
			// With the designer widths of 32 for the left and 30 for the right button and a client
			// width of 800, the panel gets Left 30 and Width 742.
			if (this.imagesTableLayoutPanel.Width > base.ClientRectangle.Width)
			{
				this.scrollLeftButton.Visible = true;
				this.scrollRightButton.Visible = true;
				this.thumbnailsPanel.Left = this.scrollLeftButton.Width - 2;
				this.thumbnailsPanel.Width = base.ClientRectangle.Width - 2 * this.scrollRightButton.Width + 2;
			}
			else
			{
				this.thumbnailsPanel.Left = 0;
				this.thumbnailsPanel.Width = base.ClientRectangle.Width;
				this.scrollLeftButton.Visible = false;
				this.scrollRightButton.Visible = false;
			}
			this.UpdateStateOfNavigationButtons();
			// The selected thumbnail is selected again only when selectedIndex is a valid
			// position.
			if (this.selectedIndex < 0)
			{
				return;
			}
			if (this.selectedIndex >= this.imagesTableLayoutPanel.Controls.Count)
			{
				return;
			}
			this.imagesTableLayoutPanel.Controls[this.selectedIndex].Select();
		}

		
		/// <summary>
		/// The left button needs a non-zero scroll offset and is off while the first thumbnail is
		/// selected; the right button needs room past Value + LargeChange and is off while the last
		/// of two or more thumbnails is selected. With a single thumbnail only the scroll test
		/// decides the right button.
		/// </summary>
		public void UpdateStateOfNavigationButtons()
		{
			this.scrollLeftButton.Enabled = ((this.selectedIndex != 0 || this.imagesTableLayoutPanel.Controls.Count <= 0) && this.thumbnailsPanel.HorizontalScroll.Value != 0);
			this.scrollRightButton.Enabled = ((this.selectedIndex != this.imagesTableLayoutPanel.Controls.Count - 1 || this.imagesTableLayoutPanel.Controls.Count <= 1) && this.thumbnailsPanel.HorizontalScroll.Value + this.thumbnailsPanel.HorizontalScroll.LargeChange < this.thumbnailsPanel.HorizontalScroll.Maximum);
		}

		
		private void UnhookThumbnailEvents(Control thumbnail)
		{
			thumbnail.DragEnter -= this.thumbnail_DragEnter;
			thumbnail.DragDrop -= this.thumbnail_DragDrop;
			thumbnail.DragLeave -= this.thumbnail_DragLeave;
			thumbnail.DragOver -= this.thumbnail_DragOver;
			thumbnail.MouseMove -= this.thumbnail_MouseMove;
			thumbnail.MouseDown -= this.thumbnail_MouseDown;
			thumbnail.KeyDown -= this.thumbnail_KeyDown;
			thumbnail.KeyUp -= this.thumbnail_KeyUp;
		}

		
		/// <summary>
		/// Valid means 0 to Count - 1, so -1, the value for no selection, is rejected.
		/// </summary>
		private bool IsValidIndex(int index)
		{
			return index < this.imagesTableLayoutPanel.Controls.Count && index >= 0;
		}

		
		private void RedrawThumbnailsInView()
		{
			for (int i = this.controlInViewIndicatorStartIndex; i < this.controlInViewIndicatorStartIndex + this.controlInViewCount; i++)
			{
				if (i >= 0 && i < this.imagesTableLayoutPanel.Controls.Count)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).RedrawBuffer();
				}
			}
		}

		
		/// <summary>
		/// Sets up the single table row, a starting panel width and the timer intervals: 500 ms
		/// before hold-to-scroll starts, 10 ms between repeats, and 400 ms per cycle tick.
		/// </summary>
		private void ConfigureControls()
		{
			this.imagesTableLayoutPanel.Name = "imagesTableLayoutPanel";
			this.imagesTableLayoutPanel.RowCount = 1;
			this.imagesTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, (float)(100.0 * GeneralUtilities.ScaleFactorX)));
			this.thumbnailsPanel.Width = this.scrollRightButton.Left;
			this.scrollDelayTimer.Interval = 500;
			this.scrollRepeatTimer.Interval = 10;
			this.cycleTimer.Interval = 400;
		}

		
		/// <summary>
		/// Stops each timer, detaches its Tick handler and disposes it; because DisposeAndClear
		/// leaves each field null, the null checks make a second call do nothing.
		/// </summary>
		private void DisposeTimers()
		{
			if (this.scrollDelayTimer != null)
			{
				this.scrollDelayTimer.Enabled = false;
				this.scrollDelayTimer.Stop();
				this.scrollDelayTimer.Tick -= this.OnScrollDelayTimerTick;
				CameraThumbnailStrip.DisposeAndClear<Timer>(ref this.scrollDelayTimer);
			}
			if (this.scrollRepeatTimer != null)
			{
				this.scrollRepeatTimer.Enabled = false;
				this.scrollRepeatTimer.Stop();
				this.scrollRepeatTimer.Tick -= this.OnScrollRepeatTimerTick;
				CameraThumbnailStrip.DisposeAndClear<Timer>(ref this.scrollRepeatTimer);
			}
			if (this.cycleTimer != null)
			{
				this.cycleTimer.Enabled = false;
				this.cycleTimer.Stop();
				this.cycleTimer.Tick -= this.OnCycleTimerTick;
				CameraThumbnailStrip.DisposeAndClear<Timer>(ref this.cycleTimer);
			}
		}

		
		/// <summary>
		/// Reverses the subscriptions made in the constructor and then disposes the timers; Dispose
		/// calls it only when disposing is true.
		/// </summary>
		private void UnhookEvents()
		{
			SystemEvents.UserPreferenceChanged -= this.Navigation_UserPreferenceChanged;
			base.VisibleChanged -= this.thumbnailsStrip_VisibleChanged;
			this.imagesTableLayoutPanel.MouseWheel -= this.Thumbnails_MouseWheel;
			base.DragEnter -= this.OnDragEnterThumbnailStrip;
			base.DragLeave -= this.OnDragLeaveThumbnailStrip;
			base.DragDrop -= this.OnDragDropThumbnailStrip;
			this.DisposeTimers();
		}

		
		/// <summary>
		/// Selects index, raises ThumbnailSelectionChanged with the resulting selectedIndex,
		/// mirrors it into the table's SelectedIndex and focuses that thumbnail. The event is
		/// raised even when SelectControl made no change.
		/// </summary>
		private void SelectAndNotify(int index)
		{
			this.SelectControl(index);
			ThumbnailSelectionChangedEventArgs thumbnailSelectionChangedEventArgs = new ThumbnailSelectionChangedEventArgs(this.selectedIndex);
			this.imagesTableLayoutPanel.SelectedIndex = thumbnailSelectionChangedEventArgs.CurrentSelectionIndex;
			this.OnThumbnailSelectionChanged(thumbnailSelectionChangedEventArgs);
			this.imagesTableLayoutPanel.Controls[this.selectedIndex].Focus();
		}

		
		/// <summary>
		/// Moves the selection one step left and records direction 0; at the first thumbnail
		/// nothing happens and the recorded direction is left as it was.
		/// </summary>
		private void SelectPrevious()
		{
			if (this.selectedIndex == 0)
			{
				return;
			}
			this.SelectAndNotify(this.selectedIndex - 1);
			this.navigationDirection = 0;
		}

		
		/// <summary>
		/// Moves the selection one step right and records direction 1; at the last thumbnail
		/// nothing happens.
		/// </summary>
		private void SelectNext()
		{
			if (this.selectedIndex == this.imagesTableLayoutPanel.Controls.Count - 1)
			{
				return;
			}
			this.SelectAndNotify(this.selectedIndex + 1);
			this.navigationDirection = 1;
		}

		
		/// <summary>
		/// Freezes layout of the table and both thumbnails and clears the current selection mark
		/// before the children are reordered; EndSwap resumes the layout, so the two run as a pair.
		/// </summary>
		private void BeginSwap(int firstIndex, int secondIndex)
		{
			this.imagesTableLayoutPanel.SuspendLayout();
			this.imagesTableLayoutPanel.Controls[secondIndex].SuspendLayout();
			this.imagesTableLayoutPanel.Controls[firstIndex].SuspendLayout();
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = false;
		}

		
		/// <summary>
		/// Finishes a swap: re-marks the group, optionally raises ThumbnailsSwapped, raises
		/// ThumbnailSelectionChanged, resumes layout, focuses the selection and refits the panel.
		/// </summary>
		private void EndSwap(int firstIndex, int secondIndex, bool raiseSwapped)
		{
			this.UpdateInViewIndicator();
			if (raiseSwapped)
			{
				this.OnThumbnailsSwapped(new ThumbnailsSwappedEventArgs(firstIndex, secondIndex));
			}
			// secondIndex is where the moved thumbnail now sits and equals selectedIndex at this
			// point.
			ThumbnailSelectionChangedEventArgs thumbnailSelectionChangedEventArgs = new ThumbnailSelectionChangedEventArgs(secondIndex);
			this.imagesTableLayoutPanel.SelectedIndex = thumbnailSelectionChangedEventArgs.CurrentSelectionIndex;
			this.OnThumbnailSelectionChanged(thumbnailSelectionChangedEventArgs);
			this.imagesTableLayoutPanel.Controls[secondIndex].PerformLayout();
			this.imagesTableLayoutPanel.Controls[firstIndex].PerformLayout();
			this.imagesTableLayoutPanel.ResumeLayout(true);
			this.imagesTableLayoutPanel.PerformLayout();
			this.imagesTableLayoutPanel.Controls[this.selectedIndex].Focus();
			this.AdjustPanel();
			this.UpdateStateOfNavigationButtons();
		}

		
		/// <summary>
		/// Swaps the thumbnails at two positions and makes the one that came from firstIndex the
		/// selection at secondIndex.
		/// </summary>
		private void SwapThumbnailsCore(int firstIndex, int secondIndex, bool raiseSwapped)
		{
			Control control = this.imagesTableLayoutPanel.Controls[firstIndex];
			// In-view flags are read by position before the move and written back by position
			// after it, so the marked group stays on the same slots instead of following the
			// thumbnails.
			bool firstInView = ((CameraThumbnail)control).IsThumbnailInView;
			bool secondInView = ((CameraThumbnail)this.imagesTableLayoutPanel.Controls[secondIndex]).IsThumbnailInView;
			this.BeginSwap(firstIndex, secondIndex);
			// Example with A B C D E, firstIndex 1 and secondIndex 4: moving B to 4 gives A C D E
			// B, then the control now at 3 (E) moves to 1, giving A E C D B. With firstIndex 4 and
			// secondIndex 1, E goes to 1 (A E B C D) and the control at 2 (B) goes to 4, the same
			// result.
			this.imagesTableLayoutPanel.Controls.SetChildIndex(control, secondIndex);
			this.imagesTableLayoutPanel.Controls.SetChildIndex((secondIndex > firstIndex) ? this.imagesTableLayoutPanel.Controls[secondIndex - 1] : this.imagesTableLayoutPanel.Controls[secondIndex + 1], firstIndex);
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[secondIndex]).IsSelected = true;
			this.selectedIndex = secondIndex;
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[firstIndex]).IsThumbnailInView = firstInView;
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[secondIndex]).IsThumbnailInView = secondInView;
			this.EndSwap(firstIndex, secondIndex, raiseSwapped);
		}

		
		/// <summary>
		/// Clears the old group, moves the start and marks the new group; SetThumbnailsInView may
		/// pull the new start back so the group ends at the last thumbnail.
		/// </summary>
		private void ResetInViewIndicator(int startIndex)
		{
			this.SetThumbnailsInView(false);
			this.controlInViewIndicatorStartIndex = startIndex;
			this.SetThumbnailsInView(true);
		}

		
		/// <summary>
		/// Called when the selection is left of the group; afterwards the group starts at the
		/// selection.
		/// </summary>
		private void ShiftInViewIndicatorLeft()
		{
			// If the groups would not overlap, the group is rebuilt at selectedIndex. Otherwise,
			// for start 4, count 3 and selection 3, shift is 1: slot 6 is cleared, slot 3 is
			// marked and the group becomes 3 to 5.
			if (this.selectedIndex < this.controlInViewIndicatorStartIndex - (this.controlInViewCount - 1))
			{
				this.ResetInViewIndicator(this.selectedIndex);
				return;
			}
			int shift = this.controlInViewIndicatorStartIndex - this.selectedIndex;
			int i = this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1);
			while (i > this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1) - shift)
			{
				if (this.IsValidIndex(i))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView = false;
				}
				i--;
			}
			int j;
			for (j = this.controlInViewIndicatorStartIndex - shift; j < this.controlInViewIndicatorStartIndex; j++)
			{
				if (this.IsValidIndex(j))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[j]).IsThumbnailInView = true;
					this.imagesTableLayoutPanel.Controls[j].Select();
				}
			}
			this.controlInViewIndicatorStartIndex = this.selectedIndex;
		}

		
		/// <summary>
		/// Right shift used near the end, without a rebuild case: the group moves right until its
		/// last slot is the selection. For 5 thumbnails, count 3, start 0 and selection 4, shift is
		/// 2, slots 0 and 1 are cleared, 4 and 3 marked, and the group becomes 2 to 4.
		/// </summary>
		private void ShiftInViewIndicatorRightToEnd()
		{
			int shift = this.selectedIndex - (this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1));
			for (int i = this.controlInViewIndicatorStartIndex; i < this.controlInViewIndicatorStartIndex + shift; i++)
			{
				if (this.IsValidIndex(i))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView = false;
				}
			}
			for (int j = this.selectedIndex; j > this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1); j--)
			{
				if (this.IsValidIndex(j))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[j]).IsThumbnailInView = true;
					this.imagesTableLayoutPanel.Controls[j].Select();
				}
			}
			this.controlInViewIndicatorStartIndex += shift;
		}

		
		/// <summary>
		/// Right shift used when a full group still fits after the current one; afterwards the
		/// selection is the group's last slot.
		/// </summary>
		private void ShiftInViewIndicatorRight()
		{
			// A selection beyond start + 2 * (count - 1) leaves no overlap, so the group is
			// rebuilt ending at the selection. For start 0, count 3 and selection 3 the test
			// fails, shift is 1, slot 0 is cleared, slot 3 marked and the group becomes 1 to 3.
			if (this.selectedIndex > this.controlInViewIndicatorStartIndex + 2 * (this.controlInViewCount - 1))
			{
				this.ResetInViewIndicator(this.selectedIndex - (this.controlInViewCount - 1));
				return;
			}
			int shift = this.selectedIndex - (this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1));
			for (int i = this.controlInViewIndicatorStartIndex; i < this.controlInViewIndicatorStartIndex + shift; i++)
			{
				if (this.IsValidIndex(i))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView = false;
				}
			}
			for (int j = this.selectedIndex; j > this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1); j--)
			{
				if (this.IsValidIndex(j))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[j]).IsThumbnailInView = true;
					this.imagesTableLayoutPanel.Controls[j].Select();
				}
			}
			this.controlInViewIndicatorStartIndex += shift;
		}

		
		/// <summary>
		/// Moves the group so it contains the selection, choosing a left shift, a right shift or
		/// the near-end right shift; when the selection is already inside, the group is only
		/// re-marked.
		/// </summary>
		private void UpdateInViewIndicator()
		{
			if (this.selectedIndex < this.controlInViewIndicatorStartIndex)
			{
				this.ShiftInViewIndicatorLeft();
				return;
			}
			if (this.selectedIndex > this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1))
			{
				// With 10 thumbnails and a group of 3, starts up to 4 use
				// ShiftInViewIndicatorRight and larger starts use ShiftInViewIndicatorRightToEnd.
				if (this.controlInViewIndicatorStartIndex <= this.imagesTableLayoutPanel.Controls.Count - 2 * this.controlInViewCount)
				{
					this.ShiftInViewIndicatorRight();
					return;
				}
				this.ShiftInViewIndicatorRightToEnd();
				return;
			}
			else
			{
				this.SetThumbnailsInView(true);
			}
		}

		
		/// <summary>
		/// Grows the group by one, to the right when a thumbnail exists past its end, otherwise to
		/// the left when the start can move back. With 4 thumbnails and start 2, slot 3 is added;
		/// with start 3, slot 2 is added and the start becomes 2. If neither fits, only the count
		/// changes.
		/// </summary>
		private void IncreaseInViewCountByOne(int newCount)
		{
			if (this.imagesTableLayoutPanel.Controls.Count - 1 >= this.controlInViewIndicatorStartIndex + (newCount - 1))
			{
				int index = this.controlInViewIndicatorStartIndex + (newCount - 1);
				if (this.IsValidIndex(index))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[index]).IsThumbnailInView = true;
				}
			}
			else if (this.controlInViewIndicatorStartIndex - 1 >= 0)
			{
				int index = this.controlInViewIndicatorStartIndex - 1;
				if (this.IsValidIndex(index))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[index]).IsThumbnailInView = true;
				}
				this.controlInViewIndicatorStartIndex--;
			}
			this.controlInViewCount = newCount;
		}

		
		/// <summary>
		/// Shrinks the group by one. A selection at the start drops the last slot; a selection at
		/// the end, or in the middle of a group of 3, drops the first slot and moves the start up.
		/// For start 2, count 3 and selection 3, slot 2 is cleared and the group becomes 3 to 4.
		/// Otherwise only the count changes.
		/// </summary>
		private void DecreaseInViewCountByOne(int newCount)
		{
			if (this.selectedIndex == this.controlInViewIndicatorStartIndex)
			{
				int lastIndex = this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1);
				if (this.IsValidIndex(lastIndex))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[lastIndex]).IsThumbnailInView = false;
				}
			}
			else if (this.selectedIndex == this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1))
			{
				if (this.IsValidIndex(this.controlInViewIndicatorStartIndex))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.controlInViewIndicatorStartIndex]).IsThumbnailInView = false;
				}
				this.controlInViewIndicatorStartIndex++;
			}
			else if (this.controlInViewCount == 3)
			{
				if (this.IsValidIndex(this.controlInViewIndicatorStartIndex))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.controlInViewIndicatorStartIndex]).IsThumbnailInView = false;
				}
				this.controlInViewIndicatorStartIndex++;
			}
			this.controlInViewCount = newCount;
		}

		
		/// <summary>
		/// Adds one slot during a two-step growth. It marks start + newCount - offset when that
		/// thumbnail exists and returns startIndex unchanged; otherwise it marks start - offset and
		/// returns that as the new start, or returns startIndex when neither position exists.
		/// </summary>
		private int ExtendInViewIndicator(int newCount, int startIndex, int offset)
		{
			if (this.imagesTableLayoutPanel.Controls.Count - 1 >= this.controlInViewIndicatorStartIndex + (newCount - offset))
			{
				int index = this.controlInViewIndicatorStartIndex + (newCount - offset);
				if (this.IsValidIndex(index))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[index]).IsThumbnailInView = true;
				}
			}
			else if (this.controlInViewIndicatorStartIndex - offset >= 0)
			{
				int index = this.controlInViewIndicatorStartIndex - offset;
				if (this.IsValidIndex(index))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[index]).IsThumbnailInView = true;
				}
				return this.controlInViewIndicatorStartIndex - offset;
			}
			return startIndex;
		}

		
		/// <summary>
		/// Both ExtendInViewIndicator calls measure from the old start, since the field is written
		/// only at the end. With 5 thumbnails and start 4, slots 3 then 2 are marked and the start
		/// becomes 2; with start 3, slot 2 is marked (start 2) and then slot 4, giving 2 to 4.
		/// </summary>
		private void IncreaseInViewCountByTwo(int newCount)
		{
			int startIndex = this.controlInViewIndicatorStartIndex;
			startIndex = this.ExtendInViewIndicator(newCount, startIndex, 1);
			startIndex = this.ExtendInViewIndicator(newCount, startIndex, 2);
			this.controlInViewCount = newCount;
			this.controlInViewIndicatorStartIndex = startIndex;
		}

		
		private void HideThumbnailsOnShrink(int index, int offset, bool moveStartToSelection)
		{
			if (this.IsValidIndex(index))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[index]).IsThumbnailInView = false;
			}
			if (this.IsValidIndex(this.controlInViewIndicatorStartIndex + offset))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.controlInViewIndicatorStartIndex + offset]).IsThumbnailInView = false;
			}
			if (moveStartToSelection)
			{
				this.controlInViewIndicatorStartIndex = this.selectedIndex;
			}
		}

		
		/// <summary>
		/// Shrinks the group from 3 to 1 around the selection. For start 2 and selection 3, slots 2
		/// and 4 are cleared and the start becomes 3; for selection 2, slots 4 and 3 are cleared
		/// and the start stays 2.
		/// </summary>
		private void DecreaseInViewCountByTwo(int newCount)
		{
			if (this.selectedIndex == this.controlInViewIndicatorStartIndex)
			{
				int lastIndex = this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1);
				this.HideThumbnailsOnShrink(lastIndex, 1, false);
			}
			else if (this.selectedIndex == this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1))
			{
				this.HideThumbnailsOnShrink(this.controlInViewIndicatorStartIndex, 1, true);
			}
			else if (this.controlInViewCount == 3)
			{
				this.HideThumbnailsOnShrink(this.controlInViewIndicatorStartIndex, 2, true);
			}
			this.controlInViewCount = newCount;
		}

		
		/// <summary>
		/// Dispatches on the size of the change; the setter's 1 to 3 range keeps it at one or two,
		/// and an equal count does nothing.
		/// </summary>
		private void ChangeInViewCount(int newCount)
		{
			if (newCount > this.controlInViewCount)
			{
				switch (newCount - this.controlInViewCount)
				{
					case 1:
						this.IncreaseInViewCountByOne(newCount);
						return;
					case 2:
						this.IncreaseInViewCountByTwo(newCount);
						return;
					default:
						return;
				}
			}
			else if (newCount < this.controlInViewCount)
			{
				switch (this.controlInViewCount - newCount)
				{
					case 1:
						this.DecreaseInViewCountByOne(newCount);
						return;
					case 2:
						this.DecreaseInViewCountByTwo(newCount);
						break;
					default:
						return;
				}
			}
		}

		
		/// <summary>
		/// Used by MoveInViewIndicator when the old and new groups overlap, so only the slots
		/// entering and leaving the group change before the start is stored.
		/// </summary>
		private void ShiftInViewIndicator(int startIndex, ShiftDirection direction)
		{
			if (direction != ShiftDirection.moveUp)
			{
				if (direction != ShiftDirection.moveDown)
				{
					return;
				}
				// Moving down clears the first shift slots and marks the shift slots just past the old
				// end. For example, a start of 2 with a group of 3 moving to 4 clears 2 to 3 and
				// marks 5 to 6.
				int shift = startIndex - this.controlInViewIndicatorStartIndex;
				this.SetThumbnailsInViewRange(this.controlInViewIndicatorStartIndex, this.controlInViewIndicatorStartIndex + shift - 1, false, false);
				this.SetThumbnailsInViewRange(this.controlInViewIndicatorStartIndex + this.controlInViewCount, this.controlInViewIndicatorStartIndex + this.controlInViewCount + shift - 1, true, true);
			}
			else
			{
				// Moving up clears the last shift slots and marks the slots from the new start. That
				// range runs up to and including the old start.
				int shift = this.controlInViewIndicatorStartIndex - startIndex;
				this.SetThumbnailsInViewRange(this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1) - shift + 1, this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1), false, false);
				this.SetThumbnailsInViewRange(this.controlInViewIndicatorStartIndex - shift, this.controlInViewIndicatorStartIndex, true, true);
			}
			this.controlInViewIndicatorStartIndex = startIndex;
		}

		
		/// <summary>
		/// Applies inView to each valid position from firstIndex to lastIndex inclusive, optionally
		/// calling Select on each; a span with firstIndex past lastIndex changes nothing.
		/// </summary>
		private void SetThumbnailsInViewRange(int firstIndex, int lastIndex, bool inView, bool select)
		{
			for (int i = firstIndex; i <= lastIndex; i++)
			{
				if (this.IsValidIndex(i))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView = inView;
					if (select)
					{
						this.imagesTableLayoutPanel.Controls[i].Select();
					}
				}
			}
		}

		
		/// <summary>
		/// Moves the group start to startIndex, already range-checked by the property; an equal
		/// start does nothing.
		/// </summary>
		private void MoveInViewIndicator(int startIndex)
		{
			if (startIndex < this.controlInViewIndicatorStartIndex)
			{
				// A jump left by more than count - 1 has no overlap: the group is rebuilt and the
				// selection moves to the new start. For start 5, count 3 and new start 2 this
				// applies; new start 3 shifts the group instead and leaves the selection alone.
				if (startIndex < this.controlInViewIndicatorStartIndex - (this.controlInViewCount - 1))
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = false;
					this.ResetInViewIndicator(startIndex);
					this.selectedIndex = startIndex;
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = true;
					return;
				}
				this.ShiftInViewIndicator(startIndex, ShiftDirection.moveUp);
				return;
			}
			else if (startIndex > this.controlInViewIndicatorStartIndex)
			{
				// A jump right past the old end also rebuilds the group, but here the selection
				// does not move.
				if (startIndex > this.controlInViewIndicatorStartIndex + (this.controlInViewCount - 1))
				{
					this.ResetInViewIndicator(startIndex);
					return;
				}
				this.ShiftInViewIndicator(startIndex, ShiftDirection.moveDown);
			}
		}

		
		/// <summary>
		/// Sizes each thumbnail to the client height with a 4:3 width, so a 100-pixel strip gives
		/// 133 by 100 thumbnails.
		/// </summary>
		private void ResizeThumbnails()
		{
			for (int i = 0; i < this.imagesTableLayoutPanel.Controls.Count; i++)
			{
				this.imagesTableLayoutPanel.Controls[i].Size = new Size((int)(base.ClientRectangle.Height * 1.33333), base.ClientRectangle.Height);
			}
		}

		
		/// <summary>
		/// Each column gets (height - 20) * 1.333 + 20 pixels; a client height of 100 gives 126.64.
		/// </summary>
		private void ResizeColumns()
		{
			foreach (ColumnStyle columnStyle in this.imagesTableLayoutPanel.ColumnStyles)
			{
				columnStyle.SizeType = SizeType.Absolute;
				columnStyle.Width = (float)((base.ClientRectangle.Height - 20) * 1.333 + 20.0);
			}
		}

		
		/// <summary>
		/// The last thumbnail copies the width of the one before it when there are three or more;
		/// with one or two it gets height + height / (3 * scale), which is 133 at a height of 100
		/// and a scale of 1.
		/// </summary>
		private void AdjustLastThumbnailWidth()
		{
			if (this.imagesTableLayoutPanel.Controls.Count > 2)
			{
				this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 1].Width = this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 2].Width;
			}
			if (this.imagesTableLayoutPanel.Controls.Count == 1)
			{
				this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 1].Width = (int)(base.ClientRectangle.Height + base.ClientRectangle.Height / (3.0 * GeneralUtilities.ScaleFactorX));
			}
			if (this.imagesTableLayoutPanel.Controls.Count == 2)
			{
				this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 1].Width = (int)(base.ClientRectangle.Height + base.ClientRectangle.Height / (3.0 * GeneralUtilities.ScaleFactorX));
			}
		}

		
		/// <summary>
		/// Thumbnails, columns and the last width are set before the button layout, because that
		/// step compares the table's resulting width with the client width.
		/// </summary>
		private void AdjustPanel()
		{
			if (this.imagesTableLayoutPanel == null)
			{
				return;
			}
			this.ResizeThumbnails();
			this.ResizeColumns();
			this.AdjustLastThumbnailWidth();
			this.UpdateNavigationButtonsLayout();
			this.scrollRightButton.Height = base.Height;
			this.scrollLeftButton.Height = base.Height;
		}

		
		/// <summary>
		/// Sets or clears the flag on each thumbnail in the group and calls Select on newly marked
		/// ones; thumbnails already in the wanted state are skipped.
		/// </summary>
		private void SetThumbnailsInView(bool inView)
		{
			// First pulls the start back so the group ends at the last thumbnail: with 4
			// thumbnails, count 3 and start 3 the start becomes 1. With fewer thumbnails than the
			// count the start is left alone and the loop skips missing positions.
			if (this.controlInViewIndicatorStartIndex + this.controlInViewCount > this.imagesTableLayoutPanel.Controls.Count)
			{
				if (this.imagesTableLayoutPanel.Controls.Count - this.controlInViewCount >= 0)
				{
					this.controlInViewIndicatorStartIndex = this.imagesTableLayoutPanel.Controls.Count - this.controlInViewCount;
				}
			}
			for (int i = this.controlInViewIndicatorStartIndex; i < this.controlInViewIndicatorStartIndex + this.controlInViewCount; i++)
			{
				if (i >= 0 && i < this.imagesTableLayoutPanel.Controls.Count && ((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView != inView)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[i]).IsThumbnailInView = inView;
					if (inView)
					{
						this.imagesTableLayoutPanel.Controls[i].Select();
					}
				}
			}
		}

		
		/// <summary>
		/// Moves right by two steps, each capped at Maximum. With a step of 50 and Maximum 300,
		/// Value 0 becomes 100, and Value 220 becomes 270 and then 300. Both buttons are then
		/// enabled from the new offset alone.
		/// </summary>
		private void scrollRight_button_Click(object sender, EventArgs e)
		{
			if (this.thumbnailsPanel.HorizontalScroll.Value + this.scrollStep < this.thumbnailsPanel.HorizontalScroll.Maximum)
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Value + this.scrollStep;
			}
			else
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Maximum;
			}
			if (this.thumbnailsPanel.HorizontalScroll.Value + this.scrollStep < this.thumbnailsPanel.HorizontalScroll.Maximum)
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Value + this.scrollStep;
			}
			else
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Maximum;
			}
			this.imagesTableLayoutPanel.Invalidate(true);
			this.scrollLeftButton.Enabled = (this.thumbnailsPanel.HorizontalScroll.Value != 0);
			this.scrollRightButton.Enabled = (this.thumbnailsPanel.HorizontalScroll.Value + this.thumbnailsPanel.HorizontalScroll.LargeChange < this.thumbnailsPanel.HorizontalScroll.Maximum);
		}

		
		/// <summary>
		/// Mirror of the right click: two steps left, each floored at 0, so Value 70 becomes 20 and
		/// then 0.
		/// </summary>
		private void scrollLeft_button_Click(object sender, EventArgs e)
		{
			if (this.thumbnailsPanel.HorizontalScroll.Value - this.scrollStep > 0)
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Value - this.scrollStep;
			}
			else
			{
				this.thumbnailsPanel.HorizontalScroll.Value = 0;
			}
			if (this.thumbnailsPanel.HorizontalScroll.Value - this.scrollStep > 0)
			{
				this.thumbnailsPanel.HorizontalScroll.Value = this.thumbnailsPanel.HorizontalScroll.Value - this.scrollStep;
			}
			else
			{
				this.thumbnailsPanel.HorizontalScroll.Value = 0;
			}
			this.imagesTableLayoutPanel.Invalidate(true);
			this.scrollLeftButton.Enabled = (this.thumbnailsPanel.HorizontalScroll.Value != 0);
			this.scrollRightButton.Enabled = (this.thumbnailsPanel.HorizontalScroll.Value + this.thumbnailsPanel.HorizontalScroll.LargeChange < this.thumbnailsPanel.HorizontalScroll.Maximum);
		}

		
		/// <summary>
		/// Records direction 1 and starts the delay timer; if the button is still held when it
		/// ticks, the repeat timer takes over. MouseUp stops both.
		/// </summary>
		private void scrollRight_button_MouseDown(object sender, MouseEventArgs e)
		{
			this.scrollDirection = 1;
			this.scrollDelayTimer.Enabled = true;
		}

		
		private void scrollRight_button_MouseUp(object sender, MouseEventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
		}

		
		private void scrollLeft_button_MouseDown(object sender, MouseEventArgs e)
		{
			this.scrollDirection = 0;
			this.scrollDelayTimer.Enabled = true;
		}

		
		private void scrollLeft_button_MouseUp(object sender, MouseEventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
		}

		
		/// <summary>
		/// During a thumbnail drag, hovering over the right button starts the same hold-to-scroll
		/// as a press, so the row scrolls toward hidden thumbnails. Data without a ControlHolder is
		/// ignored.
		/// </summary>
		private void scrollRight_button_DragEnter(object sender, DragEventArgs e)
		{
			ControlHolder controlHolder = (ControlHolder)e.Data.GetData(typeof(ControlHolder));
			if (controlHolder == null)
			{
				return;
			}
			e.Effect = DragDropEffects.Move;
			this.scrollDirection = 1;
			this.scrollDelayTimer.Enabled = true;
		}

		
		private void scrollRight_button_DragLeave(object sender, EventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
		}

		
		/// <summary>
		/// A drop on the right button ends auto-scroll and hides the table's markers and the last
		/// thumbnail's right marker; no thumbnail is moved.
		/// </summary>
		private void scrollRight_button_DragDrop(object sender, DragEventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
			this.imagesTableLayoutPanel.MarkersVisible = false;
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.imagesTableLayoutPanel.Controls.Count - 1]).ShowRightDropMarker = false;
		}

		
		/// <summary>
		/// A drop on the left button ends auto-scroll and moves no thumbnail; the first thumbnail's
		/// right marker is cleared when it was the last drag target.
		/// </summary>
		private void scrollLeft_button_DragDrop(object sender, DragEventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
			if (this.dragTargetIndex == 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[0]).ShowRightDropMarker = false;
			}
		}

		
		private void scrollLeft_button_DragEnter(object sender, DragEventArgs e)
		{
			ControlHolder controlHolder = (ControlHolder)e.Data.GetData(typeof(ControlHolder));
			if (controlHolder == null)
			{
				return;
			}
			e.Effect = DragDropEffects.Move;
			this.scrollDirection = 0;
			this.scrollDelayTimer.Enabled = true;
			if (this.dragTargetIndex == 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[0]).ShowRightDropMarker = false;
			}
		}

		
		private void scrollLeft_button_DragLeave(object sender, EventArgs e)
		{
			this.scrollRepeatTimer.Enabled = false;
			this.scrollDelayTimer.Enabled = false;
			if (this.dragTargetIndex == 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[0]).ShowRightDropMarker = false;
			}
		}

		
		/// <summary>
		/// Left and Right arrows move the selection by one without wrapping; both are ignored while
		/// the cycle timer is enabled, and other keys do nothing.
		/// </summary>
		private void thumbnail_KeyDown(object sender, KeyEventArgs e)
		{
			Keys keyCode = e.KeyCode;
			if (keyCode != Keys.Left)
			{
				if (keyCode != Keys.Right)
				{
					return;
				}
				if (this.cycleTimer.Enabled)
				{
					return;
				}
				this.SelectNext();
				return;
			}
			else
			{
				if (this.cycleTimer.Enabled)
				{
					return;
				}
				this.SelectPrevious();
				return;
			}
		}

		
		/// <summary>
		/// A left press on a thumbnail with AllowDrop false returns before selection; otherwise a
		/// left press records the point for the drag threshold in thumbnail_MouseMove. Any press
		/// that gets past that check selects the thumbnail.
		/// </summary>
		private void thumbnail_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Button button = (Button)sender;
				if (!button.AllowDrop)
				{
					return;
				}
				this.mouseDownX = e.X;
				this.mouseDownY = e.Y;
			}
			this.SelectThumbnail(sender);
		}

		
		/// <summary>
		/// Selects the pressed thumbnail and raises ThumbnailSelectionChanged; pressing the one
		/// already selected does nothing and raises no event.
		/// </summary>
		private void SelectThumbnail(object sender)
		{
			CameraThumbnail cameraThumbnail = (CameraThumbnail)sender;
			if (this.selectedIndex == this.imagesTableLayoutPanel.Controls.IndexOf(cameraThumbnail))
			{
				return;
			}
			if (this.IsValidIndex(this.selectedIndex))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = false;
			}
			this.selectedIndex = this.imagesTableLayoutPanel.Controls.IndexOf(cameraThumbnail);
			if (this.IsValidIndex(this.selectedIndex))
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.selectedIndex]).IsSelected = true;
			}
			this.UpdateInViewIndicator();
			this.UpdateStateOfNavigationButtons();
			ThumbnailSelectionChangedEventArgs thumbnailSelectionChangedEventArgs = new ThumbnailSelectionChangedEventArgs(this.selectedIndex);
			this.imagesTableLayoutPanel.SelectedIndex = thumbnailSelectionChangedEventArgs.CurrentSelectionIndex;
			this.OnThumbnailSelectionChanged(thumbnailSelectionChangedEventArgs);
			this.imagesTableLayoutPanel.Controls[this.selectedIndex].Focus();
		}

		
		private void thumbnail_DragOver(object sender, DragEventArgs e)
		{
			ControlHolder controlHolder = (ControlHolder)e.Data.GetData(typeof(ControlHolder));
			if (controlHolder == null)
			{
				return;
			}
			CameraThumbnail cameraThumbnail = (CameraThumbnail)sender;
			int x = cameraThumbnail.Location.X;
			// Drag coordinates are screen coordinates, so the point is converted to table
			// coordinates before subtracting the thumbnail's left edge. For a thumbnail at 266
			// that is 133 wide, a cursor at 300 gives 34, below 66, so it counts as the left half.
			int offset = this.imagesTableLayoutPanel.PointToClient(new Point(e.X, e.Y)).X - x;
			if (offset < cameraThumbnail.Width / 2)
			{
				this.dropBeforeTarget = true;
				cameraThumbnail.ShowLeftDropMarker = false;
				cameraThumbnail.ShowRightDropMarker = false;
				this.ShowEndMarkerIfLast(false);
				// In the left half the marker goes on the right edge of the previous thumbnail
				// rather than on the target; dragTargetIndex was set by thumbnail_DragEnter.
				if (this.dragTargetIndex != 0)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowRightDropMarker = true;
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowLeftDropMarker = false;
				}
				if (this.dragTargetIndex < this.imagesTableLayoutPanel.Controls.Count - 1)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex + 1]).ShowLeftDropMarker = false;
					return;
				}
			}
			else
			{
				this.dropBeforeTarget = false;
				cameraThumbnail.ShowLeftDropMarker = false;
				cameraThumbnail.ShowRightDropMarker = true;
				this.ShowEndMarkerIfLast(false);
				if (this.dragTargetIndex < this.imagesTableLayoutPanel.Controls.Count - 1)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex + 1]).ShowLeftDropMarker = true;
				}
				if (this.dragTargetIndex != 0)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowRightDropMarker = false;
				}
			}
		}

		
		/// <summary>
		/// Starts a drag only for a left-button move on a thumbnail that allows drops, at least 3
		/// pixels from its top and left edges, more than 3 pixels from the press point on some
		/// axis, and not playing or recording.
		/// </summary>
		private void thumbnail_MouseMove(object sender, MouseEventArgs e)
		{
			CameraThumbnail cameraThumbnail = sender as CameraThumbnail;
			if (cameraThumbnail == null)
			{
				return;
			}
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			if (!cameraThumbnail.AllowDrop)
			{
				return;
			}
			if (e.X < 3 || e.Y < 3)
			{
				return;
			}
			// Example: pressed at (40, 30), a move to (43, 32) stays inside the box and is
			// ignored, while (44, 30) starts the drag.
			if (e.X >= this.mouseDownX - 3 && e.X <= this.mouseDownX + 3 && e.Y >= this.mouseDownY - 3 && e.Y <= this.mouseDownY + 3)
			{
				return;
			}
			if (cameraThumbnail.GetDisplayState() == DisplayState.Playing || cameraThumbnail.GetDisplayState() == DisplayState.Recording)
			{
				return;
			}
			// The payload is a ControlHolder wrapping the thumbnail, which every drag target here
			// checks for. DoDragDrop does not return until the drag ends.
			this.DoDragDrop(new ControlHolder((Control)sender), DragDropEffects.Move);
		}

		
		/// <summary>
		/// Clears markers on the neighbours of the last target and hides the table markers. When
		/// dragTargetIndex is 0, the first thumbnail's right marker and, if present, the second's
		/// left marker are cleared.
		/// </summary>
		private void thumbnail_DragLeave(object sender, EventArgs e)
		{
			if (this.dragTargetIndex > 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowRightDropMarker = false;
				if (this.dragTargetIndex + 1 != this.imagesTableLayoutPanel.Controls.Count)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex + 1]).ShowLeftDropMarker = false;
				}
			}
			else if (this.dragTargetIndex == 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[0]).ShowRightDropMarker = false;
				if (this.imagesTableLayoutPanel.Controls.Count > 1)
				{
					((CameraThumbnail)this.imagesTableLayoutPanel.Controls[1]).ShowLeftDropMarker = false;
				}
			}
			this.imagesTableLayoutPanel.MarkersVisible = false;
		}

		
		/// <summary>
		/// Completes a drag by swapping the dragged thumbnail with the drop target; a drop onto
		/// itself only clears markers. The dragged thumbnail ends up selected at the target
		/// position, and ThumbnailsSwapped and ThumbnailSelectionChanged are raised.
		/// </summary>
		private void thumbnail_DragDrop(object sender, DragEventArgs e)
		{
			ControlHolder controlHolder = (ControlHolder)e.Data.GetData(typeof(ControlHolder));
			if (controlHolder == null)
			{
				return;
			}
			CameraThumbnail cameraThumbnail = (CameraThumbnail)sender;
			int sourceIndex = this.imagesTableLayoutPanel.Controls.IndexOf(controlHolder.HostedControl);
			int targetIndex = this.imagesTableLayoutPanel.Controls.IndexOf(cameraThumbnail);
			// Markers are cleared using the indices from before the swap, while they still name
			// the thumbnails showing them.
			this.ClearDropMarkers(sourceIndex, targetIndex);
			if (sourceIndex == targetIndex)
			{
				return;
			}
			this.SwapThumbnailsCore(sourceIndex, targetIndex, true);
			this.UpdateStateOfNavigationButtons();
			this.ShowEndMarkerIfLast(false);
		}

		
		private void ClearDropMarkers(int sourceIndex, int targetIndex)
		{
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[sourceIndex]).ShowLeftDropMarker = false;
			((CameraThumbnail)this.imagesTableLayoutPanel.Controls[sourceIndex]).ShowRightDropMarker = false;
			if (targetIndex < sourceIndex)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[targetIndex + 1]).ShowLeftDropMarker = false;
			}
			else if (targetIndex != 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[targetIndex - 1]).ShowRightDropMarker = false;
			}
			if (targetIndex != this.imagesTableLayoutPanel.Controls.Count)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[targetIndex]).ShowLeftDropMarker = false;
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[targetIndex]).ShowRightDropMarker = false;
			}
			if (targetIndex > 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[targetIndex - 1]).ShowRightDropMarker = false;
			}
			if (this.dragTargetIndex > 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex]).ShowLeftDropMarker = false;
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex]).ShowRightDropMarker = false;
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowRightDropMarker = false;
			}
		}

		
		/// <summary>
		/// Accepts only ControlHolder data and records the thumbnail under the cursor as
		/// dragTargetIndex, after clearing the right marker beside the previous target.
		/// </summary>
		private void thumbnail_DragEnter(object sender, DragEventArgs e)
		{
			ControlHolder controlHolder = (ControlHolder)e.Data.GetData(typeof(ControlHolder));
			if (controlHolder == null)
			{
				return;
			}
			if (this.dragTargetIndex > 0)
			{
				((CameraThumbnail)this.imagesTableLayoutPanel.Controls[this.dragTargetIndex - 1]).ShowRightDropMarker = false;
			}
			e.Effect = DragDropEffects.Move;
			this.dragTargetIndex = this.imagesTableLayoutPanel.Controls.IndexOf((Control)sender);
		}

		
		/// <summary>
		/// Changes the table's edge markers only when the current drag target is the last
		/// thumbnail.
		/// </summary>
		private void ShowEndMarkerIfLast(bool visible)
		{
			if (this.dragTargetIndex == this.imagesTableLayoutPanel.Controls.Count - 1)
			{
				this.imagesTableLayoutPanel.MarkersVisible = visible;
			}
		}

		
		private void thumbnail_KeyUp(object sender, KeyEventArgs e)
		{
		}

		
		/// <summary>
		/// When the strip becomes visible the selected thumbnail is selected again; the visibility
		/// event is raised both on showing and on hiding.
		/// </summary>
		private void thumbnailsStrip_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible && this.selectedIndex >= 0 && this.selectedIndex < this.imagesTableLayoutPanel.Controls.Count)
			{
				this.imagesTableLayoutPanel.Controls[this.selectedIndex].Select();
			}
			// Goes through the static event, so each subscriber hears about every strip, with that
			// strip as sender.
			this.OnThumbnailStripVisibilityChanged(new ThumbnailStripVisibilityChangedEventArgs(this.Visible));
		}

		
		/// <summary>
		/// Only updates the scroll buttons' enabled state after a wheel turn, and does nothing
		/// while the buttons are hidden because everything fits.
		/// </summary>
		private void Thumbnails_MouseWheel(object sender, MouseEventArgs e)
		{
			if (!this.scrollRightButton.Visible)
			{
				return;
			}
			// mouseWheelStep keeps the size of the first wheel delta seen, -1 until then, and
			// serves as the scroll distance of one notch.
			if (this.mouseWheelStep == -1)
			{
				this.mouseWheelStep = ((e.Delta < 0) ? (-1 * e.Delta) : e.Delta);
			}
			// A negative delta counts as moving away from the start, so the left button is
			// enabled; otherwise it needs an offset larger than one notch.
			this.scrollLeftButton.Enabled = (e.Delta < 0 || (this.thumbnailsPanel.HorizontalScroll.Value != 0 && this.thumbnailsPanel.HorizontalScroll.Value > this.mouseWheelStep));
			int remaining = this.thumbnailsPanel.HorizontalScroll.Maximum - (this.thumbnailsPanel.HorizontalScroll.Value + this.thumbnailsPanel.HorizontalScroll.LargeChange);
			// A zero or positive delta keeps the right button enabled; for a negative one it stays
			// enabled only with at least one notch of room left, so with a notch of 120 and 80
			// pixels left it is disabled.
			this.scrollRightButton.Enabled = (e.Delta >= 0 || (remaining <= e.Delta || remaining >= this.mouseWheelStep));
		}

		
		private void OnScrollRepeatTimerTick(object sender, EventArgs e)
		{
			// Sends WM_HSCROLL to the panel, with scrollDirection as wParam (0 left, 1 right) on
			// each repeat tick.
			NativeMethods.SendScrollMessage(this.thumbnailsPanel.Handle, NativeMethods.WM_HSCROLL, new IntPtr(this.scrollDirection), IntPtr.Zero);
			// Reaching offset 0 while scrolling left stops both timers, so a held button stops at
			// the start.
			this.scrollLeftButton.Enabled = (this.thumbnailsPanel.HorizontalScroll.Value != 0);
			if (!this.scrollLeftButton.Enabled && this.scrollDirection == 0)
			{
				this.scrollRepeatTimer.Enabled = false;
				this.scrollDelayTimer.Enabled = false;
			}
			// remaining is the distance until the visible page reaches Maximum; for Maximum 500,
			// Value 300 and LargeChange 200 it is 0, which disables the right button and stops a
			// rightward hold.
			int remaining = this.thumbnailsPanel.HorizontalScroll.Maximum - (this.thumbnailsPanel.HorizontalScroll.Value + this.thumbnailsPanel.HorizontalScroll.LargeChange);
			this.scrollRightButton.Enabled = (remaining > 0);
			if (!this.scrollRightButton.Enabled && this.scrollDirection == 1)
			{
				this.scrollRepeatTimer.Enabled = false;
				this.scrollDelayTimer.Enabled = false;
			}
		}

		
		/// <summary>
		/// The delay timer is not stopped here, so it keeps re-enabling the repeat timer every 500
		/// ms until a mouse up, drag leave, drop or edge stop turns both off.
		/// </summary>
		private void OnScrollDelayTimerTick(object sender, EventArgs e)
		{
			this.scrollRepeatTimer.Enabled = true;
		}

		
		/// <summary>
		/// Steps the selection in the last arrow direction and wraps: right past the last thumbnail
		/// goes to 0, left past the first goes to the last. Each step raises
		/// ThumbnailSelectionChanged.
		/// </summary>
		private void OnCycleTimerTick(object sender, EventArgs e)
		{
			if (this.navigationDirection != 0)
			{
				if (this.navigationDirection == 1)
				{
					if (this.selectedIndex == this.imagesTableLayoutPanel.Controls.Count - 1)
					{
						this.SelectAndNotify(0);
						return;
					}
					this.SelectAndNotify(this.selectedIndex + 1);
					return;
				}
			}
			else
			{
				if (this.selectedIndex == 0)
				{
					this.SelectAndNotify(this.imagesTableLayoutPanel.Controls.Count - 1);
					return;
				}
				this.SelectAndNotify(this.selectedIndex - 1);
			}
		}

		
		/// <summary>
		/// On color or visual-style changes, high contrast switches both backgrounds to the system
		/// control color; otherwise the stored theme is reapplied. Other categories are ignored.
		/// </summary>
		private void Navigation_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			switch (e.Category)
			{
				case UserPreferenceCategory.Color:
				case UserPreferenceCategory.VisualStyle:
					if (SystemInformation.HighContrast)
					{
						this.BackColor = SystemColors.Control;
						this.thumbnailsPanel.BackColor = SystemColors.Control;
					}
					else
					{
						this.SetTheme(this.currentTheme);
					}
					this.Refresh();
					return;
				default:
					return;
			}
		}

		
		/// <summary>
		/// Refits thumbnails, columns and buttons, then clears the table's width-adjusted state;
		/// the null check covers resizes before the table field is assigned.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.imagesTableLayoutPanel == null)
			{
				return;
			}
			this.AdjustPanel();
			this.imagesTableLayoutPanel.ClearWidthAdjusted();
		}

		
		/// <summary>
		/// Disposes designer components and, through UnhookEvents, removes the static SystemEvents
		/// subscription and disposes the timers, which are not part of components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				this.UnhookEvents();
			}
			base.Dispose(disposing);
		}

		
		/// <summary>
		/// Designer layout: two DSButtons with identical color tables and the scroll handlers, the
		/// left one hidden at first, and an auto-scrolling Panel holding an EdgeMarkerPanel that
		/// auto-sizes to its columns. The Panel's AutoScroll supplies the HorizontalScroll values
		/// the scroll code reads, and the table's automatic width is what
		/// UpdateNavigationButtonsLayout compares with the client width.
		/// </summary>
		private void InitializeComponent()
		{
			ColorInformation colorInformation = new ColorInformation();
			ColorInformation colorInformation2 = new ColorInformation();
			this.scrollRightButton = new DSButton();
			this.scrollLeftButton = new DSButton();
			this.thumbnailsPanel = new Panel();
			this.imagesTableLayoutPanel = new EdgeMarkerPanel();
			this.thumbnailsPanel.SuspendLayout();
			base.SuspendLayout();
			this.scrollRightButton.AllowDrop = true;
			this.scrollRightButton.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
			this.scrollRightButton.AppearanceStyle = ButtonAppearanceStyle.imagesOnly;
			this.scrollRightButton.BackColor = Color.Transparent;
			this.scrollRightButton.CanSelectButton = false;
			colorInformation.DisabledBorderColor = Color.FromArgb(146, 160, 177);
			colorInformation.DisabledGlyphColor = Color.FromArgb(159, 178, 199);
			colorInformation.DisabledGradientBeginColor = Color.FromArgb(213, 227, 244);
			colorInformation.DisabledGradientEndColor = Color.FromArgb(213, 227, 244);
			colorInformation.DisabledHighlightBorderColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation.HighlightBorderColorOnFocus = Color.FromArgb(72, 216, 251);
			colorInformation.MouseDownBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation.MouseDownGlowBeginColor = Color.FromArgb(5, 255, 255, 255);
			colorInformation.MouseDownGlowEndColor = Color.Empty;
			colorInformation.MouseDownGlowMiddleColor = Color.Empty;
			colorInformation.MouseDownGradientBeginColor = Color.FromArgb(251, 210, 125);
			colorInformation.MouseDownGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation.MouseDownGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation.MouseDownGradientStopEnd = 1f;
			colorInformation.MouseDownGradientStopMiddle = 0.2f;
			colorInformation.MouseDownGradientStopStart = 0f;
			colorInformation.MouseDownHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			colorInformation.MouseOverBorderColor = Color.FromArgb(241, 202, 88);
			colorInformation.MouseOverGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation.MouseOverGlowEndColor = Color.FromArgb(255, 255, 217);
			colorInformation.MouseOverGlowMiddleColor = Color.FromArgb(255, 255, 217);
			colorInformation.MouseOverGradientBeginColor = Color.FromArgb(253, 237, 220);
			colorInformation.MouseOverGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation.MouseOverGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation.MouseOverGradientStopEnd = 1f;
			colorInformation.MouseOverGradientStopMiddle = 0.2f;
			colorInformation.MouseOverGradientStopStart = 0f;
			colorInformation.MouseOverHighlightBorderColor = Color.FromArgb(255, 249, 230);
			colorInformation.NormalBorderColor = Color.FromArgb(127, 141, 158);
			colorInformation.NormalGlowBeginColor = Color.Empty;
			colorInformation.NormalGlowEndColor = Color.Empty;
			colorInformation.NormalGlowMiddleColor = Color.Empty;
			colorInformation.NormalGlyphColor = Color.FromArgb(30, 57, 91);
			colorInformation.NormalGradientBeginColor = Color.FromArgb(216, 228, 242);
			colorInformation.NormalGradientEndColor = Color.FromArgb(152, 174, 197);
			colorInformation.NormalGradientMiddleColor = Color.Empty;
			colorInformation.NormalGradientStopEnd = 0.5f;
			colorInformation.NormalGradientStopMiddle = 0.5f;
			colorInformation.NormalGradientStopStart = 0.5f;
			colorInformation.NormalHighlightBorderColor = Color.FromArgb(5, 255, 255, 255);
			colorInformation.SelectedBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation.SelectedGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation.SelectedGlowEndColor = Color.FromArgb(255, 244, 128);
			colorInformation.SelectedGlowMiddleColor = Color.FromArgb(255, 244, 128);
			colorInformation.SelectedGradientBeginColor = Color.FromArgb(252, 200, 95);
			colorInformation.SelectedGradientEndColor = Color.FromArgb(254, 216, 108);
			colorInformation.SelectedGradientMiddleColor = Color.FromArgb(254, 216, 108);
			colorInformation.SelectedGradientStopEnd = 1f;
			colorInformation.SelectedGradientStopMiddle = 0.2f;
			colorInformation.SelectedGradientStopStart = 0f;
			colorInformation.SelectedHighlightBorderColor = Color.Transparent;
			colorInformation.SelectedMouseDownBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation.SelectedMouseDownGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation.SelectedMouseDownGlowEndColor = Color.FromArgb(0, 255, 255, 217);
			colorInformation.SelectedMouseDownGlowMiddleColor = Color.FromArgb(0, 255, 255, 217);
			colorInformation.SelectedMouseDownGradientBeginColor = Color.FromArgb(252, 200, 95);
			colorInformation.SelectedMouseDownGradientEndColor = Color.FromArgb(254, 216, 108);
			colorInformation.SelectedMouseDownGradientMiddleColor = Color.FromArgb(254, 216, 108);
			colorInformation.SelectedMouseDownGradientStopEnd = 1f;
			colorInformation.SelectedMouseDownGradientStopMiddle = 0.2f;
			colorInformation.SelectedMouseDownGradientStopStart = 0f;
			colorInformation.SelectedMouseDownHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			colorInformation.SelectedMouseOverBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation.SelectedMouseOverGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation.SelectedMouseOverGlowEndColor = Color.FromArgb(255, 255, 217);
			colorInformation.SelectedMouseOverGlowMiddleColor = Color.FromArgb(255, 255, 217);
			colorInformation.SelectedMouseOverGradientBeginColor = Color.FromArgb(253, 237, 220);
			colorInformation.SelectedMouseOverGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation.SelectedMouseOverGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation.SelectedMouseOverGradientStopEnd = 1f;
			colorInformation.SelectedMouseOverGradientStopMiddle = 0.2f;
			colorInformation.SelectedMouseOverGradientStopStart = 0f;
			colorInformation.SelectedMouseOverHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			this.scrollRightButton.ColorInformation = colorInformation;
			this.scrollRightButton.DrawBackgroundInNormalState = false;
			this.scrollRightButton.FlatAppearance.BorderSize = 0;
			this.scrollRightButton.FlatAppearance.CheckedBackColor = Color.Transparent;
			this.scrollRightButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
			this.scrollRightButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
			this.scrollRightButton.FlatStyle = FlatStyle.Flat;
			this.scrollRightButton.ImageTextSpacing = 2;
			this.scrollRightButton.IsButtonSelected = false;
			this.scrollRightButton.Location = new Point(771, 0);
			this.scrollRightButton.Name = "scrollRight_button";
			this.scrollRightButton.NormalImage = null;
			this.scrollRightButton.PaintingHandledByParent = false;
			this.scrollRightButton.Size = new Size(30, 100);
			this.scrollRightButton.Dock = DockStyle.Right;
			this.scrollRightButton.TabIndex = 1;
			this.scrollRightButton.Theme = ControlsTheme.midnightBlue;
			this.scrollRightButton.UseVisualStyleBackColor = false;
			this.scrollRightButton.Click += this.scrollRight_button_Click;
			this.scrollRightButton.DragDrop += this.scrollRight_button_DragDrop;
			this.scrollRightButton.DragEnter += this.scrollRight_button_DragEnter;
			this.scrollRightButton.DragLeave += this.scrollRight_button_DragLeave;
			this.scrollRightButton.MouseDown += this.scrollRight_button_MouseDown;
			this.scrollRightButton.MouseUp += this.scrollRight_button_MouseUp;
			this.scrollLeftButton.AllowDrop = true;
			this.scrollLeftButton.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			this.scrollLeftButton.AppearanceStyle = ButtonAppearanceStyle.imagesOnly;
			this.scrollLeftButton.BackColor = Color.Transparent;
			this.scrollLeftButton.CanSelectButton = false;
			colorInformation2.DisabledBorderColor = Color.FromArgb(146, 160, 177);
			colorInformation2.DisabledGlyphColor = Color.FromArgb(159, 178, 199);
			colorInformation2.DisabledGradientBeginColor = Color.FromArgb(213, 227, 244);
			colorInformation2.DisabledGradientEndColor = Color.FromArgb(213, 227, 244);
			colorInformation2.DisabledHighlightBorderColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation2.HighlightBorderColorOnFocus = Color.FromArgb(72, 216, 251);
			colorInformation2.MouseDownBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation2.MouseDownGlowBeginColor = Color.FromArgb(5, 255, 255, 255);
			colorInformation2.MouseDownGlowEndColor = Color.Empty;
			colorInformation2.MouseDownGlowMiddleColor = Color.Empty;
			colorInformation2.MouseDownGradientBeginColor = Color.FromArgb(251, 210, 125);
			colorInformation2.MouseDownGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation2.MouseDownGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation2.MouseDownGradientStopEnd = 1f;
			colorInformation2.MouseDownGradientStopMiddle = 0.2f;
			colorInformation2.MouseDownGradientStopStart = 0f;
			colorInformation2.MouseDownHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			colorInformation2.MouseOverBorderColor = Color.FromArgb(241, 202, 88);
			colorInformation2.MouseOverGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation2.MouseOverGlowEndColor = Color.FromArgb(255, 255, 217);
			colorInformation2.MouseOverGlowMiddleColor = Color.FromArgb(255, 255, 217);
			colorInformation2.MouseOverGradientBeginColor = Color.FromArgb(253, 237, 220);
			colorInformation2.MouseOverGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation2.MouseOverGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation2.MouseOverGradientStopEnd = 1f;
			colorInformation2.MouseOverGradientStopMiddle = 0.2f;
			colorInformation2.MouseOverGradientStopStart = 0f;
			colorInformation2.MouseOverHighlightBorderColor = Color.FromArgb(255, 249, 230);
			colorInformation2.NormalBorderColor = Color.FromArgb(127, 141, 158);
			colorInformation2.NormalGlowBeginColor = Color.Empty;
			colorInformation2.NormalGlowEndColor = Color.Empty;
			colorInformation2.NormalGlowMiddleColor = Color.Empty;
			colorInformation2.NormalGlyphColor = Color.FromArgb(30, 57, 91);
			colorInformation2.NormalGradientBeginColor = Color.FromArgb(216, 228, 242);
			colorInformation2.NormalGradientEndColor = Color.FromArgb(152, 174, 197);
			colorInformation2.NormalGradientMiddleColor = Color.Empty;
			colorInformation2.NormalGradientStopEnd = 0.5f;
			colorInformation2.NormalGradientStopMiddle = 0.5f;
			colorInformation2.NormalGradientStopStart = 0.5f;
			colorInformation2.NormalHighlightBorderColor = Color.FromArgb(5, 255, 255, 255);
			colorInformation2.SelectedBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation2.SelectedGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation2.SelectedGlowEndColor = Color.FromArgb(255, 244, 128);
			colorInformation2.SelectedGlowMiddleColor = Color.FromArgb(255, 244, 128);
			colorInformation2.SelectedGradientBeginColor = Color.FromArgb(252, 200, 95);
			colorInformation2.SelectedGradientEndColor = Color.FromArgb(254, 216, 108);
			colorInformation2.SelectedGradientMiddleColor = Color.FromArgb(254, 216, 108);
			colorInformation2.SelectedGradientStopEnd = 1f;
			colorInformation2.SelectedGradientStopMiddle = 0.2f;
			colorInformation2.SelectedGradientStopStart = 0f;
			colorInformation2.SelectedHighlightBorderColor = Color.Transparent;
			colorInformation2.SelectedMouseDownBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation2.SelectedMouseDownGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation2.SelectedMouseDownGlowEndColor = Color.FromArgb(0, 255, 255, 217);
			colorInformation2.SelectedMouseDownGlowMiddleColor = Color.FromArgb(0, 255, 255, 217);
			colorInformation2.SelectedMouseDownGradientBeginColor = Color.FromArgb(252, 200, 95);
			colorInformation2.SelectedMouseDownGradientEndColor = Color.FromArgb(254, 216, 108);
			colorInformation2.SelectedMouseDownGradientMiddleColor = Color.FromArgb(254, 216, 108);
			colorInformation2.SelectedMouseDownGradientStopEnd = 1f;
			colorInformation2.SelectedMouseDownGradientStopMiddle = 0.2f;
			colorInformation2.SelectedMouseDownGradientStopStart = 0f;
			colorInformation2.SelectedMouseDownHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			colorInformation2.SelectedMouseOverBorderColor = Color.FromArgb(180, 142, 54);
			colorInformation2.SelectedMouseOverGlowBeginColor = Color.FromArgb(0, 255, 255, 255);
			colorInformation2.SelectedMouseOverGlowEndColor = Color.FromArgb(255, 255, 217);
			colorInformation2.SelectedMouseOverGlowMiddleColor = Color.FromArgb(255, 255, 217);
			colorInformation2.SelectedMouseOverGradientBeginColor = Color.FromArgb(253, 237, 220);
			colorInformation2.SelectedMouseOverGradientEndColor = Color.FromArgb(253, 226, 134);
			colorInformation2.SelectedMouseOverGradientMiddleColor = Color.FromArgb(253, 226, 134);
			colorInformation2.SelectedMouseOverGradientStopEnd = 1f;
			colorInformation2.SelectedMouseOverGradientStopMiddle = 0.2f;
			colorInformation2.SelectedMouseOverGradientStopStart = 0f;
			colorInformation2.SelectedMouseOverHighlightBorderColor = Color.FromArgb(150, 245, 199, 104);
			this.scrollLeftButton.ColorInformation = colorInformation2;
			this.scrollLeftButton.DrawBackgroundInNormalState = false;
			this.scrollLeftButton.FlatAppearance.BorderSize = 0;
			this.scrollLeftButton.FlatAppearance.CheckedBackColor = Color.Transparent;
			this.scrollLeftButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
			this.scrollLeftButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
			this.scrollLeftButton.FlatStyle = FlatStyle.Flat;
			this.scrollLeftButton.ImageTextSpacing = 2;
			this.scrollLeftButton.IsButtonSelected = false;
			this.scrollLeftButton.Location = new Point(-1, 0);
			this.scrollLeftButton.Name = "scrollLeft_button";
			this.scrollLeftButton.NormalImage = null;
			this.scrollLeftButton.PaintingHandledByParent = false;
			this.scrollLeftButton.Size = new Size(32, 100);
			this.scrollLeftButton.TabIndex = 2;
			this.scrollLeftButton.Theme = ControlsTheme.midnightBlue;
			this.scrollLeftButton.UseVisualStyleBackColor = false;
			this.scrollLeftButton.Visible = false;
			this.scrollLeftButton.Click += this.scrollLeft_button_Click;
			this.scrollLeftButton.DragDrop += this.scrollLeft_button_DragDrop;
			this.scrollLeftButton.DragEnter += this.scrollLeft_button_DragEnter;
			this.scrollLeftButton.DragLeave += this.scrollLeft_button_DragLeave;
			this.scrollLeftButton.MouseDown += this.scrollLeft_button_MouseDown;
			this.scrollLeftButton.MouseUp += this.scrollLeft_button_MouseUp;
			this.thumbnailsPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.thumbnailsPanel.AutoScroll = true;
			this.thumbnailsPanel.BackColor = SystemColors.Control;
			this.thumbnailsPanel.Controls.Add(this.imagesTableLayoutPanel);
			this.thumbnailsPanel.Location = new Point(40, 0);
			this.thumbnailsPanel.Name = "thumbnailsPanel";
			this.thumbnailsPanel.Size = new Size(600, 319);
			this.thumbnailsPanel.TabIndex = 3;
			this.imagesTableLayoutPanel.AutoSize = true;
			this.imagesTableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.imagesTableLayoutPanel.ColumnCount = 1;
			this.imagesTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.imagesTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.imagesTableLayoutPanel.Location = new Point(0, 0);
			this.imagesTableLayoutPanel.Name = "imagesTableLayoutPanel";
			this.imagesTableLayoutPanel.RowCount = 1;
			this.imagesTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			this.imagesTableLayoutPanel.Size = new Size(0, 0);
			this.imagesTableLayoutPanel.TabIndex = 0;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.thumbnailsPanel);
			base.Controls.Add(this.scrollRightButton);
			base.Controls.Add(this.scrollLeftButton);
			base.DoubleBuffered = true;
			base.Name = "CameraThumbnailStrip";
			base.Size = new Size(800, 100);
			this.thumbnailsPanel.ResumeLayout(false);
			this.thumbnailsPanel.PerformLayout();
			base.ResumeLayout(false);
		}

		
		/// <summary>
		/// Raised only for swaps made by dragging, since SwapThumbnails passes false. Subscribing
		/// and unsubscribing lock the same object the raise uses.
		/// </summary>
		public event EventHandler<ThumbnailsSwappedEventArgs> ThumbnailsSwapped
		{
			add
			{
				lock (this.thumbnailsSwappedLock)
				{
					this.thumbnailsSwapped = (EventHandler<ThumbnailsSwappedEventArgs>)Delegate.Combine(this.thumbnailsSwapped, value);
				}
			}
			remove
			{
				lock (this.thumbnailsSwappedLock)
				{
					this.thumbnailsSwapped = (EventHandler<ThumbnailsSwappedEventArgs>)Delegate.Remove(this.thumbnailsSwapped, value);
				}
			}
		}

		
		/// <summary>
		/// Handlers run while the lock is held; Monitor locks are re-entrant, so a handler may
		/// subscribe or unsubscribe on the same thread.
		/// </summary>
		private void OnThumbnailsSwapped(ThumbnailsSwappedEventArgs e)
		{
			lock (this.thumbnailsSwappedLock)
			{
				if (this.thumbnailsSwapped != null)
				{
					this.thumbnailsSwapped(this, e);
				}
			}
		}

		
		/// <summary>
		/// Raised by SelectAndNotify, SelectThumbnail and EndSwap with the new selection index;
		/// SelectControl and removals change the selection without it.
		/// </summary>
		public event EventHandler<ThumbnailSelectionChangedEventArgs> ThumbnailSelectionChanged
		{
			add
			{
				lock (this.thumbnailSelectionChangedLock)
				{
					this.thumbnailSelectionChanged = (EventHandler<ThumbnailSelectionChangedEventArgs>)Delegate.Combine(this.thumbnailSelectionChanged, value);
				}
			}
			remove
			{
				lock (this.thumbnailSelectionChangedLock)
				{
					this.thumbnailSelectionChanged = (EventHandler<ThumbnailSelectionChangedEventArgs>)Delegate.Remove(this.thumbnailSelectionChanged, value);
				}
			}
		}

		
		private void OnThumbnailSelectionChanged(ThumbnailSelectionChangedEventArgs e)
		{
			lock (this.thumbnailSelectionChangedLock)
			{
				if (this.thumbnailSelectionChanged != null)
				{
					this.thumbnailSelectionChanged(this, e);
				}
			}
		}

		
		/// <summary>
		/// Subscribes to the visibility event shared by all strip instances; the subscriber stays
		/// referenced until RemoveVisibilityChangedHandler is called.
		/// </summary>
		internal static void AddVisibilityChangedHandler(EventHandler<ThumbnailStripVisibilityChangedEventArgs> value)
		{
			lock (CameraThumbnailStrip.visibilityChangedLock)
			{
				CameraThumbnailStrip.thumbnailStripVisibilityChanged = (EventHandler<ThumbnailStripVisibilityChangedEventArgs>)Delegate.Combine(CameraThumbnailStrip.thumbnailStripVisibilityChanged, value);
			}
		}

		
		internal static void RemoveVisibilityChangedHandler(EventHandler<ThumbnailStripVisibilityChangedEventArgs> value)
		{
			lock (CameraThumbnailStrip.visibilityChangedLock)
			{
				CameraThumbnailStrip.thumbnailStripVisibilityChanged = (EventHandler<ThumbnailStripVisibilityChangedEventArgs>)Delegate.Remove(CameraThumbnailStrip.thumbnailStripVisibilityChanged, value);
			}
		}

		
		private void OnThumbnailStripVisibilityChanged(ThumbnailStripVisibilityChangedEventArgs e)
		{
			lock (CameraThumbnailStrip.visibilityChangedLock)
			{
				if (CameraThumbnailStrip.thumbnailStripVisibilityChanged != null)
				{
					CameraThumbnailStrip.thumbnailStripVisibilityChanged(this, e);
				}
			}
		}

		
		static CameraThumbnailStrip()
		{
			CameraThumbnailStrip.visibilityChangedLock = new object();
		}

		
		/// <summary>
		/// Waits before hold-to-scroll begins; started by a button press or a drag entering a
		/// button.
		/// </summary>
		private Timer scrollDelayTimer = new Timer();

		
		/// <summary>
		/// Sends one scroll message per tick while a button is held or dragged over.
		/// </summary>
		private Timer scrollRepeatTimer = new Timer();

		
		/// <summary>
		/// While enabled, steps the selection on each tick and makes the arrow keys ignored.
		/// </summary>
		private Timer cycleTimer = new Timer();

		
		private int mouseWheelStep = -1;

		
		private ControlsTheme currentTheme;

		
		/// <summary>
		/// First position of the in-view group, which covers this and the next controlInViewCount -
		/// 1 positions.
		/// </summary>
		private int controlInViewIndicatorStartIndex;

		
		/// <summary>
		/// Size of the in-view group, 1 to 3 once the constructor has run.
		/// </summary>
		private int controlInViewCount;

		
		private Color controlInViewIndicatorColor;

		
		/// <summary>
		/// Position of the thumbnail most recently entered during a drag, used to find neighbours
		/// whose markers need clearing.
		/// </summary>
		private int dragTargetIndex = 0;

		
		/// <summary>
		/// Last arrow direction, 0 for previous and 1 for next, read by OnCycleTimerTick.
		/// </summary>
		private int navigationDirection;

		
		/// <summary>
		/// Press point from thumbnail_MouseDown, in thumbnail coordinates, for the 3-pixel drag
		/// threshold.
		/// </summary>
		private int mouseDownX;

		
		private int mouseDownY;

		
		/// <summary>
		/// 0 scrolls left and 1 right; passed directly as the WM_HSCROLL wParam.
		/// </summary>
		private int scrollDirection;

		
		/// <summary>
		/// Position of the selected thumbnail, -1 when there is none.
		/// </summary>
		private int selectedIndex = -1;

		
		private readonly int scrollStep = 50;

		
		private bool dropBeforeTarget;

		
		private bool swapRequested;

		
		private IContainer components = null;

		
		private DSButton scrollRightButton;

		
		private DSButton scrollLeftButton;

		
		private Panel thumbnailsPanel;

		
		/// <summary>
		/// Holds the thumbnails as columns of one row; its Controls order defines every index.
		/// </summary>
		private EdgeMarkerPanel imagesTableLayoutPanel;

		
		private EventHandler<ThumbnailsSwappedEventArgs> thumbnailsSwapped;

		
		private readonly object thumbnailsSwappedLock = new object();

		
		private EventHandler<ThumbnailSelectionChangedEventArgs> thumbnailSelectionChanged;

		
		private readonly object thumbnailSelectionChangedLock = new object();

		
		/// <summary>
		/// Static, so it is shared by all strip instances and needs the static lock below.
		/// </summary>
		private static EventHandler<ThumbnailStripVisibilityChangedEventArgs> thumbnailStripVisibilityChanged;

		
		private static readonly object visibilityChangedLock;
	}
}
