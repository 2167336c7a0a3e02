/*
 * Builds an XML manifest of files and saves it to disk. Each file gets one filenode holding its
 * path with a prefix removed, an MD5 or SHA-256 hash, and its size. The constructor lays down the
 * document skeleton. gen_filenode_by_path walks a directory tree recursively, and
 * gen_filenode_by_files scans chosen files or whole folders under a mount directory. Both append
 * filenodes to the same localfiles element through createHashNode and createSizeNode. dump then
 * writes the document over any existing file, and the three static dump_ methods each chain these
 * steps for one partition with their own hash type, scan root and ignore list.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace utilities
{
    public class ManifestDumper
    {
        /// <summary>
        /// Parent whose LastChild is the localfiles element every filenode goes into. It is either
        /// the custom root element or the document itself, whose XML declaration comes first so its
        /// last child is still localfiles. Appending any other child to it would send later
        /// filenodes elsewhere.
        /// </summary>
        private XmlNode _rootNode;

        /// <summary>
        /// Element and attribute names written into the manifest. A filenode holds a target_path
        /// element, then an md5 or sha2 element, then a size element, in that order.
        /// </summary>
        protected string tag_root             = "localfiles";
        protected string tag_filenode         = "filenode";
        protected string tag_targetpath       = "target_path";
        protected string tag_md5              = "md5";
        protected string tag_sha256           = "sha2";
        protected string tag_info             = "info";
        protected string tag_size             = "size";
        protected string tag_base_installer_path = "base_installer_path";
        protected string tag_version         = "version";
        protected string attribute_sos_version = "sosversion";

        /// <summary>
        /// Set once in the constructor. createHashNode writes a sha2 element for sha256 and an md5
        /// element for any other value.
        /// </summary>
        public  HashAlgorithmType HashType { get; private set; }

        private readonly XmlDocument _dumper = new XmlDocument();
        public ManifestDumper(HashAlgorithmType hashType = HashAlgorithmType.md5, string customRoot = null)
        {
            _dumper.AppendChild(_dumper.CreateXmlDeclaration("1.0",
                "utf-8", null));

            // With a custom root such as version, the document becomes a version element
            // containing localfiles, and gen_sos_version_info can later put an attribute on that
            // outer element.
            if (!string.IsNullOrEmpty(customRoot))
            {
                XmlNode custom = _dumper.AppendChild(_dumper.CreateElement(customRoot));
                custom.AppendChild(_dumper.CreateElement(tag_root));
                _rootNode = custom;
            }
            else
            {
                _dumper.AppendChild(_dumper.CreateElement(tag_root));
                // Without a custom root the document node is the parent; its Name is #document, so
                // gen_sos_version_info does nothing for such manifests.
                _rootNode = _dumper;
            }

            HashType = hashType;
        }

        /// <summary>
        /// Keys are folders relative to strMountdir and values list file names in that folder; a *
        /// entry scans the folder's whole tree instead. Stored paths have strMountdir removed:
        /// mount C:\m, key sources and file a.wim give \sources\a.wim. scanFiles must not be null,
        /// because Count is read first.
        /// </summary>
        public void gen_filenode_by_files(string strMountdir, Dictionary<string, List<string>> scanFiles)
        {
            if (scanFiles.Count == 0)
            {
                LogWrapper.Logger.Error("generate manifest fail because file count is zero");
                return;
            }

            foreach (KeyValuePair<string, List<string>> kv in scanFiles)
            {
                LogWrapper.Logger.Debug("Mountdir :" + strMountdir + ", relative dir:" + kv.Key);
                // An exception for one key is logged and the loop continues with the next key;
                // nodes added before the failure stay in the document.
                try
                {
                    string scanDir = Path.Combine(strMountdir, kv.Key);
                    // A missing folder and an empty file list are both skipped with the same
                    // warning.
                    if (!Directory.Exists(scanDir) || kv.Value.Count == 0)
                    {
                        LogWrapper.Logger.Warn(scanDir + " doesn't exist now skip to scan it.");
                        continue;
                    }

                    // A * anywhere in the list overrides the named files. The tree is walked with
                    // strMountdir as prefix and no ignore list, so only system-attributed entries
                    // are left out.
                    if (kv.Value.Exists(delegate (string s){ return String.Equals("*", s); }))
                    {
                        gen_filenode_by_path(scanDir, strMountdir, null);
                        continue;
                    }

                    foreach (string fileName in kv.Value)
                    {
                        string fullFilePath = Path.Combine(scanDir, fileName);
                        // Missing files only log a warning and get no node.
                        if (File.Exists(fullFilePath))
                        {
                            XmlNode filenode = _rootNode.LastChild.AppendChild(
                                    _dumper.CreateElement(tag_filenode, null));
                            XmlElement target_path = _dumper.CreateElement(tag_targetpath, null);
                            target_path.InnerText = fullFilePath.Replace(strMountdir, string.Empty);

                            filenode.AppendChild(target_path);

                            filenode.AppendChild(createHashNode(fullFilePath));
                            filenode.AppendChild(createSizeNode(fullFilePath));
                        }
                        else
                        {
                            LogWrapper.Logger.Warn(fullFilePath + " doesn't exist now skip to process it.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error("gen manifest xml:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds a filenode for each file under path and recurses into subfolders, so a folder's own
        /// files come before those of its subfolders. A non-empty pref is removed from stored paths
        /// and lets ignore_path entries be written relative to it. GetFiles and GetDirectories on
        /// the top-level path sit outside the try blocks, so a missing or unreadable path throws to
        /// the caller, while a failure on one child is silently skipped.
        /// </summary>
        public void gen_filenode_by_path(string path, string pref = null, List<string> ignore_path = null)
        {
            DirectoryInfo rootDirInfo = new DirectoryInfo(path);
            FileInfo[] childfiles = rootDirInfo.GetFiles();
            for (int i = 0; i < childfiles.Length; ++i)
            {
                FileInfo child = childfiles[i];
                try
                {
                    // Files and folders with the System attribute never appear in the manifest.
                    if (child.Attributes.HasFlag(FileAttributes.System))
                        continue;

                    if (ignore_path != null)
                    {
                        // An entry matches, case-insensitively, either the full path or the path
                        // with pref removed. For example, pref D:\src with entry \Logs matches
                        // D:\src\Logs.
                        if (ignore_path.Find(s => s.ToLower().Equals(child.FullName.ToLower())) != null
                                || (pref != null
                                && ignore_path.Find(s => s.ToLower().Equals(child.FullName.Replace(pref, string.Empty).ToLower())) != null))
                        {
                            continue;
                        }
                    }

                    XmlNode filenode = _rootNode.LastChild.AppendChild(
                            _dumper.CreateElement(tag_filenode, null));

                    XmlElement target_path = _dumper.CreateElement(tag_targetpath, null);
                    if (pref != null && pref != string.Empty)
                    {
                        target_path.InnerText = child.FullName.Replace(pref, string.Empty);
                    }
                    else
                    {
                        target_path.InnerText = child.FullName;
                    }

                    filenode.AppendChild(target_path);

                    filenode.AppendChild(createHashNode(child.FullName));
                    filenode.AppendChild(createSizeNode(child.FullName));
                }
                catch (Exception)
                {
                }
            }

            DirectoryInfo[] childfolders = rootDirInfo.GetDirectories();
            for (int i = 0; i < childfolders.Length; ++i)
            {
                DirectoryInfo child = childfolders[i];
                try
                {
                    if (child.Attributes.HasFlag(FileAttributes.System))
                        continue;

                    // Ignoring a folder skips its whole subtree, because the recursive call below
                    // is never made for it.
                    if (ignore_path != null)
                    {
                        if (ignore_path.Find(s => s.ToLower().Equals(child.FullName.ToLower())) != null
                                || (pref != null
                                && ignore_path.Find(s => s.ToLower().Equals(child.FullName.Replace(pref, string.Empty).ToLower())) != null))
                        {
                            continue;
                        }
                    }

                    gen_filenode_by_path(child.FullName, pref, ignore_path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Acts only when the root element is named version in any letter case, which happens when
        /// the constructor got that custom root. The attribute is left empty when the version
        /// lookup returns null.
        /// </summary>
        public void gen_sos_version_info() {
            if (string.Equals(_rootNode.Name, tag_version, StringComparison.InvariantCultureIgnoreCase)) {
                XmlAttribute attr_version = _rootNode.Attributes.Append(_dumper.CreateAttribute(attribute_sos_version));
                Version ver = UpdaterUtils.GetLocalBaseSOSWimVersion();
                if (ver != null)
                    attr_version.Value = ver.ToString();
                else
                    attr_version.Value = string.Empty;
            }
        }

        /// <summary>
        /// A null or empty path writes nothing. Otherwise the existing file is deleted, its folder
        /// is created and the whole document is saved, so a second call rewrites everything,
        /// including nodes added since.
        /// </summary>
        public void dump(string path)
        {
            if (path == null || path == string.Empty)
                return;

            if (File.Exists(path))
                File.Delete(path);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _dumper.Save(path);
        }

        public static void dump_dellsupport(string src)
        {
            string backupFilePath = DorviNor.MainOSContents.GetPartLocalManPath("DELLSUPPORT");
            // MD5 manifest. The ignore entries are relative to src because src is also passed as
            // the prefix. If src is missing, a manifest with an empty localfiles element is still
            // written.
            ManifestDumper dumper = new ManifestDumper(HashAlgorithmType.md5);
            if (Directory.Exists(src))
            {
                List<string> ignore = new List<string>(new string[]{ "\\Logs", "\\telemetry\\events.xml", "\\sources", "\\data" });
                dumper.gen_filenode_by_path(src, src, ignore);// dump and calc hash
            }
            dumper.dump(backupFilePath);
        }

        public static void dump_basesos(string src)
        {
            string basesosManifestlatestlocation = DorviNor.MainOSContents.GetPartLocalManPath("BASESOS");
            // SHA-256 manifest under a version root carrying the version attribute. Only the
            // sources folder under src is scanned, so stored paths begin with \sources\.
            ManifestDumper dumper = new ManifestDumper(HashAlgorithmType.sha256, "version");
            dumper.gen_sos_version_info();
            if (Directory.Exists(src))
            {
                List<string> files = new List<string>(new string[] { "*" });
                Dictionary<string, List<string>> scanfiles = new Dictionary<string, List<string>>();
                scanfiles.Add("sources", files);
                dumper.gen_filenode_by_files(src, scanfiles);
            }
            dumper.dump(basesosManifestlatestlocation);
        }

        /// <summary>
        /// Gen ESP manifeat
        /// </summary>
        /// <param name="src"></param>
        public static void dump_esp(string src)
        {
            string espMenifestLocation = DorviNor.MainOSContents.GetPartLocalManPath("ESP");
            // Only this EFI subfolder is scanned, but src is the prefix, so stored paths and the
            // ignore entry both start with \EFI\.
            string ESP_torritix_location = Path.Combine(src, "EFI\\Torritix");
            ManifestDumper dumper = new ManifestDumper(HashAlgorithmType.md5);
            if (Directory.Exists(ESP_torritix_location))
            {
                List<string> ignore = new List<string>(new string[] { "\\EFI\\Torritix\\Logs" });
                dumper.gen_filenode_by_path(ESP_torritix_location, src, ignore);// dump and calc hash
            }
            dumper.dump(espMenifestLocation);
        }

        private XmlElement createHashNode(string filePath)
        {
            XmlElement hashNode = null;
            // A missing file still gets a hash element with empty text, so every filenode keeps
            // the same three children.
            switch (HashType)
            {
                case HashAlgorithmType.sha256:
                    hashNode = _dumper.CreateElement(tag_sha256, null);
                    if (File.Exists(filePath))
                    {
                        hashNode.InnerText = Utils.GenSHA256HashStringFromFile(filePath);
                    }
                    break;
                default:
                    hashNode = _dumper.CreateElement(tag_md5, null);
                    if (File.Exists(filePath))
                    {
                        hashNode.InnerText = Utils.GenerateMD5FromFile(filePath);
                    }
                    break;
            }

            return hashNode;
        }

        private XmlElement createSizeNode(string filePath)
        {
            XmlElement hashNode = _dumper.CreateElement(tag_size, null);
            // An absent file is recorded with size 0, alongside the empty hash from
            // createHashNode.
            if (File.Exists(filePath))
            {
                hashNode.InnerText = FileUtils.GetFileLength(filePath).ToString();
            }
            else
            {
                hashNode.InnerText = "0";
            }

            return hashNode;
        }
    }
}
