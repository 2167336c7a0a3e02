/*
 * Runs one file download at a time on a BackgroundWorker and reports the outcome through a
 * completion delegate. StartDownload passes a DownloadArgs to DownloadWorkerStart. That method
 * builds a fresh IndividualDownloadHandler, skips the transfer when an existing file already has
 * the expected SHA-256, and otherwise downloads, returning the args as the worker result.
 * DownloadWorkerCompleted then waits for the handler's hash and checks it. It deletes the
 * handler's temp, tracker and chunk files, disposes the handler and invokes the completion
 * delegate. The telemetry handler is read when the worker starts, so it must be set before
 * StartDownload.
 */
namespace WinIso2Usb.Utils.ExcaliburUtils
{
    using System;
    using System.Threading;
    using System.ComponentModel;
    using System.IO;    
    using utilities;
    using Toqe.Downloader.Business.Contract.Enums;
    using Toqe.Downloader.Business.DownloadManagerAPI;
    using Toqe.Downloader.Business.Contract;
    

    public class ExcalDownloadCtrl
    {
        /// <summary>
        /// A single worker is reused for every file, and RunWorkerAsync throws
        /// InvalidOperationException while it is still busy, so the next file may only start once
        /// the previous run has completed.
        /// </summary>
        private BackgroundWorker _downloadWorker;
        /// <summary>
        /// Replaced on every run in DownloadWorkerStart and disposed in CleanUp, so StopDownload
        /// and DownloadCancel always act on the handler of the latest run.
        /// </summary>
        private IndividualDownloadHandler _downloadHandler;
        private NotificationEventHandler _callback;
        private IDownloadTelemetryResult _telemetry;
        private NotificationWorkComplete _completeCallback;
        private const long MIN_MULTI_DL_SIZE = 10000;
        private const int SingleChunk = 1;

        /// <summary>
        /// Connection count passed to DoDownload for files of 20000 bytes or more; smaller files
        /// use SingleChunk.
        /// </summary>
        private readonly int ThreadCount;
        private readonly string ServiceTag;

        public delegate void NotificationWorkComplete(object sender, DownloadCompletedCallbackArgs e);

        public ExcalDownloadCtrl(int threadCount, string st)
        {
            ThreadCount = threadCount;
            ServiceTag = st;
            _downloadWorker = new BackgroundWorker();
            _downloadWorker.WorkerSupportsCancellation = true;
            _downloadWorker.DoWork += new DoWorkEventHandler(DownloadWorkerStart);
            _downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorkerCompleted);
        }

        public void StartDownload(ExcalSourceFileInfo info)
        {
            // One args object carries the file, the verified flag and the result through DoWork,
            // into e.Result and on to DownloadWorkerCompleted.
            DownloadArgs args = new DownloadArgs(info); 
            _downloadWorker.RunWorkerAsync(args);
        }

        public void StopDownload()
        {
            _downloadHandler.StopDownload();
            LogWrapper.Logger.Error("Download Stopped");
           
        }

        public void SetupCompletedCallback(NotificationWorkComplete handler)
        {
            _completeCallback = handler;
        }

        public void SetupProgressCallback(NotificationEventHandler callback)
        {
            _callback = callback;
        }

        public void SetTelemetryHandler(IDownloadTelemetryResult handler)
        {
            _telemetry = handler;
        }
        

