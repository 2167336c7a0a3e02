using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using DiskPartWrapper = SoltaDor.DiskPartWrapper;
using utilities;
using WinIso2Usb.Constants;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;

namespace WinIso2Usb.ViewModels
{
    /// <summary>
    /// The burn step: writes the downloaded or chosen image (App.DownloadImage) to the USB drive chosen on the USB
    /// page, then checks what it wrote. The drive is cleaned and given a FAT32 boot partition with diskpart (GPT, or
    /// the MBR/GPT style passed in by the USB page in Local mode); an ISO is attached with Mount-DiskImage and its
    /// files copied, a zip image is extracted. An Excalibur bundle puts its Service OS ISO on the boot partition and
    /// the drivers, system image, settings and systeminfo.xml in OSRI\ on a second, NTFS partition, where the
    /// recovery on the key reads them. Precheck, burn and verification results go to BurnPageTelemetryManager.
    /// </summary>
    public class BurnImageViewModel : OSRIStepPageBaseViewModel
    {
        private const long MB = 1024 * 1024;
        private const string BootLabel = "SAOS";
        private const string DataLabel = "OSRI";
        private CancellationTokenSource _cts;
        private bool _isBurning;
        private bool _hasError;
        private bool _isDone;
        private int _burnProgress;
        private string _statusText;

        public BurnImageViewModel(MainFrameViewModel parent) : base(parent, null)
        {
            LoadedCommand = new RelayCommand(Loaded);
            CancelCommand = new RelayCommand(RequestCancel, () => IsBurning);
            BackCommand = new RelayCommand(() => Host.MovePrevious(), () => !IsBurning);
            FinishCommand = new RelayCommand(() => Host.MoveToStart(null));
        }

        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand BackCommand { get; private set; }

        /// <summary>Local mode's last page is this one: after a good burn it goes back to the start, as SummaryPage's Finish.</summary>
        public RelayCommand FinishCommand { get; private set; }

        public bool IsBurning
        {
            get { return _isBurning; }
            set { Set(ref _isBurning, value); }
        }

        public bool HasError
        {
            get { return _hasError; }
            set { Set(ref _hasError, value); }
        }

        /// <summary>A Local-mode burn is done: the key is ready and Finish is offered.</summary>
        public bool IsDone
        {
            get { return _isDone; }
            set { Set(ref _isDone, value); }
        }

        /// <summary>Percent of the bytes written.</summary>
        public int BurnProgress
        {
            get { return _burnProgress; }
            set { Set(ref _burnProgress, value); }
        }

        public string StatusText
        {
            get { return _statusText; }
            set { Set(ref _statusText, value); }
        }

        public string Destination => Host?.SelectedUSBInfo?.ToSimpleString();

        public string OSDescription => Host?.SelectedOSInfo?.OSDescription;

        public string IsoFullPath => App.DownloadImage?.FullPath;

        public RunningMode RunningMode => Host.NavigationService.CurrentRunningMode;

        public override void SetPageInfo()
        {
            RunningMode mode = Host.NavigationService.CurrentRunningMode;
            Host.SetStepInfo(mode == RunningMode.Local ? Resources.STR_STEP_2_BURN_IMAGE
                : mode == RunningMode.Auto ? Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_AUTO : Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_ADVANCED, true);
            Host.SetPageDescription(string.Empty, Resources.STR_STEP_3_DOWNLOAD_AND_SAVE_CONTENT, string.Empty);
            if (mode == RunningMode.Local)
            {
                Host.HideNoteAndImage();
            }
            else
            {
                Host.DisplayImage();
            }
        }

