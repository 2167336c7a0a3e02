/*
 * Backs the device-selection step, where the user targets this computer (its service tag read from
 * the system), another computer (by a typed tag or number), or a local ISO file. Each tag lookup
 * goes through GetProductImagesAsync. It calls the esupport images service, stores the result in
 * App.ProductImages, the ExcalSystemInfo singleton and webResponse, and turns the error code into
 * a validation message. InputState and ThisDeviceState then decide whether NextCommand can run. On
 * Next, Advanced and Local modes navigate straight away; other modes run a BackgroundWorker that
 * picks a recovery branch (DSP reboot, an SOS option, or the newest image) before navigating. Each
 * lookup replaces the shared cts, and selection changes and popup cancels cancel it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using EsupportServiceClientLib;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using utilities;
using WinIso2Usb.Constants;
using WinIso2Usb.Models;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;

namespace WinIso2Usb.ViewModels
{
    /// <summary>
    /// Works as a page of the step host: it reads and writes Host state (running mode, selected OS,
    /// download target, popups) and sends telemetry through the ProductPageTelemetryManager
    /// singleton.
    /// </summary>
    public class ProductPageViewModel : OSRIStepPageBaseViewModel
    {
        #region Constants

        /// <summary>
        /// CanExecuteSearchST rejects any input shorter than this, IsServiceTag and Is7digital
        /// require exactly this length, and ValidateMsg uses it to choose between the two
        /// express-code hints.
        /// </summary>
        public const int SERVICE_TAG_LENGTH = 7;

        public const int SERVER_NO_MIN_LENGTH = 10;
        /// <summary>
        /// Input length cap used whenever the input is not a 7-character tag containing a letter;
        /// it is restored after a cancelled lookup or on invalid input so the user can type either
        /// kind of identifier.
        /// </summary>
        public const int SERVER_NO_MAX_LENGTH = 11;

        #endregion

        #region Fields

        /// <summary>
        /// Token source for the lookup in progress. Each other-computer search and each recovery
        /// run replaces it, and GetProductImagesAsync sets it to null after it finishes, so most
        /// reads use the null-conditional operator.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Passed to AppSessionManager when Reset asks for a fresh application session id.
        /// </summary>
        private static readonly string SessionAppMnemonic = "osritool";

        /// <summary>
        /// Last service response, assigned only when GetProductImagesAsync finishes without an
        /// exception; later read for tag, model, model id and telemetry.
        /// </summary>
        private EsupportServiceClientLib.EsupportResponse webResponse;

        /// <summary>
        /// Branch chosen by the last best-recovery run; written from worker and pool threads.
        /// </summary>
        private BestRecoveryBranch recoveryBranch = BestRecoveryBranch.NONE;
        /// <summary>
        /// OS choice found by FindSOSBestRecovery or FindNoSOSBestRecovery; when it is non-null
        /// after an online search it becomes Host.SelectedOSInfo before navigation.
        /// </summary>
        private OperatingSystemInfo bestRecovery;
        /// <summary>
        /// Runs the best-recovery search off the UI thread; its IsBusy flag keeps Next disabled and
        /// prevents a second start.
        /// </summary>
        private BackgroundWorker bestRecoveryBW;
        /// <summary>
        /// Placeholder icons loaded from application resources, shown when no platform image can be
        /// loaded for a tag.
        /// </summary>
        private BitmapImage imgCheckedHolder;
        private BitmapImage imgUncheckedHolder;

        private AppExitManager appExitManagerInstance;

        #endregion

        #region Constructor

        /// <summary>
        /// Wires commands and the worker, then applies the starting state: the this-device option
        /// is enabled only when Utility.IsTorritix returns true.
        /// </summary>
        public ProductPageViewModel(MainFrameViewModel parent, OSRIModeViewModel osriVM) : base(parent, osriVM)
        {
            bestRecoveryBW = new BackgroundWorker();
            appExitManagerInstance = Singleton<AppExitManager>.Instance;

            IsThisComputerServiceTagValid = false;
            isTorritix = Utility.IsTorritix();
            // When this is false, the IsThisDeviceEnabled setter sets an unsupported message
            // (routed to ThisDeviceValidateMsg because no device is selected yet) and forces
            // ThisDeviceState to the error state.
            IsThisDeviceEnabled = isTorritix;
            // Starts at the larger limit so the user can type either a 7-character tag or a longer
            // number.
            InputMaxLength = SERVER_NO_MAX_LENGTH;

            ThisDeviceCheckedCommand = new RelayCommand(ThisDeviceChecked);
            OtherDeviceCheckedCommand = new RelayCommand(OtherDeviceChecked);
            STInputGotFocusCommand = new RelayCommand(STInputGotFocus);
            // Next and Cancel use predicates; the InputState and ThisDeviceState setters and the
            // worker's completion call RaiseCanExecuteChanged so the buttons refresh.
            NextCommand = new RelayCommand(OnNextCommand, CanExecuteNext);
            CancelCommand = new RelayCommand(OnCancelCommand, CanExecuteCancel);
            SearchSTCommand = new RelayCommand(OnSearchSTCommand, CanExecuteSearchST);

            Singleton<ProductPageTelemetryManager>.Instance.Initialize();

            // Mirrors the page layout when the UI culture reads right to left.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            appExitManagerInstance.CurrentPage = "Device Select page";
            appExitManagerInstance.AppMode = OSRIMode?.RunningMode.ToString();

            // Cancellation support must be on, otherwise the CancelAsync call in
            // CancelPopupWindowsHandler would throw.
            bestRecoveryBW.WorkerSupportsCancellation = true;
            bestRecoveryBW.DoWork += BestRecoveryBW_DoWork;
            bestRecoveryBW.RunWorkerCompleted += BestRecoveryBW_RunWorkerCompleted;

            imgCheckedHolder = System.Windows.Application.Current.Resources["imgComputerCheckSource"] as BitmapImage;
            imgUncheckedHolder = System.Windows.Application.Current.Resources["imgComputerUncheckSource"] as BitmapImage;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Advanced and Local modes show the preference-selection texts and hide the note; every
        /// other mode shows the select-a-computer texts and the note.
        /// </summary>
        public override void SetPageInfo()
        {
            if ((Host.NavigationService.CurrentRunningMode == RunningMode.Advanced) ||
                (Host.NavigationService.CurrentRunningMode == RunningMode.Local))
            {
                Host.SetStepInfo(Resx.Resources.STR_STEP_0_SELECT_PREFERENCE, false);
                Host.SetPageDescription(string.Empty, string.Format(Resx.Resources.STR_STEP_0_SELECT_PREFERENCE_CONTENT_1, SystemInfo.GetCurrentLogonName()), Resx.Resources.STR_STEP_0_SELECT_PREFERENCE_CONTENT_2);
                Host.HideNoteAndImage();
            }
            else
            {
                Host.SetStepInfo(Resx.Resources.STR_STEP_1_SELECT_A_COMPUTER, true);
                Host.SetPageDescription(string.Format(Resx.Resources.STR_STEP_1_SELECT_A_COMPUTER_CONTENT_1, SystemInfo.GetCurrentLogonName()), Resx.Resources.STR_STEP_1_SELECT_A_COMPUTER_CONTENT_2, Resx.Resources.STR_STEP_1_SELECT_A_COMPUTER_CONTENT_3);
                Host.DisplayNote();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the page to its starting state. InputServiceTag is assigned before InputState
        /// because its setter moves InputState to TAG_GET; the later assignment brings it back to
        /// INIT. Clearing UploadImageSelected also sets IsThisDeviceChecked to null, which cancels
        /// any running lookup.
        /// </summary>
        public void Reset()
        {
            UploadImageSelected = false;
            DownloadImageSelected = false;
            IsThisDeviceChecked = null;
            InputServiceTag = string.Empty;
            _isNextClicked = false;
            UploadImagePath = string.Empty;
            InputState = ProductProgressState.PROGRESS_INIT;
            ThisDeviceState = ProductProgressState.PROGRESS_INIT;
            App.DownloadImage = null;
            Host.SelectedOSInfo = null;

            recoveryBranch = BestRecoveryBranch.NONE;
            bestRecovery = null;

            // Starts a new application session id for the exit manager.
            Singleton<AppExitManager>.Instance.AppSession = Singleton<AppSessionManager>.Instance.GetApplicationSessionId(SessionAppMnemonic, true);
        }

        /// <summary>
        /// Starts the lookup for this computer's own tag without awaiting it.
        /// </summary>
        public void InitThisComputerInfo()
        {
            CheckThisDeviceServiceTagAsync();
        }

        #endregion

        #region Properties

        #region Common Options

        private bool? isThisDeviceChecked;
        /// <summary>
        /// Three-state selection: true means this computer, false means another computer, and null
        /// means neither, as after Reset or when uploading an image.
        /// </summary>
        public bool? IsThisDeviceChecked
        {
            get { return isThisDeviceChecked; }
            set
            {
                // Returning early on an unchanged value keeps repeated assignments, such as each
                // focus of the tag box, from restarting lookups or cancelling work.
                if (IsThisDeviceChecked == value) return;
                Set(() => IsThisDeviceChecked, ref isThisDeviceChecked, value);
                // Clear the service tag input validation state after the switch button
                // turned between local and other computer
                if (value == true)
                {
                    // Choosing this computer closes open tooltips, starts its lookup unless one is
                    // already running, and selects the download path.
                    Messenger.Default.Send(this, "CloseTooltips");
                    ThisDeviceChecked();
                    DownloadImageSelected = true;
                }
                else if (value == false)
                {
                    // Choosing another computer cancels any pending other-computer lookup and
                    // marks the input as needing a search, so Next stays disabled until a new
                    // search succeeds.
                    Host.IsDownloadForThisComputer = false;
                    cts?.Cancel();
                    InputState = ProductProgressState.PROGRESS_TAG_GET;
                    DownloadImageSelected = true;
                }
                else
                {
                    cts?.Cancel();
                }

                // Both icon getters depend on the selection, so the view must refetch them.
                RaisePropertyChanged(() => ThisComputerIcon);
                RaisePropertyChanged(() => OtherComputerIcon);
            }
        }

        private string _uploadImagePath;
        /// <summary>
        /// Every assignment checks the path again through CheckUploadImage, which sets or clears
        /// App.DownloadImage and Host.SelectedOSInfo.
        /// </summary>
        public string UploadImagePath
        {
            get { return _uploadImagePath; }
            set
            {
                Set(() => UploadImagePath, ref _uploadImagePath, value);

                CheckUploadImage();
            }
        }

        private string modelId;
        public string ModelId
        {
            get { return modelId; }
            set { Set(() => ModelId, ref modelId, value); }
        }

        private string platformName;
        public string PlatformName
        {
            get { return platformName; }
            set { Set(() => PlatformName, ref platformName, value); }
        }

        private string _otherPlatformName;
        public string OtherPlatformName
        {
            get { return _otherPlatformName; }
            set { Set(() => OtherPlatformName, ref _otherPlatformName, value); }
        }

        private string inputServiceTag;
        /// <summary>
        /// Each edit resets InputState to TAG_GET, which drops any earlier validation.
        /// CanExecuteSearchST is called only for its side effect of adjusting InputMaxLength; its
        /// result is discarded.
        /// </summary>
        public string InputServiceTag
        {
            get { return inputServiceTag; }
            set
            {
                Set(() => InputServiceTag, ref inputServiceTag, value);
                InputState = ProductProgressState.PROGRESS_TAG_GET;
                CanExecuteSearchST();
            }
        }

        private string otherServiceTag;
        public string OtherServiceTag
        {
            get { return otherServiceTag; }
            set { Set(() => OtherServiceTag, ref otherServiceTag, value); }
        }

        private bool isServiceTagInvalid;
        public bool IsServiceTagInvalid
        {
            get { return isServiceTagInvalid; }
            set { Set(() => IsServiceTagInvalid, ref isServiceTagInvalid, value); }
        }

        private ProductProgressState inputState;
        /// <summary>
        /// IsServiceTagInvalid follows this state: only VALIDATE_ERR marks the input invalid, and
        /// every other state clears the mark.
        /// </summary>
        public ProductProgressState InputState
        {
            get { return inputState; }
            set
            {
                Set(() => InputState, ref inputState, value);

                if (value == ProductProgressState.PROGRESS_TAG_VALIDATE_ERR)
                {
                    IsServiceTagInvalid = true;
                }
                else
                {
                    IsServiceTagInvalid = false;
                }

                NextCommand?.RaiseCanExecuteChanged();
            }
        }

        private ProductProgressState thisDeviceState;
        /// <summary>
        /// While the this-device option is disabled, any assigned value is replaced by
        /// VALIDATE_ERR, so Next cannot pass for this device.
        /// </summary>
        public ProductProgressState ThisDeviceState
        {
            get { return thisDeviceState; }
            set
            {
                if (!IsThisDeviceEnabled)
                {
                    value = ProductProgressState.PROGRESS_TAG_VALIDATE_ERR;
                }
                Set(() => ThisDeviceState, ref thisDeviceState, value);
                NextCommand?.RaiseCanExecuteChanged();
            }
        }

        private string validateMsg;
        /// <summary>
        /// Routes a message by selection: when another computer is selected it goes to this
        /// property; when the selection is true or null it goes to ThisDeviceValidateMsg. For
        /// another computer, the 404.101 message is replaced by an express-code hint: a 7-character
        /// input gets the try-express-code text, any other length gets the no-express-code text.
        /// </summary>
        public string ValidateMsg
        {
            get { return validateMsg; }
            set
            {
                if (IsThisDeviceChecked == false)
                {
                    if (value == Resx.Resources.STR_ERROR_CODE_404_101)
                    {
                        if (InputServiceTag.Length == SERVICE_TAG_LENGTH)
                        {
                            Set(() => ValidateMsg, ref validateMsg, Resx.Resources.STR_TRY_EXPRESS_CODE);
                        }
                        else
                        {
                            Set(() => ValidateMsg, ref validateMsg, Resx.Resources.STR_NO_EXPRESS_CODE);
                        }
                        return;
                    }
                    Set(() => ValidateMsg, ref validateMsg, value);
                }
                else
                {
                    ThisDeviceValidateMsg = value;
                }
            }
        }

        private string thisDeviceValidateMsg;
        public string ThisDeviceValidateMsg
        {
            get { return thisDeviceValidateMsg; }
            set { Set(() => ThisDeviceValidateMsg, ref thisDeviceValidateMsg, value); }
        }

        private int inputMaxLength;
        public int InputMaxLength
        {
            get => inputMaxLength;
            set => Set(() => InputMaxLength, ref inputMaxLength, value);
        }

        private string thisServiceTag;
        public string ThisServiceTag
        {
            get { return thisServiceTag; }
            set { Set(() => ThisServiceTag, ref thisServiceTag, value); }
        }

        /// <summary>
        /// Set while CheckThisDeviceServiceTagAsync runs, so ThisDeviceChecked does not start a
        /// second lookup.
        /// </summary>
        private bool isThisDeviceChecking = false;

        private bool isThisDeviceEnabled;
        /// <summary>
        /// Disabling sets an unsupported message and forces ThisDeviceState to error; enabling does
        /// not reset either of them.
        /// </summary>
        public bool IsThisDeviceEnabled
        {
            get { return isThisDeviceEnabled; }
            set
            {
                Set(() => IsThisDeviceEnabled, ref isThisDeviceEnabled, value);
                if (!value)
                {
                    ValidateMsg = Resx.Resources.STR_NOT_SUPPORT_NON_TORRITIX;
                    ThisDeviceState = ProductProgressState.PROGRESS_TAG_VALIDATE_ERR;
                }
            }
        }

        private bool isThisComputerServiceTagValid;
        /// <summary>
        /// CheckThisDeviceServiceTagAsync sets this to true after a successful lookup, after an
        /// error, and after a cancel while another computer is selected, and it sets it back to
        /// false when a lookup starts.
        /// </summary>
        public bool IsThisComputerServiceTagValid
        {
            get { return isThisComputerServiceTagValid; }
            set { Set(() => IsThisComputerServiceTagValid, ref isThisComputerServiceTagValid, value); }
        }

        private bool uploadImageSelected;
        /// <summary>
        /// Clears the device selection first, which cancels any lookup through the
        /// IsThisDeviceChecked setter. Selecting upload while in Advanced mode switches the host to
        /// Local mode.
        /// </summary>
        public bool UploadImageSelected
        {
            get { return uploadImageSelected; }
            set
            {
                IsThisDeviceChecked = null;
                Set(() => UploadImageSelected, ref uploadImageSelected, value);

                if (value && Host.NavigationService.CurrentRunningMode == RunningMode.Advanced)
                {
                    Host.ChangeRunningMode(RunningMode.Local);
                }
            }
        }

        private bool downloadImageSelected;
        /// <summary>
        /// Selecting download while in Local mode switches the host back to Advanced mode; the two
        /// setters toggle the mode in opposite directions.
        /// </summary>
        public bool DownloadImageSelected
        {
            get { return downloadImageSelected; }
            set
            {
                Set(() => DownloadImageSelected, ref downloadImageSelected, value);

                if (value && Host.NavigationService.CurrentRunningMode == RunningMode.Local)
                {
                    Host.ChangeRunningMode(RunningMode.Advanced);
                }
            }
        }

        #endregion

        #region Other Computer

        private BitmapImage thisComputerIcon;
        /// <summary>
        /// Computed on every read: the platform image for ThisServiceTag is used only when the file
        /// loads and the lookup succeeded; otherwise the checked or unchecked placeholder follows
        /// the selection, with null counting as unchecked. A value passed to the setter is replaced
        /// on the next read.
        /// </summary>
        public BitmapImage ThisComputerIcon
        {
            get
            {
                string filename = Utility.GetSystemImageLocalPath(ThisServiceTag);

                if (GetPlatformImage(filename) != null && ThisDeviceState == ProductProgressState.PROGRESS_TAG_VALIDATE_OK)
                {
                    thisComputerIcon = GetPlatformImage(filename);
                }
                else if (!IsThisDeviceChecked.GetValueOrDefault())
                {
                    thisComputerIcon = imgUncheckedHolder;
                }
                else
                {
                    thisComputerIcon = imgCheckedHolder;
                }

                return thisComputerIcon;
            }
            set
            {
                Set(() => ThisComputerIcon, ref thisComputerIcon, value);
            }
        }

        private BitmapImage otherComputerIcon;
        /// <summary>
        /// Same rule for the other computer, based on InputState; the checked placeholder is shown
        /// only when IsThisDeviceChecked is exactly false, so both true and null show the unchecked
        /// one.
        /// </summary>
        public BitmapImage OtherComputerIcon
        {
            get
            {
                string filename = Utility.GetSystemImageLocalPath(OtherServiceTag);

                if (GetPlatformImage(filename) != null && InputState == ProductProgressState.PROGRESS_TAG_VALIDATE_OK)
                {
                    otherComputerIcon = GetPlatformImage(filename);
                }
                else
                {
                    if (IsThisDeviceChecked != false)
                    {
                        otherComputerIcon = imgUncheckedHolder;
                    }
                    else
                    {
                        otherComputerIcon = imgCheckedHolder;
                    }
                }

                return otherComputerIcon;
            }
            set
            {
                Set(() => OtherComputerIcon, ref otherComputerIcon, value);
            }
        }

        #endregion

        #region Command

        public RelayCommand ThisDeviceCheckedCommand { get; private set; }

        public RelayCommand OtherDeviceCheckedCommand { get; private set; }

        public RelayCommand STInputGotFocusCommand { get; private set; }

        public RelayCommand NextCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand SearchSTCommand { get; private set; }

        #endregion

        #region IsTorritix

        private bool isTorritix;
        /// <summary>
        /// The setter writes the field without raising a change notification.
        /// </summary>
        public bool IsTorritix
        {
            get => isTorritix;
            set => isTorritix = value;
        }

        #endregion

        /// <summary>
        /// Set only in the constructor and raises no change notification.
        /// </summary>
        public FlowDirection FlowDirection { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called from the command and from the IsThisDeviceChecked setter; it marks the host
        /// download as being for this computer even when a lookup is already running and none is
        /// started.
        /// </summary>
        public void ThisDeviceChecked()
        {
            LogWrapper.Logger.Info("ProductPageViewModel.ThisDeviceChecked entry.");
            Host.IsDownloadForThisComputer = true;
            if (!isThisDeviceChecking)
            {
                CheckThisDeviceServiceTagAsync();
            }
            LogWrapper.Logger.Info("ProductPageViewModel.ThisDeviceChecked leave.");
        }

        /// <summary>
        /// Marks the download as being for another computer and searches the current input; an
        /// input that does not pass CanExecuteSearchST resets the input state instead.
        /// </summary>
        private void OtherDeviceChecked()
        {
            Host.IsDownloadForThisComputer = false;
            CheckOtherServiceTagAsync(InputServiceTag);
        }

        /// <summary>
        /// Set by Next and cleared by CancelPopupWindowsHandler or Reset. While it is set, both
        /// CanExecuteNext and CanExecuteCancel return false.
        /// </summary>
        private bool _isNextClicked = false;
        private void OnNextCommand()
        {
            _isNextClicked = true;

            // Renames the current navigation node to ProductPage when it still reads PrivacyPage
            // before moving on.
            if (Host.NavigationService.CurrentNodeName == "PrivacyPage")
            {
                Host.NavigationService.CurrentNodeName = "ProductPage";
            }

            // Advanced and Local modes move on with the selection already made; other modes first
            // search for a best recovery behind a wait popup whose Cancel goes to
            // CancelPopupWindowsHandler.
            if ((Host.NavigationService.CurrentRunningMode == RunningMode.Advanced) ||
                (Host.NavigationService.CurrentRunningMode == RunningMode.Local))
            {
                NavigateToNextPage();
            }
            else
            {
                // RunWorkerAsync throws on a busy BackgroundWorker, so a second click during a
                // search does nothing.
                if (!bestRecoveryBW.IsBusy)
                {
                    Host.DialogService.ShowPopupLayer(Resx.Resources.STR_OVERLAY_TITLE_1,
                        PopupLayerViewModel.MessageBoxUIIcon.Wait,
                        PopupLayerViewModel.MessageBoxUIButton.Cancel,
                        CancelPopupWindowsHandler);

                    bestRecoveryBW.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Upload needs App.DownloadImage, which CheckUploadImage sets only for an existing .iso
        /// file. Download needs the selected side validated: for example DownloadImageSelected
        /// true, IsThisDeviceChecked false and InputState VALIDATE_OK gives true, while the same
        /// case with IsThisDeviceChecked true and ThisDeviceState GET gives false.
        /// </summary>
        private bool CanExecuteNext()
        {
            if (!_isNextClicked)
            {
                if (bestRecoveryBW.IsBusy) return false;

                if (UploadImageSelected && App.DownloadImage != null)
                {
                    return true;
                }

                if (DownloadImageSelected)
                {
                    if (IsThisDeviceChecked != null)
                    {
                        if ((IsThisDeviceChecked == true && ThisDeviceState == ProductProgressState.PROGRESS_TAG_VALIDATE_OK) ||
                           (IsThisDeviceChecked == false && InputState == ProductProgressState.PROGRESS_TAG_VALIDATE_OK))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Clearing the tag makes the following OtherDeviceChecked fail CanExecuteSearchST, which
        /// cancels any pending lookup and resets the cap, state, tag and name.
        /// </summary>
        private void OnCancelCommand()
        {
            if (InputState != ProductProgressState.PROGRESS_INIT && IsThisDeviceChecked == false)
            {
                InputServiceTag = null;
                OtherDeviceChecked();
            }
        }

        /// <summary>
        /// Cancel is offered only for the other-computer path with a non-empty tag whose state has
        /// left INIT, and not after Next.
        /// </summary>
        private bool CanExecuteCancel()
        {
            if (!_isNextClicked)
            {
                if (InputState != ProductProgressState.PROGRESS_INIT)
                {
                    if (IsThisDeviceChecked == false)
                    {
                        if (!string.IsNullOrEmpty(InputServiceTag))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Searches the typed tag through the same path used when the other computer is selected.
        /// </summary>
        private void OnSearchSTCommand()
        {
            CheckOtherServiceTagAsync(InputServiceTag);
        }

        /// <summary>
        /// Decides whether a search is allowed and narrows the input cap as a side effect.
        /// Examples: "AB12345" contains a letter, so the cap becomes 7 and the result is true;
        /// "1234567" has no letter but has a digit, so the cap is 11 and the result is true;
        /// "12345678" fits neither form and gives false; anything shorter than 7 gives false
        /// without touching the cap.
        /// </summary>
        private bool CanExecuteSearchST()
        {
            if (string.IsNullOrWhiteSpace(InputServiceTag) || InputServiceTag.Length < SERVICE_TAG_LENGTH)
            {
                return false;
            }

            if (IsServiceTag(InputServiceTag))
            {
                InputMaxLength = SERVICE_TAG_LENGTH;
            }
            else if (Is7digital(InputServiceTag) || Is10to11digital(InputServiceTag))
            {
                InputMaxLength = SERVER_NO_MAX_LENGTH;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the host the chosen computer's name, tag, local image path and model id. For
        /// another computer it passes the typed tag with the image path of the tag returned by the
        /// service. It then sends telemetry, advances the step indicator and moves forward; it is
        /// also called from the recovery continuation thread.
        /// </summary>
        private void NavigateToNextPage()
        {
            if (isThisDeviceChecked.GetValueOrDefault())
            {
                Host.UpdateComputerInfo(PlatformName, ThisServiceTag, Utility.GetSystemImageLocalPath(ThisServiceTag), ModelId);
            }
            else if (isThisDeviceChecked == false)
            {
                Host.UpdateComputerInfo(OtherPlatformName, InputServiceTag, Utility.GetSystemImageLocalPath(OtherServiceTag), ModelId);
            }

            GenerateNormalTelemetryData();

            Singleton<AppExitManager>.Instance.CurrentPage = "Download selection page";
            Messenger.Default.Send(ProcessStepsName.OperatingSystem, "SetProcessStepValue");

            Host.MoveForward();
        }

        /// <summary>
        /// Popup callback: a Cancel stops the worker and the current lookup; either way Next
        /// becomes possible again.
        /// </summary>
        private void CancelPopupWindowsHandler(bool isCancelClicked)
        {
            if (isCancelClicked)
            {
                bestRecoveryBW.CancelAsync();
                cts?.Cancel();
            }

            _isNextClicked = false;
        }

        /// <summary>
        /// Focusing the tag box selects the other-computer option; the guard avoids going through
        /// the setter when it is already selected.
        /// </summary>
        private void STInputGotFocus()
        {
            if (IsThisDeviceChecked != false)
            {
                IsThisDeviceChecked = false;
            }
        }

        /// <summary>
        /// Accepts only an existing file whose extension is .iso in any case, for example
        /// "win.ISO". Any other path clears both App.DownloadImage and Host.SelectedOSInfo.
        /// </summary>
        private void CheckUploadImage()
        {
            string ext = Path.GetExtension(UploadImagePath);
            if (string.IsNullOrWhiteSpace(ext) || ext.ToLowerInvariant() != ".iso")
            {
                App.DownloadImage = null;
                Host.SelectedOSInfo = null;
            }
            else if (File.Exists(UploadImagePath))
            {
                // A custom image is not tied to any device, so the stored service tag is cleared
                // and a "Custom Image" model is built from the path and the file size.
                Singleton<ExcalSystemInfo>.Instance.ServiceTag = null;
                App.DownloadImage = new ImageInfo(UploadImagePath, string.Empty);

                EsupportImageModel image = new EsupportImageModel
                {
                    url = UploadImagePath,
                    size = new FileInfo(UploadImagePath).Length,
                    title = "Custom Image"
                };

                Host.SelectedOSInfo = new OperatingSystemInfo(false, string.Empty, image, false);
            }
            else
            {
                App.DownloadImage = null;
                Host.SelectedOSInfo = null;
            }
        }

        /// <summary>
        /// Reads this computer's tag from the system. When it is empty, nothing else happens beyond
        /// the state changes above, and ThisDeviceState stays at GET. The lookup uses
        /// CancellationToken.None, so selection changes do not cancel it. Placeholder name and
        /// model values are shown while the request runs.
        /// </summary>
        private async void CheckThisDeviceServiceTagAsync()
        {
            isThisDeviceChecking = true;
            IsThisComputerServiceTagValid = false;
            ThisDeviceState = ProductProgressState.PROGRESS_TAG_GET;
            Singleton<ExcalSystemInfo>.Instance.ServiceTag = SystemInfo.GetServiceTag();

            if (!string.IsNullOrEmpty(Singleton<ExcalSystemInfo>.Instance.ServiceTag))
            {
                ThisServiceTag = string.Empty;
                PlatformName = Resx.Resources.STR_NOT_AVALIABLE;
                ModelId = Resx.Resources.STR_NOT_AVALIABLE;

                ThisDeviceState = ProductProgressState.PROGRESS_TAG_VALIDATING;
                RaisePropertyChanged(() => ThisComputerIcon);

                var result = await GetProductImagesAsync(Singleton<ExcalSystemInfo>.Instance.ServiceTag, CancellationToken.None);

                // Either result counts as validated: the tag, model and model id shown are taken
                // from the stored service response.
                if (result == GetImageResult.ExcalNotSupport || result == GetImageResult.Success)
                {
                    IsThisComputerServiceTagValid = true;
                    ThisDeviceState = ProductProgressState.PROGRESS_TAG_VALIDATE_OK;
                    ThisServiceTag = webResponse?.serviceTag;
                    PlatformName = webResponse?.model;

                    // A null or empty model id is shown as the not-available text.
                    if (webResponse?.modelId == null || webResponse?.modelId == string.Empty)
                    {
                        ModelId = Resx.Resources.STR_NOT_AVALIABLE;
                    }
                    else
                    {
                        ModelId = webResponse?.modelId;
                    }
                }
                else if (result == GetImageResult.Error)
                {
                    // Computer validation Error
                    IsThisComputerServiceTagValid = true;
                    ThisDeviceState = ProductProgressState.PROGRESS_TAG_VALIDATE_ERR;
                }
                else if (result == GetImageResult.Canceled)
                {
                    if (IsThisDeviceChecked == false)
                    {
                        IsThisComputerServiceTagValid = true;
                        ThisDeviceState = ProductProgressState.PROGRESS_INIT;
                    }
                }
            }

            isThisDeviceChecking = false;

            RaisePropertyChanged(() => ThisComputerIcon);
        }

        /// <summary>
        /// Searches another computer's tag. Cancelling the previous source and creating a new one
        /// means only the latest search can finish as valid. The tag is stored in ExcalSystemInfo
        /// before the request, and the previous tag and name are cleared before the result is
        /// applied.
        /// </summary>
        private async void CheckOtherServiceTagAsync(string tag)
        {
            if (CanExecuteSearchST())
            {
                cts?.Cancel();
                cts = new CancellationTokenSource();

                // update UI
                InputState = ProductProgressState.PROGRESS_TAG_VALIDATING;
                RaisePropertyChanged(() => OtherComputerIcon);

                Singleton<ExcalSystemInfo>.Instance.ServiceTag = tag;

                var result = await GetProductImagesAsync(Singleton<ExcalSystemInfo>.Instance.ServiceTag, cts.Token);

                OtherServiceTag = null;
                OtherPlatformName = null;

                // ExcalNotSupport and Success are handled the same way: the input is validated and
                // the tag, model and model id come from the stored response.
                if (result == GetImageResult.ExcalNotSupport)
                {
                    InputState = ProductProgressState.PROGRESS_TAG_VALIDATE_OK;
                    OtherServiceTag = webResponse?.serviceTag;
                    OtherPlatformName = webResponse?.model;

                    if (webResponse?.modelId == null || webResponse?.modelId == string.Empty)
                    {
                        ModelId = Resx.Resources.STR_NOT_AVALIABLE;
                    }
                    else
                    {
                        ModelId = webResponse?.modelId;
                    }
                }
                else if (result == GetImageResult.Success)
                {
                    InputState = ProductProgressState.PROGRESS_TAG_VALIDATE_OK;
                    OtherServiceTag = webResponse?.serviceTag;
                    OtherPlatformName = webResponse?.model;

                    if (webResponse?.modelId == null || webResponse?.modelId == string.Empty)
                    {
                        ModelId = Resx.Resources.STR_NOT_AVALIABLE;
                    }
                    else
                    {
                        ModelId = webResponse?.modelId;
                    }    
                }
                else if (result == GetImageResult.Error)
                {
                    InputState = ProductProgressState.PROGRESS_TAG_VALIDATE_ERR;
                }
                else if (result == GetImageResult.Canceled)
                {
                    // A cancelled search returns the input to its editable state with the larger
                    // cap.
                    InputMaxLength = SERVER_NO_MAX_LENGTH;
                    InputState = ProductProgressState.PROGRESS_TAG_GET;
                }
            }
            else
            {
                // Invalid input cancels any pending search and clears the results shown.
                cts?.Cancel();

                InputMaxLength = SERVER_NO_MAX_LENGTH;
                InputState = ProductProgressState.PROGRESS_TAG_GET;
                OtherServiceTag = null;
                OtherPlatformName = null;
            }

            RaisePropertyChanged(() => OtherComputerIcon);
        }

        /// <summary>
        /// Calls the images service and returns Success, Error or Canceled. ProductImages records
        /// whether this device was selected (false when the selection is null), the image list and
        /// the returned tag. A non-200 code still continues after sending error telemetry and
        /// resetting ExcalSystemInfo. Success stands only if FindNoSOSBestRecovery finds an image
        /// or the response is capable and SOS options exist; otherwise the result is Error.
        /// </summary>
        private async Task<GetImageResult> GetProductImagesAsync(string st, CancellationToken token)
        {
            GetImageResult result;
            try
            {
                LogWrapper.Logger.Info("Begin ProductPageViewModel.GetImages.");

                // call the esupport service ws
                EsupportResponse imageResult = await EsupportServiceClientFactory.
                    CreateEApiServiceClient(Utils.ExcaliburUtils.ExcalDownloadSettings.esupportServiceEnvironmentKind, EsupportServiceClientFactory.EsupportServiceRevisionKind.production).
                    GetImagesV1Async(st, token);

                if (IsThisDeviceChecked != null)
                {
                    App.ProductImages = new Tuple<bool, List<EsupportImageModel>, string>(IsThisDeviceChecked.Value, imageResult.images, imageResult?.serviceTag ?? "");
                }
                else
                {
                    App.ProductImages = new Tuple<bool, List<EsupportImageModel>, string>(false, imageResult.images, imageResult?.serviceTag ?? "");
                }

                LogWrapper.Logger.Info("ProductPageViewModel.GetImages result code: " + imageResult.errorCode);
                SetValidateMsg(imageResult.errorCode);

                if (imageResult.errorCode != "200")
                {
                    GenerateErrorTelemetryData(st, "null", imageResult.errorCode);
                    await Singleton<ExcalSystemInfo>.Instance.Reset();
                }

                result = GetImageResult.Success;

                // FindNoSOSBestRecovery also stores its pick in bestRecovery as a side effect of
                // this check.
                if (FindNoSOSBestRecovery() == BestRecoveryBranch.PUREOS ||
                    (imageResult.isExcaliburCapable.GetValueOrDefault() && Utils.ExcaliburUtils.ExcalDownloadSettings.GetSOSReocveryOption(false).Count > 0))
                {
                    await Singleton<ExcalSystemInfo>.Instance.UpdateAsync(imageResult, token);
                }
                else
                {
                    result = GetImageResult.Error;
                }

                webResponse = imageResult;
                // Checked after webResponse is stored, so a cancellation that arrives late still
                // turns into Canceled through the catch below.
                token.ThrowIfCancellationRequested();
                cts = null;
            }
            catch (OperationCanceledException oce)
            {
                LogWrapper.Logger.Info("ProductPageViewModel.GetImages: " + oce.ToString());
                result = GetImageResult.Canceled;
            }
            catch (Exception ex)
            {
                // Any other failure is treated as code 500, which shows the server-down message.
                SetValidateMsg("500");
                GenerateErrorTelemetryData(st, "null", "500");
                LogWrapper.Logger.Fatal("Exception occurred in ProductPageViewModel.GetImages: " + ex.ToString());
                cts = null;
                result = GetImageResult.Error;
            }
            return result;
        }

        /// <summary>
        /// Maps a service error code to the text shown; for example "403" and "500" both give the
        /// server-down text, and a null or unknown code falls to the default unable-to-connect
        /// text.
        /// </summary>
        private void SetValidateMsg(string errorCode)
        {
            switch (errorCode)
            {
                case "200":
                    ValidateMsg = null;
                    break;
                case "404.101":
                    ValidateMsg = Resx.Resources.STR_ERROR_CODE_404_101;
                    break;
                case "404.102":
                    ValidateMsg = Resx.Resources.STR_ERROR_CODE_404_102;
                    break;
                case "404.103":
                    ValidateMsg = Resx.Resources.STR_ERROR_CODE_404_103;
                    break;
                case "404.104":
                    ValidateMsg = Resx.Resources.STR_ERROR_CODE_404_104;
                    break;
                case "403":
                case "500":
                    ValidateMsg = Resx.Resources.STR_ERROR_CODE_SERVER_DOWN;
                    break;
                default:
                    ValidateMsg = Resx.Resources.STR_UNABLE_CONNECT_BACKEND;
                    break;
            }
        }

        /// <summary>
        /// The pattern is not anchored, so a 7-character string with at least one letter passes:
        /// "AB12345" is true, "1234567" is false.
        /// </summary>
        private bool IsServiceTag(string tag)
        {
            return ((!string.IsNullOrEmpty(tag)) && (tag.Length == SERVICE_TAG_LENGTH) && Regex.IsMatch(tag, "[a-zA-Z]"));
        }

        /// <summary>
        /// Needs only one digit among 7 characters, so "1234567" is true, and so is "AB12345";
        /// CanExecuteSearchST tests IsServiceTag first.
        /// </summary>
        private bool Is7digital(string tag)
        {
            return ((!string.IsNullOrEmpty(tag)) && (tag.Length == SERVICE_TAG_LENGTH) && Regex.IsMatch(tag, "[0-9]"));
        }

        /// <summary>
        /// Not anchored and without a length limit: any run of ten or more consecutive digits
        /// matches, for example "12345678901"; InputMaxLength limits what can be typed.
        /// </summary>
        private bool Is10to11digital(string tag)
        {
            return ((!string.IsNullOrEmpty(tag)) && Regex.IsMatch(tag, "[0-9]{10,11}"));
        }

        #region Best Recovery

        /// <summary>
        /// DSP means a reboot into DSP, SOS means a recovery option from the service, and PUREOS
        /// means the newest plain image.
        /// </summary>
        private enum BestRecoveryBranch
        {
            NONE,
            DSP,
            SOS,
            PUREOS,
            CANCELLED
        }

        /// <summary>
        /// Runs on the worker thread. It picks the tag for the current selection, creates a new cts
        /// and clears the previous result. When ShouldGoDSP holds, it offers a restart popup
        /// handled by RebootToDSP; otherwise the online search blocks this thread until it finishes
        /// or is cancelled.
        /// </summary>
        private void BestRecoveryBW_DoWork(object sender, DoWorkEventArgs e)
        {
            string st = string.Empty;

            if (isThisDeviceChecked.GetValueOrDefault())
            {
                st = ThisServiceTag;
            }
            else if (isThisDeviceChecked == false)
            {
                st = OtherServiceTag;
            }

            LogWrapper.Logger.Info($"ProductPageViewModel FindBestRecovery, serviceTag is {st}");

            cts = new CancellationTokenSource();
            bestRecovery = null;
            recoveryBranch = BestRecoveryBranch.NONE;

            try
            {
                if (ShouldGoDSP())
                {
                    if (cts?.IsCancellationRequested == false)
                    {
                        recoveryBranch = BestRecoveryBranch.DSP;
                        Host.DialogService.ShowPopupLayer(Resx.Resources.STR_OVERLAY_TITLE_2,
                            PopupLayerViewModel.MessageBoxUIIcon.OK,
                            PopupLayerViewModel.MessageBoxUIButton.Restart,
                            RebootToDSP);
                    }
                }
                else
                {
                    FindBestRecoveryOnline(st);
                }
            }
            catch (Exception)
            {
                // The condition holds when cts is null or cancelled; in those cases the branch is
                // reset. Either way the popup is closed.
                if (cts?.IsCancellationRequested != false)
                {
                    recoveryBranch = BestRecoveryBranch.NONE;
                }

                Host.DialogService.ClosePopupLayer();
            }
        }

        /// <summary>
        /// True only for this computer on Windows 10 or later with a main SOS version of at least
        /// 4.1: "4.1" gives true, "4.0.9" gives false, and a version that does not parse gives
        /// false.
        /// </summary>
        private bool ShouldGoDSP()
        {
            if (IsThisDeviceChecked.GetValueOrDefault() && SystemInfo.IsWin10orLater())
            {
                var mainSosVersion = OSUtilities.GetMainSOSVersion();
                Version osVersion = null;
                if (Version.TryParse(mainSosVersion, out osVersion) && osVersion >= new Version(4, 1))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The worker is no longer busy, so Next must be re-evaluated.
        /// </summary>
        private void BestRecoveryBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NextCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// First tries the SOS search (blocking on its Result) and falls back to the newest image.
        /// The continuation stops if cts is null or cancelled. With a parent and a chosen recovery,
        /// it selects it and navigates; otherwise it shows a connection error whose OK clears
        /// _isNextClicked. Wait on the cts token blocks the caller and throws
        /// OperationCanceledException when cts is cancelled.
        /// </summary>
        private void FindBestRecoveryOnline(string serviceTag)
        {
            Task.Run(() =>
            {
                recoveryBranch = FindSOSBestRecovery(serviceTag).Result;

                if (recoveryBranch == BestRecoveryBranch.NONE)
                {
                    recoveryBranch = FindNoSOSBestRecovery();
                }

            }).ContinueWith(t =>
            {
                if (cts?.Token.IsCancellationRequested != false)
                {
                    recoveryBranch = BestRecoveryBranch.NONE;
                    return;
                }

                if (HasParent && bestRecovery != null)
                {
                    Host.SelectedOSInfo = bestRecovery;
                    NavigateToNextPage();
                    Host.DialogService.ClosePopupLayer();
                }
                else
                {
                    Host.DialogService.ClosePopupLayer();

                    String msg = Resx.Resources.STR_WARNING_CANT_CONNECT_BACKEND;

                    Host.DialogService.ShowPopupLayer(msg,
                        PopupLayerViewModel.MessageBoxUIIcon.Error,
                        PopupLayerViewModel.MessageBoxUIButton.OK,
                        CancelPopupWindowsHandler);
                }
            }).Wait(cts.Token);
        }

        /// <summary>
        /// Popup callback for the DSP offer. Declining runs the online search on a pool thread
        /// behind a cancellable wait popup. Accepting shows a popup without buttons, sets the boot
        /// target to DSP and reboots; if setting the boot target fails, an error popup's OK falls
        /// back to the online search.
        /// </summary>
        private void RebootToDSP(bool isRestart)
        {
            if (!isRestart)
            {
                Host.DialogService.ShowPopupLayer(Resx.Resources.STR_OVERLAY_TITLE_1,
                    PopupLayerViewModel.MessageBoxUIIcon.Wait,
                    PopupLayerViewModel.MessageBoxUIButton.Cancel,
                    CancelPopupWindowsHandler);

                Task.Run(() =>
                {
                    recoveryBranch = BestRecoveryBranch.NONE;
                    FindBestRecoveryOnline(ThisServiceTag);
                });
            }
            else
            {
                Host.DialogService.ShowPopupLayer(Resx.Resources.STR_OVERLAY_TITLE_2,
                    PopupLayerViewModel.MessageBoxUIIcon.Wait,
                    PopupLayerViewModel.MessageBoxUIButton.Empty,
                    null);

                Task.Run(() =>
                {
                    if (OSUtilities.SetBootToDSP())
                    {
                        // Cancels the worker and lookup and re-enables Next before the reboot
                        // call.
                        CancelPopupWindowsHandler(true);

                        OSUtilities.Reboot();
                    }
                    else
                    {
                        LogWrapper.Logger.Error("Fail to change boot sequence to DSP!");
                        Host.DialogService.ShowPopupLayer(Resx.Resources.STR_BOOT_TO_DSP_FAIL,
                            PopupLayerViewModel.MessageBoxUIIcon.Error,
                            PopupLayerViewModel.MessageBoxUIButton.OK,
                            e =>
                            {
                                Host.DialogService.ShowPopupLayer(Resx.Resources.STR_OVERLAY_TITLE_1,
                                    PopupLayerViewModel.MessageBoxUIIcon.Wait,
                                    PopupLayerViewModel.MessageBoxUIButton.Cancel,
                                    CancelPopupWindowsHandler);

                                Task.Run(() =>
                                {
                                    recoveryBranch = BestRecoveryBranch.NONE;
                                    FindBestRecoveryOnline(ThisServiceTag);
                                });
                            });
                    }
                });
            }
        }

        /// <summary>
        /// Queries the service with the shared cts token, overwrites ProductImages with a false
        /// device flag, updates ExcalSystemInfo and sends telemetry. A system that is not capable
        /// gives NONE; otherwise the first SOS option is stored. The result is SOS exactly when
        /// bestRecovery is non-null at the end, including after a caught exception.
        /// </summary>
        private async Task<BestRecoveryBranch> FindSOSBestRecovery(string serviceTag)
        {
            try
            {
                var imageResult = await EsupportServiceClientFactory.
                    CreateEApiServiceClient(Utils.ExcaliburUtils.ExcalDownloadSettings.esupportServiceEnvironmentKind, EsupportServiceClientFactory.EsupportServiceRevisionKind.production).
                    GetImagesV1Async(serviceTag, cts.Token);

                LogWrapper.Logger.Debug($"ProductPageViewModel GetImageResponse, serviceTag is {serviceTag}, errorCode is {imageResult?.errorCode}");
                SetValidateMsg(imageResult?.errorCode);

                // update the ProductImages from server
                App.ProductImages = new Tuple<bool, List<EsupportImageModel>, string>(false, imageResult.images, imageResult.serviceTag);

                await Singleton<ExcalSystemInfo>.Instance.UpdateAsync(imageResult, cts.Token);

                GenerateNormalTelemetryData();

                if (!Singleton<ExcalSystemInfo>.Instance.IsExcaliburCapable.GetValueOrDefault())
                {
                    return BestRecoveryBranch.NONE;
                }

                var recoveryOptions = Utils.ExcaliburUtils.ExcalDownloadSettings.GetSOSReocveryOption(false);
                bestRecovery = recoveryOptions.Count == 0 ? null : recoveryOptions[0];
            }
            catch (OperationCanceledException)
            {
                LogWrapper.Logger.Warn("ProductPageViewModel FindSOSBestRecovery, cancel operation");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"ProductPageViewModel FindSOSBestRecovery, exception is {ex}");
            }

            return (bestRecovery == null ? BestRecoveryBranch.NONE : BestRecoveryBranch.SOS);
        }

        /// <summary>
        /// Keeps images with a release date and OS code, orders them newest first and groups them
        /// by OS code; the first item of the first group is the newest image overall. Example: X
        /// 2020, Y 2022 and X 2023 are ordered as X 2023, Y 2022, X 2020, so X 2023 is chosen. An
        /// unparseable date throws and is caught, giving NONE.
        /// </summary>
        private BestRecoveryBranch FindNoSOSBestRecovery()
        {
            try
            {
                if (App.ProductImages == null || App.ProductImages.Item2?.Any() != true)
                {
                    return BestRecoveryBranch.NONE;
                }

                var groupedItems = App.ProductImages.Item2
                    .Where(p => !string.IsNullOrWhiteSpace(p.releaseDate) && !string.IsNullOrWhiteSpace(p.osCode?.ToString()))
                    .OrderByDescending(p => Convert.ToDateTime(p.releaseDate))
                    .GroupBy(p => p.osCode);

                EsupportImageModel firstItem = groupedItems?.Select(p => p.First()).FirstOrDefault();

                if (firstItem == null)
                {
                    return BestRecoveryBranch.NONE;
                }

                string imageLogo = OperatingSystemInfo.GetImageLogo(firstItem);
                bestRecovery = new OperatingSystemInfo(false, imageLogo, firstItem);

                return BestRecoveryBranch.PUREOS;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("FindNoSOSBestRecovery() occurred an error with detail: {0}", ex));
                return BestRecoveryBranch.NONE;
            }
        }

        #endregion


        #region Telemetry

        /// <summary>
        /// Classifies the selection for telemetry; only the other-computer case attaches the
        /// service response, and an upload is counted only when the header's running mode is Local.
        /// </summary>
        private void GenerateNormalTelemetryData()
        {
            var st = SelectDevice.NotSelected;
            string serviceTag = string.Empty;
            EsupportResponse esupportResponse = null;

            if (isThisDeviceChecked == true)
            {
                st = SelectDevice.ThisComputer;
                serviceTag = ThisServiceTag;
            }
            else if (isThisDeviceChecked == false)
            {
                st = SelectDevice.OtherComputer;
                esupportResponse = webResponse;
                serviceTag = InputServiceTag;
            }
            else if (uploadImageSelected && Host.Header.RunningMode == RunningMode.Local)
            {
                st = SelectDevice.UploadLocalImage;
            }

            // Clears cached telemetry before setting the new fields and sending them.
            Singleton<ProductPageTelemetryManager>.Instance.RemoveCachedData();
            Singleton<ProductPageTelemetryManager>.Instance.Device = st;
            Singleton<ProductPageTelemetryManager>.Instance.IsTorritix = isTorritix;
            Singleton<ProductPageTelemetryManager>.Instance.WebResponse = esupportResponse;
            Singleton<ProductPageTelemetryManager>.Instance.SearchServiceTag = serviceTag;

            Singleton<ProductPageTelemetryManager>.Instance.Send();
        }

        /// <summary>
        /// Sends an error event with the searched tag, the given geo value and the error code; the
        /// callers in this class pass the literal string "null" for the geo value.
        /// </summary>
        private void GenerateErrorTelemetryData(string st, string ge, string err)
        {
            Singleton<ProductPageTelemetryManager>.Instance.RemoveCachedData();
            Singleton<ProductPageTelemetryManager>.Instance.SearchServiceTag = st;
            Singleton<ProductPageTelemetryManager>.Instance.Geold = ge;
            Singleton<ProductPageTelemetryManager>.Instance.ErrorCode = err;

            Singleton<ProductPageTelemetryManager>.Instance.Send();
        }

        #endregion
        /// <summary>
        /// Reads the whole file into memory. OnLoad caching decodes it during EndInit, so both
        /// streams can be disposed; Freeze makes the image usable from other threads, and a clone
        /// is returned. Any failure, such as a missing file, is logged and returns null, and the
        /// icon getters then fall back to a placeholder.
        /// </summary>
        private BitmapImage GetPlatformImage(string img)
        {
            BitmapImage bm;
            try
            {
                using (Stream imageStreamSource = new FileStream(img, FileMode.Open, FileAccess.Read))
                {
                    byte[] imgByteArray = new byte[imageStreamSource.Length];
                    imageStreamSource.Read(imgByteArray, 0, imgByteArray.Length);
                    using (MemoryStream stream = new MemoryStream(imgByteArray))
                    {
                        bm = new BitmapImage();
                        bm.BeginInit();
                        bm.StreamSource = stream;
                        bm.CacheOption = BitmapCacheOption.OnLoad;
                        bm.EndInit();
                        bm.Freeze();
                        return bm.Clone();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Get PlatformImage error: " + ex.Message);
                return null;
            }
        }

        #endregion
    }
}
