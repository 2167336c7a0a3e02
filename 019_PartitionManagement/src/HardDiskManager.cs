/*
 * Keeps the disk that holds the running Windows installation set up with a DSP partition of the
 * required size at its end, working through a process-wide singleton over the JalleroSvc disk
 * engine. Initialize stores the logger and config folder and starts the engine. OSRecoveryPreSetup
 * then restarts the engine, loads disks, checks the platform and the last reboot-time result, and
 * runs PreCheck, BuildOSRecoveryPartitioningActions and CreateDSPScenario to queue and apply
 * shrink, move, create, format and GPT-type steps. These share static disk and partition fields,
 * which RefreshMainDisk and RefreshInfo reload after each engine change. It also lists disks and
 * wipes a cancelled clone target.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Collections.Generic;
using Microsoft.Win32;

using Jallero.DiskMgmt;
using diskmgmt;
using Partition = Jallero.DiskMgmt.Partition;


namespace PartitionManagement
{
    /// <summary>
    /// All state lives in static fields, so every instance shares the same engine, cached
    /// partitions and cloner, including one built with the public constructor.
    /// </summary>
    public class HardDiskManager
    {
        /// <summary>
        /// Engine handle. InitializeJallero sets it on every call and Shutdown closes it.
        /// </summary>
        private static JalleroSvc s_jalleroSvc;
        private static JalleroLogger s_logger;
        private static string s_configDir;
        /// <summary>
        /// Disk holding the Windows partition. PreCheck, IsPartitionLayoutCorrect or
        /// IsPrimaryOSDiskGPTDisk set it, and RefreshMainDisk replaces it after each operation by
        /// looking it up again by its DiskID.
        /// </summary>
        private static IDisk s_mainDisk;
        /// <summary>
        /// Cached partitions of the main disk. The OS partition is found by the Windows drive
        /// letter, and WINRETOOLS, Image and DSP are found by label. The mutating helpers refresh
        /// them after each engine change so they describe the new layout.
        /// </summary>
        private static Partition s_mainOSPartition;
        private static Partition s_winREPartition;
        private static Partition s_ImagePartition;
        private static Partition s_DSPPartition;
        /// <summary>
        /// Progress reporter passed to every engine operation. InitializeJallero recreates it on
        /// each call, and OSRecoveryPreSetup attaches the caller's handler to it for one call only.
        /// </summary>
        private static CallbackReport s_callbackReport;

        private const string VENDOR_NAME = "Torritix";
        private const string PRODUCT_NAME = "SARemediation";
        private const string CUSTOM_BS_NAME = "bootpartitionmgmt.exe";
        private const string CUSTOM_COPYRIGHT = "Copyright (c) 1999 - 2021 Torritix Inc. All rights reserved.";

        /// <summary>
        /// When true, each helper commits its change through ApplyChanges at once. Left at its
        /// initial false, helpers only queue operations, and OSRecoveryPreSetup commits the whole
        /// batch with one engine ApplyChanges call.
        /// </summary>
        private static bool s_applyChangeAfterEachOperation = false;

        //minimum space available needed to consider a data partition "valid"
        private static readonly ulong s_minPartitionSpaceAvailable = (ulong)2 * utilities.Utils.SIZE_GB;

        //minimum OS partition space available needed to consider a data partition "valid" (10GB)
        private static readonly ulong s_minOSPartitionSpaceAvailable = (ulong)10 * utilities.Utils.SIZE_GB;

        /// <summary>
        /// Result record for one presetup run: reason, operation count, moving flag, status,
        /// duration, disk type and size. OSRecoveryPreSetup replaces it per consented attempt and
        /// nulls it on failure, so BuildOSRecoveryPartitioningActions recreates it when null.
        /// </summary>
        public utilities.SOSInstallerPartitioning SOSInstallerPartitioning = new utilities.SOSInstallerPartitioning();


        /// <summary>
        /// Key in the 64-bit HKLM view under which the last presetup failure time is kept as a
        /// string.
        /// </summary>
        private static readonly string SOS_HDM_LIB_REGISTRY_KEY = @"SOFTWARE\TORRITIX\SARemediation\SosHdmLib";
        /// <summary>
        /// Serializes OSRecoveryPreSetup so two callers do not drive the engine and the shared
        /// static fields at the same time.
        /// </summary>
        private static readonly object OSRecoveryPreSetupLockObject = new object();
        private static readonly string SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME = @"SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME";

        //McAfee EndPoint Encryption is not supported fro DSP 
        private static readonly string HKLM_MCAFEE_ENDPOINT_ENCRYPTION = @"SOFTWARE\McAfee EndPoint Encryption\MfeEpePc\Status";
        /// <summary>
        /// Only the presence of this value under the encryption status key is tested, not its
        /// content.
        /// </summary>
        private static readonly string REGISTRY_KEY_ACTIVATED = @"Activated";


        #region Singleton code

        private static HardDiskManager _instance;
        /// <summary>
        /// Result of the InitializeJallero call made from Initialize. GetDiskCloner returns null
        /// while it is false. The re-initialization inside OSRecoveryPreSetup does not update it.
        /// </summary>
        private static bool _initStatus = false;
        /// <summary>
        /// Created lazily under _mutex on the first successful GetDiskCloner call and then reused.
        /// </summary>
        private static IHardDiskCloner _cloner = null;

        /// <summary>
        /// Guards both singleton creation and cloner creation.
        /// </summary>
        private static readonly object _mutex = new object();
        /// <summary>
        /// Set by Shutdown and cleared by Initialize. OSRecoveryPreSetup and
        /// DiscardRestartOperation refuse to run while it is set.
        /// </summary>
        private static bool _isShutdown = false;
        private static readonly object _shutdownLock = new object();

        // Singleton class
        public static HardDiskManager Instance
        {
            get
            {
                // Double-checked locking. The unlocked test skips the lock once the instance
                // exists, and the test inside the lock stops two threads that both saw null from
                // each creating an instance.
                if (_instance == null)
                {
                    lock (_mutex)
                    {
                        if (_instance == null)
                            _instance = new HardDiskManager();
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Idempotent: the flag is tested and set under _shutdownLock, so only the first call
        /// closes the engine. Errors from Close are logged and swallowed.
        /// </summary>
        public void Shutdown()
        {
            lock (_shutdownLock)
            {
                if (_isShutdown)
                {
                    return;
                }
                _isShutdown = true;
                try
                {
                    s_jalleroSvc?.Close();
                }
                catch (Exception ex)
                {
                    s_logger?.Error("HardDiskManager.Shutdown failed: " + ex);
                }
            }
        }

        #endregion




        /// <summary>
        /// Re-enables the instance after a Shutdown and starts the engine. If the engine start
        /// fails, GetDiskCloner keeps returning null until a later Initialize succeeds.
        /// </summary>
        public void Initialize(JalleroLogger _logger, string _configDir)
        {
            s_logger = _logger;
            s_configDir = _configDir;
            _isShutdown = false;
            _initStatus = InitializeJallero(s_configDir);
        }


        public IHardDiskCloner GetDiskCloner()
        {
            lock (_mutex)
            {

                s_logger.Info($"inside GetDiskCloner Mutex lock part - _initStatus : {_initStatus} , _cloner : {_cloner?.ToString()}");

                // Callers must handle null here when the engine did not start.
                if (!_initStatus)
                    return null;

                if (_cloner == null)
                {
                    _cloner = new HardDiskCloner(s_logger, s_callbackReport);
                }
                return _cloner;
            }
        }


        /// <summary>
        /// Builds a new CallbackReport, fetches the engine and calls Init with branding, log mode,
        /// brief tracing and the Safe data-loss policy. Returns true only for SERR_SUCCESS and logs
        /// any other status or exception. It can be called repeatedly, as OSRecoveryPreSetup does
        /// on every call.
        /// </summary>
        private bool InitializeJallero(string s_configDir)
        {
            try
            {
                s_logger.Info("Start InitializeJallero");

                s_callbackReport = new CallbackReport(s_logger);

                // init Jallero service
                s_jalleroSvc = JalleroSvc.GetInstance();

                // Engine logging stays off in release builds and is always written otherwise.
                LayoutSettingsLogsWriteMode logMode = LayoutSettingsLogsWriteMode.Off;

                if (!utilities.Utils.IsReleaseBuild())
                {
                    s_logger.Debug("Setting HDM Log Mode to Always");
                    logMode = LayoutSettingsLogsWriteMode.Always;
                }

                DiskMgmtOperationStatus jalleroResult = s_jalleroSvc.Init(s_logger, s_callbackReport, s_configDir,
                      CUSTOM_COPYRIGHT,
                      CUSTOM_BS_NAME,
                      VENDOR_NAME,
                      PRODUCT_NAME,
                      logMode,
                      LayoutSettingsLogsTraceLevel.Brief,
                      LayoutSettingsDataLossProtectionPolicy.Safe,
                      true,
                      false);

                if (jalleroResult != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("InitializeJallero failed: " + jalleroResult.ToDescriptionString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                s_logger.Error("InitializeJallero failed: " + ex);
                return false;
            }

            s_logger.Info("InitializeJallero: PASS");
            return true;
        }


        /// <summary>
        /// Asks the engine to read the system disks. It retries only when InitLoadDisks throws; a
        /// returned error status ends the loop at once with false. Exceptions are collected and
        /// logged together after all attempts fail. With OSRecoveryPreSetup's arguments (one
        /// second, two attempts): attempt 0 throws, the loop waits one second, and attempt 1
        /// succeeds and returns true.
        /// </summary>
        private bool LoadDisks(TimeSpan retryInterval, int maxAttemptCount)
        {
            var exList = new List<Exception>();

            for (int attempt = 0; attempt < maxAttemptCount; attempt++)
            {
                try
                {
                    // The first attempt runs without delay. Later attempts block the calling
                    // thread for retryInterval.
                    if (attempt > 0)
                    {
                        Task.Delay(retryInterval).Wait();
                    }


                    DiskMgmtOperationStatus initLoadDisksStatus = s_jalleroSvc.InitLoadDisks();

                    if (initLoadDisksStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                    {
                        string errorDescription = JalleroSvc.GetInstance().GetUtils().GetErrorInternalDescription((uint)initLoadDisksStatus);
                        s_logger.Error($"Failed to read system disks due to error '0x{initLoadDisksStatus:X} - {errorDescription ?? String.Empty}'");
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    exList.Add(ex);
                }
            }

            s_logger.Error("Failed to read system disks due to error:");

            foreach (Exception e in exList)
            {
                s_logger.Error(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Finds the first disk holding the Windows partition and inspects its WINRETOOLS and DSP
        /// partitions, returning a set of flags. NONE means no flag was raised, and NO_MAIN_DISK is
        /// returned alone. Order is judged by PartitionNumber, with the next partition expected to
        /// carry the previous number plus one. As a side effect, an unformatted DSP gets an NTFS
        /// format queued here.
        /// </summary>
        private PartitionPrecheckResult PreCheck()
        {
            s_logger.Info("Start PreCheck");
            var precheckResult = PartitionPrecheckResult.NONE;

            // Stops at the first disk whose partitions include the one mounted at the Windows
            // drive letter.
            foreach (var d in s_jalleroSvc?.GetDisksList())
            {
                s_logger.Info("[DISK] " + d.DisplayName);

                s_mainOSPartition = FindMainOSPartition(d.GetPartitions());
                if (s_mainOSPartition != null)
                {
                    s_mainDisk = d;
                    break;
                }
            }
            if (s_mainDisk == null)
            {
                s_logger.Error("PreCheck: FAIL, Can't find disk with OS partition");
                return PartitionPrecheckResult.NO_MAIN_DISK;
            }

            var partitions = s_mainDisk.GetPartitions();
            s_winREPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "WINRETOOLS", StringComparison.InvariantCultureIgnoreCase));
            s_DSPPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "DELLSUPPORT", StringComparison.InvariantCultureIgnoreCase));

            // A missing WINRETOOLS partition is only logged. A present one must sit directly after
            // the OS partition: with the OS at number 3, WINRETOOLS must be number 4.
            if (s_winREPartition == null)
            {
                s_logger.Info("Can't find WINRETOOLS partitions on main disk");
            }
            else if (s_winREPartition.PartitionNumber != s_mainOSPartition.PartitionNumber + 1)
            {
                precheckResult |= PartitionPrecheckResult.WRONG_LOCATION_WINRE_PARTITION;
            }

            if (s_DSPPartition == null)
            {
                s_logger.Info("Can't find DSP partitions on main disk");
                precheckResult |= PartitionPrecheckResult.NO_DSP_PARTITION;
            }
            else
            {
                // A failed format of an unformatted DSP is reported through the size flag, so the
                // caller treats it as a DSP that needs work.
                if (s_DSPPartition.FsType == PartitionFsType.Unformatted)
                {
                    s_logger.Warn("DSP is unformatted.");
                    if (!FormatPartition(ref s_DSPPartition, "DELLSUPPORT", PartitionFsType.Ntfs, s_applyChangeAfterEachOperation))
                        precheckResult |= PartitionPrecheckResult.NOT_ENOUGH_SIZE_DSP_PARTITION;
                }
                // Size is read from the partition object, which FormatPartition may have replaced
                // through its ref parameter.
                if (s_DSPPartition.SizeBytes < HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION)
                {
                    precheckResult |= PartitionPrecheckResult.NOT_ENOUGH_SIZE_DSP_PARTITION;
                    s_logger.Warn("DSP doesn't have the right size.");
                }

                // The DSP must be the highest-numbered partition. With the DSP at 5, any partition
                // numbered 6 or more raises the location flag.
                if (partitions?.FirstOrDefault(p => p.PartitionNumber > s_DSPPartition.PartitionNumber) != null)
                {
                    precheckResult |= PartitionPrecheckResult.WRONG_LOCATION_DSP_PARTITION;
                    s_logger.Warn("DSP is not in the right location.");
                }
            }

            s_logger.Info("PreCheck: PASS");
            return precheckResult;
        }


        /// <summary>
        /// Shrinks by asking MoveResize for the current size minus desiredShrinkSize. A 100 GB
        /// partition shrunk by 600 MB gets a requested size of 100 GB minus 600 MB.
        /// desiredShrinkSize must be below the partition size, since the subtraction is on ulong.
        /// SelectPartitionToExtractSpace picks partitions with enough free room for this.
        /// </summary>
        private bool ShrinkPartitionBySize(Partition s_partition, ulong desiredShrinkSize, bool applyChange = false)
        {
            s_logger.Info("Start ShrinkOSPartitionBySize size: " + desiredShrinkSize);

            if (s_partition == null)
            {
                s_logger.Error("Can't find partition");
                return false;
            }

            try
            {
                ulong newSize = s_partition.SizeBytes - desiredShrinkSize;

                DiskMgmtOperationStatus result = s_partition.MoveResize(s_callbackReport, 0, newSize, 0, false);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("ShrinkOSPartitionBySize error: " + result.ToDescriptionString());
                    return false;
                }

                // Reloads the main disk so callers see the smaller partition and the free block
                // now following it.
                RefreshMainDisk();

                // With applyChange false the operation stays queued, and true means only that the
                // engine accepted it.
                return applyChange ? ApplyChanges() : true;
            }
            catch (Exception ex)
            {
                s_logger.Error("ShrinkOSPartitionBySize failed:" + ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a DSP-sized partition in the free block that follows the last existing partition
        /// and formats it NTFS with the DSP label. The refresh afterwards matters: it reloads
        /// s_DSPPartition by label, and callers then pass that object to SetGPTTypeForPartition.
        /// Returns false when no free block follows the last partition or either step fails.
        /// </summary>
        private bool CreateAndFormatDSPPartition(bool applyChange = false)
        {
            s_logger.Info("Start CreateAndFormatDSPPartition");

            try
            {
                var lastP = s_mainDisk?.GetPartitions().LastOrDefault();
                var newP = CreatePartition(ref s_mainDisk, HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION, lastP, applyChange);
                // && skips formatting when creation returned null.
                var result = newP != null &&
                            FormatPartition(ref newP, "DELLSUPPORT", PartitionFsType.Ntfs, applyChange);

                RefreshMainDisk();

                return result;
            }
            catch (Exception ex)
            {
                s_logger.Error("CreateAndFormatDSPPartition failed:" + ex);
                return false;
            }
        }


        /// <summary>
        /// Grows a partition to partSizeBytes, which is the final size rather than an increment,
        /// using the free block numbered right after it. It proceeds only when that block plus the
        /// current size reach the target. A 300 MB partition followed by 250 MB free can grow to
        /// 500 MB; a 600 MB target returns false with nothing queued.
        /// </summary>
        private bool ExtendPartition(Partition partition, ulong partSizeBytes, bool applyChange = false)
        {
            s_logger.Info("Start ExtendPartition on " + partition.DisplayName);

            if ((s_mainDisk == null) || (partition == null))
            {
                s_logger.Error("Can't find the disk with specified partition");
                return false;
            }

            try
            {
                EmptyBlock emptyBlock = s_mainDisk.GetUnallocatedBlocks().
                        FirstOrDefault(b => b.PartitionNumber == partition.PartitionNumber + 1);

                if ((emptyBlock.SizeBytes + partition.SizeBytes) >= partSizeBytes)
                {
                    DiskMgmtOperationStatus result = partition.MoveResize(s_callbackReport, 0, partSizeBytes, 0, false);
                    if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                    {
                        s_logger.Error("ExtendPartition failed: " + result.ToDescriptionString());
                        return false;
                    }

                    RefreshMainDisk();

                    return applyChange ? ApplyChanges() : true;
                }
                return false;
            }
            catch (Exception ex)
            {
                s_logger.Error("ExtendPartition failed:" + ex);
                return false;
            }
        }


        /// <summary>
        /// Commits queued engine operations. SERR_NEEDRESTART is accepted as well as SERR_SUCCESS,
        /// so true does not mean the layout has already changed. Any other status, or an exception,
        /// returns false.
        /// </summary>
        private bool ApplyChanges(bool refreshMainDisk = true)
        {
            try
            {
                DiskMgmtOperationStatus result = s_jalleroSvc.ApplyChanges(false);
                s_logger.Info("ApplyChanges: " + result);
                // a reboot is required when the result is SUCCESS_WITH_WARN_REASON_TOO_MANY_RESTARTS.

                if (result != DiskMgmtOperationStatus.SERR_NEEDRESTART && result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("ApplyChanges failed: " + result.ToDescriptionString());
                    return false;
                }

                // FormatAndMountDiskAfterCancelOrError passes false because it works on a disk
                // other than the main disk, and it refreshes its own objects through RefreshInfo
                // instead.
                if (refreshMainDisk)
                {
                    RefreshMainDisk();
                }

                return true;
            }
            catch (Exception ex)
            {
                s_logger.Error("ApplyChanges failed: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Looks the main disk up again by DiskID in a fresh disk list and re-derives the OS,
        /// WINRETOOLS and DSP partitions from it. The mutating helpers call this after each
        /// operation so that the cached fields describe the layout after the change.
        /// </summary>
        private void RefreshMainDisk()
        {
            s_mainDisk = s_jalleroSvc?.GetDisksList()?.FirstOrDefault(d => d.DiskID == s_mainDisk?.DiskID);

            var partitions = s_mainDisk?.GetPartitions();
            s_mainOSPartition = FindMainOSPartition(partitions);
            s_winREPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "WINRETOOLS", StringComparison.InvariantCultureIgnoreCase));
            s_DSPPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "DELLSUPPORT", StringComparison.InvariantCultureIgnoreCase));
        }


        /// <summary>
        /// Replaces both ref arguments with freshly listed objects. The disk is found by
        /// DiskNumber, taken from the disk or, when the disk is null, from the partition. The
        /// partition is then found by PartitionNumber on that disk. With both arguments null
        /// nothing happens, and a partition whose number is gone becomes null.
        /// </summary>
        private void RefreshInfo(ref IDisk disk, ref Partition partition)
        {
            uint diskNumber;

            if (disk != null)
            {
                diskNumber = disk.DiskNumber;
                // EL#ESXI-4249 - the CreatePartition seems to change the Disk var,
                //      at least once it was observed that the dikNumber was 0x80000000
                //      as a consequence, the disk got cleared out.
                // This doesn't happen all the time yet it could be related to the
                //      different add on cards. So all the provided disk information is taken out 
                //      and reloaded - not an ideal way but is useful short term.
                disk = s_jalleroSvc?.GetDisksList()?.FirstOrDefault(d => d.DiskNumber == diskNumber);
            }
            else if (partition != null)
            {
                diskNumber = partition.DiskNumber;
                disk = s_jalleroSvc?.GetDisksList()?.FirstOrDefault(d => d.DiskNumber == diskNumber);
            }

            if (partition != null)
            {
                uint partitionNumber = partition.PartitionNumber;
                partition = disk?.GetPartitions()?.FirstOrDefault(p => p.PartitionNumber == partitionNumber);
            }
        }



        /// <summary>
        /// Creates a partition of the given size in the free block numbered right after
        /// afterPartition, or in block 0 when afterPartition is null, and returns the new partition
        /// by that number. Free blocks and partitions are treated as one numbered sequence: the
        /// block after partition 4 is number 5, and the partition created in it is number 5. The
        /// caller's disk variable ends up pointing at the reloaded disk.
        /// </summary>
        private Partition CreatePartition(ref IDisk disk, ulong size, Partition afterPartition, bool applyChange = false)
        {
            s_logger.Info("Start CreatePartition");

            if (disk == null)
            {
                s_logger.Error("Can't find the main disk");
                return null;
            }
            try
            {
                uint wantedPartitionNumber = 0;

                if (afterPartition != null)
                {
                    wantedPartitionNumber = afterPartition.PartitionNumber + 1;
                }

                var emptyBlock = disk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == wantedPartitionNumber);
                if (emptyBlock == null)
                {
                    s_logger.Error("Can't find unassigned space after " + afterPartition + " partition");
                    return null;
                }

                DiskMgmtOperationStatus result = emptyBlock.Create(s_callbackReport, 0, size);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("CreatePartition failed: " + result.ToDescriptionString());
                    return null;
                }

                Partition partition = null;
                // With a null partition, RefreshInfo reloads only the disk, and the new partition
                // is then picked from that fresh disk.
                RefreshInfo(ref disk, ref partition);

                // When applyChange is set and ApplyChanges fails, null is returned even though the
                // create step was accepted.
                return (applyChange ? ApplyChanges() : true) ?
                        disk.GetPartitions().FirstOrDefault(p => p.PartitionNumber == wantedPartitionNumber) :
                        null;
            }
            catch (Exception ex)
            {
                s_logger.Error("CreatePartition failed: " + ex);
            }

            return null;
        }


        /// <summary>
        /// Sets the partition's GPT type GUID through the engine and then refreshes the main disk.
        /// All calls in this class pass s_DSPPartition, so the refresh keeps that field current for
        /// the next step.
        /// </summary>
        private bool SetGPTTypeForPartition(Partition partition, Guid gptType, bool applyChange = false)
        {
            s_logger.Info("Start SetOEMGuidForPartition");
            if (partition == null)
            {
                s_logger.Error("Can't find specified partition");
                return false;
            }
            try
            {
                DiskMgmtOperationStatus result = partition.SetGptType(s_callbackReport, gptType);
                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("SetOEMGuidForPartition failed: " + result.ToDescriptionString());
                    return false;
                }

                RefreshMainDisk();

                return applyChange ? ApplyChanges() : true;
            }
            catch (Exception ex)
            {
                s_logger.Error("SetOEMGuidForPartition failed:" + ex);
                return false;
            }
        }

        /// <summary>
        /// Formats with the given file system and label, then swaps the caller's partition for a
        /// freshly listed one found by its DiskNumber and PartitionNumber. It does not refresh the
        /// main disk's cached fields, so callers that format the DSP rely on a later
        /// RefreshMainDisk, as CreateAndFormatDSPPartition does.
        /// </summary>
        private bool FormatPartition(ref Partition partition, string label, PartitionFsType fsType, bool applyChange = false)
        {
            s_logger.Info("Start FormatPartition");

            if (partition == null)
            {
                s_logger.Error("Can't find the partition");
                return false;
            }

            try
            {
                DiskMgmtOperationStatus result = partition.Format(s_callbackReport, fsType, label, 0, true, false);

                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("FormatPartition failed: " + result.ToDescriptionString());
                    return false;
                }

                IDisk disk = null;

                RefreshInfo(ref disk, ref partition);

                return applyChange ? ApplyChanges() : true;
            }
            catch (Exception ex)
            {
                s_logger.Error("FormatPartition failed:" + ex);
                return false;
            }
        }


        /// <summary>
        /// Moves the partition that directly follows the free block (block number plus one) so that
        /// it starts at the block's start offset, which leaves the free space after it. Repeated
        /// calls walk a gap towards the disk's end. With a 100 MB gap numbered 5, partition 6 moves
        /// to the gap's offset and the 100 MB now lies after it. This method has no try block, so
        /// engine exceptions reach the caller.
        /// </summary>
        private bool MoveUnallocatedBlockToRight(EmptyBlock emptyBlock, bool applyChange = false)
        {
            s_logger.Info("Start MoveUnallocatedBlockToRight");

            if ((s_mainDisk == null) || (emptyBlock == null))
            {
                s_logger.Error("Can't find the disk with Unallocated Block");
                return false;
            }

            var nextPartition = s_mainDisk.GetPartitions().
                    FirstOrDefault(p => p.PartitionNumber == emptyBlock.PartitionNumber + 1);

            DiskMgmtOperationStatus result = nextPartition.MoveResize(s_callbackReport, emptyBlock.StartOffset, 0, 0, false);
            if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
            {
                s_logger.Error("MoveUnallocatedBlockToRight failed: " + result.ToDescriptionString());
                return false;
            }

            RefreshMainDisk();

            return applyChange ? ApplyChanges() : true;
        }


        /// <summary>
        /// Copies srcPartition into a free block: the one right after afterPartition, or otherwise
        /// the last free block on the disk. It returns the source partition as renumbered by the
        /// insertion, not the clone. Null means no block, too little space, a failed copy or a
        /// failed apply. A failed label copy is only logged.
        /// </summary>
        private Partition ClonePartitionToUnallocatedBlock(ref IDisk disk, Partition srcPartition, Partition afterPartition = null, bool applyChange = false)
        {
            s_logger.Info("Start ClonePartitionToUnallocatedBlock");

            if ((disk == null) || (srcPartition == null))
            {
                s_logger.Error("Can't find the disk with specified partition");
                return null;
            }

            try
            {
                EmptyBlock emptyBlock = null;
                if (afterPartition != null)
                {
                    emptyBlock = disk.GetUnallocatedBlocks()?.
                        FirstOrDefault(b => b.PartitionNumber == afterPartition.PartitionNumber + 1);
                }
                else
                {
                    emptyBlock = disk.GetUnallocatedBlocks()?.LastOrDefault();
                }

                if (emptyBlock == null)
                {
                    s_logger.Error("Can't find Unallocated Block");
                    return null;
                }

                // The block must hold the whole source; equal sizes pass. The copy starts at
                // EndBytes minus the source size plus one, so it ends on the block's last byte: a
                // block ending at byte 999 and a 200-byte source give a start of 800, covering 800
                // to 999.
                if (emptyBlock.SizeBytes < srcPartition.SizeBytes)
                {
                    return null;
                }

                // copy OS to empty block from the end
                DiskMgmtOperationStatus result = emptyBlock.Copy(s_callbackReport, srcPartition,
                                                    (emptyBlock.EndBytes - srcPartition.SizeBytes + 1),
                                                    0, false, false);

                if (result != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    s_logger.Error("ClonePartitionToUnallocatedBlock failed: " + result.ToDescriptionString());
                    return null;
                }

                Partition clonePartition = null;
                // Only the disk is reloaded, so the clone is then looked up by the block's number
                // on the fresh disk.
                RefreshInfo(ref disk, ref clonePartition);

                if (!String.IsNullOrEmpty(srcPartition.Label))
                {
                    var osClonePartition = disk.GetPartitions().
                        FirstOrDefault(p => p.PartitionNumber == emptyBlock.PartitionNumber);

                    // Copy Source Label to Destination
                    if (osClonePartition != null)
                    {
                        DiskMgmtOperationStatus setLabelResult = osClonePartition.SetLabel(s_callbackReport, srcPartition.Label);
                        if (setLabelResult != DiskMgmtOperationStatus.SERR_SUCCESS)
                        {
                            s_logger.Error("ClonePartitionToUnallocatedBlock failed to copy the source partition's label " + srcPartition.Label
                                + " to the cloned partition with the error: " + setLabelResult.ToDescriptionString());
                        }
                    }
                }

                if (applyChange ? ApplyChanges() : true)
                {

                    // The clone takes the block's number. A source numbered before the block keeps
                    // its number, and one at or after it moves up by one: with block 3, source 5
                    // becomes 6 and source 2 stays 2.
                    uint srcPartitionNumber = srcPartition.PartitionNumber < emptyBlock.PartitionNumber ?
                                              srcPartition.PartitionNumber :
                                              (srcPartition.PartitionNumber + 1);

                    return disk.GetPartitions().
                        FirstOrDefault(p => p.PartitionNumber == srcPartitionNumber);
                }

                return null;
            }
            catch (Exception ex)
            {
                s_logger.Error("ClonePartitionToUnallocatedBlock failed:" + ex);
                return null;
            }
        }
        /// <summary>
        /// Picks the partition whose drive letter matches the root of the Windows folder. Partition
        /// letters are numbers with 1 meaning A, so Letter + 65 - 1 gives the character. With
        /// Windows in C:\Windows, the root C:\ splits to "C", and a partition with Letter 3 maps to
        /// 67, which is 'C'. Letters of 256 or more are skipped, and null or empty lists give null.
        /// </summary>
        private Partition FindMainOSPartition(List<Partition> partitions)
        {
            if (null == partitions || partitions.Count < 1)
            {
                return null;
            }

            int letterA = 65;
            string OSPartitionLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows))?.Split(new char[] { ':' })[0];

            return partitions.FirstOrDefault(p => p.Letter < 256 &&
                                           string.Equals(((char)(p.Letter + letterA - 1)).ToString(), OSPartitionLetter, StringComparison.InvariantCultureIgnoreCase));
        }


        /// <summary>
        /// Chooses the basic-data partition to shrink; a limitOffset above 0 keeps only those
        /// starting before it. Free space is size minus used. Non-OS partitions need more than 2 GB
        /// free and the OS partition more than 10 GB. Of those that qualify, the one starting
        /// furthest into the disk wins. An OS partition at 1 GB with 50 GB free and a data
        /// partition at 200 GB with 5 GB free both qualify, and the data partition is returned.
        /// </summary>
        private Partition SelectPartitionToExtractSpace(ulong limitOffset = 0)
        {
            var dataPartitions = s_mainDisk.GetPartitions().FindAll(p => p.GptInfoPartType == utilities.SOSProfile.PARTITION_BASIC_DATA_GUID);

            if (limitOffset > 0)
            {
                dataPartitions = dataPartitions.FindAll(p => p.StartOffset < limitOffset);
            }

            var candidatePartitions = dataPartitions.ToList();

            s_logger.Info($"Detected a total of {candidatePartitions.Count} data partitions left of maxOffSet");
            candidatePartitions.ForEach((p) => { s_logger.Info($" > {p.DisplayName} ({Math.Round((double)(p.SizeBytes - p.UsedSizeBytes) / utilities.Utils.SIZE_GB, 2)} GB free) ({(p.HasInstalledOS ? "OS" : "Data")} Partition) (Start Offset: {p.StartOffset})"); });

            //first try to find a data partition with enough room
            var dataPartitionsWithFreeSpace = new List<Partition>();

            dataPartitionsWithFreeSpace.AddRange(candidatePartitions.FindAll(p => !p.HasInstalledOS && (p.SizeBytes - p.UsedSizeBytes) > s_minPartitionSpaceAvailable).ToList());
            dataPartitionsWithFreeSpace.AddRange(candidatePartitions.FindAll(p => p.HasInstalledOS && (p.SizeBytes - p.UsedSizeBytes) > s_minOSPartitionSpaceAvailable).ToList());


            if (dataPartitionsWithFreeSpace.Count == 0)
            {
                s_logger.Error("Couldn't find a data partition with enough space to create DSP.");
                return null;
            }
            else
            {
                s_logger.Info($"Found {dataPartitionsWithFreeSpace.Count} data partition(s) with enough space to create DSP.");
            }

            // pick the partition closing the end of the disk

            return dataPartitionsWithFreeSpace.OrderByDescending(p => p.StartOffset).FirstOrDefault();
        }


        /// <summary>
        /// Runs PreCheck, turns its flags into queued work and records the reason on
        /// SOSInstallerPartitioning. Returns false on any exception.
        /// </summary>
        public bool BuildOSRecoveryPartitioningActions(CallbackReport.PartitioningEventHandler handler)
        {
            try
            {
                s_logger.Info("Build OS recovery partitioning actions starts.");
                bool isSuccessful = true;

                SOSInstallerPartitioning = SOSInstallerPartitioning ?? new utilities.SOSInstallerPartitioning();
                PartitionPrecheckResult precheckResult = PreCheck();
                s_logger.Info("Partition precheck result:" + precheckResult);

                // Branches are tested in order. No main disk, or no flag at all, gives false. A
                // missing DSP runs CreateDSPScenario. An undersized DSP is recorded as a resize,
                // but nothing is queued and the result is true. Location flags alone fall through
                // with true.
                if (precheckResult.HasFlag(PartitionPrecheckResult.NO_MAIN_DISK) || precheckResult == PartitionPrecheckResult.NONE)
                {
                    isSuccessful = false;
                }
                else if (precheckResult.HasFlag(PartitionPrecheckResult.NO_DSP_PARTITION))
                {
                    SOSInstallerPartitioning.PartitioningReason = utilities.PartitioningReason.DSP_CREATION.ToString();
                    isSuccessful = isSuccessful && CreateDSPScenario();
                }
                else if (precheckResult.HasFlag(PartitionPrecheckResult.NOT_ENOUGH_SIZE_DSP_PARTITION))
                {
                    SOSInstallerPartitioning.PartitioningReason = utilities.PartitioningReason.DSP_RESIZE.ToString();
                    s_logger.Debug("DSP resize detected but skipping resize operation. Treating as successful.");
                    isSuccessful = true;
                }

                s_logger.Info($"Build OS recovery partitioning actions ended with result: isSuccessful={isSuccessful} .");
                return isSuccessful;
            }
            catch (Exception ex)
            {
                s_logger.Info("Build OS recovery partitioning actions failed: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Decides, and with consent performs, the DSP setup in one locked pass. The platform
        /// checks come before any work. The restart record is inspected, and discarded if it cannot
        /// resume, before the last preboot result is read, and that result picks the branch.
        /// Without consent it only reports INTERRUPTED, UNSUPPORTED or NEEDED. The finally block
        /// unregisters the handler on every exit from the try, including early returns.
        /// </summary>
        public OSRecoveryPreSetupStatusResult OSRecoveryPreSetup(CallbackReport.PartitioningEventHandler handler, bool userConsent)
        {
            if (_isShutdown)
            {
                s_logger.Warn("OSRecoveryPreSetup called after shutdown. Returning PRESETUP_FAILED.");
                return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
            }

            s_logger.Debug("Enter OSRecoveryPreSetup.");
            OSRecoveryPreSetupStatusResult preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED;
            DiskMgmtOperationStatus operationStatus;
            string errorDescription = string.Empty;

            lock (OSRecoveryPreSetupLockObject)
            {
                try
                {
                    if (IsMcAfeeEndPointEncryptioninstalled())
                    {
                        s_logger.Warn("SetupOSRecoveryPartitions cannot be supported on this platform! McAfee EndPoint Encryption is installed");
                        return OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED;
                    }

                    // Each call restarts the engine and reloads the disks, so the layout read
                    // below is current.
                    if (!InitializeJallero(s_configDir) || !LoadDisks(TimeSpan.FromSeconds(1), 2))
                    {
                        return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                    }

                    // Registered only after the engine start, because InitializeJallero replaces
                    // s_callbackReport; a handler attached earlier would sit on the discarded
                    // reporter.
                    s_callbackReport?.RegisterCallbackHandler(handler, null);

                    // IsPrimaryOSDiskGPTDisk looks the main disk up only if none is cached, and it
                    // may set s_mainDisk and s_mainOSPartition as a side effect.
                    if (!isExcaliburCapableBIOS() || isFeatureDisabledInSysWinSetting() || !IsPrimaryOSDiskGPTDisk())
                    {
                        s_logger.Warn("SetupOSRecoveryPartitions cannot be support on this platform!");
                        return OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED;
                    }

                    RestartOperationInfoExtracted restartInfo;
                    JalleroSvc.GetInstance().GetRestartOperationInfo(out restartInfo);

                    // A restart record that cannot be resumed is cleared by discarding all engine
                    // tasks, and the info is then read again. If discarding fails, the call ends
                    // with PRESETUP_FAILED.
                    if (restartInfo.operationStatus == RestartOperationStatus.FoundCannotResume)
                    {
                        DiskMgmtOperationStatus discardStatus = JalleroSvc.GetInstance().DiscardAllTasks();
                        if (discardStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                        {
                            s_logger.Debug("Discard all tasks and retry to get restart operation info.");
                            JalleroSvc.GetInstance().GetRestartOperationInfo(out restartInfo);
                        }
                        else
                        {
                            s_logger.Error($"Couldn't discard task: {discardStatus}");
                            return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                        }
                    }

                    s_logger.Info($"RestartOperationStatus is:{restartInfo.operationStatus}.");

                    // Without consent, an interrupted run is reported to the caller rather than
                    // resumed, and the stored preboot result is cleared first.
                    if (!userConsent)
                    {
                        if (restartInfo.operationStatus == RestartOperationStatus.FoundCanResume ||
                            restartInfo.operationStatus == RestartOperationStatus.FoundResumeNotNeeded)
                        {
                            s_logger.Info("Partitioning process was interrupted last time. Returning PRESETUP_INTERRUPTED.");
                            JalleroSvc.GetInstance().GetUtils().ClearBluescreenResult();
                            return OSRecoveryPreSetupStatusResult.PRESETUP_INTERRUPTED;
                        }
                    }

                    // A pending engine reboot takes precedence over every step after it.
                    if (JalleroSvc.GetInstance().IsRebootRequired())
                    {
                        s_logger.Info("SetupOSRecoveryPartitions need reboot to continue!");
                        return OSRecoveryPreSetupStatusResult.REBOOT_NEEDED;
                    }

                    // Within a day of a saved failure the call fails at once, without touching the
                    // disk.
                    if (hasSeenFailureRecently())
                    {
                        s_logger.Info("SetupOSRecoveryPartitions detected last fail time is in one day. will return fail result again!");
                        return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                    }

                    // Reads the outcome the engine stored for its last preboot run into
                    // operationStatus. Only a failure of the read itself returns here.
                    DiskMgmtOperationStatus bluescreenReadStatus = JalleroSvc.GetInstance().GetUtils().GetBluescreenError(out operationStatus);
                    if (bluescreenReadStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                    {
                        s_logger.Warn("Couldn't read Preboot Partition Management last result: " + bluescreenReadStatus.ToDescriptionString());
                        return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                    }

                    // SERR_SUCCESS means a reboot-time run finished, so DONE is returned.
                    // SERR_AFTER_RESTART means it failed, so the failure time is saved for the
                    // one-day hold. SERR_NORESTARTLOG means no reboot-time result exists, so the
                    // current layout is evaluated. Any other code is logged with its description
                    // and treated as a failure.
                    switch (operationStatus)
                    {
                        case DiskMgmtOperationStatus.SERR_SUCCESS:
                            s_logger.Info("Partitioning operation completed after reboot.");
                            preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_DONE;
                            JalleroSvc.GetInstance().GetUtils().ClearBluescreenResult();
                            break;

                        case DiskMgmtOperationStatus.SERR_AFTER_RESTART:
                            s_logger.Info("Partitioning operation failed after reboot. Now save the fail time.");
                            saveLastFailureTime();
                            JalleroSvc.GetInstance().GetUtils().ClearBluescreenResult();
                            preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                            break;

                        case DiskMgmtOperationStatus.SERR_NORESTARTLOG:
                            // A correct layout means a DSP at full size. Any restart record still
                            // present is discarded, so later calls do not report it as an
                            // interruption.
                            if (IsPartitionLayoutCorrect())
                            {
                                if (restartInfo.operationStatus != RestartOperationStatus.NotFound)
                                {
                                    s_logger.Info("Partitioning process was interrupted last time, but was able to complete it anyway.");
                                }
                                DiscardRestartOperation();
                                s_logger.Info("The main OS disk partition layout is correct. Presetup completed.");
                                preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_DONE;
                            }
                            else if (userConsent)
                            {
                                // A fresh record per consented attempt, so values from an earlier
                                // attempt are not carried over.
                                SOSInstallerPartitioning = new utilities.SOSInstallerPartitioning();

                                // Only FoundCanResume runs the engine's resume. A failed resume
                                // discards the restart record and fails without building new
                                // actions.
                                if (restartInfo.operationStatus == RestartOperationStatus.FoundCanResume)
                                {
                                    s_logger.Info("Partitioning process was interrupted last time, trying to resume remaining operation.");
                                    operationStatus = JalleroSvc.GetInstance().ResumeRestartOperation();
                                    if (operationStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                                    {
                                        s_logger.Info("Resuming interrupted partitioning operation failed, then return fail result.");
                                        DiscardRestartOperation();
                                        return OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                                    }
                                    s_logger.Info("Interrupted partitioning operation was completed successfully. Now will finish remaining operations.");
                                }
                                else if (restartInfo.operationStatus == RestartOperationStatus.FoundResumeNotNeeded)
                                {
                                    s_logger.Info("Partitioning process was interrupted last time, but no interrupted operation needs to resume. Will continue with pending operations.");
                                }

                                // Cleared on every consented path before planning, so a stale
                                // record is not reported as an interruption on the next call.
                                DiscardRestartOperation();
                                PrintBlocksDetails(s_mainDisk);

                                // When the updater utilities ask for a forced failure, the run
                                // fails before anything is queued.
                                if (utilities.UpdaterUtils.ShouldForcePartitioningFailure(false))
                                {
                                    s_logger.Debug("Forcing partitioning failure");
                                    preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                                }
                                else if (!BuildOSRecoveryPartitioningActions(handler))
                                {
                                    // Planning failed: the record is dropped, any partly queued
                                    // operations are discarded and the failure time is saved, so
                                    // calls during the next day fail fast.
                                    SOSInstallerPartitioning = null;
                                    JalleroSvc.GetInstance().DiscardAllTasks();
                                    saveLastFailureTime();
                                    preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                                }
                                else
                                {
                                    IsRebootRequiredType rebootRequirement;
                                    // Asks, before applying, whether the queued batch needs a
                                    // reboot. RebootRequiredButNotPossible ends the attempt as
                                    // failed.
                                    JalleroSvc.GetInstance().QueuedOperationsRequireRestart(out rebootRequirement);
                                    s_logger.Info("Partitioning operations requirement: " + rebootRequirement + ".");

                                    if (rebootRequirement == IsRebootRequiredType.RebootRequiredButNotPossible)
                                    {
                                        SOSInstallerPartitioning = null;
                                        preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                                        s_logger.Warn("Partitioning operations require reboot but is not possible.");
                                    }
                                    else
                                    {
                                        s_logger.Info("Start applying OS Recovery installer partitioning operations.");
                                        Stopwatch stopwatch = Stopwatch.StartNew();
                                        // Commits the whole queued batch at once; the boolean
                                        // comes from the updater's forced-preboot setting. Elapsed
                                        // seconds are cut to an int, and the disk size in GB is
                                        // truncated as well, so 476.9 becomes 476.
                                        operationStatus = JalleroSvc.GetInstance().ApplyChanges(utilities.UpdaterUtils.ShouldForcePreBootPartitioning(false));
                                        stopwatch.Stop();

                                        SetPartitioningData(operationStatus.ToString(), (int)stopwatch.Elapsed.TotalSeconds,
                                            ExtractDiskType(s_mainDisk).ToString(),
                                            (int)((double)s_mainDisk.DiskSizeBytes / utilities.Utils.SIZE_GB));
                                        PrintBlocksDetails(s_mainDisk);

                                        // SERR_NEEDRESTART maps to REBOOT_NEEDED. On the next
                                        // call, the preboot result read above decides between DONE
                                        // and FAILED.
                                        if (operationStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                                        {
                                            preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_DONE;
                                        }
                                        else if (operationStatus == DiskMgmtOperationStatus.SERR_NEEDRESTART)
                                        {
                                            preSetupResult = OSRecoveryPreSetupStatusResult.REBOOT_NEEDED;
                                        }
                                        else
                                        {
                                            errorDescription = JalleroSvc.GetInstance().GetUtils().GetErrorInternalDescription((uint)operationStatus);
                                            s_logger.Error($"Failed to apply changes to set up OS recovery paritions due to error:'0x{operationStatus:X} - {errorDescription ?? String.Empty}'!");
                                            preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                                        }
                                    }
                                }
                            }
                            else if (!BuildOSRecoveryPartitioningActions(handler))
                            {
                                // Without consent the plan is built only to test whether it is
                                // possible. Its queued operations are discarded whether planning
                                // fails here or succeeds below.
                                JalleroSvc.GetInstance().DiscardAllTasks();
                                s_logger.Warn("OS Recovery Partitioning UNSUPPORTED.");
                                preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED;
                            }
                            else
                            {
                                IsRebootRequiredType rebootRequirement;
                                JalleroSvc.GetInstance().QueuedOperationsRequireRestart(out rebootRequirement);
                                s_logger.Info("Partitioning operations requirement: " + rebootRequirement);
                                // The queue is discarded right after the reboot query, so nothing
                                // from this dry run is applied.
                                JalleroSvc.GetInstance().DiscardAllTasks();

                                // A run that needs no reboot, or only an ordinary reboot, counts
                                // as possible. Any other requirement gives UNSUPPORTED.
                                if (rebootRequirement == IsRebootRequiredType.RebootNotRequired || rebootRequirement == IsRebootRequiredType.RebootRequired)
                                {
                                    preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_NEEDED;
                                    s_logger.Info("Executing partitioning operations is possible.");
                                }
                                else
                                {
                                    preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED;
                                    s_logger.Warn("Partitioning operations require reboot but is not possible.");
                                }
                            }
                            break;

                        default:
                            errorDescription = JalleroSvc.GetInstance().GetUtils().GetErrorInternalDescription((uint)operationStatus);
                            s_logger.Error($"Failed to load the partitioning result during reboot phase due to error '0x{operationStatus:X} - {errorDescription ?? String.Empty}'");
                            saveLastFailureTime();
                            JalleroSvc.GetInstance().GetUtils().ClearBluescreenResult();
                            preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    s_logger.Error("SetupOSRecoveryPartitions returned error: " + ex);
                    preSetupResult = OSRecoveryPreSetupStatusResult.PRESETUP_FAILED;
                }
                finally
                {
                    // Runs for every return inside the try, including the checks made before the
                    // handler was registered.
                    s_callbackReport?.UnRegisterCallbackHandler(handler, null);
                }
            }

            s_logger.Info($"Exit OSRecoveryPreSetup with result: '{preSetupResult}'.");
            return preSetupResult;
        }

        /// <summary>
        /// Wipes the target disk, reloads the engine's disk list, and finds the disk by both number
        /// and serial number. It then creates one partition of the disk's full size after the last
        /// partition, or at block 0 when there is none, formats it NTFS as "New Volume", applies,
        /// mounts a letter and applies again. Only the format result and the two apply results
        /// decide the return value; an exception logs its stack trace and yields false.
        /// </summary>
        public bool FormatAndMountDiskAfterCancelOrError(DiskInfo targetDisk)
        {
            if (!diskmgmt.DiskUtils.ClearDisk((int)targetDisk.DiskNumber))
            {
                LogWrapper.Logger.Error($"Not able to clean the Target Disk {targetDisk.DiskDisplayName} Disk Number: {targetDisk.DiskNumber}");
                return false;
            }

            // Called for its InitLoadDisks step and its returned list is not used. A failed load
            // throws here, before the try block.
            GetAllDisks(false);
            bool finalResult = false;
            s_logger.Info($"Enter HardDiskManager.FormatAndMountDiskAfterCancel() Method Start Formating Disk={targetDisk.DiskNumber},  {targetDisk.DiskDisplayName}");

            try
            {
                IDisk disk = s_jalleroSvc?.GetDisksList()?.FirstOrDefault(d => d.DiskNumber == targetDisk.DiskNumber && string.Equals(d.SerialNumber, targetDisk.SerialNumber));
                var partitions = disk?.GetPartitions();

                Partition newPartition = CreatePartition(ref disk, disk.DiskSizeBytes, partitions.LastOrDefault(), false);
                bool formatResult = FormatPartition(ref newPartition, "New Volume", PartitionFsType.Ntfs, false);
                bool formatResultApplyChanges = ApplyChanges(false);
                RefreshInfo(ref disk, ref newPartition);

                // null and '\0' are passed to MountLetter as they are. Its own status is not
                // checked; only the apply that follows counts.
                newPartition.MountLetter(null, '\0', false);
                bool mountLetterResult = ApplyChanges(false);
                RefreshInfo(ref disk, ref newPartition);

                // & evaluates all three flags, and all three must be true.
                finalResult = formatResult & formatResultApplyChanges & mountLetterResult;
                s_logger.Info($"Exit HardDiskManager.FormatAndMountDiskAfterCancel() Target Disk Format complete with formatResult={formatResult}, formatResultApplychanges={formatResultApplyChanges}, mountLetterResult={mountLetterResult}, finalResult{finalResult}");
            }
            catch (Exception ex)
            {
                s_logger.Error("Error occured during formating the Target Disk after Cancellation of Disk Cloning " + ex.StackTrace);
            }

            return finalResult;
        }

        /// <summary>
        /// Tells the engine to forget its restart record. Returns true only for SERR_SUCCESS; other
        /// statuses and exceptions give false. Refused after Shutdown.
        /// </summary>
        public bool DiscardRestartOperation()
        {
            if (_isShutdown)
            {
                s_logger.Warn("DiscardRestartOperation called after shutdown. Returning false.");
                return false;
            }

            s_logger.Debug("DiscardRestartOperation - Entry");
            bool isDiscarded = false;
            try
            {
                DiskMgmtOperationStatus result = JalleroSvc.GetInstance().DiscardRestartOperation();
                isDiscarded = result == DiskMgmtOperationStatus.SERR_SUCCESS;
                if (isDiscarded)
                {
                    s_logger.Info("Discarding restart operation status was successful.");
                }
                else
                {
                    s_logger.Info($"Discarding restart operation status failed. {result}");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"DiscardRestartOperation returned error: {ex}");
            }

            s_logger.Debug("DiscardRestartOperation - Exit");
            return isDiscarded;
        }

        /// <summary>
        /// Overwrites the four result fields of SOSInstallerPartitioning, which must be non-null.
        /// OSRecoveryPreSetup calls it only after a successful plan, and the plan recreates the
        /// record if it is null.
        /// </summary>
        private void SetPartitioningData(string status = null, int partitioningDuration = 0, string diskType = null, int diskSize = 0)
        {
            SOSInstallerPartitioning.Status = status;
            SOSInstallerPartitioning.PartitioningDuration = partitioningDuration;
            SOSInstallerPartitioning.DiskType = diskType;
            SOSInstallerPartitioning.DiskSize = diskSize;
        }

        /// <summary>
        /// True only when the main disk uses a GPT layout. A disk cached by an earlier call is
        /// reused without a new lookup.
        /// </summary>
        private bool IsPrimaryOSDiskGPTDisk()
        {
            if (s_mainDisk == null)
            {
                s_mainDisk = GetPrimaryOSDisk(s_jalleroSvc, out s_mainOSPartition, s_logger);
            }

            if (s_mainDisk == null)
            {
                s_logger.Error("IsPrimaryOSDiskGPTDisk: main disk is not found");
                return false;
            }

            DiskLayoutType layoutType = s_mainDisk.GetLayoutType();
            s_logger.Info($"IsPrimaryOSDiskGPTDisk: {layoutType}");
            return layoutType == DiskLayoutType.GPT;
        }

        /// <summary>
        /// Runs the same search as PreCheck against whatever engine is passed in: the first disk
        /// whose partitions include the Windows drive letter, with that partition returned through
        /// the out parameter. Both results are null when the list is missing or no disk matches.
        /// The logger is optional.
        /// </summary>
        public IDisk GetPrimaryOSDisk(JalleroSvc svc, out Partition mainOSPartition, IHdmEngineLogger logger = null)
        {
            var disksList = svc?.GetDisksList();
            if (disksList == null)
            {
                logger?.Error("GetPrimaryOSDisk: FAIL, JalleroSvc is not initialized");
                mainOSPartition = null;
                return null;
            }

            foreach (var d in disksList)
            {
                logger?.Info("[DISK] " + d.DisplayName);

                mainOSPartition = FindMainOSPartition(d.GetPartitions());
                if (mainOSPartition != null)
                {
                    return d;
                }
            }

            logger?.Error("GetPrimaryOSDisk: FAIL, Can't find disk with OS partition");
            mainOSPartition = null;
            return null;
        }

        /// <summary>
        /// Builds plain DiskInfo and PartitionInfo copies of the engine's disks. InitLoadDisks
        /// always runs; with engineReload set, the ReloadAllDisks status replaces its status.
        /// Returns null for an empty list and throws when the final status is not success. Free
        /// space is disk size minus the summed VolumeUsedSizeBytes, so a 500 GB disk whose volumes
        /// use 120 GB and 30 GB reports 350 GB, counting unpartitioned space as free.
        /// </summary>
        public List<DiskInfo> GetAllDisks(bool engineReload = false)
        {
            //engine reload is causing issue for the DSP GBA-1502
            DiskMgmtOperationStatus result = JalleroSvc.GetInstance().InitLoadDisks();
            if (engineReload)
            {
                result = JalleroSvc.GetInstance().ReloadAllDisks(engineReload);
            }
            if (result == DiskMgmtOperationStatus.SERR_SUCCESS)
            {
                List<IDisk> disksList = JalleroSvc.GetInstance().GetDisksList();
                if (disksList == null || disksList.Count == 0)
                    return null;

                List<DiskInfo> Alldisks = new List<DiskInfo>();
                foreach (var d in disksList)
                {
                    var partitions = d.GetPartitions();
                    var diskInfo = new DiskInfo();
                    diskInfo.CloneRequiredMinSize = d.DiskMinSizeBytes;
                    diskInfo.DiskDisplayName = d.DisplayName;
                    diskInfo.DiskNumber = d.DiskNumber;
                    diskInfo.DiskSizeBytes = d.DiskSizeBytes;
                    diskInfo.IsInternalDisk = d.IsInternal;
                    diskInfo.Type = ExtractDiskType(d);
                    diskInfo.FreeDiskSpaceBytes = 0;
                    diskInfo.DiskID = d.DiskID;
                    diskInfo.SerialNumber = d.SerialNumber;
                    ulong total_partitionused = 0;
                    if (partitions?.Count > 0)
                    {
                        foreach (var p in partitions)
                        {
                            var entry = new PartitionInfo();
                            entry.PartitionDisplayName = p.DisplayName;
                            entry.PartitionNumber = p.PartitionNumber;
                            entry.PartitionLabel = p.Label;
                            entry.LetterNumber = p.Letter;
                            entry.HasInstalledOS = p.HasInstalledOS;
                            entry.IsGptLayout = p.GetLayoutType() == DiskLayoutType.GPT;
                            entry.IsNTFSFormat = p.FsType == PartitionFsType.Ntfs;
                            entry.PartTypeId = p.GptInfoPartType;
                            total_partitionused += p.VolumeUsedSizeBytes;
                            diskInfo.Partitions.Add(entry);
                        }
                    }
                    diskInfo.FreeDiskSpaceBytes = diskInfo.DiskSizeBytes - total_partitionused;
                    Alldisks.Add(diskInfo);
                }
                return Alldisks;
            }
            else
            {
                throw new Exception(String.Format("GetAllDisks() failed in InitLoadDisks return result {0}", result));
            }
        }

        /// <summary>
        /// Tests SSD first, then the VirtualDrive flag, then the Hotplug flag. Only a non-SSD,
        /// non-virtual disk with Hotplug set is reported as HDD. One without Hotplug is Unknown, as
        /// is a null disk.
        /// </summary>
        private DiskType ExtractDiskType(IDisk disk)
        {
            if (disk == null)
            {
                return DiskType.Unknown;
            }
            if (IsSSDDisk(disk))
            {
                return DiskType.SSD;
            }
            if (IsVirtualDisk(disk))
            {
                return DiskType.Virtual;
            }
            bool isHddDisk = !IsSSDDisk(disk) && !IsVirtualDisk(disk) && ((int)DiskFlags.Hotplug == ((int)disk.Flags & (int)DiskFlags.Hotplug));
            if (isHddDisk)
            {
                return DiskType.HDD;
            }
            return DiskType.Unknown;
        }

        /// <summary>
        /// An SSD is recognized by its engine object being of type DiskSsd.
        /// </summary>
        private bool IsSSDDisk(IDisk disk)
        {
            return disk is DiskSsd;
        }

        /// <summary>
        /// Tests the VirtualDrive bit of the disk flags by masking.
        /// </summary>
        private bool IsVirtualDisk(IDisk disk)
        {
            return ((int)DiskFlags.VirtualDrive == ((int)disk.Flags & (int)DiskFlags.VirtualDrive));
        }

        /// <summary>
        /// Queues the work to create a DSP at the end of the main disk; the space needed is the DSP
        /// size plus a reserved block. If the last block is free and big enough, the DSP goes there
        /// directly. Otherwise a partition is shrunk, the freed gap is walked to the end by moving
        /// each later partition left, and the DSP is created in it. opCount counts the shrink, the
        /// moving (once, however many moves) and the creation.
        /// </summary>
        private bool CreateDSPScenario()
        {
            bool success = true;
            int opCount = 0;
            ulong rSpace = HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION + HardDiskManagerConstants.SIZE_RESERVED_BLOCK;
            s_logger.Info($"Required space to create DSP and reserve block is {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB");

            var lastBlock = s_mainDisk.GetAllBlocks().LastOrDefault();
            // Flags is tested with a mask, since a block may carry other flags besides Free.
            if (lastBlock != null && (lastBlock.Flags & PartitionFlags.Free) == PartitionFlags.Free)
            {
                s_logger.Info("Last block has unallocated space: " + lastBlock.DisplayName);

                if (lastBlock.SizeBytes >= rSpace)
                {
                    s_logger.Info("Will use unallocated space at the end of the disk to create DSP.");
                    // create new partition at the end of the disk and format it
                    success = success && CreateAndFormatDSPPartition(s_applyChangeAfterEachOperation);
                    if (!success)
                    {
                        s_logger.Error("CreateAndFormatDSPPartition failed.");
                        return false;
                    }
                    // The creation counts as one operation; the GPT-type step that follows is not
                    // counted.
                    opCount++;
                    SOSInstallerPartitioning.TotalNumberOperations = opCount;
                    // set GPT type for DSP partition
                    success = success && SetGPTTypeForPartition(s_DSPPartition, SoltaDor.PartitionInfoMng.PARTITION_MSFT_RECOVERY_GUID, s_applyChangeAfterEachOperation);
                    return success;
                }
                else
                {
                    // Free space already at the end counts towards the need, with a 10 MB floor on
                    // what is still taken from a partition. With a need of 500 MB and 300 MB free,
                    // the shrink is 200 MB; with 495 MB free, the 5 MB left is raised to 10 MB.
                    // The block is smaller than rSpace in this branch, so the subtraction stays
                    // positive.
                    rSpace -= (ulong)lastBlock.SizeBytes;
                    if (rSpace < (ulong)(10 * utilities.Utils.SIZE_MB))
                        rSpace = (ulong)(10 * utilities.Utils.SIZE_MB);
                    s_logger.Info($"New required space to create DSP and reserve block is {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB");
                }
            }

            // select partition to extract space
            Partition partitionToExtractSpace = SelectPartitionToExtractSpace();

            // Returning false leaves earlier queued work in place; both callers of
            // BuildOSRecoveryPartitioningActions then discard all engine tasks.
            if (partitionToExtractSpace == null)
            {
                // remove the DSP creation job if matching partition is not available in Acc Device    
                return false;
            }

            s_logger.Info($"Will use partition {partitionToExtractSpace.DisplayName} to extract {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB required to create DSP.");
            // shrink partition to extract space
            if (rSpace > 0)
            {
                opCount++;
                success = success && ShrinkPartitionBySize(partitionToExtractSpace, rSpace, s_applyChangeAfterEachOperation);
            }

            // Move all unallocated blocks to the right
            uint emptyBlockToUsePartition = partitionToExtractSpace.PartitionNumber + 1;
            // The shrink leaves free space numbered one after the shrunk partition, and that block
            // is the gap to walk right.
            var emptyBlockToUse = s_mainDisk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == emptyBlockToUsePartition);

            // The last block is numbered block count minus one, since numbering starts at 0. A gap
            // numbered 3 on a disk of 6 blocks needs two moves to reach number 5.
            if (emptyBlockToUsePartition < s_mainDisk.GetAllBlocks().Count - 1)
            {
                SOSInstallerPartitioning.RequireMovingPartitions = true;
                opCount++;
            }
            while (emptyBlockToUsePartition < (s_mainDisk.GetAllBlocks().Count - 1))
            {
                // Once success is false, && skips the remaining moves, but the counter still
                // advances until the loop ends.
                success = success && MoveUnallocatedBlockToRight(emptyBlockToUse, s_applyChangeAfterEachOperation);
                emptyBlockToUsePartition++;
                emptyBlockToUse = s_mainDisk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == emptyBlockToUsePartition);
            }

            // create new partition at the end of the disk and format it
            success = success && CreateAndFormatDSPPartition(s_applyChangeAfterEachOperation);
            opCount++;
            // The type change below uses s_DSPPartition, which the create step's RefreshMainDisk
            // has pointed at the new DSP by its label.
            SOSInstallerPartitioning.TotalNumberOperations = opCount;
            // set GPT type for DSP partition
            success = success && SetGPTTypeForPartition(s_DSPPartition, SoltaDor.PartitionInfoMng.PARTITION_MSFT_RECOVERY_GUID, s_applyChangeAfterEachOperation);

            return success;
        }

        /// <summary>
        /// Queues growth of an existing DSP to the required size. If the free block after the DSP
        /// cannot cover the shortfall, a partition starting before the DSP is shrunk by the
        /// shortfall minus that free space, and the gap is walked right towards the DSP. The GPT
        /// type is set to basic data for the extend and back to the recovery type afterwards.
        /// Returns false, without queuing, when the DSP is already large enough.
        /// </summary>
        private bool ResizeDSPScenario()
        {
            bool success = true;
            if (s_DSPPartition.SizeBytes >= HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION)
            {
                s_logger.Error("DSP doesn't require resize.");
                return false;
            }

            // A required 500 MB and a current 300 MB give a 200 MB shortfall. The reserved block
            // is added below when the free block after the DSP is the disk's last block.
            ulong rSpace = HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION - s_DSPPartition.SizeBytes;

            var emptyBlock = s_mainDisk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == s_DSPPartition.PartitionNumber + 1);
            if (emptyBlock != null && emptyBlock.PartitionNumber == s_mainDisk.GetAllBlocks().Count - 1)
            {
                rSpace += HardDiskManagerConstants.SIZE_RESERVED_BLOCK;
            }

            if (emptyBlock == null || (emptyBlock != null && emptyBlock.SizeBytes < rSpace))
            {
                // need to extract from another place

                // select partition to extract space
                Partition partitionToExtractSpace = SelectPartitionToExtractSpace(s_DSPPartition.StartOffset);

                if (partitionToExtractSpace == null)
                {
                    // remove the DSP creation job if matching partition is not available in Acc Device
                    return false;
                }
                if (emptyBlock != null)
                {
                    rSpace -= (ulong)emptyBlock.SizeBytes;
                }
                s_logger.Info($"Required space to increase DSP size is {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB");
                s_logger.Info($"Will use partition {partitionToExtractSpace.DisplayName} to extract {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB required to create DSP.");

                // shrink partition to extract space
                if (rSpace > 0)
                {
                    success = success && ShrinkPartitionBySize(partitionToExtractSpace, rSpace, s_applyChangeAfterEachOperation);
                }

                uint emptyBlockToUsePartition = partitionToExtractSpace.PartitionNumber + 1;
                var emptyBlockToUse = s_mainDisk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == emptyBlockToUsePartition);

                // Advances the gap one position per move until its number equals the DSP's.
                while (emptyBlockToUsePartition != s_DSPPartition.PartitionNumber)
                {
                    success = success && MoveUnallocatedBlockToRight(emptyBlockToUse, s_applyChangeAfterEachOperation);
                    emptyBlockToUsePartition++;
                    emptyBlockToUse = s_mainDisk.GetUnallocatedBlocks().FirstOrDefault(b => b.PartitionNumber == emptyBlockToUsePartition);
                }
            }
            else
            {
                s_logger.Info($"Required space to increase DSP size is {Math.Round((double)rSpace / utilities.Utils.SIZE_MB, 2)} MB, space is already available.");
            }
            // set GPT type for DSP partition
            success = success && SetGPTTypeForPartition(s_DSPPartition, SoltaDor.PartitionInfoMng.PARTITION_BASIC_DATA_GUID, s_applyChangeAfterEachOperation);

            // Increase DSP size
            success = success && ExtendPartition(s_DSPPartition, HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION, s_applyChangeAfterEachOperation);

            // set GPT type for DSP partition
            success = success && SetGPTTypeForPartition(s_DSPPartition, SoltaDor.PartitionInfoMng.PARTITION_MSFT_RECOVERY_GUID, s_applyChangeAfterEachOperation);

            return success;
        }

        /// <summary>
        /// Asks the SMBIOS helper, reading raw tables through the RSMB firmware table provider,
        /// whether the firmware supports this feature. Any exception counts as not capable.
        /// </summary>
        private bool isExcaliburCapableBIOS()
        {
            var isLogicPassedIn = false;
            try
            {
                isLogicPassedIn = utilities.SMbios_utils.isExcaliburCapableBIOS(NativeWrapper.WinAPI.Provider.RSMB, 0);
                if (isLogicPassedIn)
                {
                    LogWrapper.Logger.Info("The flag bios supporting SOS is true.");
                }
                else
                {
                    LogWrapper.Logger.Error("The flag bios supporting SOS is false.");
                }

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Debug("Failed get BIOS table data. Exception: " + ex.Message);
                isLogicPassedIn = false;
            }

            return isLogicPassedIn;
        }
        /// <summary>
        /// Reads feature.plugin.presetup.disable from the system settings file with a default of
        /// false. A read error also yields false, which leaves the feature enabled.
        /// </summary>
        private bool isFeatureDisabledInSysWinSetting()
        {
            var disableSOSFeatre = false;
            try
            {
                disableSOSFeatre = utilities.SysWinSettingsParser.GetInstace().GetBoolValue("feature.plugin.presetup.disable", false);

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Failed get {"feature.plugin.presetup.disable"} value in sys setting file with exception: {ex}");
                disableSOSFeatre = false;
            }

            return disableSOSFeatre;
        }

        /// <summary>
        /// Reads the saved failure time from the 64-bit registry view and returns true when it is
        /// at most one day old. A missing, empty or unparsable value, or any error, gives false. A
        /// time saved at 10:00 UTC and checked at 09:00 UTC the next day is 0.96 days old, so true;
        /// at 11:00 it is 1.04 days, so false.
        /// </summary>
        private bool hasSeenFailureRecently()
        {
            try
            {
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)?.OpenSubKey(SOS_HDM_LIB_REGISTRY_KEY, false);
                var lastReadingPositionValue = key?.GetValue(SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME, null)?.ToString();
                if (string.IsNullOrEmpty(lastReadingPositionValue))
                {
                    return false;
                }
                DateTimeOffset lastFailureTimestamp;
                if (DateTimeOffset.TryParse(lastReadingPositionValue, out lastFailureTimestamp))
                {
                    // last failure time should be in 24 hours
                    bool result = (DateTimeOffset.UtcNow - lastFailureTimestamp).TotalDays <= 1;
                    LogWrapper.Logger.Info($"Last failure time is(utc): {lastFailureTimestamp} which is in one day? {result}");
                    return result;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Failed get {SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME} value in registry with exception: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Creates the key if needed and writes the current UTC time as a string, which
        /// hasSeenFailureRecently parses back with DateTimeOffset.TryParse. Its callers in this
        /// class do not use the returned flag.
        /// </summary>
        private bool saveLastFailureTime()
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)?.CreateSubKey(SOS_HDM_LIB_REGISTRY_KEY);
                key?.SetValue(SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME, DateTimeOffset.UtcNow, RegistryValueKind.String);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Failed get {SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME} value in registry with exception: {ex}");
                return false;
            }
        }


        /// <summary>
        /// Rescans all disks and reloads the cached fields, including the Image partition, from the
        /// first disk holding the Windows partition. The layout counts as correct when that OS
        /// partition exists and a DSP-labelled partition is at least the required size. Unlike
        /// PreCheck, it does not check the position of WINRETOOLS or of the DSP.
        /// </summary>
        private bool IsPartitionLayoutCorrect()
        {
            s_logger.Info("Analyzing if Main OS disk partitioning layout is correct.");

            foreach (var d in s_jalleroSvc?.GetDisksList())
            {
                var partitions = d.GetPartitions();

                s_mainOSPartition = FindMainOSPartition(partitions);
                if (s_mainOSPartition != null)
                {
                    s_mainDisk = d;

                    s_winREPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "WINRETOOLS", StringComparison.InvariantCultureIgnoreCase));
                    s_ImagePartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "Image", StringComparison.InvariantCultureIgnoreCase));
                    s_DSPPartition = partitions?.FirstOrDefault(p => string.Equals(p.Label, "DELLSUPPORT", StringComparison.InvariantCultureIgnoreCase));
                    break;
                }
            }

            if ((s_mainOSPartition != null) &&
                (s_DSPPartition != null) && (s_DSPPartition.SizeBytes >= HardDiskManagerConstants.SIZE_DELLSUPPORT_PARTITION))
            {
                s_logger.Info("Partitions layout is correct.");
                return true;
            }

            s_logger.Info("Partitions layout is not correct.");
            return false;
        }

        /// <summary>
        /// Writes each block's offsets and size to the debug log, outside release builds only.
        /// </summary>
        private void PrintBlocksDetails(IDisk disk)
        {
            if (utilities.Utils.IsReleaseBuild() == false)
            {
                s_logger.Debug("Blocks details for disk " + disk.DisplayName);
                foreach (var b in disk.GetAllBlocks())
                {
                    s_logger.Debug(String.Format("* {0} | Start offset: {1} | Size: {2} | End offset: {3} ",
                        b.DisplayName, b.StartOffset, b.SizeBytes, b.EndBytes));
                }
            }
        }

        /// <summary>
        /// Looks for the Activated value under the encryption status key in the 32-bit registry
        /// view. The value's presence alone means installed; any error means not installed.
        /// </summary>
        private bool IsMcAfeeEndPointEncryptioninstalled()
        {
            bool isInstalled = false;
            try
            {
                RegistryKey key = null;
                key = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                if (key != null)
                {
                    if (key.OpenSubKey(HKLM_MCAFEE_ENDPOINT_ENCRYPTION)?.GetValue(REGISTRY_KEY_ACTIVATED) != null)
                    {
                        isInstalled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.Error($"IsMcAfeeEndPointEncryptioninstalled Failed! Exception:" + ex);
            }
            return isInstalled;
        }



        public HardDiskManager() { }
    }
}