        private void DownloadWorkerStart(object sender, DoWorkEventArgs e)
        {
            DownloadArgs args = (DownloadArgs)e.Argument;
            try
            {
                // Built without a cancellation token; stopping goes through StopDownload or Cancel
                // on this instance.
                _downloadHandler = new IndividualDownloadHandler(CancellationToken.None);               
                _downloadHandler.SetUp(Path.GetDirectoryName(args.DownloadFile.DstFullPath));
                _downloadHandler.TelemetryHandler = _telemetry;
                // The remote size decides both the connection count and whether an existing local
                // file can be kept.
                var size = _downloadHandler.GetTotalRemoteFileSize(args.DownloadFile.Url);
                int otherConnections = size < 20000 ? SingleChunk : ThreadCount; // can only have one chunk, a check of sem release screws things up.
                FileInfo fileInfo = new FileInfo(args.DownloadFile.DstFullPath);
                bool needDownload = false;

                // already exist, check content, check file hash value, no need re-download?
                if (fileInfo != null && fileInfo.Exists)
                {
                    // Manifests and files with no expected hash cannot be verified, so an existing
                    // copy is deleted and fetched again.
                    if (args.DownloadFile.Type == ExcalFileType.Manifest || string.IsNullOrWhiteSpace(args.DownloadFile.SHA256))
                    {
                        needDownload = true;
                    }
                    else
                    {
                        // Only a file of exactly the remote length is hashed. A longer one is
                        // discarded. A shorter one is neither deleted nor cleaned up before
                        // DoDownload runs.
                        if (fileInfo.Length == size)
                        {
                            // Full progress is reported before hashing, even if the hash then
                            // mismatches and the file is downloaded again.
                            _callback?.Invoke(new NotificationEventData() {Progress = 100, State = DownloadResult.Success });    
                            string hash = Utility.GetSHA256HASH(fileInfo.FullName);
                            if (args.DownloadFile.SHA256.Equals(hash, StringComparison.OrdinalIgnoreCase))
                            {
                                // Verified makes DownloadWorkerCompleted skip waiting for the
                                // handler's hash, and Success makes the DoDownload step below be
                                // skipped.
                                args.Verified = true;
                                args.Result = DownloadResult.Success;

                                // When the handler's temp file is the destination itself
                                // (case-insensitive compare), it is reset before CleanUp calls
                                // DeleteTempFile on the handler.
                                if ((string.Compare(fileInfo.FullName, _downloadHandler.GetDownloadTempFile(), true) == 0))
                                {
                                    _downloadHandler.ResetDownloadTempFile();
                                }

                                LogWrapper.Logger.Info("File already exist, no need download again:" + args.DownloadFile.DstFullPath);
                            }
                            else
                            {
                                needDownload = true;
                            }
                        }
                        else if (fileInfo.Length > size)
                        {
                            needDownload = true;
                        }
                       
                    }                    
                    

                }
                // Removes the local file and the handler's partial files so the transfer starts
                // from scratch.
                if (needDownload)
                {
                    FileUtils.DeleteFileQuietly(args.DownloadFile.DstFullPath);
                    _downloadHandler.CleanupDownloadFiles();
                }
                // Runs in every case except the hash-verified skip, and DoDownload's result
                // replaces the args result.
                if (args.Result != DownloadResult.Success)
                {
                    args.Result = _downloadHandler.DoDownload(args.DownloadFile.Url, socketProxy: null, _callback, false, 0, authToken: null, 1, otherConnections);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including from the size lookup or hashing, stops the handler and
                // becomes a Failure result instead of ending the worker with an error.
                _downloadHandler.StopDownload();
                args.Result = DownloadResult.Failure;
                LogWrapper.Logger.Fatal("Exception occurred in DownloadWorker_DoWork : " + ex.ToString());
            }
            finally
            {
                // Always hands the args to RunWorkerCompleted, which reads them back from
                // e.Result.
                e.Result = args;
            }
        }
        
        private void DownloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DownloadArgs args = (DownloadArgs)e.Result;
            DownloadCompletedCallbackArgs argsCallback = new DownloadCompletedCallbackArgs();           
            try
            {
                // Only a fresh successful download needs the hash check; skipped, failed or
                // cancelled runs pass their args through unchanged.
                if (args.Result == DownloadResult.Success && args.DownloadFile != null && args.Verified == false)
                {
                    argsCallback.DownloadFile = args.DownloadFile;
                    string hash = _downloadHandler.GetCompletedHashIfDone();
                    

                    // Polls every 250 ms with no timeout until the handler reports the finished
                    // hash, blocking the thread that raises RunWorkerCompleted meanwhile.
                    while (hash == null)
                    {
                        Thread.Sleep(250);
                        hash = _downloadHandler.GetCompletedHashIfDone();
                    }

                    if (VerifyHashCode(args.DownloadFile,hash))
                    {
                        argsCallback.Result = DownloadResult.Success;
                    }
                    else
                    {
                        argsCallback.Result = DownloadResult.Corrupted;
                    }
                }
                else
                {
                    // Copies the result, verified flag and file from the worker's args.
                    argsCallback = new DownloadCompletedCallbackArgs(args);                   
                }


            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DownloadWorkerCompleted error:" + ex);
                argsCallback.Result = DownloadResult.Failure;
            }
            finally
            {
                // Runs even after an exception, so the handler is disposed and its files deleted
                // before the completion delegate fires.
                CleanUp();
            }

            _completeCallback?.Invoke(this, argsCallback);
        }

