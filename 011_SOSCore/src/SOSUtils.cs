/*
 * Decides the boot mode once in the static constructor and uses it to choose folders and status
 * file paths, to supply Wi-Fi settings, and to start or stop the SOSExplorer process. The
 * constructor sets LocalSOS outside the SOS environment on non-release builds, or when the
 * executable's root differs from the System root. It sets ExternalSOS when a source drive exists
 * and CloudSOS otherwise. Only in CloudSOS does it read the BcInfo firmware variable and parse it
 * with BCTranslator.parseBcInfo into a table kept for the life of the process. GetBCNetworkInfo
 * extracts a BCNetwork from that table, and ConvertNetwork maps that result, including null, to a
 * WifiNetwork.
 */
using DorviNor;
using SoltaDor;
using diskmgmt;
using Microsoft.WMI.Storage;
using Mailbox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using utilities;
using OSUtilities = utilities.OSUtilities;
using CryptoUtilities;
using System.Security;


namespace SOSCore
{
    /// <summary>
    /// SOS boot mode
    /// </summary>
    public enum SOSBootMode
    {
        /// <summary>
        /// CloudSOS: executable on the System root with no source drive; it is also the enum's
        /// default value, though the field below starts as LocalSOS.
        /// </summary>
        CloudSOS,
        /// <summary>
        /// LocalSOS: executable outside the System root, or a run outside the SOS environment on a
        /// non-release build.
        /// </summary>
        LocalSOS,
        /// <summary>
        /// ExternalSOS: executable on the System root with a source drive reported.
        /// </summary>
        ExternalSOS
    }

    /// <summary>
    /// collect common functions and variabes for SOSExplorer, SOSLauncher and winpeshl
    /// </summary>
    public class SOSUtils
    {
        // read bcinfo from uefi
        static Dictionary<string, string> _bcTab = null;

        /// <summary>
        /// Used both to build the executable file name and to find running instances to kill.
        /// </summary>
        private const string ProcessName = "SOSExplorer";

        private static SOSBootMode _bootMode = SOSBootMode.LocalSOS;

