namespace SoltaDor
{
    /// <summary>
    /// Defines the partition Guids/types for the SOS
    /// </summary>
    /// The enum lists the order to mount for the partition.
    public enum PartitionType
    {
        /// <summary>
        /// Member order is the mount order, so reordering the members changes the mount sequence.
        /// The first member is 0, which makes TorritixSupport the default(PartitionType).
        /// </summary>
        TorritixSupport,

        ESP, // EFI system partition

        Image,

        HDDTorritixSupport,

        MSR,

        OS,

        WinreTools,

        /// <summary>
        /// Unknown is kept last so that it does not shift the mount order of the real partition
        /// types.
        /// </summary>
        Unknown
    } ;
}

namespace utilities
{
    /// <summary>
    /// WIN 10 branches
    /// Ascending order by version number.
    /// </summary>
    public enum SystemBuildBranch
    {
        /// <summary>
        /// ANY = 0 is the default value. Later members ascend in release order, so &lt; and &gt;
        /// compare branches. UNKNOWN sits last and compares greater than every branch.
        /// </summary>
        ANY = 0,
        TH2,
        RS1,
        RS2,
        UNKNOWN
    }
    /// <summary>
    /// WIN 10 Version names.
    /// Ascending order by version number.
    /// </summary>
    public struct WindowsNames
    {
        /// <summary>
        /// These are plain strings, so declaration order has no effect on comparisons. Every value
        /// is lower case except WIN11_WIN_NEXT.
        /// </summary>
        public const string WIN10_TH2 = "th2";
        public const string WIN10_RS1 = "rs1";
        public const string WIN10_RS2 = "rs2";
        public const string WIN10_RS3 = "rs3";
        public const string WIN10_RS4 = "rs4";
        public const string WIN10_RS5 = "rs5";
        public const string WIN10_19H1 = "19h1";
        public const string WIN10_19H2 = "19h2";
        public const string WIN10_20H1 = "20h1";
        public const string WIN10_20H2 = "20h2";
        public const string WIN10_21H1 = "21h1";
        public const string WIN11_WIN_NEXT = "WinNext";
    } ;
}

namespace SoltaDor
{
    /// <summary>
    /// This enum defines the possible SOS bootup type
    /// </summary>
    public enum SOSBootupType
    {
        /// <summary>
        /// internal hard drive to bootup
        /// </summary>
        Internal,   

        /// <summary>
        /// internet(cloud) to bootup
        /// </summary>
        Cloud, 

        /// <summary>
        /// external media to bootup
        /// </summary>
        External          //external media to bootup
    };

    /// <summary>
    /// reserved page that part of auto-login
    /// </summary>
    public struct ReservedPageURLs
    {
        /// <summary>
        /// These are URL fragments, not complete URLs.
        /// </summary>
        public const string MICROSOFT_ACCOUNT_LOGIN_URL = "login.srf";
        public const string RECOVERY_KEY_PARAMETER = "Frecoverykey";
        public const string RECOVERY_KEY_COPY = "devices/recoverykey";
    }

    /// <summary>
    /// sos explorer reserved page type
    /// </summary>
    public enum SOSExplorerReservedURL
    {
        /// <summary>
        /// The explicit numbers keep each value fixed if members are reordered. Unknown is 3.
        /// </summary>
        MSLogin = 0,
        MSRecoveryKey = 1,
        MSSysAuth = 2,
        Unknown = 3
    };
}

namespace utilities
{
    /// <summary>
    /// reserved file paths for windows reinstallation verification
    /// </summary>
    internal struct OSReiticalFilePaths
    {
        /// <summary>
        /// C:\Windows\System32\Kernel32.dll
        /// </summary>
        public const string KERNEL32 = @"Windows\System32\kernel32.dll";
        /// <summary>
        /// C:\Windows\System32\advapi32.dll
        /// </summary>
        public const string ADVAPI32 = @"Windows\System32\advapi32.dll";
        /// <summary>
        /// C:\Windows\System32\KernelBase.dll
        /// </summary>
        public const string KERNEL_BASE = @"Windows\System32\KernelBase.dll";
        /// <summary>
        /// C:\Windows\System32\ntdll.dll
        /// </summary>
        public const string NTDLL = @"Windows\System32\ntdll.dll";
        /// <summary>
        /// C:\Windows\System32\ApiSetSchema.dll
        /// </summary>
        public const string API_SET_SCHEMA = @"Windows\System32\ApiSetSchema.dll";
        /// <summary>
        /// C:\Windows\System32\apphelp.dll
        /// </summary>
        public const string APP_HELP = @"Windows\System32\apphelp.dll";
    }
}
