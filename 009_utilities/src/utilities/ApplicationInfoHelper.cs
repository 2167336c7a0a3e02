using Microsoft.Win32;

namespace utilities
{
    /// <summary>Installed programs as the running Windows' registry lists them.</summary>
    public static class ApplicationInfoHelper
    {
        /// <summary>
        /// The version of the first of the programs (display names, the publisher's) that is installed, from its uninstall
        /// entry in the 64- or 32-bit view; null when none is installed.
        /// </summary>
        public static string GetApplicationVersionFromOnlineRegistry(string publisher, string[] displayNames)
        {
            foreach (string name in displayNames)
            {
                string version;
                if (ProgramInfo.IsAppInstalled(name, out version, RegistryView.Registry64) || ProgramInfo.IsAppInstalled(name, out version, RegistryView.Registry32))
                    return version;
            }
            LogWrapper.Logger.Info("GetApplicationVersionFromOnlineRegistry: no program of " + publisher + " installed");
            return null;
        }
    }
}
