/*
 * Runs the image-selection step. On load it resets its buttons, shows the platform name when the
 * product images say so, and builds the list of images the user can pick. That list joins two
 * sources. Recovery options from ExcalDownloadSettings are offered only when the machine reports
 * IsExcaliburCapable. The product's downloadable images are cut to the newest release per OS code,
 * without any tagged EXCAL. Choosing an entry stores it as the host's selection and moves forward
 * to the page that downloads it. A RunningMode change clears isLoaded so the list is rebuilt on
 * the next load.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using EsupportServiceClientLib;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using utilities;
using WinIso2Usb.Constants;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using Task = System.Threading.Tasks.Task;

namespace WinIso2Usb.ViewModels
{
    public class OperatingSystemPageViewModel : OSRIStepPageBaseViewModel
    {
        /// <summary>
        /// Stops Loaded from rebuilding the list twice in one visit; both navigation methods and
        /// any running-mode change clear it.
        /// </summary>
        private bool isLoaded;
        private bool m_nextBtnCanExecute;
        private bool m_nextBtnVisible;
        private string m_operatingSystemTips;
        private string plaformName;
        private bool m_changeDeviceBtnEnabled;
        private string swbId;
        private DateTime startDownloadTime = DateTime.Now;

        public FlowDirection FlowDirection { get; set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ChangeDeviceCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand<OperatingSystemInfo> DownloadCommand { get; set; }

        public ObservableCollection<OperatingSystemInfo> OperatingSystems { get; set; }

        public bool NextBtnEnabled
        {
            get { return m_nextBtnCanExecute; }
            set { Set(() => NextBtnEnabled, ref m_nextBtnCanExecute, value); }
        }

        public bool NextBtnVisible
        {
            get { return m_nextBtnVisible; }
            set { Set(() => NextBtnVisible, ref m_nextBtnVisible, value); }
        }

        public string OperatingSystemTips
        {
            get { return m_operatingSystemTips; }
            set { Set(() => OperatingSystemTips, ref m_operatingSystemTips, value); }
        }

        public string PlaformName
        {
            get { return plaformName; }
            set { Set(() => PlaformName, ref plaformName, value); }
        }

        public bool ChangeDeviceBtnEnabled
        {
            get { return m_changeDeviceBtnEnabled; }
            set { Set(() => ChangeDeviceBtnEnabled, ref m_changeDeviceBtnEnabled, value); }
        }

        public string SwbId
        {
            get { return swbId; }
            set { Set(() => SwbId, ref swbId, value); }
        }

        public string PcModel { get; set; }

        public string ServiceTag { get; set; }

        public OperatingSystemPageViewModel(MainFrameViewModel parent, OSRIModeViewModel osriVM) : base(parent, osriVM)
        {
            // Any running-mode change forces the next Loaded to rebuild the list.
            Messenger.Default.Register<PropertyChangedMessage<RunningMode>>(this, e =>
                                        {
                                            isLoaded = false;
                                        });

            // In the designer the commands and the collection stay null.
            if (!IsInDesignMode)
            {
                ChangeDeviceBtnEnabled = true;
                LoadedCommand = new RelayCommand(Loaded);
                CancelCommand = new RelayCommand(NavigateGoBack);
                DownloadCommand = new RelayCommand<OperatingSystemInfo>(StartDownload);
                OperatingSystems = new ObservableCollection<OperatingSystemInfo>();
            }


            // Set the direction of flow - to support RTL languages
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }

        public override void SetPageInfo()
        {
            Host.SetStepInfo(Resources.STR_STEP_1_SELECT_IMAGE, true);
            Host.SetPageDescription(string.Empty, Resources.STR_STEP1_SELECT_IMAGE_CONTENT, string.Empty);
            Host.ModeText.HelpText = Resources.STR_NEED_MORE_HELP;
            Host.ModeText.IsShowHelp = true;
            Host.DisplayImage();
        }
        private void Loaded()
        {
            if (isLoaded)
                return;

            isLoaded = true;

            NextBtnEnabled = false;
            NextBtnVisible = false;
            ChangeDeviceBtnEnabled = true;
            SwbId = string.Empty;
            // Item1 of ProductImages decides whether the platform name is shown; when it is, two
            // spaces are appended, otherwise the name is empty.
            PlaformName = App.ProductImages.Item1 ? SystemInfo.GetPlatformName() + "  " : string.Empty;
            // Update Downloads folder permissions to 
            // allow all users allow access to the Download folder
            var fullPath = Utility.GetDownloadsPath();
            if (!string.IsNullOrEmpty(fullPath) && System.IO.Directory.Exists(fullPath))
            {
                Utility.SetFolderToAdmin(fullPath);
            }

            // The list is rebuilt first and then Reset runs on every entry, so no state from an
            // earlier attempt carries over.
            InitializeOperatingSystem();

            foreach (var os in OperatingSystems)
            {
                os.Reset();
            }

            OperatingSystemTips = Resources.STR_OPERATING_SYSTEM_TIPS;
        }

        /// <summary>
        /// Resolved on every access as the string form of the bitmap resource; null when the
        /// resource is missing or is not a BitmapImage.
        /// </summary>
        private static String CHECKED => (Application.Current.Resources["imgCheckSource"] as BitmapImage)?.ToString();
        private static String UNCHECKED => (Application.Current.Resources["imgUncheckSource"] as BitmapImage)?.ToString();

        private void InitializeOperatingSystem()
        {
            // With no product image list it returns before clearing, so the earlier entries stay.
            if (App.ProductImages.Item2 == null)
            {
                return;
            }

            OperatingSystems.Clear();

            // A null IsExcaliburCapable counts as false.
            if (Singleton<ExcalSystemInfo>.Instance.IsExcaliburCapable.GetValueOrDefault())
            {
                var restoreOptions = ExcalDownloadSettings.GetSOSReocveryOption(true);
                // An empty first result gets one Retry call, and whatever that returns is used,
                // even if it is also empty.
                if (restoreOptions.Count <= 0)
                {
                    restoreOptions = ExcalDownloadSettings.Retry(true);
                }

                foreach (var excalOS in restoreOptions)
                {
                    // Recovery options get every extra task checked and manual reinstall
                    // unchecked; plain images below get the reverse.
                    excalOS.RunHardwareDiagnostics= CHECKED;
                    excalOS.RepairSoftwareIssues = CHECKED;
                    excalOS.BackupData = CHECKED;
                    excalOS.GuidedHelpPostInstall = CHECKED;
                    excalOS.InstallTorritixApp = CHECKED;
                    excalOS.InstallTorritixDrives = CHECKED;

                    excalOS.ReinstallOSManully = UNCHECKED;

                    OperatingSystems.Add(excalOS);
                }
            }

            // Get the Image url and product name
            var images = App.ProductImages.Item2;
            try
            {
                // Keeps the newest image per osCode. Entries with a release date are sorted newest
                // first, grouped by osCode, and the first of each group is kept. For example,
                // three images where two share a code leave two entries, and the shared code keeps
                // its later release.
                images = images.Where(p => !string.IsNullOrWhiteSpace(p.releaseDate))
                               .OrderByDescending(p => Convert.ToDateTime(p.releaseDate))
                               .GroupBy(p => p.osCode)
                               .Select(p => p.First())
                               .ToList();
            }
            catch (Exception ex)
            {
                // If any date fails to convert, the error is logged and the unfiltered list is
                // used, so the checks in the loop below still apply to every item.
                LogWrapper.Logger.Error("when get the latest release date Image code error happen, the errormsg is " + ex.Message);
            }


            foreach (var img in images)
            {
                DateTime tempDate = DateTime.Now;
                // Skips entries with no osCode, no release date, or a date that TryParse cannot
                // read.
                if (!string.IsNullOrWhiteSpace(img.osCode?.ToString()) && !string.IsNullOrEmpty(img.releaseDate) && DateTime.TryParse(img.releaseDate, out tempDate))
                {
                    // Images whose osCodes list holds EXCAL, in any casing, are left out.
                    if (!img.osCodes.Exists(c => string.Equals(c, "EXCAL", StringComparison.OrdinalIgnoreCase)))
                    {
                        var imageLogo = OperatingSystemInfo.GetImageLogo(img);
                        var osInfo = new OperatingSystemInfo(false, imageLogo, img, true);

                        osInfo.RunHardwareDiagnostics = UNCHECKED;
                        osInfo.RepairSoftwareIssues = UNCHECKED;
                        osInfo.BackupData = UNCHECKED;
                        osInfo.GuidedHelpPostInstall = UNCHECKED;
                        osInfo.InstallTorritixApp = UNCHECKED;
                        osInfo.InstallTorritixDrives = UNCHECKED;

                        osInfo.ReinstallOSManully = CHECKED;

                        OperatingSystems.Add(osInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Clears isLoaded so returning to this page rebuilds the list.
        /// </summary>
        public void NavigateToNextPage()
        {

            isLoaded = false;
            Host.MoveForward(null);
        }

        private volatile String currentSOSSize = "";
        private void NavigateGoBack()
        {
            isLoaded = false;
            Host.MovePrevious(null);
        }

        /// <summary>
        /// Stores the chosen image on the host, where the download page reads it when it loads, and
        /// moves on only when the choice is not null.
        /// </summary>
        private void StartDownload(OperatingSystemInfo osInfo)
        {
            Host.SelectedOSInfo = osInfo;
            if (Host?.SelectedOSInfo != null)
            {
                NavigateToNextPage();
            }
        }

        private void OpenExcalHelpDoc()
        {
            Utility.OpenHelpDoc();
        }
    }
}
