using System;
using System.IO;

namespace utilities
{
    /// <summary>BIOS settings changed through the platform configuration tool (platformconfig64.exe).</summary>
    public static class BiosUtils
    {
        public enum ManipulationType
        {
            eSetBootMode,
            eDisableLegacyRom,
            eEnableSecureBoot
        }

        /// <summary>
        /// Runs the tool to boot in UEFI mode, turn the legacy option ROMs off or turn Secure Boot on. Its exit code:
        /// 0 on success; -1 when the tool is missing or can't run.
        /// </summary>
        public static int ConfigureBIOSSettings(string toolPath, ManipulationType type)
        {
            string argument = type == ManipulationType.eSetBootMode ? "--BootMode=Uefi"
                : type == ManipulationType.eDisableLegacyRom ? "--LegacyOrom=Disabled" : "--SecureBoot=Enabled";
            if (!File.Exists(toolPath))
            {
                LogWrapper.Logger.Error("ConfigureBIOSSettings: no tool at " + toolPath);
                return -1;
            }
            try
            {
                return ProcessHelper.LaunchApp(toolPath, argument, 60);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("ConfigureBIOSSettings " + argument + " failed: " + ex.Message);
                return -1;
            }
        }
    }
}
