/*
 * NTFS-specific part of FixFsReport, embedded inline in that struct.
 */
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable]
    public struct FixFsReportNtfs
    {
        public ulong UsedMftRecords;
        public ulong FilesWithEa;
        public ulong BadFiles;
        public byte MajorVersion;
        public byte MinorVersion;
        /// <summary>
        /// A bool field marshals by default as a 4-byte Win32 BOOL, so it takes four bytes even
        /// with Pack = 1.
        /// </summary>
        public bool bDirty;
    }
}