        public void DownloadCancel()
        {
            LogWrapper.Logger.Info("OperatingSystemInfo.DownloadCancel() evtry.");
       
            // While running, the handler is told to cancel and the result arrives later through
            // the normal completion path. When idle, a CancellationPending completion without a
            // DownloadFile is raised at once, synchronously.
            if (_downloadWorker.IsBusy)
            {
                _downloadHandler.Cancel();
            }
            else
            {
                DownloadCompletedCallbackArgs argsCallback = new DownloadCompletedCallbackArgs();
                argsCallback.Result = DownloadResult.CancellationPending;
                _completeCallback?.Invoke(this, argsCallback);
            }
            LogWrapper.Logger.Info("OperatingSystemInfo.DownloadCancel() leave.");
        }

        public bool IsBusy { get { return _downloadWorker.IsBusy; } }


        private void CleanUp()
        {
            _downloadHandler.DeleteTempFile();
            _downloadHandler.DeleteTrackerFile();
            _downloadHandler.DeleteChunkFiles();
             _downloadHandler.Dispose();
        }

        /// <summary>
        /// With no expected hash, ServiceOS and Drivers fail and every other type passes. Otherwise
        /// the compare ignores case, so an upper-case expected hash matches a lower-case computed
        /// one. A null info fails.
        /// </summary>
        private bool VerifyHashCode(ExcalSourceFileInfo info, string sha256)
        {
            if (info != null)
            {
                if (string.IsNullOrWhiteSpace(info.SHA256))
                {
                    return (info.Type != ExcalFileType.ServiceOS && info.Type != ExcalFileType.Drivers);
                }
                else
                {
                    return info.SHA256.Equals(sha256, StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;

        }

       
    }

    /// <summary>
    /// The file-taking constructor does not chain to the parameterless one, so Result keeps the
    /// enum's default value instead of being set to Unknown.
    /// </summary>
    public class DownloadArgs
    {
        public DownloadArgs()
        {
            Verified = false;
            Result = DownloadResult.Unknown;
        }
        public DownloadArgs(ExcalSourceFileInfo file)
        {
            DownloadFile = file;
        }
        public bool Verified { get; set; }
        public DownloadResult Result { get; set; }
        public ExcalSourceFileInfo DownloadFile { get; set; }
      
    }

    /// <summary>
    /// Both constructors first run the base parameterless one (Verified false, Result Unknown). The
    /// parameterless one then sets Success, so a fresh instance reports Success until a branch
    /// changes it.
    /// </summary>
    public class DownloadCompletedCallbackArgs : DownloadArgs
    {
        public DownloadCompletedCallbackArgs()
        {
            Result = DownloadResult.Success;
        }
        public DownloadCompletedCallbackArgs(DownloadArgs args)
        {
            Result = args.Result;
            Verified = args.Verified;
            DownloadFile = args.DownloadFile;
        }
    }
    
}
