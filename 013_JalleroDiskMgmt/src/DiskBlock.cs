/*
 * Base for one region of a disk, constructed from one extracted partition record. It exposes the
 * record's position, size and flags, keeps a back reference to its disk, and shares that disk's
 * engine sync, API and logger. Its validity flag is cleared directly or when the owning disk's
 * setInvalid runs. Copy queues a partition copy into this block under the same acquire, check,
 * queue and refresh pattern the disk operations use.
 */
using System;

namespace Jallero.DiskMgmt
{
    public class DiskBlock : IDiskBlock
    {
        protected readonly IHdmEngineLogger m_logger;
        protected readonly IHdmengineApi m_hdmApi;
        /// <summary>
        /// Cleared by setInvalid, either directly or through the owning Disk; volatile so reads on
        /// other threads see the change.
        /// </summary>
        private volatile bool valid;
        internal readonly JalleroSvcSync m_SvcSync;
        /// <summary>
        /// Back reference returned by GetDisk; the block never outlives its disk's validity, since
        /// invalidating the disk clears this block too.
        /// </summary>
        protected readonly Disk m_disk;
        /// <summary>
        /// Snapshot record that every property reads from.
        /// </summary>
        protected readonly PartitionInfoExtracted m_info;

        public IDisk GetDisk()
        {
            return m_disk;
        }

        public bool isValid()
        {
            return valid;
        }

        /// <summary>
        /// Marks only this block; the owning disk stays valid.
        /// </summary>
        public void setInvalid()
        {
            valid = false;
        }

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
        public uint DiskNumber { get { return m_info.DiskNumber; } }
        public uint PartitionNumber { get { return m_info.PartitionNumber; } }

        /// <summary>
        /// StartOffset exposes the record's StartBytes under a different name.
        /// </summary>
        public UInt64 StartOffset { get { return m_info.StartBytes; } }
        public UInt64 EndBytes { get { return m_info.EndBytes; } }
        public UInt64 SizeBytes { get { return m_info.SizeBytes; } }

        public Guid GptInfoDiskId { get { return m_info.GptInfo.DiskId; } }
        public byte GptInfoSlotNumber { get { return m_info.GptInfo.SlotNumber; } }

        public PartitionFlags Flags { get { return m_info.Flags; } }
        public PartitionActFlags ActFlags { get { return m_info.ActFlags; } }

        // default copy - do capabilities by native flags
        public DiskMgmtOperationStatus Copy(
                ICallbackReport callbackReport,
                IDiskBlock fromPartition,
                UInt64 partStartBytes = 0,
                UInt64 partSizeBytes = 0,
                bool bRawProcess = false,
                bool bSurfaceTest = false,
                string[] ExcludeList = null)
        {
            // Copies fromPartition into this block, which is the destination; the engine receives
            // both as a disk number and partition number pair.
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
                    m_logger.Error("Destination partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if (fromPartition == null)
                {
                    m_logger.Error("No source partition");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                if (!fromPartition.isValid())
                {
                    m_logger.Error("Source partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                // The source must allow CanCopy and this block must allow CanCopyHere, checked
                // against each block's own action flags.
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
                m_logger.Info(string.Format("Will copy partition {0}:{1} to {2}:{3}",
                                fromPartition.DiskNumber, fromPartition.PartitionNumber,
                                DiskNumber, PartitionNumber));
                m_hdmApi.SetCallbacks(callbackReport);
                // partStartBytes and partSizeBytes are handed to the engine as given, with zero as
                // their default.
                hdRes = m_hdmApi.PartitionCopy(
                            fromPartition.DiskNumber, fromPartition.PartitionNumber,
                            DiskNumber, PartitionNumber, partStartBytes, partSizeBytes,
                            bRawProcess, bSurfaceTest, ExcludeList);
                if (hdRes != 0)
                {
                    m_logger.Error(string.Format("Can'not queue copy partition {0}", hdRes));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdRes);
                }
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Releases the engine on every return path, including the early busy return.
                m_SvcSync.ReleaseEngine();
            }
        }
    }
}
