using System;
using System.Windows;
using System.Windows.Interop;

namespace WinPos.StyleableWindow
{
    public static class SystemMenuManager
    {
        /// <summary>
        /// menuLocation is in screen coordinates, which is what TrackPopupMenuEx expects.
        /// </summary>
        public static void ShowMenu(Window targetWindow, Point menuLocation)
        {
            if (targetWindow == null) throw new ArgumentNullException("TargetWindow is null.");

            int x, y;
            try
            {
                // Convert.ToInt32 rounds to nearest with ties to even, so 10.5 gives 10 and 11.5
                // gives 12. A coordinate outside the int range sends the menu to the screen
                // origin.
                x = Convert.ToInt32(menuLocation.X);
                y = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException)
            {
                x = 0;
                y = 0;
            }


            uint command = NativeMethods.WM_SYSCOMMAND;
            uint flags = 0;
            const uint returnCmd = NativeMethods.TPM_RETURNCMD;

            // Handle is IntPtr.Zero until the window's native handle exists.
            IntPtr targetHwnd = new WindowInteropHelper(targetWindow).Handle;

            // TPM_RETURNCMD makes the call return the chosen item instead of sending WM_COMMAND.
            // Zero also comes back when the menu is dismissed without a choice.
            int retval = NativeMethods.TrackPopupMenuEx(NativeMethods.GetSystemMenu(targetHwnd, false), flags | returnCmd, x, y, targetHwnd, IntPtr.Zero);

            // Check if the return value of TrackPopupMenuEx is zero, which indicates an error in execution.
            // In this case, do not treat it as a window operation, and return directly.
            if (retval == 0) return;

            // Send the selected window operation command back to the window's message loop.
            NativeMethods.PostMessage(targetHwnd, command, new IntPtr(retval), IntPtr.Zero);
        }
    }
}
