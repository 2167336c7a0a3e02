using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace utilities
{
    /// <summary>
    /// Starts the programs and Windows tools that the suite runs.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Runs a program hidden and waits for it, at most waitTimeoutSeconds (0: until it ends); a program still
        /// running then is killed. Returns its exit code.
        /// </summary>
        public static int LaunchApp(string programFilePath, string arguments, int waitTimeoutSeconds)
        {
            return LaunchApp(programFilePath, arguments, waitTimeoutSeconds, null, ".", ProcessWindowStyle.Hidden, true);
        }

        /// <summary>
        /// Runs a program with the verb (e.g. "runas", taken with useShellExecute) when given, in workingDirectory, and
        /// waits for it as above. Returns its exit code.
        /// </summary>
        public static int LaunchApp(string programFilePath, string arguments, int waitTimeoutSeconds, string verb,
            string workingDirectory, ProcessWindowStyle windowStyle, bool shouldCreateNoWindow, bool useShellExecute = false,
            bool loadUserProfile = false)
        {
            var startInfo = new ProcessStartInfo(programFilePath, arguments ?? string.Empty)
            {
                WindowStyle = windowStyle,
                CreateNoWindow = shouldCreateNoWindow,
                UseShellExecute = useShellExecute,
                LoadUserProfile = loadUserProfile,
                WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? "." : workingDirectory
            };
            if (!string.IsNullOrEmpty(verb))
                startInfo.Verb = verb;
            using (Process process = Process.Start(startInfo))
            {
                if (waitTimeoutSeconds > 0)
                    process.WaitForExit(waitTimeoutSeconds * 1000);
                else
                    process.WaitForExit();
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                return process.ExitCode;
            }
        }

        /// <summary>Runs a program (its window shown) and waits for it; returns its exit code.</summary>
        public static int SimpleProcessStart(string programFilePath, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(programFilePath, arguments ?? string.Empty) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr process, out int exitCode);

        /// <summary>
        /// From a service (LocalSystem): runs the program on the desktop of the user at the console, with that user's
        /// token (hidden: its first window not shown), and when waitForExit waits for it. Returns its exit code (0 when not
        /// waiting); throws Win32Exception when no user is logged on or the process can't be created.
        /// </summary>
        public static int CreateUIProcessFromLocalSystem(string programFilePath, string arguments, bool waitForExit, bool hidden)
        {
            IntPtr token;
            uint session = AccountUtils.WTSGetActiveConsoleSessionId();
            if (session == AccountUtils.NoSession || !WTSQueryUserToken(session, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "No user token of the console session");
            try
            {
                int exitCode = 0;
                Action<IntPtr> waitForProcess = hProcess =>
                {
                    WaitForSingleObject(hProcess, 0xFFFFFFFF);
                    GetExitCodeProcess(hProcess, out exitCode);
                };
                if (!AccountUtils.CreateProcessOnUserDesktop(token, "\"" + programFilePath + "\" " + arguments, Path.GetDirectoryName(programFilePath),
                    hidden, waitForExit ? waitForProcess : null))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateProcessAsUser " + programFilePath);
                return exitCode;
            }
            finally
            {
                AccountUtils.CloseHandle(token);
            }
        }

        /// <summary>
        /// Starts a program (in workingDirectory when given, with the extra environment variables when given) and, when
        /// waitForExit, waits for it to end. Returns the process, or null when it could not be started.
        /// </summary>
        public static Process StartProcess(string programFilePath, string arguments, string workingDirectory, bool waitForExit,
            IDictionary<string, string> environment)
        {
            var startInfo = new ProcessStartInfo(programFilePath, arguments ?? string.Empty) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(workingDirectory))
                startInfo.WorkingDirectory = workingDirectory;
            if (environment != null)
                foreach (KeyValuePair<string, string> variable in environment)
                    startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            try
            {
                Process process = Process.Start(startInfo);
                if (waitForExit)
                    process?.WaitForExit();
                return process;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("StartProcess(" + programFilePath + ") failed: " + ex.Message);
                return null;
            }
        }
    }
}
