/*
 * Clones one physical disk onto another through the disk-management library and tracks an
 * unfinished clone with a flag file on the OS partition. CloneDisk registers the caller's handlers
 * with the shared CallbackReport, loads disks, and checks both disks by number and serial. It then
 * copies the source layout, applies and reloads, gives drive letters to unlettered boot-related
 * partitions on the target, and writes or removes the flag file. DiskCloningContinueFlag is
 * cleared on each failure path and polled by CancelDiskClone, which aborts pending changes and
 * waits up to about a minute. GetDiskInMiddleStatus scans all disks for the flag file.
 */
using Jallero.DiskMgmt;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using static PartitionManagement.CallbackReport;

namespace PartitionManagement
{
    /// <summary>
    /// Perform disk cloning via Jallero lib
    /// </summary>
    internal class HardDiskCloner : IHardDiskCloner
    {
        /// <summary>
        /// Shared by all instances. It starts at SERR_STUB_INIT, so the first GetDiskInMiddleStatus
        /// call loads the disks; every CloneDisk call reloads them and overwrites this value.
        /// </summary>
        private static DiskMgmtOperationStatus _diskLoadStatus = DiskMgmtOperationStatus.SERR_STUB_INIT;
        private JalleroLogger _logger;
        private CallbackReport _callbackReport;
        /// <summary>
        /// Per-instance lock, used only by GetDiskInMiddleStatus.
        /// </summary>
        private readonly object _mutex = new object();

        // true while a disk cloning operation is running
        public bool DiskCloningContinueFlag { get; set; } = true;

        // If the time is greater than threshold time, loop wait will be stopped
        private const int _thresholdTimeInSeconds = 60;
        /// <summary>
        /// Set to 60 seconds; CancelDiskClone stops waiting once the elapsed time exceeds it.
        /// </summary>
        private TimeSpan _thresholdTimeSpan = new TimeSpan(0, 0, _thresholdTimeInSeconds);

        /// <summary>
        /// Constructor of HardDiskCloner
        /// </summary>
        /// <param name="logger">JalleroLogger</param>
        /// <param name="reporter">CallbackReport</param>
        public HardDiskCloner(JalleroLogger logger, CallbackReport reporter)
        {
            _logger = logger;
            _callbackReport = reporter;
        }

        /// <summary>
        /// Start to perform disk cloning
        /// </summary>
        /// <param name="src">source disk</param>
        /// <param name="dst">target disk</param>
        /// <param name="handler">delegate handle for PartitioningEvent</param>
        /// <param name="statisticsHandler">delegate handle for StatisticsEvent</param>
        /// <param name="progressHandler">delegate handle for ProgressEvent</param>
        /// <param name="inMiddle">true for resume last cloning operation</param>
        /// <returns>the enum value indicating the the disk cloning is successful or not</returns>
        public DiskCloningResultType CloneDisk(DiskInfo src, DiskInfo dst, PartitioningEventHandler handler, StatisticsEventHandler statisticsHandler, ProgressEventHandler progressHandler, bool inMiddle = false)
        {

            // Flag to check whether the cloning operation pass or not.
            DiskCloningContinueFlag = true;

            _logger.Info($"Entry CloneDisk(), source index {src.DiskNumber}, desitination index {dst.DiskNumber}, DiskCloningContinueFlag:{DiskCloningContinueFlag}");

            try
            {
                // Handlers are registered before any library call so that reports raised during
                // Copy reach the caller. The finally block removes them on every return path.
                _callbackReport?.RegisterCallbackHandler(handler, statisticsHandler);

                // Get the singleton Jallero service instance
                var jalleroSvc = Jallero.DiskMgmt.JalleroSvc.GetInstance();

                // Disks are loaded fresh for each clone, because the disk objects used below come
                // from the library's current list.
                _diskLoadStatus = jalleroSvc.InitLoadDisks();
                if (_diskLoadStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Load disk error with code:{_diskLoadStatus.ToString()} , DiskCloningContinueFlag={DiskCloningContinueFlag}  ");
                    return DiskCloningResultType.UNEXPECTED_ERROR;
                }

                // GetDisk returns null when the disk at that number no longer has the expected
                // serial. A renumbered disk is therefore refused rather than used.
                IDisk srcDisk = GetDisk(src);
                if (srcDisk == null)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Failed to get source disk by index:{src}, DiskCloningContinueFlag={DiskCloningContinueFlag}");
                    return DiskCloningResultType.IO_ERROR;
                }

                IDisk dstDisk = GetDisk(dst);
                if (dstDisk == null)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Failed to get destination disk by index:{dst}, DiskCloningContinueFlag={DiskCloningContinueFlag}  ");
                    return DiskCloningResultType.IO_ERROR;
                }

