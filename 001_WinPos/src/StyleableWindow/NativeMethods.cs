/*
 * Declares user32 calls and constants for driving a window's system menu by hand.
 */
using System;
using System.Runtime.InteropServices;

namespace WinPos.StyleableWindow
{
    internal static class NativeMethods
    {
        internal const uint WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// With TPM_RETURNCMD, TrackPopupMenuEx returns the chosen command ID, or zero if none,
        /// instead of sending it, so the caller can post it as WM_SYSCOMMAND.
        /// </summary>
        internal const uint TPM_RETURNCMD = 0x0100;
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);
        [DllImport("user32.dll")]
        internal static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }
}
