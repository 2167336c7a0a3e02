/*
 * Chains the XML stores kept under one download folder. Build writes the deploy config, then the
 * SOS action data inside the SOS base folder, then the backend manifests, and runs each step only
 * if the one before it succeeded. Parse reads them back in the same order, using the SOS base
 * folder from the deploy config to find the SOS action data, and stores the results in the
 * DUPluginParameters passed by reference.
 */
using System.Collections.Generic;
using utilities;
using xmlhelper.Win;
using LogWrapper;
using SUF = utilities.Utils;


namespace xmlhelper
{
    //部署
    public class Deployment
    {
        //备份 下载相关信息到 XML
        public static bool Build(string downloadBasePath, string sosRelativeBaseFolderDownload, string soswimRelativeBaseFolderDownload, string winrewimRelativeBaseFolderDownload, List<InstallerInfo> windowsInstallers, List<SOSCopyItem> sosCopies, List<DeleteNodeInfo> delNodes, List<RegistryChangeInfo> regChangeNodes, int SOSCopyEstimatedSeconds = 30, int SOSWimCopyEstimatedSeconds = 37, int WinReWimCopyEstimatedSeconds = 32, bool isPrevious = false)
        {
            bool bIsSuccessfull = DeployConfig.Build(downloadBasePath, sosRelativeBaseFolderDownload, soswimRelativeBaseFolderDownload, winrewimRelativeBaseFolderDownload, windowsInstallers, SOSCopyEstimatedSeconds, SOSWimCopyEstimatedSeconds, WinReWimCopyEstimatedSeconds);

            // The caller's relative SOS folder is the same value DeployConfig.Build stores, so
            // Parse can rebuild this path from the saved file.
            string sosDownloadBaseFolder = SUF.UnifyFileFullName(downloadBasePath + SUF.PATH_SEPARATOR_WINDOWS_STRING + sosRelativeBaseFolderDownload);
            if (bIsSuccessfull)
            {
                bIsSuccessfull = SOSAction.Build(sosDownloadBaseFolder, sosCopies, delNodes, regChangeNodes);
                if (bIsSuccessfull)
                {
                    bIsSuccessfull = BackendManifestsCopy.Build(downloadBasePath, isPrevious);
                }
            }

            LogWrapper.Logger.Info("Deployment.Build isSuccessful:" + bIsSuccessfull);
            return bIsSuccessfull;
        }


        public static bool Parse(ref DUPluginParameters dupparas)
        {
            bool bIsSuccessfull = false;
            string sos_base_folder;
            string soswim_base_folder;
            string winrewim_base_folder;
            List<InstallerInfo> windowsInstallers = null;
            List<SOSCopyItem> sosCopies = null;
            List<DeleteNodeInfo> delNodes = null;
            List<RegistryChangeInfo> regNodes = null;
            Dictionary<PartitionType, List<BackendFileInfo>> backendfiles = null;

            int SOSCopyEstimatedSeconds = 0;
            int SOSWimCopyEstimatedSeconds = 0;
            int WinReWimCopyEstimatedSeconds = 0;

            // This result is overwritten with true just below, so the returned value comes only
            // from BackendManifestsCopy.Parse. The out values are copied in regardless, so folders
            // may be null and times may be DeployConfig's defaults.
            bIsSuccessfull = DeployConfig.Parse(dupparas.DownloadDir, out sos_base_folder, out soswim_base_folder, out winrewim_base_folder, out windowsInstallers, out SOSCopyEstimatedSeconds, out SOSWimCopyEstimatedSeconds, out WinReWimCopyEstimatedSeconds);
            dupparas.Sos_base_folder = sos_base_folder;
            dupparas.Soswim_base_folder = soswim_base_folder;
            dupparas.Winre_base_folder = winrewim_base_folder;
            dupparas.WindowsInstallers = windowsInstallers;
            dupparas.SOSCopyEstimatedSeconds = SOSCopyEstimatedSeconds;
            dupparas.SoswimCopyEstimatedSeconds = SOSWimCopyEstimatedSeconds;
            dupparas.WinrewimCopyEstimatedSeconds = WinReWimCopyEstimatedSeconds;

            // SOS action data is read only when a SOS base folder was recorded; otherwise Copies,
            // DelNodes and RegistryChanges are set to null.
            if (!string.IsNullOrWhiteSpace(dupparas.Sos_base_folder))
            {
                string sosDownloadBaseFolder = SUF.UnifyFileFullName(dupparas.DownloadDir + SUF.PATH_SEPARATOR_WINDOWS_STRING + dupparas.Sos_base_folder);
                SOSAction.Parse(sosDownloadBaseFolder, out sosCopies, out delNodes, out regNodes);
                bIsSuccessfull = true;
            }
            else
            {
                bIsSuccessfull = true;
            }

            bIsSuccessfull &= BackendManifestsCopy.Parse(dupparas.DownloadDir, out backendfiles);
            // The manifest hash is computed from the download folder whether or not the manifest
            // parse succeeded.
            BackendManifestsCopy.CalManifestHashString(dupparas.DownloadDir);
            

            LogWrapper.Logger.Info("Deployment.Parse isSuccessful:" + bIsSuccessfull);

            // These lists are assigned together after logging, so a null from any skipped step is
            // carried through unchanged.
            dupparas.Copies = sosCopies;
            dupparas.DelNodes = delNodes;
            dupparas.RegistryChanges = regNodes;
            dupparas.PartitionFiles = backendfiles;

            return bIsSuccessfull;
        }
    }
}
