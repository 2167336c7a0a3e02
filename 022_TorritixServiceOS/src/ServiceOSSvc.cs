using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading.Tasks;

using Torritix.ServiceOS;
using Torritix.ServiceOS.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.IO;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// ServiceOSSvc Class.
    /// </summary>
    public class ServiceOSSvc : IServiceOSSvc, IDisposable
    {
        /// <summary>
        /// Read from the executing assembly, so it is the version of the assembly holding this
        /// class; GetSDKVersion returns it and Init passes it to Start each time a client is built.
        /// </summary>
        private readonly string SERVICE_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Messages for the SDK exceptions raised by Init and the error helpers below.
        /// EX_UNHANDLED_EXCEPTION is used with two different types: ServiceNotAvailableException in
        /// Init's catch-all and InstantRestoreNotAvailableException in MethodUnhandledException.
        /// </summary>
        private readonly string EX_SERVICE_NOT_AVAILABLE = "Service OS service is not available";
        private readonly string EX_UNAUTHORIZED_ACCESS = "Application is not authorize to call Service OS service";
        private readonly string EX_SYSTEM_NOT_SUPPORTED = "Service OS is not supported in current system";
        private readonly string EX_INSTANT_RESTORE_NOT_AVAILABLE = "Instant Restore feature is not available";
        private readonly string EX_METHOD_NOT_AVAILABLE = "Method is not supported by Service OS service";
        private readonly string EX_UNHANDLED_EXCEPTION = "Service OS Service connection throw unhandled exception";
        private readonly string EX_SERVICE_CRITICAL_FAILURE = "Service OS Service throw critical failure";
        private readonly string EX_SERVICE_NOT_RUNNING = "Service OS agent service is not running";
        /// <summary>
        /// Used by Init and also by the StartServiceOSEngine overloads, which check installation on
        /// their own because they do not go through Init.
        /// </summary>
        private readonly string EX_SERVICE_NOT_INSTALLED = "Service OS agent service is not installed";
        private readonly string EX_SERVICE_DSP_MISSING = "Service OS partition is missing";
        private readonly string EX_DISK_CLONING_NOT_AVAILABLE = "Disk Cloning feature is not available";


        /// Service OS service client. 
        private ServiceOSWcfClient wcfClient;
        /// Connections reset by failed calls in a row: a call reconnects once, then reports the service not available.
        private int reconnects;
        /// <summary>
        /// Serializes Init, so overlapping calls run the service checks and the null test on
        /// wcfClient one at a time and build at most one client per pass.
        /// </summary>
        private readonly object initLock = new object();
        /// <summary>
        /// Starts as a DefaultLogger from the constructor; Setup can replace it, and Init passes
        /// the current value to each new ServiceOSWcfClient.
        /// </summary>
        private ISDKLogger _logger;
        /// <summary>
        /// Set once in the constructor; every installed, running and start check in this class
        /// passes it to ServiceUtils.
        /// </summary>
        private string agentServiceName = string.Empty;

        /// <summary>
        /// Fault codes compared with FaultException&lt;ServiceException&gt;.Detail.Message in
        /// HandleOperationExceptions to pick the SDK exception; a typed fault whose message matches
        /// none of these four becomes ServiceNotAvailableException.
        /// </summary>
        private readonly string FAULTEX_SERVICE_CRITICAL_FAILURE = "SERVICE_CRITICAL_FAILURE";
        private readonly string FAULTEX_INSTANT_RESTORE_NOT_AVAILABLE = "INSTANT_RESTORE_NOT_AVAILABLE";
        private readonly string FAULTEX_DSP_IS_MISSING = "DSP_IS_MISSING";
        private readonly string FAULTEX_DISK_CLONING_NOT_AVAILABLE = "DISK_CLONING_NOT_AVAILABLE";

        /// <summary>
        /// A single slot for the whole instance, written by each CreateSnapshot overload and read
        /// by ServiceOSNotifyProgress. It is never cleared, so progress for any later operation
        /// still goes to the handler given most recently.
        /// </summary>
        private ServiceOSProgressCallback OperationProgressHandler { get; set; }
        private ServiceOSBackgroundOperationResultCallback BackgroundOperationResultHandler { get; set; }

        /// <summary> 
        /// ServiceOSSvc class constructor 
        /// </summary> 
        public ServiceOSSvc()
        {
            // The logger must be set before the service name is chosen, because IsCyberel takes it
            // as an argument.
            _logger = new DefaultLogger();
            // Picks which agent service name all later checks use; nothing else in this class
            // changes it afterwards.
            agentServiceName = ServiceUtils.IsCyberel(_logger) ? ServiceUtils.AgentCyberelServiceName : ServiceUtils.AgentTorritixServiceName;
        }

        /// <summary>
        /// Set the SDK logger
        /// </summary>
        /// <param name="logger">Logger used by the SDK</param>
        public void Setup(ISDKLogger logger)
        {
            // Init hands _logger to each ServiceOSWcfClient it builds, so a client built before
            // this call was constructed with the earlier logger; clients built after it get this
            // one.
            _logger = logger;
        }

        /// <summary> 
        /// Returns the SDK version 
        /// </summary> 
        /// <returns>Returns a string</returns> 
        public string GetSDKVersion()
        {
            // Needs no connection and no Init: the value comes from assembly metadata read when
            // the instance was constructed.
            _logger.Info($"[SOSSDK] GetSDKVersion: {SERVICE_VERSION}");
            return SERVICE_VERSION;
        }


        /// <summary> 
        /// Retrieves the Service OS service version - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // With a callback, Init reports any failure through exceptionCallback and returns
            // false, so nothing else runs. Being async void, the method hands control back at its
            // first await; the caller learns the outcome only through resultCallback or
            // exceptionCallback.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    // A null reply is treated like a lost connection: the check below turns it
                    // into a CommunicationException so the reconnect path handles it.
                    string response = await wcfClient?.OSRecoverySvc.GetHostVersionAsync();

                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] GetServiceVersion: {response}");
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    // FaultException and ActionNotSupportedException both derive from
                    // CommunicationException, so they are excluded here; only a plain channel
                    // failure leads to a reconnect, while faults and unknown operations are mapped
                    // by HandleOperationExceptions.
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry is a new async void call that is not awaited. Trace: the first
                        // call fails and reconnects becomes 1; the retry's Init builds a new
                        // client, which also fails, so reconnects becomes 2; the next Init sees 2
                        // > 1, resets the count and sends ServiceNotAvailableException to
                        // exceptionCallback.
                        GetServiceVersion(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Retrieves the Service OS service version - ASYNC 
        /// </summary> 
        /// <returns>Returns string with the service version.</returns> 
        public async Task<string> GetServiceVersionAsync()
        {
            // Init without a callback either returns true or throws the SDK exception from
            // InitHandledException, so its result does not need checking in the task and blocking
            // forms.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.OSRecoverySvc.GetHostVersionAsync();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] GetServiceVersion: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // The awaited recursive call either returns the retried result or throws
                    // ServiceNotAvailableException from Init once two reconnects in a row have
                    // failed.
                    response = await GetServiceVersionAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Reached only after a good reply or a successful retry, because
            // HandleOperationExceptions without a callback always throws.
            return response;
        }

        /// <summary> 
        /// Retrieves the Service OS service version - SYNC 
        /// </summary> 
        /// <returns>Returns string with the service version.</returns> 
        public string GetServiceVersion()
        {
            // Blocking form; it ties up the calling thread for the whole round trip, retry
            // included.
            Init();
            string response = string.Empty;
            try
            {
                // With wcfClient null the null-conditional yields null, which the check below
                // turns into a CommunicationException and so into a reconnect.
                response = wcfClient?.OSRecoverySvc.GetHostVersion();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] GetServiceVersion: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // The recursive call runs Init again, which rebuilds the client or ends the
                    // chain by throwing ServiceNotAvailableException.
                    response = GetServiceVersion();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Applies the OS Reset - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        /// <param name="secureReset">Flag indicating if cloud repair should be done</param>
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        public async void ApplyOSReset(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool secureReset = false, bool suspendBitLocker = false)
        {
            // secureReset and suspendBitLocker go to the service unchanged and are passed again on
            // a retry, so a reconnect sends the same reset request a second time.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.OSRecoverySvc.ApplyOSResetAsync(secureReset, suspendBitLocker);


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(ApplyOSReset)}: {response}");
                        // resultCallback gets the plain bool, not the nullable wrapper.
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // Repeats the reset call with the same flags on a fresh connection; the
                        // second failure in a row ends with ServiceNotAvailableException through
                        // exceptionCallback.
                        ApplyOSReset(context, resultCallback, exceptionCallback, secureReset, suspendBitLocker);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Applies the OS Reset - ASYNC 
        /// </summary> 
        /// <param name="secureReset">Flag indicating if cloud repair should be done</param>
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> ApplyOSResetAsync(bool secureReset = false, bool suspendBitLocker = false)
        {
            // Task form of the reset; both flags default to false, so a call with no arguments
            // requests a plain reset without suspending BitLocker.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.OSRecoverySvc.ApplyOSResetAsync(secureReset, suspendBitLocker);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplyOSReset)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // On a second consecutive communication failure this await rethrows
                    // ServiceNotAvailableException from Init's throw.
                    response = await ApplyOSResetAsync(secureReset, suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            // response holds a value here: a null reply was turned into an exception, and every
            // exception either retried or was thrown by HandleOperationExceptions.
            return response.Value;
        }

        /// <summary> 
        /// Applies the OS Reset - SYNC 
        /// </summary> 
        /// <param name="secureReset">Flag indicating if cloud repair should be done</param>
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        /// <returns>Returns boolean with the result.</returns>
        public bool ApplyOSReset(bool secureReset = false, bool suspendBitLocker = false)
        {
            // Blocking form of the reset, with the same retry and exception mapping as the task
            // form.
            Init();
            bool? response = false;
            try
            {
                // A missing client gives a null bool? here, which the null check turns into a
                // reconnect.
                response = wcfClient?.OSRecoverySvc.ApplyOSReset(secureReset, suspendBitLocker);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplyOSReset)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = ApplyOSReset(secureReset, suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }


        /// <summary> 
        /// Applies a snapshot - ASYNC 
        /// </summary> 
        /// <param name="snapshotId">snapshot ID</param> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        public async void ApplySnapshot(int snapshotId, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool suspendBitLocker = false)
        {
            // snapshotId is passed as given; this method does no range or existence check of its
            // own.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    // Goes through the InstantRestoreSvc contract, so an
                    // INSTANT_RESTORE_NOT_AVAILABLE fault becomes
                    // InstantRestoreNotAvailableException in HandleOperationExceptions.
                    bool? response = await wcfClient?.InstantRestoreSvc.ApplySnapshotAsync(snapshotId, suspendBitLocker);


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(ApplySnapshot)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry applies the same snapshot ID with the same BitLocker flag on a
                        // fresh connection.
                        ApplySnapshot(snapshotId, context, resultCallback, exceptionCallback, suspendBitLocker);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary> 
        /// Applies a snapshot 
        /// </summary> 
        /// <param name="snapshotId">snapshot ID</param> 
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> ApplySnapshotAsync(int snapshotId, bool suspendBitLocker = false)
        {
            // Task form of applying a snapshot; results and errors follow the same rules as the
            // callback form.
            Init();
            bool? response = false;
            try
            {
                // A communication failure thrown by this await goes to the catch below, where it
                // leads to a reconnect and one more attempt.
                bool getEncResult = await wcfClient?.InstantRestoreSvc.ApplySnapshotAsync(snapshotId, suspendBitLocker);
                response = new bool?(getEncResult);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplySnapshot)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // The awaited retry returns its own bool or throws once Init ends the
                    // reconnect chain.
                    response = await ApplySnapshotAsync(snapshotId, suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Applies a snapshot - SYNC 
        /// </summary> 
        /// <param name="snapshotId">snapshot ID</param> 
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        /// <returns>Returns boolean with the result.</returns>
        public bool ApplySnapshot(int snapshotId, bool suspendBitLocker = false)
        {
            // Blocking form of applying a snapshot.
            Init();
            bool? response = false;
            try
            {
                // A null client gives null here and therefore a reconnect through the check that
                // follows.
                response = wcfClient?.InstantRestoreSvc.ApplySnapshot(snapshotId, suspendBitLocker);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplySnapshot)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = ApplySnapshot(snapshotId, suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Only a successful call or retry gets here; every other path has thrown.
            return response.Value;
        }

        /// <summary> 
        /// Applies the Disk Cloning - SYNC 
        /// </summary> 
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        /// <returns>Returns a boolean with the result.</returns>
        public bool ApplyDiskCloning(bool suspendBitLocker = false)
        {
            // Uses the DiskCloningSvc contract; a DISK_CLONING_NOT_AVAILABLE fault from it becomes
            // DiskCloningNotAvailableException in HandleOperationExceptions.
            Init();
            bool? response = false;
            try
            {
                // With wcfClient null this yields null, which the check below treats as a lost
                // connection.
                response = wcfClient?.DiskCloningSvc.ApplyDiskCloning(suspendBitLocker);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplyDiskCloning)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = ApplyDiskCloning(suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Applies disk cloning - ASYNC 
        /// </summary> 
        /// <returns>Returns a boolean with the result.</returns>
        public async Task<bool> ApplyDiskCloningAsync(bool suspendBitLocker = false)
        {
            // Task form of disk cloning; suspendBitLocker defaults to false.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.DiskCloningSvc.ApplyDiskCloningAsync(suspendBitLocker);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ApplyDiskCloning)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Retries once on a new connection with the same flag; the second failure in a
                    // row ends in ServiceNotAvailableException.
                    response = await ApplyDiskCloningAsync(suspendBitLocker);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary>
        /// Applies a Disk Cloning - ASYNC
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        /// <param name="suspendBitLocker">Flag indicating if bitlocker protection should be suspended</param>
        public async void ApplyDiskCloning(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool suspendBitLocker = false)
        {
            // Logged before Init, so the call appears in the log even when Init fails and reports
            // through exceptionCallback.
            _logger.Debug($"[SOSSDK] {nameof(ApplyDiskCloning)} callback.");
            // A false result means exceptionCallback has already been called, so the method just
            // ends.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.DiskCloningSvc.ApplyDiskCloningAsync(suspendBitLocker);


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(ApplyDiskCloning)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry logs the debug line again, since it re-enters this method from
                        // the top.
                        ApplyDiskCloning(context, resultCallback, exceptionCallback, suspendBitLocker);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Sets the next boot to Service OS - ASYNC 
        /// </summary> 
        /// <param name="bSet">Flag to set the next boot to Service OS</param> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void SetNextBootToServiceOS(bool bSet, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // bSet is passed straight to the service; false is forwarded as is rather than
            // skipped.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    // The service answer arrives as a nullable so a missing reply can be turned
                    // into a reconnect below.
                    bool? response = await wcfClient?.OSRecoverySvc.SetNextBootToServiceOSAsync(bSet);


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(SetNextBootToServiceOS)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        SetNextBootToServiceOS(bSet, context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Sets the next boot to Service OS - ASYNC 
        /// </summary> 
        /// <param name="bSet">Flag indicating if it has to be set to Service OS</param> 
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> SetNextBootToServiceOSAsync(bool bSet)
        {
            // Task form of SetNextBootToServiceOS with the same reconnect and mapping rules.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.OSRecoverySvc.SetNextBootToServiceOSAsync(bSet);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SetNextBootToServiceOS)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Sends the same bSet again on the new connection.
                    response = await SetNextBootToServiceOSAsync(bSet);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Sets the next boot to Service OS - SYNC 
        /// </summary> 
        /// <param name="bSet">Flag indicating if it has to be set to Service OS</param> 
        /// <returns>Returns boolean with the result.</returns>
        public bool SetNextBootToServiceOS(bool bSet)
        {
            // Blocking form; the boot flag is sent once per attempt, at most twice over a
            // reconnect.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.OSRecoverySvc.SetNextBootToServiceOS(bSet);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SetNextBootToServiceOS)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = SetNextBootToServiceOS(bSet);
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Only a successful call or retry reaches this return.
            return response.Value;
        }

        /// <summary>
        /// Create a new snapshot - ASYNC
        /// </summary>
        /// <param name="description">Snapshot description</param>
        /// <param name="force">Indicates to create a snapshot even if one already exists</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <param name="context">Context object for the async call</param>
        /// <param name="progressCallback">Snapshot progress callback method</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void CreateSnapshot(string description, bool force, bool ifNeededOnly, object context, ServiceOSProgressCallback progressCallback, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // The progress handler is stored before Init, so it stays set even when Init fails;
            // ServiceOSNotifyProgress forwards the client's progress notices to it while the
            // snapshot is created.
            OperationProgressHandler = progressCallback;
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    // force and ifNeededOnly pass through; the CreateSnapshotInBackground
                    // overloads call the same service method with force fixed to true and the last
                    // argument true instead of false. This form has no null check, so a null reply
                    // reaches resultCallback as null.
                    string response = await wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, force, ifNeededOnly, false);

                    _logger.Info($"[SOSSDK] {nameof(CreateSnapshot)}: {response}");
                    resultCallback?.Invoke(context, response);

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry passes progressCallback again, which stores it again before
                        // the next Init.
                        CreateSnapshot(description, force, ifNeededOnly, context, progressCallback, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary> 
        /// Create a new snapshot - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <param name="description">Snapshot description</param>
        /// <param name="force">Indicates to create a snapshot even if one already exists</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <param name="progressCallback">Snapshot progress callback method</param>
        /// <returns>Returns a string with the result code.</returns>
        public async Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly, ServiceOSProgressCallback progressCallback)
        {
            // Stores the progress handler first, then connects; progress notices arrive through
            // ServiceOSNotifyProgress while the await is pending.
            OperationProgressHandler = progressCallback;
            Init();
            string response = string.Empty;
            try
            {
                // The returned string is a result code from the service and is passed back
                // unparsed.
                response = await wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, force, ifNeededOnly, false);
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(CreateSnapshot)}: {response}");
                }
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // The retried call re-stores progressCallback and returns its own result code.
                    response = await CreateSnapshotAsync(description, force, ifNeededOnly, progressCallback);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Create a new snapshot 
        /// </summary> 
        /// <param name="description">Snapshot description</param>
        /// <param name="force">Indicates to create a snapshot even if one already exists</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <param name="progressCallback">Snapshot progress callback method</param>
        /// <returns>Returns a string with the result code.</returns>
        public string CreateSnapshot(string description, bool force, bool ifNeededOnly, ServiceOSProgressCallback progressCallback)
        {
            // Blocking form; the calling thread waits for the whole creation, while progress
            // notices still reach the stored handler through ServiceOSNotifyProgress.
            OperationProgressHandler = progressCallback;
            Init();
            string response = string.Empty;
            try
            {
                // Same arguments as the task form, with the final argument false; a null reply
                // becomes a reconnect.
                response = wcfClient?.InstantRestoreSvc.CreateSnapshot(description, force, ifNeededOnly, false);
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(CreateSnapshot)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = CreateSnapshot(description, force, ifNeededOnly, progressCallback);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary>
        /// Create a new snapshot in background - ASYNC
        /// </summary>
        /// <param name="description">Snapshot description</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void CreateSnapshotInBackground(string description, bool ifNeededOnly, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Background creation takes no progress callback and does not touch
            // OperationProgressHandler.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    // force is always true here and the last argument is true, unlike in
                    // CreateSnapshot.
                    string response = await wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, true, ifNeededOnly, true);

                    // "Success" means the service accepted the request and creation continues
                    // after this call returns; any other string is a result code. In both cases
                    // the string goes to resultCallback unchanged, and no null check is made.
                    if (response == "Success")
                    {
                        _logger.Info("[SOSSDK] Snapshot creation will continue in background.");
                    }
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(CreateSnapshotInBackground)}: {response}");
                    }
                    resultCallback?.Invoke(context, response);
                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry repeats the background request with the same description and
                        // ifNeededOnly.
                        CreateSnapshotInBackground(description, ifNeededOnly, context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Create a new snapshot in background - ASYNC 
        /// </summary> 
        /// <param name="description">Snapshot description</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <returns>Returns a string with the result code.</returns>
        public async Task<string> CreateSnapshotInBackgroundAsync(string description, bool ifNeededOnly)
        {
            // Task form of background creation; unlike the callback form, a null reply is treated
            // as a lost connection.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, true, ifNeededOnly, true);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    // The string compare is exact and case-sensitive; only "Success" gets the
                    // continuing-in-background log line.
                    if (response == "Success")
                    {
                        _logger.Info("[SOSSDK] Snapshot creation will continue in background.");
                    }
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(CreateSnapshot)}: {response}");
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Returns the retried call's result code, which is logged by that call.
                    response = await CreateSnapshotInBackgroundAsync(description, ifNeededOnly);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Create a new snapshot in background 
        /// </summary> 
        /// <param name="description">Snapshot description</param>
        /// <param name="ifNeededOnly">Perform operation only if currently needed</param>
        /// <returns>Returns a string with the result code.</returns>
        public string CreateSnapshotInBackground(string description, bool ifNeededOnly)
        {
            // Blocking form; it waits only for the service to accept or reject the request, since
            // creation itself goes on afterwards when the reply is "Success".
            Init();
            string response = string.Empty;
            try
            {
                // Arguments match the task form: force true and the last flag true.
                response = wcfClient?.InstantRestoreSvc.CreateSnapshot(description, true, ifNeededOnly, true);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    if (response == "Success")
                    {
                        _logger.Info("[SOSSDK] Snapshot creation will continue in background.");
                    }
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(CreateSnapshot)}: {response}");
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = CreateSnapshotInBackground(description, ifNeededOnly);
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Returns "Success" or the service's code for any other outcome.
            return response;
        }

        /// <summary> 
        /// Records new events - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void RecordNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Takes no arguments; the service records events on its side and returns only a bool.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.InstantRestoreSvc.RecordNewEventsAsync();
 
                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(RecordNewEvents)}: {response}");
                        // Unlike the other bool callbacks, this passes response itself, a bool?
                        // holding a value, rather than response.Value.
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        RecordNewEvents(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Record new events - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> RecordNewEventsAsync()
        {
            // Task form of RecordNewEvents, following the usual Init, call, reconnect-or-map
            // pattern.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.RecordNewEventsAsync();
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(RecordNewEvents)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await RecordNewEventsAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // response holds a value here, for the same reason as in the other task forms: null
            // replies were turned into exceptions.
            return response.Value;
        }

        /// <summary> 
        /// Records the new events - SYNC 
        /// </summary> 
        /// <returns>Returns boolean with the result.</returns>
        public bool RecordNewEvents()
        {
            // Blocking form of RecordNewEvents.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.InstantRestoreSvc.RecordNewEvents();
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(RecordNewEvents)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Each recursive attempt runs Init again; after two failed reconnects Init
                    // throws instead of calling the service.
                    response = RecordNewEvents();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Deletes the latest snapshot - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void DeleteLatestSnapshot(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // The result is a string code from the service, passed on without interpretation.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    string response = await wcfClient?.InstantRestoreSvc.DeleteLatestSnapshotAsync();

                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(DeleteLatestSnapshot)}: {response}");
                        // A null reply never reaches here; it was turned into a reconnect above.
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        DeleteLatestSnapshot(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary> 
        /// Delete latest snapshot - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns a string with the result code.</returns>
        public async Task<string> DeleteLatestSnapshotAsync()
        {
            // Task form of deleting the latest snapshot; the code string is returned unparsed.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.DeleteLatestSnapshotAsync();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(DeleteLatestSnapshot)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await DeleteLatestSnapshotAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // An empty string is only the starting value; every path that returns has assigned the
            // reply or the retried reply.
            return response;
        }

        /// <summary> 
        /// Deletes the latest snapshot - SYNC 
        /// </summary> 
        /// <returns>Returns a string with the result code.</returns>
        public string DeleteLatestSnapshot()
        {
            // Blocking form of deleting the latest snapshot.
            Init();
            string response = string.Empty;
            try
            {
                // A retry after a communication failure sends the delete request again on a new
                // connection.
                response = wcfClient?.InstantRestoreSvc.DeleteLatestSnapshot();
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(DeleteLatestSnapshot)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = DeleteLatestSnapshot();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Enables the Instant Restore - ASYNC 
        /// </summary> 
        /// <param name="enable">Enables (true) or disables (false) the Instant restore.</param> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void EnableInstantRestore(bool enable, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // enable selects turning Instant Restore on (true) or off (false) and is included in
            // the log line.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.InstantRestoreSvc.EnableInstantRestoreAsync(enable);

                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        // The log records both the requested state and the service's bool answer.
                        _logger.Info($"[SOSSDK] {nameof(EnableInstantRestore)}({enable}): {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        EnableInstantRestore(enable, context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Enables the Instant Restore - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <param name="enable">Enables (true) or disables (false) the Instant restore.</param> 
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> EnableInstantRestoreAsync(bool enable)
        {
            // Task form of EnableInstantRestore.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.EnableInstantRestoreAsync(enable);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(EnableInstantRestore)}({enable}): {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Retries with the same enable value on a fresh connection.
                    response = await EnableInstantRestoreAsync(enable);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Enables the Instant Restore - SYNC 
        /// </summary> 
        /// <param name="enable">Enables (true) or disables (false) the Instant restore.</param> 
        /// <returns>Returns boolean with the result.</returns>
        public bool EnableInstantRestore(bool enable)
        {
            // Blocking form of EnableInstantRestore; an INSTANT_RESTORE_NOT_AVAILABLE fault
            // surfaces as InstantRestoreNotAvailableException.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.InstantRestoreSvc.EnableInstantRestore(enable);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(EnableInstantRestore)}({enable}): {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = EnableInstantRestore(enable);
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Only a successful call or retry gets here.
            return response.Value;
        }

        /// <summary> 
        /// Resets the Instant Restore - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void ResetInstantRestore(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Resets Instant Restore on the service side; the callback gets the service's bool
            // answer.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.InstantRestoreSvc.ResetInstantRestoreAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(ResetInstantRestore)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry sends the reset again after rebuilding the connection.
                        ResetInstantRestore(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Resets the Instant Restore - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns boolean with the result.</returns>
        public async Task<bool> ResetInstantRestoreAsync()
        {
            // Task form of ResetInstantRestore with the usual reconnect rules.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.ResetInstantRestoreAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ResetInstantRestore)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await ResetInstantRestoreAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Resests the Instant Restore - SYNC 
        /// </summary> 
        /// <returns>Returns boolean with the result.</returns>
        public bool ResetInstantRestore()
        {
            // Blocking form of ResetInstantRestore.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.InstantRestoreSvc.ResetInstantRestore();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ResetInstantRestore)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = ResetInstantRestore();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // response holds a value here, since null replies became exceptions.
            return response.Value;
        }

        /// <summary> 
        /// Gets the latest apply snapshot result - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetApplySnapshotResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Builds the result in two steps: the complete-result operation first, and the
            // string-result operation only when the service rejects the first as unsupported.
            if (Init(context, exceptionCallback) == true)
            {
                ApplySnapshotResult response = null;
                try
                {
                    // The complete result carries the applied snapshot, its apply time and the
                    // rolled-back events along with the result code.
                    var result = await wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync();

                    // ParseApplySnapshotResultData returns null only for a null reply, which is
                    // then treated as a lost connection.
                    response = ParseApplySnapshotResultData(result);
                    if (response == null)
                    {
                        throw new CommunicationException();
                    }
                    else
                    {
                        LogLatestApplySnapshotResult(response);
                        resultCallback?.Invoke(context, response);
                    }
                }
                catch (Exception ex)
                {
                    // ActionNotSupportedException is not excluded here: it means the service lacks
                    // the complete-result operation, so the method falls back to the string result
                    // instead of reporting NotSupportedMethodException.
                    if (ex is CommunicationException && !(ex is FaultException))
                    {
                        if (ex is ActionNotSupportedException)
                        {
                            // Init runs again before the fallback call; with wcfClient still set
                            // it rechecks the agent service and resets reconnects to 0.
                            Init();
                            _logger.Warn($"[SOSSDK] {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync)} not supported, will use {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotResultAsync)}.");
                            string result = await wcfClient?.InstantRestoreSvc.GetApplySnapshotResultAsync();
                            // ProcessGetApplySnapshotResult returns null only for a null string;
                            // any other reply becomes a result object, at worst with Result
                            // "NO_RESULT_AVAILABLE".
                            response = ProcessGetApplySnapshotResult(result);
                        }
                        // response is still null after a plain communication failure or a null
                        // fallback reply; both reconnect and rerun the whole method,
                        // complete-result call first.
                        if (response == null)
                        {
                            MethodCommException();
                            GetApplySnapshotResult(context, resultCallback, exceptionCallback);
                        }
                        else
                        {
                            LogLatestApplySnapshotResult(response);
                            resultCallback?.Invoke(context, response);
                        }
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary> 
        /// Gets the latest apply snapshot result - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns the apply snapshot result object.</returns>
        public async Task<ApplySnapshotResult> GetApplySnapshotResultAsync()
        {
            // Task form of reading the latest apply result, with the same fallback from the
            // complete-result operation to the string one.
            Init();
            ApplySnapshotResult response = null;
            try
            {
                var result = await wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync();

                response = ParseApplySnapshotResultData(result);
                if (response == null)
                {
                    throw new CommunicationException();
                }
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is FaultException))
                {
                    // A service without the complete-result operation answers with
                    // ActionNotSupportedException; the fallback's result object lacks AppliedTime
                    // and rolled-back events.
                    if (ex is ActionNotSupportedException)
                    {
                        Init();
                        _logger.Warn($"[SOSSDK] {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync)} not supported, will use {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotResultAsync)}.");
                        string result = await wcfClient?.InstantRestoreSvc.GetApplySnapshotResultAsync();
                        response = ProcessGetApplySnapshotResult(result);
                    }
                    // A null here means no usable reply on the current connection, so the method
                    // reconnects and calls itself.
                    if (response == null)
                    {
                        MethodCommException();
                        response = await GetApplySnapshotResultAsync();
                    }
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Logs the result that is returned, whether it came from the complete-result call, the
            // fallback or a retry.
            LogLatestApplySnapshotResult(response);
            return response;
        }

        /// <summary> 
        /// Gets the latest apply snapshot result - SYNC 
        /// </summary> 
        /// <returns>Returns the apply snapshot result object.</returns>
        public ApplySnapshotResult GetApplySnapshotResult()
        {
            // Blocking form of reading the latest apply result.
            Init();
            ApplySnapshotResult response = null;
            try
            {
                // The call and the parse happen in one expression; a null reply or null client
                // gives null and so the CommunicationException below.
                response = ParseApplySnapshotResultData(wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResult());
 
                if (response == null)
                {
                    throw new CommunicationException();
                }
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is FaultException))
                {
                    if (ex is ActionNotSupportedException)
                    {
                        Init();
                        _logger.Warn($"[SOSSDK] {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotCompleteResult)} not supported, will use {nameof(wcfClient.InstantRestoreSvc.GetApplySnapshotResult)}.");
                        // Fallback to the string form; "Succeeded" replies give Result "Success"
                        // and, when the ID parses, an AppliedSnapshot with only its ID set.
                        response = ProcessGetApplySnapshotResult(wcfClient?.InstantRestoreSvc.GetApplySnapshotResult());
                    }
                    if (response == null)
                    {
                        MethodCommException();
                        response = GetApplySnapshotResult();
                    }
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Every path that reaches this point has a non-null response or has thrown.
            LogLatestApplySnapshotResult(response);
            return response;
        }

        /// <summary> 
        /// Gets the maximum snapshots space quota - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetMaximumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // The quota is returned as the service reports it, as an int; no unit conversion or
            // range check is done here.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuotaAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetMaximumSnapshotsSpaceQuota)}: {response}");
                        // resultCallback gets the plain int.
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetMaximumSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the maximum snapshots space quota - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetMaximumSnapshotsSpaceQuotaAsync()
        {
            // Task form of the maximum quota query; a null reply becomes a reconnect.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuotaAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetMaximumSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetMaximumSnapshotsSpaceQuotaAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the maximum snapshots space quota - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetMaximumSnapshotsSpaceQuota()
        {
            // Blocking form of the maximum quota query.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuota();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetMaximumSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetMaximumSnapshotsSpaceQuota();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the minimum snapshots space quota - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetMinimumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Same pattern as the maximum quota query, for the minimum value.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuotaAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetMinimumSnapshotsSpaceQuota)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetMinimumSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the minimum snapshots space quota - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetMinimumSnapshotsSpaceQuotaAsync()
        {
            // Task form of the minimum quota query.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuotaAsync();

 
                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetMinimumSnapshotsSpaceQuota)}: {response}");
                    }
 
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetMinimumSnapshotsSpaceQuotaAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the minimum snapshots space quota - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetMinimumSnapshotsSpaceQuota()
        {
            // Blocking form of the minimum quota query.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuota();
 
                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetMinimumSnapshotsSpaceQuota)}: {response}");
                    }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetMinimumSnapshotsSpaceQuota();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the recommended snapshots space quota - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetRecommendedSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Same pattern as the other quota queries, for the recommended value.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuotaAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetRecommendedSnapshotsSpaceQuota)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetRecommendedSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the recommended snapshots space quota - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetRecommendedSnapshotsSpaceQuotaAsync()
        {
            // Task form of the recommended quota query.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuotaAsync();
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetRecommendedSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetRecommendedSnapshotsSpaceQuotaAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the recommended snapshots space quota - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetRecommendedSnapshotsSpaceQuota()
        {
            // Blocking form of the recommended quota query.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuota();
 
                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetRecommendedSnapshotsSpaceQuota)}: {response}");
                    }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetRecommendedSnapshotsSpaceQuota();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the snapshots count - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetSnapshotsCount(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Returns the service's snapshot count; this is separate from ListSnapshots, which
            // drops repeated IDs, so the two counts can differ.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetSnapshotsCountAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCount)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetSnapshotsCount(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the snapshots count - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetSnapshotsCountAsync()
        {
            // Task form of the snapshot count query.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetSnapshotsCountAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCount)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetSnapshotsCountAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the snapshots count - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetSnapshotsCount()
        {
            // Blocking form of the snapshot count query.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetSnapshotsCount();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCount)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetSnapshotsCount();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the snapshots used space - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetSnapshotsUsedSpace(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Returns the used space as an int exactly as the service gives it.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpaceAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetSnapshotsUsedSpace)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetSnapshotsUsedSpace(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the snapshots used space - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetSnapshotsUsedSpaceAsync()
        {
            // Task form of the used-space query.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpaceAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsUsedSpace)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetSnapshotsUsedSpaceAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the snapshots used space - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetSnapshotsUsedSpace()
        {
            // Blocking form of the used-space query.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpace();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsUsedSpace)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetSnapshotsUsedSpace();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary>
        /// Gets the flag indicating if Instant Restore is enabled - ASYNC 
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void IsInstantRestoreEnabled(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Reads whether Instant Restore is enabled; callers get the service's bool through
            // resultCallback.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    bool? response = await wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabledAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(IsInstantRestoreEnabled)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        IsInstantRestoreEnabled(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the flag indicating if Instant Restore is enabled - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns a boolean with the result.</returns>
        public async Task<bool> IsInstantRestoreEnabledAsync()
        {
            // Task form of the enabled check.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabledAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(IsInstantRestoreEnabled)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await IsInstantRestoreEnabledAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the flag indicating if Instant Restore is enabled - SYNC 
        /// </summary> 
        /// <returns>Returns a boolean with the result.</returns>
        public bool IsInstantRestoreEnabled()
        {
            // Blocking form of the enabled check.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabled();
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(IsInstantRestoreEnabled)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = IsInstantRestoreEnabled();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the Snapshot Creation Feature Status - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void SnapshotCreationFeatureStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Asks whether snapshot creation is available and turns the data contract into a
            // SnapshotCreationStatusResult.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    SnapshotCreationStatusResultData result = await wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatusAsync();

                    // ParseSnapshotStatusResultData casts Status to SnapshotCreationStatus and
                    // copies Details; for a null reply it returns a default object rather than
                    // null.
                    SnapshotCreationStatusResult response = ParseSnapshotStatusResultData(result);

                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        // Only the status is logged; Details goes to the callback but not to the
                        // log.
                        _logger.Info($"[SOSSDK] {nameof(SnapshotCreationFeatureStatus)}: {response.Status.ToString()}");
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        SnapshotCreationFeatureStatus(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the Snapshot Creation Feature Status - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns a SnapshotCreationStatusResult object with the result.</returns> 
        public async Task<SnapshotCreationStatusResult> SnapshotCreationFeatureStatusAsync()
        {
            // Task form of the feature status query.
            Init();
            SnapshotCreationStatusResult response = new SnapshotCreationStatusResult();
            try
            {
                SnapshotCreationStatusResultData result = await wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatusAsync();


                // The parse result replaces the default object created above; a null contract
                // yields default Status and Details.
                response = ParseSnapshotStatusResultData(result);

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SnapshotCreationFeatureStatus)}: {response.Status.ToString()}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await SnapshotCreationFeatureStatusAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Gets the Snapshot Creation Feature Status - SYNC 
        /// </summary> 
        /// <returns>Returns a SnapshotCreationStatusResult object with the result.</returns> 
        public SnapshotCreationStatusResult SnapshotCreationFeatureStatus()
        {
            // Blocking form of the feature status query.
            Init();
            SnapshotCreationStatusResult response = new SnapshotCreationStatusResult();
            try
            {
                // Calls the service and parses the reply in one step; a null client gives a
                // default-valued result here.
                response = ParseSnapshotStatusResultData(wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatus());
 
                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SnapshotCreationFeatureStatus)}: {response.Status}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = SnapshotCreationFeatureStatus();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Gets a list of snapshots - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void ListSnapshots(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Lists snapshots as SDK Snapshot objects with their events copied over.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    List<Snapshot> snapshots;

                    SnapshotData[] response = await wcfClient?.InstantRestoreSvc.ListSnapshotsAsync();

                    // ParseSnapshotData keeps the first snapshot for each ID and gives an empty
                    // list for a null array.
                    snapshots = ParseSnapshotData(response);

                    if (snapshots == null)
                        throw new CommunicationException();
                    else
                    {
                        // The logged count is after duplicates were dropped.
                        _logger.Info($"[SOSSDK] {nameof(ListSnapshots)}: {snapshots.Count} snapshots");
                        resultCallback?.Invoke(context, snapshots);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        ListSnapshots(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary>
        /// Gets a list of snapshots - ASYNC / AWAIT COMPLETE
        /// </summary>
        /// <returns>Returns a list of snapshots.</returns>
        public async Task<List<Snapshot>> ListSnapshotsAsync()
        {
            // Task form of listing snapshots.
            Init();
            List<Snapshot> snapshots = new List<Snapshot>();
            try
            {
                SnapshotData[] snapshotData = await wcfClient?.InstantRestoreSvc.ListSnapshotsAsync();


                // Example: a reply with IDs 7, 8, 7 becomes two Snapshot objects, with an error
                // logged for the second 7.
                snapshots = ParseSnapshotData(snapshotData);

                if (snapshots == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ListSnapshots)}: {snapshots.Count} snapshots");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    snapshots = await ListSnapshotsAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return snapshots;
        }

        /// <summary> 
        /// Gets a list of snapshots - SYNC 
        /// </summary> 
        /// <returns>Returns a list of snapshots.</returns>
        public List<Snapshot> ListSnapshots()
        {
            // Blocking form of listing snapshots.
            Init();
            List<Snapshot> snapshots = new List<Snapshot>();
            try
            {
                // A null client or reply gives an empty list here instead of a reconnect.
                snapshots = ParseSnapshotData(wcfClient?.InstantRestoreSvc.ListSnapshots());
 
                if (snapshots == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ListSnapshots)}: {snapshots.Count} snapshots");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    snapshots = ListSnapshots();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return snapshots;
        }

        /// <summary> 
        /// Gets the snapshots space quota - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Reads the current snapshot space quota as an int, with no conversion here.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    int? response = await wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuotaAsync();

 
                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetSnapshotsSpaceQuota)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the snapshots space quota - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public async Task<int> GetSnapshotsSpaceQuotaAsync()
        {
            // Task form of reading the space quota.
            Init();
            int? response = 0;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuotaAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetSnapshotsSpaceQuotaAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Gets the snapshots space quota - SYNC 
        /// </summary> 
        /// <returns>Returns an integer with the result.</returns>
        public int GetSnapshotsSpaceQuota()
        {
            // Blocking form of reading the space quota.
            Init();
            int? response = 0;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuota();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetSnapshotsSpaceQuota();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Sets the snapshots space quota - ASYNC 
        /// </summary> 
        /// <param name="quota">Snapshots space quota</param>
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void SetSnapshotsSpaceQuota(int quota, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // quota is sent as given, with no check here; the service's reply is a string code.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
 
                    string response = await wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuotaAsync(quota);


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(SetSnapshotsSpaceQuota)}: {response}");
                        // The code string goes to the callback unchanged.
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The retry sends the same quota value again on a new connection.
                        SetSnapshotsSpaceQuota(quota, context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Sets the snapshots space quota - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <param name="quota">Snapshots space quota</param>
        /// <returns>Returns a string with the result code.</returns>
        public async Task<string> SetSnapshotsSpaceQuotaAsync(int quota)
        {
            // Task form of setting the quota; returns the service's result code.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuotaAsync(quota);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SetSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await SetSnapshotsSpaceQuotaAsync(quota);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Sets the snapshots space quota - SYNC 
        /// </summary> 
        /// <param name="quota">Snapshots space quota</param>
        /// <returns>Returns a string with the result code.</returns>
        public string SetSnapshotsSpaceQuota(int quota)
        {
            // Blocking form of setting the quota.
            Init();
            string response = string.Empty;
            try
            {
                response = wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuota(quota);


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(SetSnapshotsSpaceQuota)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = SetSnapshotsSpaceQuota(quota);
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Gets the snapshot creation mode - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetSnapshotsCreationMode(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // The creation mode comes back as a string and is passed on without parsing.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
 
                    string response = await wcfClient?.InstantRestoreSvc.GetSnapshotsCreationModeAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCreationMode)}: {response}");
                        resultCallback?.Invoke(context, response);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetSnapshotsCreationMode(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets the snapshot creation mode - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns a string with the result code.</returns>
        public async Task<string> GetSnapshotsCreationModeAsync()
        {
            // Task form of reading the creation mode.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetSnapshotsCreationModeAsync();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCreationMode)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await GetSnapshotsCreationModeAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Gets the snapshot creation mode - SYNC 
        /// </summary> 
        /// <returns>Returns a string with the result code.</returns>
        public string GetSnapshotsCreationMode()
        {
            // Blocking form of reading the creation mode.
            Init();
            string response = string.Empty;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetSnapshotsCreationMode();


                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetSnapshotsCreationMode)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = GetSnapshotsCreationMode();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response;
        }

        /// <summary> 
        /// Gets a list of recorded new events - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void ListRecordedNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Lists recorded events as SDK SnapshotEvent objects.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    List<SnapshotEvent> events;

                    SnapshotEventData[] snapshotEvents = await wcfClient?.InstantRestoreSvc.ListRecordedNewEventsAsync();


                    // ParseSnapshotEventsData skips null entries and replaces null Description and
                    // Version with empty strings, and it never returns null.
                    events = ParseSnapshotEventsData(snapshotEvents);

                    if (events == null)
                        throw new CommunicationException();
                    else
                    {
                        // The logged count excludes any null entries dropped by the parser.
                        _logger.Info($"[SOSSDK] {nameof(ListRecordedNewEvents)}: {events.Count} recorded new events");
                        resultCallback?.Invoke(context, events);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        ListRecordedNewEvents(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }

            }
        }

        /// <summary> 
        /// Gets a list of recorded new events - ASYNC / AWAIT COMPLETE 
        /// </summary> 
        /// <returns>Returns a list of snapshot events.</returns>
        public async Task<List<SnapshotEvent>> ListRecordedNewEventsAsync()
        {
            // Task form of listing recorded events.
            Init();
            List<SnapshotEvent> events = new List<SnapshotEvent>();
            try
            {
                SnapshotEventData[] snapshotEvents = await wcfClient?.InstantRestoreSvc.ListRecordedNewEventsAsync();

                events = ParseSnapshotEventsData(snapshotEvents);

                if (events == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ListRecordedNewEvents)}: {events.Count} recorded new events");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    events = await ListRecordedNewEventsAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return events;
        }

        /// <summary> 
        /// Gets a list of recorded new events  - SYNC 
        /// </summary> 
        /// <returns>Returns a list of snapshot events.</returns>
        public List<SnapshotEvent> ListRecordedNewEvents()
        {
            // Blocking form of listing recorded events.
            Init();
            List<SnapshotEvent> events = new List<SnapshotEvent>();
            try
            {
                events = ParseSnapshotEventsData(wcfClient?.InstantRestoreSvc.ListRecordedNewEvents());

                if (events == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(ListRecordedNewEvents)}: {events.Count} recorded new events");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    events = ListRecordedNewEvents();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return events;
        }

        /// <summary>
        /// Check the secure reset feature status - Async
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void IsSecureResetSupported(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // No reconnect path here: every exception, a plain CommunicationException included,
            // goes to HandleOperationExceptions, which drops the client so the next call
            // reconnects, and reports such a channel failure through MethodUnhandledException.
            if (Init(context, exceptionCallback))
            {
                try
                {
                    // ConfigureAwait(false) lets the continuation, and so resultCallback, run on a
                    // thread-pool thread rather than the caller's synchronization context.
                    bool result = await wcfClient.OSRecoverySvc.IsSecureResetSupportedAsync().ConfigureAwait(false);

                    _logger.Info($"[SOSSDK] {nameof(IsSecureResetSupported)}: {result}");
                    resultCallback?.Invoke(context, result);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Check the secure reset feature status - Async/Await complete
        /// </summary>
        /// <returns>Return if secure reset is supported or not</returns>
        public async Task<bool> IsSecureResetSupportedAsync()
        {
            // Task form of the secure reset check; errors are mapped and thrown, never retried.
            Init();
            bool retVal = false;
            try
            {
                retVal = await wcfClient.OSRecoverySvc.IsSecureResetSupportedAsync().ConfigureAwait(false);
 
                _logger.Info($"[SOSSDK] {nameof(IsSecureResetSupported)}: {retVal}");
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            // false is returned only when the service answered false; failures throw from
            // HandleOperationExceptions.
            return retVal;
        }

        /// <summary>
        /// Check the secure reset feature status - Sync
        /// </summary>
        /// <returns>Return if secure reset is supported or not</returns>
        public bool IsSecureResetSupported()
        {
            // Blocking form of the secure reset check.
            Init();
            bool retVal = false;
            try
            {
                retVal = wcfClient.OSRecoverySvc.IsSecureResetSupported();

                _logger.Info($"[SOSSDK] {nameof(IsSecureResetSupported)}: {retVal}");
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Check if other snapshot creation operation is in progress - ASYNC
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void IsSnapshotCreationRunning(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Like IsSecureResetSupported, this has no reconnect retry, and its callback may run
            // on a thread-pool thread because of ConfigureAwait(false).
            if (Init(context, exceptionCallback))
            {
                try
                {
                    // Reads wcfClient directly; Init has just returned true, so a client was in
                    // place when Init checked it.
                    bool result = await wcfClient.InstantRestoreSvc.IsSnapshotCreationRunningAsync().ConfigureAwait(false);

                    _logger.Info($"[SOSSDK] {nameof(IsSnapshotCreationRunning)}: {result}");
                    resultCallback?.Invoke(context, result);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Check if other snapshot creation operation is in progress - ASYNC / AWAIT COMPLETE
        /// </summary>
        /// <returns>Return if other snapshot creation operation or not</returns>
        public async Task<bool> IsSnapshotCreationRunningAsync()
        {
            // Task form of the running check; a communication failure is reported through
            // MethodUnhandledException instead of a retry.
            Init();
            bool retVal = false;
            try
            {
                retVal = await wcfClient.InstantRestoreSvc.IsSnapshotCreationRunningAsync().ConfigureAwait(false);
 
                _logger.Info($"[SOSSDK] {nameof(IsSnapshotCreationRunning)}: {retVal}");
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Check if other snapshot creation operation is in progress - SYNC
        /// </summary>
        /// <returns>Return if other snapshot creation operation or not</returns>
        public bool IsSnapshotCreationRunning()
        {
            // Blocking form of the running check.
            Init();
            bool retVal = false;
            try
            {
                retVal = wcfClient.InstantRestoreSvc.IsSnapshotCreationRunning();

                _logger.Info($"[SOSSDK] {nameof(IsSnapshotCreationRunning)}: {retVal}");
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }

            return retVal;
        }

        /// <summary> 
        /// Gets last snapshot creation result - ASYNC 
        /// </summary> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void GetLastSnapshotCreationResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // No null check on the reply here, because the parser below turns null into FAILED.
            if (Init(context, exceptionCallback) == true)
            {
                try
                {
                    string response = await wcfClient?.InstantRestoreSvc.GetLastSnapshotCreationResultAsync();

                    _logger.Info($"[SOSSDK] {nameof(GetLastSnapshotCreationResult)}: {response}");
                    // ParseLastSnapshotCreationResult maps the string to the enum, so the callback
                    // always gets one of its values.
                    resultCallback?.Invoke(context, ParseLastSnapshotCreationResult(response));
                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        GetLastSnapshotCreationResult(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary> 
        /// Gets last snapshot creation result - ASYNC await complete
        /// </summary> 
        /// <returns>SnapshotCreationResult with result if other snapshot creation operation or not</returns> 
        public async Task<SnapshotCreationResult> GetLastSnapshotCreationResultAsync()
        {
            // Task form; unlike the callback form, a null reply is treated as a lost connection
            // before parsing.
            Init();
            string response = string.Empty;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.GetLastSnapshotCreationResultAsync();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetLastSnapshotCreationResult)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    // Returns the retried call's parsed result directly, so it is not parsed a
                    // second time below.
                    return await GetLastSnapshotCreationResultAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Example: "ERROR_SNAPSHOT_CREATION_STILL_RUNNING" gives STILL_RUNNING; an unlisted
            // code gives FAILED.
            return ParseLastSnapshotCreationResult(response);
        }

        /// <summary> 
        /// Gets last snapshot creation result - SYNC 
        /// </summary> 
        /// <returns>SnapshotCreationResult with result if other snapshot creation operation or not</returns> 
        public SnapshotCreationResult GetLastSnapshotCreationResult()
        {
            // Blocking form of reading the last creation result.
            Init();
            string response = string.Empty;
            try
            {
                response = wcfClient?.InstantRestoreSvc.GetLastSnapshotCreationResult();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(GetLastSnapshotCreationResult)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    return GetLastSnapshotCreationResult();
                }
                else
                    HandleOperationExceptions(ex);
            }
            // Only a non-null reply reaches this parse; null replies reconnect and return from the
            // recursive call instead.
            return ParseLastSnapshotCreationResult(response);
        }

        /// <summary>
        /// Stop snapshot creation.
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void StopSnapshotCreation(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Asks the service to stop snapshot creation and passes its bool answer to
            // resultCallback.
            if (Init(context, exceptionCallback))
            {
                try
                {
                    bool? response = await wcfClient?.InstantRestoreSvc.StopSnapshotCreationAsync();


                    if (response == null)
                        throw new CommunicationException();
                    else
                    {
                        _logger.Info($"[SOSSDK] {nameof(StopSnapshotCreation)}: {response}");
                        resultCallback?.Invoke(context, response.Value);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                    {
                        MethodCommException();
                        // The stop request is sent again on a fresh connection after a
                        // communication failure.
                        StopSnapshotCreation(context, resultCallback, exceptionCallback);
                    }
                    else
                        HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Stop snapshot creation - Async/Await complete.
        /// </summary>
        /// <returns>Return if other snapshot creation operation or not</returns>
        public async Task<bool> StopSnapshotCreationAsync()
        {
            // Task form of stopping creation.
            Init();
            bool? response = false;
            try
            {
                response = await wcfClient?.InstantRestoreSvc.StopSnapshotCreationAsync();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(StopSnapshotCreation)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = await StopSnapshotCreationAsync();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary>
        /// Stop snapshot creation - Sync.
        /// </summary>
        /// <returns>Return if other snapshot creation operation or not</returns>
        public bool StopSnapshotCreation()
        {
            // Blocking form of stopping creation.
            Init();
            bool? response = false;
            try
            {
                response = wcfClient?.InstantRestoreSvc.StopSnapshotCreation();

                if (response == null)
                    throw new CommunicationException();
                else
                {
                    _logger.Info($"[SOSSDK] {nameof(StopSnapshotCreation)}: {response}");
                }

            }
            catch (Exception ex)
            {
                if (ex is CommunicationException && !(ex is ActionNotSupportedException || ex is FaultException))
                {
                    MethodCommException();
                    response = StopSnapshotCreation();
                }
                else
                    HandleOperationExceptions(ex);
            }
            return response.Value;
        }

        /// <summary> 
        /// Starts the Service OS Engine - SYNC 
        /// </summary> 
        /// <returns>Returns data boolean with the SOS agent service status</returns> 
        public bool StartServiceOSEngine()
        {
            // Does not call Init, because Init rejects an agent that is not running; instead it
            // checks installation itself and starts the agent service through ServiceUtils when it
            // is stopped.
            bool? response = false;

            // This check is outside the try, so ServiceOSAgentNotInstalledException reaches the
            // caller as is instead of passing through HandleOperationExceptions.
            if (ServiceUtils.IsServiceInstalled(agentServiceName, _logger) == false)
                throw new ServiceOSAgentNotInstalledException(EX_SERVICE_NOT_INSTALLED);

            try
            {
                // A service that is already running counts as success without a start attempt.
                if (ServiceUtils.IsServiceRunning(agentServiceName, _logger) == true)
                {
                    response = true;
                }
                else
                {
                    // The returned bool is whatever ServiceUtils.StartService reports.
                    response = ServiceUtils.StartService(agentServiceName, _logger);
                }
            }
            catch (Exception ex)
            {
                // Errors while checking or starting go through HandleOperationExceptions, which
                // throws here because no callback is given.
                HandleOperationExceptions(ex);
                response = false;
            }
            return response.Value;
        }


        /// <summary>
        /// Start ServiceOS engine service - async/await complete
        /// </summary>
        /// <returns>Returns data boolean with the SOS agent service status</returns>
        public async Task<bool> StartServiceOSEngineAsync()
        {
            // The same steps as the blocking form, run on a thread-pool thread through Task.Run;
            // any exception thrown inside, the not-installed one included, is rethrown by the
            // await.
            bool? response = false;
            await Task.Run(() =>
            {
                if (ServiceUtils.IsServiceInstalled(agentServiceName, _logger) == false)
                    throw new ServiceOSAgentNotInstalledException(EX_SERVICE_NOT_INSTALLED);
                try
                {
                    if (ServiceUtils.IsServiceRunning(agentServiceName, _logger) == true)
                    {
                        response = true;
                    }
                    else
                    {
                        response = ServiceUtils.StartService(agentServiceName, _logger);
                    }
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex);
                    response = false;
                }
                return;
            });
            // response is assigned inside the lambda, which has finished by the time the await
            // returns.
            return response.Value;
        }

        /// <summary>
        /// Start Service OS Engine - Async
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="resultCallback">Result callback method</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        public async void StartServiceOSEngine(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Callback form: a missing install is reported through exceptionCallback and the
            // lambda returns early, so resultCallback is not called.
            bool? response = false;

            await Task.Run(() =>
            {
                 
                if(ServiceUtils.IsServiceInstalled(agentServiceName, _logger) == false)
                {
                    ServiceOSAgentNotInstalledException ex = new ServiceOSAgentNotInstalledException(EX_SERVICE_NOT_INSTALLED);
                    exceptionCallback?.Invoke(context, ex);
                    return;
                }
                
                try
                {
                    if (ServiceUtils.IsServiceRunning(agentServiceName, _logger) == true)
                    {
                        response = true;
                    }
                    else
                    {
                        response = ServiceUtils.StartService(agentServiceName, _logger);
                    }

                    // Logged only on the success path, before the callback runs.
                    _logger.Info($"[SOSSDK] {nameof(StartServiceOSEngine)}: {response}");
                    resultCallback?.Invoke(context, response.Value);
                }
                catch (Exception ex)
                {
                    // If exceptionCallback is null, HandleOperationExceptions throws inside the
                    // lambda, and the faulted task is rethrown by the await in this async void
                    // method.
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }

                return;
            });
        }

        /// <summary> 
        /// Gets Protection Level - ASYNC 
        /// </summary>
        /// <returns>Selected protectionLevel.</returns>
        public async Task<string> GetProtectionLevelAsync()
        {
            // No retry: a plain communication failure only drops the client and counts a
            // reconnect, and the method returns "UNKNOWN". After two such failures in a row, the
            // next call gets ServiceNotAvailableException from Init.
            Init();
            try
            {
                InstantRestoreProtectLevel result = await wcfClient.InstantRestoreSvc.GetProtectionLevelAsync();
                _logger.Debug($"[SOSSDK] GetProtectionLevel: {result}");
                // The enum is returned by name, so callers can pass the same text back to
                // SetProtectionLevelAsync.
                return result.ToString();
            }
            catch (CommunicationException ex) when (!(ex is ActionNotSupportedException || ex is FaultException))
            {
                MethodCommException();
            }
            catch (Exception ex)
            {
                // Any other error is mapped and thrown by HandleOperationExceptions.
                HandleOperationExceptions(ex);
                _logger.Error($"[SOSSDK] {nameof(GetProtectionLevelAsync)} exception {ex}");
            }
            return "UNKNOWN";
        }

        /// <summary> 
        /// Set Protection Level - ASYNC 
        /// </summary> 
        /// <param name="protectionLevel">Protection level</param> 
        /// <returns>Returns boolean for success/failure.</returns> 
        public async Task<bool> SetProtectionLevelAsync(string protectionLevel)
        { 
            // Returns false instead of throwing for an invalid name or a plain communication
            // failure.
            Init();
            try
            {
                InstantRestoreProtectLevel protectLevel = InstantRestoreProtectLevel.UNKNOWN;
                // This Enum.TryParse overload is case-sensitive and also accepts numeric strings;
                // UNKNOWN is refused as a target. Example: "UNKNOWN" or "bogus" returns false
                // without a service call.
                if (!Enum.TryParse(protectionLevel, out protectLevel) || (protectLevel == InstantRestoreProtectLevel.UNKNOWN))
                {
                    _logger.Warn($"[SOSSDK] SetProtectionLevel not a valid protectionLevel {protectionLevel}");
                    return false;
                }
                bool result = await wcfClient.InstantRestoreSvc.SetProtectionLevelAsync(protectLevel);
                _logger.Info($"[SOSSDK] SetProtectionLevel: {result}");
                return result;
            }
            catch (CommunicationException ex) when (!(ex is ActionNotSupportedException || ex is FaultException))
            {
                // The client is dropped and a reconnect counted, but no retry is made; the next
                // call reconnects.
                MethodCommException();
                return false;
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
                _logger.Error($"[SOSSDK] {nameof(SetProtectionLevelAsync)} exception {ex}");
                return false;
            }
        }

        /// <summary> 
        /// Set Config - ASYNC 
        /// </summary> 
        /// <param name="configName">Name of config</param> 
        /// <param name="configValue">Value of config</param> 
        /// <param name="context">Context object for the async call</param> 
        /// <param name="resultCallback">Result callback method</param> 
        /// <param name="exceptionCallback">Exception callback method</param> 
        public async void SetConfig(string configName, string configValue, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            // Does not call Init: the value is written to a local file, so this works while the
            // agent is stopped. SetConfigFile catches its own errors, so a failed write reaches
            // resultCallback as false, and exceptionCallback is reached only if something else in
            // the try throws, such as resultCallback itself.
            try
            {
               bool? result = await SetConfigAsync(configName, configValue);
                _logger.Info($"[SOSSDK] {nameof(SetConfig)}: {result}");
                resultCallback?.Invoke(context, result.Value);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex, context, exceptionCallback);
            }
        }

        /// <summary> 
        /// Set Config 
        /// </summary> 
        /// <param name="configName">Name of config</param> 
        /// <param name="configValue">Value of config</param> 
        /// <returns>Returns data boolean.</returns>
        public bool SetConfig(string configName, string configValue)
        {
            // Blocking form; runs the file write on the calling thread and returns its bool.
            bool result = false;
            result = SetConfigFile(configName, configValue);
            _logger.Info($"[SOSSDK] {nameof(SetConfig)}: {result}");
            return result;
        }

        /// <summary>
        /// Set Config
        /// </summary>
        /// <param name="configName">Name of config</param>
        /// <param name="configValue">Value of config</param>
        /// <returns>Task.</returns>
        public async Task<bool> SetConfigAsync(string configName, string configValue)
        {
            // Runs the file write on a thread-pool thread through Task.Run; the lambda always
            // assigns result before the await completes.
            bool? result = false;
            await Task.Run(() => 
            {
                result = SetConfigFile(configName, configValue);
                return;
            });
            return result.Value;
        }

        /// <summary>
        /// Generates the Telemetry event for partition Mode option selcted
        /// </summary>
        public void GenerateOTPTelemetryEvent()
        {
            // Sends a telemetry request through InstantRestoreSvc; there is no retry, and any
            // error is mapped and thrown by HandleOperationExceptions.
            Init();
            try
            {
                wcfClient.InstantRestoreSvc.GenerateOTPTelemetryEvent();
                _logger.Info($"[SOSSDK] {nameof(GenerateOTPTelemetryEvent)}.");
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
                _logger.Error($"[SOSSDK] {nameof(GenerateOTPTelemetryEvent)} exception {ex}");
            }
        }

        /// <summary> 
        /// Dispose the client and the service 
        /// </summary> 
        public void Dispose()
        {
            // Stops the client and clears the field; a later operation runs Init, which builds a
            // new client, so the instance stays usable after Dispose. reconnects is left as it
            // was.
            if (wcfClient != null)
            {
                wcfClient.Stop();
                wcfClient = null;
            }

        }

        /// <summary>
        /// Set the config file
        /// </summary>
        /// <param name="configName">Name of config</param>
        /// <param name="configValue">Value of config</param>
        /// <returns>Returns data boolean.</returns>
        private bool SetConfigFile(string configName, string configValue)
        {
            try
            {
                // Both values must contain non-whitespace text; otherwise an error is logged and
                // false is returned without touching the disk.
                if (!string.IsNullOrWhiteSpace(configName) && !string.IsNullOrWhiteSpace(configValue))
                {
                    // The name becomes the file name, so each configName maps to one file and
                    // setting it again replaces the previous value.
                    string filePath = Path.Combine(ServiceUtils.SARConfigFolder, configName + ServiceUtils.Json_Suffix);
                    if (File.Exists(filePath))
                    {
                        _logger.Debug($"[SOSSDK] {nameof(SetConfigFile)} {filePath} exist, will replace value.");
                        // Deleting first and then opening with FileMode.Create leaves only the new
                        // JSON in the file.
                        File.Delete(filePath);
                    }
                    FileInfo configFileInfo = new FileInfo(filePath);
                    // Creates the config folder on first use.
                    if (!configFileInfo.Directory.Exists)
                        configFileInfo.Directory.Create();
                    ConfigInfo info = new ConfigInfo() { name = configName, value = configValue };
                    // Serialization finishes in memory before the file is opened, so an error
                    // during serialization is caught before the file is created.
                    using (var stream = new MemoryStream())
                    {
                        // DataContractJsonSerializer writes the ConfigInfo object with its name
                        // and value as JSON.
                        var serializer = new DataContractJsonSerializer(typeof(ConfigInfo));
                        serializer.WriteObject(stream, info);
                        using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            stream.WriteTo(fs);
                            _logger.Info($"[SOSSDK] {nameof(SetConfig)}: {info.name},{info.value}");
                            return true;
                        }
                    }
                }
                else
                {
                    _logger.Error($"[SOSSDK] {nameof(SetConfig)} issue: Invalid parameters.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any file or serialization error is logged and turned into false; callers never
                // get an exception from this method.
                _logger.Error($"[SOSSDK] {nameof(SetConfig)} issue: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Gatekeeper for every service call. With exceptionCallback it reports a failure there and
        /// returns false; without one, InitHandledException throws, so a caller that passes no
        /// callback either gets true or an exception. The checks run in order: platform support,
        /// agent installed, agent running, reconnect limit, then client creation.
        /// </summary>
        private bool Init(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            lock (initLock)
            {
                // A system without Service OS support fails here before any service lookup.
                if (!ServiceUtils.IsServiceOSSupported())
                {
                    NotSupportedSystemException ex = new NotSupportedSystemException(EX_SYSTEM_NOT_SUPPORTED);
                    InitHandledException(context, exceptionCallback, ex);
                    return false;
                }
                if (!ServiceUtils.IsServiceInstalled(agentServiceName, _logger))
                {
                    ServiceOSAgentNotInstalledException snie = new ServiceOSAgentNotInstalledException(EX_SERVICE_NOT_INSTALLED);
                    InitHandledException(context, exceptionCallback, snie);
                    return false;
                }
                if (!ServiceUtils.IsServiceRunning(agentServiceName, _logger))
                {
                    ServiceOSAgentNotRunningException sanre = new ServiceOSAgentNotRunningException(EX_SERVICE_NOT_RUNNING);
                    InitHandledException(context, exceptionCallback, sanre);
                    return false;
                }
                // A live client means the last connection worked, so the failure count is cleared.
                // With no client and more than one failed reconnect recorded, the retry chain
                // ends. Example: two MethodCommException calls in a row leave reconnects at 2, so
                // this branch resets it to 0 and reports ServiceNotAvailableException; the next
                // call starts a fresh count.
                if (wcfClient != null)
                    reconnects = 0;
                else if (reconnects > 1)
                {
                    reconnects = 0;
                    ServiceNotAvailableException snae = new ServiceNotAvailableException(EX_SERVICE_NOT_AVAILABLE);
                    InitHandledException(context, exceptionCallback, snae);
                    return false;
                }
                try
                {
                    // Pipe connection if not already connected
                    if (wcfClient == null)
                    {
                        // The client receives ServiceOSNotifyResult and ServiceOSNotifyProgress as
                        // its callbacks, so service notices come back into this instance.
                        wcfClient = new ServiceOSWcfClient(ServiceOSNotifyResult, ServiceOSNotifyProgress, _logger);
                        // If Start throws, the catches below go through InitHandledException,
                        // which clears wcfClient again, so a client that failed to start is not
                        // kept.
                        wcfClient?.Start(SERVICE_VERSION);
                    }
                    return true;
                }
                catch (EndpointNotFoundException)
                {
                    // An unreachable endpoint is reported as the service not being available.
                    ServiceNotAvailableException snae = new ServiceNotAvailableException(EX_SERVICE_NOT_AVAILABLE);
                    InitHandledException(context, exceptionCallback, snae);
                }
                catch (SecurityAccessDeniedException)
                {
                    // Qualified with Exceptions. because System.UnauthorizedAccessException is
                    // also in scope through using System, which would make the short name
                    // ambiguous.
                    Exceptions.UnauthorizedAccessException uae = new Exceptions.UnauthorizedAccessException(EX_UNAUTHORIZED_ACCESS);
                    InitHandledException(context, exceptionCallback, uae);
                }
                catch (Exception ex)
                {
                    // Other errors are logged with their stack trace at Fatal and reported as
                    // ServiceNotAvailableException with EX_UNHANDLED_EXCEPTION as its message.
                    _logger.Fatal(ex.Message + ": " + ex.StackTrace);
                    ServiceNotAvailableException snae = new ServiceNotAvailableException(EX_UNHANDLED_EXCEPTION);
                    InitHandledException(context, exceptionCallback, snae);
                }
                // Reached only when a callback was given; without one, InitHandledException has
                // already thrown.
                return false;
            }
        }

        /// <summary>
        /// Maps an operation error to an SDK exception. ActionNotSupportedException becomes
        /// NotSupportedMethodException, any other FaultException becomes
        /// ServiceNotAvailableException, and everything else goes to MethodUnhandledException.
        /// Every helper clears wcfClient, and every helper throws when exceptionCallback is null.
        /// </summary>
        private void HandleOperationExceptions(Exception ex, object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // The typed checks come before the plain FaultException test because FaultException<T>
            // derives from FaultException; the cast runs only after the type test succeeds.
            if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_SERVICE_CRITICAL_FAILURE)
                ServiceCriticalFailureException(context, exceptionCallback);
            else if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_INSTANT_RESTORE_NOT_AVAILABLE)
                MethodInstantRestoreNotAvailableException(context, exceptionCallback);
            else if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_DISK_CLONING_NOT_AVAILABLE)
                MethodDiskCloningNotAvailableException(context, exceptionCallback);
            else if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_DSP_IS_MISSING)
                MethodTorritixSupportPartitionIsMissingException(context, exceptionCallback);
            else if (ex is FaultException)
                MethodServiceNotAvailableException(context, exceptionCallback);
            else if (ex is ActionNotSupportedException)
                MethodNotSupportedException(context, exceptionCallback);
            else
                MethodUnhandledException(ex, context, exceptionCallback);
        }


        /// <summary>
        /// Handle Client Exception
        /// </summary>
        /// <param name="context">Context object for the async call</param>
        /// <param name="exceptionCallback">Exception callback method</param>
        /// <param name="sdkEx">Exception to report</param>
        private void InitHandledException(object context, ServiceOSExceptionCallback exceptionCallback, Exception sdkEx)
        {
            // Clears wcfClient so the next Init builds a new client, also after a failed Start.
            // Throwing sdkEx here ends the caller's Init call when no callback was given.
            wcfClient = null;
            _logger.Error($"[SOSSDK] sdkEx: {sdkEx.Message}");
            if (exceptionCallback == null)
                throw sdkEx;
            else
                exceptionCallback(context, sdkEx);
        }

        /// <summary>
        /// Handle exceptions for the method
        /// </summary>
        /// <param name="ex">Unhandled exception</param>
        private void MethodUnhandledException(Exception ex, object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Logs the original message and stack at Fatal, since the SDK exception raised below
            // carries only EX_UNHANDLED_EXCEPTION. Its type is
            // InstantRestoreNotAvailableException, so callers catching that type also receive
            // unmapped errors from any operation.
            _logger.Fatal($"[SOSSDK] {ex.Message}: {ex.StackTrace}");
            wcfClient = null; // will reset connection
            InstantRestoreNotAvailableException sanae = new InstantRestoreNotAvailableException(EX_UNHANDLED_EXCEPTION);
            if (exceptionCallback == null)
                throw sanae;
            else
                exceptionCallback(context, sanae);
        }

        private void MethodNotSupportedException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Reached for ActionNotSupportedException, which WCF raises when the called operation
            // is not found on the service side; the client is dropped as for other errors.
            _logger.Error($"[SOSSDK] Exception: {EX_METHOD_NOT_AVAILABLE}");
            wcfClient = null; // will reset connection
            NotSupportedMethodException nsme = new NotSupportedMethodException(EX_METHOD_NOT_AVAILABLE);
            if (exceptionCallback == null)
                throw nsme;
            else
                exceptionCallback(context, nsme);
        }

        private void MethodTorritixSupportPartitionIsMissingException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Raised for the DSP_IS_MISSING fault code.
            _logger.Error($"[SOSSDK] Exception: {EX_SERVICE_DSP_MISSING}");
            wcfClient = null; // will reset connection
            TorritixSupportPartitionIsMissingException ppme = new TorritixSupportPartitionIsMissingException(EX_SERVICE_DSP_MISSING);
            if (exceptionCallback != null)
                exceptionCallback(context, ppme);
            else
                throw ppme;
        }

        private void MethodServiceNotAvailableException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Used for faults with no recognized code; unlike MethodCommException it does not
            // count toward reconnects.
            _logger.Error($"[SOSSDK] Exception: {EX_SERVICE_NOT_AVAILABLE}");
            wcfClient = null; // will reset connection
            ServiceNotAvailableException sanae = new ServiceNotAvailableException(EX_SERVICE_NOT_AVAILABLE);
            if (exceptionCallback != null)
                exceptionCallback(context, sanae);
            else
                throw sanae;
        }

        private void MethodInstantRestoreNotAvailableException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Raised for the INSTANT_RESTORE_NOT_AVAILABLE fault code.
            _logger.Error($"[SOSSDK] Exception: {EX_INSTANT_RESTORE_NOT_AVAILABLE}");
            wcfClient = null; // will reset connection
            InstantRestoreNotAvailableException sanae = new InstantRestoreNotAvailableException(EX_INSTANT_RESTORE_NOT_AVAILABLE);
            if (exceptionCallback == null)
                throw sanae;
            else
                exceptionCallback(context, sanae);
        }

        private void MethodDiskCloningNotAvailableException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Raised for the DISK_CLONING_NOT_AVAILABLE fault code.
            _logger.Error($"[SOSSDK] Exception: {EX_DISK_CLONING_NOT_AVAILABLE}");
            wcfClient = null; // will reset connection
            DiskCloningNotAvailableException sanae = new DiskCloningNotAvailableException(EX_DISK_CLONING_NOT_AVAILABLE);
            if (exceptionCallback == null)
                throw sanae;
            else
                exceptionCallback(context, sanae);
        }

        private void ServiceCriticalFailureException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            // Raised for the SERVICE_CRITICAL_FAILURE fault code, which HandleOperationExceptions
            // checks first.
            _logger.Error($"[SOSSDK] Exception: {EX_SERVICE_CRITICAL_FAILURE}");
            wcfClient = null; // will reset connection
            Exceptions.ServiceCriticalFailureException sanae = new Exceptions.ServiceCriticalFailureException(EX_SERVICE_CRITICAL_FAILURE);
            if (exceptionCallback != null)
                exceptionCallback(context, sanae);
            else
                throw sanae;
        }

        /// <summary> 
        /// Resets the connection so the next call reconnects 
        /// </summary> 
        private void MethodCommException()
        {
            // The only place reconnects grows; Init ends the chain once the count passes 1.
            // Clearing wcfClient makes the retry that follows build a new client.
            _logger.Warn("[SOSSDK] Current connection not valid, will try to reconnect to server");
            wcfClient = null; // will reset connection
            reconnects++;
        }

        private void ServiceOSNotifyResult(object context, string result)
        {
            // Receives result notices from the client; only string contexts are logged and others
            // are ignored. An exception here is mapped by HandleOperationExceptions with no
            // callback, so it is thrown back to whatever invoked this notice.
            try
            {
                if (context is string)
                {
                    string ctx = (string)context;
                    _logger.Info($"[SOSSDK] [ServiceOSNotifyResult]: {ctx}: {result}");
                }
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
        }

        private void ServiceOSNotifyProgress(string operation, int progress)
        {
            // Always logs; forwards to OperationProgressHandler only when a CreateSnapshot
            // overload has set one.
            _logger.Info($"[SOSSDK] [ServiceOSNotifyProgress] {operation}: {progress}%");
            if (OperationProgressHandler != null)
                OperationProgressHandler(operation, progress);
        }

        private Snapshot ParseSnapshotData(SnapshotData _snapshot)
        {
            // A null input yields a Snapshot with default fields rather than null. Each event is
            // copied field by field into a new SnapshotEvent appended to snapshot.Events; unlike
            // ParseSnapshotEventsData, null strings are copied as null.
            Snapshot snapshot = new Snapshot();
            if (_snapshot != null)
            {
                snapshot.ID = _snapshot.ID;
                snapshot.Description = _snapshot.Description;
                snapshot.Attribute = _snapshot.Attribute;
                snapshot.Type = _snapshot.Type;
                snapshot.CreationTime = _snapshot.CreationTime;
                if (_snapshot.Events.Length > 0)
                {
                    for (int i = 0; i < _snapshot.Events.Length; ++i)
                    {
                        SnapshotEvent snapshotEvent = new SnapshotEvent();
                        snapshotEvent.ID = _snapshot.Events[i].ID;
                        snapshotEvent.Description = _snapshot.Events[i].Description;
                        snapshotEvent.Type = _snapshot.Events[i].Type;
                        snapshotEvent.CreationTime = _snapshot.Events[i].CreationTime;
                        snapshotEvent.Version = _snapshot.Events[i].Version;
                        snapshotEvent.ProtectionStatus = _snapshot.Events[i].ProtectionStatus;
                        snapshot.Events.Add(snapshotEvent);
                    }
                }
            }
            return snapshot;
        }

        private List<SnapshotEvent> ParseSnapshotEventsData(SnapshotEventData[] eventsData)
        {
            // Never returns null: a null array, or one holding only nulls, gives an empty list.
            // Example: [e1, null, e2] gives two events, and an event with a null Description gets
            // an empty string.
            List<SnapshotEvent> events = new List<SnapshotEvent>();
            var snapshotEvents = eventsData?.Where(e => e != null)?.ToArray();

            if (snapshotEvents?.Length > 0)
            {
                foreach (var item in snapshotEvents)
                {
                    SnapshotEvent snapshotEvent = new SnapshotEvent();
                    snapshotEvent.ID = item.ID;
                    snapshotEvent.Description = item.Description ?? string.Empty;
                    snapshotEvent.Type = item.Type;
                    snapshotEvent.CreationTime = item.CreationTime;
                    snapshotEvent.Version = item.Version ?? string.Empty;
                    snapshotEvent.ProtectionStatus = item.ProtectionStatus;
                    events.Add(snapshotEvent);
                }
            }
            return events;
        }

        private SnapshotCreationStatusResult ParseSnapshotStatusResultData(SnapshotCreationStatusResultData _result)
        {
            // Status is converted by a numeric cast, so a contract value with no matching
            // SnapshotCreationStatus member is kept as that number; a null input leaves the
            // defaults.
            SnapshotCreationStatusResult result = new SnapshotCreationStatusResult();
            if (_result != null)
            {
                result.Status = (SnapshotCreationStatus)_result.Status;
                result.Details = _result.Details;
            }
            return result;
        }

        private List<Snapshot> ParseSnapshotData(SnapshotData[] _snapshots)
        {
            // Keeps the first snapshot for each ID and logs later ones as errors; the Any scan
            // makes this quadratic in the number of snapshots. Example: IDs 3, 4, 3 give two
            // snapshots, 3 and 4, with one error logged.
            List<Snapshot> snapshots = new List<Snapshot>();
            if (_snapshots != null)
            {
                for (int i = 0; i < _snapshots.Length; ++i)
                {
                    _logger.Info($"[SOSSDK] ParseSnapshotData: Snapshot ID is {_snapshots[i].ID}");
                    if (snapshots.Any(s => s.ID == _snapshots[i].ID))
                    {
                        _logger.Error($"[SOSSDK] Duplicate snapshot id found : {_snapshots[i].ID}");
                    }
                    else
                    {
                        _logger.Info($"[SOSSDK] ParseSnapshotData: Adding Snapshot ID {_snapshots[i].ID}");
                        snapshots.Add(ParseSnapshotData(_snapshots[i]));
                    }
                }
            }
            return snapshots;
        }

        private ApplySnapshotResult ParseApplySnapshotResultData(ApplySnapshotResultData _applySnapshotResultData)
        {
            // Null here is the signal the callers use to treat the reply as a lost connection.
            if (_applySnapshotResultData == null)
            {
                return null;
            }
            ApplySnapshotResult snapshotResult = new ApplySnapshotResult();
            snapshotResult.Result = _applySnapshotResultData.Result;

            // AppliedTime, AppliedSnapshot and RolledBackEvents are filled only when the contract
            // has an applied snapshot; otherwise only Result is set.
            if (_applySnapshotResultData.AppliedSnapshot != null)
            {
                snapshotResult.AppliedTime = _applySnapshotResultData.AppliedTime;
                snapshotResult.AppliedSnapshot = ParseSnapshotData(_applySnapshotResultData.AppliedSnapshot);
                snapshotResult.RolledBackEvents = ParseSnapshotEventsData(_applySnapshotResultData.RolledBackEvents);
            }

            return snapshotResult;
        }

        private SnapshotCreationResult ParseLastSnapshotCreationResult(string _result)
        {
            // Compares the service's strings exactly, case included; null and any unlisted string
            // give FAILED. Example: "ERROR_NO_SNAPSHOT_CREATION_DONE" gives NO_CREATION_DONE,
            // while "success" gives FAILED.
            SnapshotCreationResult result = SnapshotCreationResult.FAILED;
            if (_result != null)
            {
                switch (_result)
                {
                    case "Success":
                        result = SnapshotCreationResult.SUCCESS;
                        break;
                    case "ERROR_SNAPSHOT_CREATION_STILL_RUNNING":
                        result = SnapshotCreationResult.STILL_RUNNING;
                        break;
                    case "ERROR_NO_SNAPSHOT_CREATION_DONE":
                        result = SnapshotCreationResult.NO_CREATION_DONE;
                        break;
                    default:
                        result = SnapshotCreationResult.FAILED;
                        break;
                }
            }
            return result;
        }

        private ApplySnapshotResult ProcessGetApplySnapshotResult(string result)
        {
            // Parses the string-form result: two parts split on ", ", each split on ':'. Only the
            // text after the colon in the first part is read, and the key of the second part
            // decides the outcome. Example: "id:5, Succeeded:1" gives Result "Success" with an
            // AppliedSnapshot whose ID is 5; "id:x, Succeeded:1" gives "Success" with no snapshot;
            // "id:5, ErrorCode:E1" gives "E1"; any other shape keeps "NO_RESULT_AVAILABLE".
            if (result == null)
                return null;
            ApplySnapshotResult appliedSnapshotResult = new ApplySnapshotResult();
            appliedSnapshotResult.Result = "NO_RESULT_AVAILABLE";

            string[] splitSeps = { ", " };
 
            var rawResult = result.Split(splitSeps, StringSplitOptions.RemoveEmptyEntries);

            if (rawResult.Length == 2)
            {
                var parsedSnapshotId = rawResult[0].Split(new char[] { ':' });
                var parsedResult = rawResult[1].Split(new char[] { ':' });

                if (parsedResult.Length == 2)
                {
                    if (parsedResult[0] == "Succeeded")
                    {
                        //processed snasphot id exist
                        int processedSnapshotID;
                        if(int.TryParse(parsedSnapshotId[1], out processedSnapshotID))
                        {
                            Snapshot processedSnapshot = new Snapshot();
                            processedSnapshot.ID = processedSnapshotID;
                            appliedSnapshotResult.AppliedSnapshot = processedSnapshot;
                        }
                        appliedSnapshotResult.Result = "Success";
                    }
                    else if (parsedResult[0] == "ErrorCode")
                    {
                        appliedSnapshotResult.Result = parsedResult[1];
                    }
                }
            }
            return appliedSnapshotResult;
        }

        private void LogLatestApplySnapshotResult(ApplySnapshotResult latestApplySnapshotResult)
        {
            // A null result is logged as a warning that nothing has been applied. Otherwise the
            // fields go into one JSON-like line, with empty strings and 0 standing in for missing
            // values; the doubled braces in the interpolated strings produce literal braces.
            if (latestApplySnapshotResult == null)
            {
                _logger.Warn("[SOSSDK] No snapshot has ever been applied.");
            }
            else
            {
                _logger.Info(
                    $"[SOSSDK] The latest apply snapshot result: " +
                    $"{{ " +
                    $"\"Result\": \"{latestApplySnapshotResult.Result ?? string.Empty}\"," +
                    $" \"SnapshotID\": \"{latestApplySnapshotResult.AppliedSnapshot?.ID ?? 0}\"," +
                    $" \"Description\": \"{latestApplySnapshotResult.AppliedSnapshot?.Description ?? string.Empty}\", " +
                    $"\"Attribute\": \"{latestApplySnapshotResult.AppliedSnapshot?.Attribute ?? string.Empty}\"," +
                    $" \"AppliedTimeUTC\": \"{latestApplySnapshotResult.AppliedTime}\" " +
                    $"}}");
            }
        }
    }
}
