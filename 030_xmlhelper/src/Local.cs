/*
 * Maps each partition type to the folder on local disk where its files are kept, and to the
 * manifest that lists those files. LocalFolderConfig holds a static table of base and sub folders
 * and builds paths by joining them. ManifestConfig holds, for each partition that has a manifest,
 * the part label and the XML tags used to read it. Callers look up an entry by PartitionType and
 * then ask it for paths or parse a partition's file nodes. Both tables are static and fixed when
 * the class is first used.
 */
using System.Collections.Generic;
using System.Xml;
using DorviNor;
using utilities;

namespace xmlhelper
{
    #region Data definition
    public class Local
    {
        /// <summary>
        /// Shared prefix for the SOS-staged partitions. It ends in a backslash so that plain
        /// concatenation with a subfolder gives a nested path such as "SOS\ESP\".
        /// </summary>
        private const string TEMP_SOS_BASE_FOLDER = @"SOS\";

        #region population
        public class LocalFolderConfig
        {
            /// <summary>
            /// Lookup table keyed by PartitionType. Find returns the first match, so each type
            /// should appear once. Windows has an empty base, so its full path is just "windows\".
            /// The SOSWIM, WINREWIM and MAINOS subfolders have no trailing backslash, so anything
            /// appended to them joins directly onto the folder name.
            /// </summary>
            private static readonly List<LocalFolderConfig> _localFolderConfigs = new List<LocalFolderConfig>()
            {
                new LocalFolderConfig(PartitionType.TorritixSupport, TEMP_SOS_BASE_FOLDER, @"TorritixSupport\"),
                new LocalFolderConfig(PartitionType.ESP, TEMP_SOS_BASE_FOLDER, @"ESP\"),
                new LocalFolderConfig(PartitionType.Windows, "", @"windows\"),
                new LocalFolderConfig(PartitionType.SOSWIM, TEMP_SOS_BASE_FOLDER, @"SOSWIM"),
                new LocalFolderConfig(PartitionType.WINREWIM, TEMP_SOS_BASE_FOLDER, @"WINREWIM"),
                new LocalFolderConfig(PartitionType.MainOS, TEMP_SOS_BASE_FOLDER, @"MAINOS"),
            };

            private PartitionType _type;
            private string _baseFolder;
            private string _subFolder;

            public LocalFolderConfig(PartitionType type, string baseFolder, string subFolder)
            {
                _type = type;
                _baseFolder = baseFolder;
                _subFolder = subFolder;
            }
            public string GetFullPath()
            {
                // Plain concatenation with no separator added; for ESP this gives "SOS\" + "ESP\"
                // = "SOS\ESP\".
                return _baseFolder + _subFolder;
            }
            public string GetSubPath()
            {
                return _subFolder;
            }


            #region static function
            public static LocalFolderConfig FindLocalFolderConfig(PartitionType type)
            {
                // Returns null for a type with no row in the table, for example a PartitionType
                // value not listed above.
                return _localFolderConfigs.Find(f => f._type == type);
            }
            public static string GetSOSBaseFolder()
            {
                // These static getters dereference the Find result directly, so they depend on the
                // looked-up type being in the table; a missing row would make the field access
                // throw. With the current table, the SOS, SOSWIM and WINREWIM bases all come back
                // as "SOS\".
                return _localFolderConfigs.Find(f => f._type == PartitionType.TorritixSupport)._baseFolder;
            }
            public static string GetWimSubFolder(PartitionType type)
            {
                // Despite the name, this works for any listed type and returns its subfolder only;
                // for example, SOSWIM gives "SOSWIM" with no trailing separator.
                return _localFolderConfigs.Find(f => f._type == type)._subFolder;
            }
            public static string GetSosWimBaseFolder()
            {
                return _localFolderConfigs.Find(f => f._type == PartitionType.SOSWIM)._baseFolder;            
            }
            public static string GetWinReWimBaseFolder()
            {
                return _localFolderConfigs.Find(f => f._type == PartitionType.WINREWIM)._baseFolder;              
            }
            /// <summary>
            /// Get one file full name(including path of the file) of file on local disk
            /// </summary>
            /// <param name="baseDir">Base directory</param>
            /// <param name="targetPath">A file full name(including the file name of the file)</param>
            /// <returns>full path + file name</returns>
            public string GetLocalSavedFileFullPath(string baseDir, string targetPath)
            {
                // Example: baseDir "C:\work", the ESP entry and targetPath "efi\boot.efi" give
                // "C:\work\SOS\ESP\efi\boot.efi" before Utils.UnifyFileFullName normalizes it. The
                // backslash is inserted only after baseDir; targetPath is appended straight after
                // the full path.
                return Utils.UnifyFileFullName(baseDir + "\\" + GetFullPath() + targetPath);
            }
            #endregion

        }
        /// <summary>
        /// Describes how one partition's manifest is located and read: the part label selects the
        /// manifest file, and the file-node tag selects its entries.
        /// </summary>
        public class ManifestConfig
        {
            public PartitionType Type { get; private set; }

            private string _partLabel;
            public string XmlRootNodeTag { get; private set; }
            public string XmlFileNodeTag { get; private set; }
            public ManifestConfig(
                PartitionType type,
                string partLabel,
                string xmlRootNodeTag,
                string xmlFileNodeTag
            )
            {
                Type = type;
                _partLabel = partLabel;
                XmlRootNodeTag = xmlRootNodeTag;
                XmlFileNodeTag = xmlFileNodeTag;
            }
            /// <summary>
            /// Searches the static Manifests list. It returns null for a type without an entry
            /// there, such as Windows or MainOS.
            /// </summary>
            public static ManifestConfig GetManifestConfig(PartitionType type)
            {
                return Local.Manifests.Find(m => m.Type == type);
            }
            public bool ParseAllSubFiles(XmlNode partitionRootNode, out List<LocalFileInfo> localFiles)
            {
                localFiles = null;

                List<FullFileInfo> rvl = null;
                // Common.FileNodeConfig.Parse reads the children tagged XmlFileNodeTag ("filenode"
                // for every entry in Manifests) under the given partition node into FullFileInfo
                // records.
                bool isSuccessful = Common.FileNodeConfig.Parse(partitionRootNode, XmlFileNodeTag, null, null, out rvl);

               
                LogWrapper.Logger.FatalIf(isSuccessful, "Invalide partitionRootNode!");
                if (isSuccessful)
                {
                    // localFiles stays null both when parsing fails and when the partition lists
                    // no files; in the second case an error naming the partition type is logged.
                    if(rvl != null && 0 < rvl.Count)
                    {
                        localFiles = new List<LocalFileInfo>();
                        foreach (FullFileInfo file in rvl)
                        {
                            // Each parsed FullFileInfo is wrapped in a LocalFileInfo, keeping the
                            // order in which the manifest lists them.
                            LocalFileInfo localFile = new LocalFileInfo(file);
                            localFiles.Add(localFile);
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Error("No local files for " + this.Type.ToString());
                    }
                }
                return true;
            }
            public string GetManifestPath()
            {
                // The part label, not the PartitionType, is what selects the manifest path.
                return DorviNor.MainOSContents.GetPartLocalManPath(_partLabel);
            }
        }

        #endregion

        #region public static members
        /// <summary>
        /// Four partitions have manifests. All of them use "localfiles" as the root tag and
        /// "filenode" for each file entry. GetManifestConfig searches this list.
        /// </summary>
        public readonly static List<ManifestConfig> Manifests = new List<ManifestConfig>()
        {
            new ManifestConfig(PartitionType.TorritixSupport,   "DELLSUPPORT",    "localfiles",   "filenode"),
            new ManifestConfig(PartitionType.ESP,           "ESP",            "localfiles",   "filenode"),
            new ManifestConfig(PartitionType.SOSWIM,        "SOSWIM",         "localfiles",   "filenode"),
            new ManifestConfig(PartitionType.WINREWIM,      "WREWIM",         "localfiles",   "filenode"),            
        };
        #endregion
    }
    #endregion Data definition
}
