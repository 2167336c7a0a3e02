/*
 * Wraps one disk's snapshot of engine data as an object that exposes its properties and blocks,
 * and queues disk-level operations through the engine API. The constructor turns each extracted
 * partition record into a free-space block or a partition block, keeping the order of the records,
 * and gives each block a reference back to this disk. Every operation method follows the same
 * sequence. It takes the shared engine through the sync object, checks that this disk and any
 * source objects are still valid, and checks that the action flags permit the operation. It then
 * registers the caller's callbacks, queues the native call, and on success returns the result of
 * refreshing the configuration. A finally block releases the engine on every exit path, and
 * setInvalid marks the disk and all its blocks stale so later operations on them are refused.
 */
using System;
using System.Collections.Generic;

namespace Jallero.DiskMgmt
{
    public class Disk : IDisk
    {
        /// <summary>
        /// Shared with every block this disk creates, so disk and block operations log through the
        /// same logger.
        /// </summary>
        protected readonly IHdmEngineLogger m_logger;
        /// <summary>
        /// Engine API used for every native call; the same instance is handed to each block.
        /// </summary>
        protected readonly IHdmengineApi m_hdmApi;
        /// <summary>
        /// Snapshot record that every property reads from; nothing in this class writes to it, so
        /// values reflect the state at construction.
        /// </summary>
        protected readonly DiskInfoExtracted m_info;

        /// <summary>
        /// Coordinator that grants exclusive use of the engine and refreshes configuration after an
        /// operation is queued; it is also passed to every block.
        /// </summary>
        internal readonly JalleroSvcSync m_SvcSync;
        /// <summary>
        /// Cleared by setInvalid and never set back to true here; volatile so a flag cleared on one
        /// thread is seen by an operation calling isValid on another.
        /// </summary>
        private volatile bool valid;
        /// <summary>
        /// Blocks in the same order as the partition records given to the constructor, with
        /// free-space records included.
        /// </summary>
        private readonly List<IDiskBlock> blocks;

        public bool isValid()
        {
            return valid;
        }

        /// <summary>
        /// Marks the disk first and then each of its blocks, so later operations on the disk or on
        /// any block return SERR_INVALID_OBJECT once they have taken the engine.
        /// </summary>
        public void setInvalid()
        {
            valid = false;
            foreach (DiskBlock b in blocks)
                b.setInvalid();
        }

        /// <summary>
        /// Builds a new list on each call holding the blocks that are Partition instances,
        /// including any subclass, in disk order; free-space blocks are left out, and a disk with
        /// no partitions yields an empty list.
        /// </summary>
        public List<Partition> GetPartitions()
        {
            var partTable = new List<Partition>();
            foreach (var block in blocks)
                if (block is Partition)
                    partTable.Add((Partition)block);
            return partTable;
        }

        /// <summary>
        /// Returns the disk's own list rather than a copy, so changes a caller makes to it also
        /// change what GetPartitions, GetUnallocatedBlocks and setInvalid see.
        /// </summary>
        public List<IDiskBlock> GetAllBlocks()
        {
            return blocks;
        }

        /// <summary>
        /// Same filtering as GetPartitions, but for EmptyBlock instances, in disk order.
        /// </summary>
        public List<EmptyBlock> GetUnallocatedBlocks()
        {
            var partTable = new List<EmptyBlock>();
            foreach (var block in blocks)
                if (block is EmptyBlock)
                    partTable.Add((EmptyBlock)block);
            return partTable;
        }

        /// <summary>
        /// Decides the layout only from the GPT disk id: any id other than Guid.Empty means GPT,
        /// and everything else is reported as MBR.
        /// </summary>
        public DiskLayoutType GetLayoutType()
        {
            if (m_info.GptInfo.DiskId != Guid.Empty)
                return DiskLayoutType.GPT;
            return DiskLayoutType.MBR;
        }

