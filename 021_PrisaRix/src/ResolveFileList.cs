/*
 * Turns signed backend manifests and on-disk local manifests into per-partition file lists, and
 * then into a deployment manifest. The expected order is ParseBackendFullFiles and
 * ParseLocalFullFiles to fill each PartitionFileListManage. ResolveUpdatedAndObsoleteFiles then
 * trims backend files that already match local or installed copies and prunes delete nodes.
 * BuildManifestForDeployer hands the remaining files, delete nodes and registry changes to
 * Deployment.Build. All methods share the caller's list of managers, matching managers to
 * manifests by PartitionType, while ParseSOSVersionInfo reads only the version block of the same
 * backend manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using utilities;
using xmlhelper;
using PartitionConfig = xmlhelper.Backend.PartitionConfig;
using LocalFolderConfig = xmlhelper.Local.LocalFolderConfig;
using InstallerInfo = xmlhelper.Win.InstallerInfo;

namespace PrisaRix
{
    static class ResolveFileList
    {
        private const string m_bootfile = "\\EFI\\Torritix\\SOS\\bootx64.efi";
        /// <summary>
        /// Checks that the manifest file exists, loads its signed content node and delegates
        /// parsing to the XmlNode overload; any exception or missing file yields false with
        /// minDUPVersion left null. On success each manager's FullBackendFiles is replaced by a new
        /// list holding only entries whose PlatformSupport is true, so MainOS files rejected during
        /// parsing are dropped here.
        /// </summary>
        public static bool ParseBackendFullFiles(string backendManifestFilePath, List<PartitionFileListManage> partitionFileListMngs, out Version minDUPVersion)
        {
            minDUPVersion = null;
            bool bRes;
            if (!string.IsNullOrEmpty(backendManifestFilePath))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(backendManifestFilePath);
                    if (fileInfo.Exists)
                    {
                        XmlNode node = UpdateChecker.GetSignedManifestContentNode(backendManifestFilePath, false, false);
                        if (node != null)
                        {
                            bRes = ParseBackendFullFiles(node, partitionFileListMngs, out minDUPVersion);
                            LogWrapper.Logger.FatalIf(bRes, "ParseBackendFullFiles failed!");
                        }
                        else
                        {
                            LogWrapper.Logger.Fatal("backendManifestFilePath load failed! " + backendManifestFilePath);
                            bRes = false;
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Fatal("backendManifestFilePath not exist! " + backendManifestFilePath);
                        bRes = false;
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Fatal("ParseFiles exception:" + ex);
                    bRes = false;
                }
            }
            else
            {
                LogWrapper.Logger.Fatal("backendManifestFilePath in empty!");
                bRes = false;
            }

            if (bRes && partitionFileListMngs != null)
            {
                foreach(var partitionFileListMng in partitionFileListMngs)
                {
                    List<BackendFileInfo> SuppfulBackendFiles = new List<BackendFileInfo>();
                    if (partitionFileListMng.FullBackendFiles != null)
                    {
                        foreach(var backendFile in partitionFileListMng.FullBackendFiles)
                        {
                            if (backendFile.FileInfo.PlatformSupport)
                            {
                                SuppfulBackendFiles.Add(backendFile);
                            }
                            else
                            {
                                LogWrapper.Logger.Info(backendFile.FileInfo.TargetPath + " is not platform support");
                            }
                        }
                    }
                    // Assigned even when FullBackendFiles was null, so after a successful parse
                    // every manager has a non-null list.
                    partitionFileListMng.FullBackendFiles = SuppfulBackendFiles;
                }
            }

            LogWrapper.Logger.Info("ParseBackendFullFiles1 isSuccessful:" + bRes.ToString());
            return bRes;
        }

        /// <summary>
        /// Uses only the first backend manifest config whose root tag occurs exactly once in the
        /// content node; the break after the partition loop stops the search whether parsing
        /// succeeded or not. If no config matches, or the OS version cannot be read, the result is
        /// false. minDUPVersion comes from that manifest, and a failed version parse or sub-file
        /// parse ends the method with false.
        /// </summary>
        private static bool ParseBackendFullFiles(XmlNode contentNode, List<PartitionFileListManage> partitionFileListMngs, out Version minDUPVersion)
        {
            LogWrapper.Logger.FatalIf(contentNode != null && partitionFileListMngs != null, "Coding miss! doc or partitionFileListMngs is null in ParseBackendFullFiles()!");
            minDUPVersion = null;
            bool bRet = false;

            string osVer = SystemInfo.GetOsVer();
            if (string.IsNullOrEmpty(osVer))
            {
                LogWrapper.Logger.Error("ParseBackendFullFiles() get system's version failed");
                return bRet;
            }

            // Build name used below to keep only files tagged for this OS build or for "any".
            string currentBuildName = SystemBuildInfo.GetInstace().GetCurrenBuildName(new Version(osVer));
               
            foreach (Backend.ManifestConfig manifestConfig in Backend.Manifests)
            {
                XmlNodeList nodes = Utils.SelectNodes(contentNode, manifestConfig.XmlRootNodeTag);
                if (nodes != null && nodes.Count == 1)
                {
                    XmlNode manifestNode = nodes[0];
                    bRet = Backend.ReqiredDUPVerConfig.Parse(manifestNode, out minDUPVersion);
                    if (!bRet)
                        break;

                    foreach (PartitionFileListManage mng in partitionFileListMngs)
                    {
                        PartitionConfig partitionConfig = Backend.PartitionConfig.GetPartitionConfig(mng.Type);
                        // A manifest can feed several partitions; only managers whose partition
                        // maps to this manifest's type take its files.
                        if (partitionConfig.GetManifestConfig().Type == manifestConfig.Type)
                        {
                            List<BackendFileInfo> fullFiles;
                            List<DeleteNodeInfo> delFiles;
                            List<RegistryChangeInfo> regChanges;
                            bRet = partitionConfig.ParseAllSubFiles(manifestNode, out fullFiles, out delFiles, out regChanges);                          
                            if (!bRet)
                                break;

                            bool isMirrorFile = false;
                            if (fullFiles != null && 0 < fullFiles.Count)
                            {
                                foreach (BackendFileInfo item in fullFiles)
                                {
                                    // MainOS entries are marked unsupported when the path, without
                                    // its leading separator, fails the MainOS check; they still
                                    // enter FullBackendFiles here and are dropped by the public
                                    // overload's PlatformSupport filter.
                                    if (mng.Type == PartitionType.MainOS)
                                    {
                                        string filePath = item.FileInfo.TargetPath;
                                        if (filePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                                            filePath = filePath.Substring(1);
                                        item.FileInfo.PlatformSupport = MainOSPartition.IsVaildMainOSFile(filePath);
                                        LogWrapper.Logger.WarnIf(item.FileInfo.PlatformSupport, filePath + " is filtered due to mainos partition restriction");
                                    }

                                    String osVersion = item.FileInfo.OsVersion.ToLower();
                                    // Example: with currentBuildName "x", an entry whose OsVersion
                                    // is "X" or "ANY" is kept, while one tagged for another build
                                    // is skipped.
                                    if (osVersion.Equals("any",StringComparison.OrdinalIgnoreCase) || osVersion.Equals(currentBuildName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        mng.FullBackendFiles.Add(item);
                                    }
                                }

                                // Only the first parsed entry decides whether this manifest uses
                                // rooted paths; it is checked before the OS filter, so it may be
                                // an entry that was not kept.
                                if (fullFiles[0].FileInfo.TargetPath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                                {
                                    isMirrorFile = true;
                                }
                            }

                            if (delFiles != null && delFiles.Count > 0)
                            {
                                if (mng.DelNodesList == null)
                                {
                                    mng.DelNodesList = new List<DeleteNodeInfo>();
                                }

                                foreach (DeleteNodeInfo item in delFiles)
                                {
                                    // Only nodes tagged with this manager's partition are taken;
                                    // nodes for other partitions in the same manifest are skipped.
                                    if (item.Partition == mng.Type)
                                    {
                                        LogWrapper.Logger.Debug("delete target: " + item.TargetPath + " ismirror:" + item.IsMirror);
                                        if (item.IsMirror)
                                        {
                                            string target = item.TargetPath;
                                            // A delete target lacking the leading separator gets
                                            // one when the manifest's file paths are rooted, so
                                            // target "a\b.dll" becomes "\a\b.dll" before it is
                                            // compared with FullBackendFiles.
                                            if (isMirrorFile && target[0] != Path.DirectorySeparatorChar)
                                            {
                                                target = Path.DirectorySeparatorChar + target;
                                            }
                                            //mirror file existed in new, don't add in delete node list
                                            if (mng.FullBackendFiles.Exists(e => string.Equals(e.FileInfo.TargetPath, target, StringComparison.OrdinalIgnoreCase)))
                                            {
                                                LogWrapper.Logger.Debug(target + " mirror file doesn't add in the delete node list");
                                                continue;
                                            }
                                        }
                                        mng.DelNodesList.Add(item);
                                    }
                                }
                            }

                            if (regChanges != null && regChanges.Count > 0)
                            {
                                if (mng.RegChangesList == null)
                                {
                                    mng.RegChangesList = new List<RegistryChangeInfo>();
                                }

                                foreach (var item in regChanges)
                                {
                                    if(item.Partition == mng.Type)
                                    {
                                        LogWrapper.Logger.Debug("regChangeNode Partition: " + item.Partition.ToString() + " Container:" + item.Container);
                                        mng.RegChangesList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }

            LogWrapper.Logger.Info("ParseBackendFullFiles2 isSuccessful:" + bRet.ToString());
            return bRet;
        }

        /// <summary>
        /// Loads the signed backend manifest the same way as ParseBackendFullFiles but reads only
        /// the version block; any failure to find, load or parse the file returns false with ver
        /// null.
        /// </summary>
        public static bool ParseSOSVersionInfo(string backendManifestFilePath, out ExcaliburVersion ver)
        {
            bool isSuccessful = false;
            ver = null;
            if (!string.IsNullOrEmpty(backendManifestFilePath))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(backendManifestFilePath);
                    if (fileInfo.Exists)
                    {
                        XmlNode node = UpdateChecker.GetSignedManifestContentNode(backendManifestFilePath, false, false);
                        if (node != null)
                        {
                            isSuccessful = ParseBackendVersion(node, out ver);
                            LogWrapper.Logger.FatalIf(isSuccessful, "ParseBackendFullFiles failed!");
                        }
                        else
                        {
                            LogWrapper.Logger.Fatal("backendManifestFilePath load failed! " + backendManifestFilePath);
                            isSuccessful = false;
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Fatal("backendManifestFilePath not exist! " + backendManifestFilePath);
                        isSuccessful = false;
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Fatal("ParseFiles exception:" + ex);
                    isSuccessful = false;
                }
            }
            else
            {
                LogWrapper.Logger.Fatal("backendManifestFilePath in empty!");
                isSuccessful = false;
            }

            return isSuccessful;

        }

        /// <summary>
        /// Reads the version from the first manifest config whose root tag appears exactly once;
        /// whatever SOSVerConfig.Parse returns for it is the result, and later configs are not
        /// tried. With no matching tag the result stays false.
        /// </summary>
        private static bool ParseBackendVersion(XmlNode contentNode, out ExcaliburVersion version)
        {
            version = null;
            XmlNodeList nodes;
            bool versionParsedSuccessful = false;
            foreach (Backend.ManifestConfig manifestConfig in Backend.Manifests)
            {
                nodes = Utils.SelectNodes(contentNode, manifestConfig.XmlRootNodeTag);
                if (nodes != null && nodes.Count == 1)
                {
                    versionParsedSuccessful = Backend.SOSVerConfig.Parse(nodes[0], out version);
                    if (versionParsedSuccessful)
                        break;
                    else
                        break;
                }
            }
            LogWrapper.Logger.Info("ParseBackendVersion isSuccessful:" + versionParsedSuccessful.ToString());
            return versionParsedSuccessful;

        }

        /// <summary>
        /// Upper size in bytes for each local manifest type; every type passed to
        /// LoadLocalManifestFile must have an entry, or that method throws. Example: a 600000-byte
        /// WINREWIM manifest exceeds 500000 and is deleted rather than parsed.
        /// </summary>
        static readonly Dictionary<PartitionType, long> _localMFSizeLimits = new Dictionary<PartitionType, long>()
        {
            {PartitionType.WINREWIM, 500000}, // 500K
            {PartitionType.SOSWIM, 500000}, //500K
            {PartitionType.TorritixSupport, 10000000}, // 10M
            {PartitionType.ESP, 10000000}, //10M
        };
        /// <summary>
        /// Appends the files of each local manifest to the manager of the same PartitionType. A
        /// manifest that is missing, too large, unreadable or without exactly one root element is
        /// skipped and the manager's FullLocalFiles stays as it was, yet the method still returns
        /// true. The exception LoadLocalManifestFile throws for an unlisted type is not caught
        /// here.
        /// </summary>
        public static bool ParseLocalFullFiles(List<PartitionFileListManage> partitionFileListMngs)
        {
            LogWrapper.Logger.Debug("ParseLocalFullFiles enter");
            LogWrapper.Logger.FatalIf(partitionFileListMngs != null && partitionFileListMngs.Count == Backend.Partitions.Count, "Coding miss");

            XmlDocument doc;
            XmlNodeList nodes;
            foreach (Local.ManifestConfig manifestConfig in Local.Manifests)
            {
                doc = LoadLocalManifestFile(manifestConfig.GetManifestPath(), manifestConfig.Type);
                if (doc != null)
                {
                    nodes = doc.GetElementsByTagName(manifestConfig.XmlRootNodeTag);
                    if (nodes != null && nodes.Count == 1)
                    {
                        foreach (PartitionFileListManage mng in partitionFileListMngs)
                        {
                            if (mng.Type == manifestConfig.Type)
                            {
                                List<LocalFileInfo> files;
                                if (manifestConfig.ParseAllSubFiles(nodes[0], out files) && files != null && 0 < files.Count)
                                {
                                    // AddRange appends rather than replaces, so calling this twice
                                    // without Reset duplicates entries.
                                    mng.FullLocalFiles.AddRange(files);
                                }
                            }
                        }
                    }
                }
            }

            LogWrapper.Logger.Info("ParseLocalFullFiles Exists");
            return true;
        }

        /// <summary>
        /// Prunes delNodes in place down to the nodes that still match something in the local
        /// manifest. With no delete nodes or no local files nothing changes; with an empty backend
        /// list every node is removed. Mirror nodes are kept when some local file under the target
        /// is absent from the backend list, and other nodes are kept when any local file path
        /// starts with the target. Always returns true.
        /// </summary>
        static private bool ResolveDeleteFiles(ref List<DeleteNodeInfo> delNodes, List<BackendFileInfo> backendList, List<LocalFileInfo> localList)
        {
            if (delNodes == null || delNodes.Count == 0)
                return true;
            if (localList == null || localList.Count == 0)
                return true;
            if (backendList == null || backendList.Count == 0)
            {
                delNodes.Clear();
                return true;
            }

            bool isMirrorFile = false;
            // When local paths are rooted and delete paths are not, every target gets a leading
            // separator before prefix matching; only the first entry of each list is inspected.
            // Example: local "\drv\a.inf" and node "drv" give target "\drv".
            if (localList[0].TargetPath.StartsWith(Path.DirectorySeparatorChar.ToString()) && !delNodes[0].TargetPath.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                isMirrorFile = true;
            }

            LogWrapper.Logger.Debug("Local manifest count: " + localList.Count.ToString());
            // Walking backwards keeps the indexes of unvisited nodes valid after RemoveAt.
            for (int i = delNodes.Count - 1;i >= 0;i--)
            {
                var item = delNodes[i];
                string target = isMirrorFile ? (Path.DirectorySeparatorChar + item.TargetPath) : item.TargetPath;
                if (item.IsMirror)
                {
                    bool isFound = false;
                    foreach(var info in localList)
                    {
                        // For TorritixSupport mirror nodes the first local entry already counts as
                        // a match, so such nodes are kept whenever the local list is non-empty.
                        if (PartitionType.TorritixSupport == item.Partition)
                        {
                            LogWrapper.Logger.Debug("local manifest target: " + info.TargetPath);
                            isFound = true;
                            break;
                        }
                        if (info.TargetPath.StartsWith(target))
                        {
                            // A local file that is still present in the backend list does not
                            // count as a match, and the search moves on to the next local file.
                            if (backendList.Exists(e => e.FileInfo.TargetPath.Equals(info.TargetPath, StringComparison.OrdinalIgnoreCase)))
                                continue;
                            isFound = true;
                            break;
                        }
                    }
                    if (!isFound)
                    {
                        LogWrapper.Logger.Debug("Remove node need to delete mirror path: " + target);
                        delNodes.RemoveAt(i);
                    }
                }
                else
                {
                    LogWrapper.Logger.Debug("NoMirror target: " + target);
                    if (!localList.Exists(e => e.TargetPath.StartsWith(target)))
                    {
                        LogWrapper.Logger.Debug("Remove target:" + target);
                        delNodes.RemoveAt(i);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Narrows each manager's backend list to the files that need installing and stores it
        /// through SetUpdatedFiles; the working list is a copy, so FullBackendFiles is left intact.
        /// The forced partition type, and partitions without a local manifest config other than
        /// MainOS, get every backend file. Always returns true.
        /// </summary>
        public static bool ResolveUpdatedAndObsoleteFiles(List<PartitionFileListManage> partitionFileListMngs, bool isPrevious = false,PartitionType forceUpdatePartitionType = PartitionType.Unknown)
        {
            LogWrapper.Logger.FatalIf(partitionFileListMngs != null, "Coding miss");
            foreach (PartitionFileListManage partitionFileListMng in partitionFileListMngs)
            {
                var fullFilesList = new List<BackendFileInfo>(partitionFileListMng.FullBackendFiles);

                if (fullFilesList == null || fullFilesList.Count == 0)
                {
                    continue;
                }

                if (partitionFileListMng.Type == forceUpdatePartitionType)
                {
                    partitionFileListMng.SetUpdatedFiles(fullFilesList, isPrevious);
                    continue;
                }

                if (Local.ManifestConfig.GetManifestConfig(partitionFileListMng.Type) == null && PartitionType.MainOS != partitionFileListMng.Type)
                {
                    partitionFileListMng.SetUpdatedFiles(fullFilesList, isPrevious);
                    partitionFileListMng.ObsoleteLocalFiles = null;
                    continue;
                }

                //Step 0: Resolve Delete files
                if (partitionFileListMng.Type == PartitionType.ESP)
                {
                    if (partitionFileListMng.DelNodesList != null)
                        partitionFileListMng.DelNodesList.Clear();
                }
                else
                {
                    // Passed by ref so the manager's own delete list is pruned; ESP delete nodes
                    // are instead cleared entirely above.
                    ResolveDeleteFiles(ref partitionFileListMng.DelNodesList, partitionFileListMng.FullBackendFiles, partitionFileListMng.FullLocalFiles);
                }

                // Copy, so matched local entries can be removed without touching FullLocalFiles;
                // removing a match stops a second backend file with the same name from pairing
                // with it.
                var localFilesList = new List<LocalFileInfo>(partitionFileListMng.FullLocalFiles);
                List<DriverFileInfo> drvInfoList = null;
                //Step 1: Find same files
                for (int i = fullFilesList.Count - 1; 0 <= i; i--)
                {
                    // Iterating from the end lets files be removed from fullFilesList without
                    // skipping unvisited entries.
                    BackendFileInfo backendFile = fullFilesList[i];
                    LocalFileInfo same = localFilesList.Find(o =>  o.hasSameFileName(backendFile));
                    // MainOS files are checked against the disk directly and removed when their
                    // path is invalid for MainOS or the on-disk MD5 already matches.
                    if (partitionFileListMng.Type == PartitionType.MainOS && hasSameMainOSLocalFile(backendFile))
                    {
                        fullFilesList.Remove(backendFile);
                    }
                    if (same != null)
                    {
                        // Same name but different content leaves the file in the update list;
                        // either way the local entry is consumed.
                        if (same.isSameFile(backendFile))
                        {
                            //no change
                            fullFilesList.Remove(backendFile);
                        }

                        localFilesList.Remove(same);
                    }
                    if (partitionFileListMng.Type == PartitionType.TorritixSupport && backendFile.FileInfo.DriverInject)
                    {
                        // Installed driver info is loaded at the first driver-inject file and
                        // reused while it stays non-null.
                        if (drvInfoList == null)
                            SOSDrvManifest.GetDrvInfoList(out drvInfoList);
                        if (drvInfoList != null && drvInfoList.Count > 0)
                        {
                            // A driver-inject file that matches an installed driver entry by path
                            // and MD5 is dropped from the update list.
                            if (drvInfoList.Exists(item => item.IsMatched(backendFile.FileInfo.TargetPath, backendFile.FileInfo.MD5)))
                            {
                                fullFilesList.Remove(backendFile);
                                LogWrapper.Logger.Info("driverInfo removed now:" + drvInfoList.Count.ToString());
                            }
                        }
                    }
                }

                partitionFileListMng.SetUpdatedFiles(fullFilesList, isPrevious);
                partitionFileListMng.ObsoleteLocalFiles = null;

            }
            LogWrapper.Logger.Info("ResolveUpdatedAndObsoleteFiles Exists");
            return true;

        }

        /// <summary>
        /// Returns true when the backend file should not be updated on MainOS. That is the case
        /// when its path, with the leading separator stripped, fails the MainOS check, or when the
        /// mapped local file exists with an MD5 equal to the backend MD5, compared ignoring case.
        /// </summary>
        private static bool hasSameMainOSLocalFile(BackendFileInfo backendFile)
        {
            string targetPath = backendFile.FileInfo.TargetPath;
            if (targetPath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                targetPath = targetPath.Substring(1);
            if (!MainOSPartition.IsVaildMainOSFile(targetPath))
                return true;
            targetPath = MainOSPartition.GetLocalFullPath(targetPath);
            return (File.Exists(targetPath)
                && Utils.isStringEqualIgoreCase(Utils.GenerateMD5FromFile(targetPath), backendFile.FileInfo.MD5));
        }

        /// <summary>
        /// Collects Windows-partition updates as installer entries carrying the local folder as
        /// their previous path. Every other partition's updates become copy items whose local name
        /// is the folder's sub path plus the target path. The delete and registry lists of selected
        /// partitions are gathered too, and everything is passed with the base folders to
        /// Deployment.Build, whose result is returned.
        /// </summary>
        public static bool BuildManifestForDeployer(string downloadBaseFolder, List<PartitionFileListManage> partitionFileListMngs, bool isPrevious = false)
        {
            bool bRet;
            List<InstallerInfo> exeURLs = new List<InstallerInfo>();
            List<SOSCopyItem> copyFiles = new List<SOSCopyItem>();
            List<DeleteNodeInfo> delNodes = new List<DeleteNodeInfo>();
            List<RegistryChangeInfo> regChangeNodes = new List<RegistryChangeInfo>();
            foreach (PartitionFileListManage mng in partitionFileListMngs)
            {
                // Managers whose resolve step produced no updates still contribute delete nodes
                // and registry changes below.
                if (mng.UpdatedFiles != null)
                {
                    LocalFolderConfig folderConfig = LocalFolderConfig.FindLocalFolderConfig(mng.Type);
                    if (mng.Type == PartitionType.Windows)
                    {
                        string fWinReFilePrevPath = folderConfig.GetFullPath();

                        foreach (BackendFileInfo file in mng.UpdatedFiles)
                        {
                            InstallerInfo info = new InstallerInfo(file.FileInfo as InstallerInfo);
                            if (info != null)
                            {
                                info.AddPrevPath(fWinReFilePrevPath);
                                exeURLs.Add(info);
                            }
                        }
                    }
                    else//other Partition files
                    {

                        {
                            string localSubPath = folderConfig.GetSubPath();
                            string partitionType = PartitionConfig.GetPartitionConfig(mng.Type).XmlAttributeValue;
                            foreach (BackendFileInfo file in mng.UpdatedFiles)
                            {
                                // Example: sub path "SOS" and target "\drv\a.sys" give
                                // "SOS\drv\a.sys", which UnifyFileFullName then normalizes.
                                SOSCopyItem copyitem = new SOSCopyItem(Utils.UnifyFileFullName(localSubPath + file.FileInfo.TargetPath), partitionType, file.FileInfo.TargetPath,
                                    file.FileInfo.Container, file.FileInfo.DriverInject, true);
                                copyFiles.Add(copyitem);
                            }
                        }
                    }
                }

                // Delete nodes are forwarded only for TorritixSupport, WINREWIM and SOSWIM, and
                // registry changes below only for TorritixSupport, WINREWIM and ESP; other
                // partitions' lists are ignored.
                if (mng.Type == PartitionType.TorritixSupport || mng.Type == PartitionType.WINREWIM || mng.Type == PartitionType.SOSWIM)
                {
                    if (mng.DelNodesList != null && mng.DelNodesList.Count() > 0)
                    {
                        LogWrapper.Logger.Debug("delNodes Add " +mng.Type.ToString() +" count " + mng.DelNodesList.Count.ToString());
                        delNodes.AddRange(mng.DelNodesList);
                    }
                }

                if (mng.Type == PartitionType.TorritixSupport ||mng.Type == PartitionType.WINREWIM || mng.Type == PartitionType.ESP)
                {
                    if (mng.RegChangesList != null && mng.RegChangesList.Count() > 0)
                    {
                        LogWrapper.Logger.Debug("regChangeNodes Add " + mng.Type.ToString() + " count " + mng.RegChangesList.Count.ToString());
                        regChangeNodes.AddRange(mng.RegChangesList);
                    }
                }
            }

            LogWrapper.Logger.Debug("delNodes " + delNodes.Count.ToString());
            LogWrapper.Logger.Debug("regChangeNodes " + regChangeNodes.Count.ToString());
            bRet = Deployment.Build(downloadBaseFolder, LocalFolderConfig.GetSOSBaseFolder(), LocalFolderConfig.GetSosWimBaseFolder(), LocalFolderConfig.GetWinReWimBaseFolder(), exeURLs, copyFiles, delNodes, regChangeNodes, 30, 37, 32, isPrevious);
            LogWrapper.Logger.Info("BuildManifestForDeployer isSuccessful:" + bRet.ToString());
            return bRet;
        }

        /// <summary>
        /// Returns the parsed document, or null when the file is missing, exceeds its type's size
        /// limit or fails to load; an oversized file is also deleted, and a failed delete is only
        /// logged. A null reader leaves an empty document, which callers skip because it has no
        /// root element. A type without a size limit throws before the try block, so that exception
        /// reaches the caller.
        /// </summary>
        private static XmlDocument LoadLocalManifestFile(string manifestFileFullName, PartitionType type)
        {
            LogWrapper.Logger.Debug("LoadLocalManifestFile enter. Type:" + type.ToString() + ", fullName:" + manifestFileFullName);
            FileInfo fileInfo;
            XmlDocument doc = null;
            long length = 0;
            if (!_localMFSizeLimits.ContainsKey(type))
            {
                LogWrapper.Logger.Fatal("LoadLocalManifestFile wrong type! Not exists in _localMFSizeLimits! Type:" + type.ToString());
                throw new SystemException("LoadLocalManifestFile wrong type! Not exists in _localMFSizeLimits! Type:" + type.ToString());
            }
            long maxLengh = _localMFSizeLimits[type];
            LogWrapper.Logger.Debug("LoadLocalManifestFile enter. Type:" + type.ToString() + ", maxSize:" + maxLengh);
            try
            {
                fileInfo = new FileInfo(manifestFileFullName);
                if (fileInfo.Exists)
                {
                    length = fileInfo.Length;
                    if (maxLengh < length)
                    {
                        LogWrapper.Logger.Fatal("LoadLocalManifestFile Local manifest is too big, might be corrupted! File:" + manifestFileFullName + ", length:" + length + ", maxSize:" + maxLengh);
                        try
                        {
                            fileInfo.Delete();
                            LogWrapper.Logger.Info("LoadLocalManifestFile Corrupted local manifest was removed. File:" + manifestFileFullName + ", length:" + length);
                        }
                        catch (Exception ex)
                        {
                            LogWrapper.Logger.Error("LoadLocalManifestFile Failed to remove corrupted local manifest! File:" + manifestFileFullName + ", length:" + length + ", Exception:" + ex);
                        }
                    }
                    else
                    {
                        doc = new XmlDocument();
                        using (XmlReader reader = XMLHelper.DisableExternalEntityExpansion(ref doc, manifestFileFullName))
                        {
                            if(reader != null)
                            {
                                doc.Load(reader);
                            }
                            else
                            {
                                LogWrapper.Logger.Fatal(string.Format("LoadLocalManifestFile failed: xmlreader is null,Load file {0} failed", manifestFileFullName));
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Fatal("LoadLocalManifestFile failed. file:" + manifestFileFullName + ", Exception:" + ex);
                doc = null;
            }
            LogWrapper.Logger.Debug("LoadLocalManifestFile doc:" + doc?.ToString());
            return doc;
        }
    }
}
