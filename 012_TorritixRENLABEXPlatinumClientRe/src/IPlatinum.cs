using Torritix.RENLABEX.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    ///<summary>Interface to access existing Platinum functionality on client machines</summary>
    public interface IPlatinum : global::Torritix.Client.Framework.Common.IFrameworkPlugin
    {
        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
            string eventTag,
            bool eventState,
            DataClassificationId dataClassificationId,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
            string eventTag,
            double eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
            string eventTag,
            string eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
            string eventTag,
            IEnumerable<KeyValuePair<string, string>> eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(
            PlatinumConfiguration platinumConfiguration,
            string eventTag,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(
            PlatinumConfiguration platinumConfiguration,
            string eventTag,
            bool eventState,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(
            PlatinumConfiguration platinumConfiguration,
            string eventTag,
            double eventValue,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(
            PlatinumConfiguration platinumConfiguration,
            string eventTag,
            string eventValue,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to log an event or alert to Teleport
        /// </summary>
        Task<TransmissionId> LogEventAsync(
            PlatinumConfiguration platinumConfiguration,
            string eventTag,
            IEnumerable<KeyValuePair<string, string>> eventValue,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to send a one time ping to Teleport
        /// </summary>
        Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to send a one time ping to Teleport
        /// </summary>
        Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to send a heartbeat to Teleport
        /// </summary>
        Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to send a heartbeat to Teleport
        /// </summary>
        Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, TransmissionOptions transmissionOption, CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to upload log files to Teleport
        /// </summary>
        Task<TransmissionId> UploadTextLogFileAsync(
            PlatinumConfiguration platinumConfiguration,
            string logFilePath,
            IEnumerable<KeyValuePair<string, string>> customMetadata,
            DataClassificationId dataClassificationId,
            CancellationToken ct);

        /// <summary>
        /// Allow Client Platform Plug-ins to upload log files to Teleport
        /// </summary>
        Task<TransmissionId> UploadTextLogFileAsync(
            PlatinumConfiguration platinumConfiguration,
            string logFilePath,
            IEnumerable<KeyValuePair<string, string>> customMetadata,
            DataClassificationId dataClassificationId,
            TransmissionOptions transmissionOption,
            CancellationToken ct);

        ///<summary>Applies the proxy settings to the transmission</summary>
        Task ApplyProxySettingsAsync(
            PlatinumConfiguration platinumConfiguration,
            NetworkProxySettings proxySettings,
            CancellationToken ct);

        ///<summary>Resets the proxy settings (turns proxy off)</summary>
        Task ResetProxySettingsAsync(
            PlatinumConfiguration platinumConfiguration,
            CancellationToken ct);
    }
}
