/*
 * Writes and reads deploy_config.xml in a download folder. The file records three relative base
 * folders, three estimated copy times in seconds, and a list of installers. Build puts those six
 * values in an sos element next to the element made by InstallerInfoWrapper.Build, then saves the
 * file. Parse loads the same file, reads the values back with the same tag constants, and passes
 * the root to InstallerInfoWrapper.Parse. The two methods share no state except the file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LogWrapper;

using SUF = utilities.Utils;
using xmlhelper.Win;

namespace xmlhelper
{
    //部署配置
    public class DeployConfig
    {
        private const string FileName = "deploy_config.xml";
        /// <summary>
        /// These tags fix the file layout: root holds sos (three estimated-seconds elements and
        /// three base-folder elements) and windows_installers. Build and Parse must use the same
        /// constants, or saved files will no longer read back.
        /// </summary>
        private const string NodeTag_root = "root";
        private const string NodeTag_sos = "sos";
        private const string NodeTag_sos_estimated_seconds = "estimated_seconds";
        private const string NodeTag_soswim_estimated_seconds = "soswim_estimated_seconds";
        private const string NodeTag_winrewim_estimated_seconds = "winrewim_estimated_seconds";


        private const string NodeTag_sos_base_folder = "sos_base_folder";
        private const string NodeTag_soswim_base_folder = "soswim_base_folder";
        private const string NodeTag_winrewim_basef_folder = "winrewim_base_folder";
        private const string NodeTag_windows_installers = "windows_installers";
        private const string NodeTag_windows_installer = "installer";

        #region 下载文件使用
        //备份 下载的SOS软件信息到XML
        public static bool Build(string downloadBasePath, string sosRelativeBaseFolderDownload, string soswimRelativeBaseFolder, string winrewimRelativeBaseFolderDownload, List<InstallerInfo> windowsInstallers, int SOSCopyEstimatedSeconds, int SOSWimCopyEstimatedSeconds, int WinreWimCopyEstimatedSeconds)
        {
            bool bIsSuccessfull = false;
            DirectoryInfo directoryInfo = new DirectoryInfo(downloadBasePath);
            if (directoryInfo != null && directoryInfo.Exists)
            {
                XElement installersNode;
                // The installers element is built before the root so it can be appended as root's
                // second child, after sos.
                bIsSuccessfull = InstallerInfoWrapper.Build(windowsInstallers,out installersNode);

                XElement rootNode = new XElement(NodeTag_root,
                    new XElement(NodeTag_sos, new XElement(NodeTag_sos_estimated_seconds, SOSCopyEstimatedSeconds), new XElement(NodeTag_soswim_estimated_seconds, SOSWimCopyEstimatedSeconds), new XElement(NodeTag_winrewim_estimated_seconds, WinreWimCopyEstimatedSeconds), new XElement(NodeTag_sos_base_folder, sosRelativeBaseFolderDownload), new XElement(NodeTag_soswim_base_folder, soswimRelativeBaseFolder), new XElement(NodeTag_winrewim_basef_folder, winrewimRelativeBaseFolderDownload))
                    , installersNode);
                XDocument doc = new XDocument();
                doc.Add(rootNode);
                string filePath = SUF.UnifyFileFullName(downloadBasePath + "\\" + FileName);

                try
                {
                    // Save replaces any file already at that path, and an exception is logged
                    // instead of being thrown to the caller.
                    doc.Save(filePath);
                    bIsSuccessfull = true;
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Fatal("doc.Save exception:" + ex);
                }

            }
            else
            {
                LogWrapper.Logger.Fatal("Coding miss");
            }

            LogWrapper.Logger.Info("DeployConfig.Build isSuccessful:" + bIsSuccessfull);
            return bIsSuccessfull;
        }
        #endregion

        #region 根据XML解析出关键的 SOS软件DVD准备相关信息
        /// <summary>
        /// Out values start as null folders, a null installer list and default seconds. Each is
        /// replaced only when its element is found and, for numbers, parses as an int. The result
        /// is true if any base-folder element exists or windows_installers is found. A missing file
        /// returns false with every out value at its default.
        /// </summary>
        public static bool Parse(string downloadBasePath, out string sos_base_folder, out string soswim_base_folder, out string winrewim_base_folder, out List<InstallerInfo> windowsInstallers,out int SOSCopyEstimatedSeconds, out int SOSwimCopyEstimatedSeconds, out int WinReCopyEstimatedSeconds)
        {
            bool bIsSuccessfull = false;
            sos_base_folder  = null;
            soswim_base_folder = null;
            winrewim_base_folder = null;
            windowsInstallers = null;
            SOSCopyEstimatedSeconds = 8;
            SOSwimCopyEstimatedSeconds = 37;
            WinReCopyEstimatedSeconds = 32;

            string deploy_config_file_full_path = SUF.UnifyFileFullName(downloadBasePath + "\\" + FileName);
            if (!File.Exists(deploy_config_file_full_path))
            {
                LogWrapper.Logger.Error("DeployConfig isn't found:" + deploy_config_file_full_path);
            }
            else
            {
                XElement rootNode = XDocument.Load(deploy_config_file_full_path).Root;
                XElement sosNode = rootNode.Element(NodeTag_sos);

                if (sosNode == null)
                {
                    LogWrapper.Logger.Warn("DeployConfig SOS node doesn't exist");
                }
                else
                {
                    try
                    {
                        // Element returns null for an absent tag, and reading Value on it then
                        // throws, so the catch stops reading at the first missing tag. For
                        // example, if estimated_seconds holds 12 and soswim_estimated_seconds is
                        // absent, the SOS time becomes 12 and the other two stay 37 and 32.
                        // Non-integer text keeps that value's default.
                        int estimatedTime;
                        if (int.TryParse(sosNode.Element(NodeTag_sos_estimated_seconds).Value, out estimatedTime))
                        {
                            SOSCopyEstimatedSeconds = estimatedTime;
                        }
                        if (int.TryParse(sosNode.Element(NodeTag_soswim_estimated_seconds).Value, out estimatedTime))
                        {
                            SOSwimCopyEstimatedSeconds = estimatedTime;
                        }
                        if (int.TryParse(sosNode.Element(NodeTag_winrewim_estimated_seconds).Value, out estimatedTime))
                        {
                            WinReCopyEstimatedSeconds = estimatedTime;
                        }
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Warn("DeployConfig NodeTag_sos_estimated_seconds node doesn't exist");
                    }

                    // The three lookups are combined with OR, so finding any one base folder
                    // counts as success, and absent folders stay null.
                    bIsSuccessfull = GetBaseFolder(ref sosNode, NodeTag_sos_base_folder, out sos_base_folder);
                    bIsSuccessfull |= GetBaseFolder(ref sosNode, NodeTag_soswim_base_folder, out soswim_base_folder);
                    bIsSuccessfull |= GetBaseFolder(ref sosNode, NodeTag_winrewim_basef_folder, out winrewim_base_folder);
                }
                // Installers are read from the root even when sos is absent, and finding
                // windows_installers alone is enough for Parse to return true.
                bIsSuccessfull |=xmlhelper.InstallerInfoWrapper.Parse(rootNode, out windowsInstallers);
            }

            LogWrapper.Logger.Info("DeployConfig.Parse isSuccessful:" + bIsSuccessfull);
            return bIsSuccessfull;
        }

        /// <summary>
        /// Copies the text of the named child of sosNode into strBaseFolder and returns true
        /// whenever that child exists, even when its text is empty. Otherwise it logs an error and
        /// leaves strBaseFolder null.
        /// </summary>
        private static bool GetBaseFolder(ref XElement sosNode, string strNodeAttributeName, out string strBaseFolder)
        {
            bool bIsSuccessfull = false;
            strBaseFolder = null;
            XElement baseFolderNode = sosNode.Element(strNodeAttributeName);
            if (baseFolderNode != null)
            {
                LogWrapper.Logger.FatalIf(!string.IsNullOrWhiteSpace(baseFolderNode.Value), "BaseFolderNode.Value is empty!");
                strBaseFolder = baseFolderNode.Value;
                bIsSuccessfull = true;
            }
            else
            {
                LogWrapper.Logger.Error("DeployConfig SOS base folder doesn't exit in XML!");
            }

            return bIsSuccessfull;
        }
        #endregion

    }


}
