using System;
using System.IO;
using utilities;
using SoltaDor;

namespace OSRIUtils
{
    /// <summary>
    /// Singleton class used to parse SysInfo Manifest files and return SysInfo manifest instance.
    /// </summary>
    public class OSRISysInfoManifestParser : Singleton<OSRISysInfoManifestParser>
    {
        #region const and readonly
        private const string SYSTEM_INFO_XML_FILE_NAME = "systeminfo.xml";

        #region For external SOS mode
        private const string SYSTEM_INFO_PATH_IN_USB = @"OSRI\Config\systeminfo.xml";
        #endregion For external SOS mode

        #endregion const and readonly

        #region Public Methods
        /// <summary>
        /// Looks only at USB or SD volumes with an EFI boot loader, because legacy checking stays
        /// off. Returns an empty string when no such volume is found.
        /// </summary>
        public static string GetOSRISysInfoPathFromPluggedInDisk()
        {

            string rootPath = string.Empty;

            if (OSRIUtilities.GetBootableDriveName(out rootPath))
            {
                return Path.Combine(rootPath, SYSTEM_INFO_PATH_IN_USB);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the OSRI system info file from the deployment drive.
        /// </summary>
        /// <returns>Returns the deserialized system info, or null if the file cannot be found.</returns>
        public OSRISysInfo GetOSRISystemInfo()
        {
            string sysInfoPath = string.Empty;
            // Returns null both when no deployment drive is known and when the file is missing, so
            // callers cannot tell these cases apart.
            if (!GetSysInfoPath(out sysInfoPath))
            {
                return null;
            }

            if (File.Exists(sysInfoPath))
            {
                return ManifestUtil.Deserialize<OSRISysInfo>(sysInfoPath);
            }
            else
            {
                LogWrapper.Logger.Error("SystemInfoXMLFile not exists");
                return null;
            }
        }

        public static bool GetSysInfoPath(out string sysinfoPath)
        {
            OSRIPartitionWrapper osriPartitionWrapper = new OSRIPartitionWrapper();

            string osriDeploymentDrive = PartitionInfoMng.GetSourceDrive();
            // An empty source drive is treated as not booted from external media. The out path is
            // set to empty and false is returned.
            if (string.IsNullOrEmpty(osriDeploymentDrive))
            {
                LogWrapper.Logger.Info("Boot mode is not ExternalSOS");
                sysinfoPath = string.Empty;
                return false;
            }

            // A drive of 'E:\' gives 'E:\OSRI\Config\systeminfo.xml'.
            sysinfoPath = Path.Combine(osriDeploymentDrive, SYSTEM_INFO_PATH_IN_USB);
            LogWrapper.Logger.Debug("SystemInfoXMLFile: " + sysinfoPath);

            return true;
        }

        /// <summary>
        /// It's called in OSRI launching phase to record the information of platofrm on which the OSRI is launched.
        /// </summary>
        /// <returns>the result of the operation of recording the platform.</returns>
        /// <remarks>The information will be updated into USB system info file which is used for OSRI USB key verification.</remarks>
        public bool UpdateOsSysInfoFile(string plaftormID = null)
        {
            string sysInfoPath = string.Empty;
            if(!GetSysInfoPath(out sysInfoPath) || string.IsNullOrWhiteSpace(sysInfoPath))
            {
                LogWrapper.Logger.Error("Cannot save OS system info due to there is no target file.");
                return false;
            }

            // Any exception, including one from the platform id lookup, is logged and reported as
            // false.
            try
            {
                if(plaftormID == null)
                {
                    //Get bios id of the platform on which the image is being laid down, it must be got when OSRI is launched, otherwise it's unable to get platform bios id from running OS/or iDRAC.
                    plaftormID = SystemInfo.GetPlatformID();
                }

                // Reads the existing file before adding the platform, so earlier entries are kept.
                // When nothing is read, a fresh OSRISysInfo holds only this platform id.
                OSRISysInfo osInfo = GetOSRISystemInfo();
                if(osInfo == null)
                {
                    osInfo = new OSRISysInfo();
                }
                osInfo.RegisterSupportForPlatform(plaftormID);
                return osInfo.SaveToFile(sysInfoPath);
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to save OSRI system info file, error: {0}", ex));
                return false;
            }
        }
        #endregion
    }
}
