using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    ///<summary>Handles all requests to <see cref="IPlatinum"/> plugin from client applications</summary>
    public interface IPlatinumClientRequestHandler: IPlatinum, IFrameworkPluginConditionNotification
    {
        /// <summary>
        /// Registers the use of the platinum service for the specific Teleport directory id.
        /// </summary>
        Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Unregisters and donates tokens for the application.
        /// </summary>
        Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Gets the name associated with the specified client ID.
        /// </summary>
        /// <param name="clientAppId">The client Id of the application to check.</param>
        /// <returns>The application associated with the client Id.</returns>
        Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Registers an observer to receive status updates on transmission id
        /// </summary>
        /// <param name="observer">Observer that will receive updates</param>
        /// <param name="clientAppId">the client app id</param>
        Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct);
        /// <summary>
        /// subscribes an observer to status updates on transmission id
        /// </summary>
        /// <param name="transmissionId">transmission id to check status of</param>
        /// <param name="clientAppId">the client app id</param>
        Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

        /// <summary>
        /// unsubscribes an observer from status updates on transmission id
        /// </summary>
        /// <param name="transmissionId">transmission id to check status of</param>
        /// <param name="clientAppId">the client app id</param>
        Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

        /// <summary>
        /// Unregisters the observer receiving status updates on transmission id
        /// </summary>
        /// <param name="clientAppId">the client app id</param>
        Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct);
        /// <summary>
        /// Returns the current transmission status history
        /// </summary>
        /// <param name="clientAppId">the client app id</param>
        Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Gets current transmission status for id
        /// </summary>
        /// <param name="clientAppId">the client app id</param>
        /// <param name="transmissionId">Transmission id to check</param>
        Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);
    }
}
