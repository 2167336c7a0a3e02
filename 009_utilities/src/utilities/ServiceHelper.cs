using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// The suite's Windows services: finds, stops and reconfigures them, and removes the agent.
    /// </summary>
    public static class ServiceHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>The controller of the installed service; false when it is not installed (or services can't be listed).</summary>
        public static bool GetService(string serviceName, out ServiceController service)
        {
            service = null;
            try
            {
                service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetService(" + serviceName + ") failed: " + ex.Message);
            }
            return service != null;
        }

        /// <summary>Stops the service when it runs and waits (30 s at most) until it has stopped.</summary>
        public static void StopServcie(string serviceName)
        {
            ServiceController service;
            if (!GetService(serviceName, out service))
                return;
            using (service)
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                    return;
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>Sets the service's start type ("Automatic", "Manual", "Disabled") with sc.exe; its exit code.</summary>
        public static int ChangeStartType(string serviceName, string startType)
        {
            string sc = Path.Combine(Environment.SystemDirectory, "sc.exe");
            string start = startType.Equals("Automatic", StringComparison.OrdinalIgnoreCase) ? "auto" : startType.Equals("Manual", StringComparison.OrdinalIgnoreCase) ? "demand" : startType.ToLowerInvariant();
            return ProcessHelper.LaunchApp(sc, "config \"" + serviceName + "\" start= " + start, 60);
        }

        /// <summary>
        /// Removes the agent (the program of the service DorviNor.MainOSContents.WinServiceAppName): runs the quiet uninstall
        /// command of its entry under HKLM\...\Uninstall. Nothing when it is not installed.
        /// </summary>
        public static void UninstallAgentFunc()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey))
            {
                foreach (string name in uninstall?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey app = uninstall.OpenSubKey(name))
                    {
                        if (!string.Equals(app?.GetValue("DisplayName") as string, DorviNor.MainOSContents.WinServiceAppName, StringComparison.OrdinalIgnoreCase))
                            continue;
                        string command = app.GetValue("QuietUninstallString") as string ?? app.GetValue("UninstallString") as string;
                        if (string.IsNullOrEmpty(command))
                            continue;
                        int exitCode = ProcessHelper.LaunchApp(Path.Combine(Environment.SystemDirectory, "cmd.exe"), "/c \"" + command + "\"", 0);
                        LogWrapper.Logger.Info("UninstallAgentFunc: " + command + " ended with " + exitCode);
                        return;
                    }
                }
            }
            LogWrapper.Logger.Info("UninstallAgentFunc: the agent is not installed");
        }
    }
}