        private void Loaded()
        {
            if (IsBurning)
            {
                return;
            }

            RaisePropertyChanged(nameof(Destination));
            RaisePropertyChanged(nameof(OSDescription));
            RaisePropertyChanged(nameof(IsoFullPath));
            RaisePropertyChanged(nameof(RunningMode));
            var style = PassInParameter is ushort partitionStyle ? (PartitionType)partitionStyle : PartitionType.PARTITION_UEFI;
            ImageInfo image = App.DownloadImage;
            RemovableDriveInfo drive = Host.SelectedUSBInfo;
            string osCode = MainViewModelLocator?.USBDriveViewModel.OSCode;
            MainViewModelLocator.USBDriveViewModel.UserState = UserProgress.BURN_STARTED;
            _cts = new CancellationTokenSource();
            HasError = false;
            IsDone = false;
            BurnProgress = 0;
            IsBurning = true;
            Task.Run(() => Burn(image, drive, style, osCode, _cts.Token));
        }

        private void RequestCancel()
        {
            Host.DialogService.ShowPopupLayer(Resources.STR_WARNING_CANCEL, PopupLayerViewModel.MessageBoxUIIcon.Info,
                PopupLayerViewModel.MessageBoxUIButton.YesCancel, yes =>
                {
                    if (yes)
                    {
                        _cts?.Cancel();
                    }
                });
        }

