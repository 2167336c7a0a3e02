namespace WinIso2Usb.Constants
{
    /// <summary>The wizard's modes: each has its own list of pages (ViewModelLocator).</summary>
    public enum RunningMode
    {
        Auto,
        Advanced,
        Local
    }

    /// <summary>Where a page is shown: the main window (Page), its step frame (Step) or the privacy frame.</summary>
    public enum NavigationType
    {
        Step,
        Page,
        privacy
    }

    public enum ProductProgressState
    {
        PROGRESS_INIT,
        PROGRESS_TAG_GET,
        PROGRESS_TAG_VALIDATING,
        PROGRESS_TAG_VALIDATE_OK,
        PROGRESS_TAG_VALIDATE_ERR
    }

    public enum UserProgress
    {
        PROGRESS_STARTUP,
        PROGESS_IMAGE_SELECTED,
        PROGRESS_USB_SELECTED,
        BURN_STARTED
    }

    public enum MediaCreationState
    {
        MC_IDLE,
        MC_USB_SELECTED
    }

    public enum USBDriveErrorType
    {
        NONE,
        ERR_NOT_ENOUGH_SPACE
    }

    public enum ProcessStepsName
    {
        OperatingSystem
    }

    /// <summary>The partition style that a local image is written with.</summary>
    public enum PartitionType : ushort
    {
        PARTITION_MBR = 0,
        PARTITION_UEFI = 1
    }

    public enum RemovableDriveType
    {
        DRIVE_TYPE_USB_STICK
    }

    public enum GetImageResult
    {
        Success,
        ExcalNotSupport,
        Error,
        Canceled
    }
}

namespace WinIso2Usb
{
    public enum USBOperationType
    {
        BURN,
        VERIFY
    }

    public enum USBOperationResult
    {
        SUCCESS,
        CANCELED,
        ERROR,
        ERROR_REMOVED
    }

    public enum USBPrecheckResult
    {
        NOERROR,
        NOSIGNATURE,
        ACCESSDENIED,
        NOENOUGHSPACE_USB,
        NOENOUGHSPACE_HD,
        NOIMAGEFOUND,
        UNKNOWNIMAGEFORMAT
    }
}

namespace WinIso2Usb.Models
{
    public enum ImageFormatType
    {
        Unknown,
        ISO,
        IMG,
        EXCAL
    }
}

namespace WinIso2Usb.Utils
{
    public enum AppTheme
    {
        Torritix,
        Cyberel
    }
}

namespace WinIso2Usb.Utils.ExcaliburUtils
{
    /// <summary>The kinds of file in an Excalibur (cloud recovery) bundle; each is kept in a folder of its name.</summary>
    public enum ExcalFileType
    {
        Unknown,
        SysSetting,
        Manifest,
        SystemImage,
        ServiceOS,
        Drivers,
        Images,
        Apps,
        Configs,
        Ubuntu
    }
}

namespace WinIso2Usb.Telemetry
{
    /// <summary>Which computer the user makes the USB key for.</summary>
    public enum SelectDevice
    {
        NotSelected,
        ThisComputer,
        OtherComputer,
        UploadLocalImage
    }
}
