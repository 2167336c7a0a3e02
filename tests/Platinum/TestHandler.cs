using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.RENLABEX.Common;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Exceptions;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;

namespace Tests.Platinum
{
    /// <summary>
    /// The Platinum request handler that the agent holds (the real one lives in the agent): registers
    /// clients, queues each transmission with a new TransmissionId and tells the client's observer.
    /// </summary>
    internal sealed class TestHandler : IPlatinumClientRequestHandler
    {
        private readonly ConcurrentDictionary<TransmissionId, TransmissionStatus> _transmissions = new ConcurrentDictionary<TransmissionId, TransmissionStatus>();
        private readonly ConcurrentDictionary<ClientAppId, IObserver<TransmissionStatus>> _observers = new ConcurrentDictionary<ClientAppId, IObserver<TransmissionStatus>>();
        private PluginCondition _condition;

        public TestHandler(bool running = true)
        {
            _condition = running ? new PluginRunningCondition() : new PluginCondition();
        }

        public event EventHandler PluginConditionChangeHandler;

        public ConcurrentDictionary<ClientAppId, bool> Registered { get; } = new ConcurrentDictionary<ClientAppId, bool>();

        public ConcurrentQueue<(PlatinumConfiguration Configuration, string What)> Sent { get; } = new ConcurrentQueue<(PlatinumConfiguration, string)>();

        public bool RefuseRegistration { get; set; }

        public void Run()
        {
            _condition = new PluginRunningCondition();
            PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
        }

        public Task<PluginCondition> CurrentConditionAsync() => Task.FromResult(_condition);

        public Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct)
        {
            if (!Registered.TryAdd(clientAppId, true))
                throw new ClientAlreadyRegisteredException(clientAppId + " is registered");
            return Task.FromResult(!RefuseRegistration);
        }

        public Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(Registered.TryRemove(clientAppId, out _));

        public Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(clientAppId.ToString());

        public Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct)
        {
            _observers[clientAppId] = observer;
            return Task.CompletedTask;
        }

        public Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(_observers.TryRemove(clientAppId, out _));

        public Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct) => Task.CompletedTask;

        public Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct) => Task.CompletedTask;

        public Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult<IEnumerable<TransmissionStatus>>(_transmissions.Values);

        public Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
            => _transmissions.TryGetValue(transmissionId, out TransmissionStatus status) ? Task.FromResult(status) : throw new TransmissionIdNotFoundException(transmissionId);

        private Task<TransmissionId> Transmit(PlatinumConfiguration configuration, string what)
        {
            var status = new TransmissionStatus(new TransmissionId(Guid.NewGuid()), Transmitter.Astra, TransmissionState.Queued);
            _transmissions[status.Id] = status;
            Sent.Enqueue((configuration, what));
            if (configuration != null && _observers.TryGetValue(configuration.ClientInfo.ClientAppId, out var observer))
                observer.OnNext(status);
            return Task.FromResult(status.Id);
        }

        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, DataClassificationId d, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, bool eventState, DataClassificationId d, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, double eventValue, DataClassificationId d, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, string eventValue, DataClassificationId d, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId d, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, bool eventState, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, double eventValue, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, string eventValue, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration c, string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, eventTag);
        public Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration c, DataClassificationId d, CancellationToken ct) => Transmit(c, "OneTimePing");
        public Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration c, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, "OneTimePing");
        public Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration c, DataClassificationId d, CancellationToken ct) => Transmit(c, "Heartbeat");
        public Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration c, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, "Heartbeat");
        public Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration c, string logFilePath, IEnumerable<KeyValuePair<string, string>> m, DataClassificationId d, CancellationToken ct) => Transmit(c, logFilePath);
        public Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration c, string logFilePath, IEnumerable<KeyValuePair<string, string>> m, DataClassificationId d, TransmissionOptions o, CancellationToken ct) => Transmit(c, logFilePath);
        public Task ApplyProxySettingsAsync(PlatinumConfiguration c, NetworkProxySettings proxySettings, CancellationToken ct) => Task.CompletedTask;
        public Task ResetProxySettingsAsync(PlatinumConfiguration c, CancellationToken ct) => Task.CompletedTask;
    }
}
