/*
 * Copies the Windows and SOS backend manifests of a download folder into a ManifestCopy subfolder,
 * then reads those copies back. Build copies each manifest that exists. Parse walks
 * Backend.Partitions, loads the copy that matches each partition's manifest type, and collects the
 * files each partition lists. CalManifestHashString hashes the two copies into one string. Parse
 * and CalManifestHashString read only the copies under ManifestCopy, so Build must run first for
 * the same download folder. The version name and the hash are kept in two public static fields
 * that every caller shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LogWrapper;

namespace xmlhelper
{
    /// <summary>
    /// Holds only static members, so calls for different download folders all read and write the
    /// same two static fields.
    /// </summary>
    public class BackendManifestsCopy
    {
        private const string ManifestCopyBaseSubFolder = @"ManifestCopy";
        private const string DestWindowsFileName = @"manifest_windows_backend.xml";
        private const string DestSOSFileName = @"manifest_sos_backend.xml";

        /// <summary>
        /// Parse sets this from the first partition root that yields a version, and only while it
        /// is still empty. Nothing in this class clears it, so it keeps the first value it got
        /// across later Parse calls.
        /// </summary>
        public static string VerBuildName = string.Empty;
        /// <summary>
        /// CalManifestHashString clears this and then refills it with the combined hash of the two
        /// copied manifest files.
        /// </summary>
        public static string HashString = string.Empty;

        /// <summary>
        /// Copies the Windows manifest and then the SOS manifest into ManifestCopy. A missing
        /// source only logs a warning and counts as success. A failed Windows copy skips the SOS
        /// step and returns false.
        /// </summary>
        public static bool Build(string downloadBaseFullPath, bool isPrevious = false)
        {
            // With isPrevious the originals are taken from the previous subfolder, but the
            // destination below is still built from downloadBaseFullPath, so both cases write to
            // the same two destination files.
            string basePath = isPrevious ? Path.Combine(downloadBaseFullPath, @"previous") : downloadBaseFullPath;
            string orgWindowsFile = Backend.ManifestConfig.GetLocalManifestName(Backend.ManifestType.Windows, basePath);
            string orgSosFile = Backend.ManifestConfig.GetLocalManifestName(Backend.ManifestType.SOS, basePath);
            
            //previous in root folder of Download dir.
            string manifestCopyDir = utilities.Utils.UnifyFileFullName(downloadBaseFullPath + @"\" + BackendManifestsCopy.ManifestCopyBaseSubFolder);
            // CreateDirectory does nothing when the folder already exists, so repeated builds
            // reuse it.
            Directory.CreateDirectory(manifestCopyDir);
            string destWinFullPath = utilities.Utils.UnifyFileFullName(manifestCopyDir+ @"\" + BackendManifestsCopy.DestWindowsFileName);
            string destSosFullPath = utilities.Utils.UnifyFileFullName(manifestCopyDir + @"\" + BackendManifestsCopy.DestSOSFileName);

            bool isSuccess = false;
            if (!File.Exists(orgWindowsFile))
            {
                Logger.Warn("Original windows manifest doesn't exist. file:" + orgWindowsFile);
                isSuccess = true;
            }
            else
                isSuccess = utilities.Utils.CopyFile(orgWindowsFile, destWinFullPath);

            // The SOS copy runs only after the Windows step succeeded; when that step failed,
            // false is returned without touching the SOS file.
            if (isSuccess)
            {
                if (!File.Exists(orgSosFile))
                {
                    Logger.Warn("Original SOS manifest doesn't exist. file:" + orgSosFile);
                    isSuccess = true;
                }
                else
                    isSuccess = utilities.Utils.CopyFile(orgSosFile, destSosFullPath);
            }

            Logger.Info("BackendManifestsCopy.Build isSuccessful:" + isSuccess);

            return isSuccess;
        }

        /// <summary>
        /// Joins the SHA-256 strings of both files with a colon, and an empty SOS hash leaves only
        /// the Windows hash. For example, Windows hash A and SOS hash B give A:B, while A and an
        /// empty SOS hash give just A.
        /// </summary>
        public static string GenCombinedFilesHash(string winFile, string sosFile)
        {
            string hashString = string.Empty;
            hashString = CryptoUtilities.CryptoUtils.GenSHA256HashStringFromFile(winFile);


            string sosHashString = CryptoUtilities.CryptoUtils.GenSHA256HashStringFromFile(sosFile);

            if (!string.IsNullOrEmpty(sosHashString))
            {
                hashString += ":" + sosHashString;
            }

            return hashString;
        }

        public static void CalManifestHashString(string manifestPath)
        {
            // The field is cleared before hashing, so if the hash call throws, HashString is left
            // empty rather than holding the previous value.
            HashString = string.Empty;
            // These are the same destination paths Build writes, provided manifestPath is the
            // download folder that was passed to Build.
            string manifestCopyDir = utilities.Utils.UnifyFileFullName($@"{manifestPath}\{ManifestCopyBaseSubFolder}");
            string destWinFullPath = Path.Combine(manifestCopyDir, DestWindowsFileName);
            string destSosFullPath = Path.Combine(manifestCopyDir, DestSOSFileName);

            HashString= GenCombinedFilesHash(destWinFullPath, destSosFullPath);
        }

        /// <summary>
        /// Fills partitionFiles with the non-empty file list of each partition, read from the copy
        /// for that partition's manifest type. Returns true only when every partition was either
        /// skipped for a missing copy or parsed. Any load, root or parse failure stops the loop and
        /// returns false, and an empty partition list also returns false.
        /// </summary>
        public static bool Parse(string downloadBaseFullPath, out Dictionary<PartitionType, List<BackendFileInfo>> partitionFiles)
        {
            // The dictionary is created before anything can fail, so callers get one even on
            // false. It may hold lists from partitions that were handled before the failure.
            partitionFiles = new Dictionary<PartitionType, List<BackendFileInfo>>();

            bool isSuccess = false;

            string manifestCopyDir = utilities.Utils.UnifyFileFullName(downloadBaseFullPath + @"\" + BackendManifestsCopy.ManifestCopyBaseSubFolder);

            try
            {
                isSuccess = false;

                // isSuccess is reset at the start of each pass, so after the loop it shows whether
                // the final pass finished. A break always leaves it false.
                foreach (Backend.PartitionConfig partition in Backend.Partitions)
                {
                    isSuccess = false;

                    Backend.ManifestConfig manifestConfig = partition.GetManifestConfig();
                    // Any manifest type other than Windows maps to the SOS copy.
                    string fileName = Backend.ManifestType.Windows == manifestConfig.Type ? DestWindowsFileName : DestSOSFileName;
                    string destManifestFullPath = utilities.Utils.UnifyFileFullName(manifestCopyDir + @"\" + fileName);

                    // A missing copy is not an error. The partition is skipped with the flag set
                    // true, so a skip on the last partition still ends in success.
                    if (!File.Exists(destManifestFullPath))
                    {
                        Logger.Warn("destManifestFullPath " + destManifestFullPath + " doesn't exist.");
                        isSuccess = true;
                        continue;
                    }

                    // A null node means the copy could not be loaded; this ends the loop with
                    // false.
                    var contentNode = utilities.UpdateChecker.GetSignedManifestContentNode(destManifestFullPath, false, false);
                    if (contentNode == null)
                    {
                        Logger.Fatal("Loading manifest failed: " + destManifestFullPath);
                        break;
                    }
                    
                    var rootNode = utilities.Utils.SelectSingleNode(contentNode, manifestConfig.XmlRootNodeTag);
                    if (rootNode == null)
                    {
                        Logger.Fatal("rootNodes illegal. rootTag:" + manifestConfig.XmlRootNodeTag + ", Manifest: " + destManifestFullPath);
                        break;
                    }


                    // Only the file list is kept. The delete and registry lists this call returns
                    // are dropped here.
                    isSuccess = partition.ParseAllSubFiles(rootNode, out List<BackendFileInfo> fileList, out List<DeleteNodeInfo> deleteFiles, out List<RegistryChangeInfo> regChangeFiles);
                    if (!isSuccess)
                    {
                        Logger.Fatal("Parse partition files failed. Partition" + partition.Type.ToString() + ", manifest:" + destManifestFullPath);
                        break;
                    }
                    if (fileList != null && 0 < fileList.Count)
                    {
                        // Dictionary.Add throws on a repeated partition type, and the catch below
                        // then makes the whole result false.
                        partitionFiles.Add(partition.Type, fileList);
                    }
                    else
                        Logger.Warn("BackendManifestsCopy.Parse no updated file for partition " + partition.Type.ToString() + ", manifest:" + destManifestFullPath);

                    isSuccess = true;

                    // Only the first partition root that yields a version sets the static name;
                    // later partitions and later calls keep it.
                    if (string.IsNullOrEmpty(VerBuildName))
                    {
                        utilities.ExcaliburVersion pkgVer = null;
                        Backend.SOSVerConfig.Parse(rootNode, out pkgVer);
                        if (pkgVer != null)
                        {
                            VerBuildName = pkgVer?.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BackendManifestsCopy.Parse Exception:" + ex);
                isSuccess = false;
            }


            Logger.Info("BackendManifestsCopy.Parse isSuccessful:" + isSuccess);

            return isSuccess;
        }
    }






}
