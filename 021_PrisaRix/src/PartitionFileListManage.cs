/*
 * Holds one partition's file lists through an update pass. The backend and local manifest parsers
 * fill the full lists, the resolve step narrows the backend list into UpdatedFiles, and
 * BuildManifestForDeployer reads the result. The manifest config picked in the constructor is
 * reused by SetUpdatedFiles to rewrite download URLs. Reset returns the lists to their constructed
 * state and also clears the delete and registry lists.
 */
using System;
using System.Collections.Generic;
using xmlhelper;
using ManifestConfig = xmlhelper.Backend.ManifestConfig;
using PartitionConfig = xmlhelper.Backend.PartitionConfig;

namespace PrisaRix
{
    class PartitionFileListManage
    {
        public PartitionType Type { get; private set; }
        /// <summary>
        /// Null until backend parsing finds delete nodes for this partition; the same holds for
        /// RegChangesList, so readers check both for null.
        /// </summary>
        public List<DeleteNodeInfo> DelNodesList;
        public List<RegistryChangeInfo> RegChangesList;
        public List<BackendFileInfo> FullBackendFiles;
        /// <summary>
        /// Null until SetUpdatedFiles receives a non-empty list; BuildManifestForDeployer treats
        /// null as nothing to install or copy for this partition.
        /// </summary>
        public List<BackendFileInfo> UpdatedFiles { get; private set; }
        public List<LocalFileInfo> FullLocalFiles;
        public List<LocalFileInfo> ObsoleteLocalFiles;
        private ManifestConfig _manifestConfig;

        public PartitionFileListManage(PartitionType type)
        {
            Type = type;
            FullBackendFiles = new List<BackendFileInfo>();
            UpdatedFiles = null;
            FullLocalFiles = new List<LocalFileInfo>();
            ObsoleteLocalFiles = null;
            _manifestConfig = PartitionConfig.GetManifestConfig(type);
        }

        public static List<PartitionFileListManage> createFullPartitionList()
        {
            List<PartitionFileListManage> partitionFileListMngs = new List<PartitionFileListManage>();
            PartitionFileListManage manage;
            foreach (PartitionConfig partitionConfig in Backend.Partitions)
            {
                manage = new PartitionFileListManage(partitionConfig.Type);
                partitionFileListMngs.Add(manage);
            }
            return partitionFileListMngs;
        }

        /// <summary>
        /// Stores a copy of the list and rewrites each file's URL through the manifest config,
        /// passing isPrevious on to choose the URL form; a null or empty list only logs and leaves
        /// UpdatedFiles as it was.
        /// </summary>
        public void SetUpdatedFiles(List<BackendFileInfo> updatedFiles, bool isPrevious = false)
        {
            LogWrapper.Logger.FatalIf(UpdatedFiles == null, "UpdatedFiles can be changed only once!");
            if (updatedFiles != null && updatedFiles.Count > 0)
            {
                UpdatedFiles = new List<BackendFileInfo>(updatedFiles);
                foreach (BackendFileInfo file in UpdatedFiles)
                {
                    file.FileInfo.URL = _manifestConfig.GenerateBackendURL(file.FileInfo.URL, isPrevious);
                }
            }
            else
            {
                LogWrapper.Logger.Info("PartitionFileListManage.SetUpdatedFiles list is empty");
            }
        }

        public void Reset()
        {
            LogWrapper.Logger.Info("PartitionFileListManage.Reset enter");
            FullBackendFiles = new List<BackendFileInfo>();
            UpdatedFiles = null;
            FullLocalFiles = new List<LocalFileInfo>();
            ObsoleteLocalFiles = null;
            DelNodesList = null;
            RegChangesList = null;
        }

        public string GetLocalSavedFileFullPath(string baseDir, BackendFileInfo backendFile)
        {
            return xmlhelper.Local.LocalFolderConfig.FindLocalFolderConfig(Type).GetLocalSavedFileFullPath(baseDir, backendFile.FileInfo.TargetPath);
        }
    }
}
