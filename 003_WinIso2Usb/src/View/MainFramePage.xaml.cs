using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WinIso2Usb.Constants;
using WinIso2Usb.ViewModels;
using RegistryHelper = WinIso2Usb.Utils.RegistryHelper;

namespace WinIso2Usb.View
{
    /// <summary>
    /// The main frame: header, step indicator, step texts, the frame of the step pages and the privacy frame, and
    /// the popup layer. It hands its parts to the navigation service and opens the first page: the privacy page
    /// while no consent answer is stored, else the first step of the mode.
    /// </summary>
    public partial class MainFramePage : Page
    {
        public MainFramePage()
        {
            InitializeComponent();
        }

        private void MainFramePage_Loaded(object sender, RoutedEventArgs e)
        {
            var host = (MainFrameViewModel)DataContext;
            var navigation = (Helpers.NavigationService)host.NavigationService;
            navigation.MainWindow = Window.GetWindow(this) as NavigationWindow;
            navigation.MainFrame = MainFrame;
            navigation.privacyFrame = privacyFrame;
            navigation.navigator = navigator;
            navigation.modeText = modeText;
            if (navigation.CurrentNodeName == null)
            {
                if (RegistryHelper.CheckIfKeyExists("PrivacyConsent"))
                {
                    host.MoveToStart();
                }
                else
                {
                    navigation.ReturnToStart(NavigationType.privacy);
                }
            }
        }

        /// <summary>Hands the navigation's parameter (e.g. the partition style for the burn page) to the page's view model.</summary>
        private void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if ((e.Content as FrameworkElement)?.DataContext is OSRIStepPageBaseViewModel page)
            {
                page.PassInParameter = e.ExtraData;
            }
        }
    }
}
