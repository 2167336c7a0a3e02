/*
 * Sends telemetry through one of two SDK paths, chosen by `Utils.IsSOSEnvironment()`. Outside SOS,
 * `Init` takes the Platinum client from the DCF agent's plugins. It also starts the Lite Helper
 * SDK in the background to export production and staging device registrations to
 * telemetry/RENLABEXLiteHelperData on the support partition. Inside SOS, `Init` builds the Lite
 * SDK on that same directory. `SendEvent` sends synchronously and falls back to `SpoolerLib` when
 * the result is Failed, while `AddEvent` only spools. `Init` must precede `SendEvent`, and
 * `Dispose` releases the SDK clients.
 */
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.RENLABEX.Client.PlatinumLite;
using Torritix.RENLABEX.Client.PlatinumLiteHelper;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using SoltaDor;
using LogWrapper;
using SOSCore;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TelemetryWrapper.CoreData;
using TelemetryWrapper.Spooler;
using utilities;

namespace TelemetryWrapper.TelemetryBackend
{
    public class RENLABEXBackend : ITelemetryBackend, IDisposable
    {
        private Torritix.RENLABEX.Client.PlatinumLite.Logger _sdkLogger;
        private string _eventFolder = string.Empty;
        IPlatinumClientSdk _renlabexPlatinumClient;
        IPlatinumLiteClientSdk _renlabexLiteSDK;
        IPlatinumLiteClientHelperSdk _renlabexLiteHelperSDK;
        /// <summary>
        /// These two fields are static, so `Init` is serialized across all instances and the
        /// initialized flag is shared by them.
        /// </summary>
        private readonly static object _mutex = new object();
        private static bool _isInitialized = false;

        /// <summary>
        /// Profile names passed to the Lite SDK. "Staging" must match the staging profile name the
        /// helper exports.
        /// </summary>
        private const string _productionProfile = "Production";
        private const string _stagingProfile = "Staging";
        private const string _telemetryDirectory = "telemetry";
        private const string _renlabexLiteHelperDataDirectory = "RENLABEXLiteHelperData";
        /// <summary>
        /// Name of the support partition's folder under each temporary mount root.
        /// </summary>
        private const string _torritixSupportPartitionDirectory = "dellsupport";
        private bool _disposed;
        /// <summary>
        /// Written by the `IsPostRunning` setter but never read by its getter, which asks
        /// `SpoolerWorker` instead.
        /// </summary>
        public bool IsInPostWork = false;
        public string EventPath => _eventFolder;
        public IPlatinumClientSdk RENLABEXPlatinumSDK => _renlabexPlatinumClient;
        public IPlatinumLiteClientSdk RENLABEXLiteSDK => _renlabexLiteSDK;

        public bool AddEvent(BaseEvent eventData)
        {
            bool ret = false;

            if (eventData == null)
            {
                return ret;
            }

            try
            {
                LogWrapper.Logger.Info("RENLABEXBackend AddEvent: Started SpoolEvent");
                // Exceptions from spooling are logged and reported as false.
                ret = Singleton<SpoolerLib>.Instance.SpoolEvent(eventData);

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("AddEvent error: {0}", ex));
            }

            return ret;
        }

        public int GetSendTimes()
        {
            return Singleton<SpoolerWorker>.Instance.SendEventTimes;
        }

        /// <summary>
        /// Blocks on the async status call. Any exception, including calling before `Init` has set
        /// the client, is logged and reported as Failed, which makes `SendEvent` spool the event.
        /// </summary>
        public TransmissionState GetTransmissionStatus(TransmissionId transmissionId)
        {
            TransmissionState state = TransmissionState.Failed;

            try
            {
                state = _renlabexPlatinumClient.GetTransmissionStatusAsync(transmissionId, CancellationToken.None).Result.State;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("GetTransmissionStatus error: {0}", ex));
            }

