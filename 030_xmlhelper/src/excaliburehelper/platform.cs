/*
 * Holds one driver record for each platform ID, filled by DriverBundle.
 */
namespace excaliburehelper
{
    public class Platform
    {
        public string BiosID;
        public uint Revision;
        public string Category;
        public string URL;
        public string Sha256;
    }
}
