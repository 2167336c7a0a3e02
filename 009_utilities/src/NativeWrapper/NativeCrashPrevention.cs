using System;
using System.Runtime.InteropServices;

namespace NativeWrapper
{
    /// <summary>
    /// Keeps a failure in native code (the disk engine, drivers) from stopping the process on a Windows error dialog:
    /// critical-error, fault and open-file message boxes are turned off for the process (kernel32 SetErrorMode).
    /// </summary>
    public static class NativeCrashPrevention
    {
        private const uint SEM_FAILCRITICALERRORS = 0x0001;
        private const uint SEM_NOGPFAULTERRORBOX = 0x0002;
        private const uint SEM_NOOPENFILEERRORBOX = 0x8000;

        [DllImport("kernel32.dll")]
        private static extern uint SetErrorMode(uint uMode);

        public static void Initialize()
        {
            try
            {
                SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX | SEM_NOOPENFILEERRORBOX);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows error mode to set (not on Windows).
            }
        }
    }
}