        /// <summary>
        /// EFI BcInfo variable name and guid
        /// </summary>
        private const string EFI_BCInfoName = "BcInfo";
        /// <summary>
        /// Passed with the name BcInfo to ReadUEFIVariable to identify the variable.
        /// </summary>
        private const string EFI_BCInfoGuid = "{65cbd9d9-ab77-4a61-b288-2763405d588a}";
        /// <summary>
        /// Size limit handed to ReadUEFIVariable for the variable's data.
        /// </summary>
        private const int BCInfoMaxLength = 2048;
        /// <summary>
        /// Static constructor
        /// </summary>
        static SOSUtils()
        {
            var root = Path.GetPathRoot(Assembly.GetEntryAssembly().Location);

            var sysRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

            // A run outside the SOS environment on a non-release build becomes LocalSOS without
            // any drive checks; SOSSession's own detection has no such check.
            if (!utilities.Utils.IsSOSEnvironment() && !utilities.Utils.IsReleaseBuild())
            {
                _bootMode = SOSBootMode.LocalSOS;
            }else if (String.Compare(root, sysRoot, true) != 0)
            {
                // not boot from sysRoot, local boot
                _bootMode = SOSBootMode.LocalSOS;
            }
            else
            {
                var S = PartitionInfoMng.GetSourceDrive();

                if (!String.IsNullOrEmpty(S))
                {
                    // external boot
                    _bootMode = SOSBootMode.ExternalSOS;
                }
                else
                {
                    // cloud boot
                    _bootMode = SOSBootMode.CloudSOS;
                }
            }

            LogWrapper.Logger.Info("Boot mode: " + _bootMode.ToString());

            if (_bootMode == SOSBootMode.CloudSOS)
            {
                try
                {
                    // retrieve uefi variables only for cloud sos
                    byte[] data = null;
                    // A positive return is taken as a successful read, and zero or less leaves
                    // _bcTab null. parseBcInfo can throw on bad Base64, which the catch below
                    // logs, again leaving _bcTab null; an empty read also gives a null table.
                    if (OSUtilities.ReadUEFIVariable(EFI_BCInfoName, EFI_BCInfoGuid, BCInfoMaxLength, ref data) > 0)
                    {
                        _bcTab = BCTranslator.parseBcInfo(data);
                    }
                    else
                    {
                        LogWrapper.Logger.Warn(String.Format("Cannot read bcinfo"));
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error("Failed to fetch EFI BcInfo entries : " + ex.ToString());
                }
            }
        }

        public static SOSBootMode SOSBootMode { get { return _bootMode; } }

        /// <summary>
        /// Get the drive letter of work folder
        /// </summary>
        /// <returns>drive letter of work folder</returns>
        public static string GetWorkFolder()
        {
            var workLetter = string.Empty;
            // Reading SOSSession here runs its static constructor, with its WMI and drive scans,
            // if nothing has touched that class yet.
            switch (SOSBootMode)
            {
                case SOSBootMode.ExternalSOS:
                    if (SOSSession.IsBootDriveReadOnly)
                    {
                        // boot from external CD drive
                        workLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    }
                    else
                    {
                        // boot from external usb drive
                        workLetter = PartitionInfoMng.SOSExternalBootDrive;
                    }
                    break;
                case SOSBootMode.LocalSOS:
                    //get work frolder from mounted drive letters on local machine
                    workLetter = PartitionInfoMng.GetMountedDriveRoot(PartitionType.TorritixSupport);
                    break;
                case SOSBootMode.CloudSOS:
                default:
                    workLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    break;
            }
            return workLetter;
        }

        /// <summary>
        /// Get the drive letter of base media folder which contains sources
        /// </summary>
        /// <returns>drive letter of base media folder</returns>
        public static string GetBaseFolder()
        {
            var workLetter = string.Empty;
            // Only LocalSOS reads from the mounted support partition; every other mode, including
            // ExternalSOS, uses the System root.
            switch (SOSBootMode)
            {
                case SOSBootMode.LocalSOS:
                    workLetter = PartitionInfoMng.GetMountedDriveRoot(PartitionType.TorritixSupport);
                    break;
                case SOSBootMode.CloudSOS:
                case SOSBootMode.ExternalSOS:
                default:
                    workLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    break;
            }
            return workLetter;
        }


        /// <summary>
        /// Get the LastLog Status file for additional Safty Check.
        /// </summary>
        /// <returns>path to the last posted status file, null if not available</returns>
        public static string getAdditionLastStatFile()
        {
            // ExternalSOS gives "<drive>\logs\Last_Posted.xml", e.g. "E:\" gives
            // "E:\logs\Last_Posted.xml". LocalSOS always gives null. CloudSOS needs both a mounted
            // OS partition and a main OS partition letter, and otherwise gives null.
            switch (SOSBootMode)
            {
                case SOSBootMode.ExternalSOS:
                    if (!string.IsNullOrEmpty(PartitionInfoMng.SOSExternalBootDrive)) {   

                        return Path.Combine(PartitionInfoMng.SOSExternalBootDrive, @"logs\Last_Posted.xml");                       
                    }
                     else
                    return null;
                case SOSBootMode.LocalSOS:
                      return null;
                case SOSBootMode.CloudSOS:
                default:
                    {
                        
                        if (!string.IsNullOrEmpty(PartitionInfoMng.GetMountedDriveRoot(PartitionType.OS)))
                        {
                            var mainOSPartition = OSUtilities.GetMainOSPartitionLetter();

                            if (!string.IsNullOrEmpty(mainOSPartition))
                            {
                                return Path.Combine(mainOSPartition, ProgramsInfo.CloudSOSFolderPath, @"logs\Last_Posted.xml");
                            }
                        }
                    }
                    return null;


            }
        }

        /// <summary>
        /// Get WiFi Network info from EFI table
        /// </summary>
        /// <returns>WiFi network info</returns>
        public static BCNetwork GetBCNetworkInfo()
        {
            if (_bcTab == null)
            {
                return null;
            }

            return BCTranslator.extractNetwork(_bcTab);
        }

        /// <summary>
        /// Convert BCNetwork into Network
        /// </summary>
        /// <param name="bcnw"></param>
        /// <returns></returns>
        public static WifiNetwork ConvertNetwork(BCNetwork bcnw)
        {
            if (bcnw == null)
            {
                return null;
            }

            // WPA2PSK is the fallback for an empty or unknown type. Matches are whole-word and
            // ignore case, so "wpa" gives WPAPSK but "WPA2" falls back to WPA2PSK. The
            // SecureString passphrase is turned back into a plain string for the WifiNetwork.
            WifiSecurity secu = WifiSecurity.WPA2PSK;
            string type= bcnw.Type;
            if (!string.IsNullOrEmpty(type))
            {
                if (String.Compare(type, "OPEN", true) == 0)
                {
                    secu = WifiSecurity.None;
                }else if (String.Compare(type, "WEP", true) == 0)
                {
                    secu = WifiSecurity.WEP;
                }else if (String.Compare(type, "WPA", true) == 0)
                {
                    secu = WifiSecurity.WPAPSK;
                }

            }

            return new WifiNetwork(bcnw.SSID, CryptoUtils.SecureStringToString(bcnw.Passphrase), secu);
        }


        /// <summary>
        /// Open SOSExplorer
        /// </summary>
        /// <param name="URL">URL for SOSExplorer</param>
        /// <param name="left">browser left</param>
        /// <param name="top">browser top</param>
        /// <param name="width">browser width</param>
        /// <param name="height">browser height</param>
        /// <param name="isRightToLeft">test if optino should be right-to-left</param>
        /// <param name="shouldRunAsNonAdmin">indicate process should be run under standard user privilege</param>
        /// <returns>true if success; false otherwise</returns>
        public static bool OpenSOSExplorer(string URL, double left, double top, double width, double height, bool isRightToLeft=false, bool shouldRunAsNonAdmin = false)
        {
            LogWrapper.Logger.Info(String.Format("LaunchSOSExplorer args, URL={0}, left={1}, top={2}, width={3}, height={4}, isRightToLeft={5}, shouldRunAsNonAdmin={6}", URL, left, top, width, height, isRightToLeft, shouldRunAsNonAdmin));

            bool isSOSExplorerOpened = false;

            // The executable is looked for next to this assembly, not next to the entry assembly.
            var file = ProcessName + ".exe";
            string filePath = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, file);
            var cultureName = Thread.CurrentThread.CurrentCulture.Name;
            string cmdArg = string.Empty;
            // Double quotes become %22 so the URL cannot end its quoted argument early; a null URL
            // stays null and formats as an empty string.
            var safeURL = URL?.Replace("\"", "%22");
            // If the launcher check on the path fails, nothing starts and false is returned.
            if (!CustomLauncher.IsCustomApplicationValid(filePath))
            {
                LogWrapper.Logger.Warn(
                    "SetStandardUserLaunchSOSExplorer LaunchSOSExplorer, file " + filePath + " doesn't exist!");
                return isSOSExplorerOpened;
            }

            try
            {
                if (shouldRunAsNonAdmin)
                {
                    // Same argument order as the other branch (left, top, width, height, URL,
                    // right-to-left flag, culture name), but prefixed with the executable path,
                    // since CreateProcessAsUserInWinRE receives only this one string.
                    cmdArg = "{0} \"{1}\" {2} {3} {4} \"{5}\" {6} {7}";
                    cmdArg = string.Format(cmdArg, filePath, left, top, width, height, safeURL, isRightToLeft, cultureName);
                    var userName = SOSContents.SOSLocalUserName;
                    var passWordInBase64 = utilities.Base64Utils.DecodeBase64Data(SOSContents.SOSLocalAccountGUID);
                    // Only the masked user name is written to the log.
                    var maskUserName = utilities.Utils.ObfuscateMsg.ObfuscateUsername(userName);
                    LogWrapper.Logger.Info(String.Format("LaunchSOSExplorer Start CreateProcessAsUserInWinRE call{0},username={1}", file, maskUserName));
                    var ret = AccountUtils.CreateProcessAsUserInWinRE(userName, passWordInBase64, cmdArg);
                    maskUserName = utilities.Utils.ObfuscateMsg.ObfuscateUsername(userName);
                    LogWrapper.Logger.Info(String.Format("LaunchSOSExplorer End CreateProcessAsUserInWinRE call{0},username={1},result={2}", file, maskUserName, ret));
                    if (!ret)
                    {
                        return isSOSExplorerOpened;
                    }
                }
                else
                {
                    cmdArg = "{0} {1} {2} {3} \"{4}\" {5} {6}";
                    cmdArg = string.Format(cmdArg, left, top, width, height, safeURL, isRightToLeft, cultureName);
                    // A null process from ProcessHelper.StartProcess counts as failure.
                    var p = ProcessHelper.StartProcess(filePath, cmdArg, null, false, null);
                    if (p == null)
                    {
                        LogWrapper.Logger.Error("Start SOS explorer failed.");
                        return isSOSExplorerOpened;
                    }
                }

                // Reached only when the chosen launch call reported success.
                isSOSExplorerOpened = true;
            }
            catch (Exception ex)
            {
                // Exceptions from either launch path are logged and yield false.
                LogWrapper.Logger.Error("CreateProcessAsUserInWinRE failed: " + ex?.ToString() + ex.StackTrace);
            }

            return isSOSExplorerOpened;
        }

        /// <summary>
        /// close SOSExplorer if present
        /// </summary>
        public static void CloseSOSExplorer()
        {
            try
            {
                // Every process with this name is targeted. An exception from GetProcessesByName
                // or any Kill call ends the loop and is only logged, so later processes in the
                // array are not attempted.
                var procArr = Process.GetProcessesByName(ProcessName);
                foreach (var p in procArr)
                {
                    p.Kill();
                }
            }catch(Exception ex)
            {
            LogWrapper.Logger.Error("CloseSOSExplorer error:" + ex?.ToString());
            }
        }
    }
}
