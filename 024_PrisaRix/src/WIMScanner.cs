/*
 * Mounts the SOS and WinRE partitions and the WIM images stored on them, writes MD5 manifests of
 * selected files, decides whether a saved manifest is stale, and builds the lists of files to
 * scan. ScanSosWim and ScanWreWim mount a partition and call GetWimScanFile to refill the shared
 * static dictionaries SoswimFiles and WrewimFiles. They pass those dictionaries to ScanWim, which
 * mounts the WIM through DismUtils, calls generate_manifest, then unmounts the WIM before the
 * caller unmounts the partition. The file lists come from a base64-encoded XML config next to the
 * assembly, or from MainOSContents defaults when that config cannot be used. ExtendScanFiles
 * merges install entries into such a list, and isManifestExpired judges a manifest by its size and
 * age.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using LogWrapper;
using Microsoft.Dism;
using PrisaRix;
using DorviNor;
using static PrisaRix.sosinstaller;
using utilities;

namespace PrisaRix
{
    /// <summary>
    /// Functions used to provide Swim and Wim scanning related
    /// </summary>
    public class WimScanner
    {

        /// <summary>
        /// Progress callback for DISM operations; it logs progress.Current followed by a percent
        /// sign without scaling it against any total.
        /// </summary>
        public static void onDismProgress(DismProgress progress)
        {
            Logger.Info("{0}%", progress.Current);
        }
       


        /// <summary>
        /// Identification of various OS component
        /// </summary>
        public enum CompID
        {
            /// <summary>
            /// Every member needs an entry in _compIDPartLables, because isManifestExpired and
            /// generate_manifest look up their manifest label there. Only SOS and WRE can be
            /// mounted by TryMountPartition; the WIM members only select a manifest label.
            /// </summary>
            ESP = 0,
            SOS = 1,
            WRE = 2,
            SOSWIM=3,
            WREWIM=4,
        }
        /// <summary>
        /// Check if the local manifest file is expired
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        public static bool isManifestExpired(CompID comp)
        {
            Logger.Debug("isCheckExpired(): {0}", comp);
            // Stops with a fatal log when a CompID has no label, before the dictionary lookup
            // below would throw.
            LogWrapper.Logger.FatalIf(!(_compIDPartLables.ContainsKey(comp)), "isManifestExpired() Coding miss! Invalid CompID:" + comp.ToString());
            string path = MainOSContents.GetPartLocalManPath(_compIDPartLables[comp]);
            // Starts as true, so a missing file, an oversized file and any exception all report
            // the manifest as expired; only the fresh-file branch clears it.
            bool expired = true;
            long localManFileSize = 0;
            // check if file exists
            try
            {
                if (!File.Exists(path))
                {
                    Logger.Info("isManifestExpired file doesn't exist. Path:" + path);
                }
                else
                {
                    FileInfo fInfo = new FileInfo(path);
                    localManFileSize = fInfo.Length; // use an extra variable for safer efficiency to use it later
                    // The limit is 10 * 1000 * 1000 = 10,000,000 bytes. A file of exactly
                    // 10,000,000 bytes passes; one of 10,000,001 bytes is treated as corrupt,
                    // deleted and reported expired.
                    if (10 * 1000 * 1000 < localManFileSize)
                    {
                        Logger.Fatal("isManifestExpired Local manifest size is abnormal, might be corrupted! File:" + path + ", length:" + localManFileSize.ToString());
                        try
                        {
                            // A failed delete is only logged; the method still returns expired =
                            // true.
                            fInfo.Delete();
                            Logger.Info("isManifestExpired Corrupted local manifest was removed. File:" + path + ", length:" + localManFileSize.ToString());
                        }
                        catch (Exception eDel)
                        {
                            Logger.Error("isManifestExpired Failed to remove corrupted local manifest! File:" + path + ", length:" + localManFileSize.ToString()
                                + ", Exception:" + eDel);
                        }
                    }
                    else
                    {
                        Logger.Debug("isManifestExpired local manifest's size is correct. Path:" + path + ", length:" + localManFileSize.ToString());
                        // Both sides are local time. With ExpireSpan at 7 days, a file written 6
                        // days 23 hours ago is fresh. One written exactly 7 days ago is expired,
                        // because the comparison is strict.
                        TimeSpan timeDiff = DateTime.Now - fInfo.LastWriteTime;
                        if (timeDiff < ExpireSpan)
                        {
                            expired = false;
                        }
                        else
                        {
                            Logger.Info("isManifestExpired file is too old! Path:" + path + ", timeDiff:" + timeDiff);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // I/O errors while reading file info are swallowed and leave expired at true, so
                // callers treat an unreadable manifest as one to regenerate.
                Logger.Error("isManifestExpired Exception on checking manifest expiration: {0}", e.Message);
            }
            Logger.Debug("isManifestExpired exit. Path:" + path + ", expired:" + expired.ToString());
            return expired;
        }
        ///<summary>Check if the Partition has valid content of DSP or WinRE </summary>
        public static bool IsValidPartition(CompID partitionID)
        {
            Logger.Info("IsValidPartition partition:" + partitionID.ToString());
            string mountPoint;
            List<string> keyFiles;
            // Any ID other than SOS takes the WinRE branch. For ESP or the WIM IDs,
            // TryMountPartition below then returns false, so those IDs always report invalid.
            if (partitionID == CompID.SOS)
            {
                mountPoint = valid_check_mp_sos;
                keyFiles = key_files_sos;
            }
            else
            {
                mountPoint = valid_check_mp_winre;
                keyFiles = key_files_winre;
            }
            bool success;
            bool umountRet = false;
            // On mount failure no key files are checked and no unmount is attempted, because
            // nothing was mounted.
            success = TryMountPartition(partitionID, mountPoint);
            if (!success)
            {
                Logger.Error("IsValidPartition Mount partition {0} failed", partitionID);
            }
            else
            {
                Logger.Debug("IsValidPartition mount partition {0} succeeded. MountPoint:{1}", partitionID, mountPoint);
                string keyFile;
                // Every key file must exist under the mount point; the first missing one sets
                // success to false and stops the loop. Each list holds just the partition's WIM
                // relative path.
                foreach (string relPath in keyFiles)
                {
                    keyFile = Path.Combine(mountPoint, relPath);
                    if (!File.Exists(keyFile))
                    {
                        Logger.Error("IsValidPartition Key file {0} wasn't found for partition {1} !", keyFile, partitionID);
                        success = false;
                        break;
                    }
                }
                // The unmount result is only logged; it does not change the validity result
                // returned.
                umountRet = TryUnmountPartition(partitionID, mountPoint);
            }

            Logger.Info("IsValidPartition return PartID:{0}, success:{1}, unmountRet:{2}", partitionID, success, umountRet);
            return success;
        }

        /// <summary>
        /// Generate manifest for a given component
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="strMountPoint"></param>
        public static void generate_manifest(CompID comp, string strMountPoint, Dictionary<string, List<string>> files, string filePath = null)
        {
            Logger.Info("generate_manifest(): {0} @ {1}", comp, strMountPoint);
            Logger.FatalIf(!(_compIDPartLables.ContainsKey(comp)), "generate_manifest() Coding miss! Invalid CompID:" + comp.ToString());
            string path = MainOSContents.GetPartLocalManPath(_compIDPartLables[comp]);
            // A non-blank filePath overrides the label-based manifest path, so callers can write a
            // manifest elsewhere without changing the label table.
            if (!String.IsNullOrWhiteSpace(filePath))
                path = filePath;
            ManifestDumper dumper = new ManifestDumper(HashAlgorithmType.md5, null);
            // When the mount point is missing, no file nodes are generated, but dump is still
            // called and writes to path.
            if (Directory.Exists(strMountPoint))
            {
                dumper.gen_filenode_by_files(strMountPoint, files);
            }
            dumper.dump(path);
        }
        #region mount & unmount
        /// <summary>
        /// Try to mount partition
        /// </summary>
        /// <param name="part"></param>
        /// <param name="path"></param>
        /// <returns>true on mount success, false on fail</returns>
        public static bool TryMountPartition(CompID part, string path)
        {
            Logger.Info("Try to mount {0} @ {1}", part, path);
            bool ret = false;
            try
            {
                // Any existing directory at the mount point is removed recursively first. A
                // failure here is caught and reported as a failed mount.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                // Only SOS and WRE are mounted. Other IDs return false, although the directory
                // above has already been removed.
                switch (part)
                {
                    case CompID.SOS:
                        PartitionHelper.mount_dellsupport(path);
                        ret = true;
                        break;
                    case CompID.WRE:
                        PartitionHelper.mount_wre(path);
                        ret = true;
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception on mounting {0}: {1}", part, e.Message);
            }
            return ret;
        }//TryMountPartition
        /// <summary>
        /// Try to unmount partition
        /// </summary>
        /// <param name="part"></param>
        /// <param name="path"></param>
        /// <returns>true on unmount success, false on fail</returns>
        public static bool TryUnmountPartition(CompID part, string path)
        {
            Logger.Info("Try to unmount {0} @ {1}", part, path);
            bool ret = false;
            try
            {
                // A missing mount point directory is taken as already unmounted and returns true
                // without calling the helper.
                if (!Directory.Exists(path))
                {
                    return true;
                }
                // IDs other than SOS and WRE return false with nothing unmounted.
                switch (part)
                {
                    case CompID.SOS:
                        PartitionHelper.umount_dellsupport(path);
                        ret = true;
                        break;
                    case CompID.WRE:
                        PartitionHelper.umount_wre(path);
                        ret = true;
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception on unmounting {0}: {1}", part, e.Message);
            }
            return ret;
        }//TryUnmountPartition
        #endregion

        #region Scan Wim
        /// <summary>
        /// Scan SOS WIM
        /// </summary>
        /// <param name="comp">CompID.SOS only</param>
        /// <param name="partMP">Mount point of the SOS partition</param>
        /// <param name="wimRelPath">Relative path to the wim file(from SOS mount point)</param>
        /// <param name="wimMP">Mount point of the wim file</param>
        public static void ScanWim(CompID comp, string partMP, string wimRelPath, string wimMP, Dictionary<string, List<string>> ScanFiles )
        {
            Logger.Info("ScanWim(): comp={0}, partMP={1}, wimRelPath={2}, wimMP={3}", comp, partMP, wimRelPath, wimMP);
            // wimRelPath is joined to the partition mount point, so the partition must already be
            // mounted at partMP. A missing WIM returns before anything is mounted.
            string wimPath = Path.Combine(partMP, wimRelPath);
            Logger.Info("wimPath={0}", wimPath);
            if (!File.Exists(wimPath))
            {
                Logger.Info("Path not exist: {0}", wimPath);
                return;
            }
            // prepare WIM mount point
            if (Directory.Exists(wimMP) == true)
            {
                Logger.Info("{0} already exist, try unmount", wimMP);
                // A leftover mount at wimMP from an earlier run is unmounted first. Failure is
                // only logged and the mount below is still attempted.
                if (!DismUtils.Instance.UnmountImage(wimMP, false))
                {
                    Logger.Error("Failed to unmount WIM");
                }
            }
            

            // On mount failure the mount point directory is removed recursively so the next run
            // starts clean, and scanning is skipped.
            if (!DismUtils.Instance.MountImage(wimPath, wimMP, true))
            {
                Logger.Error("Failed to mount wim:{0}", wimPath);

                if (Directory.Exists(wimMP))
                {
                    try
                    {
                        Directory.Delete(wimMP, true);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Failed to remove WIM mount point {0}: {1}", wimMP, e.Message);
                    }
                }
                return;
            }
            // Guards against a reported mount success that left no directory to scan.
            if (!Directory.Exists(wimMP))
            {
                Logger.Error("{0} not exist, scanning aborted", wimMP);
                return;
            }
            try
            {
                Logger.Info("Start {0} scanning @ {1}", comp, wimMP);
                // Exceptions from manifest generation are caught here so the unmount and cleanup
                // below still run. The comp passed is SOSWIM or WREWIM, which selects the WIM
                // manifest label.
                generate_manifest(comp, wimMP, ScanFiles);
                
            }
            catch (Exception e)
            {
                Logger.Error("Exception on generating WIM manifest:{0}", e.Message);
            }
            if (Directory.Exists(wimMP))
            {
                if (!DismUtils.Instance.UnmountImage(wimMP, false))
                {
                    Logger.Error("Failed to unmount WIM");
                }
            }
            
            if (Directory.Exists(wimMP))
            {
                try
                {
                    // This is a non-recursive delete, which throws on a non-empty directory. If
                    // the unmount above failed and content remains, the error is logged and the
                    // folder stays.
                    Directory.Delete(wimMP);            
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to remove WIM mount point {0}: {1}", wimMP, e.Message);
                }
            }
        }
        public static void ScanWreWim()
        {
            // The partition is mounted under WRE, but the scan uses WREWIM so the manifest is
            // saved under the WIM's own label.
            CompID comp = CompID.WRE;
            Logger.Info("ScanWinreWim()");
            string strMountPoint = WreMP;
            if (!TryMountPartition(comp,strMountPoint))
            {
                Logger.Info("Mount partition {0} failed", comp);
                return;
            }
            // The scan lists are reloaded before every scan, replacing any entries added to
            // WrewimFiles and SoswimFiles since the last load.
            GetWimScanFile();
            ScanWim(CompID.WREWIM, WreMP, WreWimRelPath, WreWimMP, WrewimFiles);
            // Runs after ScanWim returns, whether or not a manifest was produced; the result is
            // only logged.
            bool result = TryUnmountPartition(comp,strMountPoint);
            Logger.Info("Unmount {0}: ret={1}", comp, result);
        }
        public static void ScanSosWim()
        {
            CompID comp = CompID.SOS;
            Logger.Info("ScanSosWim()");
            string strMountPoint = SosMP;
            if (!TryMountPartition(comp, strMountPoint))
            {
                Logger.Info("Mount partition {0} failed", comp);
                return;
            }
            GetWimScanFile();
            // Same sequence as ScanWreWim, using the SOS partition, sos.wim and the SOS file list.
            ScanWim(CompID.SOSWIM, SosMP, SosWimRelPath, SosWimMP, SoswimFiles);
            bool result = TryUnmountPartition(comp,strMountPoint);
            Logger.Info("Unmount {0}: ret={1}", comp, result);
        }
        #endregion


        #region Expand Wim
        public static void ExtendScanFiles(Dictionary<string, List<string>> fixedFiles, InstallEntry[] install_entries)
        {
            // A null or empty array leaves fixedFiles unchanged.
            if (install_entries != null && install_entries.Length > 0)
            {
                // go through all the files that would be cut out
                foreach (var e in install_entries)
                {
                    // Entries flagged for driver injection are not added to the scan list.
                    if (!e.DriverInject)
                    {
                        // The leading separator is stripped so the folder matches the relative
                        // keys used elsewhere. Example: dest "\sources\a.dll" gives dest "sources"
                        // and fileName "a.dll".
                        string dest = Path.GetDirectoryName(e.dest);
                        if (dest.StartsWith(Path.DirectorySeparatorChar.ToString()))
                            dest = dest.Substring(1);
                        string fileName = Path.GetFileName(e.dest);

                        // Keys are matched case-insensitively with the current culture, so
                        // "Sources" and "sources" count as one folder and the first such key
                        // receives the file.
                        if (fixedFiles.Keys.Where(x => (string.Equals(dest, x, StringComparison.CurrentCultureIgnoreCase))).Count() > 0)
                        {
                            string theKey = fixedFiles.Keys.Where(x => (string.Equals(dest, x, StringComparison.CurrentCultureIgnoreCase))).First();
                            // The name is added only when the list lacks it, ignoring case, and
                            // the list is not the single entry "*". A list of ["*"] stays as it
                            // is, while ["x.dll"] becomes ["x.dll", "a.dll"].
                            if (fixedFiles[theKey].Where(x => (string.Equals(fileName, x, StringComparison.CurrentCultureIgnoreCase))).Count() <= 0
                                && !(fixedFiles[theKey].Count == 1 && (fixedFiles[theKey].First().Equals("*"))))
                                fixedFiles[theKey].Add(fileName);
                        }
                        else
                            fixedFiles.Add(dest, new List<string> { fileName });
                    }
                }
            }
        }
        #endregion


        #region Parameters

        /// <summary>
        /// Maps each CompID to the label MainOSContents.GetPartLocalManPath turns into a manifest
        /// path, so each component and WIM keeps a separate manifest.
        /// </summary>
        private static readonly Dictionary<CompID, string> _compIDPartLables = new Dictionary<CompID, string> {
            {CompID.ESP, "ESP"}, {CompID.SOS, "DELLSUPPORT"}, {CompID.WRE, "WINRETOOLS"},
            {CompID.SOSWIM, "SOSWIM"},{ CompID.WREWIM, "WREWIM" }
        };
        /// <summary>
        /// Expire span of the local manifest
        /// </summary>
        public static readonly TimeSpan ExpireSpan = new TimeSpan(7, 0, 0, 0);
        public static readonly string LocalWimPath = Path.Combine(MainOSContents.ExcaliburDataFolder, "tempwim");
        public static readonly string WreMP = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\winre");
        /// <summary>
        /// Relative paths like this are resolved against the partition mount point in ScanWim and
        /// IsValidPartition.
        /// </summary>
        public static readonly string WreWimRelPath = @"recovery\windowsre\winre.wim";//based on relative path of the partition mount point
        public static readonly string WreWimReadyFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempwim\winre_ready.wim");
        public static readonly string WreWimTempFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempwim\winre_temp.wim");
        /// <summary>
        /// The date is taken once, when the type is initialized, so the folder name is fixed for
        /// the life of the process. A run started on a different day uses a different folder, so
        /// ScanWim's leftover-unmount step only finds leftovers from the same day.
        /// </summary>
        public static readonly string WreWimMP = Path.Combine(MainOSContents.ExcaliburDataFolder, string.Format(@"plugin\WreWim-{0}", DateTime.Now.ToString("yyyyMMdd")));
        public static readonly string RecToolsRelPath = @"sources\recovery\Tools"; //based on relative path of the partition mount point
        public static readonly string SosMP = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\dellsupport");
        public static readonly string SosWimRelPath = @"sources\sos.wim";//based on relative path of the partition mount point
        public static readonly string SosWimReadyFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempwim\sos_ready.wim");
        public static readonly string SosWimTempFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempwim\sos_temp.wim");
        /// <summary>
        /// Holds the same path as SosWimTempFullPath.
        /// </summary>
        public static readonly string BaseSosWimTempFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempwim\sos_temp.wim");
        public static readonly string BaseSosWimTempDriversFullPath = Path.Combine(MainOSContents.ExcaliburDataFolder, @"tempdrivers");
        public static readonly string SosWimMP = Path.Combine(MainOSContents.ExcaliburDataFolder, string.Format(@"plugin\SosWim-{0}", DateTime.Now.ToString("yyyyMMdd")));
        public static readonly string BaseSosWimMP = Path.Combine(MainOSContents.ExcaliburDataFolder, string.Format(@"plugin\BaseSosWim-{0}", DateTime.Now.ToString("yyyyMMdd")));
        
        
        /// <summary>
        /// Shared by all callers and filled by GetWimScanFile. Each load clears and refills both
        /// dictionaries, so a list passed to ScanWim reflects the most recent load plus any later
        /// ExtendScanFiles additions.
        /// </summary>
        public static Dictionary<string, List<string>> SoswimFiles = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> WrewimFiles = new Dictionary<string, List<string>>();
        /// <summary>
        /// Validity checks use mount points separate from the scan mount points, so
        /// IsValidPartition's recursive pre-mount delete never targets the scan folders.
        /// </summary>
        public static readonly string valid_check_mp_sos = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\vc-sos");
        public static readonly string valid_check_mp_winre = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\vc-winre");
        public static readonly List<string> key_files_sos = new List<string> { SosWimRelPath };
        public static readonly List<string> key_files_winre = new List<string> { WreWimRelPath };


        #endregion

        public static void GetWimScanFile()
        {
            // If parsing fails the partially filled dictionaries are cleared again. SOS then gets
            // the default file list under two folders, and WinRE gets the tools list under
            // RecToolsRelPath.
            if (!ParseWimScanFile())
            {
                Logger.Info("parse config file fail.use default file  for upgrade");
                SoswimFiles.Clear();
                WrewimFiles.Clear();
                SoswimFiles.Add(MainOSContents.SosWimScanPath, MainOSContents.soswimScanfiles);
                SoswimFiles.Add(MainOSContents.SosWimScanSecondPath, MainOSContents.soswimScanfiles);
                WrewimFiles.Add(RecToolsRelPath, MainOSContents.WreScanfiles);
            }
        }
        private static bool ParseWimScanFile()
        {
            bool bRet = false;
            try
            {
                const string strDecrypt = "decrypt";
                const string strfileTag = "file";
                // Cleared before any check so a failed parse never leaves the previous load's
                // lists in place.
                SoswimFiles.Clear();
                WrewimFiles.Clear();
                // The config is looked up in the folder of the assembly that declares this class,
                // not the working directory.
                string encryptWimScanPath = Path.Combine(Path.GetDirectoryName(MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location), MainOSContents.strEncryptWimFile);
                if (!File.Exists(encryptWimScanPath))
                {
                    Logger.Info("wim scan config file not exist! ");
                    return bRet;
                }
                // The decoded copy is written under a freshly generated temp path.
                string strTempPath = Path.Combine(Utils.GenerateRandomTempPath(strDecrypt), MainOSContents.strwimFileName);
                Logger.Debug("config file path:" + strTempPath);
                // The config is stored base64-encoded; FromBase64Transform turns it back into the
                // XML verified and loaded below.
                Base64Utils.EncodeOrDecodeBase64File(encryptWimScanPath, strTempPath, new FromBase64Transform());
                if (!File.Exists(strTempPath))
                {
                    Logger.Debug("wim scan file not exist:" + strTempPath);
                    return bRet;
                }
                // The decoded file must pass manifest verification before its XML is trusted. A
                // failure returns false, so the defaults are used instead.
                if (!UpdateChecker.verifyManifest(strTempPath,false))
                {
                    Logger.Debug("config file verify fail:" + strTempPath);
                    return bRet;
                }
                XmlDocument manifestFile = new XmlDocument();
                manifestFile.Load(strTempPath);
                XmlNodeList xnl = manifestFile.GetElementsByTagName(strfileTag);
                // Each file element supplies a container attribute plus path and name child nodes.
                // A missing attribute or node throws, which the catch below turns into false and a
                // fall-back to the defaults.
                for (int i = 0; i < xnl.Count; i++)
                {
                    string strContainer = xnl[i].Attributes[MainOSContents.strwimcontainer].Value;
                    Logger.Debug("strContainer name:" + strContainer);
                    string strFilePath = Utils.SelectSingleNode(xnl[i], MainOSContents.strFilePathTag).InnerText;
                    Logger.Debug("Filepath:" + strFilePath);
                    string strfileName = Utils.SelectSingleNode(xnl[i], MainOSContents.strFileNameTag).InnerText;
                    Logger.Debug("file name:" + strfileName);
                    // Elements whose container matches neither the WinRE nor the SOS value are
                    // skipped.
                    if (strContainer == MainOSContents.strWrecontainer)
                    {
                        // Names are appended without a duplicate check, so repeated elements give
                        // repeated entries.
                        if (WrewimFiles.ContainsKey(strFilePath))
                        {
                            WrewimFiles[strFilePath].Add(strfileName);
                        }
                        else
                        {
                            WrewimFiles.Add(strFilePath, new List<string>());
                            WrewimFiles[strFilePath].Add(strfileName);
                        }
                        
                    }
                    else if(strContainer == MainOSContents.strSoscontainer)
                    {
                        if (SoswimFiles.ContainsKey(strFilePath))
                        {
                            SoswimFiles[strFilePath].Add(strfileName);
                        }
                        else
                        {
                            SoswimFiles.Add(strFilePath, new List<string>());
                            SoswimFiles[strFilePath].Add(strfileName);
                        }
                    }
                }
                // Success is reported even when no file elements were found, which leaves both
                // dictionaries empty and keeps the defaults from being used.
                bRet = true;
            }
            catch (Exception e)
            {
                Logger.Error("parse config file fail:" + e.ToString());
                bRet = false;
            }
            return bRet;
        }

    }//class WIMScanner
}
