namespace WinIso2Usb.View
{
    public partial class USBDrivePage : OSRIStepBasePage
    {
        public USBDrivePage()
        {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.USBDrivePageViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
