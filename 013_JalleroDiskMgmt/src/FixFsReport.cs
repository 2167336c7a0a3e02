/*
 * Packed check report, passed by ref to ShowReportFixFsReportCallback. It holds an exit status and
 * file system type, then ulong counters, then NTFS and ReFS sub-structs embedded inline.
 */
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable]
    public struct FixFsReport
    {
        public FixFsExitStatusType ExitStatus;
        public PartitionFsType FsType;

        /// <summary>
        /// Capacity is TotalClusters × BytesPerCluster, for example 262144 × 4096 = 1,073,741,824
        /// bytes (1 GiB); free space is FreeClusters × BytesPerCluster in the same way.
        /// </summary>
        public ulong TotalClusters;
        public ulong FreeClusters;
        public ulong BytesPerCluster;

        public ulong TotalFiles;
        public ulong UserFiles;
        public ulong TotalDirs;

        public ulong BadClusters;
        public ulong FragmentsPerBad;

        public ulong BytesPerUserData;
        public ulong BytesPerDirs;
        public ulong BytesPerMetaFiles;
        public ulong BytesPerLogFile;

        public FixFsReportNtfs Ntfs;
        public FixFsReportRefs Refs;
    }
}
