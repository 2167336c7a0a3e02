using System;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Client identification data.
    /// </summary>
    [Serializable]
    public class ClientInformation
    {
        /// <summary>
        /// The client identifier.
        /// </summary>
        public ClientAppId ClientAppId { get; }

        /// <summary>
        /// The name of the client application.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// The version of the client.
        /// </summary>
        public string ApplicationVersion { get; }

        /// <summary>
        /// Creates instance of client information.
        /// </summary>
        /// <param name="clientAppId">client application ID</param>
        /// <param name="applicationName">client application name</param>
        /// <param name="applicationVersion">client application version</param>
        [JsonConstructor]
        public ClientInformation(ClientAppId clientAppId, string applicationName, string applicationVersion)
        {
            // Values are stored as given, with no null or format checks. The properties have no
            // setters, so Json.NET must bind these constructor parameters by name through the
            // JsonConstructor attribute.
            ClientAppId = clientAppId;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        } 
    }
}
