/*
 * Represents one partition of a disk as a DiskBlock, exposing the extracted partition data held in
 * the inherited m_info through read-only properties and offering operations that hand work to the
 * disk engine API. Each operation follows one sequence: take the engine through the shared
 * JalleroSvcSync, confirm the object is still valid, check the matching PartitionActFlags
 * capability and any argument rules, register the caller's callback, then call the engine. A
 * nonzero engine status is mapped with DiskMgmtOperationStatusExtention.ErrorFromStatus; a zero
 * status returns the result of UpdateConfiguration, and the engine is released in a finally block.
 * GetDependOnPartitions also matches engine-reported partitions against the disk's blocks and
 * stamps a dependence type on each match, which the DependenceType property then prefers over the
 * extracted value.
 */
namespace Jallero.DiskMgmt
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Adds only the dependence override and the Windows information fields as its own state.
    /// m_info, m_disk, m_SvcSync, m_hdmApi, m_logger, ActFlags, DiskNumber, PartitionNumber and
    /// isValid are not declared here, so they come from DiskBlock.
    /// </summary>
    public class Partition : DiskBlock
    {
        /// <summary>
        /// Override for DependenceType. While it equals PartitionDependenceType.Unknown, the
        /// property falls back to m_info.DependenceType. GetDependOnPartitions writes this field
        /// directly on other Partition instances, which private access within the same class
        /// allows.
        /// </summary>
        private volatile PartitionDependenceType dependenceType;
        /// <summary>
        /// The Windows information members are plain public volatile fields with no logic around
        /// them. Volatile makes a write on one thread visible to later reads on another without a
        /// lock. It does not make a group of fields change together, so a reader can see some
        /// fields from an older write and some from a newer one.
        /// </summary>
        public volatile WindowsType WindowsInfoType;
        public volatile WindowsVersion WindowsInfoVersion;
        public volatile WindowsVersionServer WindowsInfoVersionServer;
        public volatile UInt32 WindowsInfoBuildNumber;
        public volatile Boolean WindowsInfoB64Bit;
        public volatile Boolean WindowsInfoBServer;
        public volatile String WindowsInfoDescription;
        /// <summary>
        /// Like the Windows information fields, this is a bare volatile field that callers read and
        /// write directly. No method in this class consults it.
        /// </summary>
        public volatile Boolean HasInstalledOS;

        /// <summary>
        /// Internal, so only code in this assembly can create a Partition. Every argument goes
        /// unchanged to DiskBlock, and the body adds no work, so dependenceType keeps its zero
        /// default until something sets it.
        /// </summary>
        internal Partition(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(partInfo, disk, SvcSunc, hdmApi, logger)
        {
        }

        //  =========================================
        // | (DiskBlock) Memberfunctions - interface | 
        // | () || () || () || () || () || () || () |
        // | _/\___/\___/\___/\___/\___/\___/\___/\_ |

        public PartitionFsType FsType
        {
            get
            {
                // This property and all the others down to the Lvm group read straight from m_info
                // on each access. They make no engine call and do no caching, so they report
                // whatever the extracted info held by this object contains.
                return m_info.FsType;
            }
        }
        public UInt16 Letter
        {
            get
            {
                // The drive letter is exposed as a UInt16, while MountLetter and SplitFs take a
                // Char, so comparisons between the two need a cast.
                return m_info.Letter;
            }
        }
        public String MountPath
        {
            get
            {
                // Path-based mount point as extracted. MountToPath changes it through the engine,
                // not through this property.
                return m_info.MountPath;
            }
        }
        public Byte FsVersionMajor
        {
            get
            {
                // Major part of the filesystem version, as a single byte. It is paired with
                // FsVersionMinor.
                return m_info.FsVersionMajor;
            }
        }
        public Byte FsVersionMinor
        {
            get
            {
                // Minor part of the filesystem version, read the same way as the major part.
                return m_info.FsVersionMinor;
            }
        }
        public Byte MbrType
        {
            get
            {
                // Raw MBR partition type byte. SetMbrType writes a new byte through the engine and
                // refuses zero.
                return m_info.MbrType;
            }
        }
        public Byte MbrTypeEx
        {
            get
            {
                // Second MBR type byte, returned as extracted without interpretation.
                return m_info.MbrTypeEx;
            }
        }
        public Boolean IsReadonly
        {
            get
            {
                // True when the Readonly bit is set in m_info.Flags. Other bits in Flags do not
                // affect the result.
                return (m_info.Flags & PartitionFlags.Readonly) != 0;
            }
        }
        public Boolean IsReadonlyAttribute
        {
            get
            {
                // Tests the ReadonlyAttribute bit, which is separate from the Readonly bit, so
                // IsReadonly and IsReadonlyAttribute can report different values for the same
                // partition.
                return (m_info.Flags & PartitionFlags.ReadonlyAttribute) != 0;
            }
        }
        public String Label
        {
            get
            {
                // Volume label as extracted. SetLabel changes it through the engine.
                return m_info.Label;
            }
        }
        public String SerialNumber
        {
            get
            {
                // The serial number is kept as a string, so no numeric format is imposed here.
                return m_info.SerialNumber;
            }
        }
        public UInt64 MinStartBytes
        {
            get
            {
                // MinStartBytes, MaxStartBytes, MinEndBytes and MaxEndBytes are byte values as
                // extracted. Callers can use them when choosing arguments for MoveResize, which
                // passes its values straight to the engine.
                return m_info.MinStartBytes;
            }
        }
        public UInt64 MaxStartBytes
        {
            get
            {
                return m_info.MaxStartBytes;
            }
        }
        public UInt64 MinEndBytes
        {
            get
            {
                return m_info.MinEndBytes;
            }
        }
        public UInt64 MaxEndBytes
        {
            get
            {
                return m_info.MaxEndBytes;
            }
        }
        public UInt64 UsedSizeBytes
        {
            get
            {
                // Used space in bytes as extracted, reported next to the size bounds below.
                return m_info.UsedSizeBytes;
            }
        }
        public UInt64 MinSizeBytes
        {
            get
            {
                // Minimum and maximum partition size in bytes as extracted, related to the
                // partSizeBytes argument of MoveResize.
                return m_info.MinSizeBytes;
            }
        }
        public UInt64 MaxSizeBytes
        {
            get
            {
                return m_info.MaxSizeBytes;
            }
        }
        public UInt64 FsSizeBytes
        {
            get
            {
                // Filesystem size in bytes. It is separate from the partition size and has its own
                // Min and Max pair below.
                return m_info.FsSizeBytes;
            }
        }
        public UInt64 MinFsSizeBytes
        {
            get
            {
                // Lower filesystem size value as extracted, paired with MaxFsSizeBytes.
                return m_info.MinFsSizeBytes;
            }
        }
        public UInt64 MaxFsSizeBytes
        {
            get
            {
                return m_info.MaxFsSizeBytes;
            }
        }
        public UInt64 VolumeSizeBytes
        {
            get
            {
                // The three Volume values come from m_info's own fields and are not computed from
                // the partition sizes above.
                return m_info.VolumeSizeBytes;
            }
        }
        public UInt64 VolumeUsedSizeBytes
        {
            get
            {
                return m_info.VolumeUsedSizeBytes;
            }
        }
        public UInt64 VolumeFsSizeBytes
        {
            get
            {
                return m_info.VolumeFsSizeBytes;
            }
        }
        public UInt32 ClusterSizeSectors
        {
            get
            {
                // Cluster size is counted in sectors, not bytes. Format and ConvertFs also take
                // their cluster size argument in sectors.
                return m_info.ClusterSizeSectors;
            }
        }
        public UInt32 MinClusterSizeSectors
        {
            get
            {
                // Lower and upper cluster size values, in sectors, as extracted.
                return m_info.MinClusterSizeSectors;
            }
        }
        public UInt32 MaxClusterSizeSectors
        {
            get
            {
                return m_info.MaxClusterSizeSectors;
            }
        }
        public UInt32 MaskClusterSizeSectors
        {
            get
            {
                // A UInt32 mask returned as extracted; nothing in this class reads it.
                return m_info.MaskClusterSizeSectors;
            }
        }
        public PartitionFsTypeMask FsTypeMaskFormat
        {
            get
            {
                // Format checks the requested filesystem's bit in this mask. For example, a
                // request for Fat32 on a partition whose mask holds only the Ntfs bit returns
                // SERR_INCOMPATIBLEOP before the engine is called.
                return m_info.FsTypeMaskFormat;
            }
        }
        public PartitionFsTypeMask FsTypeMaskConvert
        {
            get
            {
                // ConvertFs checks the requested filesystem's bit here, the same way Format uses
                // FsTypeMaskFormat.
                return m_info.FsTypeMaskConvert;
            }
        }
        public Guid GptInfoPartId
        {
            get
            {
                // GetLayoutType treats a Guid.Empty value here as the sign of an MBR partition and
                // any other value as GPT.
                return m_info.GptInfo.PartId;
            }
        }
        public PartitionGptAttributes GptInfoAttributes
        {
            get
            {
                // GPT attribute flags, type GUID and type description come from m_info.GptInfo.
                // SetGptType changes the type GUID through the engine.
                return m_info.GptInfo.Attributes;
            }
        }
        public Guid GptInfoPartType
        {
            get
            {
                return m_info.GptInfo.PartType;
            }
        }
        public String GptInfoPartTypeDescription
        {
            get
            {
                // Text form of the GPT partition type, read as extracted.
                return m_info.GptInfo.PartTypeDescription;
            }
        }
        public Guid DynamicLdmDiskId
        {
            get
            {
                // The Ldm group of properties reads from m_info.DynamicLdmInfo. Its identifiers
                // are Guid values.
                return m_info.DynamicLdmInfo.DiskId;
            }
        }
        public String DynamicLdmGroupName
        {
            get
            {
                return m_info.DynamicLdmInfo.GroupName;
            }
        }
        public Guid DynamicLdmGroupId
        {
            get
            {
                return m_info.DynamicLdmInfo.GroupId;
            }
        }
        public PartitionDynamicLdmGroupState DynamicLdmGroupState
        {
            get
            {
                // Group state as extracted, kept as its own enum type.
                return m_info.DynamicLdmInfo.GroupState;
            }
        }
        public String DynamicLdmVolumeName
        {
            get
            {
                return m_info.DynamicLdmInfo.VolumeName;
            }
        }
        public Guid DynamicLdmVolumeId
        {
            get
            {
                return m_info.DynamicLdmInfo.VolumeId;
            }
        }
        public PartitionDynamicLdmDynamicType DynamicLdmDynamicType
        {
            get
            {
                // Dynamic type as an enum; the matching description string follows.
                return m_info.DynamicLdmInfo.DynamicType;
            }
        }
        public String DynamicLdmDynamicTypeDescription
        {
            get
            {
                return m_info.DynamicLdmInfo.DynamicTypeDescription;
            }
        }
        public String DynamicLvmDiskUuid
        {
            get
            {
                // The Lvm group of properties reads from m_info.DynamicLvmInfo. Unlike the Ldm
                // group, its identifiers are strings, not Guid values.
                return m_info.DynamicLvmInfo.DiskUuid;
            }
        }
        public String DynamicLvmGroupName
        {
            get
            {
                return m_info.DynamicLvmInfo.GroupName;
            }
        }
        public String DynamicLvmGroupUuid
        {
            get
            {
                return m_info.DynamicLvmInfo.GroupUuid;
            }
        }
        public String DynamicLvmPartName
        {
            get
            {
                return m_info.DynamicLvmInfo.PartName;
            }
        }
        public String DynamicLvmPartUuid
        {
            get
            {
                return m_info.DynamicLvmInfo.PartUuid;
            }
        }
        public PartitionDynamicLvmDynamicType DynamicLvmDynamicType
        {
            get
            {
                // Lvm dynamic type as an enum, with its description string in the next property.
                return m_info.DynamicLvmInfo.DynamicType;
            }
        }
        public String DynamicLvmDynamicTypeDescription
        {
            get
            {
                return m_info.DynamicLvmInfo.DynamicTypeDescription;
            }
        }
        public PartitionDependenceType DependenceType
        {
            get
            {
                // The override wins whenever it differs from Unknown. For example, after
                // GetDependOnPartitions stamps a value, this property returns that value even if
                // m_info holds a different one.
                return dependenceType == PartitionDependenceType.Unknown ? m_info.DependenceType : dependenceType;
            }
            set
            {
                // Assigning PartitionDependenceType.Unknown brings back the fallback to
                // m_info.DependenceType.
                dependenceType = value;
            }
        }

        public DiskLayoutType GetLayoutType()
        {
            // Decides the layout only from the GPT partition id. For example, an MBR partition
            // whose GptInfo.PartId is Guid.Empty gives MBR, and any non-empty id gives GPT.
            return m_info.GptInfo.PartId != Guid.Empty ? DiskLayoutType.GPT : DiskLayoutType.MBR;
        }
        /// <summary>
        /// Moves and/or resizes the partition through the engine. A zero partStartBytes or zero
        /// partSizeBytes means that part of the operation is not requested, so the matching
        /// capability flag is not checked for it.
        /// </summary>
        public DiskMgmtOperationStatus MoveResize(ICallbackReport callbackReport, UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0, UInt64 partShrinkSizeToForceRestartBytes = 0, Boolean bSurfaceTest = false)
        {
            // Unlike the other operations, this one takes the engine before entering the try, so
            // the finally block only runs once this call holds the engine.
            if (!m_SvcSync.TryAqquireEngine())
            {
                m_logger.Debug("Hdmengine is busy");
                return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
            }

            try
            {
                UInt32 status = 0;

                // isValid is checked only after the engine is held, so the object cannot be marked
                // invalid by another holder between the check and the engine call.
                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Only a nonzero start needs CanMove. For example, start 0 with size 10 GiB checks
                // only CanResize, and start 0 with size 0 checks neither flag and sends zeros to
                // the engine.
                if (partStartBytes > 0 && (ActFlags & PartitionActFlags.CanMove) == 0)
                {
                    m_logger.Error("Partition do not allow move");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                // A nonzero size needs CanResize, independently of the move check above, so a move
                // and resize together needs both flags.
                if (partSizeBytes > 0 && (ActFlags & PartitionActFlags.CanResize) == 0)
                {
                    m_logger.Error("Partition do not allow resize");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Logs the current StartOffset and SizeBytes next to the requested values, so the
                // log shows both the before and after state of the request.
                m_logger.Info(String.Format("Will move/resize partition {0}:{1}, current start:{2}, current size:{3}, start:{4}, size:{5}", DiskNumber, PartitionNumber,
                    StartOffset, SizeBytes, partStartBytes, partSizeBytes));

                // The callback is registered on the shared engine API before the operation call,
                // which comes next.
                m_hdmApi.SetCallbacks(callbackReport);

                // partShrinkSizeToForceRestartBytes and bSurfaceTest pass through unchanged; this
                // class gives them no meaning.
                status = m_hdmApi.PartitionMoveResize(DiskNumber, PartitionNumber, partStartBytes, partSizeBytes, partShrinkSizeToForceRestartBytes, bSurfaceTest);
                // Any nonzero status is translated by ErrorFromStatus, and UpdateConfiguration is
                // skipped in that case.
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue move/resize partition {0}", status));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                // When the engine call returns zero, the result is whatever UpdateConfiguration
                // reports, so a caller can still receive a non-success status after the engine
                // accepted the operation.
                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                // Releases the engine on every path that leaves the try, including the early
                // validation returns.
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Deletes the partition through the engine. It needs only the CanDelete flag, and there
        /// are no arguments to validate besides the callback.
        /// </summary>
        public DiskMgmtOperationStatus Delete(ICallbackReport callbackReport)
        {
            try
            {
                UInt32 status = 0;

                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // A missing CanDelete bit stops the call before any callback is registered or the
                // engine is called.
                if ((ActFlags & PartitionActFlags.CanDelete) == 0)
                {
                    m_logger.Error("Partition do not allow deletion");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will delete partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // The partition is named to the engine by disk and partition number, not by the
                // object, so the numbers read here must still be current.
                status = m_hdmApi.PartitionDelete(DiskNumber, PartitionNumber);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue delete partition {0}", status));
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
        /// Formats the partition. Only Fat16, Fat32 and Ntfs are accepted here, and each one needs
        /// both CanFormat and its own bit in FsTypeMaskFormat.
        /// </summary>
        public DiskMgmtOperationStatus Format(ICallbackReport callbackReport, PartitionFsType fsType, String label = null, UInt32 clusterSizeSectors = 0, Boolean bBuildInFormat = true, Boolean bSurfaceTest = false)
        {
            try
            {
                UInt32 status = 0;

                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The general CanFormat capability is checked before the per-filesystem mask, so
                // the mask is only consulted for partitions that allow formatting at all.
                if ((ActFlags & PartitionActFlags.CanFormat) == 0)
                {
                    m_logger.Error("Partition do not allow format");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Each case tests the single mask bit that belongs to the requested type.
                switch (fsType)
                {
                    case PartitionFsType.Fat16:
                        if ((FsTypeMaskFormat & PartitionFsTypeMask.Fat16) == 0)
                        {
                            m_logger.Error("Format to Fat16 is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    case PartitionFsType.Fat32:
                        if ((FsTypeMaskFormat & PartitionFsTypeMask.Fat32) == 0)
                        {
                            m_logger.Error("Format to Fat32 is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    case PartitionFsType.Ntfs:
                        if ((FsTypeMaskFormat & PartitionFsTypeMask.Ntfs) == 0)
                        {
                            m_logger.Error("Format to Ntfs is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    // Any other PartitionFsType is refused here even if FsTypeMaskFormat has a bit
                    // set for it.
                    default:
                        m_logger.Error(String.Format("Format to {0} is not enabled for selected partition", fsType));
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will format partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // label may be null and clusterSizeSectors may be zero; both reach the engine
                // unchanged, together with bBuildInFormat and bSurfaceTest.
                status = m_hdmApi.PartitionFormat(DiskNumber, PartitionNumber, fsType, label, clusterSizeSectors, bBuildInFormat, bSurfaceTest);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue format partition {0}", status));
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
        /// Converts the existing filesystem to fsType. It has the same three allowed targets as
        /// Format but checks CanConvertFs and FsTypeMaskConvert instead.
        /// </summary>
        public DiskMgmtOperationStatus ConvertFs(ICallbackReport callbackReport, PartitionFsType fsType, UInt32 clusterSizeSectors = 0, String[] ExcludeList = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // CanConvertFs is checked before the target type's bit in FsTypeMaskConvert.
                if ((ActFlags & PartitionActFlags.CanConvertFs) == 0)
                {
                    m_logger.Error("Partition do not allow convert filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // The cases match those in Format; only the mask tested differs.
                switch (fsType)
                {
                    case PartitionFsType.Fat16:
                        if ((FsTypeMaskConvert & PartitionFsTypeMask.Fat16) == 0)
                        {
                            m_logger.Error("Format to Fat16 is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    case PartitionFsType.Fat32:
                        if ((FsTypeMaskConvert & PartitionFsTypeMask.Fat32) == 0)
                        {
                            m_logger.Error("Format to Fat32 is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    case PartitionFsType.Ntfs:
                        if ((FsTypeMaskConvert & PartitionFsTypeMask.Ntfs) == 0)
                        {
                            m_logger.Error("Format to Ntfs is not enabled for selected partition");
                            return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                        }
                        break;
                    // Filesystem types other than the three listed cases are refused regardless of
                    // FsTypeMaskConvert.
                    default:
                        m_logger.Error(String.Format("Format to {0} is not enabled for selected partition", fsType));
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will convert filesystem partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // clusterSizeSectors and ExcludeList, which may be null, are passed through
                // without checks.
                status = m_hdmApi.PartitionConvertFs(DiskNumber, PartitionNumber, fsType, clusterSizeSectors, ExcludeList);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue convert filesystem partition {0}", status));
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
        /// Merges through the engine. Both DirectoryName and ExcludeList default to null and are
        /// forwarded as given.
        /// </summary>
        public DiskMgmtOperationStatus MergeFs(ICallbackReport callbackReport, String DirectoryName = null, String[] ExcludeList = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Only CanMergeFs is checked, so no argument is validated before the engine call.
                if ((ActFlags & PartitionActFlags.CanMergeFs) == 0)
                {
                    m_logger.Error("Partition do not allow merge filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will merge partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // The engine receives only this partition's numbers plus the directory name and
                // exclude list.
                status = m_hdmApi.PartitionMergeFs(DiskNumber, PartitionNumber, DirectoryName, ExcludeList);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue merge filesystem partition {0}", status));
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
        /// Splits the partition's filesystem. parentSizeBytes goes to the engine unchecked, and an
        /// invalid or missing childLetter is replaced with the next free drive letter.
        /// </summary>
        public DiskMgmtOperationStatus SplitFs(ICallbackReport callbackReport, UInt64 parentSizeBytes, Char childLetter = '\0', String ChildLabel = null, String[] ExcludeList = null, String[] SpFilesList = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // && binds tighter than ||, so a letter is replaced when it is '\0' or lies
                // outside both A–Z and a–z. For example, '5' is replaced, while 'q' and 'Q' are
                // kept as given, with no case conversion.
                if (childLetter == '\0' || ('A' > childLetter || childLetter > 'Z') && ('a' > childLetter || childLetter > 'z'))
                {
                    // If no letter is free, only a warning is logged and the split continues with
                    // '\0' as the child letter. This differs from MountLetter, which fails in the
                    // same case.
                    childLetter = m_hdmApi.GetNextAvailableDriveLetter();
                    if (childLetter == '\0')
                    {
                        m_logger.Warn("No available letters for partition");
                    }
                }

                // The letter lookup above runs before this capability check, so
                // GetNextAvailableDriveLetter can be called even when the split is then refused.
                if ((ActFlags & PartitionActFlags.CanSplitFs) == 0)
                {
                    m_logger.Error("Partition do not allow split filesystem");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will split partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // ChildLabel, ExcludeList and SpFilesList may be null and are forwarded unchanged.
                status = m_hdmApi.PartitionSplitFs(DiskNumber, PartitionNumber, parentSizeBytes, childLetter, ChildLabel, ExcludeList, SpFilesList);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue split filesystem partition {0}", status));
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
        /// Checks or repairs the filesystem. bFixErrors decides both which capability flag is
        /// needed and which log text is written.
        /// </summary>
        public DiskMgmtOperationStatus FixFs(ICallbackReport callbackReport, Boolean bFixErrors = false, Boolean bCheckForBads = false)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // With bFixErrors true, only CanFixFs is required; with it false, only CanCheckFs
                // is required. A partition that allows checking but not fixing therefore fails
                // only when a fix is requested.
                if (bFixErrors)
                {
                    if ((ActFlags & PartitionActFlags.CanFixFs) == 0)
                    {
                        m_logger.Error("Partition do not allow fix filesystem");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }
                else
                {
                    if ((ActFlags & PartitionActFlags.CanCheckFs) == 0)
                    {
                        m_logger.Error("Partition do not allow check filesystem");
                        return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                    }
                }

                // The log message repeats the same branch so the log distinguishes a fix from a
                // check.
                if (bFixErrors)
                {
                    m_logger.Info(String.Format("Will fix filesystem partition on {0}:{1}", DiskNumber, PartitionNumber));
                }
                else
                {
                    m_logger.Info(String.Format("Will check filesystem partition on {0}:{1}", DiskNumber, PartitionNumber));
                }

                m_hdmApi.SetCallbacks(callbackReport);

                // bCheckForBads is forwarded without any capability check of its own.
                status = m_hdmApi.PartitionFixFs(DiskNumber, PartitionNumber, bFixErrors, bCheckForBads);
                if (0 != status)
                {
                    // The error text follows bFixErrors, but the returned status comes from
                    // ErrorFromStatus in both cases.
                    if (bFixErrors)
                    {
                        m_logger.Error(String.Format("Can'not queue fix filesystem partition {0}", status));
                    }
                    else
                    {
                        m_logger.Error(String.Format("Can'not queue check filesystem partition {0}", status));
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
        /// Changes the active and hidden flags. Each argument that is SetFlagType.Unchanged skips
        /// its capability check.
        /// </summary>
        public DiskMgmtOperationStatus SetFlags(ICallbackReport callbackReport, SetFlagType setActive = SetFlagType.Unchanged, SetFlagType setHidden = SetFlagType.Unchanged)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Only a requested change of the active flag needs CanSetActive.
                if (setActive != SetFlagType.Unchanged && (ActFlags & PartitionActFlags.CanSetActive) == 0)
                {
                    m_logger.Error("Partition do not allow change active flag");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                // Likewise, only a requested change of the hidden flag needs CanHide. With both
                // arguments Unchanged, neither flag is checked and the engine is still called.
                if (setHidden != SetFlagType.Unchanged && (ActFlags & PartitionActFlags.CanHide) == 0)
                {
                    m_logger.Error("Partition do not allow change hidden flag");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will change flags partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // Both SetFlagType values go to the engine in one call, including any Unchanged
                // value.
                status = m_hdmApi.PartitionSetFlags(DiskNumber, PartitionNumber, setActive, setHidden);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue set flags partition {0}", status));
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
        /// Finds partitions this one depends on and returns the matching Partition objects from the
        /// disk's current blocks. dependPartitions is null on every failure and also when there are
        /// no dependents, so callers must test for null even after a success status.
        /// </summary>
        public DiskMgmtOperationStatus GetDependOnPartitions(out List<IDiskBlock> dependPartitions)
        {
            try
            {
                // This method registers no callback and calls no UpdateConfiguration; it only
                // reads engine data and updates objects in memory.
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    dependPartitions = null;
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    dependPartitions = null;
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                DiskInfoExtracted[] extrInfo;

                m_logger.Info("Will get disks information");

                // The engine fills extrInfo with disk entries, each carrying a list of partition
                // entries.
                UInt32 status = m_hdmApi.PartitionGetDependOnPartitions(DiskNumber, PartitionNumber, out extrInfo);
                if (status != 0)
                {
                    m_logger.Error(String.Format("Hdmengine can'not get windows dependent partitions info | status : {0}", status));
                    dependPartitions = null;
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                // An empty result is reported as SERR_SUCCESS with a null list rather than an
                // empty one.
                if (extrInfo.Length == 0)
                {
                    dependPartitions = null;

                    m_logger.Info("No dependent partitions");

                    return DiskMgmtOperationStatus.SERR_SUCCESS;
                }

                // The list is created only once there is at least one disk entry to scan, but it
                // can still come back empty if no entry matches a block.
                dependPartitions = new List<IDiskBlock>();

                m_logger.Info("Will get dependent partitions from last snapshot");

                // The matches are made against the blocks of m_disk, so a partition reported by
                // the engine is only added when a block with the same numbers exists there.
                List<IDiskBlock> blocks = m_disk.GetAllBlocks();

                foreach (DiskInfoExtracted ifo in extrInfo)
                {
                    // For each disk entry, the loop stops at its first partition that matches a
                    // block. For example, if an entry lists partitions 1 and 2 and both exist as
                    // blocks, only partition 1 is added and stamped.
                    foreach (PartitionInfoExtracted partInfo in ifo.partitions)
                    {
                        Boolean hasFound = false;

                        // FindAll keeps only Partition blocks, so the typed foreach does not meet
                        // other DiskBlock kinds.
                        foreach (Partition partition in blocks.FindAll(b => b is Partition))
                        {
                            // Blocks are matched by the pair of disk number and partition number,
                            // not by object identity.
                            if (partition.DiskNumber == partInfo.DiskNumber && partition.PartitionNumber == partInfo.PartitionNumber)
                            {
                                // Writes the override field on the matched object, so its
                                // DependenceType property returns this value from now on, until
                                // something sets it back to Unknown.
                                partition.dependenceType = partInfo.DependenceType;
                                dependPartitions.Add(partition);
                                hasFound = true;
                                break;
                            }
                        }

                        if (hasFound) break; // by task (only one block from one snapshot can be changed)
                    }
                }

                // status is zero at this point, so the result is whatever ErrorFromStatus gives
                // for zero.
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                // Releases the engine on every path, including the early returns that set
                // dependPartitions to null.
                m_SvcSync.ReleaseEngine();
            }
        }
        /// <summary>
        /// Sets the volume label. str is forwarded as given, without a null or length check here.
        /// </summary>
        public DiskMgmtOperationStatus SetLabel(ICallbackReport callbackReport, String str)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Only the CanSetLabel capability is checked before the engine call.
                if ((ActFlags & PartitionActFlags.CanSetLabel) == 0)
                {
                    m_logger.Error("Partition do not allow set label");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will set label partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // The label text goes to the engine unchanged, so any limits on it are applied
                // there.
                status = m_hdmApi.PartitionSetLabel(DiskNumber, PartitionNumber, str);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue set label partition {0}", status));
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
        /// Sets the MBR type byte. Zero is rejected as SERR_BADPARAM before the engine is
        /// requested.
        /// </summary>
        public DiskMgmtOperationStatus SetMbrType(ICallbackReport callbackReport, Byte mbrId)
        {
            try
            {
                // This check happens before TryAqquireEngine, so a zero id fails without waiting
                // on the engine.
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

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // SetMbrType and SetGptType share the CanSetType capability flag.
                if ((ActFlags & PartitionActFlags.CanSetType) == 0)
                {
                    m_logger.Error("Partition do not allow set mbr Id");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will set MBR Id partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // mbrId is forwarded as a raw byte; any nonzero value passes this method's own
                // checks.
                status = m_hdmApi.PartitionSetMbrType(DiskNumber, PartitionNumber, mbrId);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue set mbr Id partition {0}", status));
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
        /// Sets the GPT type GUID. Guid.Empty, which is also what default(Guid) gives, is rejected
        /// as SERR_BADPARAM before the engine is requested.
        /// </summary>
        public DiskMgmtOperationStatus SetGptType(ICallbackReport callbackReport, Guid gptType)
        {
            try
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

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Uses the same CanSetType flag as SetMbrType. The partition's current layout from
                // GetLayoutType is not consulted.
                if ((ActFlags & PartitionActFlags.CanSetType) == 0)
                {
                    m_logger.Error("Partition do not allow set GPT type");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will set GPT type partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // The type GUID goes to the engine unchanged once it is known not to be empty.
                status = m_hdmApi.PartitionSetGptType(DiskNumber, PartitionNumber, gptType);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue set GPT type partition {0}", status));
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
        /// Changes the read-only state through PartSetReadonlyAttribute, gated by CanSetReadonly.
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

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The capability check does not depend on which direction of change is requested.
                if ((ActFlags & PartitionActFlags.CanSetReadonly) == 0)
                {
                    m_logger.Error("Partition do not allow change readonly");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Only ReadOnly and ReadWrite produce an info log. Any other ChangeReadonlyType
                // value is logged with nothing but is still passed to the engine.
                if (type == ChangeReadonlyType.ReadOnly)
                {
                    m_logger.Info(String.Format("Will set partition on {0}:{1} readonly", DiskNumber, PartitionNumber));
                }
                else if (type == ChangeReadonlyType.ReadWrite)
                {
                    m_logger.Info(String.Format("Will set partition on {0}:{1} readwrite", DiskNumber, PartitionNumber));
                }

                m_hdmApi.SetCallbacks(callbackReport);

                // Unlike the other operations, this uses PartSetReadonlyAttribute, and the same
                // engine call serves both directions.
                status = m_hdmApi.PartSetReadonlyAttribute(DiskNumber, PartitionNumber, type);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue set partition readonly {0}", status));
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
        /// Assigns a drive letter. A missing or non-alphabetic Letter is replaced with the next
        /// free one, and the call fails if none is free.
        /// </summary>
        public DiskMgmtOperationStatus MountLetter(ICallbackReport callbackReport, Char Letter = '\0', Boolean bForce = false)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Mounting to a letter needs CanMount; mounting to a path needs CanMountDir
                // instead.
                if ((ActFlags & PartitionActFlags.CanMount) == 0)
                {
                    m_logger.Error("Partition do not allow mount");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // This is the same letter test as in SplitFs. For example, '\0' or '#' triggers
                // the lookup, while 'e' is used as given.
                if (Letter == '\0' || ('A' > Letter || Letter > 'Z') && ('a' > Letter || Letter > 'z'))
                {
                    Letter = m_hdmApi.GetNextAvailableDriveLetter();
                    // With no free letter, the call returns SERR_BADPARAM, even though the caller
                    // may have passed no letter at all.
                    if (Letter == '\0')
                    {
                        m_logger.Error("No available letters for partition");
                        return DiskMgmtOperationStatus.SERR_BADPARAM;
                    }
                }

                m_logger.Info(String.Format("Will mount partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // bForce is forwarded unchanged; this class does not interpret it.
                status = m_hdmApi.PartitionMountLetter(DiskNumber, PartitionNumber, Letter, bForce);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue mount partition {0}", status));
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
        /// Mounts to or unmounts from a directory path. Because bUmount defaults to true, a call
        /// with default arguments unmounts.
        /// </summary>
        public DiskMgmtOperationStatus MountToPath(ICallbackReport callbackReport, String path = null, Boolean bUmount = true)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // The same CanMountDir flag covers both mounting and unmounting.
                if ((ActFlags & PartitionActFlags.CanMountDir) == 0)
                {
                    m_logger.Error("Partition do not allow mount");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // Only the log text and the error text depend on bUmount; the same engine call
                // handles both cases.
                if (bUmount)
                {
                    m_logger.Info(String.Format("Will unmount partition on {0}:{1}", DiskNumber, PartitionNumber));
                }
                else
                {
                    m_logger.Info(String.Format("Will mount partition to path on {0}:{1}", DiskNumber, PartitionNumber));
                }

                m_hdmApi.SetCallbacks(callbackReport);

                // path, null by default, is forwarded even when unmounting, and it is not checked
                // here in either case.
                status = m_hdmApi.PartitionMountPath(DiskNumber, PartitionNumber, path, bUmount);
                if (0 != status)
                {
                    if (bUmount)
                    {
                        m_logger.Error(String.Format("Can'not queue unmount partition from path {0}", status));
                    }
                    else
                    {
                        m_logger.Error(String.Format("Can'not queue mount partition to path {0}", status));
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
        /// Wipes the partition or only its free space, depending on bWipeFree. wipeMask, passCount,
        /// verifyPercent, reportID and customAlgorithmName go to the engine without range checks in
        /// this method.
        /// </summary>
        public DiskMgmtOperationStatus Wipe(ICallbackReport callbackReport, Boolean bWipeFree = false, Byte wipeMask = 0, Byte passCount = 1, Byte verifyPercent = 0, Guid reportID = default(Guid), String customAlgorithmName = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // Exactly one of these two checks applies. A full wipe needs CanWipe, and a
                // free-space wipe needs CanWipeFree.
                if (!bWipeFree && (ActFlags & PartitionActFlags.CanWipe) == 0)
                {
                    m_logger.Error("Partition do not allow wipe");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // A partition with CanWipe but not CanWipeFree can be fully wiped but cannot have
                // only its free space wiped.
                if (bWipeFree && (ActFlags & PartitionActFlags.CanWipeFree) == 0)
                {
                    m_logger.Error("Partition do not allow wipe free");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will wipe partition {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // reportID defaults to Guid.Empty and passCount to 1; both defaults are forwarded
                // as they are.
                status = m_hdmApi.PartitionWipe(DiskNumber, PartitionNumber, bWipeFree, wipeMask, passCount, verifyPercent, reportID, customAlgorithmName);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue wipe partition {0}", status));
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
        /// Same shape as Wipe but chooses a WipeExMethod, USDoD by default, instead of a mask and
        /// pass count, and is gated by separate capability flags.
        /// </summary>
        public DiskMgmtOperationStatus WipeEx(ICallbackReport callbackReport, Boolean bWipeFree = false, WipeExMethod wipeMethod = WipeExMethod.USDoD, Byte verifyPercent = 0, Guid reportId = default(Guid), String customAlgorithmName = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                UInt32 status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                // A full wipe uses CanWipeEx and a free-space wipe uses CanWipeFreeEx, independent
                // of the flags Wipe checks.
                if (!bWipeFree && (ActFlags & PartitionActFlags.CanWipeEx) == 0)
                {
                    m_logger.Error("Partition do not allow wipe ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                // A partition can therefore allow Wipe but refuse WipeEx, or the reverse.
                if (bWipeFree && (ActFlags & PartitionActFlags.CanWipeFreeEx) == 0)
                {
                    m_logger.Error("Partition do not allow wipe free ex");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will wipeEx partition {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                // wipeMethod, verifyPercent, reportId and customAlgorithmName are forwarded
                // unchanged.
                status = m_hdmApi.PartitionWipeEx(DiskNumber, PartitionNumber, bWipeFree, wipeMethod, verifyPercent, reportId, customAlgorithmName);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue wipeEx partition {0}", status));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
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
