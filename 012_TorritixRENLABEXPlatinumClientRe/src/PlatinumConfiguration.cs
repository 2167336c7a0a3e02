/*
 * Bundles client, plugin id and plugin version for Platinum calls; only InitializationOptions can
 * change after construction.
 */
using Torritix.TechHub.Common;
using System;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// Client configuration information required for Platinum sdk calls
    /// </summary>
    public class PlatinumConfiguration
    {
        public ClientInformation ClientInfo { get; }

        public Guid PluginId { get; }

        public string PluginVersion { get; }

        /// <summary>
        /// The constructor never sets this, so it stays null until assigned.
        /// </summary>
        public InitializationOptions InitializationOptions { get; set; }

        /// <summary>
        /// Stores the arguments as given, without checks.
        /// </summary>
        public PlatinumConfiguration(ClientInformation clientInfo, Guid pluginId, string pluginVersion)
        {
            ClientInfo = clientInfo;
            PluginId = pluginId;
            PluginVersion = pluginVersion;
        }
    }
}
