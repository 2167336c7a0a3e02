/*
 * Checks through the WMI Win32_Tpm class whether the machine's TPM reports spec version 2.0 or
 * higher, and returns the parsed version through the out parameter. A failure in querying or
 * parsing is logged and returns false, with tpmVersion left empty.
 */
using LogWrapper;
using System;
using System.Linq;
using System.Management;

namespace utilities
{
    public class Win32_Utils
    {
        const string scope = @"ROOT\CIMV2\Security\MicrosoftTpm";
        const string query = "SELECT * FROM Win32_Tpm";
        public static bool IsTPMEnabled(out string tpmVersion)
        {
            bool value = false;
            string specVersion = string.Empty;
            tpmVersion = string.Empty;

            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject mObj in mos.Get())
                    {
                        // If several instances are returned, the last one's SpecVersion is kept.
                        specVersion = mObj["SpecVersion"] != null ? mObj["SpecVersion"].ToString().Trim() : string.Empty;
                    }
                }

                if (!string.IsNullOrEmpty(specVersion))
                {
                    // SpecVersion is a comma-separated list whose first item is the spec level:
                    // "2.0, 0, 1.38" gives version 2.0 and returns true, while "1.2, 2, 3" sets
                    // tpmVersion to "1.2" and returns false. A first item that is not a valid
                    // version throws and is caught below.
                    Version version = (new Version(specVersion.Split(new char[] { ',' }).First()));
                    tpmVersion = version.ToString();
                    if (version >= Version.Parse("2.0"))
                    {
                        value = true;
                    }
                }
                Logger.Info(string.Format("TPM SpecVersion : {0}, Is TPM 2.0 enabled : {1}", specVersion, value));    

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetTPMDetails Error: " + ex.Message));
            }

            return value;
        }
    }
}
