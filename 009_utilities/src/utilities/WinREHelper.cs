/*
 * Runs the given reagentc executable to register a WinRE image or a boot shell link configuration
 * for a target Windows directory. Each method first checks that the tool and input paths exist,
 * and logs and returns without launching anything if one is missing. Exceptions from building or
 * launching the command are logged, not rethrown, and no outcome is reported to the caller.
 */
using System;
using System.IO;
using LogWrapper;

namespace utilities
{
    public static class WinREHelper
    {
        /// <summary>
        /// The checks run in order: tool, then WinRE directory, then Windows directory, and only
        /// the first missing one is logged.
        /// </summary>
        public static void RegisterWinREToOS(string reangentCPath, string windowsREPath, string windowsPath)
        {
            if (!File.Exists(reangentCPath))
            {
                Logger.Error("reangentC.exe is not exist");
                return;
            }

            if (!Directory.Exists(windowsREPath))
            {
                Logger.Error("WinRE Path is not exist");
                return;
            }
            if (!Directory.Exists(windowsPath))
            {
                Logger.Error("Windows Path is not exist");
                return;
            }

            try
            {
                Logger.Info("RestoreImage: Re-register the WinRE directory with the OS");
                // The paths are quoted so that spaces survive: "D:\Recovery\WindowsRE" and
                // "D:\Windows" give /setreimage /path "D:\Recovery\WindowsRE" /index 1 /target
                // "D:\Windows".
                string argument = "/setreimage /path \"" + windowsREPath +
                    "\" /index 1 /target \"" + windowsPath + "\"";

                Logger.Info(argument);

                ProcessHelper.LaunchApp(reangentCPath, argument, 0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Requires bootMenuFile to be an existing file, not a directory, unlike the WinRE path
        /// above.
        /// </summary>
        public static void RunBootShellLinkCommand(string reangentCPath, string bootMenuFile, string windowsPath)
        {
            if (!File.Exists(reangentCPath))
            {
                Logger.Error("reangentC.exe is not exist");
                return;
            }

            if (!File.Exists(bootMenuFile))
            {
                Logger.Error("bootmenu.xml file is not exist");
                return;
            }

            if (!Directory.Exists(windowsPath))
            {
                Logger.Error("Windows Path is not exist");
                return;
            }

            try
            {
                // For example, "C:\cfg\bootmenu.xml" and "D:\Windows" give /setbootshelllink
                // /configfile "C:\cfg\bootmenu.xml" /target "D:\Windows".
                string argument = "/setbootshelllink /configfile \"" + bootMenuFile +
                    "\" /target \"" + windowsPath + "\"";

                Logger.Info("RestoreImage: Bootshell Link Command: " + argument);

                ProcessHelper.LaunchApp(reangentCPath, argument, 0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }

        }
    }
}
