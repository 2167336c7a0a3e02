namespace WinIso2Usb.ViewModels
{
    /// <summary>A recovery option of the introduction page (IntroductionViewModel imports its members; it has none yet).</summary>
    public static class RecoveryOptionViewModel
    {
    }
}
