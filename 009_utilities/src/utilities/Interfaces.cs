using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace utilities
{
    /// <summary>
    /// Field order follows the native layout. C# structs default to sequential layout, so
    /// reordering breaks marshaling. The IntPtr fields make the size differ between 32-bit and
    /// 64-bit processes.
    /// </summary>
    internal struct DOCHOSTUIINFO
    {
        public int cbSize;
        public int dwFlags;
        public int dwDoubleClick;
        public IntPtr dwReserved1;
        public IntPtr dwReserved2;
    }

    /// <summary>
    /// These are four ints, 16 bytes in all, in native RECT order. The order must not change.
    /// </summary>
    internal struct COMRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// This is passed by value to ShowContextMenu, so its layout must stay x then y.
    /// </summary>
    internal struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Each value is one bit, so flags combine with |. For example, DIALOG | NO3DBORDER = 5.
    /// </summary>
    [Flags]
    public enum HostUIFlags : uint
    {
        DIALOG = 1,
        DISABLE_HELP_MENU = 2,
        NO3DBORDER = 4,
        SCROLL_NO = 8,
        DISABLE_SCRIPT_INACTIVE = 16,
        OPENNEWWIN = 32,
        DISABLE_OFFSCREEN = 64,
        FLAT_SCROLLBAR = 128,
        DIV_BLOCKDEFAULT = 256,
        ACTIVATE_CLIENTHIT_ONLY = 512,
        OVERRIDEBEHAVIORFACTORY = 1024,
        CODEPAGELINKEDFONTS = 2048,
        URL_ENCODING_DISABLE_UTF8 = 4096,
        URL_ENCODING_ENABLE_UTF8 = 8192,
        ENABLE_FORMS_AUTOCOMPLETE = 16384,
        /// <summary>
        /// 32768 (0x8000) is skipped between ENABLE_FORMS_AUTOCOMPLETE and this member.
        /// </summary>
        ENABLE_INPLACE_NAVIGATION = 65536,
        IME_ENABLE_RECONVERSION = 131072,
        THEME = 262144,
        NOTHEME = 524288,
        NOPICS = 1048576,
        NO3DOUTERBORDER = 2097152,
        DISABLE_EDIT_NS_FIXUP = 4194304,
        LOCAL_MACHINE_ACCESS_CHECK = 8388608,
        DISABLE_UNTRUSTEDPROTOCOL = 16777216,
        HOST_NAVIGATES = 33554432,
        ENABLE_REDIRECT_NOTIFICATION = 67108864,
        USE_WINDOWLESS_SELECTCONTROL = 134217728,
        USE_WINDOWED_SELECTCONTROL = 268435456,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 536870912,
        /// <summary>
        /// 0x40000000 is the highest bit used. The uint base type keeps any future top bit
        /// positive.
        /// </summary>
        DPI_AWARE = 1073741824
    }

    /// <summary>
    /// The GUID and the IUnknown base must match the native interface. Method order sets the vtable
    /// slots.
    /// </summary>
    [ComImport, GuidAttribute("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleServiceProvider
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as a uint instead of throwing on failure codes.
        /// </summary>
        [PreserveSig]
        uint QueryService([In] ref Guid guidService, [In] ref Guid riid, [Out, MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
    }

    /// <summary>
    /// Enables you to set the UI handler of the hosted document.
    /// </summary>
    [ComImport, Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICustomDoc
    {
        [PreserveSig]
        int SetUIHandler(IDocHostUIHandler pUIHandler);
    }

    /// <summary>
    /// Enables you to customize or extend the hosting environment for the WebBrowser Control (SHDocVw.dll).
    /// </summary>
    [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDocHostUIHandler
    {
        /// <summary>
        /// COM calls these methods by vtable slot, not by name. Keep every method in this declared
        /// order, including ones that are never called.
        /// </summary>
        [PreserveSig]
        uint ShowContextMenu(
           [In] int dwID,
           [In] POINT pt,
           [In, MarshalAs(UnmanagedType.Interface)] Object pcmdtReserved,
           [In, MarshalAs(UnmanagedType.Interface)] Object pdispReserved);

        [PreserveSig]
        uint GetHostInfo(
            [In, Out] ref DOCHOSTUIINFO info);

        [PreserveSig]
        uint ShowUI(
            [In] int dwID,
            [In, MarshalAs(UnmanagedType.Interface)] Object activeObject,
            [In, MarshalAs(UnmanagedType.Interface)] Object commandTarget,
            [In, MarshalAs(UnmanagedType.Interface)] Object frame,
            [In, MarshalAs(UnmanagedType.Interface)] Object doc);

        [PreserveSig]
        uint HideUI();

        [PreserveSig]
        uint UpdateUI();

        [PreserveSig]
        uint EnableModeless(
            [In] bool fEnable);

        [PreserveSig]
        uint OnDocWindowActivate(
            [In] bool fActivate);

        [PreserveSig]
        uint OnFrameWindowActivate(
            [In] bool fActivate);

        /// <summary>
        /// fFrameWindow has no attribute, but bool marshals by default as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        uint ResizeBorder(
            [In] COMRECT rect,
            [In, MarshalAs(UnmanagedType.Interface)] Object doc,
            bool fFrameWindow);


        /// <summary>
        /// This relies on System.Windows.Forms.Message having the same layout as the native MSG.
        /// </summary>
        [PreserveSig]
        uint TranslateAccelerator(
            [In] ref System.Windows.Forms.Message msg,
            [In] ref Guid group,
            [In] int nCmdID);

        [PreserveSig]
        uint GetOptionKeyPath(
            [Out, MarshalAs(UnmanagedType.LPArray)] string[] pbstrKey,
            [In] int dw);

        [PreserveSig]
        uint GetDropTarget(
            [In] [MarshalAs(UnmanagedType.Interface)] object pDropTarget,
            [Out] [MarshalAs(UnmanagedType.Interface)] out object ppDropTarget);

        [PreserveSig]
        uint GetExternal(
            [Out, MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

        [PreserveSig]
        uint TranslateUrl(
            [In] int dwTranslate,
            [In, MarshalAs(UnmanagedType.LPWStr)] string strURLIn,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string pstrURLOut);

        [PreserveSig]
        uint FilterDataObject(
            IDataObject pDO,
            out IDataObject ppDORet);
    };


    /// <summary>
    /// These values are fixed codes, not ordinals. For example, Version8Standards is 8888 and
    /// Version11Edge is 11001.
    /// </summary>
    public enum BrowserEmulationVersion : int
    {
        Default = 0,
        Version7 = 7000,
        Version8 = 8000,
        Version8Standards = 8888,
        Version9 = 9000,
        Version9Standards = 9999,
        Version10 = 10000,
        Version10Standards = 10001,
        Version11 = 11000,
        Version11Edge = 11001
    }

    /// <summary>
    /// verify which method shall be used for the digital signature
    /// </summary>
    public enum VerifyForFiletype
    {
        Manifest,
        LegacyPluginPublickey
    }

    /// <summary>
    /// define the hash algorithm type
    /// </summary>
    public enum HashAlgorithmType
    {
        md5,
        sha256
    }

    /// <summary>
    /// define the types of dism image compression level
    /// </summary>
    public enum DismImageCompressLevel
    {
        fast,
        max,
        none,
        recovery
    } ;

    /// <summary>
    /// progress event call back
    /// </summary>
    /// <param name="progress"></param>
    public delegate void AddDriverProgressCallback(int progress);


    public enum BCDDeviceType : uint
    {
        PartitionDevice = 2,         // BCDE_DEVICE_PARTITION
        RamdiskDevice = 4,            // BCDE_DEVICE_RAMDISK
    }

    /// <summary>
    /// BCD Object Type
    /// </summary>
    public enum BCDObjectType : uint
    {
        /// <summary>
        /// In hex these are 0x10100002, 0x10200003, 0x20200003 and 0x30000000, which makes them
        /// easier to compare with native headers.
        /// </summary>
        BCDAPPLICATION_BOOTMGR = 269484034,     // BcdBootMgrObject
        BCDAPPLICATION_OSLOADER = 270532611,    // BcdOSLoaderObject
        BOOTLOADERSETTINGS = 538968067,
        BCDDEVICE = 805306368,
    }

    /// <summary>
    /// Used to tell win32 api device drive capabilities
    /// </summary>
    [Flags]
    public enum DeviceCapabilities : int
    {
        /// <summary>
        /// Unknown is 0, meaning no bits set. HasFlag(Unknown) is therefore always true, so use an
        /// equality test for it.
        /// </summary>
        Unknown = 0,
        LockSupported = 1,
        EjectSupported = 2,
        Removable = 4,
        DockDevice = 8,
        UniqueId = 16,
        SilentInstall = 32,
        RawDeviceOk = 64,
        SurpriseRemovalOk = 128,

        /// <summary>
        /// This continues the single-bit series with 256 and 512.
        /// </summary>
        HardwareDisabled = 256,

        NonDynamic = 512
    }

    /// <summary>
    /// EFI Device Path Type Enum
    /// </summary>
    public enum EFIDevicePathTypeEnum : uint
    {
        //Device Path Structures

        /// <summary>
        /// Type: EFI_DEVICE_PATH_HARDWARE_DEVICE_PATH
        /// </summary>
        HarderWareDevicePath = 0x01,

        /// <summary>
        /// Type: EFI_DEVICE_PATH_ACPI_DEVICE_PATH
        /// </summary>
        ACPIDevicePat = 0x02,

        /// <summary>
        /// Type: EFI Messaging Device Path
        /// </summary>
        MessagingDevicePathType = 0x03,

        /// <summary>
        /// Type: EFI Media Device Path
        /// </summary>
        MediaDevicePathType = 0x04,

        /// <summary>
        /// Type: EFI BIOS Boot Specification Device Path
        /// </summary>
        BIOSBootSpecificationDevicePathType = 0x05,

        /// <summary>
        /// Type: EFI End of Hardware Device Path
        /// </summary>
        EndofHardwareDevicePath = 0x7F
    }

    /// <summary>
    /// EFI Media Sub TypeG Enum
    /// </summary>
    public enum EFIMediaSubTypeEnum : uint
    {
        ///// <summary>
        ///// Sub Type: Hard Drive
        ///// </summary>
        HardDrive = 0x01,

        ///// <summary>
        ///// Sub Type: CD-ROM Ei-Torito Format
        ///// </summary>
        CDROMEIToritoFormat = 0x02,

        ///// <summary>
        ///// Sub Type: Vendor
        ///// </summary>
        Vendor = 0x03,

        ///// <summary>
        ///// Sub Type: File Path
        ///// </summary>
        FilePath = 0x04,

        ///// <summary>
        ///// Sub Type: Media Protocol
        ///// </summary>
        MediaProtocol,

        ///// <summary>
        ///// Sub Type: PI WG Firmware File
        ///// </summary>
        PIWGFirmwareFile,

        ///// <summary>
        ///// Sub Type: PI WG Firmware Volume
        ///// </summary>
        PIWGFirmwareVolume,

        ///// <summary>
        ///// Sub Type: Relative Offset Rang
        ///// </summary>
        RelativeOffsetRang,

        ///// <summary>
        ///// Sub Type: RAM Disk Device Path
        ///// </summary>
        RAMDiskDevicePat,

        /// <summary>
        /// Sub Type: End Entire Device Path
        /// </summary>
        EndEntireDevicePath = 0xFF,
    }

    /// <summary>
    /// Indicates how a volume can be accessed
    /// </summary>
    [Flags]
    public enum Accessiable : ushort
    {
        /// <summary>
        /// ReadWritable is Readable | Writeable = 3. To test for Readable, use a bit test, because
        /// equality fails on a read-write volume.
        /// </summary>
        Unknown = 0,
        Readable = 1,
        Writeable = 2,
        ReadWritable = 3
    }

    /// <summary>
    /// Reason for partitioning
    /// </summary>
    public enum PartitioningReason
    {
        DSP_CREATION,
        DSP_RESIZE
    } ;

    /// <summary>
    /// partition encryption status
    /// </summary>
    public enum VolEncryptStatus
    {
        Unprotected,
        Protected,
        Unknown,
        Error
    }

     /// <summary>
    /// partition encryption type
    /// </summary>
    public enum VolEnecryptionType
    {
        ENC_NONE,
        ENC_HW,
        ENC_BITLOCKER,
        ENC_DDPE,
        ENC_OTHER
    }

    /// <summary>
    /// drive type values
    /// </summary>
    public struct DriveTypeValues
    {
        /// <summary>
        /// These numbers match the codes returned by Win32 GetDriveType.
        /// </summary>
        public const int DRIVE_UNKNOWN = 0;
        public const int DRIVE_NO_ROOT_DIR = 1;
        public const int DRIVE_REMOVABLE = 2;
        public const int DRIVE_FIXED = 3;
        public const int DRIVE_REMOTE = 4;
        public const int DRIVE_CDROM = 5;
        public const int DRIVE_RAMDISK = 6;
    }

    internal enum ParsingState
    {
        Header,
        PublishedName,
        PkgProvider,
        Class,
        DriverDateVersion,
        Signer
    }

    public delegate void SystemChangedEventHandler(SystemChangedEventArgs e);

    public delegate void UserPreferenceChangedEventHandler(UserPreferenceChangedEventArgs e);

    public enum ZipItemErrorAction
    {
        Abort,
        Retry,
        Ignore
    }
}
