namespace WinIso2Usb.View
{
    public partial class BurnImagePage : OSRIStepBasePage
    {
        public BurnImagePage()
        {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.BurnImageViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
