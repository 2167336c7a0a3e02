/*
 * Drives the download step of the wizard. When its page loads, it takes the image and USB drive
 * chosen earlier from the host, resets the image and runs the image's own download command.
 * Progress then comes in through three messenger tokens. DownloadStarted records the start time
 * and keeps the machine awake. DownloadCancelling asks the user to confirm in a popup and sends
 * the answer back to the image. DownloadCompleted waits in the background until the image is no
 * longer pending; if the download was not cancelled, it allows sleep again, logs the elapsed time
 * and moves forward on the UI thread.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using utilities;
using WinIso2Usb.Constants;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;

namespace WinIso2Usb.ViewModels
{
    public class DownloadViewModel : OSRIStepPageBaseViewModel
    {
        /// <summary>
        /// Guards Loaded so a repeated Loaded event during the same visit does not restart the
        /// download; every navigation method resets it to false so the next visit starts fresh.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Overwritten when DownloadStarted arrives and subtracted from the current time on
        /// completion; a start at 10:00:00 and a finish at 10:25:30 logs 00:25:30.
        /// </summary>
        private DateTime startDownloadTime = DateTime.Now;

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand StartOverCmd { get; private set; }

        public OperatingSystemInfo SelectedOSInfo
        {
            get { return _selectedOSInfo; }
            set { Set(() => SelectedOSInfo, ref _selectedOSInfo, value); }
        }

        private OperatingSystemInfo _selectedOSInfo;

        public RemovableDriveInfo SelectedUSBInfo
        {
            get { return _selectedUSBInfo; }
            set { Set(() => SelectedUSBInfo, ref _selectedUSBInfo, value); }
        }

        private RemovableDriveInfo _selectedUSBInfo;

        public FlowDirection FlowDirection { get; set; }

        /// <summary>
        /// The handlers are registered by token, so only messages sent with these exact token
        /// strings reach this page.
        /// </summary>
        public DownloadViewModel(MainFrameViewModel parent) : base(parent, null)
        {
            LoadedCommand = new RelayCommand(Loaded);
            StartOverCmd = new RelayCommand(() => BackToHomePage());
            Messenger.Default.Register<OperatingSystemInfo>(this, "DownloadStarted", DownloadStarted);
            Messenger.Default.Register<OperatingSystemInfo>(this, "DownloadCancelling", DownloadCancelling);
            Messenger.Default.Register<OperatingSystemInfo>(this, "DownloadCompleted", DownloadCompleted);
        }

        /// <summary>
        /// Auto mode gets the auto heading and any other mode gets the advanced heading.
        /// </summary>
        public override void SetPageInfo()
        {
            if (Host.NavigationService.CurrentRunningMode == RunningMode.Auto)
            {
                Host.SetStepInfo(Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_AUTO, true);
            }
            else
            {
                Host.SetStepInfo(Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_ADVANCED, true);
            }
            Host.SetPageDescription(string.Empty, Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_CONTENT, string.Empty);
            Host.DisplayImage();
        }

        /// <summary>
        /// Runs once per visit: it sets the layout direction, adjusts the downloads folder, then
        /// starts the download for the host's selected image.
        /// </summary>
        private void Loaded()
        {
            if (isLoaded)
                return;

            isLoaded = true;


            // Set the direction of flow - to support RTL languages
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
                RaisePropertyChanged(nameof(FlowDirection));
            }

            // Update Downloads folder permissions to 
            // allow all users allow access to the Download folder
            var fullPath = Utility.GetDownloadsPath();
            // The permission change is skipped when the downloads path is empty or the folder does
            // not exist.
            if (!string.IsNullOrEmpty(fullPath) && System.IO.Directory.Exists(fullPath))
            {
                Utility.SetFolderToAdmin(fullPath);
            }

            // Reset clears state from an earlier attempt before DownloadCommand runs; both calls
            // are skipped when the host has no selected image.
            SelectedOSInfo = Host.SelectedOSInfo;
            SelectedOSInfo?.Reset();
            SelectedOSInfo?.DownloadCommand.Execute(null);

            SelectedUSBInfo = Host.SelectedUSBInfo;
        }

        /// <summary>
        /// Enables cancelling on the selected image and keeps the machine awake; sleep is allowed
        /// again only after a completion that was not cancelled.
        /// </summary>
        private void DownloadStarted(OperatingSystemInfo DownloadOSI)
        {
            startDownloadTime = DateTime.Now;

            SelectedOSInfo.IsCancelEnabled = true;
            Utility.DisableSleepMode();
        }


        /// <summary>
        /// Does not cancel by itself; it shows a Yes/Cancel popup, and the user's choice reaches
        /// the image through CancelPopupWindowsHandler.
        /// </summary>
        private void DownloadCancelling(OperatingSystemInfo DownloadOSI)
        {
            var message = Resources.STR_WARNING_CANCEL;

            Host.DialogService.ShowPopupLayer(message, PopupLayerViewModel.MessageBoxUIIcon.Info,
                                              PopupLayerViewModel.MessageBoxUIButton.YesCancel,
                                              CancelPopupWindowsHandler);
        }


        /// <summary>
        /// Passes the popup answer to the selected image; CancelAsync also calls it directly.
        /// </summary>
        public void CancelPopupWindowsHandler(bool isCancelClicked)
        {
            SelectedOSInfo?.DownloadCancelResponse(isCancelClicked);
        }

        /// <summary>
        /// Polls once per second on a background task, because the completion message can arrive
        /// while the image still reports IsPending.
        /// </summary>
        private void DownloadCompleted(OperatingSystemInfo DownloadOSI)
        {
            Task.Run(() =>
            {
                while (SelectedOSInfo.IsPending)
                {
                    Thread.Sleep(1000);
                }

                if (!SelectedOSInfo.IsCancelled)
                {
                    Thread.Sleep(1000);

                    // Stores the finished image's download URL in the shared system-info
                    // singleton.
                    Singleton<ExcalSystemInfo>.Instance.ImageUrl = DownloadOSI.DownloadUrl;
                    // Enable hibernate mode after ISO download is finished
                    Utility.EnableSleepMode();
                    TimeSpan totalDownloadTime = DateTime.Now.Subtract(startDownloadTime);
                    LogWrapper.Logger.Info("Download time total: " + totalDownloadTime.ToString(@"hh\:mm\:ss"));

                    // Navigation changes view-model state bound to the UI, so it is sent back to
                    // the dispatcher thread.
                    DispatcherHelper.RunAsync(() =>
                    {
                        NavigateToNextPage();
                    });
                }
            });
        }

        /// <summary>
        /// Before moving forward, it copies the OS code to the USB drive view model, sends the
        /// download record with the selected image's SwbId, flushes the delayed send queue and
        /// records the page name for the exit manager. NavigateToPreviousPage and BackToHomePage
        /// repeat these steps and differ only in the host move call.
        /// </summary>
        private void NavigateToNextPage()
        {

            MainViewModelLocator.USBDriveViewModel.OSCode = Singleton<DownloadManager>.Instance.OSCode;
            Singleton<DownloadManager>.Instance.SwbId = SelectedOSInfo.OSSwbId;
            Singleton<DownloadManager>.Instance.Send();
            Singleton<DelaySendQueue>.Instance.TrySendAll();
            Singleton<AppExitManager>.Instance.CurrentPage = "Download selection page";
            // Cleared before leaving so the next visit to this page runs Loaded again.
            isLoaded = false;
            Host.MoveForward(null);
            Messenger.Default.Send<ProcessStepsName>(ProcessStepsName.OperatingSystem, "SetProcessStepValue");
        }
        private void NavigateToPreviousPage()
        {

            MainViewModelLocator.USBDriveViewModel.OSCode = Singleton<DownloadManager>.Instance.OSCode;
            Singleton<DownloadManager>.Instance.SwbId = SelectedOSInfo.OSSwbId;
            Singleton<DownloadManager>.Instance.Send();
            Singleton<DelaySendQueue>.Instance.TrySendAll();
            Singleton<AppExitManager>.Instance.CurrentPage = "Download selection page";
            isLoaded = false;
            Host.MovePrevious(null);
            Messenger.Default.Send<ProcessStepsName>(ProcessStepsName.OperatingSystem, "SetProcessStepValue");
        }
        private void BackToHomePage()
        {

            MainViewModelLocator.USBDriveViewModel.OSCode = Singleton<DownloadManager>.Instance.OSCode;
            Singleton<DownloadManager>.Instance.SwbId = SelectedOSInfo.OSSwbId;
            Singleton<DownloadManager>.Instance.Send();
            Singleton<DelaySendQueue>.Instance.TrySendAll();
            Singleton<AppExitManager>.Instance.CurrentPage = "Download selection page";
            isLoaded = false;
            Host.MoveToStart(null);
            Messenger.Default.Send<ProcessStepsName>(ProcessStepsName.OperatingSystem, "SetProcessStepValue");
        }


        /// <summary>
        /// Adds a reset event to the host's close wait handles, then on a background task passes
        /// the answer to the image. When the answer cancels and this page is current, it polls
        /// every 100 ms until the download is no longer in progress, and only then sets the event.
        /// Anything waiting on those handles is therefore held until the download stops.
        /// </summary>
        public void CancelAsync(bool isCancelled)
        {
            var mre = new ManualResetEvent(false);
            Host.CloseWaitHandles.Add(mre);
            Task.Run(() =>
                     {
                         CancelPopupWindowsHandler(isCancelled);
                         // Wait while the download is requested or still downloading
                         if (isCancelled && Host.CurrentPage == MainViewModelLocator.DownloadViewModel)
                         {
                             while (Host.SelectedOSInfo.IsInProgress)
                             {
                                 Thread.Sleep(100);
                             }
                         }
                         mre?.Set();
                     });
        }
    }
}
