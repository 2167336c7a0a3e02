namespace WinIso2Usb.View
{
    public partial class DownloadPage : OSRIStepBasePage
    {
        public DownloadPage()
        {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.DownloadViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
