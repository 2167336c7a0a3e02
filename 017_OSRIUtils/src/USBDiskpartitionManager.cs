/*
 * Declares the shared vocabulary for USB disk partitioning and OS recovery image work, with no
 * logic of its own. It provides a handler delegate that carries OSRIPartitioningEventArgs, and
 * enums for partitioning status, step names, failure codes, download groups and partition schemas.
 * It also holds grouped constants: progress values, partition type and kind names, file system and
 * size unit strings, an installer path, and byte sizes.
 */
using System;
using System.Management;
using utilities;
using Newtonsoft.Json;

namespace OSRIUtils
{
    /// <summary>
    /// Delegate for changing the progress value
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void OSRIPartitioningEventHandler(object sender, OSRIPartitioningEventArgs e);

    /// <summary>
    /// Partition status for following processing
    /// </summary>
    public enum OSRIPartitioningStatus
    {
        /// <summary>
        /// Members are in alphabetical order, so their underlying values 0 to 4 do not follow the
        /// processing order used by PartitionRecreatingProgress.
        /// </summary>
        Creating,
        Deleting,
        Downloading,
        Praparing,
        Translating
    }

    /// <summary>
    /// Progress values rise by 5 from 7 to 27 in the order preparing, downloading, translating,
    /// deleting, creating, so a status cannot be turned into its progress value by casting.
    /// </summary>
    public struct PartitionRecreatingProgress
    {
        public const int PREPARING = 7;
        public const int DOWNLOADING = 12;
        public const int TRANSLATING = 17;
        public const int DELETING = 22;
        public const int CREATING = 27;
    }

    /// <summary>
    /// Disk data type by model, ex: Windows 10, other, ...
    /// </summary>
    public enum OSRIDiskDataType
    {

        Other,
        Windows10
    }

    /// <summary>
    /// Members are grouped by prefix: format disk, apply OS image, inject drivers and create SOS.
    /// Their values are implicit, so inserting a member shifts the number of every later one.
    /// </summary>
    public enum CloudOSRIStepNames
    {
        FORMAT_DISK_BACKUP_ESP_BIOS,
        FORMAT_DISK_PAREPARING,
        FORMAT_DISK_TRANSLATING,
        FORMAT_DISK_DELETING,
        FORMAT_DISK_CREATING,
        FORMAT_DISK_COPY_OSRI,
        FORMAT_DISK_FORMAT_OS,
        APPLY_OS_IMAGE_WORKING,
        APPLY_OS_IMAGE_SETUPUI,
        INJECTDRIVERS_CREATE_PATH,
        INJECTDRIVERS_EXTRACT_PKG,
        INJECTDRIVERS_INJECT_TO_IMAGE,
        CREATE_SOS_GEN_BCD,
        CREATE_SOS_CREATE_ENTRY,
        CREATE_SOS_PREPARE_AUDIT,
        CREATE_SOS_BUILD_WINRE,
        CREATE_SOS_COPY_WIM,
        CREATE_SOS_MOUNT_WIM,
        CREATE_SOS_DEL_APP_FOLDER,
        CREATE_SOS_UNMOUNT_WIM,
        CREATE_SOS_COMPRESS_WIM,
        CREATE_SOS_MOVE_WIM,
        CREATE_SOS_COPY_LOG,
        CREATE_SOS_CREATE_SOS_BOOT_ENTRY,
        CREATE_SOS_COPY_CONTENT_TO_IMAGE
    }

    /// <summary>
    /// No_Error is the first member, so an unassigned value of this type reads as No_Error.
    /// </summary>
    public enum USB_FAIL_NTFS
    {
        /// <summary>
        /// no error
        /// </summary>
        No_Error,
        /// <summary>
        /// Unallocated Size not enough
        /// </summary>
        No_UnallocatedSize,
        /// <summary>
        /// Create partition fail
        /// </summary>
        Create_Partition_Fail,
        /// <summary>
        /// Format volume fail
        /// </summary>
        Format_Volume_Fail,
        /// <summary>
        /// Shrink Partition fail
        /// </summary>
        Shrink_Partition_Fail,
        /// <summary>
        /// Size not supported
        /// </summary>
        Size_Not_Supported,
        /// <summary>
        /// other error
        /// </summary>
        Others
    }

    public struct PartitionTypeNames
    {
        public const string SYSTEM = "SYSTEM";
        public const string RESERVED = "RESERVED";
        public const string PRIMARY = "PRIMARY";
        public const string RECOVERY = "RECOVERY";
    }

    /// <summary>
    /// These strings match the names of SchemaKind members in upper case. SchemaKind also has a
    /// None member at 0, so Calculate is 1 there.
    /// </summary>
    public struct PartitionKindNames
    {
        public const string EXPAND = "EXPAND";
        public const string CALCULATE = "CALCULATE";
        public const string SHRINK = "SHRINK";         
    }

    /// <summary>
    /// EX_FAT is the one constant whose value, "EXFAT", differs from its identifier.
    /// </summary>
    public struct FileSystemConst
    {
        public const string FAT = "FAT";
        public const string FAT32 = "FAT32";
        public const string NTFS = "NTFS";
        public const string EX_FAT = "EXFAT";
        public const string RAW = "RAW";
        public const string REFS = "REFS";
    }

    /// <summary>
    /// Each unit has a short and a long spelling, for example "M" and "MB" for megabytes, and "B"
    /// and "BYTE" for bytes.
    /// </summary>
    public struct SizeUnitConst
    {
        public const string SIZE_BYTE1 = "B";
        public const string SIZE_BYTE2 = "BYTE";
        public const string SIZE_KB1 = "K";
        public const string SIZE_KB2 = "KB";
        public const string SIZE_MB1 = "M";
        public const string SIZE_MB2 = "MB";
        public const string SIZE_GB1 = "G";
        public const string SIZE_GB2 = "GB";
        public const string SIZE_TB1 = "T";
        public const string SIZE_TB2 = "TB";
    }

    /// <summary>
    /// None is the first member (0) and Unknown is the last, with the download groups in between.
    /// </summary>
    public enum DownloadGroupType
    {
        None,
        os,
        drivers,
        apps,
        swbs,
        config,
        manifest,
        winre,
        Unknown
    }

    public enum SchemaKind
    {
        None,
        Calculate,
        Expand,
        Shrink
    }

    public enum SchemaMode
    {
        None,
        Normal,
        IRST
    }

    /// <summary>
    /// There is no None member, so the default value of this type is ESP.
    /// </summary>
    public enum SchemaPartitionType
    {
        ESP,
        MSR,
        OS,
        DATA,
        WINRETOOLS,
        Image,
        DELLSUPPORT
    }

    public enum SchemaCondition
    {
        None,
        WIN10S,
        APJ
    }

    public struct HelperInstallerConsts
    {
        /// <summary>
        /// The escaped backslashes give the relative path apps\bin\osri\HelperTool.msi.
        /// </summary>
        public const string HELPER_INSTALLER_USB_PATH = "apps\\bin\\osri\\HelperTool.msi";
    }

    /// <summary>
    /// Each constant is 1024 times the one before: 1024 × 1024 = 1,048,576. ONE_TB,
    /// 1,099,511,627,776, is past the int range, which is why these are long.
    /// </summary>
    public struct SizeValueConst
    {
        public const long ONE_KB = 1024;
        public const long ONE_MB = 1048576;
        public const long ONE_GB = 1073741824;
        public const long ONE_TB = 1099511627776;
    }
}
