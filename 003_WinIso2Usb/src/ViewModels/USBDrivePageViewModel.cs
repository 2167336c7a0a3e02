/*
 * Drives the USB drive selection step. It lists USB-attached disks through WMI, keeps that list
 * current by watching WMI device events, checks the chosen drive against the image size and
 * minimum sizes, and gates the Next command. Loaded runs once per visit, guarded by isLoaded, and
 * loads image details and the drive list on a background task. Going back, moving forward or a
 * RunningMode change message clears isLoaded, so the next Loaded runs again. Setting
 * RemovableDriveList or SelectedRemovableDrive reruns the space check and refreshes Next. Online
 * mode takes sizes from Host.SelectedOSInfo, while Local mode uses App.DownloadImage and adds a
 * GPT/MBR choice passed to MoveForward.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using System.Globalization;
using GalaSoft.MvvmLight.Messaging;
using System.Text.RegularExpressions;
using System.Management;

using WinIso2Usb.Constants;
using WinIso2Usb.Utils;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;
using TranslationExtensionAPI;
using System.IO;

namespace WinIso2Usb.ViewModels
{
    public class USBDrivePageViewModel : OSRIStepPageBaseViewModel
    {
        /// <summary>
        /// Smallest DiskSize accepted when the image is Excalibur. It is compared directly against
        /// RemovableDriveInfo.DiskSize in CheckSelectedDriveHasEnoughSpace.
        /// </summary>
        private const float MIN_DISK_SIZE = 14;
        /// <summary>
        /// Smallest DiskSize accepted outside Local mode for non-Excalibur images, using the same
        /// comparison against DiskSize.
        /// </summary>
        private const float MIN_OSDISK_SIZE = 4.7f;

        /// <summary>
        /// Saos resource path
        /// </summary>
        public const string Resource_PATH = "Resources\\";
        /// <summary>
        /// Saos icon file name
        /// </summary>
        public const string SAOS_ICONNAME = "SAOS.ico";
        /// <summary>
        /// Saos autorun file name
        /// </summary>
        public const string SAOS_AUTORUNNAME = "AUTORUN.inf";
        /// <summary>
        /// saos icon full path
        /// </summary>
        public const string SAOS_ICONPATH = Resource_PATH + SAOS_ICONNAME;
        /// <summary>
        /// saos autorun full path
        /// </summary>
        public const string SAOS_AUTORUNPATH = Resource_PATH + SAOS_AUTORUNNAME;
        /// <summary>
        /// saos cyberel icon file name
        /// </summary>
        public const string SAOS_CYBEREL_ICONNAME = "SAOSCyberel.ico";
        /// <summary>
        /// saos cyberel icon full path
        /// </summary>
        public const string SAOS_CYBEREL_ICONPATH = Resource_PATH + SAOS_CYBEREL_ICONNAME;
        /// <summary>
        /// The usb drive view is loaded
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// OSInfo retruned from server
        /// </summary>
        private OperatingSystemInfo _selectedOSInfo;

        /// <summary>
        /// Created and started from the constructor. It is only stopped and disposed by Dispose,
        /// through RemoveUsbDriveDetect.
        /// </summary>
        private ManagementEventWatcher wmiEventWatcher;

        public OperatingSystemInfo SelectedOSInfo
        {
            get { return _selectedOSInfo; }
            set { Set(ref _selectedOSInfo, value);}
        }

        /// <summary>
        /// Normal download process : Download OS
        /// Local Media Creator : Create Media
        /// </summary>
        public string NextButtonText
        {
            get
            {
                // Local mode writes an existing image, so the button reads as a burn action. Other
                // modes label it as a download.
                if (Host.NavigationService.CurrentRunningMode == RunningMode.Local)
                {
                    return TranslationManager.Instance.Translate("STR_BURN_OS")?.ToString();
                }
                else
                {
                    return TranslationManager.Instance.Translate("STR_DOWNLOAD")?.ToString();
                }
            }
        }

        public USBDrivePageViewModel(MainFrameViewModel parent, OSRIModeViewModel osriVM) : base(parent, osriVM)
        {
            // A RunningMode change makes the cached page state stale. Clearing isLoaded forces the
            // next Loaded to reload the image and drive list for the new mode.
            Messenger.Default.Register<PropertyChangedMessage<RunningMode>>(this, (e) =>
            {
                isLoaded = false;
            });
            // Commands and the WMI watcher are only created at run time, not in the designer.
            if (!IsInDesignMode)
            {
                LoadedCommand = new RelayCommand(Loaded);
                BackCommand = new RelayCommand(BackToPreviousPage);
                NextCommand = new RelayCommand(GoToNextPage, canGoNext);
                OpenExcalHelpDocCommand = new RelayCommand(OpenExcalHelpDoc);
                // The watcher starts at construction, so device events can arrive before Loaded.
                // The RemovableDriveList setter skips its checks until isLoaded is true.
                InitUsbDriveDetect();
            }
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void OpenExcalHelpDoc()
        {
            Utility.OpenHelpDoc();
        }

        /// <summary>
        /// Set Window info, it will be called by summary page.
        /// </summary>
        public override void SetPageInfo()
        {
            // Only a page hosted in the main frame updates the shared header. Local mode hides the
            // note and image, and other modes show the image.
            if (HasParent)
            {
                Host.SetStepInfo(Resources.STR_STEP_2_SELECT_USB_DRIVE, true);
                Host.SetPageDescription(string.Empty, Resources.STR_STEP_2_SELECT_USB_DRIVE_CONTENT_1, Resources.STR_STEP_2_SELECT_USB_DRIVE_CONTENT_2);
                if(Host.NavigationService.CurrentRunningMode == RunningMode.Local)
                {
                    Host.HideNoteAndImage();
                }else
                {
                    Host.DisplayImage();
                }
            }
        }

        /// <summary>
        /// init page data.
        /// </summary>
        private void Loaded()
        {
            // Guards against reloading on each Loaded event. A reload happens only after something
            // clears isLoaded.
            if (isLoaded)
                return;
            isLoaded = true;
            // Each fresh visit starts with the format warning unchecked and the progress and
            // creation states back at startup and idle.
            IsWarningChecked = false;
            UserState = UserProgress.PROGRESS_STARTUP;
            CreationState = MediaCreationState.MC_IDLE;
            // WMI enumeration can be slow, so it runs off the UI thread. The properties it sets
            // raise their change notifications from that pool thread.
            Task.Run(() =>
            {
                InitImageFile();
                RemovableDriveList = DetectRemovableDrives();
            });
            // Assigned synchronously, so the OS info is bound before the background task finishes.
            SelectedOSInfo = Host.SelectedOSInfo;
        }
        #region public parameters

        /// <summary>
        /// Right to left flow direction
        /// </summary>
        public FlowDirection FlowDirection { get; set; }

        public MediaCreationState CreationState
        {
            get
            {
                return creationState;
            }

            set
            {
                Set(ref creationState, value);
            }
        }

        public UserProgress UserState
        {
            get
            {
                return userState;
            }

            set
            {
                Set(ref userState, value);
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }

            set
            {
                Set(ref hasError, value);
            }
        }

        public USBDriveErrorType ErrorType
        {
            get
            {
                return errorType;
            }

            set
            {
                Set(ref errorType, value);
                // HasError is true only for the not-enough-space error. Any other ErrorType,
                // including NONE, clears it.
                HasError = (ErrorType == USBDriveErrorType.ERR_NOT_ENOUGH_SPACE) ? true : false;
            }
        }

        public string DriveBoxText
        {
            get
            {
                return driveBoxText;
            }

            set
            {
                Set(ref driveBoxText, value);
            }
        }

        public ObservableCollection<RemovableDriveInfo> RemovableDriveList
        {
            get
            {
                return removableDriveList;
            }

            set
            {
                Set(ref removableDriveList, value);
                // Before Loaded, or when the watcher fires while the page is not loaded, the list
                // is stored but not validated.
                if (!isLoaded)
                {
                    return;
                }
                int numRemovableDrives = removableDriveList.Count;
                // Every new list first clears the error and resets the button text. This
                // overwrites the refresh text DetectRemovableDrives set, and then reruns the space
                // check only when there is at least one drive.
                ErrorType = USBDriveErrorType.NONE;
                DriveBoxText = Resources.STR_SELECT_USB_DRIVE;
                if (numRemovableDrives > 0)
                {
                    CheckSelectedDriveHasEnoughSpace();
                }
                // Both the partition selector visibility and the Next button depend on the list,
                // so both are refreshed after each replacement.
                RaisePropertyChanged(() => ShowPartitionStyleSelection);
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<string> ISOPartitionStyles
        {
            get
            {
                // Built on first read, and rebuilt if the collection was emptied. GPT is listed
                // first, then MBR.
                if(isoPartitionStyles == null || isoPartitionStyles.Count == 0)
                {
                    isoPartitionStyles = new ObservableCollection<string>();
                    isoPartitionStyles.Add("GPT");
                    isoPartitionStyles.Add("MBR");
                }
                return isoPartitionStyles;
            }
        }

        public string SelectedPartitionStyle
        {
            get { return selectedPartitionStyle; }
            set { Set(ref selectedPartitionStyle, value); }
        }

        //It's only for local media mode
        public bool ShowPartitionStyleSelection
        {
            get
            {
                // True only in Local mode with at least one drive listed and one selected. Every
                // other case hides the selector.
                if (Host.NavigationService.CurrentRunningMode == RunningMode.Local)
                {
                    if (RemovableDriveList?.Count > 0)
                    {
                        return SelectedRemovableDrive != null;
                    }
                }
                return false;
            }
        }

        public RemovableDriveInfo SelectedRemovableDrive
        {
            get
            {
                LogWrapper.Logger.Debug("conut =  {0} , selectedRemovableDrive = {1}", RemovableDriveList?.Count.ToString(), selectedRemovableDrive?.ToString());
                // An empty or null list hides any stale selection. The stored field is kept and
                // comes back if drives reappear.
                if (RemovableDriveList != null && RemovableDriveList.Count > 0)
                {
                    return selectedRemovableDrive;
                }
                else
                {
                    LogWrapper.Logger.Debug("There is no USB Driver");
                    return null;
                }
            }

            set
            {
                Set(ref selectedRemovableDrive, value);
                // Changing the selection reruns the space check, which can set or clear ErrorType,
                // and then refreshes the selector visibility and Next.
                CheckSelectedDriveHasEnoughSpace();
                RaisePropertyChanged(() => ShowPartitionStyleSelection);
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public string ImageOSLogo
        {
            get
            {
                return imageOSLogo;
            }

            set
            {
                Set(ref imageOSLogo, value);
            }
        }

        public float ImageSize
        {
            get
            {
                return imageSize;
            }

            set
            {
                Set(ref imageSize, value);
            }
        }

        public float ImageExtractedSize
        {
            get
            {
                return imageExtractedSize;
            }

            set
            {
                Set(ref imageExtractedSize, value);
            }
        }

        public string ImageExtractedName
        {
            get
            {
                return imageExtractedName;
            }

            set
            {
                Set(ref imageExtractedName, value);
            }
        }

        public string ImageBurnTips
        {
            get
            {
                return imageBurnTips;
            }

            set
            {
                Set(ref imageBurnTips, value);
            }
        }

        /// <summary>
        /// Image format type of the file downloaded by the client.
        /// </summary>
        public ImageFormatType ImageFormat
        {
            get
            {
                return imageFormat;
            }

            set
            {
                Set(ref imageFormat, value);
            }
        }

        /// <summary>
        /// If the iso file is Excalibur type
        /// </summary>
        public bool IsExcalibur
        {
            get
            {
                return isExcalibur;
            }

            set
            {
                Set(ref isExcalibur, value);
            }
        }

        /// <summary>
        /// IsoFullPath is used for MUX 
        /// </summary>
        private string _isoFullPath;
        public string IsoFullPath
        {
            get { return _isoFullPath; }
            set { Set(ref _isoFullPath, value); }
        }

        /// <summary>
        /// the selected image info
        /// </summary>
        public ImageInfo SelectedImage { get; set; }

        public string OSCode { get; set; }

        /// <summary>
        /// If the user has confirmed the usb drive that will be formatted.
        /// </summary>
        public bool IsWarningChecked
        {
            get
            {
                return _isWarningChecked;
            }

            set
            {
                Set(ref _isWarningChecked, value);
                // The checkbox is one of the conditions in canGoNext, so Next is re-evaluated on
                // every toggle.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        #region private parameters

        private bool isExcalibur;
        private bool _isWarningChecked;

        private MediaCreationState creationState;
        private UserProgress userState;
        private bool hasError;
        private USBDriveErrorType errorType;
        private string driveBoxText;
        private ObservableCollection<RemovableDriveInfo> removableDriveList;
        private ObservableCollection<string> isoPartitionStyles;
        private string selectedPartitionStyle;
        private RemovableDriveInfo selectedRemovableDrive;
        private string imageOSLogo;
        private float imageSize;
        private float imageExtractedSize;
        private string imageExtractedName;
        private string imageBurnTips;
        private ImageFormatType imageFormat;
        #endregion

        private string _systemIcon;
        public string SystemIcon
        {
            get
            {
                return _systemIcon;
            }
            set
            {
                // Assigns the field and raises the notification by name instead of going through
                // Set, so it notifies even when the value is unchanged.
                _systemIcon = value;
                RaisePropertyChanged("SystemIcon");
            }
        }

         public String ParDesc
        {
            get
            {
                // Null when no drive is selected or the list is empty.
                return SelectedRemovableDrive?.ToSimpleString();
            }
        }

        private string _OSDescription;
        public string OSDescription
        {
            get { return _OSDescription; }
            set { Set(ref _OSDescription, value); }
        }

        // Commands
        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand BackCommand { get; private set; }

        public RelayCommand NextCommand { get; private set; }

        public RelayCommand OpenExcalHelpDocCommand { get; private set; }
        #endregion

        #region private method
        private bool canGoNext()
        {
            // All four must hold. For example, with one drive listed and selected, no error, and
            // the warning unchecked, Next stays disabled.
            bool enabled = false;
            if (RemovableDriveList?.Count > 0 && SelectedRemovableDrive != null && ErrorType == USBDriveErrorType.NONE && IsWarningChecked)
            {
                enabled = true;
            }
            if (Host.NavigationService.CurrentRunningMode == RunningMode.Local)
            {
                // Local mode also needs a partition style. With everything else valid but
                // SelectedPartitionStyle still null, enabled becomes false.
                enabled = enabled && (SelectedPartitionStyle == "MBR" || SelectedPartitionStyle == "GPT");
            }
            return enabled;
        }

        /// <summary>
        /// ImageInfo, DownloadImage
        /// </summary>
        private void InitImageFile()
        {
            // Outside Local mode the image is described by the server OS info, and nothing is
            // loaded if no OS has been chosen yet.
            if (Host.NavigationService.CurrentRunningMode != RunningMode.Local)
            {
                if (Host.SelectedOSInfo == null)
                    return;
                IsExcalibur = Host.SelectedOSInfo.IsExcaliburCapable;
                OSDescription = Host.SelectedOSInfo.OSDescription;
                SystemIcon = Host.SelectedOSInfo.OSLogo;
                // The raw byte count becomes the unit used for size checks. For example,
                // 5368709120 / 1024 / 1024 / 1024 = 5.0.
                ImageSize = Convert.ToSingle(Host.SelectedOSInfo.ImageSize) / 1024f / 1024f / 1024f;
                // Returning here means the burn tips and state updates at the end only run in
                // Local mode.
                return;
            }
            else
            {
                // Local mode needs a downloaded image. Without one, all image properties keep
                // their previous values.
                if (App.DownloadImage == null)
                {
                    return;
                }
                SelectedImage = App.DownloadImage;
                ImageOSLogo = SelectedImage.OSLogo;
                ImageSize = SelectedImage.Size;
                ImageFormat = SelectedImage.ImageFormat;
                // In Local mode, Excalibur is decided by the image format, not by the server OS
                // flag.
                IsExcalibur = ImageFormatType.EXCAL == ImageFormat;
                //MUX  O sends a full iso file path
                if (SelectedImage != null)
                { // this value is only used after reboot
                    // Kept for later use after a reboot.
                    IsoFullPath = SelectedImage.FullPath;
                }
            }

            // An IMG image needs both an extracted size and a file name. If either is missing, the
            // method returns before the tips and progress state are set.
            if (ImageFormatType.IMG == ImageFormat)
            {
                ImageExtractedSize = SelectedImage.ExtractedSize;
                ImageExtractedName = SelectedImage.ImageFile;
                if (Math.Abs(ImageExtractedSize) <= float.Epsilon || string.IsNullOrEmpty(ImageExtractedName))
                {
                    return;
                }
            }
            else if(ImageFormatType.EXCAL == ImageFormat)
            {
                // EXCAL images carry an extracted size but need no file name.
                ImageExtractedSize = SelectedImage.ExtractedSize;
            }

            // Reached only in Local mode once the image checks pass, which moves the flow to the
            // image-selected state.
            ImageBurnTips = string.Format(Resources.STR_IMAGE_BURN_TIPS, 16);
            UserState = UserProgress.PROGESS_IMAGE_SELECTED;
            CreationState = MediaCreationState.MC_IDLE;
        }

        /// <summary>
        /// Checks if the selected drive has enough space for the image selected
        /// </summary>
        private void CheckSelectedDriveHasEnoughSpace()
        {
            // With no selection nothing changes, and ErrorType keeps whatever the caller last set.
            if (SelectedRemovableDrive != null)
            {
                bool hasEnoughSpace = false;
                // Starts from a strict comparison against ImageSize. Example: DiskSize 8 against
                // ImageSize 6 gives true.
                hasEnoughSpace = (selectedRemovableDrive.DiskSize > ImageSize);
                // Minimum sizes then override the first result. Excalibur needs at least 14, so 8
                // fails. For non-Excalibur images outside Local mode, DiskSize 4.5 fails the 4.7
                // minimum even if ImageSize is 4.2.
                if (isExcalibur && SelectedRemovableDrive.DiskSize < MIN_DISK_SIZE)
                {
                    hasEnoughSpace = false;
                }
                else if (Host.NavigationService.CurrentRunningMode != RunningMode.Local &&
                    SelectedRemovableDrive.DiskSize < MIN_OSDISK_SIZE)
                {
                    hasEnoughSpace = false;
                }

                // Sets the error that canGoNext and HasError read.
                ErrorType = (hasEnoughSpace) ? USBDriveErrorType.NONE : USBDriveErrorType.ERR_NOT_ENOUGH_SPACE;
                // Only success advances the progress states. A failing drive leaves them where
                // they were.
                if (hasEnoughSpace)
                {
                    UserState = UserProgress.PROGRESS_USB_SELECTED;
                    CreationState = MediaCreationState.MC_USB_SELECTED;
                }
            }
        }

        private void BackToPreviousPage()
        {
            if (HasParent)
            {
                // Clearing isLoaded makes the page reload its image and drives when the user
                // returns.
                isLoaded = false;
                Host.MovePrevious();
            }
        }

        private void GoToNextPage()
        {
            // warn when a write-protected USB device is selected
            if (Utility.IsReadOnly(selectedRemovableDrive.Letter))
            {
                // A read-only drive stops navigation with a popup, before any selection is stored
                // on Host.
                string message = Resources.STR_WARNING_READONLY_MEDIA;
                Host.DialogService.ShowPopupLayer(message);
                return;
            }

            // Host keeps the chosen drive for later steps, and SummaryViewModel reads it for
            // display.
            Host.SelectedUSBInfo = SelectedRemovableDrive;
            if (Host.SelectedUSBInfo != null)
            {
                // disable the Usb Drive Selection view to prevent change of selection
                isLoaded = false;
                // The selected style becomes the partition type passed to MoveForward. With no
                // style, as outside Local mode, MoveForward is called without one.
                switch (SelectedPartitionStyle)
                {
                    case "MBR":
                        Host.MoveForward(((ushort)PartitionType.PARTITION_MBR));
                        break;
                    case "GPT":
                        Host.MoveForward(((ushort)PartitionType.PARTITION_UEFI));
                        break;
                    default:
                        Host.MoveForward();
                        break;
                }
            }
        }

        private ObservableCollection<RemovableDriveInfo> DetectRemovableDrives()
        {
            // update button text
            DriveBoxText = Resources.STR_REFRESH;

            // A fresh collection is built on each call and handed back to the caller. Drives found
            // before any exception are still returned.
            ObservableCollection<RemovableDriveInfo> removableDrives = new ObservableCollection<RemovableDriveInfo>();
            try
            {
                // Snapshot of logical drives, used later to keep only letters that are ready,
                // meaning media is present.
                DriveInfo[] logi_drives = DriveInfo.GetDrives();
                // Use ManagementLib to retrieve the Physical drive number (from the DeviceID field returned), then use
                // the Mgmt object returned to get the physical disk number and its associated volume information
                // Algorithm to find removable drives is adopted from : http://www.microsoft.com/technet/scriptcenter/resources/qanda/may05/hey0524.mspx#EUBAC
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Capabilities, Size, DeviceID, Model, InterfaceType FROM Win32_DiskDrive WHERE InterfaceType='USB' OR InterfaceType='SCSI'"))
                {
                    // Declared once outside the loop, so they are shared by all disks. The
                    // per-disk flags below decide whether capabilities and size are used for the
                    // current disk.
                    ushort[] capabilities = null;
                    ulong disk_size = 0;
                    bool cap_result, size_result, isUSB;
                    string disk_model = null;
                    foreach (ManagementObject wmi_HD in search.Get())
                    {
                        // Reset for each disk, so a disk missing Capabilities or Size cannot pass
                        // the later check.
                        cap_result = false;
                        size_result = false;
                        isUSB = false;
                        // USB-interface disks always count. SCSI disks count only when their Model
                        // contains "USB" or "SCSI", and a null Model is treated as an empty
                        // string.
                        if (wmi_HD["InterfaceType"].ToString().Equals("USB") || (wmi_HD["InterfaceType"].ToString().Equals("SCSI") && 
                            ((wmi_HD["Model"]?.ToString() ?? "").Contains("USB") || (wmi_HD["Model"]?.ToString() ?? "").Contains("SCSI"))))
                        {
                            isUSB = true;
                        }
                        if (isUSB == true)
                        {
                            // fix to ensure sensible capabilities are returned
                            if (wmi_HD["Capabilities"] == null) // if unsupported, there is no capabilities mention
                            {
                                Console.WriteLine("Capabilities: {0}", wmi_HD["Capabilities"]);
                                LogWrapper.Logger.Error("Failed to find Capabilities property on " + wmi_HD["DeviceID"]?.ToString());
                            }
                            else
                            {
                                // WMI returns Capabilities as an array of unsigned 16-bit values.
                                // Both 3 and 4 must appear for the disk to be listed.
                                capabilities = (ushort[])wmi_HD["Capabilities"]; // retrieve an array of capabilities, there are use o retrieve the device size
                                LogWrapper.Logger.Info(string.Format("Find Capabilities property on {0} : {1}", wmi_HD["DeviceID"], capabilities));
                                cap_result = true;
                            }
                            if (wmi_HD["Size"] == null) // if unsupported, there is no capabilities mention
                            {
                                Console.WriteLine("Size: {0}", wmi_HD["Size"]);
                                LogWrapper.Logger.Error("Failed to find Size property on " + wmi_HD["DeviceID"]?.ToString());
                            }
                            else
                            {
                                // get the size of the disk
                                disk_size = (ulong)wmi_HD["Size"];
                                LogWrapper.Logger.Info(string.Format("Find Size property on {0} : {1}", wmi_HD["DeviceID"], disk_size));
                                size_result = true;
                            }
                            if (wmi_HD["Model"] == null) // if unsupported, there is no capabilities mention
                            {
                                Console.WriteLine("Model: {0}", wmi_HD["Model"]);
                                LogWrapper.Logger.Error("Failed to find Model property on " + wmi_HD["DeviceID"]?.ToString());
                            }
                            else
                            {
                                //USB disk description
                                disk_model = wmi_HD["Model"]?.ToString();
                                LogWrapper.Logger.Info(string.Format("Find Model property on {0} : {1}", wmi_HD["DeviceID"], disk_model));
                            }
                            // we need to find removable drives capable of being written to and copied to.
                            // the capabilites array should contain the subcontents 3 and 4 - representing writable and removable media capabilities
                            // if the appropriate capabilities are found in this array then both cap_results and size_result are set to true.
                            if (cap_result && size_result && capabilities.Contains((ushort)3) && capabilities.Contains((ushort)4))
                            {
                                // perform a regex query for the last numeric field in device_id.  E.g. \\.\PHYSICALDRIVE0
                                // which is then used to search Win32_LogicalDiskToPartition for the drive letter assignments of that Physical drive
                                //
                                // Note: the drive letter is (oftentimes) likely to correspond with the device ID but its not necessarily correct or forvever the same.
                                // we use the following logic to make accurate associations
                                //

                                Regex ADRNo = new Regex("\\d+$"); // parses the algorithm so it can be applied to deviceID
                                // Takes the trailing digits of DeviceID. For example, a DeviceID
                                // ending in PHYSICALDRIVE1 gives "1".
                                string query = ADRNo.Match((string)wmi_HD["DeviceID"]).Value; // uses the same algorithm as dev version so can be compared.
                                LogWrapper.Logger.Info("Find phys drive number: " + query);
                                // Partition-to-logical-disk links are scanned for each qualifying
                                // disk, matching on "Disk #" plus that number in Antecedent.
                                using (ManagementObjectSearcher queryobj = new ManagementObjectSearcher("SELECT Antecedent, Dependent FROM Win32_LogicalDiskToPartition"))
                                {
                                    foreach (ManagementBaseObject b in queryobj.Get())
                                    {
                                        // This adds the last number in the physical name "Disk #1" to the physical disk value in the request.
                                        if (((string)b["Antecedent"]).Contains("Disk #" + query))
                                        {
                                            // Takes the text between the first pair of double
                                            // quotes in Dependent, for example "E:".
                                            string driveLetter = ((string)b["Dependent"]).Split('"')[1];
                                            //first check if the drive is in the dirs and IsReady means there is media
                                            var item = logi_drives.FirstOrDefault((d) => (d.Name[0].ToString().Equals(driveLetter[0].ToString(), StringComparison.CurrentCultureIgnoreCase) && d.IsReady));
                                            // Letters with no ready media are skipped, and only
                                            // the first character of the letter is compared,
                                            // ignoring case.
                                            if (item == null)
                                            {
                                                continue;
                                            }
                                            // use the driveLetter determined to query the volumne identification and size as reported by the ManagementObject for Win32 Volume
                                            using (ManagementObjectSearcher volumequery = new ManagementObjectSearcher($"SELECT VolumeName, Size from Win32_LogicalDisk WHERE DeviceID='{driveLetter}'"))
                                            {
                                                // Each matching volume adds one entry: letter, disk
                                                // number, volume name, model, volume Size and
                                                // whole-disk size.
                                                foreach (ManagementBaseObject c in volumequery.Get())
                                                {
                                                    //add the device to the internall list of usb info devices to be maintained by SAOS
                                                    removableDrives.Add(new RemovableDriveInfo(driveLetter, query, (string)c["VolumeName"], disk_model, (ulong)c["Size"], disk_size, RemovableDriveType.DRIVE_TYPE_USB_STICK)); // driveletter
                                                    c.Dispose();

                                                }
                                            }
                                        }
                                        b.Dispose();
                                    }

                                }
                            }
                            wmi_HD.Dispose();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI or cast failure aborts the rest of the enumeration but is only logged.
                LogWrapper.Logger.Error("Exception occurred when enumerating all removable drivers : " + ex.ToString());
            }

            // With no drives, progress drops back to startup and idle, unless a burn has already
            // started.
            if (removableDrives.Count == 0 && UserState != UserProgress.BURN_STARTED)
            {
                UserState = UserProgress.PROGRESS_STARTUP;
                CreationState = MediaCreationState.MC_IDLE;
            }
            return removableDrives;
        }

        #region Detect Usb Drive
        private void InitUsbDriveDetect()
        {
            // Watches creation, deletion and modification of disk drives, of volumes with
            // DriveType 2, and of CD-ROM drives whose MediaType is "DVD Writer".
            wmiEventWatcher = getWatcher("__InstanceOperationEvent", "(TargetInstance ISA 'Win32_DiskDrive') or (TargetInstance ISA 'Win32_Volume' AND TargetInstance.DriveType = 2) or (TargetInstance ISA 'Win32_CDROMDrive' and TargetInstance.MediaType='DVD Writer')");
            wmiEventWatcher.EventArrived += new EventArrivedEventHandler(UsbEvent);
            // Events fire on a WMI thread, so UsbEvent runs off the UI thread.
            wmiEventWatcher.Start();
        }

        private void RemoveUsbDriveDetect()
        {
            // Stop and Dispose run on a separate thread so the caller is not held up. Failures are
            // only logged.
            new Thread(() =>
            {
                try
                {
                    wmiEventWatcher.Stop();
                    wmiEventWatcher.Dispose();
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Fatal("Exception occurred in RemoveUsbDriveDetect : " + ex.ToString());
                }
            }).Start();

        }

        private void UsbEvent(object sender, EventArrivedEventArgs e)
        {
            // Each device event re-enumerates all drives and moves the current selection to the
            // front of the new list if it is still present.
            RemovableDriveList = RefreshList(DetectRemovableDrives(), selectedRemovableDrive);
            // SelectedRemovableDrive is null here only when the new list is empty or nothing was
            // ever selected. That sets the shared IsUSBExists flag.
            if (SelectedRemovableDrive == null)
            {
                OperatingSystemInfo.IsUSBExists = false;
                LogWrapper.Logger.Info("USB device is unplugged.");
            }
            else
            {
                OperatingSystemInfo.IsUSBExists = true;
                LogWrapper.Logger.Info("USB device is plugged.");
            }
        }

        private ManagementEventWatcher getWatcher(String type, String query)
        {
            // WMI polls for these events at most every 3 seconds, so changes can show up with that
            // delay.
            TimeSpan interval = new TimeSpan(0, 0, 3);
            WqlEventQuery mangementEventQuery = new WqlEventQuery(type, interval, query);
            ManagementScope managementScope = new ManagementScope("root\\CIMV2");
            // Enables privileges on the root\CIMV2 connection used by the watcher.
            managementScope.Options.EnablePrivileges = true;
            return new ManagementEventWatcher(managementScope, mangementEventQuery);
        }

        /// <summary>
        /// Refresh usb drive list
        /// </summary>
        /// <param name="currentlist"></param>
        /// <param name="selecteditem"></param>
        /// <returns></returns>
        private ObservableCollection<RemovableDriveInfo> RefreshList(ObservableCollection<RemovableDriveInfo> currentlist, RemovableDriveInfo selecteditem)
        {
            bool flag = true;
            ObservableCollection<RemovableDriveInfo> newlist = new ObservableCollection<RemovableDriveInfo>();
            int selectedPosition = 0;
            // With no selection the detected order is kept as is.
            if (selecteditem == null) return currentlist;
            for (int i = 0; i < currentlist.Count; i++)
            {
                // Drives are matched by Letter, not by object identity, because each detection
                // builds new RemovableDriveInfo objects.
                if (selecteditem.Letter == currentlist[i].Letter)
                {
                    flag = false;
                    selectedPosition = i;
                    break;
                }
            }
            if (flag)
            {
                // If the selected letter is gone, the detected order is returned unchanged.
                return currentlist;
            }
            // Puts the selected drive first, then the others in detected order. For example, [D,
            // E, F] with E selected becomes [E, D, F].
            newlist.Add(currentlist[selectedPosition]);
            for (int i = 0; i < currentlist.Count; i ++)
            {
                if (currentlist[i].Letter != selecteditem.Letter)
                {
                    newlist.Add(currentlist[i]);
                }
            }
            return newlist;
        }

        public void Dispose()
        {
            // Stops the WMI watcher so no further device events update this view model.
            RemoveUsbDriveDetect();
        }
        #endregion
        #endregion
    }
}
