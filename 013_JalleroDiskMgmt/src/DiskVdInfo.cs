/*
 * Packed interop record holding a virtual disk's vendor type, attribute bits and path bytes.
 */
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable]
    public struct DiskVdInfo
    {
        public VdVendorType VdVendor;
        public DiskVdAttributes Attributes;

        /// <summary>
        /// Always marshaled as exactly 1024 bytes, so the array has to be allocated at that length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] Path;
    }
}
