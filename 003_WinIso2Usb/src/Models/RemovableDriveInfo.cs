using System.Globalization;
using WinIso2Usb.Constants;

namespace WinIso2Usb.Models
{
    /// <summary>A removable drive that a recovery image can be written to (USBDrivePageViewModel.DetectRemovableDrives).</summary>
    public class RemovableDriveInfo
    {
        private const float GB = 1024f * 1024f * 1024f;

        /// <param name="letter">drive letter, e.g. "E:"</param>
        /// <param name="diskNumber">number of the physical disk (\\.\PHYSICALDRIVEn)</param>
        /// <param name="volumeSize">size of the volume in bytes</param>
        /// <param name="diskSize">size of the whole disk in bytes</param>
        public RemovableDriveInfo(string letter, string diskNumber, string volumeName, string model, ulong volumeSize, ulong diskSize, RemovableDriveType type)
        {
            Letter = letter;
            DiskNumber = diskNumber;
            VolumeName = volumeName;
            Model = model;
            DiskSize = diskSize / GB;
        }

        public string Letter { get; }

        public string DiskNumber { get; }

        public string VolumeName { get; }

        public string Model { get; }

        /// <summary>Disk size in GB.</summary>
        public float DiskSize { get; }

        /// <summary>e.g. "E: USB DISK (SanDisk Cruzer, 14.9 GB)".</summary>
        public string ToSimpleString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1} ({2}, {3:0.0} GB)", Letter, VolumeName, Model, DiskSize);
        }

        public override string ToString() => ToSimpleString();
    }
}
