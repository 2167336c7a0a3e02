using System;
using System.Diagnostics;
using System.IO;

namespace SoltaDor
{
    /// <summary>
    /// Wrapper for Diskpart.exe. 
    /// </summary>
    public static class DiskPartWrapper
    {
        /// <summary>
        /// Diskpart is started by its full path in the system directory, not looked up on the
        /// search path.
        /// </summary>
        static readonly string diskpart_cmd = Path.Combine(Environment.SystemDirectory, "diskpart.exe");
        const string module_name = "SOSDiskpart";

        /// <summary>
        /// This must hold the same value as ProcessExitCode.NOT_CALLED. Left unchanged, it means
        /// diskpart never produced an exit code.
        /// </summary>
        const int NOT_CALLED = -123000;

        /// <summary>
        /// Run Diskpart.exe with parameters.
        /// </summary>
        /// <param name="diskpartMountCmds">Array of strings that contain commands.</param>
        /// <param name="exitCode">Exit code returned by Diskpart.exe.</param>
        /// <param name="dumpOutput">Message dump from DiskPart</param>
        /// <returns>True if Diskpart exited with exit code 0 (success), false otherwise.</returns>
        public static bool ExecuteCmd(string[] diskpartMountCmds, out int exitCode, out string dumpOutput)
        {
            bool ret = false;
            exitCode = NOT_CALLED;
            dumpOutput = string.Empty;

            try
            {
                string diskpartScript = getTempFileName();

                using (StreamWriter writer = new StreamWriter(diskpartScript))
                {
                    // A null array throws here and is reported through the catch. An empty array
                    // writes an empty script.
                    foreach (var cmd in diskpartMountCmds)
                    {
                        writer.WriteLine(cmd);
                    }
                }

                // The path is quoted because the temp folder may contain spaces. /S runs the file
                // as a diskpart script.
                string argument = "/S \"" + diskpartScript + "\"";

                Process process = Process.Start(new ProcessStartInfo()
                {
                    FileName = diskpart_cmd,
                    Arguments = argument,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                // Standard output is read to the end before WaitForExit. Waiting first can hang
                // once the output pipe buffer fills.
                dumpOutput = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                exitCode = process.ExitCode;

                File.Delete(diskpartScript);

                ret = exitCode == 0;
            }
            catch (Exception ex)
            {
                // The exception text is appended after any output already captured. The method
                // then returns false.
                dumpOutput += ex.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Generate a random file name.
        /// </summary>
        /// <returns>Full path to the generated file.</returns>
        private static string getTempFileName()
        {
            // GetTempPath ends with a separator, so plain concatenation gives
            // "...\Temp\SOSDiskpart".
            string tempModuleFolder = System.IO.Path.GetTempPath() + module_name;
            System.IO.Directory.CreateDirectory(tempModuleFolder);
            // GetRandomFileName creates no file. The folder above must exist before the
            // StreamWriter opens the path.
            return tempModuleFolder + @"\" + System.IO.Path.GetRandomFileName();

        }
    }
}
