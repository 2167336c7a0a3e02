/*
 * Turns the deployment manifest under a download root into install entries and wraps the result
 * files that installers and the deployer read and write. GetDeployInfo parses the manifest into
 * DUPluginParameters and groups the backend file lists by partition. For each copy item it then
 * finds the backend file with the same target path and builds an InstallEntry in one of three
 * arrays: normal partition files, SOSWIM files or WINREWIM files. The other methods create a fresh
 * result wrapper per call to clean, parse or build install and deploy results. A null download
 * root is accepted; GetDeployInfo, BuildDeployResult and AreWindowsFilesSignatureMatched then skip
 * their work.
 */
using System;
using System.Collections.Generic;
using System.IO;

using static PrisaRix.sosinstaller;
using xmlhelper;
using static xmlhelper.Local;
using xmlhelper.Win;
using utilities;
using xmlhelper.Result;

namespace Deployer
{
    class XMLWrapper
    {
        /// <summary>
        /// The root may be null; it is the base for every manifest, source and result path below.
        /// </summary>
        public XMLWrapper(string downloadRootPath)
        {
            this._downloadRootPath = downloadRootPath;
            LogWrapper.Logger.Info("downloadRootPath: "+ downloadRootPath);
        }

        /// <summary>
        /// Every out value gets a default first, so an early return leaves null lists, empty arrays
        /// and default timings. Returns true with only those defaults when there is no root.
        /// Returns false when the manifest yields no partition files or a copy item has no matching
        /// backend file. Otherwise returns the result of Deployment.Parse, so a failed parse can
        /// still come back with filled entries.
        /// </summary>
        public bool GetDeployInfo(out List<InstallerInfo> windowsInstallers,
                                out List<BackendFileInfo> windowsFiles,
                                out InstallEntry[] install_entries,
                                out InstallEntry[] soswim_entries,
                                out InstallEntry[] winrewim_entries,
                                out Dictionary<PartitionType, List<BackendFileInfo>> partitionFiles,
                                out List<DeleteNodeInfo> delNodes,
                                out List<RegistryChangeInfo> registryChanges,
                                out string strSosWimContainer,
                                out string strWinreWimContainer,
                                out int SOSCopyEstimatedSeconds,
                                out int SOSWIMcopyEstimatedSeconds,
                                out int WINREWIMcopyEstimatedSeconds)
        {
            LogWrapper.Logger.Info("XMLWrapper.GetDeployInfo Enter");
            windowsInstallers = null;
            windowsFiles = null;
            strSosWimContainer = null;
            strWinreWimContainer = null;
            install_entries = new InstallEntry[0];
            soswim_entries = new InstallEntry[0];
            winrewim_entries = new InstallEntry[0];
            delNodes = null;
            registryChanges = null;
            //default timing
            SOSCopyEstimatedSeconds = 8;
            // These defaults remain only when there is no root; once parsing runs, all three
            // estimates come from pdp, even if the parse failed.
            SOSWIMcopyEstimatedSeconds = 37;
            WINREWIMcopyEstimatedSeconds = 32;
            partitionFiles = null;
            if (null == this._downloadRootPath)
            {
                LogWrapper.Logger.Warn("XMLWrapper.GetDeployInfo _downloadRootPath is null!");
                return true;
            }

            DUPluginParameters pdp = new DUPluginParameters(this._downloadRootPath);

            // Parse fills pdp in place; its fields are copied out below whether or not it
            // succeeded, and ret is carried through to the final return.
            bool ret = xmlhelper.Deployment.Parse(ref pdp);
            windowsInstallers = pdp.WindowsInstallers;
            delNodes = pdp.DelNodes;
            registryChanges = pdp.RegistryChanges;

            partitionFiles = pdp.PartitionFiles;
            SOSCopyEstimatedSeconds = pdp.SOSCopyEstimatedSeconds;
            SOSWIMcopyEstimatedSeconds = pdp.SoswimCopyEstimatedSeconds;
            WINREWIMcopyEstimatedSeconds = pdp.WinrewimCopyEstimatedSeconds;

            LogWrapper.Logger.ErrorIf(ret, "XMLWrapper.GetDeployInfo Fail to Deployment.Parse");
            LogWrapper.Logger.ErrorIf(ret, "DUPluginParameters instance:" + pdp.ToString());

            // Without partition files nothing can be matched, so the method stops with false;
            // windowsFiles stays null here, while the outputs already copied from pdp are kept.
            if (null == partitionFiles || 0 >= partitionFiles.Count)
            {
                LogWrapper.Logger.Error("XMLWrapper.GetDeployInfo List of partitionFiles is empty");
                return false;
            }

            //get Windows's fileinfo
            if (partitionFiles.ContainsKey(PartitionType.Windows))
            {
                windowsFiles = partitionFiles[PartitionType.Windows];
                LogWrapper.Logger.FatalIf((null != windowsFiles),
                    "XMLWrapper.GetDeployInfo null != windowsFiles");
            }
            else
            {
                LogWrapper.Logger.Warn("No files for Windows in backend manifest");
                windowsFiles = new List<BackendFileInfo>();
            }

            // No copy items means nothing to install: the entry arrays stay empty and the parse
            // result is returned.
            if (null == pdp.Copies || 0 >= pdp.Copies.Count)
            {
                LogWrapper.Logger.Warn("No SOSCopyItems");
                return ret;
            }

            // These three counts size the entry arrays, but the loop below routes items by
            // TargetPartition and Container instead of by these predicates. Each item must land in
            // the bucket it was counted in; otherwise an index runs past the array end and throws
            // IndexOutOfRangeException.
            int size4sos = pdp.Copies.FindAll(delegate(SOSCopyItem item) { return item.IsNonWimUpdate(); }).Count;
            int size4soswin = pdp.Copies.FindAll(delegate(SOSCopyItem item) { return item.IsSosWimUpdate(); }).Count;
            int size4rewin = pdp.Copies.FindAll(delegate(SOSCopyItem item) { return item.IsWreWimUpdate(); }).Count;
            LogWrapper.Logger.Info("sos count:" + size4sos.ToString());
            LogWrapper.Logger.Info("soswin count:" + size4soswin.ToString());
            LogWrapper.Logger.Info("rewin count:" + size4rewin.ToString());

            install_entries = new InstallEntry[size4sos];
            soswim_entries = new InstallEntry[size4soswin];
            winrewim_entries = new InstallEntry[size4rewin];

            int iSos = 0;
            int iSosWin = 0;
            int iRewin = 0;
            BackendFileInfo foundBF = null;

            // Normal entries resolve their source under the SOS base folder, while both SOSWIM and
            // WINREWIM entries resolve under the SOSWIM base; each base is the root, a Windows
            // separator and the manifest's folder, unified.
            string sos_fullpath = Utils.UnifyFileFullName(this._downloadRootPath + Utils.PATH_SEPARATOR_WINDOWS_STRING + pdp.Sos_base_folder);
            string soswim_fullpath = Utils.UnifyFileFullName(this._downloadRootPath + Utils.PATH_SEPARATOR_WINDOWS_STRING + pdp.Soswim_base_folder);

            List<BackendFileInfo> dePartition;
            List<BackendFileInfo> espPartition;
            List<BackendFileInfo> soswimPartition;
            List<BackendFileInfo> rewimPartition;
            List<BackendFileInfo> mainosPartition;
            // Each partition missing from the manifest becomes an empty list, so the lookups below
            // just find nothing instead of failing on a missing key.
            if (partitionFiles.ContainsKey(PartitionType.TorritixSupport))
            {
                dePartition = partitionFiles[PartitionType.TorritixSupport];
            }
            else
            {
                LogWrapper.Logger.Warn("No files for TorritixSupport in backend manifest");
                dePartition = new List<BackendFileInfo>();
            }

            if (partitionFiles.ContainsKey(PartitionType.ESP))
            {
                espPartition = partitionFiles[PartitionType.ESP];
            }
            else
            {
                LogWrapper.Logger.Warn("No files for ESP in backend manifest");
                espPartition = new List<BackendFileInfo>();
            }

            if (partitionFiles.ContainsKey(PartitionType.SOSWIM))
            {
                soswimPartition = partitionFiles[PartitionType.SOSWIM];
            }
            else
            {
                LogWrapper.Logger.Warn("No files for SOSWIM in backend manifest");
                soswimPartition = new List<BackendFileInfo>();
            }

            if (partitionFiles.ContainsKey(PartitionType.WINREWIM))
            {
                rewimPartition = partitionFiles[PartitionType.WINREWIM];
            }
            else
            {
                LogWrapper.Logger.Warn("No files for WINREWIM in backend manifest");
                rewimPartition = new List<BackendFileInfo>();
            }

            if (partitionFiles.ContainsKey(PartitionType.MainOS))
            {
                mainosPartition = partitionFiles[PartitionType.MainOS];
            }
            else
            {
                LogWrapper.Logger.Warn("No files for MainOSFiles in backend manifest");
                mainosPartition = new List<BackendFileInfo>();
            }

            foreach (SOSCopyItem item in pdp.Copies)
            {
                string targetPath = item.TargetPath;
                if (item.IsDSPUpdate()) // deploy DSP package
                {
                    // DSP and DSPWIM share same folder with BIOS from backend.
                    List<BackendFileInfo> tempFiles = new List<BackendFileInfo>(dePartition);
                    // Searches a copy of the TorritixSupport list with the SOSWIM files appended,
                    // leaving both partition lists unchanged; Find returns the first file whose
                    // target path matches.
                    tempFiles.AddRange(soswimPartition);
                    foundBF = tempFiles.Find(delegate(BackendFileInfo f) {
                        return f.FileInfo.TargetPath.Equals(targetPath);  // both use / as path separator
                    });
                }
                else if (item.IsMainOSUpdate()) // deploy MainOS package
                {
                    List<BackendFileInfo> tempFiles = mainosPartition;
                    foundBF = tempFiles.Find(delegate(BackendFileInfo f) {
                        return f.FileInfo.TargetPath.Equals(targetPath);  // both use / as path separator
                    });
                }
                else if (item.IsWreWimUpdate()) // deploy WINREWIM partition
                {
                    List<BackendFileInfo> tempFiles = rewimPartition;
                    foundBF = tempFiles.Find(delegate(BackendFileInfo f) {
                        return f.FileInfo.TargetPath.Equals(targetPath);  // both use / as path separator
                    });
                }
                else // deploy ESP package
                {
                    // Every item matched by none of the three tests above is looked up in the ESP
                    // list.
                    LogWrapper.Logger.FatalIf("ESP".Equals(item.TargetPartition),
                        "XMLWrapper.GetDeployInfo ESPName(ESP) should be same as TargetPartition:" + item.TargetPartition);

                    List<BackendFileInfo> tempFiles = espPartition;
                    foundBF = tempFiles.Find(delegate(BackendFileInfo f) {
                        return f.FileInfo.TargetPath.Equals(targetPath);  // both use / as path separator
                    });
                }

                LogWrapper.Logger.FatalIf((null != foundBF),
                    "XMLWrapper.GetDeployInfo File not found :" + targetPath);

                // Target paths match only as exact, case-sensitive strings. A found file yields
                // one entry: its MD5 and driver-inject flag come from the backend record, and its
                // target path from the copy item.
                if (null != foundBF)
                {
                    // POR new flow, install to WinRe partition
                    if ("WINREWIM".Equals(item.TargetPartition))
                    {

                        //get container name from target.xml, and save to strWinreWimContainer
                        if (string.IsNullOrEmpty(strWinreWimContainer))
                        {
                            // Only the first non-empty container is kept; containers on later
                            // items are ignored even if they differ.
                            strWinreWimContainer = item.Container;
                        }
                        // WINREWIM entries take their source file from the SOSWIM base folder, not
                        // from a WINREWIM one.
                        winrewim_entries[iRewin] = new InstallEntry(
                                                                item.TargetPartition,
                                                                Utils.UnifyFileFullName(soswim_fullpath + Utils.PATH_SEPARATOR_WINDOWS_STRING + item.SourcePath),
                                                                item.TargetPath,
                                                                foundBF.FileInfo.MD5,
                                                                foundBF.FileInfo.DriverInject);
                        ++iRewin;
                    }
                    else if (!string.IsNullOrEmpty(item.Container))
                    {
                        //SOSWIM

                        //get container name from target.xml, and save to strSosWimContainer
                        if (string.IsNullOrEmpty(strSosWimContainer))
                        {
                            strSosWimContainer = item.Container;
                        }
                        soswim_entries[iSosWin] = new InstallEntry(
                                                                item.TargetPartition,
                                                                Utils.UnifyFileFullName(soswim_fullpath + Utils.PATH_SEPARATOR_WINDOWS_STRING + item.SourcePath),
                                                                item.TargetPath,
                                                                foundBF.FileInfo.MD5,
                                                                foundBF.FileInfo.DriverInject);
                        ++iSosWin;
                    }
                    else
                    {
                        //NORMAL partition files
                        install_entries[iSos] = new InstallEntry(item.TargetPartition,
                                        Utils.UnifyFileFullName(sos_fullpath + Utils.PATH_SEPARATOR_WINDOWS_STRING + item.SourcePath),
                                        item.TargetPath,
                                        foundBF.FileInfo.MD5,
                                       foundBF.FileInfo.DriverInject);
                        ++iSos;
                    }
                }
                else
                {
                    // One unmatched item discards all entries built so far, so callers get either
                    // a full set or empty arrays with false.
                    install_entries = new InstallEntry[0];
                    soswim_entries = new InstallEntry[0];
                    winrewim_entries = new InstallEntry[0];
                    return false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Each of these wrapper methods creates a new wrapper per call; this class keeps no
        /// wrapper state between calls.
        /// </summary>
        public void CleanInstallResult(string installerPath)
        {
            GeneralInstallResultWrapper rw = new InstallResultWrapper();
            rw.Clean(installerPath);
        }

        public bool ParseInstallResult(string installerPath, out InstallResultInfo resultInfo)
        {
            return (new InstallResultWrapper()).Parse(installerPath, out resultInfo);
        }

        public bool BuildInstallResult(string installerPath, InstallResultInfo resultInfo)
        {
            return (new InstallResultWrapper()).Build(installerPath, resultInfo);
        }

        public void CleanDeployerResult()
        {
            GeneralInstallResultWrapper rw = new DeployResultWrapper();
            rw.Clean(_downloadRootPath);
        }

        /// <summary>
        /// strRetryUpdate goes to DeployResultWrapper.Build together with the installer results;
        /// without a root nothing is built and false is returned.
        /// </summary>
        public bool BuildDeployResult(List<InstallResultInfo> resultInfoList, string strRetryUpdate)
        {
            bool ret = false;
            if (null != _downloadRootPath)
            {
                ret = (new DeployResultWrapper()).Build(_downloadRootPath, strRetryUpdate, resultInfoList);
            }
            else
            {
                ret = false;
                LogWrapper.Logger.Warn("Can't build deploy result since downloadRootPath is null!");
            }
            return ret;
        }

        /// <summary>
        /// Returns true when there is no root, when the list is empty, or when every Windows file
        /// present locally matches its backend MD5 by Utils.isStringEqualIgoreCase. Files not yet
        /// on disk are skipped, not counted as mismatches. The first mismatch is logged and ends
        /// the scan with false. With a root set, a null list throws in the foreach.
        /// </summary>
        public bool AreWindowsFilesSignatureMatched(List<BackendFileInfo> windowsFiles)
        {
            bool ret = true;
            if(null == _downloadRootPath)
            {
                LogWrapper.Logger.FatalIf(
                    (null == windowsFiles || 0 == windowsFiles.Count),
                    "windowsFiles should be empty since downloadRootPath is null!");
                return ret;
            }

            LocalFolderConfig localFolderConfigForWindows = LocalFolderConfig.FindLocalFolderConfig(PartitionType.Windows);
            foreach(BackendFileInfo bfi in windowsFiles)
            {
                // The Windows partition's folder config builds the local path from the root and
                // the backend target path.
                string localFileFullPath = localFolderConfigForWindows.GetLocalSavedFileFullPath(_downloadRootPath, bfi.FileInfo.TargetPath);
                if (!File.Exists(localFileFullPath))
                {
                    continue;
                }

                // Utils.GenerateMD5FromFile computes the MD5 of the file on disk.
                string localFileMd5 = Utils.GenerateMD5FromFile(localFileFullPath);
                if(!Utils.isStringEqualIgoreCase(bfi.FileInfo.MD5, localFileMd5))
                {
                    LogWrapper.Logger.Warn("File's signature isn't matched! File:" + localFileFullPath
                        + ", MD5 backend:" + bfi.FileInfo.MD5
                        + ", local:" + localFileMd5);
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        private readonly string _downloadRootPath;
    }   //class end
}
