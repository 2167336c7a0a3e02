/*
 * Holds one configuration setting as a pair of settable name and value strings.
 */
namespace Torritix.ServiceOS
{

    public class ConfigInfo
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
