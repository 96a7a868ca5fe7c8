/*
 * Reports whether a debugger is attached to the current process. It checks the managed debugger
 * flag first, then the kernel32 local check, then the kernel32 remote check.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FlpExtractor
{
    internal static class AppGuard
    {
        [DllImport("kernel32.dll")] private static extern bool IsDebuggerPresent();
        [DllImport("kernel32.dll")] private static extern bool CheckRemoteDebuggerPresent(IntPtr hProcess, ref bool isPresent);

        /// <summary>True when a managed or native debugger is attached.</summary>
        public static bool DebuggerAttached()
        {
            try
            {
                // Returns as soon as the managed or local check fires, so the remote query runs
                // only when both are false.
                if (Debugger.IsAttached || IsDebuggerPresent()) return true;
                bool dbg = false;
                CheckRemoteDebuggerPresent(Process.GetCurrentProcess().Handle, ref dbg);
                return dbg;
            }
            catch { return false; }
        }
    }
}
