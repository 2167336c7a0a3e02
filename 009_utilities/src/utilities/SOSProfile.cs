using System;
using System.Collections.Generic;

namespace utilities
{
    /// <summary>
    /// Holds the partition type GUIDs, labels and volume-relative paths used to recognise the
    /// recovery layout.
    /// </summary>
    public static class SOSProfile
    {
        /// <summary>
        /// Partition GUID in GPT table of recovery media inside laptop
        /// </summary>
        public static readonly Guid PARTITION_BASIC_DATA_GUID = new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");

        /// <summary>
        /// Partition GUID in GPT table of recovery media inside laptop
        /// </summary>
        public static readonly Guid PARTITION_SYSTEM_GUID = new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");

        /// <summary>
        /// Partition GUID in GPT table of recovery media inside laptop
        /// </summary>
        public static readonly Guid PARTITION_MSFT_RECOVERY_GUID = new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");

        /// <summary>
        /// OEM ID set
        /// </summary>
        public static readonly Guid TORRITIX_SUPPORT_OEM_GUID = new Guid("79FF1BC4-300C-4CEA-9781-9C6F07B8F382");

        /// <summary>
        /// Partition GUID set
        /// </summary>
        public static readonly Guid TORRITIX_SUPPORT_RECOVERY_GUID = PARTITION_MSFT_RECOVERY_GUID;

        /// <summary>
        /// For a basic data partition, this value indicates to Windows that the volume should not automatically be assigned a drive letter on a machine startup.
        /// </summary>
        public const ulong GPT_BASIC_DATA_ATTRIBUTE_NO_DRIVE_LETTER = 0x8000000000000000;

        /// <summary>
        /// Windows should not interpret this partition or attempt to mount the file system because it is for the underlying platform's use only.
        /// </summary>
        public const ulong GPT_ATTRIBUTE_PLATFORM_REQUIRED = 0x0000000000000001;

        /// <summary>
        /// Applying the factory GPT attributes
        /// </summary>
        public const ulong FACTORY_GPT_ATTR = GPT_BASIC_DATA_ATTRIBUTE_NO_DRIVE_LETTER | GPT_ATTRIBUTE_PLATFORM_REQUIRED;

        /// <summary>
        /// SOSWIM_LABEL below holds the same string.
        /// </summary>
        public const string TORRITIX_SUPPORT_LABEL = "DELLSUPPORT";
        public const string ESP_LABEL = "ESP";
        public const string IMAGE_LABEL = "Image";
        public const string WINRE_LABEL = "WINRETOOLS";
        public const string WINRE2_LABEL = "Windows RE Tools";
        public const string MAINOS_LABEL = "MainOS";
        
        public const string SOSWIM_LABEL = "DELLSUPPORT";
        public const string WINREWIM_LABEL = "WINREWIM";

        public const string WINDOWS_LABEL = "OS";
        /// <summary>
        /// Basic Data Partition name for GPT partition table
        /// </summary>
        public const string BASIC_DATA_NAME = "Basic data partition";

        /// <summary>
        /// ESP name for GPT partition table
        /// </summary>
        public const string ESP_NAME = "EFI system partition";

        /// <summary>
        /// Files that form and mark the OS RE WinPE root directory
        /// </summary>
        public const string TORRITIX_SUPPORT_KEY_FILE_SOS = @"sources\sos.wim";
        /// <summary>
        /// These paths are relative to a volume root and use backslashes.
        /// </summary>
        public const string TORRITIX_SUPPORT_KEY_FILE_BOOT = @"sources\boot.sdi";
        public const string WRE_KEY_FILE_WINRE = @"recovery\windowsre\winre.wim";
        public const string WRE_KEY_FILE_BOOT = @"recovery\windowsre\boot.sdi";

        public const string RECOVERY_VERSION_DIR = @"Recovery\OEM\Logs\Versions.ini";
        public const string RECOVERY_VERSION_GENERAL_SECTION = "General";

