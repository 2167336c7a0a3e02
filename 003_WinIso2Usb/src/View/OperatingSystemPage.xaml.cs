namespace WinIso2Usb.View
{
    public partial class OperatingSystemPage : OSRIStepBasePage
    {
        public OperatingSystemPage()
        {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.OperatingSystemPageViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