        public string DisplayName { get { return m_info.DisplayName; } }
        public uint DiskNumber { get { return m_info.DiskNumber; } }
        public UInt64 DiskSizeBytes { get { return m_info.DiskSizeBytes; } }
        public UInt64 DiskPhysicalSizeBytes { get { return m_info.DiskPhysicalSizeBytes; } }
        public UInt64 DiskMinSizeBytes { get { return m_info.DiskMinSizeBytes; } }
        public UInt32 BytesPerSector { get { return m_info.BytesPerSector; } }
        public UInt32 BytesPerPhysicalSector { get { return m_info.BytesPerPhysicalSector; } }
        public UInt64 CylindersPerDisk { get { return m_info.CylindersPerDisk; } }
        public UInt32 TracksPerCylinder { get { return m_info.TracksPerCylinder; } }
        public UInt32 SectorsPerTrack { get { return m_info.SectorsPerTrack; } }
        public UInt32 CylinderSizeBytes { get { return m_info.CylinderSizeBytes; } }
        public UInt16 SystemPartitionLetter { get { return m_info.SystemPartitionLetter; } }
        /// <summary>
        /// Formats whichever id matches GetLayoutType: the MBR disk id for MBR disks, otherwise the
        /// GPT disk GUID.
        /// </summary>
        public string DiskID
        {
            get
            {
                if (GetLayoutType() == DiskLayoutType.MBR)
                    return m_info.DiskMbrID.ToString();
                return m_info.GptInfo.DiskId.ToString();
            }
        }
        public DiskBusType busType { get { return m_info.BusType; } }
        public UInt32 partitionsNumber { get { return m_info.partitionsNumber; } }
        public UInt32 freeblocksNumber { get { return m_info.freeblocksNumber; } }

        public bool GptInfoBRetained { get { return m_info.GptInfo.bRetained; } }
        public Guid DynamicLdmDiskId { get { return m_info.DynamicLdmInfo.DiskId; } }
        public bool DynamicLdmBRetained { get { return m_info.DynamicLdmInfo.bRetained; } }
        public String DynamicLvmDiskUuid { get { return m_info.DynamicLvmInfo.DiskUuid; } }

        public string SerialNumber { get { return m_info.SerialNumber; } }
        public string FirmwareRev { get { return m_info.FirmwareRev; } }
        public string ModelNumber { get { return m_info.ModelNumber; } }
        public string ModelNumberEx { get { return m_info.ModelNumberEx; } }
        public DiskFlags Flags { get { return m_info.Flags; } }
        public DiskActFlags ActFlags { get { return m_info.ActFlags; } }

        public bool IsInited { get { return (m_info.Flags & DiskFlags.Inited) != 0; } }
        /// <summary>
        /// Online means the Offline bit is clear, so a disk with no flags set counts as online.
        /// </summary>
        public bool IsOnline { get { return (m_info.Flags & DiskFlags.Offline) == 0; } }
        /// <summary>
        /// A disk counts as internal only when neither the Removable bit nor the Hotplug bit is
        /// set; either one alone makes it non-internal.
        /// </summary>
        public bool IsInternal { get { return (((m_info.Flags & DiskFlags.Removable) == 0)
                                                && ((m_info.Flags & DiskFlags.Hotplug) == 0)); } }
        /// <summary>
        /// ReadonlyAttribute and Readonly are separate bits, tested independently, so the two
        /// properties may differ.
        /// </summary>
        public bool IsReadonlyAttribute { get { return (m_info.Flags & DiskFlags.ReadonlyAttribute) != 0; } }
        public bool IsReadonly { get { return (m_info.Flags & DiskFlags.Readonly) != 0; } }

