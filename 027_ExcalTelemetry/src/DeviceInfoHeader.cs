/*
 * Collects a snapshot of machine facts (service tag, platform, locale, browser, OS, disk, memory,
 * BIOS, CPU, region, .NET version) into a dictionary when it is constructed. ToString flattens it
 * into "key=value" pairs separated by semicolons and skips blank values, so missing facts simply
 * drop out of the header string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using utilities;

namespace Excal.Telemetry
{
    /// <summary>
    /// Flexible Key Value structure,
    /// key - string,
    /// value - string,
    /// </summary>
    public class DeviceInfoHeader : Dictionary<string, string>
    {
        public DeviceInfoHeader()
        {
            // The constructor fills the entries; calling Init again on the same instance throws
            // ArgumentException because Dictionary.Add rejects keys that are already present.
            Init();
        }

        public void Init()
        {
            Add("st", SystemInfo.GetServiceTag());
            Add("pn", SystemInfo.GetPlatformName());
            Add("pid", SystemInfo.GetPlatformID());
            Add("eula", (0).ToString());

            Add("lc", CultureInfo.CurrentCulture.Name);
            string browser = SystemInfo.GetDefBrowser();
            // Browser name and version are added only when a default browser path is found;
            // GetVersionInfo throws FileNotFoundException if that path does not exist.
            if (!String.IsNullOrEmpty(browser))
            {
                FileVersionInfo file = FileVersionInfo.GetVersionInfo(browser);
                Add("bn", file.ProductName);
                Add("bv", file.ProductVersion);
            }
            Add("ostype", SystemInfo.GetOsType());
            Add("osver", SystemInfo.GetOsVer());
            Add("osother", SystemInfo.GetOsSKU());//<-OS SKU
            Add("gbf", SystemInfo.GetMainDriveFreeSize().ToString());
            Add("m", SystemInfo.GetTotalMemSize().ToString());
            Add("ocd", SystemInfo.GetOOBETimeStamp());
            Add("br", SystemInfo.GetBiosVersion());
            Add("cpu", SystemInfo.GetProcessorName());
            Add("geoid", RegionInfo.CurrentRegion.GeoId.ToString());
            Add("dnv", SystemInfo.GetLatestDNetVer());//<-.NET Version
        }

        public override string ToString()
        {
            string content = String.Empty;

            foreach (KeyValuePair<string, string> kv in this)
            {
                // Null, empty and whitespace-only values are skipped. For example, {st=ABC, pn="
                // ", lc=en-US} becomes "st=ABC;lc=en-US", in enumeration order.
                if (!String.IsNullOrEmpty(kv.Value) && !String.IsNullOrWhiteSpace(kv.Value))
                    content += String.Format(@"{0}={1};", kv.Key, kv.Value);
            }
            // Strips the trailing separator; TrimEnd removes every trailing ';', including ones
            // that end the last value.
            content = content.TrimEnd(';');
            return content;
        }

        public static DeviceInfoHeader Build()
        {
            DeviceInfoHeader header  = new DeviceInfoHeader();
            return header;
        }
    }
}
