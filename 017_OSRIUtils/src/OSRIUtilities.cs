/*
 * Helpers for the bootable USB or SD key and for the Image partition used by OSRI.
 * GetBootableDriveName finds the key by probing for boot files on removable volumes.
 * CleanAppsAndDriversFromUSB takes the source drive from PartitionInfoMng, finds the key's NTFS
 * volume, and deletes its osri apps and drivers folders. CleanupImagePartition trims the current
 * disk's Image partition down to a given file list, formatting it when it holds nothing.
 * CopyIconStampToPaths copies an icon and AUTORUN.inf from the running program's drive into target
 * folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using utilities;
using diskmgmt;
using System.Reflection;
using SoltaDor;

namespace OSRIUtils
{
	/// <summary>
    /// General class to encapsulate functions used to OSRI.
    /// </summary>
	public class OSRIUtilities
	{
		/// <summary>
		/// Gets the bootable drive name.
		/// </summary>
		/// <param name="argBootableDriveName">The bootable drive name.</param>
        /// <param name="checkLegacyBootDevice">For boot mode checking</param>
		/// <returns><c>true</c>, if bootable drive name was found, <c>false</c> otherwise.</returns>
		public static bool GetBootableDriveName(out string argBootableDriveName, bool checkLegacyBootDevice = false) {
			bool result = false;
			argBootableDriveName = string.Empty;
			// Only USB or SD volumes are inspected, in the order findAllVolumes returns them, and
			// the first volume that qualifies wins.
			Volume[] volumes = Drive_Utilities.findAllVolumes();

			foreach (Volume volume in volumes) {
				if (Drive_Utilities.IsUSBDriver(volume) || Drive_Utilities.IsSDDriver(volume)) {
					string driveName = volume.logicalDrive;

					// An EFI loader at EFI\Boot\bootx64.efi qualifies a volume by itself. The
					// legacy pair sources\boot.wim and boot\boot.sdi is probed only when
					// checkLegacyBootDevice is true, and both files must exist.
					if (string.IsNullOrEmpty(driveName) == false) {
                        // EFI bootable
                        if (File.Exists(driveName + "\\EFI\\Boot\\bootx64.efi"))
                        {
							// The returned name ends with a separator, so callers can append
							// relative paths to it directly.
							argBootableDriveName = driveName + "\\";
							result = true;
							break;
						}
                        else if (checkLegacyBootDevice)
                        {
                            //legecy usb boot device
                            if (File.Exists(Path.Combine(driveName, "sources\\boot.wim")) && File.Exists(Path.Combine(driveName, "boot\\boot.sdi")))
                            {
                                argBootableDriveName = driveName + Path.DirectorySeparatorChar;
                                result = true;
                                break;
                            }
                        }
					}
				}
			}
			// When no volume qualifies, the out value stays an empty string and false is returned.
			return result;
		}

		/// <summary>
		/// Cleans the apps and drivers from USB.
		/// </summary>
		public static void CleanAppsAndDriversFromUSB() {
            // An empty source drive means no deployment key is known, so only an error is logged
            // and nothing is deleted.
            string osriDeploymentDrive = PartitionInfoMng.GetSourceDrive();
            if (!string.IsNullOrEmpty(osriDeploymentDrive))
            {
                LogWrapper.Logger.Info("Start looking for NTFS partition in USB by the bootable drive " + osriDeploymentDrive + ".");
                OSRIPartitionWrapper partitionWrapper = new OSRIPartitionWrapper();
                // The disk number that GetNTFSVolumeLetterInUSB reports is not used here.
                int dummyDiskNumber = 0;
                string volumeNameStr = partitionWrapper.GetNTFSVolumeLetterInUSB(osriDeploymentDrive, out dummyDiskNumber);
                if (!string.IsNullOrEmpty(volumeNameStr))
                {
                    string appsDir = Path.Combine(volumeNameStr, "osri\\apps");
                    // A failed deletion is only logged, so the drivers folder is still attempted
                    // after the apps folder fails.
                    if (!FileUtils.DeleteDirQuietly(appsDir, true))
                    {
                        LogWrapper.Logger.Error("System was unable to delete existing apps directory from bootable USB NTFS volume.");
                    }

                    string driversDir = Path.Combine(volumeNameStr, "osri\\drivers");
                    if (!FileUtils.DeleteDirQuietly(driversDir, true))
                    {
                        LogWrapper.Logger.Error("System was unable to delete existing driver directory from bootable USB NTFS volume.");
                    }
                    LogWrapper.Logger.Info("System has finished the clean-up of apps and driver folder from bootable USB NTFS volume " + volumeNameStr + ".");
                    return;
                }
                LogWrapper.Logger.Error("System was unable to find bootable USB NTFS volume name when doing the clean-up of apps and drivers folder.");
                return;
            }
            LogWrapper.Logger.Error("System was unable to find bootable USB volume name when doing the clean-up of apps and drivers folder.");
        }

        /// <summary>
        /// A null list leaves the partition untouched, whereas an empty list removes every file on
        /// it.
        /// </summary>
        public static void CleanupImagePartition(List<string> downloadList) {
            if (downloadList == null)
            {
                return;
            }
            // When no current disk is detected, disk 0 is used.
            var diskNum = OSRIDiskDetector.CurrentDiskNumber();
            uint diskNumber = 0;
            if (diskNum.HasValue)
            {
                diskNumber = (uint)diskNum.Value;
            }

            var partitionCollection = new OSRIPartitionCollection(diskNumber);
            // Nothing is done when the disk has no partition labelled as the Image partition.
            if (!partitionCollection.ContainsPartition(ReservedPartitionNames.IMAGE))
            {
                return;
            }
            string imagePartitionRoot = partitionCollection[ReservedPartitionNames.IMAGE].DriveLetter + ":\\";
            var streamingFileList = FileSysUtils.ScanFolderFiles(imagePartitionRoot);
            // A null or empty scan triggers a reformat of the volume as NTFS, passing the label
            // argument 'Image'. If formatting fails, the method stops before the folder cleanup.
            if (streamingFileList == null || streamingFileList.Count == 0) {
                LogWrapper.Logger.Info("The Image partition is empty, so format it!");
                if (PartitionUtils.FormatVolume(diskNumber, "Image", FileSystem.NTFS) == false) {
                    LogWrapper.Logger.Error("Fail to format the Image partition");
                    return;
                }
            }

            // A file is kept only when its FullName appears in downloadList by exact,
            // case-sensitive string equality, so list entries must be full paths spelled the same
            // way.
            foreach (FileInfo streamingFile in streamingFileList ?? new List<FileInfo>())
            {
                if (streamingFile.Exists && !downloadList.Contains(streamingFile.FullName))
                {
                    LogWrapper.Logger.Info("Deleting the file: " + streamingFile.FullName);
                    FileUtils.DeleteFileQuietly(streamingFile.FullName);
                }
            }

            // After the deletions, RemoveEmptyFolders is given each top-level subfolder of the
            // partition root.
            foreach (string subdir in Directory.GetDirectories(imagePartitionRoot))
            {
                LogWrapper.Logger.Info("Checking the subdir of " + subdir);
                FileSysUtils.RemoveEmptyFolders(subdir);
            }
        }

        /// <summary>
        /// Null or empty paths return at once. Both source files must exist before any copy starts;
        /// if one is missing, a warning is logged and nothing is copied.
        /// </summary>
        public static void CopyIconStampToPaths(string[] paths)
        {
            if (paths == null || paths.Length < 1)
            {
                return;
            }
            // Sources are read from the root of the drive that holds the entry assembly, under
            // apps\bin\Images. For example, a program at X:\apps\bin\tool.exe reads from X:\.
            string imagePath = Path.GetPathRoot(Assembly.GetEntryAssembly().Location);
            
            string autoRun = Path.Combine(imagePath, "apps\\bin\\Images\\AUTORUN.inf");

            if (Utils.IsCyberel())
            {
                if (!File.Exists(Path.Combine(imagePath, "apps\\bin\\Images\\SAOSCyberel.ico")))
                {
                    LogWrapper.Logger.Warn("Cyberel icon file does not exist in path:" + Path.Combine(imagePath, "apps\\bin\\Images\\SAOSCyberel.ico"));
                    return;
                }
                if (!File.Exists(autoRun))
                {
                    LogWrapper.Logger.Warn("AutoRun file does not exist in path:" + autoRun);
                    return;
                }

                // The shared AUTORUN.inf is rewritten in place before copying, so its icon
                // reference points at SAOSCyberel.ico. Running this again changes nothing, because
                // 'SAOSCyberel.ico' does not contain 'SAOS.ico'.
                string text = File.ReadAllText(autoRun);
                text = text.Replace("SAOS.ico", "SAOSCyberel.ico");
                File.WriteAllText(autoRun, text);

                foreach (string p in paths)
                {
                    // The CopyFileQuietly results are not checked, so the Debug line is logged
                    // even when a copy fails.
                    FileUtils.CopyFileQuietly(Path.Combine(imagePath, "apps\\bin\\Images\\SAOSCyberel.ico"), Path.Combine(p, "SAOSCyberel.ico"));
                    FileUtils.CopyFileQuietly(autoRun, Path.Combine(p, "AUTORUN.inf"));
                    LogWrapper.Logger.Debug("Cyberel icon and inf copied to path: " + p);
                }
            }
            else
            {

                if (!File.Exists(Path.Combine(imagePath, "apps\\bin\\Images\\SAOS.ico")))
                {
                    LogWrapper.Logger.Warn("Icon file does not exist in path:" + Path.Combine(imagePath, "apps\\bin\\Images\\SAOS.ico"));
                    return;
                }
                if (!File.Exists(autoRun))
                {
                    LogWrapper.Logger.Warn("AutoRun file does not exist in path:" + autoRun);
                    return;
                }


                foreach (string p in paths)
                {
                    FileUtils.CopyFileQuietly(Path.Combine(imagePath, "apps\\bin\\Images\\SAOS.ico"), Path.Combine(p, "SAOS.ico"));
                    FileUtils.CopyFileQuietly(autoRun, Path.Combine(p, "AUTORUN.inf"));
                    LogWrapper.Logger.Debug("Icon and inf copied to path: " + p);
                    
                }
            }
        }
    }
}
