using System;
using System.Collections.Generic;
using System.Management;

namespace Microsoft.WMI.Storage
{
    /// <summary>
    /// Wrapper of the Windows Storage WMI class MSFT_Volume (root\Microsoft\Windows\Storage), in the shape of the
    /// classes that mgmtclassgen generates; only the members that the suite calls.
    /// </summary>
    public class MSFT_Volume
    {
        private readonly ManagementObject PrivateLateBoundObject;

        public MSFT_Volume(ManagementPath path)
        {
            PrivateLateBoundObject = new ManagementObject(new ManagementScope(diskmgmt.PartitionUtils.StorageScope), path, null);
        }

        public char DriveLetter
        {
            get { return Convert.ToChar(PrivateLateBoundObject["DriveLetter"]); }
        }

        public ulong SizeRemaining
        {
            get { return Convert.ToUInt64(PrivateLateBoundObject["SizeRemaining"]); }
        }

        public string FileSystem
        {
            get { return Convert.ToString(PrivateLateBoundObject["FileSystem"]); }
        }
    }

    /// <summary>Wrapper of the association MSFT_PartitionToVolume: which volume each partition holds.</summary>
    public class MSFT_PartitionToVolume
    {
        private MSFT_PartitionToVolume(ManagementBaseObject association)
        {
            Partition = new ManagementPath(Convert.ToString(association["Partition"]));
            Volume = new ManagementPath(Convert.ToString(association["Volume"]));
        }

        public ManagementPath Partition { get; }

        public ManagementPath Volume { get; }

        public static PartitionToVolumeCollection GetInstances() =>
            StorageQuery.GetInstances<PartitionToVolumeCollection, MSFT_PartitionToVolume>("MSFT_PartitionToVolume", o => new MSFT_PartitionToVolume(o));

        public class PartitionToVolumeCollection : List<MSFT_PartitionToVolume>
        {
        }
    }

    /// <summary>Wrapper of the WMI class Win32_DiskDrive (root\cimv2).</summary>
    public class Win32_Diskdrive
    {
        private Win32_Diskdrive(ManagementObject theObject)
        {
            LateBoundObject = theObject;
        }

        public ManagementObject LateBoundObject { get; }

        /// <summary>The disk drives that the WQL condition selects.</summary>
        public static List<Win32_Diskdrive> GetInstances(string condition)
        {
            var instances = new List<Win32_Diskdrive>();
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_DiskDrive", condition)))
            {
                foreach (ManagementObject drive in searcher.Get())
                    instances.Add(new Win32_Diskdrive(drive));
            }
            return instances;
        }
    }
}
