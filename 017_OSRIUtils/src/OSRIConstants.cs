namespace OSRIUtils
{
    public struct OSRIConstants
    {
        /// <summary>What the USB key's NTFS partition steps answer when they succeed.</summary>
        public const USB_FAIL_NTFS RESULT_SUCCESS = USB_FAIL_NTFS.No_Error;
    }
}
