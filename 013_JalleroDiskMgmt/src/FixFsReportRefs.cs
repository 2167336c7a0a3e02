/*
 * ReFS version bytes, embedded inline as the last field of FixFsReport.
 */
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable]
    public struct FixFsReportRefs
    {
        public byte MajorVersion;
        public byte MinorVersion;
    }
}
