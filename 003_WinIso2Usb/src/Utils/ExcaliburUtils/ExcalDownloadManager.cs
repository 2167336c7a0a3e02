/*
 * Drives a whole session of downloads through one ExcalDownloadCtrl, starting each next file from
 * the completion callback of the previous one. A session always begins with the sys settings file.
 * Checking it either queues a settings group and fetches a signed manifest, whose groups are
 * appended, or goes straight to the groups already queued. GetNextSourceFile walks groups in
 * insertion order and returns the first file whose IsReady is false. StartDownloadFile sets
 * IsReady before starting, so no queued file is picked twice. The session ends through
 * DownloadWorkFinished: with Success when no file is left, or earlier on cancellation, a failed
 * check, or a failure that is not ignored.
 */
namespace WinIso2Usb.Utils.ExcaliburUtils
{
    using System;  
    using System.Collections.Generic;
    using System.IO;   
    using WinIso2Usb.Models;
    using Toqe.Downloader.Business.DownloadManagerAPI;
    using Toqe.Downloader.Business.Contract.Enums;
    using Toqe.Downloader.Business.Contract;
    using ExcalCloudOSRI = xmlhelper.CloudOSRI;

    public class ExcalDownloadManager
    {
        /// <summary>
        /// One controller, hence one worker, for all files of a session; its progress and
        /// completion callbacks are bound to this manager in the constructor.
        /// </summary>
        private ExcalDownloadCtrl _dlActor;
        /// <summary>
        /// Rebuilt by Start and StartWithEsupport. Groups are appended in download order, and the
        /// whole list is handed to the finish callback.
        /// </summary>
        private ExcalDownloadInfo _downloadList;
        /// <summary>
        /// Set by DownloadCancel and cleared only by a new session. It is checked before each next
        /// file, on every completion and on every progress event.
        /// </summary>
        private bool _cancellationPending;
        /// <summary>
        /// Set when the finish callback is raised, so later progress events are dropped.
        /// </summary>
        private volatile bool _downloadCompleted;
        private NorificationProgressHandle _progressCallback;
        private NotificationFinisheHandle _finishedCallback;
        /// <summary>
        /// Running number of payload files started, sent in Start events; manifest and sys settings
        /// downloads do not advance it.
        /// </summary>
        private int _currDownloadCnt;
        /// <summary>
        /// Number of queued files outside SysSetting groups. In a Start session it stays 0 until
        /// the manifest has been checked, and for good if the style is not manifest.
        /// </summary>
        private int _totalDownloadCnt;

        public ExcalDownloadManager(int threadCout, string st)
        {
            _dlActor = new ExcalDownloadCtrl(threadCout, st);
            _dlActor.SetupProgressCallback(new NotificationEventHandler(DownloadProgressCallback));
            _dlActor.SetupCompletedCallback(new ExcalDownloadCtrl.NotificationWorkComplete(DownloadCompletedCallback));
        }

        public void SetUp(string downloadBaseDir)
        {
            ExcalDownloadSettings.RefreshDownloadSetting(downloadBaseDir);
        }

        public void SetTelemetryHandler(IDownloadTelemetryResult telemetryHanlder)
        {
            _dlActor.SetTelemetryHandler(telemetryHanlder);
        }
        public void SetCallbackHandler(NorificationProgressHandle progressHandler, NotificationFinisheHandle handler)
        {
            _progressCallback = progressHandler;
            _finishedCallback = handler;
        }

        public delegate void NorificationProgressHandle(object sender, ExcaliburDownloadProgressEventArgs e);
        public delegate void NotificationFinisheHandle(object sender, ExcaliburDownloadFinishEventArgs e);

        //start a brand new downloasd, maybe auto downloaded previous, so we need clean up and generate new download object
        public void Start()
        {
            //clear up
            _totalDownloadCnt = 0;
            _currDownloadCnt = 0;
            _downloadCompleted = false;
            _cancellationPending = false;
            // A fresh list drops groups and IsReady flags from any earlier session, so nothing is
            // skipped as already started.
            _downloadList = new ExcalDownloadInfo();
            //start download
            DownloadSysSetting();
        }