        /// <summary>
        /// Builds the block list from the extracted partition records; a null record list leaves
        /// the disk with no blocks at all.
        /// </summary>
        internal Disk(DiskInfoExtracted diskInfo, JalleroSvcSync SvcSync, IHdmengineApi hdmApi, IHdmEngineLogger logger)
        {
            m_SvcSync = SvcSync;
            // A new disk starts valid; only setInvalid clears it.
            valid = true;
            m_hdmApi = hdmApi;
            m_logger = logger;

            m_info = diskInfo;
            blocks = new List<IDiskBlock>();
            if (diskInfo.partitions != null)
            {
                foreach (var partition in diskInfo.partitions)
                {
                    // Records with the Free flag become free-space blocks, and the SSD variant is
                    // chosen when the free-trim wipe capability is present: a free record with
                    // CanWipeFreeTrimSsd yields EmptyBlockSsd, and without it yields EmptyBlock.
                    if ((partition.Flags & PartitionFlags.Free) != 0)
                    {
                        if (((partition.ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) != 0))
                        {
                            blocks.Add(new EmptyBlockSsd(partition, this, SvcSync, m_hdmApi, m_logger));
                        }
                        else
                        {
                            blocks.Add(new EmptyBlock(partition, this, SvcSync, m_hdmApi, m_logger));
                        }
                        // Skips the partition branch so a free record is never added a second time
                        // as a partition.
                        continue;
                    }
                    // An allocated record becomes PartitionSsd when either SSD trim wipe
                    // capability is set, and Partition otherwise.
                    if ((partition.ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) != 0
                        || (partition.ActFlags & PartitionActFlags.CanWipeTrimSsd) != 0)
                    {
                        blocks.Add(new PartitionSsd(partition, this, SvcSync, m_hdmApi, m_logger));
                    }
                    else
                    {
                        blocks.Add(new Partition(partition, this, SvcSync, m_hdmApi, m_logger));
                    }
                }
            }
        }
        /// <summary>
        /// Queues an MBR-to-GPT conversion of this disk and returns the refresh result or an error
        /// status.
        /// </summary>
        public DiskMgmtOperationStatus ConvertMbrToGpt(ICallbackReport callbackReport)
        {
            try
            {
                // Returns SERR_ENGINE_BUSY at once instead of waiting when the engine cannot be
                // taken; the finally block still runs ReleaseEngine on this path.
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                // A disk marked invalid by setInvalid is refused before any engine call is made.
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // The engine's action flags for this disk decide whether conversion is allowed;
                // without CanConvertMbrToGpt nothing is queued.
                if ((ActFlags & DiskActFlags.CanConvertMbrToGpt) == 0)
                {
                    m_logger.Error("Disk can'not be converted to GPT");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will convert Disk to GPT {0}", DiskNumber));
                // Callbacks are set on the shared engine just before the call they belong to.
                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskConvertMbrToGpt(DiskNumber);
                // A nonzero engine status is an error and is mapped to an operation status; zero
                // means the conversion was queued.
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue convert | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                // After queuing, the result of refreshing the configuration becomes the method's
                // result.
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Runs on every return path, including the early busy and validation returns.
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a change of the disk's readonly attribute to the state named by type, gated by
        /// CanSetReadonly.
        /// </summary>
        public DiskMgmtOperationStatus SetReadonly(ICallbackReport callbackReport, ChangeReadonlyType type)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if ((ActFlags & DiskActFlags.CanSetReadonly) == 0)
                {
                    m_logger.Error("Disk attribute readonly can'not be changed");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                // Logging distinguishes only ReadOnly and ReadWrite; any other value is still
                // passed to the engine unchanged, just without an info line.
                if (type == ChangeReadonlyType.ReadOnly)
                {
                    m_logger.Info(string.Format("Will set Disk {0} readonly", DiskNumber));
                }
                else if (type == ChangeReadonlyType.ReadWrite)
                {
                    m_logger.Info(string.Format("Will set Disk {0} readwrite", DiskNumber));
                }
                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskSetReadonlyAttribute(DiskNumber, type);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue set disk readonly | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a GPT-to-MBR conversion gated by CanConvertGptToMbr; primariesNumber goes to the
        /// engine as a byte.
        /// </summary>
        public DiskMgmtOperationStatus ConvertGptToMbr(ICallbackReport callbackReport, int primariesNumber)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if ((ActFlags & DiskActFlags.CanConvertGptToMbr) == 0)
                {
                    m_logger.Error("Disk can'not be converted tp MBR");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will convert Disk to MBR {0}", DiskNumber));
                m_hdmApi.SetCallbacks(callbackReport);
                // The cast keeps only the low eight bits: 4 arrives as 4, and 260 would also
                // arrive as 4.
                hdRes = m_hdmApi.DiskConvertGptToMbr(DiskNumber, (byte)primariesNumber);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue convert | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues removal of the disk's partition layout, gated by CanCleanLayout, using the same
        /// acquire, check, queue and refresh sequence as the conversions.
        /// </summary>
        public DiskMgmtOperationStatus CleanLayout(ICallbackReport callbackReport)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if ((ActFlags & DiskActFlags.CanCleanLayout) == 0)
                {
                    m_logger.Error("Disk layout can'not be cleaned");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will clean layout of Disk {0}", DiskNumber));
                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskCleanLayout(DiskNumber);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue clean layout | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Copies sourceDisk onto this disk, which is the destination. It creates a native copy
        /// context, reads the size limits for logging, queues the copy through the context and
        /// always destroys the context afterwards.
        /// </summary>
        public DiskMgmtOperationStatus Copy(
                ICallbackReport callbackReport,
                IDisk sourceDisk,
                UInt64 diskSizeBytes = 0,
                DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source,
                bool bResizeProportionally = false,
                bool bSkipFreeSpaces = false,
                bool bKeepLayout = false,
                bool bRawProcess = false,
                bool bSurfaceTest = false,
                bool bAddCopyToEfiMenu = false,
                string[] ExcludeList = null)
        {
            // Starts as IntPtr.Zero so the finally block has a defined value to pass to
            // DiskCopyDestroy when an early return happens before any context is created.
            IntPtr CopyContext = IntPtr.Zero;
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Destination disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // The source is checked after the destination; a null source or one marked invalid
                // gives SERR_INVALID_OBJECT.
                if (sourceDisk == null)
                {
                    m_logger.Error("No source disk");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if (!sourceDisk.isValid())
                {
                    m_logger.Error("Source disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // Both sides must allow the copy: the source needs CanCopy and this disk needs
                // CanCopyHere.
                if ((sourceDisk.ActFlags & DiskActFlags.CanCopy) == 0)
                {
                    m_logger.Error("Source do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if ((ActFlags & DiskActFlags.CanCopyHere) == 0)
                {
                    m_logger.Error("Destination do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will copy Disk {0} to {1}", sourceDisk.DiskNumber, DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                // All copy options go into the context here, with the source and destination
                // identified by disk number.
                hdRes = m_hdmApi.DiskCopyGetContext(sourceDisk.DiskNumber,
                                                        DiskNumber, out CopyContext,
                                                        diskSizeBytes, diskLayoutStyle,
                                                        bResizeProportionally,
                                                        bSkipFreeSpaces, bKeepLayout,
                                                        bRawProcess,
                                                        bSurfaceTest,
                                                        bAddCopyToEfiMenu,
                                                        ExcludeList);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not get disk copy context | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }

                // The limits are only logged; nothing here compares diskSizeBytes against them.
                UInt64 minVolumeSize = 0;
                UInt64 maxVolumeSize = 0;
                hdRes = m_hdmApi.DiskCopyGetLimits(CopyContext, out minVolumeSize, out maxVolumeSize);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not get disk copy limits | status: {0}", hdRes), hdRes);
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                m_logger.Debug(string.Format("Destination minimum size: {0} | maximum size: {1}",
                                                           m_hdmApi.SizeBytesToString(minVolumeSize, false),
                                                           m_hdmApi.SizeBytesToString(maxVolumeSize, false)));

                m_logger.Info(string.Format("Will copy disk {0} to {1}", sourceDisk.DiskNumber, DiskNumber));
                // diskSizeBytes is passed again to the copy call, as well as to the context.
                hdRes = m_hdmApi.DiskCopy(CopyContext, diskSizeBytes);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue disk copy | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Nested finally, so the engine is released even if destroying the context throws.
                try
                {
                    m_hdmApi.DiskCopyDestroy(CopyContext);
                }
                finally
                {
                    m_SvcSync.ReleaseEngine();
                }
            }
        }

        /// <summary>
        /// Selective copy into this disk. It works like Copy, but it passes diskStartBytes and
        /// diskSizeBytes to the context, and through partitionsParams it can include each source
        /// partition with its own settings or exclude it.
        /// </summary>
        public DiskMgmtOperationStatus CopyEx(
                ICallbackReport callbackReport,
                IDisk sourceDisk,
                UInt64 diskStartBytes = 0,
                UInt64 diskSizeBytes = 0,
                bool bResizeProportionally = false,
                bool bKeepLayout = false,
                bool bRawProcess = false,
                bool bSurfaceTest = false,
                bool bAddCopyToEfiMenu = false,
                string[] ExcludeList = null,
                Dictionary<IDiskBlock, DiskCopyExParam> partitionsParams = null)
        {
            IntPtr CopyContext = IntPtr.Zero;
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Destination disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if (sourceDisk == null)
                {
                    m_logger.Error("No source disk");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if (!sourceDisk.isValid())
                {
                    m_logger.Error("Source disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // Every partition key must still be valid; one stale key ends the method before
                // any context is created.
                if (partitionsParams != null)
                {
                    foreach (var pair in partitionsParams)
                    {
                        if (!pair.Key.isValid())
                        {
                            m_logger.Error("Source partition became invalid");
                            return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                        }
                    }
                }
                if ((sourceDisk.ActFlags & DiskActFlags.CanCopy) == 0)
                {
                    m_logger.Error("Source do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if ((ActFlags & DiskActFlags.CanCopyHere) == 0)
                {
                    m_logger.Error("Destination do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will copy Disk {0} to {1}", sourceDisk.DiskNumber, DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskCopyExGetContext(sourceDisk.DiskNumber,
                                                        this.DiskNumber,
                                                        out CopyContext,
                                                        diskStartBytes,
                                                        diskSizeBytes,
                                                        bResizeProportionally,
                                                        bKeepLayout,
                                                        bRawProcess,
                                                        bSurfaceTest,
                                                        bAddCopyToEfiMenu,
                                                        ExcludeList);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not get disk copy ex context | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }

                // A null map selects every source partition with engine defaults. Otherwise only
                // the map's entries are selected, in dictionary enumeration order, and the first
                // failing selection ends the method.
                if (partitionsParams == null)
                {
                    hdRes = m_hdmApi.DiskCopyExSelectAllPartitions(CopyContext);
                    if (hdRes != 0)
                    {
                        m_logger.Error(string.Format("Can'not select all partitions for selective copy disk | status: {0}", hdRes));
                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                    }
                }
                else
                {
                    foreach (var pair in partitionsParams)
                    {
                        // Partitions are identified to the engine only by the key's
                        // PartitionNumber.
                        UInt32 partNumber = pair.Key.PartitionNumber;
                        // An excluded entry is selected with the exclude flag and fixed settings
                        // (SortByStart, zero size, all options off, no exclude list); its other
                        // DiskCopyExParam fields are not read.
                        if (pair.Value.bExclude)
                        {
                            hdRes = m_hdmApi.DiskCopyExSelectPartition(CopyContext, partNumber, true,
                                                         SelectPartitionAddType.SortByStart, 0, false, false, false, null);
                            if (hdRes != 0)
                            {
                                m_logger.Error(string.Format("Can'not exclude partition {0} for selective copy disk | status: {1}", partNumber, hdRes));
                                return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                            }
                            continue;
                        }
                        // An included entry passes its own add type, size, no-resize, raw,
                        // surface-test and exclude-list settings.
                        hdRes = m_hdmApi.DiskCopyExSelectPartition(CopyContext, partNumber, false,
                                                        pair.Value.addType, pair.Value.partSizeBytes,
                                                        pair.Value.bNoresize, pair.Value.bRawProcess,
                                                        pair.Value.bSurfaceTest,
                                                        pair.Value.ExcludeList);
                        if (hdRes != 0)
                        {
                            m_logger.Error(string.Format("Can'not set parameters for partition {0} for selective copy disk | status: {1}",
                                                        partNumber, hdRes));
                            return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                        }
                    }
                }
                UInt64 minVolumeSize = 0;
                UInt64 maxVolumeSize = 0;
                // As in Copy, the limits are only logged and not enforced here.
                hdRes = m_hdmApi.DiskCopyExGetLimits(CopyContext, out minVolumeSize, out maxVolumeSize);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not get disk copy ex limits | status: {0}", hdRes), hdRes);
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                m_logger.Debug(string.Format("Destination minimum size: {0} | maximum size: {1}",
                                                           m_hdmApi.SizeBytesToString(minVolumeSize, false),
                                                           m_hdmApi.SizeBytesToString(maxVolumeSize, false)));

                m_logger.Info(string.Format("Will copy ex disk {0} to {1}", sourceDisk.DiskNumber, DiskNumber));
                hdRes = m_hdmApi.DiskCopyEx(CopyContext, diskSizeBytes);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue disk copy | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Context destruction and engine release run in nested finally blocks, as in Copy.
                try
                {
                    m_hdmApi.DiskCopyExDestroy(CopyContext);
                }
                finally
                {
                    m_SvcSync.ReleaseEngine();
                }
            }
        }

        /// <summary>
        /// Queues a wipe of the whole disk gated by CanWipe. Mask, pass count and verify percentage
        /// go to the engine unchanged, with defaults of mask 0, one pass and no verification.
        /// </summary>
        public DiskMgmtOperationStatus Wipe(ICallbackReport callbackReport,
                byte wipeMask = 0x00, byte passCount = 0x01, byte verifyPercent = 0x00,
                Guid reportId = default(Guid), string customAlgorithmName = null, bool bSetStamp = false)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // Requires CanWipe; WipeEx checks the separate CanWipeEx flag.
                if ((ActFlags & DiskActFlags.CanWipe) == 0)
                {
                    m_logger.Error("Disk can'not be wiped");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will wipe Disk {0}", DiskNumber));
                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskWipe(DiskNumber, wipeMask, passCount, verifyPercent,
                                            reportId, customAlgorithmName, bSetStamp);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue wipe | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Variant of Wipe that takes a named method instead of a mask and pass count, defaulting
        /// to WipeExMethod.USDoD and gated by CanWipeEx.
        /// </summary>
        public DiskMgmtOperationStatus WipeEx(ICallbackReport callbackReport,
                WipeExMethod wipeMethod = WipeExMethod.USDoD, byte verifyPercent = 0x00,
                Guid reportId = default(Guid), string customAlgorithmName = null, bool bSetStamp = false)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 hdRes = 0;
                if (!isValid())
                {
                    m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if ((ActFlags & DiskActFlags.CanWipeEx) == 0)
                {
                    m_logger.Error("Disk can'not be wipe ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                m_logger.Info(string.Format("Will wipe Ex Disk {0}", DiskNumber));
                m_hdmApi.SetCallbacks(callbackReport);
                hdRes = m_hdmApi.DiskWipeEx(DiskNumber, wipeMethod, verifyPercent,
                                            reportId, customAlgorithmName, bSetStamp);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue wipe ex | status: {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
    }
}
