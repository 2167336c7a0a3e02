/*
 * Acts as the shell view model that hosts the step pages and owns the header, page indicator and
 * mode text. It moves between pages through the injected navigation service. The constructor
 * routes close requests from the header, the process guide pages and the startup layer to one
 * shared shutdown path, and routes the restart request to a reboot path. It also starts a
 * background check for a newer app version. Setting CurrentPage refreshes the mode switcher and
 * the page indicator, then lets the page publish its own step text. Shutdown waits on
 * CloseWaitHandles, stops telemetry, clears session files and exits the process.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using WinIso2Usb.Constants;
using WinIso2Usb.Helpers;
using WinIso2Usb.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using WinIso2Usb.Resx;
using utilities;
using WinIso2Usb.Utils.ExcaliburUtils;

namespace WinIso2Usb.ViewModels
{
    public class MainFrameViewModel : OSRIBaseViewModel , IOSRINavigatable
    {
        private bool _isMainFrameShown = true;
        private bool _isMainframeEnabled = true;
        private OSRIStepPageBaseViewModel _currentPage;
        private bool _isDialogShown = false;
        private bool _isStartupShown = false; //shows startup layer 
        /// <summary>
        /// Work that must finish before the app exits can add a ManualResetEvent here. CloseApp
        /// waits up to 10 seconds for all of them to be signaled before it exits. The list is
        /// public and has no locking, so adding handles while a close is in progress races with
        /// CloseApp copying the list.
        /// </summary>
        public List<ManualResetEvent> CloseWaitHandles = new List<ManualResetEvent>();

        #region [constructor]
        /// <summary>
        /// The header, pageIndicator and modeText arguments are each optional, and each one given
        /// gets this frame as its Parent. navigationService and dialogService are used without null
        /// checks, so they must be supplied; all five are registered in ViewModelLocator, which
        /// lets the container inject them.
        /// </summary>
        public MainFrameViewModel(HeaderViewModel header, PagingViewModel pageIndicator, ModeTextViewModel modeText, INavigationService navigationService, IDialogService dialogService)
        {
            NavigationService = navigationService;
            if (header != null)
            {
                header.Parent = this;
                Header = header;
                Header.OnCloseEvent += CloseApp;
                Header.TriggerAbout += Header_TriggerHelp;                
            }
            if (pageIndicator != null)
            {
                pageIndicator.Parent = this;
                PageIndicator = pageIndicator;
                // The page count depends on the current running mode, so ChangeRunningMode
                // recomputes it whenever the mode switches.
                PageIndicator.PageCount = NavigationService.CalculateCurrentModeSteps();
            }
            if (modeText != null)
            {
                modeText.Parent = this;
                ModeText = modeText;
            }
            // Every close button on the guide pages and on the startup layer ends in
            // CloseApp(true). The this-computer guide also sends its restart button to RestartPC.
            if (MainViewModelLocator.ProcessGuideViewModel != null)
            {
                MainViewModelLocator.ProcessGuideViewModel.OnCloseEvent += CloseApp;
            }
            if (MainViewModelLocator.ProcessGuideThisComputerViewModel != null)
            {
                MainViewModelLocator.ProcessGuideThisComputerViewModel.OnCloseEvent += CloseApp;
                MainViewModelLocator.ProcessGuideThisComputerViewModel.OnRestartEvent += RestartPC;
            }
            if (MainViewModelLocator.DialogService.StartupLayerViewModel != null)
            {
                MainViewModelLocator.DialogService.StartupLayerViewModel.OnCloseEvent += CloseApp;
            }

            DialogService = dialogService;
            // The event argument says whether a popup is now shown. When a popup closes, the main
            // frame is re-enabled, which undoes the disable done in Header_TriggerHelp.
            DialogService.ShowPopUpEvent += e =>
            {
                IsDialogShown = e;
                if (!e)
                {
                    IsMainframeEnabled = true;
                }
            };

            //Check for Excalibur updates
            Task.Run(() =>
            {
                // Runs on a worker thread so the constructor returns without waiting for the
                // version comparison. Any update popup is therefore raised from that worker
                // thread.
                Check4Updates();
            });
        }
        #endregion

        #region [public func and property]
        public HeaderViewModel Header
        {
            get; private set;
        }
        public PagingViewModel PageIndicator
        {
            get; private set;
        }
        public ModeTextViewModel ModeText
        {
            get; private set;
        }

        public OperatingSystemInfo SelectedOSInfo
        {
            get; internal set;
        }

        public RemovableDriveInfo SelectedUSBInfo
        {
            get; internal set;
        }

        public bool IsDownloadForThisComputer
        {
            get; internal set;
        }

        public IDialogService DialogService
        {
            get; private set;
        }

        public INavigationService NavigationService
        {
            get; private set;
        }

        public bool IsMainFrameShown
        {
            get
            {
                return _isMainFrameShown;
            }
            set
            {
                Set<bool>(ref _isMainFrameShown, value);
            }
        }

        public bool IsDialogShown // Dialog page
        { 
            get
            {
                return _isDialogShown;
            }
            set
            {
                Set(ref _isDialogShown, value);
            }
        }

        public bool IsMainframeEnabled //Main frame over lapping
        {
            get
            {
                return _isMainframeEnabled;
            }
            set
            {
                Set(ref _isMainframeEnabled, value);
            }
        }

        public bool IsStartupShown //show or hide startup layer
        {
            get
            {
                return _isStartupShown;
            }
            set
            {
                Set(ref _isStartupShown, value);
            }
        }

        public bool IsSetBoot2USBSuccessful
        {
            get; internal set;
        }

        /// <summary>
        /// The order matters: the indicator number is updated before SetPageInfo runs, so a page
        /// that calls SetStepInfo formats its step number from the new page. A null value is stored
        /// first and then throws at SetPageInfo.
        /// </summary>
        public OSRIStepPageBaseViewModel CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                ChangeModeSwitcherVisible();
                if (NavigationService.CurrentNavigationNode != null)
                {
                    PageIndicator.CurrentPage = NavigationService.CurrentNavigationNode.PageIndicatorNumber;
                }
                _currentPage.SetPageInfo();
            }
        }

        /// <summary>
        /// From the burn-image page, the number of nodes to skip depends on the selected OS. An OS
        /// that is IsExcaliburCapable with IsDownloadForThisComputer moves 3 nodes, a capable OS
        /// without it moves 2, and any other OS (or none selected) moves 1. In the Auto and
        /// Advanced lists built by ViewModelLocator, counting in append order, the nodes after
        /// BurnImagePage are SummaryPage, ProcessGuidePage and ProcessGuideThisComputerPage.
        /// </summary>
        public void MoveForward(object parameter = null)
        {
            if (CurrentPage is BurnImageViewModel)
            {
                if (SelectedOSInfo?.IsExcaliburCapable is true)
                {
                    if (IsDownloadForThisComputer == true)
                    {
                        NavigationService.MoveBySteps(3, parameter);
                    }
                    else
                    {
                        NavigationService.MoveBySteps(2, parameter);
                    }
                }
                else
                {
                    NavigationService.MoveBySteps(1, parameter);
                }
            }
            else
            {
                NavigationService.MoveBySteps(1, parameter);
            }

        }
        /// <summary>
        /// Outside Local mode, going back from the burn-image page moves two nodes. This passes
        /// over DownloadPage, which sits just before BurnImagePage in the Auto and Advanced lists.
        /// The Local list has no DownloadPage, so it steps back one node.
        /// </summary>
        public void MovePrevious(object parameter = null)
        {

            if (CurrentPage is BurnImageViewModel && NavigationService.CurrentRunningMode != RunningMode.Local)
            {
                NavigationService.MoveBySteps(-2, parameter);
            }
            else
            {
                NavigationService.MoveBySteps(-1, parameter);
            }

        }
        /// <summary>
        /// Syncs the header with the current mode and resets the indicator to 0 before returning to
        /// the start with the Step navigation type.
        /// </summary>
        public void MoveToStart(object parameter = null)
        {
            Header.RunningMode = NavigationService.CurrentRunningMode;
            PageIndicator.CurrentPage = 0;
            NavigationService.ReturnToStart(NavigationType.Step, parameter);
        }
        /// <summary>
        /// With hasIndex, the step number comes from the resource format applied to
        /// PageIndicator.CurrentPage, so the indicator must already hold the new page (the
        /// CurrentPage setter makes sure of this). Without hasIndex, the number text is emptied.
        /// StepInfoText is always the number text followed by the step text.
        /// </summary>
        public void SetStepInfo(string stepInfo, bool hasIndex = true)
        {
            if (hasIndex)
            {
                string format = Resources.STR_PAGE_TITLE_FORMAT;
                ModeText.StepNumberText = string.Format(format, (PageIndicator.CurrentPage));
                ModeText.StepText = stepInfo;
            }
            else
            {
                ModeText.StepNumberText = string.Empty;
                ModeText.StepText = stepInfo;
            }
            ModeText.StepInfoText = ModeText.StepNumberText + ModeText.StepText;
        }

        public void SetPageDescription(String title, string paragraph1, string paragraph2)
        {
            PageIndicator.WelcomeText = title;
            PageIndicator.DescribeText1 = paragraph1;
            PageIndicator.DescribeText2 = paragraph2;
        }

        /// <summary>
        /// Toggles between Auto and Advanced. Local counts as Advanced here, so it switches to
        /// Auto. Any other mode is left unchanged.
        /// </summary>
        public void SwitchMode()
        {
            if (NavigationService != null)
            {
                if (NavigationService.CurrentRunningMode == RunningMode.Advanced || NavigationService.CurrentRunningMode == RunningMode.Local)
                {
                    ChangeRunningMode(RunningMode.Auto);
                }
                else if (NavigationService.CurrentRunningMode == RunningMode.Auto)
                {
                    ChangeRunningMode(RunningMode.Advanced);
                }
            }
        }

        /// <summary>
        /// This method and the two below set the note frame and the computer image frame together,
        /// so at most one of them is visible at a time.
        /// </summary>
        public void HideNoteAndImage()
        {
            PageIndicator.NoteFrame = Visibility.Collapsed;
            PageIndicator.ComputerFrame = Visibility.Collapsed;
        }

        public void DisplayNote()
        {
            PageIndicator.NoteFrame = Visibility.Visible;
            PageIndicator.ComputerFrame = Visibility.Collapsed;
        }

        public void DisplayImage()
        {
            PageIndicator.NoteFrame = Visibility.Collapsed;
            PageIndicator.ComputerFrame = Visibility.Visible;
        }

        public void UpdateComputerInfo(string platformName, string serviceTag, string computerIcon, string modelId)
        {
            PageIndicator.PlatformName = platformName;
            PageIndicator.ServiceTag = serviceTag;
            PageIndicator.ImageUrl = computerIcon;
            PageIndicator.ModelId = modelId;
        }
        #endregion

        #region [private func]
        
        /// <summary>
        /// The header's mode switcher is shown only while the product page is current.
        /// </summary>
        private void ChangeModeSwitcherVisible()
        {
            if (_currentPage != null && _currentPage is ProductPageViewModel)
            {
                Header.ShowModeSwitcher = true;
            }
            else
            {
                Header.ShowModeSwitcher = false;
            }

        }
        /// <summary>
        /// The navigation mode is set first because CalculateCurrentModeSteps reads it. Telemetry
        /// records Local under the Advanced name.
        /// </summary>
        public void ChangeRunningMode(RunningMode mode)
        {
            NavigationService.CurrentRunningMode = mode;
            PageIndicator.PageCount = NavigationService.CalculateCurrentModeSteps();
            RunningMode runningMode = NavigationService.CurrentRunningMode;
            if (runningMode == RunningMode.Local)
            {
                runningMode = RunningMode.Advanced;
            }

            Singleton<Telemetry.AppExitManager>.Instance.AppMode = runningMode.ToString();
        }
    
        //check for updates of JalreLor
        public void Check4Updates()
        {
            //Check if ToolCab store is higher than current app
            if(ExcalOSRecoveryUpdate.IsLessThanMinVersion() == true)
            {
                //Shows new update available message
                DialogService.ShowPopupLayer(Resources.STR_DELLOSRECOVERTOOL_UPDATE, PopupLayerViewModel.MessageBoxUIIcon.Info, PopupLayerViewModel.MessageBoxUIButton.Update, ShutdownnUpdate);
            }
        }

        //Update JalreLor to latest version
        private void ShutdownnUpdate(bool isUpdate)
        {
            // Only an "update" answer acts. CloseApp returns as soon as it has started its own
            // exit task, so the browser launch that follows runs while shutdown is in progress.
            if (isUpdate == true) {
                Task.Run(() =>
                {
                   CloseApp(true);
                   System.Diagnostics.Process.Start("https://support.vendor.example/osrecovery");
                });
            }
        }
        #endregion

        #region[Help]
        public System.Windows.Input.ICommand HelpCloseBtnCommand
        {
            get; private set;
        }

        /// <summary>
        /// Disables the main frame while the about box is open. The ShowPopUpEvent handler in the
        /// constructor re-enables it when the popup closes.
        /// </summary>
        private void Header_TriggerHelp(object sender, bool e)
        {
            IsMainframeEnabled = false;
            DialogService.ShowPopupAboutBox();
        }

        private void OnHelpClose()
        {
            OnHelpTrigger(false);
        }
        /// <summary>
        /// true shows an empty wait popup with no buttons, and false closes whatever popup layer is
        /// open.
        /// </summary>
        private void OnHelpTrigger(bool isOpen)
        {
            if (isOpen)
            {
                DialogService.ShowPopupLayer(string.Empty, PopupLayerViewModel.MessageBoxUIIcon.Wait, PopupLayerViewModel.MessageBoxUIButton.Empty);
            }
            else
            {
                DialogService.ClosePopupLayer();
            }
        }
        #endregion

        #region [Close Torritix OSR]
        /// <summary>
        /// A false argument does nothing. The closing wait popup is skipped when the process guide
        /// has already set IsClosing. The actual shutdown runs on a worker thread so the UI thread
        /// can keep rendering the popup while it waits.
        /// </summary>
        private void CloseApp(bool needClose)
        {
            if (needClose)
            {
                if (MainViewModelLocator.ProcessGuideViewModel.IsClosing==false)
                {
                    DialogService.ShowPopupLayer(Resources.STR_GUIDE_CLOSING, PopupLayerViewModel.MessageBoxUIIcon.Wait, PopupLayerViewModel.MessageBoxUIButton.Empty);
                }
                Task.Run(() =>
                {
                    if (CloseWaitHandles.Count > 0)
                    {
                        WaitHandle[] waitHandles = CloseWaitHandles.ToArray();
                        // The timeout result is ignored: after 10000 ms the shutdown goes on even
                        // if some handles were never signaled.
                        WaitHandle.WaitAll(waitHandles, 10000);
                    }
                    StopTelemetryService();
                    Singleton<AppSessionManager>.Instance.ClearSessionFiles();
                    Environment.Exit(Environment.ExitCode);
                });
            }
        }

        /// <summary>
        /// Stops the client, records the current session data, then tries a batch send. The send is
        /// waited on for at most 3000 ms; if it takes longer, shutdown continues without it.
        /// </summary>
        private void StopTelemetryService()
        {
            if (App.PlatinumService != null)
            {
                App.PlatinumService.StopClient();
            }
            SendCurrentTelemetryData();
            Task.Run(() => SendAll()).Wait(3000);
            
        }


        private void SendCurrentTelemetryData()
        {
            Singleton<Telemetry.AppExitManager>.Instance.IsClosedByUser = true;
            Singleton<Telemetry.AppExitManager>.Instance.SendCurrentTelemetryData();
        }

        /// <summary>
        /// Returns true when there is no service or the batch send completes. It returns false only
        /// when an exception is thrown, and that exception is logged. StopTelemetryService does not
        /// read the result.
        /// </summary>
        private bool SendAll()
        {
            bool result = false;
            try
            {
                if (App.PlatinumService != null)
                {
                    App.PlatinumService.Client.SendBatchEvents();
                }
                result = true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(e.Message + e.StackTrace);
            }
            return result;
        }
#endregion

#region [Restart for This Computer Mode]
        /// <summary>
        /// The needClose argument is not read. Telemetry is stopped before the reboot call, but
        /// unlike CloseApp this path does not wait on CloseWaitHandles or clear session files.
        /// </summary>
        private void RestartPC(bool needClose)
        {
            Task.Run(() =>
            {
                StopTelemetryService();
                OSUtilities.Reboot(2);
            });
        }
#endregion
    }
}
