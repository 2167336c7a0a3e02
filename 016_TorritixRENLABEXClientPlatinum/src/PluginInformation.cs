/*
 * Holds the plugin's identifier string and version as compile-time constants.
 */
namespace Torritix.RENLABEX.Client.Platinum
{
    public struct PluginInformation
    {
        public const string Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}";
        public const string Version = "1.0.0";
    }
}
