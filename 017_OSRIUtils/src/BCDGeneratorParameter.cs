using System.Linq;

namespace OSRIUtils
{
    /// <summary>
    /// Plain settings holder with no checks of its own: every property is a public auto-property,
    /// so nothing here validates values, trims them or keeps the MBR and GPT example sets
    /// consistent with each other. Anything left unset keeps the language default: strings stay
    /// null, DisplayMessageType, NxPolicy and BootMenuPolicy stay 0, and WinPEMode stays false, so
    /// a 0 cannot be told apart from a value that was never assigned. The numeric properties take
    /// numbers even where their summaries show quoted text, so the documented "0x3" for NxPolicy is
    /// set as 3 and "1" for DisplayMessageType as 1. ESPDrivePath is only described as needed
    /// together with WinPEMode, yet the two can be set independently here.
    /// </summary>
    public class BCDGeneratorParameter
    {
        /// <summary>
        /// UID entry of the disk
        /// Example values:
        ///     “{75417eea-1c28-11ec-9d1e-0747eeb8b697}” 														
        /// </summary>
        public string Reguid { get; set; }

        /// <summary>
        /// Operating System Drive
        /// Example values:
        ///     “c:” 																				
        /// </summary>
        public string OSDrive { get; set; }

        /// <summary>
        /// DeviceType
        /// Example values:
        ///     “Disk Signature” (MBR)					「OS Partition EFI's CLSID」 (GPT)	
        ///     “GPT Partition Name” (MBR)				「Disk UID」 (GPT)																	
        ///     IF EXCALIBUR SET THIS V						            					
        /// </summary>
        public string ExcaliburDeviceOption { get; set; }

        /// <summary>
        /// Path to Windows Deployment Image Servicing and Management SDI/SDX
        /// Example values:
        ///     “\Boot\boot.amd64.sdx" (MBR) 					
        /// 	“\Boot\boot.sdi" (GPT)			
        ///		IF EXCALIBUR SET THIS V	(Reset Partition)
        /// </summary>
        public string SdiPath { get; set; }

        /// <summary>
        /// PartitionPath
        /// Example values:
        ///     “\Windows” (Both)		
        /// </summary>
        public string PartitionPath { get; set; }

        /// <summary>
        /// WinLoadPath
        /// Example values:
        ///     “\Windows\system32\boot\winload.exe” (MBR)	
        /// 	“\Windows\system32\boot\winload.efi” (GPT)														
        /// </summary>
        public string WinLoadPath { get; set; }

        /// <summary>
        /// Description
        /// Example values:
        /// “Windows 10 X64 (64) Bit
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// BootLoaderSettingsGroupId tells Windows to get settings for the boot from BCD
        /// “{default}”
        /// </summary>
        public string BootLoaderSettingsGroupId { get; set; }

        /// <summary>
        /// Language setting
        /// Example values:
        ///     “en-US”
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Status Message
        /// Example values:
        ///     “1” show status messages don't display boot menu
        /// 	“2” hide status messages display boot menu
        /// </summary>
        public uint DisplayMessageType { get; set; }

        /// <summary>
        /// WimPath
        /// Currently there is no plan to support this. Hence will be omited in OSRI
        /// </summary>
        public string WimPath { get; set; }

        /// <summary>
        /// Store Path
        /// Windows Boot Manager requires this to find the BCD store
        /// “\Boot\BCD” If the BCD resides at \Boot\BCD in the windows and the device loading source has this path
        /// </summary>
        public string StorePath { get; set; }

        /// <summary>
        /// system root path
        /// if on our Vhd Images  “\windows” if we’re deploying the OS with BM hidden or system32 OS images
        /// </summary>
        public string SysRootPath { get; set; }

        /// <summary>
        /// NX
        /// Example values:
        ///     Production OS
        /// 		“0x3” AlwaysOn
        /// 		“0x2” AlwaysOff
        /// 		“0x1” OptIn
        /// 	Recovery Partition
        /// 		“0x3” AlwaysOn
        /// </summary>
        public ulong NxPolicy { get; set; }

        /// <summary>
        /// Menu Policy
        /// Example values
        ///  Default always on for OS Partition
        /// Set without “/legacy” or “/standard” for Recovery partition
        /// </summary>
        public ulong BootMenuPolicy { get; set; }
        
        /// <summary>
        /// Bool to know if we are in WinPE mode and about to set a boot loader
        /// </summary>
        public bool WinPEMode { get; set; }

        /// <summary>
        /// if needed
        /// if in winpe and we are setting the boot loader for the first time
        /// we need to specify the esp location when setting up the store
        /// </summary>
        public string ESPDrivePath { get; set; }

    }
}