        /// <summary>
        /// Queues the system image, ServiceOS and driver groups up front and counts them. It still
        /// fetches the sys settings file first, and the queued groups follow once that file is
        /// checked.
        /// </summary>
        public void StartWithEsupport()
        {
            //clear up
            _totalDownloadCnt = 0;
            _currDownloadCnt = 0;
            _downloadCompleted = false;
            _cancellationPending = false;
            _downloadList = new ExcalDownloadInfo();

            if(!string.IsNullOrWhiteSpace(ExcalDownloadSettings.SystemImageUrl))
            {
                ExcalDownloadSourceGroup info = GenerateDownloadSourceGroupInfo(ExcalDownloadSettings.SystemImageUrl, ExcalFileType.SystemImage);
                _downloadList.GroupList?.Add(info);
            }
            //esupprot ISO first            
            List<ExcalSourceFileInfo> sosIosList = ExcalDownloadSettings.GetSOSDownloadList();
            // A null or empty list queues no ServiceOS group at all.
            if (sosIosList?.Count > 0)
            {               
                //if build is not a release build, then use local iso file cp to the "download" path
                if (utilities.Utils.IsReleaseBuild() == false && File.Exists(utilities.Singleton<EApiConfiguration>.Instance.LocalUSBKeyPath))
                {
                    string isofile = utilities.Singleton<EApiConfiguration>.Instance.LocalUSBKeyPath;
                    // The copy goes under the Downloads folder in CloudOSRI\ServiceOS, keeping the
                    // ISO's file name.
                    string path = Path.Combine(Path.Combine(Utility.GetDownloadsPath(), "CloudOSRI"), ExcalFileType.ServiceOS.ToString(), Path.GetFileName(isofile));
                    utilities.FileUtils.CopyFileQuietly(isofile, path);
                    
                    List<ExcalSourceFileInfo> sources = new List<ExcalSourceFileInfo>();
                    // Marked ready so it is never downloaded, yet it is still counted in the
                    // total. With a system image and two driver files, the total is 4 but at most
                    // 3 downloads start.
                    sources.Add(new ExcalSourceFileInfo(isofile, path, string.Empty, ExcalFileType.ServiceOS, new FileInfo(isofile).Length.ToString()){ IsReady = true});
                    _downloadList.GroupList.Add(new ExcalDownloadSourceGroup(ExcalFileType.ServiceOS,sources));
                   
                }
                else
                {
                    // Clearing IsReady makes every listed file eligible, whatever flags the
                    // settings list carried.
                    sosIosList.ForEach(p => p.IsReady = false);
                    _downloadList.GroupList.Add(new ExcalDownloadSourceGroup(ExcalFileType.ServiceOS, sosIosList));
                }

            }
           
            //esupport driver
            List<ExcalSourceFileInfo> soriveList = ExcalDownloadSettings.GetSOSDriverDownloadList();
            if (soriveList?.Count > 0)
            {
                soriveList.ForEach(p => p.IsReady = false);
                _downloadList.GroupList.Add(new ExcalDownloadSourceGroup(ExcalFileType.Drivers, soriveList));
            }


            // Counted before DownloadSysSetting appends its group, which the count would leave out
            // anyway.
            _totalDownloadCnt = CalculateDownloadFilesTotalCnt(_downloadList);   

            //start download
            DownloadSysSetting();
        }

        public void DownloadCancel()
        {
            // The flag must be set first. When the controller is idle it raises a completion
            // synchronously without a DownloadFile, and only this flag keeps that completion from
            // reaching the type checks.
            _cancellationPending = true;
            _dlActor.DownloadCancel();
        }

        public void StopDownload()
        {
            _dlActor.StopDownload();
        }

        public bool IsBusy { get { return _dlActor.IsBusy; } }    

