/*
 * Collects one disk's partition layout into a shared static OSRIDiskLayout for telemetry.
 * RecordDiskLayout classifies each partition by its GPT type GUID and label, records the offsets
 * and sizes of the recognised ones and totals the rest as unknown. GetDiskLayoutInformation hands
 * back the last recorded layout, or null if RecordDiskLayout has not run yet.
 */
using System;
using System.Collections.Generic;
using utilities;
using log = LogWrapper;
using diskmgmt;
using UnattendUtils;
using SoltaDor;
using Microsoft.WMI.Storage;


namespace OSRIUtils
{
    /// <summary>
    /// Reads disk layout info for Telemetry.
    /// </summary>
    public class OSRIDiskLayoutReader
    {
        private const string ESP_PARTITION_GUID = "C12A7328-F81F-11D2-BA4B-00A0C93EC93B";

        /// <summary>
        /// Shared by the DSP, IMAGE and WINRETOOLS partitions, which are told apart by their
        /// labels.
        /// </summary>
        private const string DSP_PARTITION_GUID = "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC";

        private const string BASIC_DATA_PARTITION_GUID = "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7";

        private const string MSR_PARTITION_GUID = "E3C9E316-0B5C-4DB8-817D-F92DF00215AE";

        /// <summary>
        /// Replaced on every RecordDiskLayout call, so it holds only the most recently recorded
        /// disk.
        /// </summary>
        private static OSRIDiskLayout s_diskLayout = null;

        public static void RecordDiskLayout(UInt32 diskNumber)
        {
            log.Logger.Info($"Start collecting disk layout info on disk {diskNumber} for telemetry.");
            UInt64 diskSize = diskmgmt.DiskUtils.GetDiskTotalSizeInBytes(diskNumber);
            UInt64 diskFreeSpace = DiskUtils.GetDiskFreeSizeInBytes(diskNumber);
            s_diskLayout = new OSRIDiskLayout();
            // Sum of the sizes of the recognised partitions; MSR is matched but not added, so its
            // size ends up in UnknownPartitionsSize.
            Int64 csSize = 0;
            Int32 unknownPartitions = 0;

            List<diskmgmt.Partition> pList = PartitionUtils.GetPartitionsOnDisk((int)diskNumber);
            // The ESP is matched by GUID alone and checked first; if a disk has two partitions of
            // the same kind, the later one overwrites the earlier values.
            for (int i = 0; i < pList.Count; i++)
            {
                if (Utils.CompareGuids(pList[i].GPTGUID, ESP_PARTITION_GUID))
                {
                    s_diskLayout.ESPOrSysOffset = pList[i].Offset;
                    s_diskLayout.ESPOrSysSize = pList[i].Size;
                    csSize += pList[i].Size;
                }
                else if ((pList[i].Label.Equals(ReservedPartitionNames.DSP, StringComparison.OrdinalIgnoreCase))
                    && (Utils.CompareGuids(pList[i].GPTGUID, DSP_PARTITION_GUID)))
                {
                    s_diskLayout.DSPOffset = pList[i].Offset;
                    s_diskLayout.DSPSize = pList[i].Size;
                    s_diskLayout.DSPFreeSpace = pList[i].Freespace;
                    csSize += pList[i].Size;
                }
                else if ((pList[i].Label.Equals(ReservedPartitionNames.IMAGE, StringComparison.OrdinalIgnoreCase))
                    && (Utils.CompareGuids(pList[i].GPTGUID, DSP_PARTITION_GUID)))
                {
                    s_diskLayout.ImageOffset = pList[i].Offset;
                    s_diskLayout.ImageSize = pList[i].Size;
                    s_diskLayout.ImageFreeSpace = pList[i].Freespace;
                    csSize += pList[i].Size;
                }
                else if ((pList[i].Label.Equals(ReservedPartitionNames.WINRETOOLS, StringComparison.OrdinalIgnoreCase))
                    && (Utils.CompareGuids(pList[i].GPTGUID, DSP_PARTITION_GUID)))
                {
                    s_diskLayout.WINREOffset = pList[i].Offset;
                    s_diskLayout.WINRESize = pList[i].Size;
                    csSize += pList[i].Size;
                }
                else if ((pList[i].Label.Equals(ReservedPartitionNames.OS, StringComparison.OrdinalIgnoreCase))
                    && (Utils.CompareGuids(pList[i].GPTGUID, BASIC_DATA_PARTITION_GUID)))
                {
                    s_diskLayout.OSOffset = pList[i].Offset;
                    s_diskLayout.OSSize = pList[i].Size;
                    csSize += pList[i].Size;
                }
                else if ((pList[i].Label.Equals(ReservedPartitionNames.MSR, StringComparison.OrdinalIgnoreCase))
                    && (Utils.CompareGuids(pList[i].GPTGUID, MSR_PARTITION_GUID)))
                {
                    //MSR is not reported.
                }
                else
                {
                    unknownPartitions++;
                }
            }

            s_diskLayout.UnallocatedSpace = (Int64)diskFreeSpace;
            s_diskLayout.UnknownPartitions = unknownPartitions;
            // Whatever is neither free nor recognised. For example, a 500 GiB disk with 100 GiB
            // free and 380 GiB recognised gives 20 GiB, and this includes any MSR.
            s_diskLayout.UnknownPartitionsSize = (Int64)diskSize - (Int64)diskFreeSpace - csSize;
        }

        public static OSRIDiskLayout GetDiskLayoutInformation()
        {
            log.Logger.Info("Return disk layout info for telemetry.");
            // Null until RecordDiskLayout has been called.
            return s_diskLayout;
        }
    }

    
}