        private void Burn(ImageInfo image, RemovableDriveInfo drive, PartitionType style, string osCode, CancellationToken token)
        {
            var telemetry = BurnPageTelemetryManager.Instance;
            telemetry.Reset();
            AppExitManager.Instance.CurrentPage = BurnPageTelemetryManager.BURN_PAGE_TELEMETRY_TITLE;
            telemetry.USBKeySizeLabel = string.Format("{0:0} GB", drive?.DiskSize);
            telemetry.USBKeyModel = drive?.Model;
            telemetry.OSCode = osCode;
            var watch = Stopwatch.StartNew();
            USBOperationType phase = USBOperationType.BURN;
            bool done = false;
            Utility.DisableSleepMode();
            try
            {
                USBPrecheckResult precheck = Precheck(image, drive);
                telemetry.SetPrecheckResult(precheck);
                if (precheck != USBPrecheckResult.NOERROR)
                {
                    Fail(PrecheckMessage(precheck));
                    return;
                }

                List<Tuple<long, string>> written = Write(image, drive, style, token);
                telemetry.SetOperationResult(USBOperationType.BURN, USBOperationResult.SUCCESS);
                phase = USBOperationType.VERIFY;
                StatusText = Resources.STR_VERIFY_IMAGE;
                string bad = written.FirstOrDefault(file => !File.Exists(file.Item2) || new FileInfo(file.Item2).Length != file.Item1)?.Item2;
                token.ThrowIfCancellationRequested();
                telemetry.SetOperationResult(USBOperationType.VERIFY, bad == null ? USBOperationResult.SUCCESS : USBOperationResult.ERROR);
                if (bad != null)
                {
                    LogWrapper.Logger.Error("Burn verification failed on " + bad);
                    Fail(Resources.STR_VERIFY_FAIL2);
                    return;
                }

                done = true;
            }
            catch (OperationCanceledException)
            {
                telemetry.SetOperationResult(phase, USBOperationResult.CANCELED);
                Fail(Resources.STR_DOWNLOAD_CANCELED);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Burn failed: " + ex);
                bool removed = !Directory.Exists(drive.Letter + "\\");
                telemetry.SetOperationResult(phase, removed ? USBOperationResult.ERROR_REMOVED : USBOperationResult.ERROR);
                Fail(removed ? Resources.STR_DEVICE_REMOVED : Resources.STR_BURN_FAILED);
            }
            finally
            {
                telemetry.USBKeyBurnTime = watch.Elapsed.TotalSeconds;
                telemetry.Send();
                Utility.EnableSleepMode();
                IsBurning = false;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    CancelCommand.RaiseCanExecuteChanged();
                    if (done && RunningMode == RunningMode.Local)
                    {
                        StatusText = Resources.STR_STEP_4_SUMMARY_CONTENT;
                        IsDone = true;
                    }
                    else if (done)
                    {
                        Host.MoveForward();
                    }
                });
            }
        }

        /// <summary>Checks the image and the drive before anything is written.</summary>
        private static USBPrecheckResult Precheck(ImageInfo image, RemovableDriveInfo drive)
        {
            if (image == null || string.IsNullOrEmpty(image.FullPath) || !File.Exists(image.FullPath))
            {
                return USBPrecheckResult.NOIMAGEFOUND;
            }

            if (image.ImageFormat == ImageFormatType.Unknown)
            {
                return USBPrecheckResult.UNKNOWNIMAGEFORMAT;
            }

            double needed = image.ImageFormat == ImageFormatType.EXCAL
                ? image.ExcalContents.GroupList.SelectMany(group => group.FileList).Where(file => File.Exists(file.DstFullPath)).Sum(file => new FileInfo(file.DstFullPath).Length) / 1024.0 / MB
                : image.ExtractedSize;
            if (drive == null || drive.DiskSize < needed)
            {
                return USBPrecheckResult.NOENOUGHSPACE_USB;
            }

            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
                ? USBPrecheckResult.NOERROR : USBPrecheckResult.ACCESSDENIED;
        }

        private static string PrecheckMessage(USBPrecheckResult result)
        {
            switch (result)
            {
                case USBPrecheckResult.NOIMAGEFOUND:
                    return Resources.STR_FILE_NOT_FOUND;
                case USBPrecheckResult.UNKNOWNIMAGEFORMAT:
                    return Resources.STR_BURN_UNKNOWN_FORMAT;
                case USBPrecheckResult.NOENOUGHSPACE_USB:
                    return Resources.STR_BURN_NO_SPACE_USB;
                default:
                    return Resources.STR_BURN_FAILED;
            }
        }

        /// <summary>Partitions the drive and writes the image; returns the size and path of each file written.</summary>
        private List<Tuple<long, string>> Write(ImageInfo image, RemovableDriveInfo drive, PartitionType style, CancellationToken token)
        {
            bool excal = image.ImageFormat == ImageFormatType.EXCAL;
            string root = drive.Letter.TrimEnd('\\') + "\\";
            StatusText = Resources.STR_BURN_PREPARING;
            BurnProgress = 0;
            long bootMB = excal ? new FileInfo(image.FullPath).Length / MB + 1024 : (drive.DiskSize > 32 ? 32000 : 0);
            var script = new List<string>
            {
                "select disk " + drive.DiskNumber,
                "clean",
                style == PartitionType.PARTITION_MBR ? "convert mbr" : "convert gpt",
                bootMB > 0 ? "create partition primary size=" + bootMB : "create partition primary"
            };
            if (style == PartitionType.PARTITION_MBR)
            {
                script.Add("active");
            }

            script.Add("format quick fs=fat32 label=\"" + BootLabel + "\"");
            script.Add("assign letter=" + drive.Letter.TrimEnd(':', '\\'));
            if (excal)
            {
                script.AddRange(new[] { "create partition primary", "format quick fs=ntfs label=\"" + DataLabel + "\"", "assign" });
            }

            if (!DiskPartWrapper.ExecuteCmd(script.ToArray(), out int exitCode, out string output))
            {
                throw new IOException("diskpart failed with " + exitCode + ": " + output);
            }

            token.ThrowIfCancellationRequested();
            StatusText = Resources.STR_BURN_WRITING;
            var files = new List<Tuple<string, string>>();
            string mounted = null;
            try
            {
                if (image.ImageFormat == ImageFormatType.IMG)
                {
                    return ExtractZip(image.FullPath, root, token);
                }

                mounted = MountIso(image.FullPath);
                files.AddRange(Directory.GetFiles(mounted, "*", SearchOption.AllDirectories)
                    .Select(file => Tuple.Create(file, Path.Combine(root, file.Substring(mounted.Length)))));
                if (excal)
                {
                    string osri = Path.Combine(DriveInfo.GetDrives().First(d => d.IsReady && d.VolumeLabel == DataLabel && d.DriveFormat == "NTFS").RootDirectory.FullName, "OSRI");
                    files.AddRange(image.GetExcalFiles(ExcalFileType.Drivers).Select(file => Tuple.Create(file, Path.Combine(osri, "drivers", Path.GetFileName(file)))));
                    files.AddRange(image.GetExcalFiles(ExcalFileType.SystemImage).Select(file => Tuple.Create(file, Path.Combine(osri, ExcalDownloadSettings.SYSTEM_IMAGE_FILE_NAME))));
                    files.AddRange(image.GetExcalFiles(ExcalFileType.SysSetting).Select(file => Tuple.Create(file, Path.Combine(osri, "Config", Path.GetFileName(file)))));
                    Directory.CreateDirectory(Path.Combine(osri, "Config"));
                    Singleton<ExcalSystemInfo>.Instance.ToXml(Path.Combine(osri, "Config", "systeminfo.xml"));
                }

                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string icon = Path.Combine(appDir, App.s_appTheme == AppTheme.Cyberel ? USBDrivePageViewModel.SAOS_CYBEREL_ICONPATH : USBDrivePageViewModel.SAOS_ICONPATH);
                files.AddRange(new[] { icon, Path.Combine(appDir, USBDrivePageViewModel.SAOS_AUTORUNPATH) }.Where(File.Exists)
                    .Select(file => Tuple.Create(file, Path.Combine(root, Path.GetFileName(file) == USBDrivePageViewModel.SAOS_CYBEREL_ICONNAME ? USBDrivePageViewModel.SAOS_ICONNAME : Path.GetFileName(file)))));
                return CopyFiles(files, token);
            }
            finally
            {
                if (mounted != null)
                {
                    RunPowerShell("Dismount-DiskImage -ImagePath '" + image.FullPath.Replace("'", "''") + "'");
                }
            }
        }

        private List<Tuple<long, string>> CopyFiles(List<Tuple<string, string>> files, CancellationToken token)
        {
            long total = Math.Max(1, files.Sum(file => new FileInfo(file.Item1).Length));
            long copied = 0;
            var written = new List<Tuple<long, string>>();
            var buffer = new byte[4 * MB];
            foreach (Tuple<string, string> file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Item2));
                using (var input = File.OpenRead(file.Item1))
                using (var output = File.Create(file.Item2))
                {
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        token.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, n);
                        copied += n;
                        BurnProgress = (int)(copied * 100 / total);
                    }

                    written.Add(Tuple.Create(input.Length, file.Item2));
                }
            }

            return written;
        }

        private List<Tuple<long, string>> ExtractZip(string zipFile, string root, CancellationToken token)
        {
            var written = new List<Tuple<long, string>>();
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                long total = Math.Max(1, zip.Entries.Sum(entry => entry.Length));
                long copied = 0;
                foreach (ZipArchiveEntry entry in zip.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name)))
                {
                    token.ThrowIfCancellationRequested();
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', '\\')));
                    if (!target.StartsWith(Path.GetFullPath(root), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("The image has an entry outside the drive: " + entry.FullName);
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    written.Add(Tuple.Create(entry.Length, target));
                    copied += entry.Length;
                    BurnProgress = (int)(copied * 100 / total);
                }
            }

            return written;
        }

        /// <summary>Attaches the ISO as a drive (Windows' Mount-DiskImage) and returns the drive's root, e.g. "F:\".</summary>
        private static string MountIso(string iso)
        {
            string letter = RunPowerShell("(Mount-DiskImage -ImagePath '" + iso.Replace("'", "''") + "' -PassThru | Get-Volume).DriveLetter").Trim();
            if (letter.Length != 1)
            {
                throw new IOException("The image could not be attached: " + iso);
            }

            return letter + ":\\";
        }

        private static string RunPowerShell(string command)
        {
            var startInfo = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private void Fail(string message)
        {
            HasError = true;
            StatusText = message;
            Host.DialogService.ShowPopupLayer(message, PopupLayerViewModel.MessageBoxUIIcon.Error, PopupLayerViewModel.MessageBoxUIButton.OK);
        }
    }
}
