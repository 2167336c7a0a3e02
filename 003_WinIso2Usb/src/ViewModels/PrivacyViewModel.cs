/*
 * Backs the privacy consent page. Next stores the consent flag, copies it to the popup layer and
 * advances one node from the privacy node. PrivacyContentUrl picks a localized privacy HTML file.
 * The host frame is looked up through the application's locator resource on every access, so Host
 * is null if that resource is missing.
 */
using GalaSoft.MvvmLight.CommandWpf;
using utilities;
using System;
using System.IO;
using System.Windows;
using WinIso2Usb.Helpers;
using WinIso2Usb.Resx;
using TranslationExtensionAPI;


namespace WinIso2Usb.ViewModels
{
    public class PrivacyViewModel : OSRIBaseViewModel
    {

        /// <summary>
        /// Despite its name, this holds the resource key of the ViewModelLocator, not of a view
        /// model.
        /// </summary>
        public const string mainFrameViewModel = "mainViewModelLocator";
        public const string privacyPage = "PrivacyPage";
        public const string privacyFolder = "PrivacyDocs";
        public const string productPage = "ProductPage";
        public const string privacyFileName = "Privacy.html";
        public RelayCommand NextCommand { get; private set; }
        public MainFrameViewModel Host
        {
            get
            {
                return (Application.Current.TryFindResource(mainFrameViewModel) as ViewModelLocator)?.MainFrameViewModel;
            }
        }
        public PrivacyViewModel()
        {
            NextCommand = new RelayCommand(OnNextCommand, CanExecuteNext);
        }

        public INavigationService NavigationService
        {
            get; private set;
        }

        public void Init()
        {
        }

        /// <summary>
        /// CurrentNodeName is set to PrivacyPage before moving, so the one-step move starts from
        /// the privacy node. That node exists only in the Auto list, where ProductPage follows it.
        /// </summary>
        private void OnNextCommand() 
        {

            App.managePrivacyData.SetPrivacyConsentFlag(App.privacyConstent);
            Host.DialogService.PopupLayerViewModel.PrivacyConsent = App.privacyConstent;
            Host.NavigationService.CurrentNodeName = privacyPage;
            Host.NavigationService.MoveBySteps(1);

        }
        private bool CanExecuteNext()
        {
            return true;
        }

        /// <summary>
        /// Searches the PrivacyDocs folder under the app base directory for an .html file whose
        /// name contains the current culture name. For example, "en-US" matches a file named
        /// Privacy_en-US.html, and the first match found is used. With no match it falls back to
        /// Privacy.html, whether or not that file exists. A missing folder makes GetFiles throw,
        /// which is logged and returns null.
        /// </summary>
        public Uri PrivacyContentUrl
        {
            get
            {
                try
                {

                    TranslationManager lang = new TranslationManager();
                    string currentLanguage = lang.CurrentLanguage.Name;
                    string htmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, privacyFolder);
                    string fileName = Path.Combine(htmlPath, privacyFileName); // default
                    var d = new DirectoryInfo(htmlPath);
                    foreach (var file in d.GetFiles("*.html"))
                    {
                        if (file.Name.Contains(currentLanguage))
                        {
                            fileName = file.FullName;
                            break;
                        }
                    }
                    return new Uri(fileName);
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error("OpenHelpDoc occur error:" + e.Message + "\r\n" + e.StackTrace);
                    return null;
                }
            }
        }
    }
}
