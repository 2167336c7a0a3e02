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
            var startInfo = new ProcessStartInfo(programFilePath, arguments ?? string.Empty)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = "."
            };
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
    }
}
