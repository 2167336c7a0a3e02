// Working replacement for the maker's Platinum Lite helper SDK (Torritix.RENLABEX.Client.PlatinumLiteHelper): in
// Windows, beside the client-framework agent, it exports the device's registration to a folder (the support
// partition's telemetry\RENLABEXLiteHelperData) where the Service OS's Platinum Lite SDK finds it. Only what 028
// calls. The stand-in knows no production servers: the production registration names none, a staging one names
// the servers of its profile. Compiled into SARemediation.dll beside PlatinumLite.cs.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.RENLABEX.Client.PlatinumLiteHelper
{
    /// <summary>The servers of one environment (Production, Staging).</summary>
    public class EnvironmentProfile
    {
        public string Name { get; set; }
        public Uri DmfServerUrl { get; set; }
        public Uri AstraServerUrl { get; set; }
    }

    public interface IPlatinumLiteClientHelperSdk
    {
        Task InitializeAsync(CancellationToken ct);

        Task ExportDeviceRegistrationAsync(string path, CancellationToken ct);

        Task ExportDeviceRegistrationAsync(string path, EnvironmentProfile profile, CancellationToken ct);
    }

    public class PlatinumLiteClientHelperSdk : IPlatinumLiteClientHelperSdk
    {
        private readonly IAgent _agent;
        private Guid _deviceId;

        public PlatinumLiteClientHelperSdk(IAgent agent)
        {
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
        }

        public Task InitializeAsync(CancellationToken ct)
        {
            _deviceId = Guid.NewGuid();
            return Task.CompletedTask;
        }

        public Task ExportDeviceRegistrationAsync(string path, CancellationToken ct)
            => ExportDeviceRegistrationAsync(path, new EnvironmentProfile { Name = "Production" }, ct);

        /// <summary>Writes &lt;path&gt;/&lt;profile name&gt;.json, the registration that PlatinumLiteClientSdk reads.</summary>
        public Task ExportDeviceRegistrationAsync(string path, EnvironmentProfile profile, CancellationToken ct)
        {
            if (_deviceId == Guid.Empty)
            {
                throw new InvalidOperationException("InitializeAsync has not run");
            }

            var registration = new DeviceRegistration
            {
                DeviceId = _deviceId,
                ProductName = _agent.ProductName,
                ProductVersion = _agent.ProductVersion,
                Profile = profile,
            };
            File.WriteAllText(Path.Combine(path, profile.Name + ".json"), JsonConvert.SerializeObject(registration));
            return Task.CompletedTask;
        }
    }

    /// <summary>What the helper exports and the Lite SDK reads.</summary>
    public class DeviceRegistration
    {
        public Guid DeviceId { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public EnvironmentProfile Profile { get; set; }
    }
}
