/*
 * Returns the name of whichever method called GetCurrentMethod.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WinPos.Helpers
{
    public static class Reflection
    {
        /// <summary>
        /// Without inlining, this method keeps its own frame, so frame 1 is the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }
    }
}
