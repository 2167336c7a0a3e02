using System;
using System.Security;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    /// <summary>
    /// Network proxy settings.
    /// </summary>
    [Serializable]
    public class NetworkProxySettings
    {
        /// <summary>
        /// Creates network proxy settings.
        /// </summary>
        /// <param name="host">host</param>
        /// <param name="port">port</param>
        /// <param name="domain">domain</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public NetworkProxySettings(string host, int port, string domain, string username, SecureString password)
        {
            // Nothing is validated: the port is not range-checked and any argument may be null.
            Host = host;
            Port = port;
            Domain = domain;
            Username = username;
            // The SecureString is kept by reference, so disposing it elsewhere affects these
            // settings. In JSON it is written as plain text through SecureStringJsonConverter.
            Password = password;
        }

        /// <summary>
        /// Host name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Domain name.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public SecureString Password { get; set; }
    }
}
