using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.RENLABEX.Common;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.Client.Platinum
{
    /// <summary>
    /// Represents a strategy for making client SDK calls.
    /// </summary>
    public interface IPlatinumClientSdk
    {
        /// <summary>
        /// Occurs when the SDK initialization state changes.
        /// </summary>
        event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <summary>
        /// Gets the current initialization state of the framework.
        /// </summary>
        /// <returns>
        /// The initialization state.
        /// </returns>
        Task<InitializationState> GetCurrentInitializationStateAsync();

        /// <summary>
        /// Initializes the framework with default options.
        /// </summary>
        /// <param name="appId">
        /// The registered application identifier.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task InitializeAsync(ClientAppId appId, CancellationToken ct = default);

        /// <summary>
        /// Initializes the framework.
        /// </summary>
        /// <param name="appId">
        /// The registered application identifier.
        /// </param>
        /// <param name="initializationOptions">
        /// The initialization options.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task InitializeAsync(ClientAppId appId, InitializationOptions initializationOptions, CancellationToken ct = default);

        /// <summary>
        /// Logs an event with default transmission options.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Logs an event with default transmission options.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventState">
        /// The boolean value associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Logs an event with default transmission options.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The numerical value associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Logs an event with default transmission options.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The string associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, string eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The key-value pair list associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">The cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventState">
        /// The boolean value associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">The cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, bool eventState, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The numerical value associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">The cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, double eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The string associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">The cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, string eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="eventTag">
        /// The custom name of the event.
        /// </param>
        /// <param name="eventValue">
        /// The key-value pair list associated with the event.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">The cancellation token.</param>
        Task<TransmissionId> LogEventAsync(string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Transmits a one-time ping with default transmission options.
        /// </summary>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> OneTimePingAsync(DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Transmits a one-time ping.
        /// </summary>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> OneTimePingAsync(DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default);

        /// <summary>
        /// Transmits a heartbeat. The framework determines if an immediate transmission is required based on configuration.
        /// </summary>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> HeartbeatAsync(DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Transmits a heartbeat. The framework determines if an immediate transmission is required based on configuration.
        /// </summary>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> HeartbeatAsync(DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default);

        /// <summary>
        /// Uploads the log file with default options.
        /// </summary>
        /// <param name="logFilePath">
        /// The fully qualified path to the log file.
        /// </param>
        /// <param name="customMetadata">
        /// The custom metadata associated with the upload.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Uploads the log file.
        /// </summary>
        /// <param name="logFilePath">
        /// The fully qualified path to the log file.
        /// </param>
        /// <param name="customMetadata">
        /// The custom metadata associated with the upload.
        /// </param>
        /// <param name="dataClassificationId">
        /// The data classification ID.
        /// </param>
        /// <param name="transmissionOption">
        /// An object encapsulating transmission options.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct = default);

        /// <summary>
        /// Gets the transmission status.
        /// </summary>
        /// <param name="transmissionId">
        /// The <see cref="TransmissionId"/>.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TransmissionStatus}"/> with the transmission status.
        /// </returns>
        Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Occurs when a transmission is updated.
        /// </summary>
        event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        /// <summary>
        /// Allows the application to receive events that are raised when the transmission status changes.
        /// </summary>
        /// <param name="transmissionId">
        /// The <see cref="TransmissionId"/>.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Allows the application to unsubscribe from receiving events that are raised when the transmission status changes.
        /// </summary>
        /// <param name="transmissionId">
        /// The <see cref="TransmissionId"/>.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task UnsubscribeFromTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Applies the proxy settings.
        /// </summary>
        /// <param name="proxySettings">
        /// The proxy settings.
        /// </param>
        /// <param name="ct">Optional cancellation token.</param>
        Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken ct = default);

        /// <summary>
        /// Resets the proxy settings.
        /// </summary>
        /// <param name="ct">Optional cancellation token.</param>
        Task ResetProxySettingsAsync(CancellationToken ct = default);
    }
}
