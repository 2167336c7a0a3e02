/*
 * Writes batch scripts from format templates and runs them as child processes. gen_script fills a
 * template such as template_cust_wpe_bcd with string.Format and writes the file; run_script then
 * starts it without a window and returns its exit code.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace utilities
{
    public class BatchBroker
    {
        public static void gen_script(string out_path, string templ, params object[] args)
        {
            using (StreamWriter my_SW = new StreamWriter(out_path))
            {
                // Overwrites any existing file at out_path; a placeholder without a matching
                // argument throws FormatException.
                my_SW.Write(string.Format(templ, args));
            }
        }

        public static int run_script(string script_path)
        {
            int ec = 0;
            try
            {
                Process proc = Process.Start(new ProcessStartInfo(script_path) { CreateNoWindow = true, UseShellExecute = false });
                proc.WaitForExit();
                ec = proc.ExitCode;
            }
            catch (Exception e)
            {
                // -1 marks a failed start or wait, so callers cannot tell it from a script that
                // exits with -1 itself.
                ec = -1;
                Console.WriteLine(e);
            }
            return ec;
        }

        /// <summary>
        /// SysNative reaches the real System32 from a 32-bit process on 64-bit Windows.
        /// </summary>
        public static string system32dir = System.IO.Path.Combine(System.Environment.ExpandEnvironmentVariables("%windir%"), "SysNative");

        /// <summary>
        /// {0} takes the BCD store path and {1} the volume number; doubled braces become literal
        /// braces such as {ramdiskoptions}.
        /// </summary>
        public static string template_cust_wpe_bcd =
                    "echo off" + Environment.NewLine +
                    Path.Combine(system32dir, "bcdedit") + @" -store {0} -create {{ramdiskoptions}} -d ""SOS WinPE""" + Environment.NewLine +
                    Path.Combine(system32dir, "bcdedit") + " -store {0} -set {{ramdiskoptions}} ramdisksdidevice partition=\\Device\\HarddiskVolume{1}" + Environment.NewLine +
                    Path.Combine(system32dir, "bcdedit") + " -store {0} -set {{ramdiskoptions}} ramdisksdipath \\Boot\\boot.sdi\r\n" +
                    Path.Combine(system32dir, "bcdedit") + " -store {0} -set {{default}} device ramdisk=[\\Device\\HarddiskVolume{1}]\\sources\\boot.wim,{{ramdiskoptions}}" + Environment.NewLine +
                    Path.Combine(system32dir, "bcdedit") + " -store {0} -set {{default}} osdevice ramdisk=[\\Device\\HarddiskVolume{1}]\\sources\\boot.wim,{{ramdiskoptions}}" + Environment.NewLine;
    }
}
