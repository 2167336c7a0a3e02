/*
 * Offers three install-service operations to callers: reading the service version, OS recovery
 * pre-setup, and cleanup of the repair status. Each comes in callback, Task and blocking forms.
 * Every call first runs Init or InitAsync. Under initLock, these check system support, launch the
 * installer tool through an empty shell file if it is not running, then poll up to a timeout for
 * the tool and start the WCF client. If a communication error hits a connection that existed
 * before the call, the connection state is reset and the operation is retried once. Other errors
 * are mapped to SDK exceptions, each delivered to the caller's exception callback or thrown when
 * no callback is given. Progress notifications from the service reach ProgressionHandler through
 * ServiceOSNotifyProgress.
 */
namespace Torritix.ServiceOS
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Torritix.ServiceOS;
    using Torritix.ServiceOS.Exceptions;

    /// <summary>
    /// Service OS Pre-Setup SDK
    /// </summary>
    public class SOSInstallSvc : ISOSInstallSvc, IDisposable
    {
        /// <summary>
        /// Read outside the lock by the fast path of Init and InitAsync and by every operation's
        /// wasInited snapshot, hence volatile. It becomes true only after TryStartWcfClient
        /// succeeds; Dispose and the error helpers set it back to false.
        /// </summary>
        private volatile bool inited = false;
        /// <summary>
        /// The error helpers set this to null without calling Stop; only Dispose stops the client
        /// before dropping it.
        /// </summary>
        private SOSInstalWcfClient wcfClient;
        private ISDKLogger _logger;

        private readonly string EX_INSTALL_SERVICE_NOT_AVAILABLE = "Install Service is not available";
        private readonly string EX_UNAUTHORIZED_ACCESS = "Application is not authorize to call Service OS service";
        private readonly string EX_SYSTEM_NOT_SUPPORTED = "Service OS is not supported in current system";
        private readonly string EX_METHOD_NOT_AVAILABLE = "Method is not supported by Service OS service";
        private readonly string EX_UNHANDLED_EXCEPTION = "Service OS Service connection throw unhandled exception";
        private readonly string EX_SERVICE_CRITICAL_FAILURE = "Service OS Service throw critical failure";
        /// <summary>
        /// Compared with the Detail.Message of a FaultException&lt;ServiceException&gt; to tell a
        /// critical service failure apart from other service faults.
        /// </summary>
        private readonly string FAULTEX_SERVICE_CRITICAL_FAILURE = "SERVICE_CRITICAL_FAILURE";
        /// <summary>
        /// The outer TryStartWcfClient waits this long before every check. With a 1 s interval and
        /// a 10 s timeout, the tool is therefore checked roughly ten times, the first time after
        /// one second.
        /// </summary>
        private readonly TimeSpan CLIENT_START_RETRY_INTERVAL = TimeSpan.FromSeconds(1);
        private readonly TimeSpan CLIENT_START_TIMEOUT = TimeSpan.FromSeconds(10);
        /// <summary>
        /// This assembly's version is sent to the service on registration and returned by
        /// GetSDKVersion.
        /// </summary>
        private readonly string SERVICE_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private readonly object initLock = new object();
        /// <summary>
        /// Passed to ServiceUtils.IsAppOpen to decide whether the installer tool is running. Init
        /// launches it when it is not, and the polling loop waits for it.
        /// </summary>
        private readonly string toolName = "SOSInstallerTool";
        /// <summary>
        /// Built from the root of the system drive. For example, a system directory of
        /// C:\Windows\System32 gives C:\Windows\SystemTemp\launcher.serviceoscmd. Init creates the
        /// file empty if it is missing and launches it.
        /// </summary>
        private readonly string shellFilePath = Path.Combine(
            Path.GetPathRoot(Environment.SystemDirectory),
            @"Windows\SystemTemp",
            @"launcher.serviceoscmd"
            );

        /// <summary>
        /// Every pre-setup call overwrites this. When calls overlap, progress goes to whichever
        /// callback was assigned last.
        /// </summary>
        public ServiceOSProgressCallback ProgressionHandler { get; set; }

        /// <summary>
        /// Replaces the console logger set by the constructor. A null logger makes the first log
        /// call throw NullReferenceException.
        /// </summary>
        public void Setup(ISDKLogger logger)
        {
            _logger = logger;
        }

        public SOSInstallSvc()
        {
            _logger = new DefaultLogger();
        }

        /// <summary>
        /// Get the version of SDK. This function works with any SDK version.
        /// </summary>
        public string GetSDKVersion()
        {
            _logger.Info($"[SOSSDK] GetSDKVersion: {SERVICE_VERSION}");
            return SERVICE_VERSION;
        }

        /// <summary>
        /// Get the version of service.
        /// This function works with Service OS version 2.59.31-194 or later. 
        /// For earlier Service OS, this function will return fail.
        /// Because of Service OS issue, user may receive fail result when first call this function. 
        /// Retry this function until finish meanwhile system get some idle period, will success.
        /// </summary>
        /// <param name="context">Callback context</param>
        /// <param name="resultCallback">On success operation callback handler</param>
        /// <param name="exceptionCallback">Common exception callback handler, check exception message for more detail</param>
        /// <exception cref="InstallServiceNotAvailable"></exception>
        /// <exception cref="NotSupportedSystemException">Thrown if Service OS is not supported in current system</exception>
        /// <exception cref="NotSupportedMethodException">Thrown if current Service OS revision doesn't support current method</exception>
        /// <exception cref="ServiceCriticalFailureException">The PSDK service hit critical failure, please try again at idle time</exception>
        public async void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, 
            ServiceOSExceptionCallback exceptionCallback)
        {
            // Captured before init so the retry catch below only applies to a connection that
            // already existed when this call began. A connection created during this call that
            // fails goes to the normal error mapping instead.
            var wasInited = inited;
            var initResult = await InitAsync(context, exceptionCallback);
            if (initResult == true)
            {
                try
                {
                    // If wcfClient is null, the awaited expression is null and awaiting it throws
                    // NullReferenceException, which reaches the general catch and is reported as
                    // InstallServiceNotAvailable.
                    var response = await wcfClient?.PartitionMgmtSvc.GetInstallerVersionAsync();

                    // A null version is treated as a broken connection, so it takes the same
                    // reconnect path as a real communication error.
                    if (response == null)
                        throw new CommunicationException();

                    _logger.Info($"[SOSSDK] GetServiceVersion: {response}");

                    resultCallback?.Invoke(context, response);
                }
                catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
                {
                    // Resets the connection state and calls this method again without awaiting it.
                    // The reset makes inited false, so the repeated call's wasInited is false and
                    // a second communication error is mapped rather than retried. This limits the
                    // method to one reconnect.
                    MethodCommException();
                    GetServiceVersion(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    // HandleOperationExceptions turns the exception into an SDK exception and
                    // sends it to exceptionCallback, or throws it when no callback is given.
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
            else
            {
                // Reports InstallServiceNotAvailable through exceptionCallback, or throws it when
                // there is none.
                ThrowIfInitFailed(context, exceptionCallback);
            }
        }

        /// <summary>
        /// Async version of GetServiceVersion
        /// </summary>
        public async Task<String> GetServiceVersionAsync()
        {
            var wasInited = inited;
            var initResult = await InitAsync();
            if (initResult == false)
            {
                // Without a callback, unsupported systems and denied access have already thrown
                // inside InitAsync. This covers the remaining case, in which polling timed out.
                ThrowIfInitFailed(null, null);
            }
            // HandleOperationExceptions always throws when no callback is given, so this empty
            // default is never returned after an error. Only success or the retry reach the
            // return.
            string response = string.Empty;
            try
            {
                response = await wcfClient?.PartitionMgmtSvc.GetInstallerVersionAsync();

                if (response == null)
                    throw new CommunicationException();

                _logger.Info($"[SOSSDK] GetServiceVersion: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                // The awaited retry starts with inited false, so at most one reconnect is
                // attempted before errors are mapped and thrown.
                response = await GetServiceVersionAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary>
        /// Sync version of GetServiceVersion
        /// </summary>
        public String GetServiceVersion()
        {
            var wasInited = inited;
            // Runs init on the calling thread, which can block for the whole polling timeout while
            // the installer tool starts.
            var initResult = Init();
            if (initResult == false)
            {
                ThrowIfInitFailed(null, null);
            }
            string response = string.Empty;
            try
            {
                // With wcfClient null, the null-conditional call yields null, which the check
                // below turns into a CommunicationException.
                response = wcfClient?.PartitionMgmtSvc.GetInstallerVersion();

                if (response == null)
                    throw new CommunicationException();

                _logger.Info($"[SOSSDK] GetServiceVersion: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                response = GetServiceVersion();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary>
        /// OS Recovery Pre-Setup. 
        /// Note that sometimes this function may return status PRESETUP_QUEUED even without PRESETUP_PENDING status. 
        /// It's because the first time Install Service tries to set up but didn't finish before a second call come. 
        /// To avoid this behavior caller shouldn't call with multi thread, e.g.: with threadpool, await
        /// </summary>
        /// <param name="userConsent">Current user consent for OS Recovery Environment setup</param>
        /// <param name="context">Callback context</param>
        /// <param name="resultCallback">On success operation callback handler</param>
        /// <param name="progressCallback">OS Recovery Environment setup progress callback</param>
        /// <param name="exceptionCallback">Common exception callback handler, check exception message for more detail</param>
        /// <exception cref="InstallServiceNotAvailable">Thrown if PSDK service is not available</exception>
        /// <exception cref="NotSupportedSystemException">Thrown if Service OS is not supported in current system</exception>
        /// <exception cref="NotSupportedMethodException">Thrown if current Service OS revision does't support current method</exception>
        /// <exception cref="ServiceCriticalFailureException">The PSDK service hit critical failure, please try again at idle time</exception>
        public async void OSRecoveryPreSetup(bool userConsent, object context, ServiceOSResultCallback resultCallback,
            ServiceOSProgressCallback progressCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Assigned before init and the service call so that progress notifications arriving
            // during this operation reach this caller's callback.
            ProgressionHandler = progressCallback;

            var wasInited = inited;
            var initResult = await InitAsync(context, exceptionCallback);
            if (initResult == true)
            {
                try
                {
                    var response = await wcfClient?.PartitionMgmtSvc.OSRecoveryPreSetupAsync(userConsent);
                    OSRecoveryPreSetupStatus? status = (OSRecoveryPreSetupStatus)response;

                    // A missing status is treated as a broken connection, so it goes through the
                    // reconnect-once path.
                    if (status == null)
                        throw new CommunicationException();

                    _logger.Info($"[SOSSDK] OSRecoveryPreSetup: {status}");
                    resultCallback?.Invoke(context, status.Value);
                }
                catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
                {
                    MethodCommException();
                    // The repeated call is not awaited, and it assigns ProgressionHandler again
                    // with the same callback.
                    OSRecoveryPreSetup(userConsent, context, resultCallback, progressCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    // Unlike the other operations, this one logs the full exception text before
                    // mapping it.
                    _logger.Error(ex.ToString());
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }   
            else
            {
                ThrowIfInitFailed(context, exceptionCallback);
            }
        }

        /// <summary>
        /// Async version of OSRecoveryPreSetup
        /// WARNING: Shouldn't touch any UX element directly inside this callback handler.
        /// </summary>
        /// <param name="userConsent"> userConsent - | Current user consent for OS Recovery Environment setup.
        ///                          True : user accepted
        ///                          False: user rejected  </param>
        /// <param name="progressCallback"> User callback to be invoked to get progress of setup.  </param> 
        public async Task<OSRecoveryPreSetupStatus> OSRecoveryPreSetupAsync(bool userConsent, 
            ServiceOSProgressCallback progressCallback) 
        {
            ProgressionHandler = progressCallback;

            // This starting value is replaced on success or by the retry result. Every error path
            // without a callback throws first, so PRESETUP_FAILED is not returned from here after
            // an error.
            OSRecoveryPreSetupStatus? response = new OSRecoveryPreSetupStatus?(OSRecoveryPreSetupStatus.PRESETUP_FAILED);
            var wasInited = inited;
            var initResult = await InitAsync();

            if (initResult == false)
            {
                ThrowIfInitFailed(null, null);
            }

            try
            {
                // The async pre-setup returns the service's status type, which is cast to the
                // public OSRecoveryPreSetupStatus enum.
                var status = await wcfClient?.PartitionMgmtSvc.OSRecoveryPreSetupAsync(userConsent);
                response = (OSRecoveryPreSetupStatus)status;
                if (response == null)
                    throw new CommunicationException();
                _logger.Info($"[SOSSDK] OSRecoveryPreSetup: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                // The retry awaits a fresh call that begins with inited false. If that call also
                // hits a communication error, the error is mapped and thrown, not retried again.
                OSRecoveryPreSetupStatus status = await OSRecoveryPreSetupAsync(userConsent, progressCallback);
                response = status;
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            // Every path that reaches this line has assigned a non-null value, so Value does not
            // throw here.
            return response.Value;
        }

        /// <summary>
        /// Sync version of OSRecoveryPreSetup
        /// WARNING: Shouldn't touch any UX element directly inside this callback handler.
        /// </summary>
        /// <param name="userConsent"> userConsent - | Current user consent for OS Recovery Environment setup.
        ///                          True : user accepted
        ///                          False: user rejected  </param>
        /// <param name="progressCallback"> User callback to be invoked to get progress of setup.  </param>
        /// <returns> Status of OS Recovery Pre-Setup </returns>
        public OSRecoveryPreSetupStatus OSRecoveryPreSetup(bool userConsent, 
            ServiceOSProgressCallback progressCallback)
        {
            ProgressionHandler = progressCallback;

            OSRecoveryPreSetupStatus? response = new OSRecoveryPreSetupStatus?(OSRecoveryPreSetupStatus.PRESETUP_FAILED);
            var wasInited = inited;
            // Blocks the caller during init, including the polling wait, just like the synchronous
            // GetServiceVersion.
            var initResult = Init();

            if (initResult == false)
            {
                ThrowIfInitFailed(null, null);
            }

            try
            {
                // The null-conditional call gives a null status when there is no client, and the
                // check below sends that case to the reconnect path.
                OSRecoveryPreSetupStatusData? status = wcfClient?.PartitionMgmtSvc.OSRecoveryPreSetup(userConsent);
                response = (OSRecoveryPreSetupStatus)status;
                if (response == null)
                    throw new CommunicationException();
                _logger.Info($"[SOSSDK] OSRecoveryPreSetup: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                // The recursive call reassigns ProgressionHandler and re-runs init, because
                // MethodCommException has just cleared the connection.
                response = OSRecoveryPreSetup(userConsent, progressCallback);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary>
        /// Cleanup backup operation status file, called by Services upload Tool to remove the status file
        /// </summary>
        /// <param name="context"></param>
        /// <param name="resultCallback"></param>
        /// <param name="exceptionCallback"></param>
        public async void CleanupRepairOperationStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            var wasInited = inited;
            var initResult = await InitAsync(context, exceptionCallback);
            if (initResult == true)
            {
                try
                {
                    var response = await wcfClient?.PartitionMgmtSvc.CleanupRepairOperationStatusAsync();
                    // A null result means no usable answer, which is handled as a communication
                    // error just below.
                    bool? status = response;

                    if (status == null)
                        throw new CommunicationException();

                    _logger.Info($"[SOSSDK] CleanupRepairOperationStatus: {status}");
                    // The callback receives the nullable bool, which is known to be non-null at
                    // this point.
                    resultCallback?.Invoke(context, status);
                }
                catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
                {
                    MethodCommException();
                    // A fire-and-forget retry: this method returns at once, and the retry reports
                    // its own success or failure through the same callbacks.
                    CleanupRepairOperationStatus(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
            else
            {
                ThrowIfInitFailed(context, exceptionCallback);
            }
        }

        /// <summary>
        /// Async version of CleanupRepairOperationStatus
        /// </summary>
        public async Task<bool> CleanupRepairOperationStatusAsync()
        {
            var wasInited = inited;
            var initResult = await InitAsync();
            if (initResult == false)
            {
                ThrowIfInitFailed(null, null);
            }
            // The false default is replaced on success or by the retry; after any other error the
            // call throws before reaching the return.
            bool? response = false;

            try
            {
                var status = await wcfClient?.PartitionMgmtSvc.CleanupRepairOperationStatusAsync();
                response = status;

                if (response == null)
                    throw new CommunicationException();

                _logger.Info($"[SOSSDK] CleanupRepairOperationStatusAsync: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                // Awaits one retry on a fresh connection; its own wasInited is false, so it cannot
                // retry again.
                bool status = await CleanupRepairOperationStatusAsync();
                response = status;
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            return response.Value;
        }

        /// <summary>
        /// Sync version of CleanupRepairOperationStatus
        /// </summary>
        public bool CleanupRepairOperationStatus()
        {
            var wasInited = inited;
            var initResult = Init();
            if (initResult == false)
            {
                ThrowIfInitFailed(null, null);
            }
            bool? response = false;

            try
            {
                // A null client gives a null response here, which becomes a CommunicationException
                // on the next check.
                response = wcfClient?.PartitionMgmtSvc.CleanupRepairOperationStatus();

                if (response == null)
                    throw new CommunicationException();

                _logger.Info($"[SOSSDK] CleanupRepairOperationStatus: {response}");
            }
            catch (CommunicationException ex) when (wasInited && !(ex is ActionNotSupportedException || ex is System.ServiceModel.FaultException))
            {
                MethodCommException();
                response = CleanupRepairOperationStatus();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            // response is non-null whenever this line is reached, because the null case throws or
            // is replaced by the retry result.
            return response.Value;
        }

        /// <summary>
        /// Sync version of Dispose. Clean up current connection to server 
        /// </summary>
        public void Dispose()
        {
            // Acts only when a client exists. Stop unregisters and closes the channel, and
            // clearing inited makes the next call start a new client. A client already dropped by
            // an error helper is not stopped here.
            if (this.wcfClient != null)
            {
                this.wcfClient.Stop();
                this.wcfClient = null;
                this.inited = false;
            }
        }

        /// <summary>
        /// Uses double-checked locking. The first inited check skips the lock once connected. The
        /// second check, inside the lock, stops threads that queued during another thread's init
        /// from starting a second client.
        /// </summary>
        private bool Init(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            if (inited == true)
                return true;
            lock (initLock)
            {
                if (inited == true)
                    return true;
                // An unsupported system is reported through InitHandledException, or thrown when
                // there is no callback, and nothing is launched.
                if (!ServiceUtils.IsServiceOSSupported())
                {
                    NotSupportedSystemException ex = new NotSupportedSystemException(EX_SYSTEM_NOT_SUPPORTED);
                    InitHandledException(context, exceptionCallback, ex);
                    return false;
                }

                // When the tool is not running, the shell file is created if missing and launched
                // hidden on a background task with the "install" argument. The launch is not
                // awaited; TryStartWcfClient then polls until the tool shows up.
                if (!ServiceUtils.IsAppOpen(toolName))
                {
                    _logger.Debug($"[SOSSDK] Launching SOS Installer Tool");
                    if(!File.Exists(shellFilePath))
                    {
                        // Disposing the new FileStream at once releases the handle, so the empty
                        // file exists but is not held open when it is launched.
                        File.Create(shellFilePath).Dispose();
                    }
                    Task.Factory.StartNew(() => ServiceUtils.LaunchApp(shellFilePath, string.Empty, 0, "install", 
                        ".", windowStyle: System.Diagnostics.ProcessWindowStyle.Hidden));
                }
                // inited stays false if polling fails, so the next operation runs the whole init
                // sequence again.
                inited = TryStartWcfClient(CLIENT_START_RETRY_INTERVAL, CLIENT_START_TIMEOUT, context, exceptionCallback);
                return inited;
            }
        }

        /// <summary>
        /// Runs the same steps as Init, but inside Task.Run so that the blocking delay in the
        /// polling loop ties up a pool thread instead of the caller. The lambda reports its outcome
        /// through initResult.
        /// </summary>
        private async Task<bool> InitAsync(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            if (inited == true)
                return true;

            bool initResult = false;

            // Each branch inside the lambda sets initResult before returning. The awaited task
            // completes only after the lock is released.
            await Task.Run(() =>
            {
                lock (initLock)
                {
                    if (inited == true)
                    {
                        initResult = true;
                        return;
                    }

                    if (!ServiceUtils.IsServiceOSSupported())
                    {
                        NotSupportedSystemException ex = new NotSupportedSystemException(EX_SYSTEM_NOT_SUPPORTED);
                        InitHandledException(context, exceptionCallback, ex);
                        initResult = false;
                        return;
                    }

                    if (!ServiceUtils.IsAppOpen(toolName))
                    {
                        _logger.Debug($"[SOSSDK] Launching SOS Installer Tool");
                        if (!File.Exists(shellFilePath))
                        {
                            File.Create(shellFilePath).Dispose();
                        }
                        Task.Factory.StartNew(() => ServiceUtils.LaunchApp(shellFilePath, string.Empty, 0, "install", 
                            ".", windowStyle: System.Diagnostics.ProcessWindowStyle.Hidden));
                    }
                    // initResult copies the shared flag while the lock is still held, so the value
                    // returned is the one this init produced.
                    inited = TryStartWcfClient(CLIENT_START_RETRY_INTERVAL, CLIENT_START_TIMEOUT, context, exceptionCallback);
                    initResult = inited;
                }
            }
            );

            return initResult;
        }

        /// <summary>
        /// Polls until the timeout has passed, waiting retryInterval before each check. It tries to
        /// start the client only while the installer tool is running; errors during a start are
        /// reported or cause another try.
        /// </summary>
        private bool TryStartWcfClient(TimeSpan retryInterval, TimeSpan timeout, 
            object context, ServiceOSExceptionCallback exceptionCallback)
        {
            _logger.Info($"[SOSSDK] TryStartWcfClient starts, retryInterval: {retryInterval.TotalMilliseconds} ms, timeout: {timeout.TotalSeconds} s.");
            var startTime = DateTime.UtcNow;
            while (DateTime.UtcNow < startTime + timeout)
            {
                Task.Delay(retryInterval).Wait();
                if (ServiceUtils.IsAppOpen(toolName))
                {
                    try 
                    {
                        // The inner overload returns false only when a client already exists. The
                        // client is then dropped so that the next iteration builds a fresh one.
                        if(TryStartWcfClient(context, exceptionCallback))
                        {
                            _logger.Info("[SOSSDK] Start WCF client that connects to Pre-Setup SOS installer WCF service successfully.");
                            return true;
                        }
                        else
                        {
                            wcfClient = null;
                            _logger.Warn($"[SOSSDK] Couldn't connect to service, will retry after {retryInterval.TotalMilliseconds}ms");
                        }
                    }
                    catch (EndpointNotFoundException)
                    {
                        // The endpoint is not listening yet, for example while the tool is still
                        // starting. The half-built client is dropped and the loop tries again
                        // after the next delay.
                        wcfClient = null;
                        _logger.Warn($"[SOSSDK] Couldn't connect to service, will retry after {retryInterval.TotalMilliseconds}ms (EndpointNotFoundException)");
                    }
                    catch (System.ServiceModel.Security.SecurityAccessDeniedException)
                    {
                        // Access denied is mapped to the SDK's UnauthorizedAccessException.
                        // Without a callback, InitHandledException throws and the loop ends. With
                        // a callback, the loop continues after reporting.
                        Exceptions.UnauthorizedAccessException ex = new Exceptions.UnauthorizedAccessException(EX_UNAUTHORIZED_ACCESS);
                        InitHandledException(context, exceptionCallback, ex);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"[SOSSDK] {ex.Message}: {ex.StackTrace}");
                        // Any other start failure is logged with its stack trace and reported as
                        // InstallServiceNotAvailable. This also ends the loop only when no
                        // callback is given.
                        InstallServiceNotAvailable ex1 = new InstallServiceNotAvailable(EX_UNHANDLED_EXCEPTION);
                        InitHandledException(context, exceptionCallback, ex1);
                    }
                }
            }
            // After the timeout, this method reports the failure itself only if the tool never
            // came up. If the tool is running but no client started, it returns false and the
            // caller's ThrowIfInitFailed reports it.
            if (!ServiceUtils.IsAppOpen(toolName))
            {
                InstallServiceNotAvailable ex = new InstallServiceNotAvailable(EX_INSTALL_SERVICE_NOT_AVAILABLE);
                InitHandledException(context, exceptionCallback, ex);
            }
            _logger.Error($"[SOSSDK] Failed to start WCF client that connects to Pre-Setup SOS installer WCF service after {timeout.TotalSeconds} seconds.");
            return false;
        }

        /// <summary>
        /// Assigns wcfClient before Start, so an exception thrown by Start leaves that client in
        /// the field. The polling loop's catch blocks then clear it.
        /// </summary>
        private bool TryStartWcfClient(object context, ServiceOSExceptionCallback exceptionCallback)
        {
            if (wcfClient == null)
            {
                // Passes this instance's handlers. Because ServiceCallback's events are static and
                // registration removes before adding, reconnecting does not add duplicate
                // handlers.
                wcfClient = new SOSInstalWcfClient(ServiceOSNotifyResult, ServiceOSNotifyProgress);
                wcfClient?.Start(SERVICE_VERSION);
                return true;
            }
            return false;
        }

        private void HandleOperationExceptions(Exception ex, object context = null, 
            ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Checked first because FaultException<ServiceException> is itself a FaultException.
            // Otherwise a critical failure would fall into the more general branch below and be
            // reported as service not available.
            if (ex is FaultException<ServiceException> faultex)
            {
                if (faultex.Detail.Message == FAULTEX_SERVICE_CRITICAL_FAILURE)
                {
                    ServiceCriticalFailureException(context, exceptionCallback);
                    return;
                }
            }
            if(ex is FaultException)
            {
                MethodInstallServiceNotAvailableException(context, exceptionCallback);
                return;
            }
            // ActionNotSupportedException means the connected service lacks this operation, so it
            // is reported as NotSupportedMethodException.
            if (ex is ActionNotSupportedException)
            {
                MethodNotSupportedException(context, exceptionCallback);
                return;
            }
            // Anything unmatched, including a NullReferenceException from a missing client, ends
            // up as InstallServiceNotAvailable.
            MethodUnhandledException(ex, context, exceptionCallback);
        }

        /// <summary>
        /// All the mapping helpers share one pattern: log, drop the client and clear inited so the
        /// next call reconnects, then hand the SDK exception to the callback or throw it.
        /// </summary>
        private void MethodUnhandledException(Exception ex, object context = null, 
            ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Fatal($"[SOSSDK] {ex.Message}: {ex.StackTrace}");
            wcfClient = null;
            inited = false;
            InstallServiceNotAvailable sdkEx = new InstallServiceNotAvailable(EX_INSTALL_SERVICE_NOT_AVAILABLE);
            if (exceptionCallback == null)
            {
                throw sdkEx; 
            }
            exceptionCallback(context, sdkEx);
        }

        /// <summary>
        /// Used during init; the exception it receives is delivered or thrown unchanged, after the
        /// connection state is cleared.
        /// </summary>
        private void InitHandledException(object context, ServiceOSExceptionCallback exceptionCallback, Exception sdkEx)
        {
            wcfClient = null;
            inited = false;
            _logger.Error($"[SOSSDK] sdkEx: {sdkEx.Message}");
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback(context, sdkEx);
        }

        private void MethodNotSupportedException(object context = null, 
            ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error($"[SOSSDK] Exception: {EX_METHOD_NOT_AVAILABLE}");
            wcfClient = null;
            inited = false;
            NotSupportedMethodException sdkEx = new NotSupportedMethodException(EX_METHOD_NOT_AVAILABLE);
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback(context, sdkEx);
        }

        private void MethodInstallServiceNotAvailableException(object context = null, 
            ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error($"[SOSSDK] Exception: {EX_INSTALL_SERVICE_NOT_AVAILABLE}");
            wcfClient = null;
            inited = false;
            InstallServiceNotAvailable sdkEx = new InstallServiceNotAvailable(EX_INSTALL_SERVICE_NOT_AVAILABLE);
            if (exceptionCallback != null)
            {
                exceptionCallback(context, sdkEx);
            }
            else
            {
                throw sdkEx;
            }
        }

        private void ServiceCriticalFailureException(object context = null, 
            ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error($"[SOSSDK] Exception: {EX_SERVICE_CRITICAL_FAILURE}");
            wcfClient = null;
            inited = false;
            ServiceCriticalFailureException sdkEx = new ServiceCriticalFailureException(EX_SERVICE_CRITICAL_FAILURE);
            if (exceptionCallback != null)
            {
                exceptionCallback(context, sdkEx);
            }
            else
            {
                throw sdkEx;
            }
        }

        /// <summary>
        /// Only clears the connection state and reports nothing. Each caller follows it with a
        /// single retry, which reconnects through init.
        /// </summary>
        private void MethodCommException()
        {
            _logger.Warn($"[SOSSDK] Current connection not valid, will try to reconnect to server");
            wcfClient = null;
            inited = false;
        }

        /// <summary>
        /// Result notifications from the service are only logged here and are not forwarded to any
        /// caller callback.
        /// </summary>
        private void ServiceOSNotifyResult(object context, string result)
        {
            _logger.Debug($"[SOSSDK] [ServiceOSNotifyResult]: {context}: {result}");
        }

        /// <summary>
        /// Progress notifications are logged, then forwarded to the handler set by the most recent
        /// pre-setup call, if there is one.
        /// </summary>
        private void ServiceOSNotifyProgress(string operation, int progress)
        {
            _logger.Debug($"[SOSSDK] [ServiceOSNotifyProgress] {operation}: {progress}%");
            if (ProgressionHandler != null)
            {
                ProgressionHandler.Invoke(operation, progress);
            }
        }

        /// <summary>
        /// Unlike the mapping helpers, this does not clear wcfClient or inited. A failed init has
        /// already left inited false.
        /// </summary>
        private void ThrowIfInitFailed(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            if (exceptionCallback != null)
            {
                InstallServiceNotAvailable ex = new InstallServiceNotAvailable(EX_INSTALL_SERVICE_NOT_AVAILABLE);
                exceptionCallback(context, ex);
            }
            else
            {
                throw new InstallServiceNotAvailable(EX_INSTALL_SERVICE_NOT_AVAILABLE);
            }
        }
    }
}
