using System;
using System.Diagnostics;
using System.IO;
using DorviNor;

namespace utilities
{
    /// <summary>The versions of the suite's Windows applications, read from their installed files.</summary>
    public static class TorritixApplicationInfoHelper
    {
        private const string Unknown = "NA";

        public static string GetAgentVersion()
        {
            return GetFileVersion(() => ProgramsInfo.AgentRemedationServiceExecutableFullName);
        }

        public static string GetPluginVersion()
        {
            return GetFileVersion(() => ProgramsInfo.PluginRemediationEntryFileFullName);
        }

        public static string GetHelpToolVersion()
        {
            return GetFileVersion(() => ProgramsInfo.HelperToolFullName);
        }

        /// <summary>The file's version, or "NA" when it isn't installed (or its path can't be had, as under Mono).</summary>
        private static string GetFileVersion(Func<string> path)
        {
            try
            {
                string file = path();
                return File.Exists(file) ? FileVersionInfo.GetVersionInfo(file).FileVersion ?? Unknown : Unknown;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("TorritixApplicationInfoHelper: " + ex.Message);
                return Unknown;
            }
        }
    }
}
