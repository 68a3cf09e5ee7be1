using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ThumbnailStripControl.Utilities
{
    /// <summary>
    /// Sends a scroll message to a window. On Windows this is user32's SendMessage; elsewhere
    /// (Mono, where user32 does not exist) the line scroll that WM_HSCROLL asks for is done on the
    /// control behind the handle.
    /// </summary>
    internal static class NativeMethods
    {
        internal const int WM_HSCROLL = 0x114;
        private const int SB_LINELEFT = 0;
        private const int SB_LINERIGHT = 1;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr SendScrollMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return SendMessage(hWnd, msg, wParam, lParam);

            var control = Control.FromHandle(hWnd) as ScrollableControl;
            if (control == null || msg != WM_HSCROLL)
                return IntPtr.Zero;

            // A line is SmallChange; the position stays within 0 and the last page.
            var scroll = control.HorizontalScroll;
            var code = wParam.ToInt32() & 0xFFFF;
            var value = scroll.Value;
            if (code == SB_LINELEFT)
                value = Math.Max(scroll.Minimum, value - scroll.SmallChange);
            else if (code == SB_LINERIGHT)
                value = Math.Min(Math.Max(scroll.Minimum, scroll.Maximum - scroll.LargeChange + 1), value + scroll.SmallChange);
            else
                return IntPtr.Zero;

            scroll.Value = value;
            return IntPtr.Zero;
        }
    }
}
