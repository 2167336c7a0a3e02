using System;
using System.Collections.Generic;
using System.Diagnostics;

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
        /// Runs a program with the verb (e.g. "runas") when given, in workingDirectory, and waits for it as above.
        /// Returns its exit code.
        /// </summary>
        public static int LaunchApp(string programFilePath, string arguments, int waitTimeoutSeconds, string verb,
            string workingDirectory, ProcessWindowStyle windowStyle, bool shouldCreateNoWindow)
        {
            var startInfo = new ProcessStartInfo(programFilePath, arguments ?? string.Empty)
            {
                WindowStyle = windowStyle,
                CreateNoWindow = shouldCreateNoWindow,
                UseShellExecute = false,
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
