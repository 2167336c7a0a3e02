using System.Management;
using System.Xml.Serialization;
using NativeWrapper;


namespace utilities
{
	/// <summary>
	/// Summary description for WimInfo.
	/// </summary>
	public class WimInfo
	{
        /// <summary>
        /// Both values are plain strings and are not checked here.
        /// </summary>
        public string Signature { get; set; }
        public string Url { get; set; }
    }
}
