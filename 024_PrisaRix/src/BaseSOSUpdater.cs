/*
 * Installs an updated SOS wim onto the DSP mount point and then sets up the ESP and BCD stores so
 * the new image can boot. UpdateBaseSOS runs the chain in a fixed order: it copies the downloaded
 * sos.wim to a temp path, unzips the driver packages, mounts that temp wim through DISM to add the
 * drivers, copies the result onto the DSP, and then copies the other files in sources.
 * SetupBCDForBaseWim runs last and is the only step that can turn the result into SUCCESS. Any
 * earlier failure returns UPDATE_BASESOS_FAIL at once, so each later step can rely on the temp
 * files made before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static PrisaRix.sosinstaller;
using xmlhelper;
using utilities;
using Microsoft.Dism;
using OSRIUtils;
using DorviNor;

namespace PrisaRix
{
    public class BaseSOSUpdater
    {
        /// <summary>
        /// BCD element ID read from each OS loader object in DeleteSOSBCDEntry; the element's
        /// string form is searched for the sos.wim path.
        /// </summary>
        private const uint ApplicationDeviceElement = 0x11000001;

        /// <summary>
        /// Files already copied are not rolled back when a later step fails. needRebuildESPFolder
        /// is only passed on to SetupBCDForBaseWim.
        /// </summary>
        public static InternalInstallResult UpdateBaseSOS(string srcRootDir, string dspMountPoint, string espMountPoint, bool needRebuildESPFolder)
        {
            InternalInstallResult ret = InternalInstallResult.UPDATE_BASESOS_FAIL;
            string srcBaseSosFolder = Path.Combine(srcRootDir, "BaseSOS");
            if (!Directory.Exists(srcBaseSosFolder))
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot find the source file folder " + srcBaseSosFolder);
                return ret;
            }

            string baseSosWimPath = Path.Combine(srcBaseSosFolder, WimScanner.SosWimRelPath);
            if (!File.Exists(baseSosWimPath))
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot find the source file " + baseSosWimPath);
                return ret;
            }
            // The drivers go into a temp copy, so the wim under srcRootDir stays as downloaded.
            // The DSP wim is replaced only after driver injection has succeeded.
            if (!FileUtils.CopyFileQuietly(baseSosWimPath, WimScanner.BaseSosWimTempFullPath))
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot copy source file " + baseSosWimPath + " to temp file " + WimScanner.BaseSosWimTempFullPath);
                return ret;
            }

            string srcDriversPath = Path.Combine(srcBaseSosFolder, "drivers");
            if (!extractAllDrivers(srcDriversPath, WimScanner.BaseSosWimTempDriversFullPath))
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot extract drivers from " + srcDriversPath + " to temp folder " + WimScanner.BaseSosWimTempDriversFullPath);
                return ret;
            }
            // injectDrivers points DISM at the unzipped folder tree rather than at the zips, so
            // extraction has to finish first.
            if (!injectDrivers(WimScanner.BaseSosWimTempFullPath, WimScanner.BaseSosWimTempDriversFullPath))
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot inject drivers from " + WimScanner.BaseSosWimTempDriversFullPath + " to wim file " + WimScanner.BaseSosWimTempFullPath);
                return ret;
            }

            string dspSOSWimPath = Path.Combine(dspMountPoint, WimScanner.SosWimRelPath);
            // If this copy fails, both the remaining sources files and the BCD setup are skipped,
            // and the result stays at the failure value.
            if (FileUtils.CopyFileQuietly(WimScanner.BaseSosWimTempFullPath, dspSOSWimPath))
            {
                LogWrapper.Logger.Info("Finished update the base sos.wim. Now start to copy other files...");

                // Copy the sources folder to DSP
                string srcSourceDir = Path.Combine(srcBaseSosFolder, "sources");
                string[] files = Directory.GetFiles(srcSourceDir, "*", SearchOption.TopDirectoryOnly);
                if (files != null && files.Count() > 0)
                {
                    foreach (string f in files)
                    {
                        string filename = Path.GetFileName(f);
                        // A file named sos.wim here is skipped because the DSP wim was just
                        // written from the driver-injected temp copy. Files named BCD are skipped
                        // too. Both names are matched ignoring case.
                        if (string.Equals(filename, "sos.wim", StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        if (string.Equals(filename, "BCD", StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        string dstPath = Path.Combine(dspMountPoint, "sources", filename);
                        
                        // A failed copy of one file is only logged; the loop goes on and the
                        // overall result is unaffected.
                        if (FileUtils.CopyFileQuietly(f, dstPath))
                        {
                            LogWrapper.Logger.Info("Finished to update file " + f + " to " + dstPath);
                        }
                        else
                        {
                            LogWrapper.Logger.Error("Failed to update file " + f + " to " + dstPath);
                        }
                    }
                }

                // The final result comes only from this call; the file copies above never set
                // SUCCESS themselves.
                ret = SetupBCDForBaseWim(srcRootDir, Path.Combine(dspMountPoint, "sources"), espMountPoint, needRebuildESPFolder);
            }
            else
            {
                LogWrapper.Logger.Error("BaseSOSUpdater cannot copy " + dspSOSWimPath);
            }

            return ret;
        }

        /// <summary>
        /// Opens the BCD store at storePath and deletes every OS loader object whose application
        /// device element contains \sources\sos.wim, ignoring case, so a device string ending in
        /// \sources\SOS.WIM also matches. A null enumeration returns with nothing deleted. Any
        /// exception is logged and swallowed, and objects deleted before it stay deleted.
        /// </summary>
        private static void DeleteSOSBCDEntry(string storePath)
        {
            try
            {
                WmiBcdstore store = new WmiBcdstore(storePath);
                BCDObject[] objArray = store.EnumerateObjects(BCDObjectType.BCDAPPLICATION_OSLOADER);
                if (objArray == null)
                {
                    return;
                }
                else
                {
                    List<BCDObject> objList = objArray.ToList();
                    objList.ForEach(obj => 
                    {
                        if (obj.GetElement(ApplicationDeviceElement).ToString().IndexOf("\\sources\\sos.wim", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            store.DeleteObject(obj.Id);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("DestorySOSBCDEntry exception: {0}", ex));
            }
        }

        /// <summary>
        /// Returns SUCCESS only when the ESP rebuild (if one was asked for) finished, the SOS BCD
        /// file exists on the ESP, and both BCD calls succeed. Any exception leaves the result at
        /// UPDATE_BASESOS_FAIL.
        /// </summary>
        private static InternalInstallResult SetupBCDForBaseWim(string downloadFilesRootFolder, string dspWimFileFolder, string espRoot, bool needRebuildESP)
        {
            LogWrapper.Logger.Info(string.Format("Start setup BCD for new base wim, need rebuild ESP={0}?", needRebuildESP));
            InternalInstallResult ret = InternalInstallResult.UPDATE_BASESOS_FAIL;

            // Rebuild SOS related ESP files
            try
            {
                string espSOSPath = Path.Combine(espRoot, "EFI\\Torritix\\SOS");
                string espSosBCDPath = Path.Combine(espSOSPath, "BCD");

                string espMainSosPath = Path.Combine(espRoot, "EFI\\Microsoft\\Boot");
                bool rebuildESPFinished = false;

                // When needRebuildESP is false, the SOS folder on the ESP is used as it stands,
                // and only the BCD entries below are written.
                if (needRebuildESP)
                {
                    // The SOS folder is seeded with a copy of EFI\Microsoft\Boot minus the
                    // excluded files, and then the downloaded SOS BCD and a bootx64.efi are laid
                    // on top. Each step runs only if the one before it succeeded, so
                    // rebuildESPFinished becomes true only after all of them.
                    if (Directory.Exists(espMainSosPath))
                    {
                        // Copy ESP files from the ESP root-folder-hierachy to the SOS root-folder-hierarchy
                        if (FileUtils.CopyDirectory(espMainSosPath, espSOSPath, MainOSContents.EFI_EXCLUDE_FILES_COPY_FROM_SYSTEM))
                        {
                            LogWrapper.Logger.Info("SetupBCDForBaseWim finished copy boot files from " + espMainSosPath + " to " + espSOSPath);

                            string downloadSOSBCDFile = Path.Combine(downloadFilesRootFolder, "BaseSOS", "boot\\EFI\\Torritix\\SOS", "BCD");
                            if (File.Exists(downloadSOSBCDFile))
                            {
                                if (FileUtils.CopyFileQuietly(downloadSOSBCDFile, espSosBCDPath))
                                {
                                    LogWrapper.Logger.Info("Finished to copy SOS BCD file to the boot folder " + espSOSPath);

                                    string downloadBootFile = Path.Combine(downloadFilesRootFolder, "SOS\\ESP\\EFI\\Torritix\\SOS\\bootx64.efi");

                                    string srcBootFile = downloadBootFile;
                                    // Falls back to the ESP's own EFI\Boot\bootx64.efi when the
                                    // downloaded SOS loader is missing. If neither file exists,
                                    // the rebuild fails.
                                    if (!File.Exists(srcBootFile))
                                    {
                                        LogWrapper.Logger.Warn("Cannot find the SOS boot loader file from " + downloadBootFile + ", now switch to use the file in " + espRoot + "\\EFI\\Boot.");
                                        srcBootFile = Path.Combine(espRoot, "EFI\\Boot\\bootx64.efi");
                                    }

                                    if (File.Exists(srcBootFile))
                                    {
                                        string dstBootFile = Path.Combine(espSOSPath, "bootx64.efi");
                                        if (FileUtils.CopyFileQuietly(srcBootFile, dstBootFile))
                                        {
                                            LogWrapper.Logger.Info("Finished to copy SOS boot loader file from " + srcBootFile + " to " + dstBootFile + ". Rebuild ESP done!");
                                            rebuildESPFinished = true;
                                        }
                                        else
                                        {
                                            LogWrapper.Logger.Error("Cannot copy loader file from " + srcBootFile + " to " + dstBootFile + ", failed to rebuild ESP for the new wim.");
                                        }

                                    }
                                    else
                                    {
                                        LogWrapper.Logger.Error("Cannot find boot loader file from " + srcBootFile + ", failed to update ESP for the new wim.");
                                    }
                                }
                                else
                                {
                                    LogWrapper.Logger.Error("Failed to copy SOS BCD store file from " + downloadSOSBCDFile + " to " + espSosBCDPath + ", stop to rebuild ESP for th new wim.");
                                }
                            }
                            else
                            {
                                LogWrapper.Logger.Error("Cannot find SOS BCD store file " + downloadSOSBCDFile + ", stop to rebuild ESP for the new wim.");
                            }
                        }
                        else
                        {
                            LogWrapper.Logger.Error("Failed to copy boot files from folder " + espMainSosPath + " to " + espSOSPath + " on the ESP. Stop rebuild the ESP content.");
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Error("Cannot find Microsoft main boot folder " + espMainSosPath + " on the ESP. Stop rebuild the ESP content.");
                    }
                }
                else
                {
                    rebuildESPFinished = true;
                }

                // Short-circuit order matters: the SOS entry goes into the SOS BCD first, and the
                // main EFI\Microsoft\Boot\BCD store is touched only if every earlier check passed.
                // GetPathRoot of the system directory gives the OS volume root, so
                // C:\Windows\system32 becomes C:\.
                if (rebuildESPFinished && File.Exists(espSosBCDPath)
                    && Singleton<BCDGenerator>.Instance.CreateSOSEntryFromMainOS(espSosBCDPath, Path.GetPathRoot(Environment.SystemDirectory), string.Empty, 0u, "en-US")
                    && OSUtilities.CreateSOSBootEntry(Path.Combine(espMainSosPath, "BCD")))
                {
                    LogWrapper.Logger.Info("Finished to rebuild the ESP for the new sos wim.");
                    ret = InternalInstallResult.SUCCESS;
                }
                else
                {
                    LogWrapper.Logger.Error(string.Format("Failed to update the ESP for the new sos wim. rebuildESPFinished={0}, SOS BCD File Existed={1}", rebuildESPFinished, File.Exists(espSosBCDPath)));
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Exception found in SetupBCDForBaseWim: {0}", ex));
            }

            LogWrapper.Logger.Info(string.Format("Leaving the SetupBCDForBaseWim with the result {0}", ret));

            return ret;
        }

        /// <summary>
        /// Unzips every .zip at any depth under srcDrvPath into dstDrvPath\&lt;zip name without
        /// extension&gt;, so drivers\net\wifi.zip goes to dstDrvPath\wifi. Zips with the same name
        /// in different subfolders extract into the same folder. Stops at the first zip that throws
        /// and returns false; with no zips it returns true.
        /// </summary>
        private static bool extractAllDrivers(string srcDrvPath, string dstDrvPath)
        {
            bool ret = true;
            string[] files = Directory.GetFiles(srcDrvPath, "*.zip", SearchOption.AllDirectories);
            ZipCompress zipUtility = new ZipCompress();
            foreach (string file in files)
            {
                try
                {
                    string targetDriverFolderName = Path.GetFileNameWithoutExtension(file);
                    string targetUnzipFolder = Path.Combine(dstDrvPath, targetDriverFolderName);
                    zipUtility.ExtractZipFile(file, targetUnzipFolder, true, null);
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error("Extract driver(" + file + ") error: " + ex.Message);
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mounts the temp wim at WimScanner.BaseSosWimMP using image index 1, adds the drivers
        /// under driversRootPath through a DISM session, and then unmounts. Returns true once the
        /// mount succeeded and the later calls returned without throwing. A failed mount or any
        /// exception returns false.
        /// </summary>
        private static bool injectDrivers(string wimFilePath, string driversRootPath)
        {
            bool ret = false;
            try
            {
                // Cleans the wim mount point under the plugin data folder before mounting; the
                // finally block cleans it again whether or not the run succeeded.
                DismUtils.Instance.CleanupWimPoint(Path.Combine(MainOSContents.ExcaliburDataFolder, "plugin"));
                if (DismUtils.Instance.MountImage(wimFilePath, WimScanner.BaseSosWimMP, false, 1, null, null))
                {
                    DismSession session = DismUtils.Instance.OpenSessionForWimImage(WimScanner.BaseSosWimMP);
                    // A null session skips adding drivers, but the image is still unmounted.
                    if (session != null)
                    {
                        DismUtils.Instance.AddDriver(session, driversRootPath, true, true);
                        DismUtils.Instance.CloseSessionForWimImage(session);
                    }
                    DismUtils.Instance.UnmountAndClean(WimScanner.BaseSosWimMP, null, true);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to inject drivers from {0} into {1} with exception: {2}", driversRootPath, wimFilePath, ex));
                ret = false;
            }
            finally
            {
                //remove the temp folder.
                DismUtils.Instance.CleanupWimPoint(Path.Combine(MainOSContents.ExcaliburDataFolder, "plugin"));
            }

            return ret;
        }
    }
}
