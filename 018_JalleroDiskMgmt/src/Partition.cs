/*
 * Represents one partition of a disk as a thin view over the partition record held by its
 * DiskBlock base, and sends partition operations to the disk engine. The many read-only properties
 * read straight through m_info. DependenceType can be overridden by a value that
 * GetDependOnPartitions writes into the matching Partition objects. Each operation follows the
 * same path: take the engine through m_SvcSync or return SERR_ENGINE_BUSY, check isValid and the
 * matching PartitionActFlags capability, register the caller's callback, and call the m_hdmApi
 * method. A nonzero status is mapped to an error; on zero the method returns the result of
 * UpdateConfiguration. ReleaseEngine runs in a finally block, so the engine is given back on every
 * exit after it was taken, including exceptions.
 */
using CbApi.Cb;
using CbApi.Hdm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Members used below but not declared here (m_info, m_disk, m_hdmApi, m_SvcSync, m_logger,
    /// ActFlags, DiskNumber, PartitionNumber, StartOffset, SizeBytes, isValid) come from DiskBlock,
    /// since this class is not partial.
    /// </summary>
    public class Partition : DiskBlock
    {
        /// <summary>
        /// Per-object override of the dependence type. None means no override, so the
        /// DependenceType getter falls back to m_info. Being volatile, a value written by
        /// GetDependOnPartitions on one thread is seen by readers on other threads.
        /// </summary>
        private volatile PartitionDependenceType dependenceType = PartitionDependenceType.None;
        /// <summary>
        /// Windows details for the partition, public and writable and assigned outside this class.
        /// Each field is volatile on its own, so a reader on another thread sees each latest write
        /// but can see a mix of old and new fields while a group is being updated.
        /// </summary>
        public volatile WindowsType WindowsInfoType;
        public volatile WindowsVersion WindowsInfoVersion;
        public volatile WindowsVersionServer WindowsInfoVersionServer;
        public volatile uint WindowsInfoBuildNumber;
        public volatile bool WindowsInfoB64Bit;
        public volatile bool WindowsInfoBServer;
        public volatile string WindowsInfoDescription;
        public volatile bool HasInstalledOS;

        /// <summary>
        /// Internal, so partitions are created only inside this assembly. Every argument goes
        /// straight to DiskBlock, which keeps the record and the engine, sync and logger objects
        /// that the methods below use.
        /// </summary>
        internal Partition(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(partInfo, disk, SvcSunc, hdmApi, logger)
        {
        }

        /// <summary>
        /// These properties read m_info at every access and keep no copy, so they show whatever
        /// record the base holds at that moment.
        /// </summary>
        public PartitionFsType FsType => m_info.FsType;
        public ushort Letter => m_info.Letter;
        public string MountPath => m_info.MountPath;
        public byte FsVersionMajor => m_info.FsVersionMajor;
        public byte FsVersionMinor => m_info.FsVersionMinor;
        public byte MbrType => m_info.MbrType;
        public byte MbrTypeEx => m_info.MbrTypeEx;
        /// <summary>
        /// The two read-only states are separate bits of m_info.Flags: IsReadonly tests Readonly
        /// and IsReadonlyAttribute tests ReadonlyAttribute, so either can be true without the
        /// other.
        /// </summary>
        public bool IsReadonly => m_info.Flags.HasFlag(PartitionFlags.Readonly);
        public bool IsReadonlyAttribute => m_info.Flags.HasFlag(PartitionFlags.ReadonlyAttribute);
        public string Label => m_info.Label;
        public string SerialNumber => m_info.SerialNumber;
        public ulong MinStartBytes => m_info.MinStartBytes;
        public ulong MaxStartBytes => m_info.MaxStartBytes;
        public ulong MinEndBytes => m_info.MinEndBytes;
        public ulong MaxEndBytes => m_info.MaxEndBytes;
        public ulong UsedSizeBytes => m_info.UsedSizeBytes;
        public ulong MinSizeBytes => m_info.MinSizeBytes;
        public ulong MaxSizeBytes => m_info.MaxSizeBytes;
        public ulong FsSizeBytes => m_info.FsSizeBytes;
        public ulong MinFsSizeBytes => m_info.MinFsSizeBytes;
        public ulong MaxFsSizeBytes => m_info.MaxFsSizeBytes;
        public ulong VolumeSizeBytes => m_info.VolumeSizeBytes;
        public ulong VolumeUsedSizeBytes => m_info.VolumeUsedSizeBytes;
        public ulong VolumeFsSizeBytes => m_info.VolumeFsSizeBytes;
        public uint ClusterSizeSectors => m_info.ClusterSizeSectors;
        public uint MinClusterSizeSectors => m_info.MinClusterSizeSectors;
        public uint MaxClusterSizeSectors => m_info.MaxClusterSizeSectors;
        public uint MaskClusterSizeSectors => m_info.MaskClusterSizeSectors;
        public PartitionFsTypeMask FsTypeMaskFormat => m_info.FsTypeMaskFormat;
        public PartitionFsTypeMask FsTypeMaskConvert => m_info.FsTypeMaskConvert;
        /// <summary>
        /// GPT details of the record; GetLayoutType relies on the PartId read here to tell GPT from
        /// MBR.
        /// </summary>
        public Guid GptInfoPartId => m_info.GptInfo.PartId;
        public PartitionGptAttributes GptInfoAttributes => m_info.GptInfo.Attributes;
        public Guid GptInfoPartType => m_info.GptInfo.PartType;
        public string GptInfoPartTypeDescription => m_info.GptInfo.PartTypeDescription;
        /// <summary>
        /// LDM and LVM details read from sub-records of m_info. This class does not check which
        /// kind of partition it is before exposing them.
        /// </summary>
        public Guid DynamicLdmDiskId => m_info.DynamicLdmInfo.DiskId;
        public string DynamicLdmGroupName => m_info.DynamicLdmInfo.GroupName;
        public Guid DynamicLdmGroupId => m_info.DynamicLdmInfo.GroupId;
        public PartitionDynamicLdmGroupState DynamicLdmGroupState => m_info.DynamicLdmInfo.GroupState;
        public string DynamicLdmVolumeName => m_info.DynamicLdmInfo.VolumeName;
        public Guid DynamicLdmVolumeId => m_info.DynamicLdmInfo.VolumeId;
        public PartitionDynamicLdmDynamicType DynamicLdmDynamicType => m_info.DynamicLdmInfo.DynamicType;
        public string DynamicLdmDynamicTypeDescription => m_info.DynamicLdmInfo.DynamicTypeDescription;
        public string DynamicLvmDiskUuid => m_info.DynamicLvmInfo.DiskUuid;
        public string DynamicLvmGroupName => m_info.DynamicLvmInfo.GroupName;
        public string DynamicLvmGroupUuid => m_info.DynamicLvmInfo.GroupUuid;
        public string DynamicLvmPartName => m_info.DynamicLvmInfo.PartName;
        public string DynamicLvmPartUuid => m_info.DynamicLvmInfo.PartUuid;
        public PartitionDynamicLvmDynamicType DynamicLvmDynamicType => m_info.DynamicLvmInfo.DynamicType;
        public string DynamicLvmDynamicTypeDescription => m_info.DynamicLvmInfo.DynamicTypeDescription;
        /// <summary>
        /// Example: once GetDependOnPartitions has stored a value on this object, that value is
        /// returned; while the field is still None, m_info.DependenceType is returned instead.
        /// Setting None through the setter therefore restores the fallback to m_info.
        /// </summary>
        public PartitionDependenceType DependenceType 
        { 
            get 
            {
                if (dependenceType == PartitionDependenceType.None) 
                    return m_info.DependenceType;
                return dependenceType;
            }
            set 
            { 
                dependenceType = value; 
            }
        }

        /// <summary>
        /// The layout is inferred only from the GPT partition id: any non-empty PartId gives GPT
        /// and Guid.Empty gives MBR. No other field of m_info is consulted.
        /// </summary>
        public DiskLayoutType GetLayoutType()
        {
            if (m_info.GptInfo.PartId != Guid.Empty)
                return DiskLayoutType.GPT;
            else
                return DiskLayoutType.MBR;
        }

        /// <summary>
        /// Queues a move and/or resize. A zero partStartBytes or partSizeBytes skips its capability
        /// check and is still passed to the engine as zero. For example, start 0 with size
        /// 10737418240 checks only CanResize.
        /// </summary>
        public DiskMgmtOperationStatus MoveResize(ICallbackReport callbackReport,
            ulong partStartBytes = 0, ulong partSizeBytes = 0, ulong partShrinkSizeToForceRestartBytes = 0,
            bool bSurfaceTest = false)
        {
            // Taken before the try block, so the finally below releases the engine only when this
            // call acquired it. A busy engine returns here with nothing to release.
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                // Checked after the engine is held, so validity is confirmed at the point the
                // operation is issued rather than before the engine was taken.
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Start and size are checked independently against ActFlags, so a call that gives
                // both needs both CanMove and CanResize.
                if (partStartBytes > 0 && !ActFlags.HasFlag(PartitionActFlags.CanMove))
                {
                    m_logger.Error("Partition do not allow move");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                if (partSizeBytes > 0 && !ActFlags.HasFlag(PartitionActFlags.CanResize))
                {
                    m_logger.Error("Partition do not allow resize");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Logs the current StartOffset and SizeBytes next to the requested values, so the
                // log shows both the old and the new geometry.
                m_logger.Info($"Will move/resize partition {DiskNumber}:{PartitionNumber}" +
                              $", current start:{StartOffset}, current size:{SizeBytes}" +
                              $", start:{partStartBytes}, size:{partSizeBytes}");

                // Registers the caller's callback on the shared engine object right before the
                // call it applies to. This method never clears it, so it stays registered after
                // return.
                m_hdmApi.SetCallbacks(callbackReport);
                // partShrinkSizeToForceRestartBytes and bSurfaceTest are passed through without
                // any check in this method.
                status = m_hdmApi.PartitionMoveResize(DiskNumber, PartitionNumber, partStartBytes, partSizeBytes, partShrinkSizeToForceRestartBytes,
                    bSurfaceTest);
                // Any nonzero engine status counts as failure. ErrorFromStatus maps it to a
                // DiskMgmtOperationStatus, and UpdateConfiguration is skipped.
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue move/resize partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                // On success the configuration refresh runs while the engine is still held, and
                // its status becomes the method's result. A queued operation can therefore still
                // report an error if the refresh fails.
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns for an
                // invalid object or a missing capability, and on exceptions.
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Same path as MoveResize, with a single CanDelete check and no parameters besides the
        /// callback.
        /// </summary>
        public DiskMgmtOperationStatus Delete(ICallbackReport callbackReport)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanDelete))
                {
                    m_logger.Error("Partition do not allow deletion");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will delete partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionDelete(DiskNumber, PartitionNumber);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue delete partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Formats to one of three file systems. label and clusterSizeSectors go to the engine
        /// unchanged, with null and zero as their defaults.
        /// </summary>
        public DiskMgmtOperationStatus Format(ICallbackReport callbackReport, 
            PartitionFsType fsType, string label = null, UInt32 clusterSizeSectors = 0,
            bool bBuildInFormat = true, bool bSurfaceTest = false)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanFormat))
                {
                    m_logger.Error("Partition do not allow format");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Only Fat16, Fat32 and Ntfs can pass; each needs its bit in FsTypeMaskFormat, and
                // any other fsType is rejected in the final else. For example, Fat32 on a
                // partition whose mask holds only Ntfs returns SERR_INCOMPATIBLEOP.
                if (fsType == PartitionFsType.Fat16)
                {
                    if (!FsTypeMaskFormat.HasFlag(PartitionFsTypeMask.Fat16))
                    {
                        m_logger.Error("Format to Fat16 is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else if (fsType == PartitionFsType.Fat32)
                {
                    if (!FsTypeMaskFormat.HasFlag(PartitionFsTypeMask.Fat32))
                    {
                        m_logger.Error("Format to Fat32 is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else if (fsType == PartitionFsType.Ntfs)
                {
                    if (!FsTypeMaskFormat.HasFlag(PartitionFsTypeMask.Ntfs))
                    {
                        m_logger.Error("Format to Ntfs is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else
                {
                    m_logger.Error($"Format to {fsType} is not enabled for selected partition");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will format partition on {DiskNumber}:{PartitionNumber}");

                // The callback is registered only after every check has passed, so a rejected call
                // leaves the engine's registered callback as it was.
                m_hdmApi.SetCallbacks(callbackReport);
                // bBuildInFormat defaults to true and bSurfaceTest to false; both are handed to
                // the engine as given.
                status = m_hdmApi.PartitionFormat(DiskNumber, PartitionNumber, fsType, label, clusterSizeSectors,
                    bBuildInFormat, bSurfaceTest);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue format partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Converts the existing file system instead of formatting. The target must pass the same
        /// three-way type check as Format, but against FsTypeMaskConvert, and ExcludeList may be
        /// null.
        /// </summary>
        public DiskMgmtOperationStatus ConvertFs(ICallbackReport callbackReport,
            PartitionFsType fsType, UInt32 clusterSizeSectors = 0,
            String[] ExcludeList = null)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanConvertFs))
                {
                    m_logger.Error("Partition do not allow convert filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Accepts the same types as Format, so a type allowed in FsTypeMaskFormat but
                // missing from FsTypeMaskConvert is rejected here.
                if (fsType == PartitionFsType.Fat16)
                {
                    if (!FsTypeMaskConvert.HasFlag(PartitionFsTypeMask.Fat16))
                    {
                        m_logger.Error("Format to Fat16 is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else if (fsType == PartitionFsType.Fat32)
                {
                    if (!FsTypeMaskConvert.HasFlag(PartitionFsTypeMask.Fat32))
                    {
                        m_logger.Error("Format to Fat32 is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else if (fsType == PartitionFsType.Ntfs)
                {
                    if (!FsTypeMaskConvert.HasFlag(PartitionFsTypeMask.Ntfs))
                    {
                        m_logger.Error("Format to Ntfs is not enabled for selected partition");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else
                {
                    m_logger.Error($"Format to {fsType} is not enabled for selected partition");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will convert filesystem partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionConvertFs(DiskNumber, PartitionNumber, fsType, clusterSizeSectors,
                    ExcludeList);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue convert filesystem partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Checks only CanMergeFs. DirectoryName and ExcludeList are handed to the engine as given,
        /// null included.
        /// </summary>
        public DiskMgmtOperationStatus MergeFs(ICallbackReport callbackReport, String DirectoryName = null, String[] ExcludeList = null)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanMergeFs))
                {
                    m_logger.Error("Partition do not allow merge filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will merge partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionMergeFs(DiskNumber, PartitionNumber, DirectoryName, ExcludeList);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue merge filesystem partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Splits this partition's file system. parentSizeBytes goes to the engine unchecked, and
        /// the child's drive letter is normalized before the capability check.
        /// </summary>
        public DiskMgmtOperationStatus SplitFs(ICallbackReport callbackReport, UInt64 parentSizeBytes, Char childLetter = '\0', 
            String ChildLabel = null, String[] ExcludeList = null, String[] SpFilesList = null)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // && binds tighter than ||, so the letter is replaced when it is '\0' or not an
                // ASCII letter. For example, 'e' is kept, while '5' or '\0' triggers a lookup of
                // the next free letter.
                if (childLetter == 0 || 
                    !(childLetter >= 'a' && childLetter <= 'z') && !(childLetter >= 'A' && childLetter <= 'Z'))
                {
                    childLetter = m_hdmApi.GetNextAvailableDriveLetter();
                    // Unlike MountLetter, running out of letters only logs a warning here, and the
                    // split goes ahead with childLetter still '\0'.
                    if (childLetter == 0)
                    {
                        m_logger.Warn($"No available letters for partition");
                    }
                }

                // This check comes after the letter lookup, so GetNextAvailableDriveLetter is
                // called even when the split is then refused.
                if (!ActFlags.HasFlag(PartitionActFlags.CanSplitFs))
                {
                    m_logger.Error("Partition do not allow split filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will split partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionSplitFs(DiskNumber, PartitionNumber, parentSizeBytes, childLetter,
                      ChildLabel, ExcludeList, SpFilesList);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue split filesystem partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Checks a file system, or fixes it when bFixErrors is true. bCheckForBads is passed
        /// through and does not affect which capability is checked.
        /// </summary>
        public DiskMgmtOperationStatus FixFs(ICallbackReport callbackReport,
            bool bFixErrors = false, bool bCheckForBads = false)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Exactly one capability is required: CanFixFs when fixing, CanCheckFs when only
                // checking. A partition with CanCheckFs alone can therefore be checked but not
                // fixed.
                if (bFixErrors && !ActFlags.HasFlag(PartitionActFlags.CanFixFs))
                {
                    m_logger.Error("Partition do not allow fix filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (!bFixErrors && !ActFlags.HasFlag(PartitionActFlags.CanCheckFs))
                {
                    m_logger.Error("Partition do not allow check filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                if (bFixErrors)
                {
                    m_logger.Info($"Will fix filesystem partition on {DiskNumber}:{PartitionNumber}");
                }
                else
                {
                    m_logger.Info($"Will check filesystem partition on {DiskNumber}:{PartitionNumber}");
                }

                m_hdmApi.SetCallbacks(callbackReport);
                // Check and fix go through the same engine call; bFixErrors is what tells them
                // apart, and it also picks the log text on either side of the call.
                status = m_hdmApi.PartitionFixFs(DiskNumber, PartitionNumber, bFixErrors, bCheckForBads);
                if (status != 0)
                {
                    if (bFixErrors)
                    {
                        m_logger.Error($"Can'not queue fix filesystem partition {status}");
                    }
                    else
                    {
                        m_logger.Error($"Can'not queue check filesystem partition {status}");
                    }
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Each flag argument left at Unchanged skips its capability check. Both default to
        /// Unchanged, so a call with no flag arguments passes the checks and still reaches the
        /// engine.
        /// </summary>
        public DiskMgmtOperationStatus SetFlags(ICallbackReport callbackReport,
            SetFlagType setActive = SetFlagType.Unchanged, SetFlagType setHidden = SetFlagType.Unchanged)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Example: setActive changed with setHidden left Unchanged needs only
                // CanSetActive; changing both needs CanSetActive and CanHide.
                if (setActive != SetFlagType.Unchanged && !ActFlags.HasFlag(PartitionActFlags.CanSetActive))
                {
                    m_logger.Error("Partition do not allow change active flag");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (setHidden != SetFlagType.Unchanged && !ActFlags.HasFlag(PartitionActFlags.CanHide))
                {
                    m_logger.Error("Partition do not allow change hidden flag");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will change flags partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionSetFlags(DiskNumber, PartitionNumber, setActive, setHidden);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue set flags partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Reads rather than changes the layout. It asks the engine which partitions this one
        /// depends on, matches them to existing blocks, and records each match's dependence type on
        /// that block; UpdateConfiguration is not called. dependPartitions is null on every failure
        /// and also when the engine reports none.
        /// </summary>
        public DiskMgmtOperationStatus GetDependOnPartitions(out List<IDiskBlock> dependPartitions)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                // The out parameter must be assigned on every return path, so each early exit sets
                // it to null.
                dependPartitions = null;
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    dependPartitions = null;
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                m_logger.Info("Will get disks information");

                DiskInfoExtracted[] diskInfoExt;
                // The engine returns the dependencies grouped as DiskInfoExtracted records, each
                // with its own partitions array, which the loops below walk.
                UInt32 status = m_hdmApi.PartitionGetDependOnPartitions(DiskNumber, PartitionNumber, out diskInfoExt);
                if (status != 0)
                {
                    m_logger.Error($"Hdmengine can'not get windows dependent partitions info | status : {status}");
                    dependPartitions = null;
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                // Having no dependencies is success with a null list, not an empty one, so callers
                // must check for null even when the status is SERR_SUCCESS.
                if (diskInfoExt.Length == 0)
                {
                    dependPartitions = null;
                    m_logger.Info("No dependent partitions");
                    return DiskMgmtOperationStatus.SERR_SUCCESS;
                }

                dependPartitions = new List<IDiskBlock>();
                m_logger.Info("Will get dependent partitions from last snapshot");

                // Matching uses the objects returned by m_disk.GetAllBlocks instead of creating
                // new ones, so the dependence type written below becomes visible through those
                // objects' DependenceType.
                List<IDiskBlock> blocks = m_disk.GetAllBlocks();

                foreach (DiskInfoExtracted extract in diskInfoExt)
                {
                    foreach (var _partInfo in extract.partitions)
                    {
                        bool isFind = false;
                        foreach (Partition block in blocks)
                        {
                            // A block matches when both DiskNumber and PartitionNumber equal the
                            // engine's entry. Writing the private field of another Partition is
                            // allowed because the code runs inside the same class.
                            if (block.DiskNumber == _partInfo.DiskNumber && block.PartitionNumber == _partInfo.PartitionNumber)
                            {
                                // Overwrites any earlier override on that block; the value stays
                                // until it is set again through DependenceType or another query.
                                block.dependenceType = _partInfo.DependenceType;
                                dependPartitions.Add(block);
                                isFind = true;
                                break;
                            }
                        }
                        if (isFind)
                            break;
                    }
                }

                // status is zero here, because a nonzero value returned earlier, so this converts
                // the engine's success code.
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                // Released even though nothing was changed, because the engine was held for the
                // query.
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Checks only CanSetLabel. str is passed to the engine without any check.
        /// </summary>
        public DiskMgmtOperationStatus SetLabel(ICallbackReport callbackReport, String str)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanSetLabel))
                {
                    m_logger.Error("Partition do not allow set label");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will set label partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionSetLabel(DiskNumber, PartitionNumber, str);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue set label partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// A zero mbrId is rejected before the engine is taken, so this bad-parameter path never
        /// touches the engine or calls ReleaseEngine.
        /// </summary>
        public DiskMgmtOperationStatus SetMbrType(ICallbackReport callbackReport, Byte mbrId)
        {
            if (mbrId == 0)
            {
                m_logger.Error("Empty Mbr Id");
                return DiskMgmtOperationStatus.SERR_BADPARAM;
            }

            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // MBR ids and GPT types share the CanSetType capability; this method does not
                // compare the request with GetLayoutType.
                if (!ActFlags.HasFlag(PartitionActFlags.CanSetType))
                {
                    m_logger.Error("Partition do not allow set mbr Id");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will set MBR Id partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionSetMbrType(DiskNumber, PartitionNumber, mbrId);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue set mbr Id partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Same shape as SetMbrType: Guid.Empty returns SERR_BADPARAM before the engine is taken,
        /// and CanSetType is the only capability checked.
        /// </summary>
        public DiskMgmtOperationStatus SetGptType(ICallbackReport callbackReport, Guid gptType)
        {
            if (gptType == Guid.Empty)
            {
                m_logger.Error("Empty GPT type");
                return DiskMgmtOperationStatus.SERR_BADPARAM;
            }

            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanSetType))
                {
                    m_logger.Error("Partition do not allow set GPT type");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will set GPT type partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionSetGptType(DiskNumber, PartitionNumber, gptType);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue set GPT type partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Changes the read-only attribute through PartSetReadonlyAttribute. CanSetReadonly is the
        /// only check, and type itself is not validated.
        /// </summary>
        public DiskMgmtOperationStatus SetReadonly(ICallbackReport callbackReport, ChangeReadonlyType type)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanSetReadonly))
                {
                    m_logger.Error("Partition do not allow change readonly");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Only ReadOnly and ReadWrite produce a log line; any other type value still goes
                // to the engine, just without one.
                if (type == ChangeReadonlyType.ReadOnly)
                {
                    m_logger.Info($"Will set partition on {DiskNumber}:{PartitionNumber} readonly");
                }
                else if (type == ChangeReadonlyType.ReadWrite)
                {
                    m_logger.Info($"Will set partition on {DiskNumber}:{PartitionNumber} readwrite");
                }

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartSetReadonlyAttribute(DiskNumber, PartitionNumber, type);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue set partition readonly {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Assigns a drive letter. Letter defaults to '\0', which asks for the next free letter,
        /// and bForce is passed through.
        /// </summary>
        public DiskMgmtOperationStatus MountLetter(ICallbackReport callbackReport, Char Letter = '\0', Boolean bForce = false)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanMount))
                {
                    m_logger.Error("Partition do not allow mount");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Same test as in SplitFs: '\0' or any character outside a-z and A-Z is replaced.
                // For example, 'G' is kept and '#' is swapped for the next free letter.
                if (Letter == 0 || !(Letter >= 'a' && Letter <= 'z') && !(Letter >= 'A' && Letter <= 'Z'))
                {
                    Letter = m_hdmApi.GetNextAvailableDriveLetter();
                    // Here a missing free letter is an error: SERR_BADPARAM is returned before any
                    // callback is registered or engine call made.
                    if (Letter == 0)
                    {
                        m_logger.Error("No available letters for partition");
                        return DiskMgmtOperationStatus.SERR_BADPARAM;
                    }
                }

                m_logger.Info($"Will mount partition on {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionMountLetter(DiskNumber, PartitionNumber, Letter, bForce);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue mount partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// bUmount defaults to true, so a call with only the callback unmounts. Mount and unmount
        /// both need CanMountDir, and path is passed through, null allowed.
        /// </summary>
        public DiskMgmtOperationStatus MountToPath(ICallbackReport callbackReport, String path = null, Boolean bUmount = true)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!ActFlags.HasFlag(PartitionActFlags.CanMountDir))
                {
                    m_logger.Error("Partition do not allow mount");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // bUmount chooses the log text here and is also handed to the engine call below.
                if (bUmount)
                {
                    m_logger.Info($"Will unmount partition on {DiskNumber}:{PartitionNumber}");
                }
                else
                {
                    m_logger.Info($"Will mount partition to path on {DiskNumber}:{PartitionNumber}");
                }

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionMountPath(DiskNumber, PartitionNumber, path, bUmount);
                if (status != 0)
                {
                    if (bUmount)
                    {
                        m_logger.Error($"Can'not queue unmount partition from path {status}");
                    }
                    else
                    {
                        m_logger.Error($"Can'not queue mount partition to path {status}");
                    }
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// bWipeFree selects both the capability checked and the mode sent to the engine. wipeMask,
        /// passCount, verifyPercent, reportID and customAlgorithmName are passed through unchecked;
        /// their defaults are 0, 1, 0, an empty Guid and null.
        /// </summary>
        public DiskMgmtOperationStatus Wipe(ICallbackReport callbackReport,
            Boolean bWipeFree = false, Byte wipeMask = 0, Byte passCount = 1, Byte verifyPercent = 0,
            Guid reportID = default(Guid), String customAlgorithmName = null)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Exactly one capability applies: CanWipe for a full wipe, CanWipeFree when
                // bWipeFree is true.
                if (!bWipeFree && !ActFlags.HasFlag(PartitionActFlags.CanWipe))
                {
                    m_logger.Error("Partition do not allow wipe");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (bWipeFree && !ActFlags.HasFlag(PartitionActFlags.CanWipeFree))
                {
                    m_logger.Error("Partition do not allow wipe free");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will wipe partition {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionWipe(DiskNumber, PartitionNumber, bWipeFree, wipeMask, passCount,
                    verifyPercent, reportID, customAlgorithmName);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue wipe partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Same structure as Wipe, but the method comes from wipeMethod, which defaults to USDoD,
        /// and the capabilities checked are CanWipeEx and CanWipeFreeEx.
        /// </summary>
        public DiskMgmtOperationStatus WipeEx(ICallbackReport callbackReport, Boolean bWipeFree = false,
            WipeExMethod wipeMethod = WipeExMethod.USDoD, Byte verifyPercent = 0,
            Guid reportId = default(Guid), String customAlgorithmName = null)
        {
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }
            try
            {
                UInt32 status = 0;
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Example: bWipeFree true on a partition that has CanWipeEx but not CanWipeFreeEx
                // returns SERR_INCOMPATIBLEOP.
                if (!bWipeFree && !ActFlags.HasFlag(PartitionActFlags.CanWipeEx))
                {
                    m_logger.Error("Partition do not allow wipe ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (bWipeFree && !ActFlags.HasFlag(PartitionActFlags.CanWipeFreeEx))
                {
                    m_logger.Error("Partition do not allow wipe free ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info($"Will wipeEx partition {DiskNumber}:{PartitionNumber}");

                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionWipeEx(DiskNumber, PartitionNumber, bWipeFree, wipeMethod,
                    verifyPercent, reportId, customAlgorithmName);
                if (status != 0)
                {
                    m_logger.Error($"Can'not queue wipeEx partition {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Released on every exit after the engine was taken, as in the other operations.
                m_SvcSync.ReleaseEngine();
            }
        }
    }
}
