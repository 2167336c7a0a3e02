namespace Torritix.RENLABEX.Client.Platinum
{
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.RENLABEX.Common;
    using Torritix.Client.Framework.Common.PluginConditions;
    using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Common.PluginInterfaces.Transmission;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using Torritix.TechHub.Sdk.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A client SDK which lets clients interact with the PlatinumClientRequestHandler plugin
    /// in IE Core Agent.
    /// </summary>
    [Plugin("{42634013-56b7-49ee-a4d6-15f8b83185bb}", "Platinum Transmission Client SDK", Description = "Routes Platinum transmission requests from clients", Version = "1.0.0")]
    [PluginRequires(Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}", Version = "1.0.0", AllowDynamicResolving = true)]
    [Publisher(Name = "Torritix Technologies", Website = "https://www.torritix.example", Support = "PluginSupport")]
    [DependencyKnownTypes(typeof(IPlatinumClientRequestHandler))]
    public class PlatinumClientSdk : IPlatinumClientSdk, IAgentPlugin, IFrameworkPlugin, IDisposable
    {
        private static readonly string s_logId = "$@SPlatinum";
        private const string PluginName = "Platinum Transmission Client SDK";
        private const string PluginDescription = "Routes Platinum transmission requests from clients";
        private const string PluginId = "{42634013-56b7-49ee-a4d6-15f8b83185bb}";
        private const string PluginVersion = "1.0.0";
        private readonly IAgent _agent;
        private readonly ILog _logger;
        private bool _initialized;
        private IPlatinumClientRequestHandler _clientRequestHandler;
        private PlatinumConfiguration _platinumConfiguration;
        private ClientAppId _clientAppId;
        private readonly IObserver<TransmissionStatus> _observer;
        private InitializationOptions _initializationOptions;
        private InitializationState _serviceState;
        private bool _registeredWithPlatinumClientRequestHandler;
        /// <summary>
        /// Initial and maximum count of 1, so the bodies of concurrent InitializeAsync calls never
        /// overlap.
        /// </summary>
        private readonly SemaphoreSlim _initializationMutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Upper bound on how long any operation waits for the handler plugin to report Running.
        /// </summary>
        private readonly TimeSpan _pluginReadinessTimeout = TimeSpan.FromMinutes(30.0);

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatinumClientSdk"/> class.
        /// </summary>
        /// <param name="agent">The agent hosting this plugin.</param>
        public PlatinumClientSdk(IAgent agent) : this(agent, (ILog)agent.CreateLog(s_logId, typeof(PlatinumClientSdk))) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatinumClientSdk"/> class.
        /// </summary>
        /// <param name="agent">The agent hosting this plugin.</param>
        /// <param name="log">The log for logging statements.</param>
        internal PlatinumClientSdk(IAgent agent, ILog log)
        {
            _agent = agent;
            _logger = log;
            // Subscribed at construction so that a later start of the handler plugin triggers a
            // condition check. Dispose removes the subscription.
            _agent.PluginManager.PluginsStarted += PluginsStarted;
            // Created once per instance. Each status delivered to this observer is raised as
            // TransmissionStatusUpdated, with this SDK as the sender.
            _observer = new Observer<TransmissionStatus>(status => OnTransmissionStatusUpdated(new TransmissionUpdatedEventArgs(status)));
        }

        /// <summary>
        /// Default asynchronous initialization method.
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task InitializeAsync(ClientAppId appId, CancellationToken ct = default)
        {
            // Uses default InitializationOptions. The same already-initialized early return
            // applies.
            await InitializeAsync(appId, new InitializationOptions(), ct);
        }

        /// <summary>
        /// Asynchronously initialize the client framework's entire Platinum service.
        /// </summary>
        /// <param name="appId">Unique identifier for this instance of the client application</param>
        /// <param name="initializationOptions">Initialization options to inject into the service</param>
        /// <param name="ct">The cancellation token to observe.</param>
        /// <returns>Task</returns>
        public async Task InitializeAsync(ClientAppId appId, InitializationOptions initializationOptions, CancellationToken ct = default)
        {
            if (appId == null)
            {
                throw new ArgumentNullException(nameof(appId));
            }

            if (initializationOptions == null)
            {
                throw new ArgumentNullException(nameof(initializationOptions));
            }

            // Unlocked fast path. The flag is checked again once the semaphore is held.
            if (_initialized)
            {
                return;
            }

            // Admits one initializer at a time. The finally block releases it on every path,
            // including failure and the early return below.
            await _initializationMutex.WaitAsync(ct).ConfigureAwait(false);

            try
            {
                // Checked again because another caller may have finished initialization while this
                // one waited for the semaphore.
                if (_initialized)
                {
                    return;
                }

                _logger.Info($"Initializing {GetType().Name}...");

                // Waits until the handler plugin has reported the Running condition before any
                // remote call below is made.
                await EnsureReadinessAsync(ct).ConfigureAwait(false);

                // Remote the plugin method but don't use this immediately
                // (required to trigger passthrough proxy initialization)
                await _clientRequestHandler
                    .GetApplicationNameAsync(appId, ct)
                    .ConfigureAwait(false);

                // A false result is treated as refusal and aborts initialization. An app that is
                // already registered counts as success, so registering the same app id again does
                // not fail.
                try
                {
                    var isAppRegistered = await _clientRequestHandler
                        .RegisterAsync(appId, ct)
                        .ConfigureAwait(false);

                    if (!isAppRegistered)
                    {
                        throw new DtpException("Unauthorized client application");
                    }
                }
                catch (ClientAlreadyRegisteredException)
                {
                    // NOP.
                }

                // Subscribe and unsubscribe calls read the id from this field, while the other
                // calls read it from _platinumConfiguration. Both hold the same appId.
                _clientAppId = appId;

                // Registers the observer built in the constructor, which raises
                // TransmissionStatusUpdated for each status delivered to it.
                await _clientRequestHandler
                    .RegisterObserverAsync(appId, _observer, ct)
                    .ConfigureAwait(false);

                // Every send, query and proxy call passes this object, so those calls need
                // InitializeAsync to have completed. Readiness alone does not set it.
                _platinumConfiguration = new PlatinumConfiguration(
                    new ClientInformation(
                        appId,
                        _agent.ProductName,
                        _agent.ProductVersion),
                    new Guid(PluginId),
                    PluginVersion);

                _initializationOptions = initializationOptions;
                _platinumConfiguration.InitializationOptions = initializationOptions;

                // Set last, so a failure in any step above leaves it false and the next
                // InitializeAsync call runs every step again.
                _initialized = true;

                _logger.Info($"{GetType().Name} initialization complete");
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so the caller sees the original exception,
                // including an OperationCanceledException from ct.
                _logger.Error(ex, $"{GetType().Name} failed to initialize");
                throw;
            }
            finally
            {
                _initializationMutex.Release();
            }
        }

        /// <summary>
        /// Gets a <see cref="AgentPluginInfo"/> structure which contains information about this
        /// plugin.
        /// </summary>
        /// <returns>The PlatinumClientSdk plugin information.</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Mirrors the constants used in the Plugin attribute. PluginApiVersion reuses the
            // plugin version.
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDescription,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true
            };
        }

        public void OnStartPlugin()
        {
            // The proxy is created here rather than in the constructor. InitializeAsync and every
            // operation use it.
            _clientRequestHandler = CreateRemotePluginProxy();
            // OnStartPlugin is synchronous, so the condition check runs unawaited. The
            // continuation logs a failure instead of leaving the exception unobserved.
            CheckPlatinumClientRequestHandlerCondition().ContinueWith(t => _logger.Error(t.Exception, $"{GetType().Name} failed to check plugin condition"), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void OnStopPlugin()
        {
            // Only an initialized instance has registered an observer, and only then does
            // _platinumConfiguration hold the app id used here.
            if (_initialized)
            {
                // The returned task is not awaited, so stopping does not wait for the
                // unregistration to finish.
                _clientRequestHandler.UnregisterObserverAsync(_platinumConfiguration.ClientInfo.ClientAppId, default).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Occurs when a transmission's status is updated.
        /// </summary>
        public event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        /// <summary>
        /// Occurs when the initialization state of the platinum service has been updated.
        /// </summary>
        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <summary>
        /// Private property wrapping _serviceState so that state changes notify subscribers. Assign
        /// through this property, not the field.
        /// </summary>
        private InitializationState _initializationState
        {
            get
            {
                return _serviceState;
            }

            // Every assignment other than Unknown raises InitializationStateNotification, even
            // when the value is unchanged. Unknown is stored without notifying anyone.
            set
            {
                _serviceState = value;

                if (_serviceState == InitializationState.Unknown)
                {
                    return;
                }

                InitializationStateNotification?.Invoke(this, new InitializationStateEventArgs(_serviceState));
            }
        }

        /// <summary>
        /// Gets the current initializtion state.
        /// </summary>
        /// <returns>the current initializtion state.</returns>
        public Task<InitializationState> GetCurrentInitializationStateAsync()
        {
            // Returns the cached state without any remote query. EnsureReadinessAsync polls this
            // once a second.
            return Task.FromResult(_initializationState);
        }

        /// <summary>
        /// Get the status of a specific transmission.
        /// </summary>
        /// <param name="transmissionId">the id of the transmission.</param>
        /// <param name="ct">the cancellation token to observe for cancelling.</param>
        /// <returns>returns the transmission status.</returns>
        public async Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            // Reads the app id through _platinumConfiguration, so InitializeAsync must have
            // completed. Readiness alone leaves that field null.
            return await _clientRequestHandler.QueryCurrentTransmissionStatusAsync(_platinumConfiguration.ClientInfo.ClientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a heartbeat message to Torritix.
        /// </summary>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> HeartbeatAsync(DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            // This and every operation below wait for readiness, then pass the stored
            // _platinumConfiguration to the handler.
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.HeartbeatAsync(_platinumConfiguration, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event using a string event tag.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>The id of the transmission.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and boolean event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventState">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns></returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventState, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and double event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and string event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, string eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and key-value pair event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Ping the service one time.
        /// </summary>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> OneTimePingAsync(DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.OneTimePingAsync(_platinumConfiguration, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a heartbeat message to Torritix.
        /// </summary>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> HeartbeatAsync(DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.HeartbeatAsync(_platinumConfiguration, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event using a string event tag.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and boolean event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventState">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, bool eventState, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventState, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and double event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, double eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and string event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, string eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Send an event with a string event tag and key-value pair event value.
        /// </summary>
        /// <param name="eventTag">The string event tag.</param>
        /// <param name="eventValue">An event value to send.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> LogEventAsync(string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.LogEventAsync(_platinumConfiguration, eventTag, eventValue, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Ping the service one time.
        /// </summary>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task<TransmissionId> OneTimePingAsync(DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.OneTimePingAsync(_platinumConfiguration, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Upload a text log file.
        /// </summary>
        /// <param name="logFilePath">Path to the log file. This file is presumed to be a text file comprising one or more log messages.</param>
        /// <param name="customMetadata">Custom metadata describing the log file.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="ct">Cancellation Token</param>
        public async Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.UploadTextLogFileAsync(_platinumConfiguration, logFilePath, customMetadata, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Upload a text log file.
        /// </summary>
        /// <param name="logFilePath">Path to the log file. This file is presumed to be a text file comprising one or more log messages.</param>
        /// <param name="customMetadata">Custom metadata describing the log file.</param>
        /// <param name="dataClassificationId">The data classification associated with the content.</param>
        /// <param name="transmissionOption">The method for sending the data.</param>
        /// <param name="ct">Cancellation Token</param>
        public async Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            return await _clientRequestHandler.UploadTextLogFileAsync(_platinumConfiguration, logFilePath, customMetadata, dataClassificationId, transmissionOption, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribe to updates about the status of this transmission.
        /// </summary>
        /// <param name="transmissionId">Unique identifier for the transmission to monitor.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            // Uses _clientAppId, which stays null until InitializeAsync has completed.
            await _clientRequestHandler.SubscribeToTransmissionUpdatesAsync(_clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Unsubscribe from updates about the status of this transmission.
        /// </summary>
        /// <param name="transmissionId">Unique identifier for the transmission to monitor.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task UnsubscribeFromTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            await _clientRequestHandler.UnsubscribeFromTransmissionUpdatesAsync(_clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// This method will configure the service's custom network settings pertaining to proxy.
        /// Both WinHttp and .NET proxy settings will be updated when using this method.
        /// </summary>
        /// <param name="proxySettings">Custom proxy network settings to encapsulate in an immutable structure.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            await _clientRequestHandler.ApplyProxySettingsAsync(_platinumConfiguration, proxySettings, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets the service's custom network settings pertaining to proxy.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A task; use await.</returns>
        public async Task ResetProxySettingsAsync(CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct).ConfigureAwait(false);

            await _clientRequestHandler.ResetProxySettingsAsync(_platinumConfiguration, ct).ConfigureAwait(false);
        }

        // Purposely split out for dependecy injection during testing
        internal virtual IPlatinumClientRequestHandler CreateRemotePluginProxy()
        {
            return RemotePluginProxy.Create<IPlatinumClientRequestHandler>(_agent);
        }

        private void PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Only a start batch that includes the handler plugin triggers a recheck. Other plugin
            // starts are ignored.
            if (e.ChangedPlugins.OfType<IPlatinumClientRequestHandler>().Any())
            {
                CheckPlatinumClientRequestHandlerCondition().ContinueWith(t => _logger.Error(t.Exception, $"{GetType().Name} failed to check plugin condition"), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Runs on every condition change of the handler plugin. It reads the current condition
        /// again rather than relying on the event arguments.
        /// </summary>
        private void PlatinumClientRequestHandlerPluginConditionChangeHandler(object sender, EventArgs e)
        {
            CheckPlatinumClientRequestHandlerCondition().ContinueWith(t => _logger.Error(t.Exception, $"{GetType().Name} failed to check plugin condition"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Maps the handler plugin's current condition onto the initialization state: Running gives
        /// Initialized, and any other condition gives NotInitialized. If the plugin is not found,
        /// the state is left as it was.
        /// </summary>
        private async Task CheckPlatinumClientRequestHandlerCondition()
        {
            var pluginManager = _agent.PluginManager;
            var pluginConditionNotification = await pluginManager.FindPluginByTypeAsync<IPlatinumClientRequestHandler>().ConfigureAwait(false);

            if (pluginConditionNotification != null)
            {
                var pluginCondition = await pluginConditionNotification.CurrentConditionAsync().ConfigureAwait(false);

                // The flag keeps the change handler subscribed only once, however often this check
                // runs from plugin start, PluginsStarted and condition changes.
                if (!_registeredWithPlatinumClientRequestHandler)
                {
                    pluginConditionNotification.PluginConditionChangeHandler += PlatinumClientRequestHandlerPluginConditionChangeHandler;
                    _registeredWithPlatinumClientRequestHandler = true;
                }

                // When the Client Request Handler plugin is in the the Running condition, the asynchronous versions of the properties will not return null.
                if (pluginCondition is PluginRunningCondition)
                {
                    // This assignment is what releases callers waiting in EnsureReadinessAsync.
                    _initializationState = InitializationState.Initialized;
                }
                else
                {
                    // Callers of any operation now wait until a later check sees Running, or until
                    // their wait times out.
                    _initializationState = InitializationState.NotInitialized;
                }
            }
        }

        private void OnTransmissionStatusUpdated(TransmissionUpdatedEventArgs e)
        {
            TransmissionStatusUpdated?.Invoke(this, e);
        }

        /// <summary>
        /// Polls the initialization state once a second until it reads Initialized, for at most
        /// _pluginReadinessTimeout. With 30 minutes that is roughly 1,800 polls. Every public
        /// operation awaits this first, so a call made while the handler plugin is not running
        /// blocks instead of failing at once. It ends with a TimeoutException when the window runs
        /// out, or with OperationCanceledException when ct is cancelled.
        /// </summary>
        private async Task EnsureReadinessAsync(CancellationToken ct)
        {
            DateTime stopTime = DateTime.UtcNow.Add(_pluginReadinessTimeout);
            while (DateTime.UtcNow < stopTime)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    TimeSpan waitTime = TimeSpan.FromSeconds(1);

                    InitializationState state = await GetCurrentInitializationStateAsync().ConfigureAwait(false);
                    if (state == InitializationState.Initialized)
                    {
                        break;
                    }

                    // If ct is cancelled during this delay, the catch below swallows the
                    // exception. The ThrowIfCancellationRequested at the top of the next pass is
                    // what surfaces it.
                    await Task.Delay(waitTime, ct).ConfigureAwait(false);
                }
                catch (Exception) { }

                // This check runs after every pass, including passes whose body threw, so the
                // deadline ends the wait with a TimeoutException.
                if (stopTime - DateTime.UtcNow <= TimeSpan.Zero)
                {
                    throw new TimeoutException("The operation has timed out.");
                }
            }

            // This is reached by the break, or by the deadline passing between the check above and
            // the loop condition. The state is read again so that only a confirmed Initialized
            // returns normally.
            InitializationState finalState = await GetCurrentInitializationStateAsync().ConfigureAwait(false);
            if (finalState != InitializationState.Initialized)
            {
                throw new TimeoutException("The operation has timed out before completion.");
            }
        }

        ///<inheritdoc cref="IDisposable"/>
        public void Dispose()
        {
            // The flag is cleared only when _clientRequestHandler is set, which happens once
            // OnStartPlugin has run.
            if (_registeredWithPlatinumClientRequestHandler)
            {
                IFrameworkPluginConditionNotification pluginConditionNotification = _clientRequestHandler;
                if (pluginConditionNotification != null)
                {
                    pluginConditionNotification.PluginConditionChangeHandler -= PlatinumClientRequestHandlerPluginConditionChangeHandler;
                    _registeredWithPlatinumClientRequestHandler = false;
                }
            }

            // Pairs with the subscription made in the constructor.
            _agent.PluginManager.PluginsStarted -= PluginsStarted;
        }
    }
}