        /// <summary>
        /// Reports a Start event, marks the file as taken and hands it to the controller. Without a
        /// progress callback the counter is never advanced.
        /// </summary>
        protected void StartDownloadFile(ExcalSourceFileInfo downloadFile)
        {
            LogWrapper.Logger.Debug("StartDownloadFile : " + downloadFile.Url);
            
            if(_progressCallback != null)
            {
                ExcaliburDownloadProgressEventArgs args = new ExcaliburDownloadProgressEventArgs()
                {
                   TotalDownloadCount = _totalDownloadCnt,
                   State = DownloadState.Start,
                   DownloadFile = downloadFile
                };

                // Sys settings and manifest downloads leave CurrDownloadCount at 0 in their Start
                // events and do not advance the counter.
                if (downloadFile.Type != ExcalFileType.Manifest && downloadFile.Type != ExcalFileType.SysSetting)
                {
                    args.CurrDownloadCount = ++_currDownloadCnt;
                }
                _progressCallback.Invoke(this,args);
            }
            // Set before starting so GetNextSourceFile never returns this file again.
            downloadFile.IsReady = true;   

            _dlActor.StartDownload(downloadFile);
        }

        private void DownloadManifest()
        {
            // The manifest is not put in the download list; it reaches DoManifestCheck only
            // through its own completion callback.
            string url = ExcalDownloadSettings.GenManifestUrl(ExcalDownloadSettings.BiosID);
            string target = ExcalDownloadSettings.GenDownloadFullPath(ExcalFileType.Manifest, url);
            ExcalSourceFileInfo info = new ExcalSourceFileInfo(url, target, ExcalFileType.Manifest);
            StartDownloadFile(info);
        }

        protected void DoManifestCheck(ExcalSourceFileInfo manifestFile)
        {
            if (manifestFile == null || File.Exists(manifestFile.DstFullPath) == false)
            {
                DownloadWorkFinished(DownloadResult.NotExist);
                return;
            }

            // A null result means the manifest check failed, and the session ends as Corrupted.
            ExcalCloudOSRI.FileListInfo osimage = ExcalDownloadCheck.CheckOsriManifest(manifestFile.DstFullPath);
            if (osimage == null)
            {
                LogWrapper.Logger.Error("OSRI manifest file verify signature failed.");
                DownloadWorkFinished(DownloadResult.Corrupted);
                return;
            }

            ExcalDownloadInfo info = ExcalDownloadCheck.GenerateDownloadInfo(osimage);
            if (info == null)
            {
                LogWrapper.Logger.Error("Cloud osri download info generate failed.");
                DownloadWorkFinished(DownloadResult.Corrupted);
                return;
            }
            //System image
            if (!string.IsNullOrWhiteSpace(ExcalDownloadSettings.SystemImageUrl))
            {
                // Queued after the groups already in the list and ahead of the manifest's groups.
                ExcalDownloadSourceGroup sysImageInfo = GenerateDownloadSourceGroupInfo(ExcalDownloadSettings.SystemImageUrl, ExcalFileType.SystemImage);
                _downloadList.GroupList?.Add(sysImageInfo);
            }

            if (info != null && info.GroupList != null)
            {
                // Appended, so downloads follow the manifest's own group order.
                _downloadList.GroupList.AddRange(info.GroupList);
            }            
            
            // First point in a manifest session where the total is known; it counts the settings
            // group queued by DoSysSettinsCheck unless that group is SysSetting.
            _totalDownloadCnt = CalculateDownloadFilesTotalCnt(_downloadList);

            DownloadCloudSourcFile();

        }

        /// <summary>
        /// The SysSetting group is appended and its file started directly, so it is marked ready
        /// and never picked again. It is first in a Start session and last in an eSupport session.
        /// </summary>
        private void DownloadSysSetting()
        {           
            ExcalFileType fileType = ExcalFileType.SysSetting;
            string url = ExcalDownloadSettings.GenerateDownloadUrl(fileType, "");
            string targetFullPath = ExcalDownloadSettings.GenDownloadFullPath(fileType, url);
            ExcalSourceFileInfo sysSettingsFile = new ExcalSourceFileInfo(url, targetFullPath, fileType );


            List<ExcalSourceFileInfo> sources = new List<ExcalSourceFileInfo>{ sysSettingsFile };
            _downloadList.GroupList.Add(new ExcalDownloadSourceGroup(fileType, sources));

            StartDownloadFile(sysSettingsFile);
        }

