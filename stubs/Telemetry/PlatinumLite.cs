// Working replacement for the maker's Platinum Lite SDK (Torritix.RENLABEX.Client.PlatinumLite), the telemetry
// client of the Service OS: it reads the device registration that PlatinumLiteHelper exported for the environment
// (Production or Staging) and posts each event as JSON to that environment's Astra server. Only what 028 calls.
// Compiled into SARemediation.dll, since it takes the library's PlatinumConfiguration and DataClassificationId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.RENLABEX.Client.PlatinumLiteHelper;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.Client.PlatinumLite
{
    /// <summary>The SDK's log; the application hands in its own.</summary>
    public abstract class Logger
    {
        public abstract void Debug(string msg);

        public abstract void Error(string msg);

        public abstract Logger Info(string msg);

        public abstract void Warn(string msg);
    }

    public interface IPlatinumLiteClientSdk
    {
        Task InitializeAsync(PlatinumConfiguration configuration, DirectoryInfo registrationFolder, string environmentName, CancellationToken ct);

        Task<TransmissionId> LogEventAsync(string eventName, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct);
    }

    public class PlatinumLiteClientSdk : IPlatinumLiteClientSdk
    {
        private readonly Logger _logger;
        private PlatinumConfiguration _configuration;
        private DeviceRegistration _registration;

        public PlatinumLiteClientSdk(Logger logger, string registrationFolder)
        {
            _logger = logger;
        }

        /// <summary>Reads &lt;folder&gt;/&lt;environment&gt;.json; throws when the device is not registered there.</summary>
        public Task InitializeAsync(PlatinumConfiguration configuration, DirectoryInfo registrationFolder, string environmentName, CancellationToken ct)
        {
            string file = Path.Combine(registrationFolder.FullName, environmentName + ".json");
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("No device registration for " + environmentName + " in " + registrationFolder.FullName);
            }

            _registration = JsonConvert.DeserializeObject<DeviceRegistration>(File.ReadAllText(file));
            _configuration = configuration;
            _logger.Info("PlatinumLite: registered device " + _registration.DeviceId + " for " + environmentName);
            return Task.CompletedTask;
        }

        /// <summary>Posts the event to the registration's Astra server; throws when it can't be sent.</summary>
        public Task<TransmissionId> LogEventAsync(string eventName, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct)
        {
            Uri server = _registration?.Profile?.AstraServerUrl;
            if (server == null)
            {
                throw new InvalidOperationException("PlatinumLite: no server to send " + eventName + " to");
            }

            var transmissionId = new TransmissionId(Guid.NewGuid());
            string body = JsonConvert.SerializeObject(new
            {
                TransmissionId = transmissionId.Id,
                DeviceId = _registration.DeviceId,
                ClientAppId = _configuration.ClientInfo.ClientAppId.Id,
                _configuration.ClientInfo.ApplicationName,
                _configuration.ClientInfo.ApplicationVersion,
                _configuration.PluginId,
                EventName = eventName,
                DataClassification = dataClassificationId.ToString(),
                Values = eventValue.GroupBy(kv => kv.Key).ToDictionary(g => g.Key, g => g.Last().Value),
            });
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadData(server, "POST", Encoding.UTF8.GetBytes(body));
            }

            _logger.Debug("PlatinumLite: sent " + eventName + " as " + transmissionId);
            return Task.FromResult(transmissionId);
        }
    }
}
