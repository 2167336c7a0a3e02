/*
 * Registers the app's services and view models in the SimpleIoc default container and exposes each
 * one as a property for XAML binding. Every getter resolves from the container, which hands back
 * one shared instance per type. The constructor also sets up resource-based translation for the
 * current UI culture. It registers a factory that builds the navigation service with a separate
 * node list for each running mode.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using TranslationExtensionAPI;
using System.Globalization;
using System.Reflection;
using GalaSoft.MvvmLight;
using WinIso2Usb.Helpers;
using WinIso2Usb.Constants;
using WinIso2Usb.Resx;

namespace WinIso2Usb.ViewModels
{
    public class ViewModelLocator
    {
        public ProcessGuideThisComputerViewModel ProcessGuideThisComputerViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ProcessGuideThisComputerViewModel>();
            }
        }
        public ProcessGuideViewModel ProcessGuideViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ProcessGuideViewModel>();
            }
        }
        public SummaryViewModel SummaryViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SummaryViewModel>();
            }
        }
        public ProductPageViewModel ProductViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ProductPageViewModel>();
            }
        }
        public BurnImageViewModel BurnImageViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<BurnImageViewModel>();
            }
        }
        public OperatingSystemPageViewModel OperatingSystemViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OperatingSystemPageViewModel>();
            }
        }
        public USBDrivePageViewModel USBDriveViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<USBDrivePageViewModel>();
            }
        }
        public DownloadViewModel DownloadViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<DownloadViewModel>();
            }
        }
        public MainFrameViewModel MainFrameViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<MainFrameViewModel>();
            }
        }
        public HeaderViewModel HeaderViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<HeaderViewModel>();
            }
        }

        public OSRIModeViewModel OSRIModeViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OSRIModeViewModel>();
            }
        }
        
        public ModeTextViewModel ModeTextViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ModeTextViewModel>();
            }
        }

        public PrivacyViewModel PrivacyViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<PrivacyViewModel>();
            }
        }

        public IDialogService DialogService
        {
            get
            {
                return SimpleIoc.Default.GetInstance<IDialogService>();
            }
        }


        /// <summary>
        /// Points the common ServiceLocator at the same SimpleIoc container, so code that uses
        /// ServiceLocator sees these registrations.
        /// </summary>
        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
        }

        public ViewModelLocator()
        {
            // Strings come from the embedded resource set named here. The language is taken from
            // the UI culture at the moment the locator is constructed.
            TranslationManager.Instance.TranslationProvider = new
                            ResxTranslationProvider("WinIso2Usb.Resx.Resources", Assembly.GetExecutingAssembly());
            TranslationManager.Instance.CurrentLanguage = CultureInfo.CurrentUICulture;

            //Page navigation
            SimpleIoc.Default.Register<INavigationService>(() =>
            {
                return CreateAndSetupNavigationService();
            });
            //Usual storages
            SimpleIoc.Default.Register<IDialogService, DialogService>();
            //UI Related
            SimpleIoc.Default.Register<HeaderViewModel>();
            // MainFrameViewModel's constructor needs the header, paging, mode text, navigation and
            // dialog registrations, which are all made in this constructor before anything
            // resolves it.
            SimpleIoc.Default.Register<PagingViewModel>();
            //Global
            SimpleIoc.Default.Register<MainFrameViewModel>();
            SimpleIoc.Default.Register<OSRIModeViewModel>();
            SimpleIoc.Default.Register<ModeTextViewModel>();
            //Page Views
            SimpleIoc.Default.Register<ProductPageViewModel>();
            SimpleIoc.Default.Register<OperatingSystemPageViewModel>();
            SimpleIoc.Default.Register<USBDrivePageViewModel>();
            SimpleIoc.Default.Register<BurnImageViewModel>();
            SimpleIoc.Default.Register<DownloadViewModel>();
            SimpleIoc.Default.Register<SummaryViewModel>();
            //Process guide page
            SimpleIoc.Default.Register<ProcessGuideViewModel>();
            //Process guide page - This Computer Mode
            SimpleIoc.Default.Register<ProcessGuideThisComputerViewModel>();
            //Pravicy Page
            SimpleIoc.Default.Register<PrivacyViewModel>();

        }

        /// <summary>
        /// Nodes are appended per mode in order, and that order is what MoveBySteps counts in
        /// MainFrameViewModel. pageIndcatorNumber sets the value shown by the page indicator.
        /// DownloadPage and BurnImagePage both use 3, so the indicator does not advance between
        /// them.
        /// </summary>
        private NavigationService CreateAndSetupNavigationService()
        {
            NavigationService navigationService = new NavigationService();
            //Setup normal mode
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("MainFramePage", @"/View/MainFramePage.xaml", NavigationType.Page, needsPop: false,hasIndex:true,pageIndcatorNumber:0));
            // PrivacyPage appears only in the Auto list, and PrivacyViewModel names it directly
            // when moving on.
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("PrivacyPage", @"/View/PrivacyPage.xaml", NavigationType.privacy));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("ProductPage", @"/View/ProductPage.xaml", NavigationType.Step ,pageIndcatorNumber: 1));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("USBDrivePage", @"/View/USBDrivePage.xaml", NavigationType.Step, pageIndcatorNumber: 2));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("DownloadPage", @"/View/DownloadPage.xaml", NavigationType.Step, pageIndcatorNumber: 3));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("BurnImagePage", @"/View/BurnImagePage.xaml", NavigationType.Step, pageIndcatorNumber: 3));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("SummaryPage", @"/View/SummaryPage.xaml", NavigationType.Step, needsPop: false, hasIndex: false, pageIndcatorNumber: 4));
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("ProcessGuidePage", @"/View/ProcessGuidePage.xaml", NavigationType.Page, needsPop: false, hasIndex: false));
            //This Computer Mode
            navigationService.AppendNode(RunningMode.Auto, new NavigationNode("ProcessGuideThisComputerPage", @"/View/ProcessGuideThisComputerPage.xaml", NavigationType.Page, needsPop: false, hasIndex: false));

            // Advanced Mode
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("MainFramePage", @"/View/MainFramePage.xaml", NavigationType.Page, needsPop: false, hasIndex: true));
            // AdvancedProductPage has no indicator number, and OperatingSystemPage is step 1,
            // unlike Auto, where ProductPage is step 1.
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("AdvancedProductPage", @"/View/AdvancedProductPage.xaml", NavigationType.Step, needsPop: false));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("OperatingSystemPage", @"/View/OperatingSystemPage.xaml", NavigationType.Step , pageIndcatorNumber: 1));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("USBDrivePage", @"/View/USBDrivePage.xaml", NavigationType.Step, pageIndcatorNumber: 2));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("DownloadPage", @"/View/DownloadPage.xaml", NavigationType.Step, pageIndcatorNumber: 3));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("BurnImagePage", @"/View/BurnImagePage.xaml", NavigationType.Step, pageIndcatorNumber: 3));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("SummaryPage", @"/View/SummaryPage.xaml", NavigationType.Step, false, false, 4));
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("ProcessGuidePage", @"/View/ProcessGuidePage.xaml", NavigationType.Page, needsPop: false, hasIndex: false));
            
            //This Computer Mode
            navigationService.AppendNode(RunningMode.Advanced, new NavigationNode("ProcessGuideThisComputerPage", @"/View/ProcessGuideThisComputerPage.xaml", NavigationType.Page, needsPop: false, hasIndex: false));

            //Local ISO Mode
            navigationService.AppendNode(RunningMode.Local, new NavigationNode("MainFramePage", @"/View/MainFramePage.xaml", NavigationType.Page, needsPop: false, hasIndex: true));
            // The Local list has four nodes and no OperatingSystemPage or DownloadPage.
            // USBDrivePage is step 1 and BurnImagePage is step 2.
            navigationService.AppendNode(RunningMode.Local, new NavigationNode("AdvancedProductPage", @"/View/AdvancedProductPage.xaml", NavigationType.Step, needsPop: false));
            navigationService.AppendNode(RunningMode.Local, new NavigationNode("USBDrivePage", @"/View/USBDrivePage.xaml", NavigationType.Step, pageIndcatorNumber: 1));
            navigationService.AppendNode(RunningMode.Local, new NavigationNode("BurnImagePage", @"/View/BurnImagePage.xaml", NavigationType.Step, pageIndcatorNumber: 2));

            return navigationService;
        }

    }
}
