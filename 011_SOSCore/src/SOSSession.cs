/*
 * Works out, once per process in the static constructor, how the system was booted and exposes the
 * outcome through read-only static properties. The constructor compares the root of the entry
 * assembly with the root of the System folder. It then checks for a source drive, the SOS
 * environment and a RAM disk device, giving local, external (CD or USB), non-SOS, ISO and RAM-disk
 * cases. The CD, USB and ISO cases scan drives for .wim/.swm images. The USB case also locates,
 * through storage WMI classes, the NTFS volume with the most free space on the same disk and
 * verifies critical manifests there. The fields are set only in the constructor and are not
 * changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SOSCore
{
    /// <summary>
    /// class to wrap seesion, drive info
    /// </summary>
    public static class SOSSession
    {
        /// <summary>
        /// Defaults that hold unless a branch of the static constructor overrides them; the
        /// external-boot branch leaves several untouched when the drive is neither CD-ROM nor USB.
        /// </summary>
        private static bool _isBootDriveReadOnly = false;
        private static bool _isBootDriveExternal = false;
        private static bool _isBootDriveRamDisk = false;
        private static bool _isSecondPartitionReadOnly = false;
        private static bool _isExternalOsMediaAvailable = false;
        private static String _driveLetterExternalOsMediaPartition = string.Empty;
        private static String _driveLetterBootPartition = string.Empty;
        /// <summary>
        /// Starts as true, so an external boot on a drive that is neither CD-ROM nor USB still
        /// reports that drivers load from the external store.
        /// </summary>
        private static bool _isLoadRequiredFromExternalDriverStore = true;

        /// <summary>
        /// Image extensions, compared with exact case, so ".WIM" does not match.
        /// </summary>
        private static List<String> _lstOfFileExtensions = new List<string>() { ".wim", ".swm" };

        /// <summary>
        /// Paths relative to the second USB partition root; every one must pass
        /// UpdateChecker.VerifyManifest for IsSecondPartitionReadOnly to be true.
        /// </summary>
        private static List<String> _critialFilePathList = new List<string>()
        {
            @"Media\Apps\Manifests\primaryappmanifest.xml",
            @"Media\drivers\Manifests\primarydrivermanifest.xml",
            @"Media\OS\Filelist.xml",
            "packageinfo.xml"
        };

        static SOSSession()
        {
            LogWrapper.Logger.Debug("SOSSession-->Initialization Started");

            // Roots that differ are treated as a local boot; matching roots pass the decision on
            // to the source drive check.
            var root = Path.GetPathRoot(Assembly.GetEntryAssembly().Location);

            var sysRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

            var S = SoltaDor.PartitionInfoMng.GetSourceDrive();
            var D = SoltaDor.PartitionInfoMng.GetMountedDriveRoot(SoltaDor.PartitionType.TorritixSupport);

            LogWrapper.Logger.Debug("SOSSession--> root=" + root + ", sysRoot=" + sysRoot + ", SourceDrive=" + S + ", DSP Partition=" + D);

            // String.Compare with ignoreCase true, so "C:\" and "c:\" count as the same root.
            if (String.Compare(root, sysRoot, true) != 0)
            {
                // local boot
                LogWrapper.Logger.Debug("Encountered Local boot");
                // In the local case the source drive becomes the boot partition and no external
                // media or driver store is used; the read-only, external and RAM-disk flags keep
                // their false defaults.
                _driveLetterBootPartition = S;
                _isExternalOsMediaAvailable = false;
                _isLoadRequiredFromExternalDriverStore = false;
            }
            else if (!String.IsNullOrEmpty(S))
            {
                // external boot
                LogWrapper.Logger.Debug("Encountered External boot Drive Letter:" + S);

                _driveLetterBootPartition = S;
                _isBootDriveExternal = true;
                _isBootDriveRamDisk = false;
                // The source drive is expected as a root such as "E:\", since IsUSBDrive matches
                // it against WMI names that carry a trailing backslash.
                DriveInfo bootPartitionInfo = new DriveInfo(S);

                // Looked up before the drive type is tested, so the WMI volume search runs for
                // CD-ROM boots as well.
                var secondPartitionDriveLetter = GetLargestNTFSVolumeLetterInUSB(S);
                DriveInfo secondPartitionInfo = null;
                if (!String.IsNullOrEmpty(secondPartitionDriveLetter))
                {
                    secondPartitionInfo = new DriveInfo(secondPartitionDriveLetter);
                }
                // Check if D drive is the CD drive
                if (bootPartitionInfo.DriveType == DriveType.CDRom)
                {
                    _isExternalOsMediaAvailable = CheckForFileExtenstionExistsInDrive(_lstOfFileExtensions, S);
                    _driveLetterExternalOsMediaPartition = _driveLetterBootPartition;
                    _isBootDriveRamDisk = false;
                    _isLoadRequiredFromExternalDriverStore = true;
                    _isSecondPartitionReadOnly = false;
                    _isBootDriveReadOnly = true;
                    LogWrapper.Logger.Debug(string.Format("External Boot Drive is of Type CD/DVD with Second partition ={0} and isSecondPartitionReadOnly={1}", secondPartitionInfo, _isSecondPartitionReadOnly));
                }

                // Check if D drive is the USB drive
                if (bootPartitionInfo.DriveType ==
                    DriveType.Removable && IsUSBDrive(S)) //removable drive namely floppy, memory card or pendrive
                {
                    // An empty letter means no NTFS volume was found on the USB disk, so the media
                    // flag and the second-partition flag stay false.
                    if (secondPartitionDriveLetter != string.Empty)
                    {
                        var isExtOSMediaPresent = CheckForFileExtenstionExistsInDrive(_lstOfFileExtensions,
                            secondPartitionDriveLetter);
                        // Set from the manifest check on that partition, whether or not an image
                        // was found.
                        _isSecondPartitionReadOnly =
                            CheckForAllCriticalFilesExist(secondPartitionDriveLetter, _critialFilePathList);
                        if (isExtOSMediaPresent)
                        {
                            _driveLetterExternalOsMediaPartition = secondPartitionDriveLetter;
                            _isExternalOsMediaAvailable = true;
                        }
                    }

                    LogWrapper.Logger.Debug(string.Format("External Boot Drive is of Type USB with Second partition ={0} and isSecondPartitionReadOnly={1}", secondPartitionInfo, _isSecondPartitionReadOnly));
                }
            }
            else if(!utilities.Utils.IsSOSEnvironment())
            {
                // Outside the SOS environment the System folder root acts as the boot partition,
                // with no external media.
                _driveLetterBootPartition = sysRoot;
                _isExternalOsMediaAvailable = false;
                _isLoadRequiredFromExternalDriverStore = false;
            }
            else
            {
                // cloud boot from ram disk or virtual cdrom
                _driveLetterBootPartition = diskmgmt.PartitionUtils.GetDrivePath("\\device\\SOSRamDisk");
                if(string.IsNullOrWhiteSpace(_driveLetterBootPartition))
                {
                    // ISO boot
                    // find the ISO drive
                    DriveInfo[] drivers = DriveInfo.GetDrives();
                    List<DriveInfo> lstCDRom = new List<DriveInfo>();
                    foreach(var drv in drivers)
                    {
                        if(drv.DriveType == DriveType.CDRom)
                        {
                           if(CheckForFileExtenstionExistsInDrive(drv))
                           {
                                lstCDRom.Add(drv);
                           }
                        }
                    }

                    _driveLetterBootPartition = lstCDRom.OrderBy(x => x.Name).FirstOrDefault()?.Name;
                    _isExternalOsMediaAvailable = !String.IsNullOrWhiteSpace(_driveLetterBootPartition);
                    _driveLetterExternalOsMediaPartition = _driveLetterBootPartition;
                    _isBootDriveRamDisk = false;
                    _isLoadRequiredFromExternalDriverStore = true;
                    _isSecondPartitionReadOnly = false;
                    _isBootDriveReadOnly = true;
                    _isBootDriveExternal = true;
                }
                else
                {
                    // RAM-disk boot: the drive is neither external nor read-only, but drivers
                    // still come from the external store.
                    _isBootDriveRamDisk = true;
                    _isExternalOsMediaAvailable = false;
                    _isLoadRequiredFromExternalDriverStore = true;
                    _isBootDriveExternal = false;
                    LogWrapper.Logger.Debug("Encountered boot from cloud");
                }
            }

            LogWrapper.Logger.Debug("DriveLetterBootPartition=" + _driveLetterBootPartition + ", DriveLetterExternalOsMediaPartition=" + _driveLetterExternalOsMediaPartition);
            LogWrapper.Logger.Debug(string.Format("IsBootDriveExternal={0}, IsBootDriveRamDisk={1}, IsExternalOsMediaAvailable={2}, IsLoadRequiredFromExternalDriverStore={3}, IsSecondPartitionReadOnly={4}, IsBootDriveReadOnly={5}", _isBootDriveExternal, _isBootDriveRamDisk, _isExternalOsMediaAvailable, _isLoadRequiredFromExternalDriverStore, _isSecondPartitionReadOnly, _isBootDriveReadOnly));
        }

        /// <summary>
        /// Checks only the files directly inside Media\OS\BASEOS of the given drive, with
        /// case-sensitive extension matching; a missing folder gives false.
        /// </summary>
        private static bool CheckForFileExtenstionExistsInDrive(DriveInfo d)
        {
            string osFolder = Path.Combine(d.Name, "Media\\OS\\BASEOS");
            if (!Directory.Exists(osFolder))
            {
                return false;
            }

            DirectoryInfo dir = new DirectoryInfo(osFolder);
            FileInfo[] fileInfo = dir.GetFiles();
            foreach (var file in fileInfo)
            {
                if (_lstOfFileExtensions.Exists(x => string.Equals(x, Path.GetExtension(file.FullName))))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks three WMI hops: USB disks (InterfaceType starting with USB), their partitions,
        /// then the logical disks on those partitions, collecting names such as "E:\". The given
        /// letter matches only if it equals one of them ignoring case, so "e:\" matches but "E:"
        /// does not.
        /// </summary>
        private static bool IsUSBDrive(string driveLetter)
        {
            List<string> drives = new List<string>();

            var usbDiskdrives = Microsoft.WMI.Storage.Win32_Diskdrive.GetInstances("InterfaceType LIKE 'USB%'");
            foreach (var diskDriveInstance in usbDiskdrives)
            {
                var _relatedObjectQuery =
                    new System.Management.RelatedObjectQuery("Win32_DiskDrive.DeviceID='" + diskDriveInstance.LateBoundObject.Properties["DeviceID"].Value?.ToString() + "'");
                _relatedObjectQuery.RelationshipClass = "Win32_DiskDriveToDiskPartition";

                var partitions = new System.Management.ManagementObjectSearcher(_relatedObjectQuery);

                foreach (var partition in partitions.Get())
                {
                    var _logicalDiskRelatedObjectQuery =
                        new System.Management.RelatedObjectQuery("Win32_DiskPartition.DeviceID='" + partition["DeviceID"]?.ToString() + "'");
                    _logicalDiskRelatedObjectQuery.RelationshipClass = "Win32_LogicalDiskToPartition";

                    var logDisks = new System.Management.ManagementObjectSearcher(_logicalDiskRelatedObjectQuery);

                    foreach (var drives1 in logDisks.Get())
                    {
                        drives.Add(drives1["Name"]?.ToString() + "\\"); // return the USB volume drive name.
                    }

                }

            }

            bool isUSBDrive = false;

            foreach (var drive in drives)
            {
                if (String.Compare(drive, driveLetter, true) == 0)
                {
                    isUSBDrive = true;
                    break;
                }
            }

            return isUSBDrive;
        }

        /// <summary>
        /// Searches the whole drive tree, starting at its root, through
        /// RecursiveCheckForFileExtension.
        /// </summary>
        private static bool CheckForFileExtenstionExistsInDrive(List<string> lstOffileExtensions, string driveLetter)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(driveLetter);
            var isFilesExists = RecursiveCheckForFileExtension(lstOffileExtensions, dirInfo);//check current directory for file extension match

            return isFilesExists;
        }

        /// <summary>
        /// Depth-first search that returns true as soon as any directory level holds a file with a
        /// listed extension. A directory whose files cannot be read counts as no match, and its
        /// subdirectories are not visited. A directory whose subdirectory list cannot be read is
        /// treated as a leaf. Other IO exceptions are not caught here.
        /// </summary>
        private static bool RecursiveCheckForFileExtension(List<string> lstOffileExtensions, DirectoryInfo dirInfo)
        {
            var doFilesExists = false;

            FileInfo[] fileInfo;
            try
            {
                fileInfo = dirInfo.GetFiles();
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            foreach (var f in fileInfo)
            {
                foreach (var fileExtension in lstOffileExtensions)
                {
                    if (Path.GetExtension(f.FullName).Equals(fileExtension))
                    {
                        doFilesExists = true;
                        break;
                    }

                    if (doFilesExists)
                    {
                        break;
                    }
                }
            }

            if (!doFilesExists) // Do not check other directory if the file is found in the current directory.
            {
                DirectoryInfo[] subDirInfo = null;
                try
                {
                    subDirInfo = dirInfo.GetDirectories();
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (subDirInfo != null)
                {
                    foreach (var subdir in subDirInfo)
                    {
                        // Stops at the first subdirectory that reports a match; otherwise the flag
                        // keeps the result of the last subdirectory checked, which is false.
                        doFilesExists = RecursiveCheckForFileExtension(lstOffileExtensions, subdir);
                        if (doFilesExists)
                        {
                            break;
                        }
                    }
                }
            }

            return doFilesExists;
        }

        /// <summary>
        /// Returns true only if the drive root exists, the list is non-empty and every combined
        /// path passes VerifyManifest. For example, "F:\" with "packageinfo.xml" checks
        /// "F:\packageinfo.xml". The first failing file returns false at once, and any exception is
        /// logged and gives false.
        /// </summary>
        private static bool CheckForAllCriticalFilesExist(string driveLetter, List<string> filePathList)
        {
            try
            {
                if (Directory.Exists(driveLetter) && filePathList != null && filePathList.Count > 0)
                {
                    foreach (var filePath in filePathList)
                    {
                        bool isExists = false;
                        string fullPath = Path.Combine(driveLetter, filePath);
                        //Checking for the Manifest file, if sha avaialble SHA should match.
                        isExists = utilities.UpdateChecker.VerifyManifest(fullPath);
                        if (!isExists)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Failed at check for all critical files exist for: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the drive root (e.g. "G:\") of the NTFS volume with the most free space on the
        /// same physical disk as the given drive, or an empty string. Only the first character of
        /// the argument is used as the letter, so "E:\" becomes "E".
        /// </summary>
        private static string GetLargestNTFSVolumeLetterInUSB(string argUSBDriveName)
        {
            var diskDriveLetter = !String.IsNullOrEmpty(argUSBDriveName) ? argUSBDriveName[0].ToString() : String.Empty;
            var largestVolLetter = String.Empty;
            int usbDiskIndex = -1;

            var partitionToVolCol = Microsoft.WMI.Storage.MSFT_PartitionToVolume.GetInstances();
            // First pass: find the partition-to-volume link whose volume letter matches, and take
            // that partition's disk number.
            foreach (var partitionToVol in partitionToVolCol)
            {
                var volume = new Microsoft.WMI.Storage.MSFT_Volume(partitionToVol.Volume);
                var volumeDriveLetter = volume.DriveLetter.ToString();
                if (String.Compare(diskDriveLetter, volumeDriveLetter, true) == 0)
                {
                    var partition = new Microsoft.WMI.Storage.MSFT_PARTITION(partitionToVol.Partition);
                    usbDiskIndex = (int)partition.DiskNumber;
                    break;
                }
            }

            if (usbDiskIndex < 0)
            {
                LogWrapper.Logger.Error("System was unable to locate disk of the USB drive.");
                return (largestVolLetter);
            }

            // Second pass over the same links: among volumes on that disk, keep the NTFS one with
            // the largest SizeRemaining. The strict > means a volume with zero free space never
            // qualifies and ties keep the earlier one, and the boot volume itself can win if it is
            // NTFS. Example: on disk 2, F: NTFS with 10 GB free, G: NTFS with 30 GB free and H:
            // FAT32 give "G:\".
            ulong maxVolSize = 0;
            foreach (var partitionToVol in partitionToVolCol)
            {
                var partition = new Microsoft.WMI.Storage.MSFT_PARTITION(partitionToVol.Partition);
                if (usbDiskIndex == (int)partition.DiskNumber)
                {
                    var volume = new Microsoft.WMI.Storage.MSFT_Volume(partitionToVol.Volume);
                    if (volume.SizeRemaining > maxVolSize && String.Compare(volume.FileSystem, "NTFS", true) == 0)
                    {
                        maxVolSize = volume.SizeRemaining;
                        largestVolLetter = volume.DriveLetter.ToString();
                    }
                }
            }

            // ":\" is appended only when a volume was found, so the empty result stays empty.
            if (!largestVolLetter.Equals(String.Empty))
            {
                largestVolLetter = String.Concat(largestVolLetter, ":\\");
            }
            return largestVolLetter;
        }

        /// <summary>
        /// _isBootDriveReadOnly
        /// true if boot drive is CD/DVD, false otherwise
        /// </summary>
        public static bool IsBootDriveReadOnly { get { return _isBootDriveReadOnly; } }
        /// <summary>
        /// _isBootDriveExternal
        /// true if boot drive is external, false otherwise
        /// </summary>
        public static bool IsBootDriveExternal { get { return _isBootDriveExternal; } }
        /// <summary>
        /// _isBootDriveRamDisk
        /// true if boot drive is ram disk, false otherwise
        /// </summary>
        public static bool IsBootDriveRamDisk { get { return _isBootDriveRamDisk; } }
        /// <summary>
        /// _isSecondPartitionReadOnly
        /// true if all critical files on the second partition of the USB drive are verified, false otherwise
        /// </summary>
        public static bool IsSecondPartitionReadOnly { get { return _isSecondPartitionReadOnly; } }
        /// <summary>
        /// _isExternalOsMediaAvailable
        /// true if external media is available, false otherwise
        /// </summary>
        public static bool IsExternalOsMediaAvailable { get { return _isExternalOsMediaAvailable; } }
        /// <summary>
        /// _driveLetterExternalOsMediaPartition
        /// drive letter of the partition holding the external OS media
        /// </summary>
        public static string DriveLetterExternalOsMediaPartition { get { return _driveLetterExternalOsMediaPartition; } }

        /// <summary>
        /// _driveLetterBootPartition
        /// drive letter for booting partion
        /// </summary>
        public static string DriveLetterBootPartition { get { return _driveLetterBootPartition; } }
        /// <summary>
        /// _isLoadRequiredFromExternalDriverStore
        /// true if drivers have to be loaded from the external driver store, false otherwise
        /// </summary>
        public static bool IsLoadRequiredFromExternalDriverStore { get { return _isLoadRequiredFromExternalDriverStore; } }
        /// <summary>
        /// _isBootDriveLocal
        /// true if loacl drvie, false otherwise
        /// </summary>
        public static bool IsBootDriveLocal { get { return !_isBootDriveRamDisk && !_isBootDriveExternal; } }
    }
}
