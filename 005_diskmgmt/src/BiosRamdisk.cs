using System.Security.Principal;

namespace diskmgmt
{
    public class VHDUtils
    {
        public VHDUtils ()
        {
        }
    }

    public class VirtualHardDisk
    {
        // Special VHD name used for mounting a RamDisk volume
        public const string BIOSRamdiskDeviceName = @"\device\SOSRamDisk";

        /// <summary>
        /// Explicit values start at 2, so default(VirtualHardDiskType) is zero and names no member.
        /// </summary>
        public enum VirtualHardDiskType
        {
            Fixed = 2,
            Dynamic = 3,
            Differencing = 4
        }
    }
}
