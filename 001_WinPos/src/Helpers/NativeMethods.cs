/*
 * Exposes kernel32 SetErrorMode, which sets the process error mode and returns the previous mode.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace WinPos.Helpers
{
    public static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes mode);
    }
}