                _logger.Info("clone start...");
                // Copy is called on the destination with the source disk and the shared callback
                // object. While it runs, that object relays percent and statistics updates to the
                // registered handlers.
                DiskMgmtOperationStatus result = dstDisk.Copy(_callbackReport, srcDisk, 0, DiskCopyLayoutStyle.Source, true, true);
                _logger.Info("dstDisk.Copy result:" + result);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Failed to clone disk with error code:{result.ToString()} , DiskCloningContinueFlag={DiskCloningContinueFlag}");
                    return DiskCloningResultType.UNEXPECTED_ERROR;
                }

                result = jalleroSvc.ApplyChanges(false);
                _logger.Info("ApplyChanges result: " + result);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    DiskCloningContinueFlag = false;
                    // Enum hex formatting pads to the width of the underlying type. With a 32-bit
                    // type, a status of 0xC0001234 gives "0xC0001234" and is reported as IO_ERROR
                    // with the library's description. A status of 0x5 gives "0x00000005" and falls
                    // through to UNEXPECTED_ERROR.
                    if ((result.Equals(DiskMgmtOperationStatus.SERR_NEEDRESTART) || string.Format("0x{0:X}", result).StartsWith("0xC00")))
                    {
                        string errorMessage = JalleroSvc.GetInstance().GetUtils().GetErrorInternalDescription((uint)result);
                        _logger.Error($"Failed to apply changes with error code:{errorMessage},DiskCloningContinueFlag={DiskCloningContinueFlag}");
                        return DiskCloningResultType.IO_ERROR;
                    }
                    else
                    {
                        _logger.Error($"Failed to apply changes with error code:{result.ToString()},DiskCloningContinueFlag={DiskCloningContinueFlag}");
                        return DiskCloningResultType.UNEXPECTED_ERROR;
                    }
                }

                // The progress values passed in this method add up to 10 (3 + 2 + 2 + 2 + 1).
                progressHandler?.Invoke("ApplyChanges()", 3d);

                result = jalleroSvc.ReloadAllDisks(false);
                _logger.Info("ReloadAllDisks result: " + result);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Failed to reload disks with error code:{result.ToString()},DiskCloningContinueFlag={DiskCloningContinueFlag}");
                    return DiskCloningResultType.UNEXPECTED_ERROR;
                }

                progressHandler?.Invoke("ReloadAllDisks()", 2d);

                // Reloading re-enumerates the disks, so the destination is fetched again and
                // checked against its number and serial. A null result reaches
                // MountPartitionsLetters, which then does nothing.
                dstDisk = GetDisk(dst);
                // need to mount partition letter in new partition, if not mount them,
                // next time in SA, it can not get these partitions by the BIOS handle
                MountPartitionsLetters(dstDisk);
                progressHandler?.Invoke("MountPartitionsLetters()", 2d);
                // Mounting applies its own changes, so the disks are reloaded again before the
                // flag file is located by drive letter.
                result = jalleroSvc.ReloadAllDisks(false);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Error($"Failed to reload disks with error code:{result.ToString()}, DiskCloningContinueFlag={DiskCloningContinueFlag}");
                    return DiskCloningResultType.UNEXPECTED_ERROR;
                }

                progressHandler?.Invoke("ReloadAllDisks()", 2d);

                dstDisk = GetDisk(dst);
                // The flag file is found through the OS partition's drive letter, which is why
                // this step runs after letters are mounted and the disks are reloaded. A null disk
                // makes HandleFlagFile return without doing anything.
                HandleFlagFile(inMiddle, srcDisk, dstDisk);
                progressHandler?.Invoke("GetDiskByIndex(),HandleFlagFile()", 1d);

                _logger.Info(
                    $"DiskMgmtOperationStatus - result={result.ToString()},  DiskCloningContinueFlag={DiskCloningContinueFlag}");
                
            }
            catch (Exception e)
            {
                // Any exception clears the flag and maps to UNEXPECTED_ERROR; it is logged at Info
                // level.
                DiskCloningContinueFlag = false;
                _logger.Info($"Exception occurs during disk cloning: {e}");
                _logger.Debug($" DiskCloningContinueFlag={DiskCloningContinueFlag}");
                return DiskCloningResultType.UNEXPECTED_ERROR;
            }
            finally
            {
                // Runs on success, on early returns and on exceptions, so the shared static events
                // never keep this caller's handlers after the clone ends.
                _callbackReport?.UnRegisterCallbackHandler(handler, statisticsHandler);
            }
            
            // DiskCloningContinueFlag is still true here; only the failure paths above clear it.
            return DiskCloningResultType.SUCCEESS;
        }

        /// <summary>
        /// cancel disk cloning operation
        /// </summary>
        /// <param name="handler">delegate handle for PartitioningEvent</param>
        /// <param name="statisticsHandler">delegate handle for StatisticsEvent</param>
        public void CancelDiskClone(PartitioningEventHandler handler, StatisticsEventHandler statisticsHandler)
        {
            _logger.Info("Entry CancelDiskClone()");

            // Handlers are removed first so the caller receives no further progress during the
            // abort.
            _callbackReport?.UnRegisterCallbackHandler(handler, statisticsHandler);
            try
            {
                // A failed abort is only logged, and the wait below still runs.
                JalleroSvc.GetInstance().AbortPendingChanges(false, false);
            }
            catch (Exception e)
            {
                _logger.Error("Exception occurs while cancel cloning: " + e);
            }

            DateTime startTime = DateTime.Now;

            // Wait for the disk cloning process to get completed.
            while (DiskCloningContinueFlag)
            {
                _logger.Info($"Waiting for Jallero to abort the changes _diskCloningContinueFlag=:{DiskCloningContinueFlag}");
                Thread.Sleep(3000);
                if (DateTime.Now.Subtract(startTime) > _thresholdTimeSpan)
                {
                    DiskCloningContinueFlag = false;
                    _logger.Info($"Forcefully exiting the wait loop for jallero cancel operation, Total Time elapsed: {DateTime.Now.Subtract(startTime)}");
                    break;
                }
            }

            _logger.Info($"Exit CancelDiskClone(), _diskCloningContinueFlag:{DiskCloningContinueFlag}, Total time taken by Jallero to cancel disk cloning operation: {DateTime.Now.Subtract(startTime)}");
        }

        /// <summary>
        /// Get if there is a disk cloning not finished
        /// </summary>
        /// <returns>0xFFFFFFFF for no disk cloning occurs</returns>
        public uint GetDiskInMiddleStatus()
        {
            // uint.MaxValue (0xFFFFFFFF) is returned when no disk has the flag file, or when
            // loading or scanning throws.
            uint diskIndex = uint.MaxValue;
            lock (_mutex)
            {
                try
                {
                    Jallero.DiskMgmt.JalleroSvc jalleroSvc =
                                   Jallero.DiskMgmt.JalleroSvc.GetInstance();
                    // Disks are loaded only if no load has succeeded yet. If loading fails, the
                    // failure is logged and the disk list is still read.
                    if (_diskLoadStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                    {
                        _diskLoadStatus = jalleroSvc.InitLoadDisks();
                        if (_diskLoadStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                        {
                            _logger.Error($"Load disk error with code: " + _diskLoadStatus.ToString());
                        }
                    }
                    List<IDisk> _allDisks = jalleroSvc.GetDisksList();
                    foreach (var disk in _allDisks)
                    {
                        // The first disk in list order whose OS partition holds the flag file is
                        // returned.
                        if (DetectCloningDisk(disk))
                        {
                            diskIndex = disk.DiskNumber;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"Exception occurs while calling GetDiskInMiddleStatus(): " + e);
                }
            }
            return diskIndex;
        }

        /// <summary>
        /// Mount partition letter for all partition of input disk
        /// </summary>
        /// <param name="disk">IDisk</param>
        private void MountPartitionsLetters(IDisk disk)
        {
            // A null disk, or one reporting no partitions, is skipped.
            if (disk != null && disk.partitionsNumber > 0)
            {
                _logger.Info("Start to mount all torritix partitions for the disk " + disk.DisplayName + ".");
                List<Jallero.DiskMgmt.Partition> partitions = disk.GetPartitions();
                // Requests as many free letters as the disk has partitions. The result is a
                // deferred query, so each Except below reads the system drives again; letters
                // mounted so far are also excluded through mountedLetters.
                var availableLetters = GetAvailableDriveLetters(disk.partitionsNumber);
                List<char> mountedLetters = new List<char>();

                for (int index = 0 ; index < partitions.Count; index ++ )
                {
                    var partition = partitions[index];
                    if (ShouldMountPartition(partition))
                    {
                        // If no free letter is left, FirstOrDefault yields '\0', and that value is
                        // passed to MountLetter.
                        char mountLetter = availableLetters.Except(mountedLetters).FirstOrDefault();
                        var rv = partition.MountLetter(_callbackReport, mountLetter, true);

                        if (rv != DiskMgmtOperationStatus.SERR_SUCCESS)
                        {
                            _logger.Error($"Cannot mount letter {mountLetter} for the partition: {partition.DisplayName}");
                        }
                        else
                        {
                            // need to apply the changes, otherwise these changes will be discarded by jallero
                            if (JalleroSvc.GetInstance().ApplyChanges(false) != DiskMgmtOperationStatus.SERR_SUCCESS)
                            {
                                _logger.Error($"Failed to mount partition letter {mountLetter} for the partition {partition.DisplayName} on disk {disk.DisplayName}.");
                            }
                            else
                            {
                                _logger.Info(
                                    $"Mounted partition letter {mountLetter} for the partition {partition.DisplayName} on disk {disk.DisplayName}");
                            }

                            // The letter is recorded even when ApplyChanges failed, so it is not
                            // offered to the next partition.
                            mountedLetters.Add(mountLetter);

                            // applying the changes to mount letter will re-enumerate the disk and re-order the index,
                            // so we need to get the disk again
                            var diskStatus = JalleroSvc.GetInstance().ReloadAllDisks(false);
                            if (diskStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                            {
                                _logger.Error("Failed to reload disks with error code: " + diskStatus.ToString());
                                return;
                            }

                            // The disk is looked up again by the same number, and the loop index
                            // carries on over the re-read partition list.
                            disk = GetDiskByIndex(disk.DiskNumber);
                            partitions = disk.GetPartitions();
                        }
                    }
                }
            }
        }

        private IEnumerable<char> GetAvailableDriveLetters(uint numbers = 1)
        {
            // avoid use of drive letter A and B
            string driveLetters = "CDEFGHIJKLMNOPQRSTUVW";
            // Takes the first character of each drive root name; for example, "C:\" gives 'C'.
            var driveName = from DriveInfo d in DriveInfo.GetDrives() select d.Name.FirstOrDefault();

            // Starts from letters C to W (21 letters) and removes those in use; Except also drops
            // duplicates. Example: asking for 3 while C and D are in use gives E, F and G.
            var availableDriveLetters = driveLetters.Except(driveName);
            // When there are no more free letters than requested, all of them are returned and
            // nothing is added to make up the count.
            if (availableDriveLetters.Count() > numbers)
                return availableDriveLetters.Take((int)numbers);

            return availableDriveLetters;
        }

        private bool ShouldMountPartition(Jallero.DiskMgmt.Partition diskPartition)
        {
            // Letter values 1 to 26 map to A to Z, so 0 or a value above 26 means the partition
            // has no drive letter. Only such partitions are considered.
            if (diskPartition.Letter == 0 || diskPartition.Letter > 26)
            {
                var constants = new ClientConstants();
                // A partition is mounted when its type GUID equals the first or second constant,
                // or equals the third constant and its label is OS in any letter case.
                if (diskPartition.GptInfoPartType == constants.GetEfiSystemPartitionGUID() ||
                    diskPartition.GptInfoPartType == constants.GetRecoveryPartitionGUID() ||
                    (diskPartition.GptInfoPartType == constants.GetMicrosoftBasicDataPartitionGUID()
                     && string.Equals(diskPartition.Label, @"OS", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        private void HandleFlagFile(bool inMiddle, IDisk src, IDisk dst)
        {
            _logger.Info($"Entry HandleFlagFile.");

            if ( src == null || dst == null)
                return;

            try
            {
                string cloningFlagFile = GetCloningFlagFilePath(dst);
                if (string.IsNullOrWhiteSpace(cloningFlagFile))
                {
                    _logger.Error("Failed to get cloning flag file path.");
                    return;
                }

                // When inMiddle is true, an empty flag file is written on the destination's OS
                // partition, creating the folder first; File.Create truncates a file that already
                // exists. Otherwise the flag file is removed from both the destination and the
                // source.
                if (inMiddle)
                {
                    string folder = Path.GetDirectoryName(cloningFlagFile);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    File.Create(cloningFlagFile).Close();
                }
                else
                {
                    if (File.Exists(cloningFlagFile))
                        File.Delete(cloningFlagFile);

                    cloningFlagFile = GetCloningFlagFilePath(src);
                    if (File.Exists(cloningFlagFile))
                        File.Delete(cloningFlagFile);
                }
            }
            catch (Exception e)
            {
                // Errors here are only logged, so CloneDisk still reports success.
                _logger.Error($"Exception occurs while HandleFlagFile(): " + e);
            }
        }

        private bool DetectCloningDisk(IDisk disk)
        {
            // A missing OS partition or a failed path lookup counts as no flag file.
            string cloningDataFile = GetCloningFlagFilePath(disk);
            if (string.IsNullOrWhiteSpace(cloningDataFile))
            {
                return false;
            }

            return File.Exists(cloningDataFile);
        }

        private string GetCloningFlagFilePath(IDisk disk)
        {
            if (disk == null)
                return null;

            try
            {
                List<Jallero.DiskMgmt.Partition> partitions = disk.GetPartitions();
                var osPartition = FindOSPartition(partitions);

                if (osPartition == null)
                {
                    _logger.Error("Failed to find OS partition.");
                    return null;
                }

                // Letter numbers are 1-based, so 3 gives 'C' and the path starts with "C:\",
                // followed by a fixed folder under ProgramData.
                char letter = (char)(osPartition.Letter + 'A' - 1);
                string filePath = Path.Combine(Path.Combine(letter.ToString() + @":\", @"ProgramData\Torritix\SARemediation"), @"diskcloning.dat");
                return filePath;
            }
            catch (Exception e)
            {
                _logger.Error($"Exception occurs while invoking GetCloningFlagFilePath(): " + e);
            }
            return null;
        }

        private Jallero.DiskMgmt.Partition FindOSPartition(List<Jallero.DiskMgmt.Partition> partitions)
        {
            if (partitions == null || partitions.Count == 0)
            {
                return null;
            }

            // Takes the first partition in list order that either has an installed OS or is
            // labelled OS in any letter case; returns null if there is none.
            return partitions.FirstOrDefault(p => p.HasInstalledOS
                || (!string.IsNullOrWhiteSpace(p.Label) && p.Label.Equals("OS", StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// helper to get disk from jallero library
        /// </summary>
        /// <param name="index">index of disk</param>
        /// <returns>IDisk</returns>
        private IDisk GetDiskByIndex(uint index)
        {
            // Searches the library's current list linearly by disk number. Returns null when the
            // list is null or no disk has that number.
            var disks = JalleroSvc.GetInstance()?.GetDisksList();
            if (disks == null)
            {
                _logger?.Error($"Cannot get disk list with index: {index}");
                return null;
            }

            foreach (var disk in disks)
            {
                if (disk.DiskNumber == index)
                {
                    return disk;
                }
            }

            return null;
        }

        private IDisk GetDisk(DiskInfo SelectedDisk)
        {

            var currentDisk = GetDiskByIndex(SelectedDisk.DiskNumber);
            // The serial comparison is ordinal and case-sensitive. It confirms that the number
            // still belongs to the same physical disk after the disks are re-enumerated.
            if (currentDisk != null && SelectedDisk.DiskNumber == currentDisk.DiskNumber &&
                string.Equals(SelectedDisk.SerialNumber, currentDisk.SerialNumber))
            {
                return currentDisk;
            }

            if (currentDisk != null)
            {
                // Logged only when a disk exists at that number with a different serial. When no
                // disk is found at all, null is returned without logging.
                _logger.Error("Failed to get disk -> Disk index change event happened");
            }
            return null;
        }
    }
}
