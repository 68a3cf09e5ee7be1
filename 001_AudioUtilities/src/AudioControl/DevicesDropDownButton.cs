/*
 * A toolbar drop-down that lists devices as menu items, with each item's Tag holding its
 * DeviceInfo, and treats the checked item as the selected device. Items are found by device path.
 * Unplugged devices stay listed but are disabled and suffixed with a not-available label, and
 * re-enabling restores their friendly name. Selecting, whether by click or by path, unchecks every
 * item, checks one and copies its text onto the button, where it is shortened and the full name
 * goes to the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AudioUtilities.StringResources;
using MediaInputDeviceUtilities;
namespace AudioUtilities.AudioControl
{
    public sealed class DevicesDropDownButton : ToolStripDropDownButton
    {
        public DevicesDropDownButton()
        {
            AutoSize = false;
            BackColor = System.Drawing.Color.Transparent;
            DisplayStyle = ToolStripItemDisplayStyle.Text;
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

        }

        public bool IsEmpty => DropDownItems.Count == 0;

        /// <summary>
        /// The Cast expects every item to be a ToolStripMenuItem whose Tag is a DeviceInfo, as Add
        /// and AddRange create them; ToList returns a snapshot.
        /// </summary>
        public IEnumerable<DeviceInfo> Devices => DropDownItemsAsTsmiCollection().Select(i => (DeviceInfo)i.Tag).ToList();

        private IEnumerable<ToolStripMenuItem> DropDownItemsAsTsmiCollection() => DropDownItems.Cast<ToolStripMenuItem>();

        private static DeviceInfo ToolStripItemToDeviceInfo(ToolStripItem item) => (DeviceInfo)item.Tag;

        public override string Text
        {
            get => base.Text;

            set
            {
                // Null is ignored, leaving both the text and the tooltip unchanged.
                if (value == null)
                    return;
                base.Text = TruncateText(value);
                ToolTipText = value;
            }
        }

        /// <summary>
        /// Names of 13 or more characters become the first 10 plus "...", so "Headset Microphone"
        /// (18) becomes "Headset Mi...". Names of 12 or fewer pass through unchanged.
        /// </summary>
        private static string TruncateText(string text) => text.Length >= 13 ? text.Substring(0, 10) + "..." : text;

        public bool IsAnyDeviceSelected => DropDownItemsAsTsmiCollection().Any(item => item.Checked);

        public DeviceInfo? SelectedDevice
        {
            get
            {
                ToolStripMenuItem checkedToolStripItem = CheckedToolStripItem();
                // When no item is checked, the result is an empty DeviceInfo? rather than a
                // default DeviceInfo.
                return checkedToolStripItem != null ? ToolStripItemToDeviceInfo(checkedToolStripItem) : new DeviceInfo?();
            }
        }

        private ToolStripMenuItem CheckedToolStripItem() => DropDownItemsAsTsmiCollection().FirstOrDefault(item => item.Checked);

        public bool IsSelectedDeviceUnplugged()
        {
            ToolStripMenuItem checkedToolStripItem = CheckedToolStripItem();

            // A checked item that DisableAudioDevice has disabled counts as unplugged; with no
            // selection the result is false.
            return checkedToolStripItem != null && !checkedToolStripItem.Enabled;
        }

        protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e)
        {
            var clickedItem = (ToolStripMenuItem)e.ClickedItem;

            // Clicking the already-checked item does nothing, not even raising the base click
            // event.
            if (clickedItem.CheckState == CheckState.Checked)
                return;

            UncheckAll();

            clickedItem.Checked = true;

            // This goes through the Text override, so the button shows the truncated name and the
            // tooltip gets the full one.
            Text = clickedItem.Text;

            base.OnDropDownItemClicked(e);
        }

        private void UncheckAll()
        {
            foreach (ToolStripMenuItem toolStripMenuItem in DropDownItemsAsTsmiCollection())
                toolStripMenuItem.Checked = false;
        }

        public void AddRange(IEnumerable<DeviceInfo> devices)
        {
            foreach (DeviceInfo device in devices)
                DropDownItems.Add(DeviceInfoToToolStripMenuItem(device));
        }

        private static ToolStripMenuItem DeviceInfoToToolStripMenuItem(DeviceInfo device) => new(device.friendlyName) { Tag = device };

        public bool IsPresent(string devicePath) => FindByDevicePath(devicePath) != null;

        private ToolStripMenuItem FindByDevicePath(string devicePath)
        {
            // The match uses devicePath.Equals, so the argument must not be null; the result is
            // null when no item matches.
            return DropDownItemsAsTsmiCollection().FirstOrDefault(item => devicePath.Equals(ToolStripItemToDeviceInfo(item).devicePath));
        }

        public void Add(DeviceInfo device) => DropDownItems.Add(DeviceInfoToToolStripMenuItem(device));

        public void Remove(string devicePath) => DropDownItems.Remove(FindByDevicePath(devicePath));

        public void EnableAudioDevice(DeviceInfo deviceInfo)
        {
            ToolStripMenuItem toolStripMenuItem = FindByDevicePath(deviceInfo.devicePath);

            // Restores the friendly name, which also drops any suffix that DisableAudioDevice
            // appended.
            toolStripMenuItem.Text = deviceInfo.friendlyName;
            toolStripMenuItem.Enabled = true;
        }

        public void DisableAudioDevice(string devicePath)
        {
            ToolStripMenuItem toolStripMenuItem = FindByDevicePath(devicePath);
            // Already-disabled items return early, so the not-available suffix is appended only
            // once.
            if (!toolStripMenuItem.Enabled)
                return;

            toolStripMenuItem.Text = string.Format("{0} ({1})", toolStripMenuItem.Text, Strings.NotAvailable);
            toolStripMenuItem.Enabled = false;
        }

        public bool IsSelected(string devicePath)
        {
            DeviceInfo? selectedDevice = SelectedDevice;
            // False when nothing is selected; otherwise the paths are compared with ordinal string
            // equality.
            return selectedDevice.HasValue && devicePath == selectedDevice.GetValueOrDefault().devicePath;
        }

        public void SelectAudioDevice(string devicePath)
        {
            ToolStripMenuItem toolStripMenuItem = FindByDevicePath(devicePath);

            // An unknown path leaves the current selection unchanged.
            if (toolStripMenuItem == null)
                return;

            UncheckAll();
            toolStripMenuItem.Checked = true;
            // Mirrors the click path but raises no click event.
            Text = toolStripMenuItem.Text;
        }

        public void ReplaceDevice(DeviceInfo device)
        {
            // Swaps only the stored DeviceInfo; the item's text, enabled state and checked state
            // stay as they are.
            FindByDevicePath(device.devicePath).Tag = device;
        }

        public void Clear() => DropDownItems.Clear();
    }
}
