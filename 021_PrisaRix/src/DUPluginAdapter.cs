/*
 * Sits between the host's update-plugin interface and a DUPlugin, converting the plugin's
 * DownloadInfo and UpdateResult objects into the host's RequestInfo and UpdateInfo objects and
 * back. The calls must come in order. InitializeAsync creates the plugin. GetManifestInfoAsync
 * runs the pre-update check and caches its DownloadInfo in _downloadInfo. GetFileInfoAsync matches
 * the host's download responses against that cache, runs the plugin's update check and builds
 * requests with hashes and metadata. UpdateAsync installs only if every cached file was reported
 * downloaded. CleanupAsync then tears the state down. _initialized, _plugin and _downloadInfo gate
 * each step, and the work methods log exceptions and return null or false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorviNor;
using LogWrapper;
using utilities;
using Torritix.Asimov.Update;
using Torritix.Asimov.Update.Custom;
using System.Reflection;

namespace PrisaRix
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets a host in another AppDomain call this object through a
    /// proxy; the class also implements IProgress&lt;RequestProgressInfo&gt; itself so that request
    /// progress is only logged.
    /// </summary>
    class DUPluginAdapter : MarshalByRefObject, IDisposable, IUpdatePlugin, IProgress<RequestProgressInfo>
    {
        /// <summary>
        /// Created in InitializeAsync and set to null by Cleanup when it runs with _initialized
        /// true; every later step refuses to run while it is null.
        /// </summary>
        private IDUPlugin _plugin = null;
        private bool _initialized = false;
        /// <summary>
        /// Stays Guid.Empty until initialization succeeds, is reset by Cleanup, and is stamped on
        /// every UpdateItemInfo built by ExtractUpdateInfo.
        /// </summary>
        private Guid _guid = Guid.Empty;
        /// <summary>
        /// Replaced by the plugin's DoUpdateCheck result and again by CreatReqinfoFromDowloadInfo,
        /// so UpdateAsync compares host files against the latest check rather than the first one.
        /// </summary>
        DownloadInfo _downloadInfo = null;//store the file information parsed when check if need download
        //save the host for plugin
        private IUpdatePluginContext _Host;

        public string DisplayName
        {
            get { return "SupportAssist OS Recovery Tools"; }
        }

        public Guid UniqueID
        {
            get { return _guid; }
        }

        /// <summary>
        /// Resolved once per process under the main OS log directory, in a "plugin" subfolder.
        /// </summary>
        private static readonly string PluginLogFileName = System.IO.Path.Combine(MainOSContents.MainOSLogDir, "plugin\\plugin.log");
        /// <summary>
        /// Initializes the shared logger only the first time it is called; later calls do nothing,
        /// and debug output is enabled on non-release builds.
        /// </summary>
        internal static void InitLogFile()
        {
            if (!_logInited)
            {
                _logInited = true;
                bool isDebug = !Utils.IsReleaseBuild();
                LogWrapper.Logger.Init(PluginLogFileName, null, isDebug);
            }
        }

        /// <summary>
        /// Volatile so a thread calling InitLogFile sees a flag set by another thread.
        /// </summary>
        private static volatile bool _logInited = false;
        /// <summary>
        ///     Initialize the plugin.
        /// </summary>
        /// <param name="host">The host requesting the initialization.</param>
		/// <param name="cancellationToken">A cancellation token that prevents the initialization from proceeding.</param>
        public Task<bool> InitializeAsync(IUpdatePluginContext host, CancellationToken cancellationToken)
        {
            // Stored before the task starts, so Cleanup can still find the host even when
            // initialization fails later.
            _Host = host;
            var task = Task.Run(() =>
            {
                try
                {
                    // A second call after success returns true at once without creating another
                    // plugin.
                    if (_initialized) { return true; }

                    // A legacy installation stops initialization before the registry group is
                    // changed or a plugin is created.
                    if (UpdateHelper.HasLegacyPrisaRixInstalled())
                    {
                        Logger.Error("Found legacy prisarix, DCU plugin will exit!");
                        return false;
                    }

                    //update group to global
                    UpdateHelper.UpdatePluginGroup();
                    
                    // This check comes after the plugin-group registry update, so the group is
                    // switched to global even when the host or its download path is missing.
                    if (null == host || string.IsNullOrEmpty(host.DownloadPath))
                    {
                        Logger.Error("Host or download path is empty.");
                        return false;
                    }

                    //initialize once
                    _plugin = new DUPlugin();
                    // The plugin's own Initialize result decides _initialized, and the host's
                    // download path is the only input it receives.
                    _initialized = _plugin.Initialize(host.DownloadPath);
                    // Because _initialized is already false here, Cleanup skips the plugin cleanup
                    // and the event removal and only resets _Host, _guid and _initialized in its
                    // finally block.
                    if (!_initialized)
                    {
                        //clean plugin and other member variables
                        Cleanup();

                        Logger.Error("[DUPluginAdapter]Plugin initialize failed.");
                        return false;
                    }

                    //initialize the unique guid
                    _guid = new Guid("{4D0C52DC-A509-4597-A975-12363ACB0E29}");
                    
                    Logger.Debug(string.Format("[DUPluginAdapter]Plugin initialize. Plugin Update ID {0}, Name: {1}", UniqueID, DisplayName));
                    //register the events
                    _Host.StateChanged += new StateChangedEventHandler(StatusChangedEventHandler);

                    // The StateChanged handler is attached only on this success path, which is
                    // what Cleanup later detaches.
                    return _initialized;
                }
                catch (Exception ex)
                {
                    Logger.Error("InitializeAsync error: " + ex);

                    return false;
                }
            });

            return task;
        }

        /// <summary>
        ///     Pre-update check. gather the OS, Application update information and install them synchronized
        /// </summary>
        /// <returns>Return a Task(Of Boolean) that checks for updates.</returns>
		/// <param name="progress">An IProgress[Of T] that tracks the progress.</param>
		/// <param name="cancellationToken">A cancellation token that prevents the checking for updates.</param>
        public Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            Task<RequestInfo> task = Task.Run<RequestInfo>(() =>
            {
                RequestInfo ret = null;
                // Requires a successful InitializeAsync; otherwise the task result is null.
                if (!_initialized || null == _plugin)
                {
                    Logger.Error("[DUPluginAdapter]Plugin is not initailized.");
                    return ret;
                }

                //report the progress to host
                progress = this;

                RequestInfo info = null; //temp request information
                try
                {
                    // The raw check result is cached before conversion, so GetFileInfoAsync can
                    // later match host responses against it even if ExtractRequestInfo returns
                    // null for an empty resource list.
                    DownloadInfo rst = _plugin.PreUpdateCheck(); //Update server check

                    _downloadInfo = rst; //keep the result info

                    //extract the DownloadInfo from preCheck Method.
                    info = UpdateHelper.ExtractRequestInfo(rst);

                }
                catch (Exception ex)
                {
                    Logger.Error("GetManifestInfoAsync error:" + ex);
                }

                // Null when the check threw or produced no resources; the requests built here
                // carry no hash and no metadata.
                return info;//return RequestInfo;
                
            });

            return task;
        }

        /// <summary>
        ///     Client systems should run this method when start update in the update package installer
        /// </summary>
        public Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            var task = Task.Run(() =>
           {
               return DoUpdateCheckAdapter(manifestInfo, progress, cancellationToken);
           });

            return task;
        }

        /// <summary>
        /// Needs the DownloadInfo cached by GetManifestInfoAsync. Host responses are split into
        /// succeeded and failed files, the plugin's DoUpdateCheck is run on them, and its new
        /// DownloadInfo is turned into requests carrying hashes and component metadata. Any
        /// exception gives a null result.
        /// </summary>
        protected RequestInfo DoUpdateCheckAdapter(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToke)
        {
            RequestInfo result = null;//return info
            DownloadInfo downloadFiles = null; //store the successfully files to update
            DownloadInfo failedFiles = null;//store the failed files

            Logger.Info("Enter DoUpdateCheckAdapter");
           
            // Without a cached DownloadInfo there is nothing to match the host's responses
            // against, so the call is refused.
            if (!_initialized || null == _plugin || _downloadInfo == null)
            {
                Logger.Error("GetFileINfoAsync error, initilized: " + _initialized);
                return null;
            }

            //resource check for download
            if (_downloadInfo?.listResources == null || manifestInfo?.ResponseItemList == null)
            {
                return null;
            }
            try
            {
                //convert the RequestInfo to DownloadInfo
                CreateDownloadInfoFromRsp(manifestInfo, out downloadFiles, out failedFiles);

                // The response list was checked for null above, so CreateDownloadInfoFromRsp
                // returns two non-null lists (possibly empty) and this branch is taken.
                if (downloadFiles != null || failedFiles != null)
                {
                    // The plugin receives both lists and returns a fresh DownloadInfo, which
                    // replaces the cache before it is converted.
                    _downloadInfo = _plugin.DoUpdateCheck(downloadFiles, failedFiles);

                    //extract request info from download info
                    result = CreatReqinfoFromDowloadInfo(_downloadInfo);
                }
                else
                {
                    _downloadInfo = null;
                }
                
            }
            catch (Exception ex)
            {
                Logger.Error("DoUpdateCheckAdapter() error: " + ex);
            }
            return result;
        }

        //convert responseInfo to DowndloadInfo (outside application)
        protected bool CreateDownloadInfoFromRsp(ResponseInfo rspInfo, out DownloadInfo filesSuccessful, out DownloadInfo filesFailed)
        {
            bool result = false;
            filesSuccessful = null;
            filesFailed = null;

            Logger.Info("CreateDownloadInfoFromRsp()");

            if (rspInfo?.ResponseItemList != null)
            {
                filesSuccessful = new DownloadInfo();
                filesSuccessful.listResources = new List<ResourceInfo>();

                filesFailed = new DownloadInfo();
                filesFailed.listResources = new List<ResourceInfo>();

                foreach (ResponseItemInfo item in rspInfo?.ResponseItemList)
                {
                    // Find returns the first cached resource with that path, so duplicate cached
                    // paths resolve to the earliest entry.
                    ResourceInfo info = _downloadInfo?.listResources?.Find(e => string.Equals(item.FilePathName, e.absolutePath, StringComparison.OrdinalIgnoreCase));
                    if (info != null)
                    {
                        //update succeed files
                        if (item.State == ResponseState.Succeeded)
                        {
                            filesSuccessful.listResources.Add(info);
                        }
                        else
                        {
                            filesFailed.listResources.Add(info);
                        }
                    }
                }

                result = true;
            }
            return result;
        }

        //create the request info objects from hosting application
        protected RequestInfo CreatReqinfoFromDowloadInfo(DownloadInfo downloadInfo)
        {
            Logger.Info("CreatReqinfoFromDowloadInfo");
            _downloadInfo = downloadInfo;
            if (downloadInfo == null || !(downloadInfo.listResources?.Any()).GetValueOrDefault())
            {
                Logger.Info("Download info is null");
                return null;
            }
            // Built once and shared by every request item and by the RequestInfo itself; it is
            // null unless both user name and password are present.
            WebCredential credential = UpdateHelper.ConvertToWebCredential(downloadInfo.credentials);
            // One metadata object is shared by all items; if it cannot be built (no parsable
            // release version), the whole conversion returns null rather than sending requests
            // without it.
            var reqMetadat = CreateRequestMetadata(downloadInfo);
            if(reqMetadat == null)
            {
                Logger.Warn("CreatReqinfoFromDowloadInfo() meta data is null, stop to convert!");
                return null;
            }
            Hash Hash = null;

            List<RequestItemInfo> requestList = new List<RequestItemInfo>();
            foreach (ResourceInfo info in downloadInfo.listResources)
            {
                //convert to nessarry objects
                Uri location = new Uri(info.resourceLocation);
                // Reset for each resource so one item's hash never carries over to the next.
                Hash = null; //hash can be null!

                // The signature is a hex string turned into bytes; if the conversion yields null,
                // the item is sent with no hash instead of failing.
                if (!string.IsNullOrEmpty(info.signature))//cannot be empty
                {
                    byte[] hashValue = Utils.HexStrToByte(info.signature);
                    if (null != hashValue)
                    {
                        Hash = new Hash(info.hashAlgorithmType, hashValue);
                    }
                }

                // Built by reflection to fit whichever RequestItemInfo constructor is present; a
                // failed construction returns null, and that null is still added to the list.
                RequestItemInfo request = UpdateHelper.CreateRequestInfoObject(
                             location,
                             info.absolutePath,
                             credential,
                             Hash,
                             reqMetadat,
                             info.resourceSize
                             );

                requestList.Add(request);
            }

            RequestInfo requestInfo = new RequestInfo(requestList.AsReadOnly(), credential);

            return requestInfo;
        }

        /// <summary>
        /// Reads "sos.release.version" and "sos.release.date" from downloadInfo.options, together
        /// with the application name and resource sizes. A null DownloadInfo, empty options or an
        /// unparsable version all give null, and so does any exception.
        /// </summary>
        private ComponentRequestMetadata CreateRequestMetadata(DownloadInfo downloadInfo)
        {
            Version sosVer = null;
            // Yesterday is used when the date option is absent; if the option is present but
            // unparsable, DateTime.TryParse leaves relDate at DateTime.MinValue.
            DateTime relDate = DateTime.Now.AddDays(-1);
            string releaseId = null;
            ComponentRequestMetadata ret = null;
            try
            {
                //If DD packages are not Download, this field wont be there so only resolving component info if packages are going to be download
                if (downloadInfo != null)
                {
                    // With no options at all the method falls through and returns the unassigned
                    // ret, which is null.
                    if (downloadInfo.options?.Count > 0)
                    {
                        if (downloadInfo.options.ContainsKey("sos.release.version"))
                        {
                            string verText = downloadInfo.options["sos.release.version"];
                            if (!string.IsNullOrEmpty(verText))
                            {
                                // Only the first four dot parts are kept because System.Version
                                // accepts at most four; for example "10.0.19041.1.2" becomes
                                // "10.0.19041.1".
                                Version.TryParse(string.Join(".", verText.Split('.').Take(4)), out sosVer);
                            }
                        }

                        if (downloadInfo.options.ContainsKey("sos.release.date"))
                        {
                            string relDateText = downloadInfo.options["sos.release.date"];
                            if (!string.IsNullOrEmpty(relDateText))
                            {
                                DateTime.TryParse(relDateText, out relDate);
                            }
                        }

                        //none of the components are available with proper version and date values.
                        if(sosVer == null)
                        {
                            // Only the version is mandatory; a missing date still leaves a usable
                            // default in relDate.
                            Logger.Warn("No version and release date, stop");
                            return null;
                        }

                        DUPlugin plugin = _plugin as DUPlugin;
                        // The release id is the SHA-1 string of the application name joined
                        // directly to the plugin's ReleaseVersion; if _plugin is not a DUPlugin,
                        // only the application name is hashed.
                        releaseId = SecureCipher.GenerateStringSHA1(downloadInfo.applicationName + plugin?.ReleaseVersion);
                        Logger.Info("MetaData ReleaseId: " + releaseId);

                        long totalSize = 0;
                        if (downloadInfo.listResources?.Count > 0)
                        {
                            totalSize = downloadInfo.listResources.Sum(res => res.resourceSize);
                            Logger.Info(string.Format("Get the download size {0} bytes from download information.", totalSize));
                        }

                        // When no resource reports a size, the size is estimated in MiB. It starts
                        // at 40, adds 310 if any path contains "apps" and 540 if any contains
                        // "sos.wim"; with both, that is 890 MiB, which is 933,232,640 bytes.
                        if (totalSize <= 0)
                        {
                            //Estimated SSR size.
                            int estimatedSize = 40;

                            if (downloadInfo.listResources.Any(r => r.absolutePath.Contains("apps")))
                                estimatedSize += 310;

                            if (downloadInfo.listResources.Any(r => r.absolutePath.Contains("sos.wim")))
                                estimatedSize += 540;

                            totalSize = (long)(1024 * 1024 * estimatedSize);
                            Logger.Info(string.Format("Cannot get the download size from download information use the estimated size {0} bytes for backup.", totalSize));
                        }

                        //only revocery update, no application update
                        return new ComponentRequestMetadata(
                            releaseId,
                            relDate,
                            sosVer,
                            downloadInfo.applicationName,
                            totalSize,
                            ComponentType.Application,
                            Category.Application,
                            Criticality.Recommended,
                            downloadInfo.applicationName
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CreateRequestMetadata failed: " + ex);
            }

            return ret;
        }

        /// <summary>
        ///     The UpdateAsync method updates the host. The the host should call the CleanupAsync to end the process.
        /// </summary>
        /// <param name="fileInfo">The ComponentDetailsInfo object containing the component specific details.</param>
        /// <returns>Return a Task(Of UpdateInfo) that performs the update.</returns>
		/// <param name="progress">An IProgress[Of T] that tracks the progress.</param>
		/// <param name="cancellationToken">A cancellation token that prevents the update process.</param>
        public Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            var task = Task.Run(() =>
            {
                return InitUpdateAdapter(fileInfo, progress, cancellationToken);
            });

            return task;
        }

        //initialize update
        protected UpdateInfo InitUpdateAdapter(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            UpdateInfo upInfo = null;
            Logger.Info("Enter InitUpdateAdapter()");
            if (!_initialized || null == _downloadInfo)
            {
                Logger.Error("UpdateAsync() error, initialized: " + _initialized);
                return null;
            }
            if (!(fileInfo?.ResponseItemList?.Any()).GetValueOrDefault())
            {
                Logger.Error("UpdateAsync() error, Response null");
                return null;
            }
            try
            {
                DownloadInfo filesSuccessful;
                DownloadInfo filesFailed;
                if (CreateDownloadInfoFromRsp(fileInfo, out filesSuccessful, out filesFailed))
                {
                    // Each cached path must appear, ignoring case, among the succeeded files.
                    // Extra succeeded files are allowed, but if the cache has a.wim and b.wim and
                    // only a.wim succeeded, the loop stops and nothing is installed.
                    bool isMatched = false;
                    if(null != filesSuccessful?.listResources)
                    {
                        isMatched = true;

                        //check if updating files pass from host match the download files
                        foreach (ResourceInfo info in _downloadInfo.listResources)
                        {
                            if (!filesSuccessful.listResources.Exists(e => string.Equals(e.absolutePath, info.absolutePath, StringComparison.OrdinalIgnoreCase)))//match
                            {
                                //cannot match
                                isMatched = false;
                                break;
                            }
                        }
                    }

                    if (isMatched)
                    {
                        //Cast Download info to UpdateInfo
                        try
                        {
                            // Only the succeeded files are passed; the second argument is always
                            // null here.
                            UpdateResult rst = _plugin.InitiateUpdate(filesSuccessful, null);
                            upInfo = ExtractUpdateInfo(rst);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Call InitiateUpdate error: " + ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("InitUpdateAdapter error: " + ex);
            }

            return upInfo;
        }

        //extract UpdateInfo
        protected UpdateInfo ExtractUpdateInfo(UpdateResult upRst)
        {
            UpdateInfo result = null;

            if (upRst?.installResults?.Any() == true)
            {
                List<UpdateItemInfo> items = new List<UpdateItemInfo>();

                foreach (InstallResult item in upRst.installResults)
                {
                    try
                    {
                        UpdateState state = ConvertInstallResult(item.status);//convert the install result text format

                        Version ver = null;
                        if (!Version.TryParse(item.version, out ver))
                        {
                            // When the entry's version cannot be parsed, the cached
                            // "sos.release.version" option is tried next, and if that also fails,
                            // new Version() gives 0.0.
                            if (!_downloadInfo.options.ContainsKey("sos.release.version") || !Version.TryParse(_downloadInfo.options["sos.release.version"], out ver))
                            {
                                ver = new Version(); //no version info
                            }
                        }

                        UpdateItemInfo info = new UpdateItemInfo(_guid, state, item.appName, ver, item.status, item.logPath);

                        items.Add(info);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Convert Update result error:" + ex);
                    }

                }
                // An UpdateInfo is returned even if every entry failed conversion, in which case
                // its item list is empty.
                result = new UpdateInfo(upRst.shouldRestartSystem, items.AsReadOnly());
            }

            return result;
        }

        //convert the install result text to enum type
        protected UpdateState ConvertInstallResult(string rst)
        {
            UpdateState status = UpdateState.Failed;

            switch (rst)
            {
                case "SUCCESS":
                    status = UpdateState.Succeeded;
                    break;

                case "Cancel":
                    status = UpdateState.Cancelled;
                    break;

                case "Fail":
                default:
                    status = UpdateState.Failed;
                    break;
            }
            return status;

        }

        /// <summary>
        ///     Host will call this method at the end of update and clear the cache files.
        /// </summary>
        /// <returns>Return a Task that performs the cleanup.</returns>
		/// <param name="cancellationToken">A cancellation token that prevents the cleanup process.</param>
        public Task CleanupAsync(CancellationToken cancellationToken)
        {
            var task = Task.Run(() =>
            {
                Cleanup();
            });

            return task;
        }

        //Report progress
        public void Report(RequestProgressInfo value)
        {
            if(value == null)
            {
                return;
            }
            Logger.Debug(string.Format("Request ID:{0}, current index:{1}, total:{2}", value.RequestItemInfo.UniqueID, value.Current, value.Total));
        }

        //clean the plugin member
        void Cleanup()
        {
            try
            {
                if (_initialized)
                {
                    //clean the plugin
                    if (null != _plugin)
                    {
                        _plugin.Cleanup();
                        _plugin = null;
                    }

                    //unregister events
                    if(_Host != null)
                    {
                        try
                        {
                            // A new delegate for the same target and method compares equal to the
                            // one that was added, so this removes the earlier subscription.
                            _Host.StateChanged -= new StateChangedEventHandler(StatusChangedEventHandler);
                        }
                        catch(AppDomainUnloadedException)
                        {
                            Logger.Warn("Cleanup: Host AppDomain already unloaded, skipping event unsubscription.");
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                _plugin = null;
                Logger.Error("Cleanup error :" + ex);
            }
            finally
            {
                _Host = null;
                _guid = Guid.Empty;
                _initialized = false;
            }
        }
        /// <summary>
        /// Only logs state changes for responses that carry a file path, and never lets an
        /// exception escape to the host.
        /// </summary>
        private void StatusChangedEventHandler(object sender, StateChangedEventArgs e)
        {
            try
            {
                if (null == e.ResponseItemInfo || string.IsNullOrEmpty(e.ResponseItemInfo.FilePathName))
                {
                    return;
                }

                Logger.Debug(string.Format("Download file:{0}, status: {1}, ID:{2}", e.ResponseItemInfo.FilePathName, e.ResponseItemInfo.State, e.ResponseItemInfo.UniqueID));

            }
            catch (Exception ex)
            {
                Logger.Error("StatusChangedEventHandler error :" + ex);
            }
        }

        /// <summary>
        /// DisposePlugin only logs the current call stack; it does not call Cleanup, so plugin
        /// teardown depends on CleanupAsync.
        /// </summary>
        public void Dispose()
        {
            DisposePlugin();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Writes one log line per stack frame with file, declaring type, method and line; without
        /// debug symbols the file name is null and the line number is 0.
        /// </summary>
        protected virtual void DisposePlugin()
        {
            try
            {
                System.Text.StringBuilder stackTraceInfo = new System.Text.StringBuilder();
                StackFrame[] frames = (new StackTrace(true)).GetFrames();
                // GetFrames can return null, which is treated as zero frames.
                for (int i = 0; i < (frames == null ? 0 : frames.Length); i++)
                {
                    MethodBase method = frames[i].GetMethod();
                    string typeName = method?.DeclaringType?.FullName ?? "<unknown>";
                    stackTraceInfo.AppendLine(string.Format("FileName={0}  fullname={1}  function={2}  FileLineNumber={3}",
                        frames[i].GetFileName(),
                        typeName,
                        method?.Name,
                        frames[i].GetFileLineNumber()));
                }

                Logger.Info(stackTraceInfo.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error("DisposePlugin failed to get trace: " + ex);
            }
        }

    }
}
