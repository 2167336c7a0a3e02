/*
 * Models one downloadable OS image as a bindable list item: it holds the display state (size,
 * description, progress text, button flags) and runs the download through one of two engines
 * chosen at construction. The non-Excalibur path checks disk space, runs an
 * IndividualDownloadHandler on a BackgroundWorker, reuses an existing file whose SHA-256 matches,
 * and verifies the hash after download. The Excalibur path drives an ExcalDownloadManager through
 * progress and finished callbacks. Both paths send their states through
 * DownloadNotificationHandler, and DownloadStage is the shared state that gates the commands and
 * decides how a finished run ends. Telemetry goes to Singleton<DownloadManager>, and other
 * components are told of start, cancel requests and completion through Messenger tokens.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using utilities;
using Toqe.Downloader.Business;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Contract.Enums;
using Toqe.Downloader.Business.DownloadManagerAPI;
using WinIso2Usb.Helpers;
using WinIso2Usb.Resx;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using WinIso2Usb.ViewModels;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Windows.Documents;
using EsupportServiceClientLib;
using static WinIso2Usb.Utils.Utility;

namespace WinIso2Usb.Models
{
public class OperatingSystemInfo : ObservableObject
{
	/// <summary>
	/// Only one engine is created, m_downloadWorker or m_excalDownloader, depending on isExcal.
	/// Every later branch on m_isExcalibur relies on that pairing, so IsExcaliburCapable must not
	/// be changed after construction. Reset runs before the image fields are filled, which is why
	/// the DownloadStage setter tolerates null commands.
	/// </summary>
	public OperatingSystemInfo(bool isExcal, string logo, EsupportImageModel image, bool isOSPageViewModelNarratorInfo = false)
	{
		this.IsExcaliburCapable = isExcal;
		this.Reset();
		
		this.OSLogo = logo;
		// OSSize and DownloadSize start as the advertised size. m_totalDownloadSizeInBytes keeps
		// that value fixed, so UpdateImageSize can later show the server-reported size against it.
		this.OSSize = Utility.LongSizetoString(image.size); 
		this.m_totalDownloadSizeInBytes = image.size;
		this.DownloadSize = this.OSSize;
		UpdateDescription(image.title);
		UpdateRecommendStyle(this.m_isExcalibur);

		this.m_image = image;
		this.m_downlaodUrl = image.url;
		this.m_sha256 = image.sha256;
		this.m_imageSize = image.size;
		this.m_swbId = image.swbId;

        // Download section
        this.m_stage = DownloadState.Ready;
		if (!this.m_isExcalibur)
		{
			this.m_downloadWorker = new BackgroundWorker();
			this.m_downloadWorker.WorkerSupportsCancellation = true;
			this.m_downloadWorker.DoWork += this.DownloadWorker_DoWork;
			this.m_downloadWorker.RunWorkerCompleted += this.DownloadWorker_RunWorkerCompleted;
		}
		else
		{
			this.m_excalDownloader = new ExcalDownloadManager(App.MaxDownloadThreads, App.ProductImages.Item3);
			// Progress and completion of the Excalibur engine arrive only through these two
			// callbacks, which play the role the BackgroundWorker events play on the other path.
			this.m_excalDownloader.SetCallbackHandler(new ExcalDownloadManager.NorificationProgressHandle(this.ExcalDownloadProgressCallback), new ExcalDownloadManager.NotificationFinisheHandle(this.ExcalDownloadFinishedCallback));
		}
		// CanExecute is re-evaluated only when DownloadStage changes or RunWorkerCompleted runs,
		// because both raise RaiseCanExecuteChanged.
		this.DownloadCommand = new RelayCommand(new Action(this.Download), new Func<bool>(this.CanExecuteDownload), false);
		this.DownloadCancelCommand = new RelayCommand(new Action(this.DownloadCancelRequest), new Func<bool>(this.CanExecuteCancel), false);
		this.OpenExcalHelpDocCommand = new RelayCommand(new Action(this.OpenExcalHelpDoc), false);
		this.RetryCommand = new RelayCommand(new Action(this.Retry), false);
		// Each power mode change overwrites CustomerResume on the telemetry singleton, so only the
		// latest change is kept.
		SystemEvents.PowerModeChanged += this.OnPowerModeChange;

		//Set Narrator Info for DownloadCollection list item
		if (isOSPageViewModelNarratorInfo)
        {
			// GetCollectionName reads OSLogo, OSDescription and DownloadSize, so this call must
			// stay after they are assigned above.
			this.CollectionName = GetCollectionName();
		}		
	}

	private void OnPowerModeChange(object sender, PowerModeChangedEventArgs e)
	{
		Singleton<DownloadManager>.Instance.CustomerResume = "Power mode changed to " + e.Mode.ToString(); 
	}

	public bool IsDownloadBtnEnabled
	{
		get
		{
			return this.m_isDowloadBtnEanbled;
		}
		set
		{
			base.Set<bool>(ref this.m_isDowloadBtnEanbled, value, "IsDownloadBtnEnabled");
		}
	}

	public bool IsDisplayRecommendInfo
	{
		get
		{
			return this.m_isDisplayRecommendInfo;
		}
		set
		{
			base.Set<bool>(ref this.m_isDisplayRecommendInfo, value, "IsDisplayRecommendInfo");
		}
	}

	public bool IsExcaliburCapable
	{
		get
		{
			return this.m_isExcalibur;
		}
		set
		{
			base.Set<bool>(ref this.m_isExcalibur, value, "IsExcaliburCapable");
		}
	}

	public string ItemBorderColor
	{
		get
		{
			return this.m_itemBorderColor;
		}
		set
		{
			base.Set<string>(ref this.m_itemBorderColor, value, "ItemBorderColor");
		}
	}

	public bool IsLearnMoreExpand
	{
		get
		{
			return this.m_isLearnMoreExpand;
		}
		set
		{
			base.Set<bool>(ref this.m_isLearnMoreExpand, value, "IsLearnMoreExpand");
		}
	}

	public string DownloadUrl
	{
		get
		{
			return this.m_downlaodUrl;
		}
	}

	/// <summary>
	/// Returns an empty string when there is no image, but null when the image exists and osCode is
	/// null.
	/// </summary>
	public string OSCode
	{
		get
		{
			if (this.m_image != null)
			{
				return this.m_image.osCode?.ToString();
			}
			return string.Empty;
		}
	}

	public string OSLogo
	{
		get
		{
			return this.m_oslogo;
		}
		set
		{
			base.Set<string>(ref this.m_oslogo, value, "OSLogo");
		}
	}

	public string OSSize
	{
		get
		{
			return this.m_osSize;
		}
		set
		{
			base.Set<string>(ref this.m_osSize, value, "OSSize");
		}
	}

	public string OSDescription
	{
		get
		{
			return this.m_osDes;
		}
		set
		{
			base.Set<string>(ref this.m_osDes, value, "OSDescription");
		}
	}

	public string DownloadSize
	{
		get
		{
			return this.m_downloadSize;
		}
		set
		{
			base.Set<string>(ref this.m_downloadSize, value, "DownloadSize");
		}
	}

	public long ImageSize
	{
		get
		{
			return this.m_imageSize;
		}
		set
		{
			base.Set<long>(ref this.m_imageSize, value, "ImageSize");
		}
	}

	public string OSFullDescription
	{
		get
		{
			return this.m_osFullDes;
		}
		set
		{
			base.Set<string>(ref this.m_osFullDes, value, "OSFullDescription");
		}
	}

	public string DownloadPartitionProgress
	{
		get
		{
			return this.m_downloadPartitionProgress;
		}
		set
		{
			base.Set<string>(ref this.m_downloadPartitionProgress, value, "DownloadPartitionProgress");
		}
	}

	public int DownloadProgress
	{
		get
		{
			return this.m_downloadProgress;
		}
		set
		{
			base.Set<int>(ref this.m_downloadProgress, value, "DownloadProgress");
		}
	}

	public string DownloadSizeProgress
	{
		get
		{
			return this.m_downloadSizeProgress;
		}
		set
		{
			base.Set<string>(ref this.m_downloadSizeProgress, value, "DownloadSizeProgress");
		}
	}

	public string DownloadTimeRemaining
	{
		get
		{
			return this.m_downloadTimeRemaining;
		}
		set
		{
			base.Set<string>(ref this.m_downloadTimeRemaining, value, "DownloadTimeRemaining");
		}
	}

	public bool IsCancelEnabled
	{
		get
		{
			return this.m_isCancelEnabled;
		}
		set
		{
			base.Set<bool>(ref this.m_isCancelEnabled, value, "IsCancelEnabled");
		}
	}

	public bool IsCancelled
	{
		get
		{
			return this.m_isCancelled;
		}
		set
		{
			base.Set<bool>(ref this.m_isCancelled, value, "IsCancelled");
			// Setting true also routes through ShowError with the cancelled text, which moves the
			// item into the start-over state. Setting false only stores the flag.
			if (value)
			{
				this.ShowError(Resources.STR_DOWNLOAD_CANCELED);
			}
		}
	}

	public bool IsStartOverEnabled
	{
		get
		{
			return this.m_isStartOverEnabled;
		}
		set
		{
			base.Set<bool>(ref this.m_isStartOverEnabled, value, "IsStartOverEnabled");
		}
	}

	public bool IsInProgress
	{
		get
		{
			return this.m_isInProgress;
		}
		set
		{
			base.Set<bool>(ref this.m_isInProgress, value, "IsInProgress");
		}
	}

	public bool IsRetryEnabled
	{
		get
		{
			return this.m_isRetryEnabled;
		}
		set
		{
			base.Set<bool>(ref this.m_isRetryEnabled, value, "IsRetryEnabled");
		}
	}

	public bool IsPending { get; set; }

	public bool IsWaitingEnabled
	{
		get
		{
			return this.m_isWaitingEnabled;
		}
		set
		{
			base.Set<bool>(ref this.m_isWaitingEnabled, value, "IsWaitingEnabled");
		}
	}

	public bool IsCompleted
	{
		get
		{
			return this.m_isCompleted;
		}
		set
		{
			base.Set<bool>(ref this.m_isCompleted, value, "IsCompleted");
			// Setting true finishes the UI state and broadcasts DownloadCompleted. The message
			// goes out on whichever thread sets the property, which in DownloadWorker_DoWork is
			// the worker thread.
			if (value)
			{
				this.ResultMsg = Resources.STR_DOWNLOAD_COMPLETE;
				IsInProgress = false;
				IsCancelEnabled = false;
				IsWaitingEnabled = true;
				IsStartOverEnabled = false;
				Messenger.Default.Send<OperatingSystemInfo>(this, "DownloadCompleted");
			}
		}
	}

	public bool ProgressBarIndeterminate
	{
		get
		{
			return this.m_indeterminateMode;
		}
		set
		{
			base.Set<bool>(ref this.m_indeterminateMode, value, "ProgressBarIndeterminate");
		}
	}

	public string OSSwbId
	{
		get
		{
			return this.m_swbId;
		}
		set
		{
			base.Set<string>(ref this.m_swbId, value, "OSSwbId");
		}
	}

	public string RunHardwareDiagnostics { get; set; }

	public string RepairSoftwareIssues { get; set; }

	public string BackupData { get; set; }

	public string GuidedHelpPostInstall { get; set; }

	public string InstallTorritixApp { get; set; }

	public string InstallTorritixDrives { get; set; }

	public string ReinstallOSManully { get; set; }

	public string CollectionName { get; set; }

	public DownloadState DownloadStage
	{
		get
		{
			return this.m_stage;
		}
		set
		{
			base.Set<DownloadState>(ref this.m_stage, value, "DownloadStage");
			// The setter is called from the worker thread and from downloader callbacks, so the
			// command refresh is posted to the UI dispatcher. The null checks cover the case where
			// the commands are not yet assigned when the delegate runs.
			DispatcherHelper.UIDispatcher.BeginInvoke(new Action(delegate()
			{
				RelayCommand downloadCommand = this.DownloadCommand;
				if (downloadCommand != null)
				{
					downloadCommand.RaiseCanExecuteChanged();
				}
				RelayCommand downloadCancelCommand = this.DownloadCancelCommand;
				if (downloadCancelCommand == null)
				{
					return;
				}
				downloadCancelCommand.RaiseCanExecuteChanged();
			}), new object[0]);
		}
	}

	public string ResultMsg
	{
		get
		{
			return this._resultMsg;
		}
		set
		{
			// Unlike the Set-based properties, this raises PropertyChanged even when the value is
			// unchanged.
			this._resultMsg = value;
			this.RaisePropertyChanged("ResultMsg");
		}
	}

	public RelayCommand DownloadCommand { get; private set; }

	public RelayCommand DownloadCancelCommand { get; private set; }

	public RelayCommand OpenExcalHelpDocCommand { get; private set; }

	public RelayCommand RetryCommand { get; private set; }

	private void OpenExcalHelpDoc()
	{
		Utility.OpenHelpDoc();
	}

	/// <summary>
	/// Restores the fresh-item flags and sets the stage to Ready. Because the IsCancelled and
	/// IsCompleted setters act only on true, clearing them here has no side effects. It is called
	/// by the constructor, Download and Cancel.
	/// </summary>
	public void Reset()
	{
		this.IsStartOverEnabled = false;
		this.IsCancelled = false;
		this.IsCompleted = false;
		this.IsInProgress = true;
		this.IsCancelEnabled = true;
		this.IsWaitingEnabled = false;
		this.DownloadSizeProgress = "";
		this.DownloadProgress = 0;
		this.IsLearnMoreExpand = false;
		this.IsRetryEnabled = false;
		this.DownloadStage = DownloadState.Ready;
	}

	private async Task<Tuple<bool, string>> IsFreeSpaceEnoughAsync()
	{
		// The check makes a network call for the remote file size, so it runs on the thread pool
		// to keep the UI thread free.
		var isFreeSpaceEnoughAsync = await Task.Run<Tuple<bool, string>>(() => this.IsFreeSpaceEnough());
		return isFreeSpaceEnoughAsync;
	}

	/// <summary>
	/// Returns whether the drive holding the downloads folder has room, together with the message
	/// to show if it does not. It needs m_downloadHandler, which Download creates just before
	/// calling it. A zip needs the remote size plus the image size plus 10% of the image size. For
	/// example, a 4 GiB zip with m_imageSize of 5 GiB needs more than 9.5 GiB free. Any other file
	/// needs the remote size plus 10% of the image size.
	/// </summary>
	private Tuple<bool, string> IsFreeSpaceEnough()
	{
		long totalBytes = 0L;
		string retMsg = "";
		bool result = false;
		try
		{
			DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(Utility.GetDownloadsPath()));
			totalBytes = this.m_downloadHandler.GetTotalRemoteFileSize(this.m_downlaodUrl);
			// AbsolutePath excludes the query string, so a signed URL ending in "?token" still
			// yields the real file name and extension.
			string filename = Path.GetFileName(new Uri(this.m_downlaodUrl).AbsolutePath);

			if (Path.GetExtension(filename).Equals(".zip", StringComparison.OrdinalIgnoreCase))
			{
					result = driveInfo.AvailableFreeSpace > totalBytes + this.m_imageSize + this.m_imageSize / 10L;
					totalBytes = totalBytes + this.m_imageSize + this.m_imageSize / 10L;

				if (!result)
                {
					retMsg = Resources.STR_INSUFFICIENT_HARDDISK_SPACE_FOR_EXTRACTING;
					Singleton<DownloadManager>.Instance.ErrorCode = "INSUFFICIENT_DISK_SPACE_FOR_Extract";
				}			
			}
			else
			{
					result = driveInfo.AvailableFreeSpace > totalBytes + this.m_imageSize / 10L;

					totalBytes = totalBytes + this.m_imageSize / 10L;

				// Bytes are converted to GiB and rounded to two places for the message. For
				// example, 5905580032 bytes gives 5.5.
				double needSize = (double)totalBytes / 1024.0 / 1024.0 / 1024.0;
				needSize = Math.Round(needSize, 2);
				if (!result)
                {
					retMsg = string.Format(Resources.STR_INSUFFICIENT_HARDDISK_SPACE, needSize);
					Singleton<DownloadManager>.Instance.ErrorCode = DownloadResult.FreeSpaceInsufficient.ToString();
				}
			}
		}
		catch (WebException ex)
		{
			// Download compares the returned text with STR_WARNING_CANT_CONNECT_BACKEND to choose
			// retry over a popup, so this pairing of exception and message matters.
			LogWrapper.Logger.Error("FAILURE TO CONNECT TO REMOTE SERVER - " + ex.Message, new object[0]);
			result = false;
			retMsg = Resources.STR_WARNING_CANT_CONNECT_BACKEND;
		}
		catch (Exception ex2)
		{
			LogWrapper.Logger.Fatal("Failed to check the free space: " + ex2, new object[0]);
			result = false;
			retMsg = Resources.STR_WARNING_RETRY_CONNECT_BACKEND;
		}
		return new Tuple<bool, string>(result, retMsg);
	}

	/// <summary>
	/// Each call resets the state. On the worker path it also creates a new handler with a default
	/// CancellationToken, so cancelling goes through m_downloadHandler.Cancel rather than a token.
	/// Retry calls this whole method too.
	/// </summary>
	private async void Download()
	{
        this.Reset();
        string downloadPath = Utility.GetDownloadsPath();
		if (!this.m_isExcalibur)
		{
			this.m_downloadHandler = new IndividualDownloadHandler(default(CancellationToken));
			this.m_downloadHandler.SetUp(downloadPath);        
			this.m_downloadHandler.TelemetryHandler = Singleton<DownloadManager>.Instance;
            // If the space check fails, telemetry is sent and the method returns before the worker
            // starts, so DownloadStage stays Ready.
            Tuple<bool, string> isFreeSpaceEnough = await this.IsFreeSpaceEnoughAsync();
			if (!isFreeSpaceEnough.Item1)
			{
				this.IsDownloadBtnEnabled = true;
				Singleton<DownloadManager>.Instance.Send();
				this.ShowError(isFreeSpaceEnough.Item2);
				// A connection failure is told apart from a space failure by comparing message
				// text. ShowError has just cleared IsInProgress, so it is set on again together
				// with IsRetryEnabled to offer a retry. Other failures get a modal error popup
				// instead.
				if (isFreeSpaceEnough.Item2 == Resources.STR_WARNING_CANT_CONNECT_BACKEND)
				{
					this.DownloadSizeProgress = isFreeSpaceEnough.Item2;
					this.IsInProgress = true;
					this.IsRetryEnabled = true;
				}
				else
				{
					DialogService.Instance.ShowPopupLayer(isFreeSpaceEnough.Item2, PopupLayerViewModel.MessageBoxUIIcon.Error, PopupLayerViewModel.MessageBoxUIButton.OK, null, 0);
				}
				return;
			}
			this.m_downloadWorker.RunWorkerAsync();
		}
		else
		{
			this.m_excalDownloader.SetUp(downloadPath);
			this.m_excalDownloader.SetTelemetryHandler(Singleton<DownloadManager>.Instance);
			this.StartDownloadExcaliburContent();
		}

		this.DownloadProgress = 0;
		this.IsDownloadBtnEnabled = true;
		this.DownloadStage = DownloadState.Downloading;
		this.DownloadSizeProgress = Resources.STR_DOWNLOAD_START_TIPS;
		this.DownloadTimeRemaining = "";
		Messenger.Default.Send<OperatingSystemInfo>(this, "DownloadStarted");
	}

	/// <summary>
	/// Puts the item into the failed or stopped state: the message is shown, progress and cancel
	/// are hidden, and start-over is offered. Callers that want a retry turn IsInProgress and
	/// IsRetryEnabled back on afterwards.
	/// </summary>
	private void ShowError(string errmsg)
	{
		this.ResultMsg = errmsg;
		this.IsInProgress = false;
		this.IsCancelEnabled = false;
		this.IsWaitingEnabled = false;
		this.IsStartOverEnabled = true;
	}

	private bool CanExecuteDownload()
	{
		if (!this.m_isExcalibur)
		{
			// Download is blocked while a download or a verification is under way or while the
			// engine reports busy. This stops a second RunWorkerAsync on a busy worker.
			return this.DownloadStage != DownloadState.Downloading && !this.m_downloadWorker.IsBusy && this.DownloadStage != DownloadState.Verifying;
		}
		return this.DownloadStage != DownloadState.Downloading && !this.m_excalDownloader.IsBusy && this.DownloadStage != DownloadState.Verifying;
	}

	private void Retry()
	{
		this.Download();
	}

	/// <summary>
	/// Stops nothing by itself. It disables cancel, shows the waiting state and sets IsPending,
	/// which suppresses popups in DownloadNotificationHandler. It then broadcasts
	/// DownloadCancelling, and the actual stop happens in DownloadCancelResponse.
	/// </summary>
	public void DownloadCancelRequest()
	{
		this.IsCancelEnabled = false;
		this.IsWaitingEnabled = true;
		this.IsPending = true;
		this.IsLearnMoreExpand = false;
		Messenger.Default.Send<OperatingSystemInfo>(this, "DownloadCancelling");
	}

	/// <summary>
	/// When confirmed and the engine is busy, only the engine is told to stop. The worker path then
	/// ends in RunWorkerCompleted, which sees Canceled and calls Cancel, and the Excalibur path
	/// ends in the finished callback with CancellationPending. An idle engine is cancelled
	/// directly. When declined, the cancel button returns unless the download already completed.
	/// IsPending is cleared in both cases.
	/// </summary>
	public void DownloadCancelResponse(bool isCancelled)
	{
		if (isCancelled)
		{
			// Setting Canceled before stopping the engine lets DoWork keep this stage instead of
			// overwriting it with Error.
			this.DownloadStage = DownloadState.Canceled;
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_CANCEL_TIPS;
			this.DownloadTimeRemaining = "";

			if (!this.m_isExcalibur)
			{
				if (this.m_downloadWorker.IsBusy)
				{
					this.m_downloadHandler.Cancel();
				}
				else
				{
					this.Cancel();
				}
			}
			else
			{
				if (this.m_excalDownloader.IsBusy)
				{
					this.m_excalDownloader.DownloadCancel();
				}
				else
				{
					this.Cancel();
				}
			}
			Utility.EnableSleepMode();
		}
		else if (!this.IsCompleted)
		{
			this.IsCancelEnabled = true;
			this.IsWaitingEnabled = false;
		}
		this.IsPending = false;
	}

	private bool CanExecuteCancel()
	{
		// Cancel stays available in the Error stage so that a failed item can be dismissed.
		return this.DownloadStage == DownloadState.Downloading || this.DownloadStage == DownloadState.Error;
	}

	/// <summary>
	/// Reset clears IsCancelled first, so setting it to true afterwards always fires the cancelled
	/// message through ShowError.
	/// </summary>
	private void Cancel()
	{
		if (this.m_isExcalibur)
		{
			this.UpdateDescription(this.m_image.title);
		}
		this.Reset();
		this.IsCancelled = true;
	}

	/// <summary>
	/// Builds the spoken text for the list item. For example, logo "img/abc.png", description "Abc"
	/// and size "5 GB" give "abc. Abc. " followed by STR_DOWNLOAD_SIZE and "5 GB. ". A null
	/// burn-app part adds nothing when the item is not Excalibur-capable. OSDescription must
	/// already be set, which needs a non-blank image title.
	/// </summary>
	private string GetCollectionName()
	{
		var tmpOSLogo = Path.GetFileNameWithoutExtension(this.OSLogo) + ". ";
		var tmpIsExcalEnabled = this.IsExcaliburCapable ? Resources.STR_BURN_RECOVERY_APP + ". " : null;
		var tmpOSDescription = this.OSDescription.ToString() + ". ";
		var tmpDownloadSize = Resources.STR_DOWNLOAD_SIZE + this.DownloadSize.ToString() + ". ";
		return tmpOSLogo + tmpIsExcalEnabled + tmpOSDescription + tmpDownloadSize;
	}

	//check USB exist or not
	public static bool IsUSBExists { get; set; } = true;

	/// <summary>
	/// Lets callers replace the clamp applied to the remaining time before display. Null is
	/// rejected so that UpdateDownloadRemaingTime can always invoke it.
	/// </summary>
	public Func<TimeSpan, TimeSpan> ResolveMaxTimeRemaining
	{
		get => _resolveMaxTime;
		set => _resolveMaxTime = value ?? throw new ArgumentNullException(nameof(ResolveMaxTimeRemaining));
	}

	/// <summary>
	/// The default caps the estimate at 72 hours: 100 hours shows as 72:00:00, and 5 hours passes
	/// unchanged.
	/// </summary>
	private Func<TimeSpan, TimeSpan> _resolveMaxTime = timeSpan =>
	{
		var maxTime = TimeSpan.FromHours(72);

		return timeSpan > maxTime ? maxTime : timeSpan;
	};

	/// <summary>
	/// Runs on the worker thread. It first tries to reuse a complete earlier download by hash and
	/// otherwise downloads. It leaves DownloadStage as Verifying, Error or Canceled for
	/// RunWorkerCompleted to act on.
	/// </summary>
	private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
	{
        this.ProgressBarIndeterminate = false;
		try
		{
			LogWrapper.Logger.Info($"DownloadWorker_DoWork MaxDownloadChunks: {App.MaxDownloadThreads}");
			// The size is sent in kb using integer division before formatting, so 5000 bytes
			// becomes "4.00kb".
			Singleton<DownloadManager>.Instance.Init(this.m_downlaodUrl, this.m_image.osCode?.ToString(), (m_image.size/1024).ToString("0.00") + "kb");
			this.m_verifySuccess = false;
			long num = 0L;
			DownloadResult downloadResult = DownloadResult.Queued;
			FileInfo existingDownloadedFile = this.m_downloadHandler.GetExistingDownloadedFile(this.m_downlaodUrl, out num);
			// The existing file is reused only when a hash is known and its length equals the size
			// the handler reports for it. Otherwise the code falls through to a normal download.
			if (!string.IsNullOrEmpty(this.m_sha256) && existingDownloadedFile != null && existingDownloadedFile.Exists && num == existingDownloadedFile.Length)
			{
				this.DownloadStage = DownloadState.Verifying;
				this.DownloadSizeProgress = Resources.STR_VERIFY_IMAGE;
				this.DownloadTimeRemaining = "";
				this.ProgressBarIndeterminate = true;
				// A mounted ISO cannot be rehashed or replaced, so the run ends in Error and
				// RunWorkerCompleted shows the message.
				if (Utils.Utility.IsISOMounted(existingDownloadedFile.FullName))
				{
					this.ProgressBarIndeterminate = false;
					this.DownloadStage = DownloadState.Error;
					this.DownloadSizeProgress = Resources.STR_ISO_MOUNTED;
					this.DownloadTimeRemaining = "";
					return;
				}
				string sha256HASH = Utils.Utility.GetSHA256HASH(existingDownloadedFile.FullName);
				this.ProgressBarIndeterminate = false;
				// On a match, m_verifySuccess tells RunWorkerCompleted to skip the second
				// verification, while the stage stays Verifying. On a mismatch, the file is
				// downloaded again.
				if (this.m_sha256.Equals(sha256HASH, StringComparison.OrdinalIgnoreCase))
				{
					App.DownloadImage = new ImageInfo(existingDownloadedFile.FullName, this.OSLogo);
					this.m_downloadHandler.DeleteTrackerFile();
					this.DownloadSizeProgress = Resources.STR_DOWNLOAD_FINISH_TIPS;
					this.DownloadTimeRemaining = "";
					this.IsCompleted = true;
					this.m_verifySuccess = true;
					downloadResult = DownloadResult.Success;
					this.DownloadProgress = 100;
					this.UpdateImageSize(num);
					return;
				}
			}
			if (!this.m_verifySuccess)
			{
				this.DownloadStage = DownloadState.Downloading;
				downloadResult = this.m_downloadHandler.DoDownload(this.m_downlaodUrl, null, new NotificationEventHandler(this.DownloadNotificationHandler), false, 0.0, null, 1, App.MaxDownloadThreads);
			}
			LogWrapper.Logger.Debug("Worker completed with status of {0}", new object[]
			{
				downloadResult.ToString()
			});
			// Success here means only that the transfer finished. The hash check happens
			// afterwards in RunWorkerCompleted through VerifyDownlaodImage.
			if (downloadResult == DownloadResult.Success)
			{
				this.DownloadStage = DownloadState.Verifying;
				return;
			}
			if (this.DownloadStage != DownloadState.Canceled)
			{
				this.DownloadStage = DownloadState.Error;
			}
		}
		catch (Exception ex)
		{
			// The generic message set here is one of those RunWorkerCompleted treats as retryable,
			// and the error code sent is FileIONotFound.
			this.m_downloadHandler.StopDownload();
			this.DownloadStage = DownloadState.Error;
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_ERR_MSG;
			this.DownloadTimeRemaining = "";
			Singleton<DownloadManager>.Instance.ErrorCode = DownloadResult.FileIONotFound.ToString();
			Singleton<DownloadManager>.Instance.Send();
			LogWrapper.Logger.Fatal("Exception occurred in DownloadWorker_DoWork : " + ex, new object[0]);
		}
	}

	/// <summary>
	/// Shared by both engines. The Excalibur path reaches it from the progress callback and from
	/// the finished callback. The switch turns a state into progress or message text. The block
	/// below handles popups, device removal and connection recovery unless a cancel is pending.
	/// Every state other than Queued or Success is then recorded as the telemetry error code.
	/// </summary>
	private void DownloadNotificationHandler(NotificationEventData eventData)
	{
		switch (eventData.State)
		{
		// Queued is how the handler reports progress. Progress updates stop once IsUSBExists is
		// false.
		case DownloadResult.Queued:
			if (IsUSBExists)
			{
				this.UpdateDownloadRemaingTime((int)eventData.Progress, eventData.DownloadSize, eventData.TotalSize, eventData.RemainingTime);
			}
			break;
		case DownloadResult.Success:
			this.UpdateDownloadRemaingTime(100, this.m_imageSize, this.m_imageSize, TimeSpan.FromSeconds(0.0));
			break;
		case DownloadResult.NetworkIssue:
			this.DownloadSizeProgress = Resources.STR_WARNING_CANT_CONNECT_BACKEND;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.BackendUnavailable:
			this.DownloadSizeProgress = Resources.STR_WARNING_RETRY_CONNECT_BACKEND;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.FreeSpaceInsufficient:
		{
			// The Excalibur path has no m_downloadHandler, so it reports the advertised total in
			// GiB. For example, 6442450944 bytes gives 6.
			Tuple<bool, string> tuple = this.m_downloadHandler != null ? this.IsFreeSpaceEnough() : new Tuple<bool, string>(false, string.Format(Resources.STR_INSUFFICIENT_HARDDISK_SPACE, Math.Round((double)this.m_totalDownloadSizeInBytes / 1024.0 / 1024.0 / 1024.0, 2)));
			this.DownloadSizeProgress = tuple.Item2;
			this.DownloadTimeRemaining = "";
			break;
		}
		case DownloadResult.ContentIntegrityCheckFailed:
			this.DownloadSizeProgress = Resources.STR_CONTENT_CORRUPTED;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.SignedDataNotYetAvailable:
			this.DownloadSizeProgress = Resources.STR_SECURE_TOKEN_EXPIRED;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.SourceMetadataCorrupted:
			this.DownloadSizeProgress = Resources.STR_FILE_NOT_FOUND;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.FileIONotFound:
			this.DownloadSizeProgress = Resources.STR_PAUSE_RESUME_MSG;
			this.DownloadTimeRemaining = "";
			break;
		case DownloadResult.ChunksShortFall:
            this.DownloadSizeProgress = Resources.STR_ERROR_CODE_SERVER_DOWN;
            this.DownloadTimeRemaining = "";
            break;            
		}
		if (!this.IsPending)
		{

			// The wait popup stays open, and m_isConnectionDown stays set, until a later
			// notification of another state closes it below.
			if (eventData.State == DownloadResult.BackendUnavailable)
			{
				DialogService.Instance.ShowPopupLayer(this.DownloadSizeProgress, PopupLayerViewModel.MessageBoxUIIcon.Wait, PopupLayerViewModel.MessageBoxUIButton.Empty, null, 0);
				this.m_isConnectionDown = true;
			}
			else if ((!IsUSBExists))
			{
				if (!this.m_isExcalibur)
				{
					this.m_downloadHandler.StopDownload();
				}
				else
				{
					this.m_excalDownloader.StopDownload();
				}
				this.DownloadSizeProgress = Resources.STR_DEVICE_REMOVED;
				this.DownloadTimeRemaining = "";
				// The popup and ShowError run only while Downloading. Setting the stage to Error
				// afterwards makes repeated notifications skip them.
				if (this.DownloadStage == DownloadState.Downloading)
				{
					DialogService.Instance.ShowPopupLayer(this.DownloadSizeProgress, PopupLayerViewModel.MessageBoxUIIcon.Info, PopupLayerViewModel.MessageBoxUIButton.OK, null, 0);
					this.ShowError(this.DownloadSizeProgress);
				}
				this.DownloadStage = DownloadState.Error;
			}
			else if (this.m_isConnectionDown && !DialogService.Instance.PopupLayerViewModel.IsAboutBoxShown)
			{
				DialogService.Instance.ClosePopupLayer();
				this.m_isConnectionDown = false;
			}
		}
		if (eventData.State != DownloadResult.Queued && eventData.State != DownloadResult.Success)
		{
			Singleton<DownloadManager>.Instance.ErrorCode = eventData.State.ToString();
		}
    }

	/// <summary>
	/// Runs on the synchronization context captured by RunWorkerAsync and finishes the run
	/// according to the stage DoWork left. The stage is copied first because Cancel calls Reset,
	/// which changes it to Ready, and the copy keeps Canceled for telemetry.
	/// </summary>
	private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		LogWrapper.Logger.Debug("Now completing operations after worker completion for status {0}", new object[]
		{
			this.DownloadStage.ToString()
		});

        DownloadState tmpOSDownloadStage = this.DownloadStage;

        switch (this.DownloadStage)
		{
		case DownloadState.Verifying:
			if (!this.m_verifySuccess)
			{
				// Verification blocks until the handler's hash is ready. On failure,
				// VerifyDownlaodImage has already set the Error stage and the failure message that
				// ShowError displays.
				if (VerifyDownlaodImage())
				{
					this.IsCompleted = true;
					this.m_downloadHandler?.DeleteTempFile();
					this.m_downloadHandler?.DeleteTrackerFile();
				}
				else
                {
					Singleton<DownloadManager>.Instance.ErrorCode = DownloadResult.ContentIntegrityCheckFailed.ToString();
					ShowError(DownloadSizeProgress);
				}

			}
			else
			{
				this.IsCompleted = true;
			}
			break;
		case DownloadState.Error:
			this.ShowError(this.DownloadSizeProgress);
			// These four messages are treated as recoverable and get a retry. Any other message
			// gets a modal popup.
			if (this.DownloadSizeProgress == Resources.STR_WARNING_CANT_CONNECT_BACKEND
				|| this.DownloadSizeProgress == Resources.STR_CONTENT_CORRUPTED
				|| this.DownloadSizeProgress == Resources.STR_DOWNLOAD_ERR_MSG
				|| this.DownloadSizeProgress == Resources.STR_SECURE_TOKEN_EXPIRED)
			{
				this.IsInProgress = true;
				this.IsRetryEnabled = true;
			}
			else
			{
				DialogService.Instance.ShowPopupLayer(this.DownloadSizeProgress, PopupLayerViewModel.MessageBoxUIIcon.Error, PopupLayerViewModel.MessageBoxUIButton.OK, null, 0);
			}
			break;
		case DownloadState.Canceled:
			this.Cancel();
			break;
		}

        string drStatusStr = this.DownloadStage.ToString();

		if (tmpOSDownloadStage == DownloadState.Canceled)
		{
			drStatusStr = DownloadState.Canceled.ToString();
		}
		Singleton<DownloadManager>.Instance.DownloadResult = drStatusStr;
		// Telemetry is not sent here for a cancelled run or while the stage is still Verifying.
		// Verifying is where a successful verification leaves it, so the recorded result is
		// Verifying without a send.
		if(this.DownloadStage!= DownloadState.Verifying && tmpOSDownloadStage != DownloadState.Canceled)
		{
			Singleton<DownloadManager>.Instance.Send();
		}

		RelayCommand downloadCommand = this.DownloadCommand;
		if (downloadCommand == null)
		{
			return;
		}
		downloadCommand.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Example: remaining time 2h 5m 30s gives num 2 and the hours format with (2, 5, 30). 3m 10s
	/// uses the minutes format, and 45s uses the seconds format. The time is first clamped through
	/// ResolveMaxTimeRemaining. UpdateImageSize adopts the server's total size when it differs.
	/// </summary>
	private void UpdateDownloadRemaingTime(int progress, long downloadSize, long totalSize, TimeSpan remainingTime)
	{
		this.DownloadProgress = progress;
		this.UpdateImageSize(totalSize);
		string arg = string.Format(Resources.STR_DOWNLOAD_SIZE_INFO, Utils.Utility.LongSizetoString(downloadSize), this.OSSize);
		remainingTime = ResolveMaxTimeRemaining(remainingTime);
		double num = Math.Floor(remainingTime.TotalHours);
		if (num > 0.0)
		{
			this.DownloadSizeProgress = arg;
			this.DownloadTimeRemaining = string.Format(Resources.STR_DOWNLOAD_REMAINING_TIME_HOURS, num, remainingTime.Minutes, remainingTime.Seconds);
		}
		else if (remainingTime.Minutes > 0)
		{
			this.DownloadSizeProgress = arg;
			this.DownloadTimeRemaining = string.Format(Resources.STR_DOWNLOAD_REMAINING_TIME, remainingTime.Minutes, remainingTime.Seconds);
		}
		else
		{
			this.DownloadSizeProgress = arg;
			this.DownloadTimeRemaining = string.Format(Resources.STR_DOWNLOAD_REMAINING_TIME_SECONDS, remainingTime.Seconds);
		}
		// At 100% during Downloading, the bar becomes indeterminate and shows the verify text
		// while the hash is finished.
		if (progress == 100 && this.DownloadStage == DownloadState.Downloading)
		{
			this.ProgressBarIndeterminate = true;
			this.DownloadSizeProgress = Resources.STR_VERIFY_IMAGE;
			this.DownloadTimeRemaining = "";
		}
	}

	/// <summary>
	/// Returns whether the downloaded file matches m_sha256. It polls the handler every 250 ms
	/// until a non-null hash is returned, blocking the calling thread. Without a known hash, the
	/// file is accepted as is. Success publishes App.DownloadImage and removes the tracker file.
	/// Failure sets DownloadStage to Error with a message.
	/// </summary>
	private bool VerifyDownlaodImage()
	{
		bool result = false;
		try
		{
			string downloadFile = this.m_downloadHandler.GetDownloadFile();
			if (!string.IsNullOrEmpty(m_sha256))
			{
				string completedHash;
				using (new Utils.WaitCursor())
				{
					completedHash = m_downloadHandler.GetCompletedHashIfDone();
					while (completedHash == null)
					{
						System.Threading.Thread.Sleep(250);//wait to hash compute complete
						completedHash = m_downloadHandler.GetCompletedHashIfDone();
					}
				}
				if (this.m_sha256.Equals(completedHash, StringComparison.OrdinalIgnoreCase))//validation success
				{
					result = true;
					App.DownloadImage = new ImageInfo(downloadFile, this.OSLogo);
					this.m_downloadHandler.DeleteTrackerFile();
					this.DownloadSizeProgress = Resources.STR_DOWNLOAD_FINISH_TIPS;
					this.DownloadTimeRemaining = "";
				}
				else //validation failed
				{
					result = false;
					this.DownloadStage = DownloadState.Error;
					this.DownloadSizeProgress = Resources.STR_VERIFY_FAIL2;
					this.DownloadTimeRemaining = "";
				}
			}
			else
			{
				result = true;
				App.DownloadImage = new ImageInfo(downloadFile, this.OSLogo);
				this.m_downloadHandler.DeleteTrackerFile();
				this.DownloadSizeProgress = Resources.STR_DOWNLOAD_FINISH_TIPS;
				this.DownloadTimeRemaining = "";
			}

			this.ProgressBarIndeterminate = false;
		}
		catch (Exception ex)
		{
			result = false;
			this.DownloadStage = DownloadState.Error;
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_ERR_MSG;
			this.DownloadTimeRemaining = "";
			LogWrapper.Logger.Fatal("Exception occurred in VerifyDownlaodImageAsync : " + ex, new object[0]);
		}
		return result;
	}

	/// <summary>
	/// Runs only when the size changes. OSSize takes the new size, and DownloadSize becomes the new
	/// size, " / ", then the advertised size from the constructor.
	/// </summary>
	private void UpdateImageSize(long size)
	{
		if (this.m_imageSize != size)
		{
			this.m_imageSize = size;
			this.OSSize = Utils.Utility.LongSizetoString(this.m_imageSize);
			this.DownloadSize = this.OSSize + " / " + Utils.Utility.LongSizetoString(this.m_totalDownloadSizeInBytes);
		}
	}

	/// <summary>
	/// A null or blank title leaves both descriptions unchanged. A 60-character title is shown as
	/// its first 55 characters plus "...", with the full text kept in OSFullDescription.
	/// </summary>
	private void UpdateDescription(string description)
	{
		if (description != null && !string.IsNullOrWhiteSpace(description))
		{
			this.OSFullDescription = description;
			if (description.Length > 55)
			{
				this.OSDescription = description.Substring(0, 55) + "...";
				return;
			}
			this.OSDescription = description;
		}
	}

	/// <summary>
	/// The recommended style and the normal style differ in the info flag and the border color
	/// string.
	/// </summary>
	public void UpdateRecommendStyle(bool displayRecommendInfo)
	{
		if (displayRecommendInfo)
		{
			this.IsDisplayRecommendInfo = true;
			this.ItemBorderColor = "#2A9400";
			return;
		}
		this.IsDisplayRecommendInfo = false;
		this.ItemBorderColor = "#CCCCCC";
	}

	/// <summary>
	/// Copies the system image URL and BIOS ID into the static ExcalDownloadSettings before
	/// starting. It uses StartWithEsupport when ExcalDownloadCheck.CheckEsupport passes, recording
	/// the SOS and driver numbers for telemetry first, and otherwise plain Start.
	/// </summary>
	private void StartDownloadExcaliburContent()
	{
		ExcalDownloadSettings.SystemImageUrl = Singleton<ExcalSystemInfo>.Instance.SystemImageUrl;
		ExcalDownloadSettings.BiosID = Singleton<ExcalSystemInfo>.Instance.BiosID;
		Singleton<DownloadManager>.Instance.Init(this.m_downlaodUrl, this.m_image.osCode?.ToString(), (m_image.size / 1024).ToString("0.00") + "kb", "True");
		if (ExcalDownloadCheck.CheckEsupport())
		{
			Singleton<DownloadManager>.Instance.ExcalSOSNumber = string.Format("{0}", ExcalDownloadSettings.ExcalSOSNumber);
			Singleton<DownloadManager>.Instance.ExcalDriverNumber = string.Format("{0}", ExcalDownloadSettings.ExcalDriverNumber);
			this.m_excalDownloader.StartWithEsupport();
			return;
		}
		this.m_excalDownloader.Start();
	}

	public void ExcalDownloadProgressCallback(object sender, ExcaliburDownloadProgressEventArgs e)
	{
		// Each file start resets the progress display. Ubuntu and SysSetting files do not update
		// the partition counter.
		if (e.State == DownloadState.Start)
		{
			if (e.DownloadFile.Type != ExcalFileType.Ubuntu && e.DownloadFile.Type != ExcalFileType.SysSetting)
			{
				this.UpdateDownloadCount(e.CurrDownloadCount, e.TotalDownloadCount);
			}
			this.DownloadProgress = 0;
			this.ProgressBarIndeterminate = false;
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_START_TIPS;
			this.DownloadTimeRemaining = "";
		}
		else if (this.DownloadStage == DownloadState.Downloading)
		{
			this.DownloadNotificationHandler(e.EventData);
		}
		if (this.DownloadStage != DownloadState.Downloading)
		{
			this.ProgressBarIndeterminate = false;
		}
		if (this.DownloadStage == DownloadState.Verifying)
		{
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_FINISH_TIPS;
			this.DownloadTimeRemaining = "";
		}
	}

	private void UpdateDownloadCount(int current, int total)
	{
		this.DownloadPartitionProgress = string.Format(Resources.STR_DOWNLOAD_QUANTITY_INFO, current, total);
	}

	/// <summary>
	/// Success completes the item directly without a separate hash step here. CancellationPending
	/// ends in Cancel. Any other result except Queued becomes an error, using the same
	/// retry-or-popup rule as RunWorkerCompleted.
	/// </summary>
	private void ExcalDownloadFinishedCallback(object sender, ExcaliburDownloadFinishEventArgs e)
	{
		if (e.Result == DownloadResult.Success)
		{
			this.UpdateDescription(this.m_image.title);
			this.DownloadStage = DownloadState.Verifying;
			this.DownloadSizeProgress = Resources.STR_DOWNLOAD_FINISH_TIPS;
			this.DownloadTimeRemaining = "";
			Singleton<DownloadManager>.Instance.DownloadResult = this.DownloadStage.ToString();
			App.DownloadImage = new ImageInfo(e.DownloadInfo);
			this.IsCompleted = true;
			this.DownloadProgress = 100;
		}
		else if (e.Result == DownloadResult.CancellationPending)
		{
			this.Cancel();
		}
		else if (e.Result != DownloadResult.Queued)
		{
			this.DownloadStage = DownloadState.Error;
			// A synthetic notification reuses the shared switch to produce the message text and
			// the telemetry error code.
			this.DownloadNotificationHandler(new NotificationEventData
			{ 
				State = e.Result 
			});
			Singleton<DownloadManager>.Instance.DownloadResult = this.DownloadStage.ToString();
			Singleton<DownloadManager>.Instance.Send();
			this.ShowError(this.DownloadSizeProgress);
			if (this.DownloadSizeProgress == Resources.STR_WARNING_CANT_CONNECT_BACKEND || this.DownloadSizeProgress == Resources.STR_CONTENT_CORRUPTED || this.DownloadSizeProgress == Resources.STR_DOWNLOAD_ERR_MSG
				|| this.DownloadSizeProgress == Resources.STR_SECURE_TOKEN_EXPIRED)
			{
				this.IsInProgress = true;
				this.IsRetryEnabled = true;
			}
			else
			{
				DialogService.Instance.ShowPopupLayer(this.DownloadSizeProgress, PopupLayerViewModel.MessageBoxUIIcon.Error, PopupLayerViewModel.MessageBoxUIButton.OK, null, 0);
			}
		}
		this.ProgressBarIndeterminate = false;
		LogWrapper.Logger.Info($"ExcalDownloadFinishedCallback: e.Result\\DownloadStage {e.Result}\\{this.DownloadStage}");

	}

	/// <summary>
	/// Returns null for a null image. Otherwise it returns the text of the first mapped logo whose
	/// code list contains one of the image's codes, uppercased, or an empty string when none match.
	/// </summary>
	internal static string GetImageLogo(EsupportImageModel image)
	{
		if (image == null)
		{
			return null;
		}
		string result = "";
		foreach (KeyValuePair<BitmapImage, List<string>> keyValuePair in logoMapping)
		{
			if (image.osCodes.Exists((string c) => keyValuePair.Value.Contains(c.ToUpperInvariant())))
			{
				return keyValuePair.Key?.ToString();
			}
		}
		return result;
	}

    private DownloadState m_stage;

	private string m_oslogo;

	private string m_osSize;

	/// <summary>
	/// The advertised size from the constructor. It never changes, and UpdateImageSize uses it as
	/// the right-hand side of DownloadSize.
	/// </summary>
	private long m_totalDownloadSizeInBytes;

	private string m_downloadSize;

	private string m_osDes;

	private string m_osFullDes;

	private string m_downloadPartitionProgress;

	private int m_downloadProgress;

	private string m_downlaodUrl;

	private string m_downloadSizeProgress;

	private string m_downloadTimeRemaining;

	private bool m_isCancelEnabled;

	private bool m_isCancelled;

	private bool m_isCompleted;

	private bool m_indeterminateMode;

	private bool m_isDowloadBtnEanbled = true;

	/// <summary>
	/// Set when DoWork verified an existing file, so RunWorkerCompleted does not hash it again.
	/// </summary>
	private bool m_verifySuccess;

	private bool m_isLearnMoreExpand;

	private bool m_isDisplayRecommendInfo;

	private string m_itemBorderColor;

	private bool m_isStartOverEnabled;

	private bool m_isInProgress = true;

	private bool m_isWaitingEnabled;

    private bool m_isRetryEnabled;

    /// <summary>
    /// Set when the backend-unavailable wait popup is shown, so a later notification knows to close
    /// it.
    /// </summary>
    private bool m_isConnectionDown;

	private string m_sha256;

	/// <summary>
	/// Starts as the advertised size and is replaced by the total reported during the download. The
	/// free-space check also uses it.
	/// </summary>
	private long m_imageSize;

	private string m_swbId;

	private BackgroundWorker m_downloadWorker;

	/// <summary>
	/// A new instance is created for each Download on the worker path. It is never created on the
	/// Excalibur path.
	/// </summary>
	private IndividualDownloadHandler m_downloadHandler;

	private EsupportImageModel m_image;

	private bool m_isExcalibur;

	private ExcalDownloadManager m_excalDownloader;

	private string _resultMsg;

	/// <summary>
	/// Static map from logo image to OS codes, read by GetImageLogo. It is built from
	/// Application.Current.Resources when the type is first used, so the application resources must
	/// be loaded by then.
	/// </summary>
	private static Dictionary<BitmapImage, List<string>> logoMapping = new Dictionary<BitmapImage, List<string>>
	{
		{
			Application.Current.Resources["imgWin7Source"] as BitmapImage,
			new List<string>
			{
				"W732",
				"POS01",
				"W764",
				"POS02",
				"W74S",
				"W74SE",
				"W74SP",
				"MWS7",
				"W74FE",
				"WFES7"
			}
		},
		{
			Application.Current.Resources["imgWin8Source"] as BitmapImage,
			new List<string>
			{
				"WB32A",
				"WB32",
				"WBST2",
				"WBAF2",
				"WBBT2",
				"WBAF1",
				"WBCS2",
				"WBCS3",
				"WP4E3",
				"WB32P",
				"WB32R",
				"WB32S",
				"WB64A",
				"WB64",
				"WBST",
				"WBAF4",
				"WBBT",
				"WBAF3",
				"WBCS",
				"WBCSL",
				"WP4E4",
				"WB64P",
				"WB64S",
				"WES8",
				"WE8S",
				"WE8Sx"
			}
		},
		{
			Application.Current.Resources["imgWin10Source"] as BitmapImage,
			new List<string>
			{
				"WT32A",
				"W10H2",
				"W10P2",
				"WT64A",
				"IOT01",
				"IOTL1",
				"WEL16",
				"IOTL2",
				"IOTL3",
				"IOTS1",
				"W10H4",
				"W10P4",
				"EXCBC",
				"EXNOS",
				"WTS01",
				"WTCLD",
				"W10GE",
				"W10G1",
				"EXCAL10"
			}
		},
		{
			Application.Current.Resources["imgWin11Source"] as BitmapImage,
			new List<string>
			{
				"W2021",
				"W21H4",
				"W21P4",
				"W21S4",
				"Ex64",
				"EXCAL",
				"EXCAL11",
				"W11S",
				"W11S5",
				"W11SE",
				"W11A6",
				"W11AH",
				"W11AP",
				"W11AS",
				"W11A1",
				"WIOT1",
				"W11TM"
			}
		},
		{
			Application.Current.Resources["imgUbuntuSource"] as BitmapImage,
			new List<string>
			{
				"UBDT",
				"UB14A",
				"U1404",
				"14041",
				"UB14C",
				"UIOT2",
				"UB154",
				"UIOT1",
				"UB16G",
				"U1604",
				"UB16P",
				"U16SP",
				"UBT18",
				"U1804",
				"UB164",
				"16041",
				"US164",
				"S1604",
				"UBS184",
				"S1804",
				"UBC18",
				"C1800",
				"UBT22",
				"U2204"
			}
		},
		{
			Application.Current.Resources["imgSteamOSSource"] as BitmapImage,
			new List<string>
			{
				"STEAM",
				"STEMA",
				"STEMG"
			}
		}
	};
}
}