        private void DoSysSettinsCheck(ExcalSourceFileInfo sysSettingsFile)
        {
            if (sysSettingsFile == null || File.Exists(sysSettingsFile.DstFullPath) == false)
            {
                DownloadWorkFinished(DownloadResult.NotExist);
                return;
            }

            // In manifest style the parsed settings group is queued and the manifest fetched next.
            // Any other style proceeds to the queued files without parsing the settings.
            if (utilities.Singleton<ExcalSystemInfo>.Instance.ExcaliburDownloadStyle == ExcalSystemInfo.ExcalDownloadStyle.Manifest)
            {
                ExcalDownloadSourceGroup groupInfo = ExcalDownloadCheck.CheckOsriSysSettings(sysSettingsFile.DstFullPath);
                if (groupInfo == null)
                {
                    LogWrapper.Logger.Error("sys settings file pars failed.");
                    DownloadWorkFinished(DownloadResult.Corrupted);
                    return;
                }
                _downloadList.GroupList.Add(groupInfo);

                DownloadManifest();
            }
            else
            {
                //just start download anyway, we do check when completed
                DownloadCloudSourcFile();
            }
        }

        /// <summary>
        /// generate source group defalut info
        /// </summary>
        private ExcalDownloadSourceGroup GenerateDownloadSourceGroupInfo(string url,ExcalFileType type)
        {
            string target = ExcalDownloadSettings.GenDownloadFullPath(type, url);
            List<ExcalSourceFileInfo> sources = new List<ExcalSourceFileInfo>();
            sources.Add(new ExcalSourceFileInfo(url, target, type));
            ExcalDownloadSourceGroup imageInfo = new ExcalDownloadSourceGroup(type, sources);

            return imageInfo;
        }
        
        /// <summary>
        /// Returns null both when there is no list and when every file has been taken.
        /// </summary>
        private ExcalSourceFileInfo GetNextSourceFile()
        {
            ExcalSourceFileInfo target = null;
            if (_downloadList?.GroupList == null)
            {
                return null;
            }

            foreach (ExcalDownloadSourceGroup group in _downloadList.GroupList)
            {
                foreach(ExcalSourceFileInfo file in group.FileList)                
                {
                    if (!file.IsReady)
                    {
                        return file;
                    }                       
                }                
            }

            return target;
        }
        
        /// <summary>
        /// 计算出所有要下载的文件总数，用于下载 in progress 进度计算
        /// </summary>
        private int CalculateDownloadFilesTotalCnt(ExcalDownloadInfo info)
        {
            // SysSetting groups are left out, matching StartDownloadFile, which does not count
            // their downloads. A group with a null FileList adds nothing.
            int count = 0;
            if(info?.GroupList == null )
            {
                return count;
            }

            foreach(ExcalDownloadSourceGroup group in info.GroupList)
            {               
                if(group.FileList != null && group.Group != ExcalFileType.SysSetting)
                {
                    count += group.FileList.Count;
                }
            }

            return count;

        }

        /// <summary>
        /// The loop step reached after every finished payload file: cancellation wins, an empty
        /// queue means Success, and otherwise the next file starts.
        /// </summary>
        protected void DownloadCloudSourcFile()
        {          
            if (_cancellationPending == true)
            {
                DownloadWorkFinished(DownloadResult.CancellationPending);
                return;
            }
            var file = GetNextSourceFile();
            if (file == null)
            {
                DownloadWorkFinished(DownloadResult.Success);
                return;
            }
            StartDownloadFile(file);


        }

        private void DownloadProgressCallback(NotificationEventData data)
        {

            // Progress that arrives after the finish or after a cancel request is dropped.
            if (_downloadCompleted || _cancellationPending)
            {
                return;
            }

            // Only the controller's data and state are set here, so counts and file are known to
            // listeners only from the Start event.
            ExcaliburDownloadProgressEventArgs args = new ExcaliburDownloadProgressEventArgs()
            {
                State = DownloadState.InProgress,
                EventData = data
            };
            _progressCallback?.Invoke(this, args);
        }

