using System.IO;
using System.Linq;
using NativeWrapper;

namespace utilities
{
    /// <summary>The volumes of the machine and the bus their disk sits on.</summary>
    public static class Drive_Utilities
    {
        // STORAGE_BUS_TYPE values.
        private const int BusTypeUsb = 7;
        private const int BusTypeSd = 12;

        public static Volume[] findAllVolumes()
        {
            return DriveInfo.GetDrives().Select(d => new Volume(d.Name.TrimEnd('\\'))).ToArray();
        }

        public static bool IsUSBDriver(Volume volume)
        {
            return CommonNativeAPI.GetBusType(@"\\.\" + volume.logicalDrive) == BusTypeUsb;
        }

        public static bool IsSDDriver(Volume volume)
        {
            return CommonNativeAPI.GetBusType(@"\\.\" + volume.logicalDrive) == BusTypeSd;
        }
    }
}
