using System;
using utilities;

namespace WinIso2Usb.Utils
{
    /// <summary>
    /// The debug server settings (AppServerWindow), kept in the tool's registry key. They apply only in a build
    /// other than Release, when the setting Enable is 1.
    /// </summary>
    public class EApiConfiguration : Singleton<EApiConfiguration>
    {
        public EApiConfiguration()
        {
            IsDebug = !utilities.Utils.IsReleaseBuild() && RegistryHelper.GetServerURLEnabled();
            UseFullEAPI = RegistryHelper.GetUseFullEAPIFlag();
            ServerUrl = RegistryHelper.GetServerURL();
            IsStaging = RegistryHelper.GetStagingFlag();
            StagingVerison = RegistryHelper.GetStagingVersion();
            LocalUSBKeyPath = RegistryHelper.GetLocalUSBKEYPath();
        }

        public bool IsDebug { get; set; }

        /// <summary>Take the Excalibur content lists from the support API (else from the OSRI manifest).</summary>
        public bool UseFullEAPI { get; set; }

        public string ServerUrl { get; set; }

        public bool IsStaging { get; set; }

        public string StagingVerison { get; set; }

        /// <summary>A local USB-key zip used in place of the downloaded Service OS (not in Release builds).</summary>
        public string LocalUSBKeyPath { get; set; }

        /// <summary>Stores the settings; false when the registry can't be written.</summary>
        public bool SaveRegistry()
        {
            try
            {
                RegistryHelper.SaveSetting("ServerUrl", ServerUrl ?? string.Empty);
                RegistryHelper.SaveSetting("UseFullEAPI", UseFullEAPI ? 1 : 0);
                RegistryHelper.SaveSetting("IsStaging", IsStaging ? 1 : 0);
                RegistryHelper.SaveSetting("StagingVerison", StagingVerison ?? string.Empty);
                RegistryHelper.SaveSetting("LocalUSBKeyPath", LocalUSBKeyPath ?? string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("EApiConfiguration.SaveRegistry failed: " + ex.Message);
                return false;
            }
        }
    }
}