        public const string RECOVERY_VERSION_OSBUILD_KEY = "OS Build";
        public const string IMG_KEY_FILE_DELLSUPPORT = @"Image\DELLSUPPORT.wim";
        public const string IMG_KEY_FILE_WINRE = @"Image\winre.wim";
        public const string IMG_KEY_FILE_OS = @"Image\install.wim";
        public const string IMG_KEY_FILE_SPLT_OS = @"Image\install.swm";
        public const string IMG_KEY_FILE_VERSION = @"Image\Versions.ini";

        /// <summary>
        /// {0} is filled with the platform ID once, when init runs, so cld_crit_paths keeps that
        /// value.
        /// </summary>
        public const string CLD_KEY_FILE_MANIFEST = @"osri\manifest\osri_manifest-{0}.xml";
        public const string CLD_KEY_DIRECTORY = @"osri\os\";


        /// <summary>
        /// Profile for WinPE RE
        /// </summary>
        public static Dictionary<SOSBASE, List<String>> dellsupport_crit_paths = new Dictionary<SOSBASE, List<String>>();
        public static List<String> esp_crit_paths = new List<string>();
        public static List<String> wre_crit_paths = new List<string>();

        public static List<String> img_crit_paths = new List<String>();
        public static List<String> img_altr_paths = new List<String>();
        public static List<String> cld_crit_paths = new List<String>();

        /// <summary>
        /// UNKNOWN has no entry in dellsupport_crit_paths, so indexing the dictionary with it
        /// throws KeyNotFoundException.
        /// </summary>
        public enum SOSBASE
        {
            UBUNTU,
            WINPE,
            UNKNOWN
        }

        /// <summary>
        /// Each check list holds only the boot.sdi of its own layout.
        /// </summary>
        public static List<String> wre_wim_check_paths = new List<string>();
        public static List<String> dsp_wim_check_paths = new List<string>();

        /// <summary>
        /// Fills every path list before any member of the class is first used.
        /// </summary>
        static SOSProfile()
        {
            init();
        }



        /// <summary>
        /// Calling init again replaces the two dictionary entries but appends duplicate entries to
        /// every list.
        /// </summary>
        public static void init()
        {
            // segregated per TORRITIX SOS partition base
            var baseTemp = new List<String>() { @"boot\grub\grub.cfg", "vmlinuz", "MD5SUMS", };
            dellsupport_crit_paths[SOSBASE.UBUNTU] = baseTemp;

            var baseTemp1 = new List<String>() { TORRITIX_SUPPORT_KEY_FILE_SOS, TORRITIX_SUPPORT_KEY_FILE_BOOT };
            dellsupport_crit_paths[SOSBASE.WINPE] = baseTemp1;

            esp_crit_paths.Add(@"EFI\Boot\bootx64.efi");
            esp_crit_paths.Add(@"EFI\Microsoft\Boot\bootmgr.efi");
            esp_crit_paths.Add(@"EFI\Microsoft\Boot\BCD");

            wre_crit_paths.Add(WRE_KEY_FILE_WINRE);
            wre_crit_paths.Add(WRE_KEY_FILE_BOOT);

            img_crit_paths.Add(IMG_KEY_FILE_DELLSUPPORT);
            img_crit_paths.Add(IMG_KEY_FILE_SPLT_OS);
            // Both image sets require DELLSUPPORT.wim. The critical set expects a split
            // install.swm and this alternate set a single install.wim.
            img_altr_paths.Add(IMG_KEY_FILE_DELLSUPPORT);
            img_altr_paths.Add(IMG_KEY_FILE_OS);

            cld_crit_paths.Add(String.Format(CLD_KEY_FILE_MANIFEST, SMbios_utils.getPlatformID()));

            wre_wim_check_paths.Add(WRE_KEY_FILE_BOOT);
            dsp_wim_check_paths.Add(TORRITIX_SUPPORT_KEY_FILE_BOOT);
        }
    }
}
