using System.Globalization;
using System.Resources;

namespace WinIso2Usb.Resx
{
    /// <summary>The strings of Resources.resx (embedded as WinIso2Usb.Resx.Resources), in the current culture.</summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("WinIso2Usb.Resx.Resources", typeof(Resources).Assembly);

        /// <summary>The culture of the strings; null: the thread's UI culture.</summary>
        internal static CultureInfo Culture { get; set; }

        internal static string STR_ADVANCED_MODE => ResourceManager.GetString("STR_ADVANCED_MODE", Culture);
        internal static string STR_AUTOMATED_MODE => ResourceManager.GetString("STR_AUTOMATED_MODE", Culture);
        internal static string STR_BOOT_TO_DSP_FAIL => ResourceManager.GetString("STR_BOOT_TO_DSP_FAIL", Culture);
        internal static string STR_BURN_RECOVERY_APP => ResourceManager.GetString("STR_BURN_RECOVERY_APP", Culture);
        internal static string STR_BURN_OS => ResourceManager.GetString("STR_BURN_OS", Culture);
        internal static string STR_DOWNLOAD => ResourceManager.GetString("STR_DOWNLOAD", Culture);
        internal static string STR_BUTTON_DONE => ResourceManager.GetString("STR_BUTTON_DONE", Culture);
        internal static string STR_BUTTON_DO_NOT_CANCEL => ResourceManager.GetString("STR_BUTTON_DO_NOT_CANCEL", Culture);
        internal static string STR_BUTTON_GO_TO_LINK => ResourceManager.GetString("STR_BUTTON_GO_TO_LINK", Culture);
        internal static string STR_BUTTON_NO => ResourceManager.GetString("STR_BUTTON_NO", Culture);
        internal static string STR_BUTTON_OK => ResourceManager.GetString("STR_BUTTON_OK", Culture);
        internal static string STR_BUTTON_OVERLAY_CANCEL => ResourceManager.GetString("STR_BUTTON_OVERLAY_CANCEL", Culture);
        internal static string STR_BUTTON_OVERLAY_NOT_NOW => ResourceManager.GetString("STR_BUTTON_OVERLAY_NOT_NOW", Culture);
        internal static string STR_BUTTON_OVERLAY_RESTART_AND_LAUNCH => ResourceManager.GetString("STR_BUTTON_OVERLAY_RESTART_AND_LAUNCH", Culture);
        internal static string STR_BUTTON_OVERLAY_UPDATE => ResourceManager.GetString("STR_BUTTON_OVERLAY_UPDATE", Culture);
        internal static string STR_BUTTON_START_OVER => ResourceManager.GetString("STR_BUTTON_START_OVER", Culture);
        internal static string STR_BUTTON_YES => ResourceManager.GetString("STR_BUTTON_YES", Culture);
        internal static string STR_CONTENT_CORRUPTED => ResourceManager.GetString("STR_CONTENT_CORRUPTED", Culture);
        internal static string STR_COPYRIGHT_YEAR => ResourceManager.GetString("STR_COPYRIGHT_YEAR", Culture);
        internal static string STR_DELLOSRECOVERTOOL_UPDATE => ResourceManager.GetString("STR_DELLOSRECOVERTOOL_UPDATE", Culture);
        internal static string STR_DEVICE_REMOVED => ResourceManager.GetString("STR_DEVICE_REMOVED", Culture);
        internal static string STR_DOWNLOAD_CANCELED => ResourceManager.GetString("STR_DOWNLOAD_CANCELED", Culture);
        internal static string STR_DOWNLOAD_CANCEL_TIPS => ResourceManager.GetString("STR_DOWNLOAD_CANCEL_TIPS", Culture);
        internal static string STR_DOWNLOAD_COMPLETE => ResourceManager.GetString("STR_DOWNLOAD_COMPLETE", Culture);
        internal static string STR_DOWNLOAD_ERR_MSG => ResourceManager.GetString("STR_DOWNLOAD_ERR_MSG", Culture);
        internal static string STR_DOWNLOAD_FINISH_TIPS => ResourceManager.GetString("STR_DOWNLOAD_FINISH_TIPS", Culture);
        internal static string STR_DOWNLOAD_QUANTITY_INFO => ResourceManager.GetString("STR_DOWNLOAD_QUANTITY_INFO", Culture);
        internal static string STR_DOWNLOAD_REMAINING_TIME => ResourceManager.GetString("STR_DOWNLOAD_REMAINING_TIME", Culture);
        internal static string STR_DOWNLOAD_REMAINING_TIME_HOURS => ResourceManager.GetString("STR_DOWNLOAD_REMAINING_TIME_HOURS", Culture);
        internal static string STR_DOWNLOAD_REMAINING_TIME_SECONDS => ResourceManager.GetString("STR_DOWNLOAD_REMAINING_TIME_SECONDS", Culture);
        internal static string STR_DOWNLOAD_SIZE => ResourceManager.GetString("STR_DOWNLOAD_SIZE", Culture);
        internal static string STR_DOWNLOAD_SIZE_INFO => ResourceManager.GetString("STR_DOWNLOAD_SIZE_INFO", Culture);
        internal static string STR_DOWNLOAD_START_TIPS => ResourceManager.GetString("STR_DOWNLOAD_START_TIPS", Culture);
        internal static string STR_ERROR_CODE_404_101 => ResourceManager.GetString("STR_ERROR_CODE_404_101", Culture);
        internal static string STR_ERROR_CODE_404_102 => ResourceManager.GetString("STR_ERROR_CODE_404_102", Culture);
        internal static string STR_ERROR_CODE_404_103 => ResourceManager.GetString("STR_ERROR_CODE_404_103", Culture);
        internal static string STR_ERROR_CODE_404_104 => ResourceManager.GetString("STR_ERROR_CODE_404_104", Culture);
        internal static string STR_ERROR_CODE_SERVER_DOWN => ResourceManager.GetString("STR_ERROR_CODE_SERVER_DOWN", Culture);
        internal static string STR_EXCAL_SUB_TITLE => ResourceManager.GetString("STR_EXCAL_SUB_TITLE", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_1 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_1", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_2 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_2", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_3 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_3", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_4 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_4", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_5 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_5", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_6 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_6", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_7 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_7", Culture);
        internal static string STR_EXCAL_VALUE_PROP_ITEM_8 => ResourceManager.GetString("STR_EXCAL_VALUE_PROP_ITEM_8", Culture);
        internal static string STR_FILE_NOT_FOUND => ResourceManager.GetString("STR_FILE_NOT_FOUND", Culture);
        internal static string STR_GUIDE_CLOSING => ResourceManager.GetString("STR_GUIDE_CLOSING", Culture);
        internal static string STR_GUIDE_GROUP_LABEL_2_3 => ResourceManager.GetString("STR_GUIDE_GROUP_LABEL_2_3", Culture);
        internal static string STR_GUIDE_GROUP_LABEL_2_3_CYBEREL => ResourceManager.GetString("STR_GUIDE_GROUP_LABEL_2_3_CYBEREL", Culture);
        internal static string STR_IMAGE_BURN_TIPS => ResourceManager.GetString("STR_IMAGE_BURN_TIPS", Culture);
        internal static string STR_INSTRUCT_QR_FEATURE => ResourceManager.GetString("STR_INSTRUCT_QR_FEATURE", Culture);
        internal static string STR_INSTRUCT_QR_FILE => ResourceManager.GetString("STR_INSTRUCT_QR_FILE", Culture);
        internal static string STR_INSUFFICIENT_HARDDISK_SPACE => ResourceManager.GetString("STR_INSUFFICIENT_HARDDISK_SPACE", Culture);
        internal static string STR_INSUFFICIENT_HARDDISK_SPACE_FOR_EXTRACTING => ResourceManager.GetString("STR_INSUFFICIENT_HARDDISK_SPACE_FOR_EXTRACTING", Culture);
        internal static string STR_ISO_MOUNTED => ResourceManager.GetString("STR_ISO_MOUNTED", Culture);
        internal static string STR_NEED_MORE_HELP => ResourceManager.GetString("STR_NEED_MORE_HELP", Culture);
        internal static string STR_NOT_AVALIABLE => ResourceManager.GetString("STR_NOT_AVALIABLE", Culture);
        internal static string STR_NOT_SUPPORT_NON_TORRITIX => ResourceManager.GetString("STR_NOT_SUPPORT_NON_TORRITIX", Culture);
        internal static string STR_NO_EXPRESS_CODE => ResourceManager.GetString("STR_NO_EXPRESS_CODE", Culture);
        internal static string STR_OPERATING_SYSTEM_TIPS => ResourceManager.GetString("STR_OPERATING_SYSTEM_TIPS", Culture);
        internal static string STR_OS_RECOVERY_TOOL => ResourceManager.GetString("STR_OS_RECOVERY_TOOL", Culture);
        internal static string STR_OTHER_DEVICE_TOOLTIP_ST => ResourceManager.GetString("STR_OTHER_DEVICE_TOOLTIP_ST", Culture);
        internal static string STR_OVERLAY_TITLE_1 => ResourceManager.GetString("STR_OVERLAY_TITLE_1", Culture);
        internal static string STR_OVERLAY_TITLE_2 => ResourceManager.GetString("STR_OVERLAY_TITLE_2", Culture);
        internal static string STR_PAGE_TITLE_FORMAT => ResourceManager.GetString("STR_PAGE_TITLE_FORMAT", Culture);
        internal static string STR_PAUSE_RESUME_MSG => ResourceManager.GetString("STR_PAUSE_RESUME_MSG", Culture);
        internal static string STR_REFRESH => ResourceManager.GetString("STR_REFRESH", Culture);
        internal static string STR_SECURE_TOKEN_EXPIRED => ResourceManager.GetString("STR_SECURE_TOKEN_EXPIRED", Culture);
        internal static string STR_SELECT_USB_DRIVE => ResourceManager.GetString("STR_SELECT_USB_DRIVE", Culture);
        internal static string STR_STEP1_SELECT_IMAGE_CONTENT => ResourceManager.GetString("STR_STEP1_SELECT_IMAGE_CONTENT", Culture);
        internal static string STR_STEP_0_SELECT_PREFERENCE => ResourceManager.GetString("STR_STEP_0_SELECT_PREFERENCE", Culture);
        internal static string STR_STEP_0_SELECT_PREFERENCE_CONTENT_1 => ResourceManager.GetString("STR_STEP_0_SELECT_PREFERENCE_CONTENT_1", Culture);
        internal static string STR_STEP_0_SELECT_PREFERENCE_CONTENT_2 => ResourceManager.GetString("STR_STEP_0_SELECT_PREFERENCE_CONTENT_2", Culture);
        internal static string STR_STEP_1_SELECT_A_COMPUTER => ResourceManager.GetString("STR_STEP_1_SELECT_A_COMPUTER", Culture);
        internal static string STR_STEP_1_SELECT_A_COMPUTER_CONTENT_1 => ResourceManager.GetString("STR_STEP_1_SELECT_A_COMPUTER_CONTENT_1", Culture);
        internal static string STR_STEP_1_SELECT_A_COMPUTER_CONTENT_2 => ResourceManager.GetString("STR_STEP_1_SELECT_A_COMPUTER_CONTENT_2", Culture);
        internal static string STR_STEP_1_SELECT_A_COMPUTER_CONTENT_3 => ResourceManager.GetString("STR_STEP_1_SELECT_A_COMPUTER_CONTENT_3", Culture);
        internal static string STR_STEP_1_SELECT_IMAGE => ResourceManager.GetString("STR_STEP_1_SELECT_IMAGE", Culture);
        internal static string STR_STEP_2_SELECT_USB_DRIVE => ResourceManager.GetString("STR_STEP_2_SELECT_USB_DRIVE", Culture);
        internal static string STR_STEP_2_SELECT_USB_DRIVE_CONTENT_1 => ResourceManager.GetString("STR_STEP_2_SELECT_USB_DRIVE_CONTENT_1", Culture);
        internal static string STR_STEP_2_SELECT_USB_DRIVE_CONTENT_2 => ResourceManager.GetString("STR_STEP_2_SELECT_USB_DRIVE_CONTENT_2", Culture);
        internal static string STR_STEP_3_DOWNLOAD_AND_SAVE_ADVANCED => ResourceManager.GetString("STR_STEP_3_DOWNLOAD_AND_SAVE_ADVANCED", Culture);
        internal static string STR_STEP_3_DOWNLOAD_AND_SAVE_AUTO => ResourceManager.GetString("STR_STEP_3_DOWNLOAD_AND_SAVE_AUTO", Culture);
        internal static string STR_STEP_3_DOWNLOAD_AND_SAVE_CONTENT => ResourceManager.GetString("STR_STEP_3_DOWNLOAD_AND_SAVE_CONTENT", Culture);
        internal static string STR_STEP_4_SUMMARY => ResourceManager.GetString("STR_STEP_4_SUMMARY", Culture);
        internal static string STR_STEP_4_SUMMARY_CONTENT => ResourceManager.GetString("STR_STEP_4_SUMMARY_CONTENT", Culture);
        internal static string STR_SWITCH_ADVANCED_MODE => ResourceManager.GetString("STR_SWITCH_ADVANCED_MODE", Culture);
        internal static string STR_SWITCH_AUTOMATED_MODE => ResourceManager.GetString("STR_SWITCH_AUTOMATED_MODE", Culture);
        internal static string STR_TORRITIX_OS_RECOVERY_TOOL => ResourceManager.GetString("STR_TORRITIX_OS_RECOVERY_TOOL", Culture);
        internal static string STR_TRY_EXPRESS_CODE => ResourceManager.GetString("STR_TRY_EXPRESS_CODE", Culture);
        internal static string STR_UNABLE_CONNECT_BACKEND => ResourceManager.GetString("STR_UNABLE_CONNECT_BACKEND", Culture);
        internal static string STR_VERIFY_FAIL2 => ResourceManager.GetString("STR_VERIFY_FAIL2", Culture);
        internal static string STR_VERIFY_IMAGE => ResourceManager.GetString("STR_VERIFY_IMAGE", Culture);
        internal static string STR_WARNING_CANCEL => ResourceManager.GetString("STR_WARNING_CANCEL", Culture);
        internal static string STR_WARNING_CANT_CONNECT_BACKEND => ResourceManager.GetString("STR_WARNING_CANT_CONNECT_BACKEND", Culture);
        internal static string STR_WARNING_READONLY_MEDIA => ResourceManager.GetString("STR_WARNING_READONLY_MEDIA", Culture);
        internal static string STR_WARNING_RETRY_CONNECT_BACKEND => ResourceManager.GetString("STR_WARNING_RETRY_CONNECT_BACKEND", Culture);
        internal static string STR_YES_CANCEL => ResourceManager.GetString("STR_YES_CANCEL", Culture);
        internal static string STR_STEP_2_BURN_IMAGE => ResourceManager.GetString("STR_STEP_2_BURN_IMAGE", Culture);
        internal static string STR_BURN_PREPARING => ResourceManager.GetString("STR_BURN_PREPARING", Culture);
        internal static string STR_BURN_WRITING => ResourceManager.GetString("STR_BURN_WRITING", Culture);
        internal static string STR_BURN_FAILED => ResourceManager.GetString("STR_BURN_FAILED", Culture);
        internal static string STR_BURN_NO_SPACE_USB => ResourceManager.GetString("STR_BURN_NO_SPACE_USB", Culture);
        internal static string STR_BURN_UNKNOWN_FORMAT => ResourceManager.GetString("STR_BURN_UNKNOWN_FORMAT", Culture);
    }
}
