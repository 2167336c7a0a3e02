/*
 * Wraps disk and partition snapshots from the HDM engine in objects and forwards user-requested
 * disk operations to the engine API. A Disk is built from one DiskInfoExtracted record and turns
 * each of its partition entries into a block object, choosing the block type from that entry's
 * flags. Disk and DiskBlock share the JalleroSvcSync instance and the engine API they were given.
 * Every operation method follows the same sequence: try to take the engine, check the object's
 * validity and its action flags, register the caller's callback, queue the engine call, then
 * return the result of UpdateConfiguration. The engine is released in a finally block. Calling
 * setInvalid on a disk also marks every block it built as invalid, and any later operation on them
 * then returns SERR_INVALID_OBJECT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;

using HDM_API_CS;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Disk object built from one DiskInfoExtracted record. Every public property reads m_info on
    /// each access and does no work of its own. Operations are refused once the disk has been
    /// marked invalid or when its ActFlags lack the matching capability bit.
    /// </summary>
    public class Disk : IDisk
    {
        protected readonly IHdmEngineLogger m_logger;
        protected readonly IHdmengineApi m_hdmApi;
        /// <summary>
        /// The same sync object is handed to every block this disk creates. All of them therefore
        /// compete for one engine through TryAqquireEngine and ReleaseEngine.
        /// </summary>
        internal readonly JalleroSvcSync m_SvcSync; 

        /// <summary>
        /// Set to true in the constructor and cleared only by setInvalid. It is volatile so that a
        /// thread checking isValid sees a flag cleared by another thread.
        /// </summary>
        private volatile bool valid;
        protected readonly DiskInfoExtracted m_info;
        /// <summary>
        /// Filled once by the constructor, in the same order as diskInfo.partitions. It holds
        /// free-space blocks and partitions together.
        /// </summary>
        private readonly List<IDiskBlock> blocks;

        public bool isValid()
        {
            return valid;
        }
        /// <summary>
        /// Clears this disk's flag first, then clears each of its blocks. Holders of block
        /// references taken earlier therefore also see them as invalid. Each entry is cast to
        /// DiskBlock to reach its setInvalid.
        /// </summary>
        public void setInvalid()
        {
            valid = false;
            foreach (IDiskBlock block in blocks)
            {
                ((DiskBlock)block).setInvalid();
            }
        }
        /// <summary>
        /// Builds a new list on each call containing the blocks that are Partition instances,
        /// including any subtype, in disk order. Free-space blocks are left out. The result is
        /// empty when the disk has no partition entries.
        /// </summary>
        public List<Partition> GetPartitions()
        {
            List<Partition> partList = new List<Partition>();
            foreach (IDiskBlock block in blocks)
            {
                if (block is Partition)
                {
                    partList.Add((Partition)block);
                }
            }

            return partList;
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy. Anything a caller adds or removes
        /// changes what GetPartitions, GetUnallocatedBlocks and setInvalid see.
        /// </summary>
        public List<IDiskBlock> GetAllBlocks()
        {
            return blocks;
        }

        /// <summary>
        /// Same filtering as GetPartitions but keeps EmptyBlock instances, including any subtype.
        /// The result is a fresh list on each call.
        /// </summary>
        public List<EmptyBlock> GetUnallocatedBlocks()
        {
            List<EmptyBlock> blockList = new List<EmptyBlock>();
            foreach (IDiskBlock block in blocks)
            {
                if (block is EmptyBlock)
                {
                    blockList.Add((EmptyBlock)block);
                }
            }
            return blockList;
        }

        /// <summary>
        /// The layout is decided only by whether the GPT disk id is set. Any disk whose
        /// GptInfo.DiskId equals Guid.Empty is reported as MBR, and no third layout value is ever
        /// returned.
        /// </summary>
        public DiskLayoutType GetLayoutType()
        {
            if (m_info.GptInfo.DiskId != Guid.Empty) return DiskLayoutType.GPT;
            return DiskLayoutType.MBR;
        }

        public string DisplayName { get { return m_info.DisplayName; } }
        public UInt32 DiskNumber { get { return m_info.DiskNumber; } }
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
        /// Follows GetLayoutType. For MBR disks this is the text form of DiskMbrID. Otherwise it is
        /// the GPT GUID as text, so the two formats differ in shape.
        /// </summary>
        public string DiskID { 
            get 
            {
                if (GetLayoutType() == DiskLayoutType.MBR) return m_info.DiskMbrID.ToString();

                return m_info.GptInfo.DiskId.ToString();
            }
        }

        public DiskBusType busType { get { return m_info.BusType; } }
        public UInt32 partitionsNumber { get { return m_info.partitionsNumber; } }
        public UInt32 freeblocksNumber { get { return m_info.freeblocksNumber; } }

        // GPT
        public bool GptInfoBRetained { get { return m_info.GptInfo.bRetained; } }
        // DynamicLdm
        public Guid DynamicLdmDiskId { get { return m_info.DynamicLdmInfo.DiskId; } }
        public bool DynamicLdmBRetained { get { return m_info.DynamicLdmInfo.bRetained; } }
        // LVM
        public string DynamicLvmDiskUuid { get { return m_info.DynamicLvmInfo.DiskUuid; } }

        public string SerialNumber { get { return m_info.SerialNumber; } } /**< Disk's serial number */
        public string FirmwareRev { get { return m_info.FirmwareRev; } }   /**< Disk's firmware revision number */
        public string ModelNumber { get { return m_info.ModelNumber; } }   /**< Disk's model number */
        public string ModelNumberEx { get { return m_info.ModelNumberEx; } }   /**< Disk's model number */

        public DiskFlags Flags { get { return m_info.Flags; } }
        public DiskActFlags ActFlags { get { return m_info.ActFlags; } }

        /// <summary>
        /// Inited is a set bit. Offline is a clear bit, so IsOnline is true whenever the Offline
        /// flag is absent.
        /// </summary>
        public bool IsInited { get { return ((m_info.Flags & DiskFlags.Inited) != 0); } }
        public bool IsOnline { get { return ((m_info.Flags & DiskFlags.Offline) == 0); } }
        /// <summary>
        /// A disk counts as internal only when both the Removable and Hotplug bits are clear.
        /// Either bit alone makes this false.
        /// </summary>
        public bool IsInternal 
        { 
            get
            { 
                return ((m_info.Flags & DiskFlags.Removable) == 0 && (m_info.Flags & DiskFlags.Hotplug) == 0);
            } 
        }
        public bool IsReadonlyAttribute { get { return ((m_info.Flags & DiskFlags.ReadonlyAttribute) != 0); } }
        public bool IsReadonly { get { return ((m_info.Flags & DiskFlags.Readonly) != 0); } }

        /// <summary>
        /// Stores its dependencies and builds the block list. A null partitions array leaves the
        /// disk with an empty list instead of failing. The disk passes itself to each block so that
        /// every block can return its owning disk.
        /// </summary>
        internal Disk(DiskInfoExtracted diskInfo, JalleroSvcSync SvcSync, IHdmengineApi hdmApi, IHdmEngineLogger logger)
        {
            m_SvcSync = SvcSync;
            valid = true;
            m_hdmApi = hdmApi;
            m_logger = logger;
            m_info = diskInfo;

            blocks = new List<IDiskBlock>();

            if (diskInfo.partitions != null)
            {
                foreach (PartitionInfoExtracted partInfo in diskInfo.partitions)
                {
                    // Free entries become free-space blocks. For example, flags with Free set and
                    // ActFlags with CanWipeFreeTrimSsd set give an EmptyBlockSsd, while Free
                    // without that bit gives a plain EmptyBlock.
                    if ((partInfo.Flags & PartitionFlags.Free) != 0)
                    {
                        if ((partInfo.ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) != 0)
                        {
                            blocks.Add(new EmptyBlockSsd(partInfo, this, SvcSync, m_hdmApi, m_logger));
                        }
                        else
                        {
                            blocks.Add(new EmptyBlock(partInfo, this, SvcSync, m_hdmApi, m_logger));
                        }
                    }
                    else if ((partInfo.ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) != 0 || 
                               (partInfo.ActFlags & PartitionActFlags.CanWipeTrimSsd) != 0)
                    {
                        blocks.Add(new PartitionSsd(partInfo, this, SvcSync, m_hdmApi, m_logger));
                    }
                    else
                    {
                        blocks.Add(new Partition(partInfo, this, SvcSync, m_hdmApi, m_logger));
                    }
                }
            }
        }
        /// <summary>
        /// Queues an MBR-to-GPT conversion of this disk. The engine is taken before the validity
        /// check, so a busy engine yields SERR_ENGINE_BUSY even for a disk that is also invalid.
        /// </summary>
        public DiskMgmtOperationStatus ConvertMbrToGpt(ICallbackReport callbackReport)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The capability bit comes from the ActFlags snapshot taken at construction. A
                // cleared bit stops the call with SERR_INCOMPATIBLEOP before anything reaches the
                // engine.
                if ((this.ActFlags & DiskActFlags.CanConvertMbrToGpt) == 0)
                {
					m_logger.Error("Disk can'not be converted to GPT");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will convert Disk to GPT {0}", m_info.DiskNumber));

                // Callbacks are registered before the queue call, so progress and report events
                // from the engine go to this caller's callbackReport.
                m_hdmApi.SetCallbacks(callbackReport); 
                {
                    status = m_hdmApi.DiskConvertMbrToGpt(m_info.DiskNumber);
           
                    // A nonzero engine status means the operation was not queued. It is translated
                    // into a DiskMgmtOperationStatus by ErrorFromStatus and returned as is.
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue convert | status: {0}", status));
      

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    // On a successful queue, the method's result is whatever UpdateConfiguration
                    // returns. A queued operation can therefore still come back with a non-success
                    // status from that step.
                    return m_SvcSync.UpdateConfiguration();
                }
                
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a change of the disk's read-only attribute to the state given by type. The type
        /// value only selects the log message. A value other than ReadOnly or ReadWrite logs
        /// nothing here but is still passed to the engine.
        /// </summary>
        public DiskMgmtOperationStatus SetReadonly(ICallbackReport callbackReport, ChangeReadonlyType type)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if ((this.ActFlags & DiskActFlags.CanSetReadonly) == 0)
                {
					m_logger.Error("Disk attribute readonly can'not be changed");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                if (type == ChangeReadonlyType.ReadOnly)
                {
					m_logger.Info(String.Format("Will set Disk {0} readonly", m_info.DiskNumber));
                }
                else if (type == ChangeReadonlyType.ReadWrite)
                {
					m_logger.Info(String.Format("Will set Disk {0} readwrite", m_info.DiskNumber));
                }

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    // The same type value is forwarded unchanged to DiskSetReadonlyAttribute.
                    status = m_hdmApi.DiskSetReadonlyAttribute(m_info.DiskNumber, type);
           
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue set disk readonly | status: {0}", status));
      

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }
                
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a GPT-to-MBR conversion that keeps primariesNumber primary partitions. The other
        /// steps mirror ConvertMbrToGpt.
        /// </summary>
        public DiskMgmtOperationStatus ConvertGptToMbr(ICallbackReport callbackReport, int primariesNumber)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if ((this.ActFlags & DiskActFlags.CanConvertGptToMbr) == 0)
                {
					m_logger.Error("Disk can'not be converted tp MBR");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will convert Disk to MBR {0}", m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    // primariesNumber is cast to byte. Outside a checked context only the low 8
                    // bits survive, so 300 would reach the engine as 44 and a negative value would
                    // wrap as well.
                    status = m_hdmApi.DiskConvertGptToMbr(m_info.DiskNumber, (byte)primariesNumber);
           
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue convert | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }
                
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a clean of this disk's partition layout. Checks, callback registration, status
        /// handling and release follow the same order as the conversion methods.
        /// </summary>
        public DiskMgmtOperationStatus CleanLayout(ICallbackReport callbackReport)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if ((this.ActFlags & DiskActFlags.CanCleanLayout) == 0)
                {
					m_logger.Error("Disk layout can'not be cleaned");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will clean layout of Disk {0}", m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    status = m_hdmApi.DiskCleanLayout(m_info.DiskNumber);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue clean layout | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }

            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Copies sourceDisk onto this disk, which is the destination. The engine call sequence is:
        /// build a copy context, read its size limits, then queue the copy with the same context.
        /// The context is destroyed on every exit.
        /// </summary>
        public DiskMgmtOperationStatus Copy(ICallbackReport callbackReport,
                                            IDisk sourceDisk, ulong diskSizeBytes = 0, DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source,
                                            bool bResizeProportionally = false, bool bSkipFreeSpaces = false, bool bKeepLayout = false,
                                            bool bRawProcess = false, bool bSurfaceTest = false, bool bAddCopyToEfiMenu = false, string[] ExcludeList = null)
        {
            // Starts at IntPtr.Zero so the finally block has a value to pass to DiskCopyDestroy
            // even when the method returns before a context has been created.
            IntPtr context = IntPtr.Zero;
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0; 

                if (this.isValid() == false)
                {
					m_logger.Error("Destination disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The source is checked for null before its validity and flags are read. A missing
                // source is reported as SERR_INVALID_OBJECT, not as an exception.
                if (sourceDisk == null)
                {
					m_logger.Error("No source disk");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (sourceDisk.isValid() == false)
                {
					m_logger.Error("Source disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The source needs CanCopy and this disk needs CanCopyHere. The source is checked
                // first, so when both bits are missing the log names the source.
                if ((sourceDisk.ActFlags & DiskActFlags.CanCopy) == 0)
                {
					m_logger.Error("Source do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                if ((this.ActFlags & DiskActFlags.CanCopyHere) == 0)
                {
					m_logger.Error("Destination do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will copy Disk {0} to {1}", sourceDisk.DiskNumber, m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    // All layout and process options are fixed into the context here. The later
                    // DiskCopy call takes only the context and the size.
                    status = m_hdmApi.DiskCopyGetContext(sourceDisk.DiskNumber, m_info.DiskNumber, out context,
                                                           diskSizeBytes, diskLayoutStyle, bResizeProportionally, bSkipFreeSpaces, bKeepLayout,
                                                           bRawProcess, bSurfaceTest, bAddCopyToEfiMenu, ExcludeList);
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not get disk copy context | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }

                    ulong diskMinimumSizeBytes = 0;
                    ulong diskMaximumSizeBytes = 0;
                    // The minimum and maximum destination sizes are only written to the debug log.
                    // diskSizeBytes is not compared against them before DiskCopy is called.
                    status = m_hdmApi.DiskCopyGetLimits(context, out diskMinimumSizeBytes, out diskMaximumSizeBytes);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not get disk copy limits | status: {0}", status), status);

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
					m_logger.Debug("Destination minimum size: " + m_hdmApi.SizeBytesToString(diskMinimumSizeBytes) + " | maximum size: " + m_hdmApi.SizeBytesToString(diskMaximumSizeBytes));
                    m_logger.Info(String.Format("Will copy disk {0} to {1}", sourceDisk.DiskNumber, m_info.DiskNumber));
                    
                    // diskSizeBytes, which is 0 by default, is passed again at queue time, the
                    // same value that was used to build the context.
                    status = m_hdmApi.DiskCopy(context, diskSizeBytes);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue disk copy | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }
            }
            finally
            {
                // The nested try and finally make sure ReleaseEngine still runs even if
                // DiskCopyDestroy throws. DiskCopyDestroy receives whatever context value was
                // reached, including IntPtr.Zero.
                try
                {
                    m_hdmApi.DiskCopyDestroy(context);
                }
                finally
                {
                    m_SvcSync.ReleaseEngine();
                }
            }
        }

        /// <summary>
        /// Partition-selective variant of Copy. It builds a copy-ex context from diskStartBytes and
        /// diskSizeBytes, then selects partitions: all of them when partitionsParams is null, or
        /// one call per dictionary entry otherwise. It then reads limits and queues DiskCopyEx
        /// before destroying the context.
        /// </summary>
        public DiskMgmtOperationStatus CopyEx(ICallbackReport callbackReport,
                                            IDisk sourceDisk, ulong diskStartBytes = 0, ulong diskSizeBytes = 0,
                                            bool bResizeProportionally = false, bool bKeepLayout = false,
                                            bool bRawProcess = false, bool bSurfaceTest = false, bool bAddCopyToEfiMenu = false, 
                                            string[] ExcludeList = null, Dictionary<IDiskBlock, DiskCopyExParam> partitionsParams = null)
        {
            IntPtr context = IntPtr.Zero;
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0; 

                if (this.isValid() == false)
                {
					m_logger.Error("Destination disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (sourceDisk == null)
                {
					m_logger.Error("No source disk");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (sourceDisk.isValid() == false)
                {
					m_logger.Error("Source disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Every key is checked for validity before the engine is called. One invalidated
                // source block fails the whole request with SERR_INVALID_OBJECT and selects
                // nothing.
                if (partitionsParams != null)
                { 
                    foreach (KeyValuePair<IDiskBlock, DiskCopyExParam> pair in partitionsParams)
                    {
                        if (pair.Key.isValid() == false)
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

                if ((this.ActFlags & DiskActFlags.CanCopyHere) == 0)
                {
					m_logger.Error("Destination do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will copy Disk {0} to {1}", sourceDisk.DiskNumber, m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    status = m_hdmApi.DiskCopyExGetContext(sourceDisk.DiskNumber, m_info.DiskNumber, out context,
                                                           diskStartBytes, diskSizeBytes, bResizeProportionally, bKeepLayout,
                                                           bRawProcess, bSurfaceTest, bAddCopyToEfiMenu, ExcludeList);
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not get disk copy ex context | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
                    
                    // select partitions
                    if (partitionsParams == null)
                    {
                        // full disk copy ex case
                        status = m_hdmApi.DiskCopyExSelectAllPartitions(context); 
                        if (status != 0)
                        {
						    m_logger.Error(String.Format("Can'not select all partitions for selective copy disk | status: {0}", status));

                            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                        }
                    }
                    else
                    {
                        // selective copy disk case
                        foreach (KeyValuePair<IDiskBlock, DiskCopyExParam> pair in partitionsParams)
                        { 
                            // The engine identifies a block only by its partition number within
                            // the context. The key's other data is not sent.
                            uint nParNumber = pair.Key.PartitionNumber;
                            // An excluded entry is sent with SortByStart, a zero size and all
                            // options off, so the rest of its DiskCopyExParam is ignored. A zero
                            // status moves on to the next entry.
                            if (pair.Value.bExclude)
                            {
                                // excludes the partition from copying
                                status = m_hdmApi.DiskCopyExSelectPartition
                                            (context, nParNumber, true, SelectPartitionAddType.SortByStart, 0, false, false, false, null);
                                if (status == 0)
                                {
                                    continue;
                                }
						        m_logger.Error(String.Format("Can'not exclude partition {0} for selective copy disk | status: {1}", nParNumber, status));

                                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                            }

                            // adds the partition to copying list
                            status = m_hdmApi.DiskCopyExSelectPartition
                                     (context, nParNumber, false, pair.Value.addType, pair.Value.partSizeBytes,
                                      pair.Value.bNoresize, pair.Value.bRawProcess, pair.Value.bSurfaceTest, pair.Value.ExcludeList);

                            if (status != 0)
                            {
						        m_logger.Error(String.Format("Can'not set parameters for partition {0} for selective copy disk | status: {1}", nParNumber, status));

                                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                            }
                        }
                    }

                    //Get destination hard disk minimum and maximum sizes
                    ulong diskMinimumSizeBytes = 0;
                    ulong diskMaximumSizeBytes = 0;
                    // As in Copy, the limits are only logged. They are read after partition
                    // selection, so they reflect the chosen partitions.
                    status = m_hdmApi.DiskCopyExGetLimits(context, out diskMinimumSizeBytes, out diskMaximumSizeBytes);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not get disk copy ex limits | status: {0}", status), status);

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
					m_logger.Debug("Destination minimum size: " + m_hdmApi.SizeBytesToString(diskMinimumSizeBytes) + " | maximum size: " + m_hdmApi.SizeBytesToString(diskMaximumSizeBytes));
                m_logger.Info(String.Format("Will copy ex disk {0} to {1}", sourceDisk.DiskNumber, m_info.DiskNumber));
                    
                    // Only diskSizeBytes is passed at queue time. diskStartBytes took effect
                    // through the context.
                    status = m_hdmApi.DiskCopyEx(context, diskSizeBytes);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue disk copy | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 

                    return m_SvcSync.UpdateConfiguration();
                }

            }
            finally
            {
                try
                {
                    // As in Copy, the context is destroyed before the engine is released, and the
                    // release is guarded by an inner finally.
                    m_hdmApi.DiskCopyExDestroy(context);
                }
                finally
                {
                    m_SvcSync.ReleaseEngine();
                }
            }
        }

        /// <summary>
        /// Queues a wipe of the whole disk. wipeMask, passCount, verifyPercent, reportId,
        /// customAlgorithmName and bSetStamp are forwarded to DiskWipe unchanged, and none of them
        /// is checked here.
        /// </summary>
        public DiskMgmtOperationStatus Wipe(ICallbackReport callbackReport,
                                            byte wipeMask = 0, byte passCount = 1, byte verifyPercent = 0, Guid reportId = new Guid(),
                                            string customAlgorithmName = null, bool bSetStamp = false)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Requires the CanWipe bit from the construction-time ActFlags.
                if ((this.ActFlags & DiskActFlags.CanWipe) == 0)
                {
					m_logger.Error("Disk can'not be wiped");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will wipe Disk {0}", m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    status = m_hdmApi.DiskWipe(m_info.DiskNumber, wipeMask, passCount, verifyPercent, reportId, 
                                               customAlgorithmName, bSetStamp);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue wipe | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }
                
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Queues a method-based wipe, whose default method is WipeExMethod.USDoD. It needs
        /// CanWipeEx instead of CanWipe, and the remaining parameters are forwarded unchanged to
        /// DiskWipeEx.
        /// </summary>
        public DiskMgmtOperationStatus WipeEx(ICallbackReport callbackReport,
                                            WipeExMethod wipeMethod = WipeExMethod.USDoD, byte verifyPercent = 0,
                                            Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Disk became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if ((this.ActFlags & DiskActFlags.CanWipeEx) == 0)
                {
					m_logger.Error("Disk can'not be wipe ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will wipe Ex Disk {0}", m_info.DiskNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    status = m_hdmApi.DiskWipeEx(m_info.DiskNumber, wipeMethod, verifyPercent, reportId,
                                               customAlgorithmName, bSetStamp);

                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue wipe ex | status: {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }
                
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

    }

    /// <summary>
    /// One contiguous region of a disk, either a partition or free space, built by Disk from a
    /// PartitionInfoExtracted entry. Its properties read that entry, and its validity flag is
    /// cleared by the owning disk's setInvalid.
    /// </summary>
    public class DiskBlock : IDiskBlock
    { 
        protected readonly IHdmEngineLogger m_logger;
        protected readonly IHdmengineApi m_hdmApi;

        /// <summary>
        /// True from construction until setInvalid. It is volatile so that a flag cleared by the
        /// owning disk on another thread is seen by later isValid calls.
        /// </summary>
        private volatile bool valid;
        internal readonly JalleroSvcSync m_SvcSync;
        /// <summary>
        /// The disk that created this block, returned by GetDisk.
        /// </summary>
        protected readonly Disk m_disk;
        protected readonly PartitionInfoExtracted m_info;

        public IDisk GetDisk()
        {
            return this.m_disk;
        }

        public bool isValid()
        {
            return valid;
        }

        public void setInvalid()
        {
            this.valid = false;
        }

        /// <summary>
        /// Receives the same sync object, engine API and logger as its owning disk, so block
        /// operations contend for the same engine as disk operations.
        /// </summary>
        internal DiskBlock(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
        {
            m_SvcSync = SvcSunc;
            m_hdmApi = hdmApi;
            valid = true;
            m_disk = disk;
            m_info = partInfo;
	        m_logger = logger;
        }

        public string DisplayName { get { return m_info.DisplayName; } }
        public UInt32 DiskNumber { get { return m_info.DiskNumber; } }
        public UInt32 PartitionNumber { get { return m_info.PartitionNumber; } }
        /// <summary>
        /// StartOffset exposes the entry's StartBytes under a different name. EndBytes and
        /// SizeBytes are read directly and are not recomputed from each other.
        /// </summary>
        public UInt64 StartOffset { get { return m_info.StartBytes; } } 
        public UInt64 EndBytes { get { return m_info.EndBytes; } } 
        public UInt64 SizeBytes { get { return m_info.SizeBytes; } } 
        // GPT
        public Guid GptInfoDiskId { get { return m_info.GptInfo.DiskId; } }
        public byte GptInfoSlotNumber { get { return m_info.GptInfo.SlotNumber; } }

        public PartitionFlags Flags { get { return m_info.Flags; } }
        public PartitionActFlags ActFlags { get { return m_info.ActFlags; } }

        /// <summary>
        /// Copies fromPartition onto this block, which is the destination. Both source and
        /// destination are identified to the engine by their disk number and partition number pair.
        /// The checks run in this order: engine taken, this block valid, source present and valid,
        /// source CanCopy, destination CanCopyHere.
        /// </summary>
        public DiskMgmtOperationStatus Copy(ICallbackReport callbackReport, IDiskBlock fromPartition, ulong partStartBytes = 0, ulong partSizeBytes = 0,
                                            bool bRawProcess = false, bool bSurfaceTest = false, string[] ExcludeList = null)
        {
            try
            {
                if (m_SvcSync.TryAqquireEngine() == false)
                {
					m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (this.isValid() == false)
                {
					m_logger.Error("Destination partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (fromPartition == null)
                {
					m_logger.Error("No source partition");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (fromPartition.isValid() == false)
                {
					m_logger.Error("Source partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // These are the PartitionActFlags bits from each block's own construction-time
                // snapshot, not the disk-level flags checked by Disk.Copy.
                if ((fromPartition.ActFlags & PartitionActFlags.CanCopy) == 0)
                {
					m_logger.Error("Source do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                if ((this.ActFlags & PartitionActFlags.CanCopyHere) == 0)
                {
					m_logger.Error("Destination do not allow copy");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

				m_logger.Info(String.Format("Will copy partition {0}:{1} to {2}:{3}", 
                                              fromPartition.DiskNumber, fromPartition.PartitionNumber, 
                                              this.DiskNumber, this.PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);
                {
                    // partStartBytes and partSizeBytes, both 0 by default, and the other options
                    // are forwarded unchanged. A nonzero status is mapped through ErrorFromStatus.
                    status = m_hdmApi.PartitionCopy(fromPartition.DiskNumber, fromPartition.PartitionNumber,
                                                this.DiskNumber, this.PartitionNumber, partStartBytes, partSizeBytes,
                                                bRawProcess, bSurfaceTest, ExcludeList);
                    if (status != 0)
                    {
						m_logger.Error(String.Format("Can'not queue copy partition {0}", status));

                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    } 
                    return m_SvcSync.UpdateConfiguration();
                }

            }
            finally
            {
                // Runs on every exit path, as in the Disk methods, so the shared engine is handed
                // back after a block copy too.
                m_SvcSync.ReleaseEngine();
            }
        }

    }
}