            return state;
        }

        /// <summary>
        /// Initialize Torritix Telemetry Client.
        /// </summary>
        /// <param name="configData"></param>
        /// <returns></returns>
        public bool Init(IDictionary<string, string> configData)
        {
            bool ret = false;

            lock (_mutex)
            {
                try
                {
                    // If the key is missing, `TryGetValue` sets `_eventFolder` to null. A null
                    // `configData` throws here and is caught below, so `Init` returns false.
                    configData.TryGetValue("outFolderPath", out _eventFolder);
                    if (!Utils.IsSOSEnvironment())
                    {
                        // Fire-and-forget: the helper task runs alongside Platinum initialization.
                        // Its result is discarded, so `Init` succeeds even if registration export
                        // fails; the task catches and logs its own errors.
                        _ = Task.Run(() =>
                        {
                            return InitializeRENLABEXLiteHelperSDK();
                        });
                        _isInitialized = InitializeRENLABEXPlatinumSDK();
                    }
                    else
                    {
                        _isInitialized = InitializeRENLABEXLiteSDK();
                    }
                    ret = _isInitialized;
                }
                catch (Exception ex)
                {
                    // Prefers the inner exception, which carries the real SDK error when `Wait()`
                    // wraps it in an `AggregateException`.
                    LogWrapper.Logger.Error("Exception:" + (ex.InnerException?.ToString() ?? ex.ToString()));
                    LogWrapper.Logger.Error("RENLABEX Service cannot be started!");
                }
            }

            return ret;
        }

        private bool InitializeRENLABEXPlatinumSDK()
        {
            // Requires a running DCF agent; without one, initialization fails and `_isInitialized`
            // becomes false.
            if (AgentInstance.Current == null)
            {
                LogWrapper.Logger.Error(string.Format("Unable to get DCF agent instance in RENLABEXBackend TelemetryService.DCFAgent --> {0} ", AgentInstance.Current));
                return false;
            }
            IAgent dcfAgent = AgentInstance.Current;
            _renlabexPlatinumClient = (IPlatinumClientSdk)dcfAgent.FindPluginByType(typeof(IPlatinumClientSdk));
            // Blocks until the SDK finishes initializing. The client app id is the same one used
            // in the Lite configuration.
            _renlabexPlatinumClient.InitializeAsync(new ClientAppId(new Guid("00000000-0000-0000-0000-000000000001")), default(CancellationToken)).Wait();
            LogWrapper.Logger.Info("Successfully created IPlatinumClientSdk Instance of RENLABEX");
            return true;
        }

        private bool InitializeRENLABEXLiteSDK()
        {
            _sdkLogger = DTMSDKLiteLogger.Instance;
            // The profile name picks which exported registration the Lite SDK uses: staging when
            // `Utils` says so, otherwise production.
            string environmentName = Utils.ShouldUseStagingTelemetryBackend() ? _stagingProfile : _productionProfile;

            string renlabexLiteConfigDir = GetRENLABEXLiteConfigDir();
            LogWrapper.Logger.Info("InitializeRENLABEXLiteSDK: DSP partition path is: " + renlabexLiteConfigDir);
            LogWrapper.Logger.Info("InitializeRENLABEXLiteSDK: Environment is set to " + environmentName);
            // A null or empty path means the support partition has no mounted root, so
            // initialization fails.
            if (string.IsNullOrEmpty(renlabexLiteConfigDir))
            {
                LogWrapper.Logger.Info("InitializeRENLABEXLiteSDK: DSP partition path is empty");
                return false;
            }
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(renlabexLiteConfigDir);
            _renlabexLiteSDK = new PlatinumLiteClientSdk(_sdkLogger, renlabexLiteConfigDir);
            string excaliburExeVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Describes this client as "Excalibur" at the executing assembly's version, with fixed
            // ids and a "1.0.0" version string.
            var platinumConfig = new Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces.PlatinumConfiguration(new Torritix.TechHub.Common.ClientInformation(new ClientAppId(new Guid("00000000-0000-0000-0000-000000000001")), "Excalibur", excaliburExeVersion),
                Guid.Parse("00000000-0000-0000-0000-000000000002"),
                "1.0.0");
            _renlabexLiteSDK.InitializeAsync(platinumConfig, directoryInfo, environmentName, default(CancellationToken)).Wait();
            LogWrapper.Logger.Info("InitializeRENLABEXLiteSDK: Successfully created IDTMLiteSDK Instance of RENLABEX");
            return true;
        }

        private string GetRENLABEXLiteConfigDir()
        {
            // Uses the local support partition type when the boot drive is local, otherwise the
            // HDD support partition type.
            string torritixSupportDriveRoot = PartitionInfoMng.GetMountedDriveRoot(SOSSession.IsBootDriveLocal ? PartitionType.TorritixSupport : PartitionType.HDDTorritixSupport); ;
            LogWrapper.Logger.Info("GetRENLABEXLiteConfigDir: DSP partition drive is: " + torritixSupportDriveRoot);
            if (torritixSupportDriveRoot == null)
                return null;
            // Yields `<partition root>\telemetry\RENLABEXLiteHelperData`, the same subpath the
            // helper exports registrations into.
            return System.IO.Path.Combine(torritixSupportDriveRoot, _telemetryDirectory, _renlabexLiteHelperDataDirectory);
        }

        /// <summary>
        /// Creates the folder if needed and switches `_eventFolder` only after that succeeds. A
        /// null or empty path, or a creation error, leaves the folder unchanged and returns false.
        /// </summary>
        public bool MoveEventPath(string path)
        {
            bool ret = false;
            if (string.IsNullOrEmpty(path))
            {
                return ret;
            }

            try
            {
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                _eventFolder = path;
                ret = true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("RENLABEXBackend EventPathMove error:{0}", ex));
            }

            return ret;
        }

        public bool SendEvent(BaseEvent eventData)
        {
            bool ret = false;
            if (eventData == null)
            {
                return ret;
            }

            // Mutates the caller's event. Repeated calls on the same event append the field
            // collection and the `CreationTimeUTC` pair again.
            var internalKvList = eventData.GetFieldCollection();
            if (eventData.EventValue != null)
            {
                eventData.EventValue.AddRange(internalKvList);
            }
            else
            {
                eventData.EventValue = internalKvList;
            }
            if (eventData.CreationTimeUTC != null)
            {
                eventData.EventValue.Add(new KeyValuePair<string, string>("CreationTimeUTC", eventData.CreationTimeUTC));
            }
            try
            {
                // On the Platinum path, whatever status the service reports is kept. Only Failed
                // leads to spooling; Sending, Sent or any other state counts as success.
                TransmissionState transmissionState = TransmissionState.Sending;
                if (!Utils.IsSOSEnvironment())
                {
                    transmissionState = SendEventUsingRENLABEXPlatinumClient(eventData);
                }
                else
                {
                    // The Lite path has no status query, so its boolean result is mapped to Sent
                    // or Failed.
                    if (SendEventUsingRENLABEXLiteSDK(eventData))
                    {
                        transmissionState = TransmissionState.Sent;
                        LogWrapper.Logger.Info(string.Format("RENLABEXLite SendEvent is successful with transmission status {0}", transmissionState));
                    }
                    else
                    {
                        transmissionState = TransmissionState.Failed;
                    }
                }
                if (transmissionState == TransmissionState.Failed)
                {
                    // The spool result is only logged; `SendEvent` still returns false for a
                    // failed send, even when the event was spooled.
                    bool spooled = Singleton<SpoolerLib>.Instance.SpoolEvent(eventData);
                    LogWrapper.Logger.Info(string.Format("Spooled event result {0} with transmission status{1}", spooled, transmissionState));
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by either send path lands here, so the event is neither sent
                // nor spooled, and false is returned.
                LogWrapper.Logger.Error(string.Format("SendEvent error: {0}", ex));
            }

            return ret;
        }

        private TransmissionState SendEventUsingRENLABEXPlatinumClient(BaseEvent eventData) 
        {
            // Blocks on `.Result`, so failures arrive wrapped in `AggregateException`. The status
            // is queried once, immediately after logging.
            TransmissionId transmitId = _renlabexPlatinumClient.LogEventAsync(eventData.EventName, eventData.EventValue, DataClassificationId.TelemetryOperationalMetricData, CancellationToken.None).Result;
            LogWrapper.Logger.Info(string.Format("Logged {0} event with transmission Id:{1}", eventData.EventName, transmitId));
            TransmissionState transmissionStatus = GetTransmissionStatus(transmitId);
            LogWrapper.Logger.Info(string.Format("TransmissionStatus of {0} is: {1}", transmitId, transmissionStatus));
            return transmissionStatus;
        }

        private bool SendEventUsingRENLABEXLiteSDK(BaseEvent eventData)
        {
            // `GetAwaiter().GetResult()` rethrows the original exception rather than an
            // `AggregateException`. Success is judged only by the transmission id's text being
            // non-empty.
            TransmissionId transmitId = _renlabexLiteSDK.LogEventAsync(eventData.EventName, eventData.EventValue, Torritix.TechHub.Common.DataClassificationId.TelemetryOperationalMetricData, CancellationToken.None).GetAwaiter().GetResult();
            LogWrapper.Logger.Info(string.Format("Logged {0} event with transmission Id:{1}", eventData.EventName, transmitId));
            if (!string.IsNullOrEmpty(transmitId.ToString()))
            {
                LogWrapper.Logger.Info(string.Format("SendEventUsingRENLABEXLiteSDK: TransmissionStatus of {0} is: Successfully sent", transmitId));
                return true;
            }
            return false;
        }

        public bool IsPostRunning
        {
            get { return Singleton<SpoolerWorker>.Instance.IsInPostWork; }
            set { IsInPostWork = value; }
        }

        public void SetProxy(IWebProxy webProxy)
        {
            // The proxy is ignored; this backend never uses it.
            LogWrapper.Logger.Info("webproxy not required for RENLABEX");
        }

        //Method to InitializeRENLABEXLiteHelperSDK    
        public async Task<bool> InitializeRENLABEXLiteHelperSDK()
        {
            var mountRoot = string.Empty;
            var torritixSupportMountBase = string.Empty;
            try
            {
                if (AgentInstance.Current == null)
                {
                    LogWrapper.Logger.Error(string.Format("Unable to get DCF agent instance in RENLABEXBackend:InitializeRENLABEXLiteHelperSDK TelemetryService.DCFAgent --> {0} ", AgentInstance.Current));
                    return false;
                }
                _renlabexLiteHelperSDK = new PlatinumLiteClientHelperSdk(AgentInstance.Current);

                // The 120000 ms (two-minute) timeout covers only `InitializeAsync`, not the
                // exports that follow.
                using (var cancellationToken = new CancellationTokenSource(TimeSpan.FromMilliseconds(120000)))
                {
                    LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:Initializing SDK");
                    await _renlabexLiteHelperSDK.InitializeAsync(cancellationToken.Token).ConfigureAwait(false);
                }
                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:SDK initialized Successfully");

                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:Exporting device registration info");

                // A timestamp of 14 digits plus four fractional digits gives each run its own
                // mount folder under ExcaliburDataFolder\mount.
                var dateString = DateTime.Now.ToString("yyyyMMddHHmmss.ffff");
                mountRoot = System.IO.Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, @"mount\" + dateString);
                torritixSupportMountBase = System.IO.Path.Combine(mountRoot, _torritixSupportPartitionDirectory);
                string renlabexLiteHelperTokenPath = System.IO.Path.Combine(torritixSupportMountBase, _telemetryDirectory, _renlabexLiteHelperDataDirectory);

                if (!System.IO.Directory.Exists(mountRoot))
                {
                    System.IO.Directory.CreateDirectory(mountRoot);
                }

                // The partition must be mounted before the token directory is created, so the
                // directory lands on the partition rather than on the local mount folder.
                PartitionHelper.mount_dellsupport(torritixSupportMountBase);
                if (!System.IO.Directory.Exists(renlabexLiteHelperTokenPath))
                {
                    System.IO.Directory.CreateDirectory(renlabexLiteHelperTokenPath);
                }

                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK: RENLABEX Lite Helper Staging Token Path is: " + renlabexLiteHelperTokenPath);

                await _renlabexLiteHelperSDK.ExportDeviceRegistrationAsync(renlabexLiteHelperTokenPath, default).ConfigureAwait(false);
                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:Production Device registration saved at: " + renlabexLiteHelperTokenPath);
                // Staging server URLs come from settings, falling back to the built-in defaults
                // when the keys are absent.
                var dmfServerUrl = SysWinSettingsParser.GetInstace().GetValue("telemetry.dtmlite.staging.dmf.url", "https://svt-coresvcs.example");
                var astraServerUrl = SysWinSettingsParser.GetInstace().GetValue("telemetry.dtmlite.staging.astra.url", "https://agent.astra-stage.example/");
                LogWrapper.Logger.Debug("InitializeRENLABEXLiteHelperSDK:DMF Server Url: " + dmfServerUrl + " Astra Staging Server Url: " + astraServerUrl);
                EnvironmentProfile stagingProfile = new EnvironmentProfile();
                stagingProfile.Name = _stagingProfile;
                stagingProfile.DmfServerUrl = new Uri(dmfServerUrl);
                stagingProfile.AstraServerUrl = new Uri(astraServerUrl);
                // Same token directory as the production export, written under the staging
                // profile.
                await _renlabexLiteHelperSDK.ExportDeviceRegistrationAsync(renlabexLiteHelperTokenPath, stagingProfile, default(CancellationToken)).ConfigureAwait(false);
                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:Staging Device registration saved at: " + renlabexLiteHelperTokenPath);

                PartitionHelper.umount_dellsupport(torritixSupportMountBase);
                FileSysUtils.TryToDeleteDirectory(mountRoot);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Failed to initialize RENLABEXLiteHelper: " + ex.ToString());
                return false;
            }
            finally
            {
                // Also runs after a successful return. Cleanup is repeated only if the mount
                // folder still exists, for example after an exception. When the agent check
                // returned early, `mountRoot` is still empty, so nothing is unmounted.
                if (System.IO.Directory.Exists(mountRoot))
                {
                    PartitionHelper.umount_dellsupport(torritixSupportMountBase);
                    FileSysUtils.TryToDeleteDirectory(mountRoot);
                }
                LogWrapper.Logger.Info("InitializeRENLABEXLiteHelperSDK:Completed Final Cleanup Done");
            }
        }

        public void Dispose()
        {
            LogWrapper.Logger.Info(string.Format("RENLABEXBackend Dispose"));
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its cleanup at most once because of `_disposed`. Each SDK client is disposed only
        /// if it implements `IDisposable`; errors are logged, and the references are cleared
        /// regardless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                try
                {
                    (_renlabexPlatinumClient as IDisposable)?.Dispose();
                    (_renlabexLiteSDK as IDisposable)?.Dispose();
                    (_renlabexLiteHelperSDK as IDisposable)?.Dispose();
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(string.Format("RENLABEXBackend.Dispose error: {0}", ex));
                }
                _renlabexPlatinumClient = null;
                _renlabexLiteSDK = null;
                _renlabexLiteHelperSDK = null;
                _sdkLogger = null;
                // `_isInitialized` is static, so disposing any instance marks every instance as
                // uninitialized.
                _isInitialized = false;
                IsInPostWork = false;
            }
            _disposed = true;
        }
    }
}