        /// <summary>
        /// Raises the finish callback with the list as it stands, including files never downloaded
        /// after an early stop.
        /// </summary>
        public void DownloadWorkFinished(DownloadResult result)
        {
            _downloadCompleted = true;
            if (_finishedCallback != null)
            {
                ExcaliburDownloadFinishEventArgs args = new ExcaliburDownloadFinishEventArgs()
                {
                    Result = result,
                    DownloadInfo = _downloadList
                };
                _finishedCallback.Invoke(this, args);
            }
        }

        /// <summary>
        /// Runs after each controller download and decides whether to end the session, run a check
        /// step, or move to the next file.
        /// </summary>
        private void DownloadCompletedCallback(object sender, DownloadCompletedCallbackArgs e)
        {
            //cancel has highest priority
            if (_cancellationPending == true)
            {
                DownloadWorkFinished(DownloadResult.CancellationPending);
                return;
            }
            
            bool shouldIgnoreDownloadFail = false;
            // In eSupport style, only ServiceOS and SysSetting failures end the session, and
            // failed system image or driver files are passed over. In any other style, every
            // failure ends it.
            if (utilities.Singleton<ExcalSystemInfo>.Instance.ExcaliburDownloadStyle == ExcalSystemInfo.ExcalDownloadStyle.Esupport)
            {
                if (e.DownloadFile.Type == ExcalFileType.ServiceOS || e.DownloadFile.Type == ExcalFileType.SysSetting)
                {
                    shouldIgnoreDownloadFail = false;
                }
                else
                {
                    shouldIgnoreDownloadFail = true;
                }
            }
            
            LogWrapper.Logger.Debug(string.Format("DownloadCompleteresult:result={0} shouldIgnoreDownloadFail={1}", e.Result, shouldIgnoreDownloadFail));

            // The controller's result, such as Corrupted or Failure, goes straight to the finish
            // callback.
            if (e.Result != DownloadResult.Success && !shouldIgnoreDownloadFail)
            {
                DownloadWorkFinished(e.Result);
                return;
            }

            if (e.DownloadFile.Type == ExcalFileType.SysSetting)
            {
                DoSysSettinsCheck(e.DownloadFile);
            }
            else if (e.DownloadFile.Type == ExcalFileType.Manifest)
            {
                DoManifestCheck(e.DownloadFile);                
            }
            else
            {
                if (e.DownloadFile.Type == ExcalFileType.SystemImage)
                {
                    //Rename to "system_image.png"
                    string path = Path.GetDirectoryName(e.DownloadFile.DstFullPath);
                    // The file is found by the URL's file name in the destination directory. A Url
                    // whose path ends in /img/logo.png gives logo.png, which is moved to
                    // system_image.png beside it. Nothing is renamed when that file is absent, as
                    // after an ignored failure.
                    string file = Path.GetFileName((new Uri(e.DownloadFile.Url)).AbsolutePath);
                    string oldFilePath = Path.Combine(path, file);

                    string newFilePath = Path.Combine(path, "system_image.png");

                    if (File.Exists(oldFilePath))
                    {
                        utilities.FileUtils.MoveFile(oldFilePath, newFilePath);
                    }
                }


                DownloadCloudSourcFile();
            }
        }
    }

    /// <summary>
    /// Filled at each file start with counts, state and file, and during a transfer with only State
    /// and EventData.
    /// </summary>
    public class ExcaliburDownloadProgressEventArgs
    {
        public int CurrDownloadCount { get; set; }
        public int TotalDownloadCount { get; set; }
        public DownloadState State { get; set; }
        public ExcalSourceFileInfo DownloadFile { get; set; }
        public Toqe.Downloader.Business.DownloadManagerAPI.NotificationEventData EventData { get; set; }

        public ExcaliburDownloadProgressEventArgs() {
             
        }
    }

    /// <summary>
    /// DownloadInfo is the same list object the manager keeps working on, not a snapshot.
    /// </summary>
    public class ExcaliburDownloadFinishEventArgs
    {
        public DownloadResult Result { get; set; }
        public ExcalDownloadInfo DownloadInfo { get; set; }

        public ExcaliburDownloadFinishEventArgs() { }
    }
}
