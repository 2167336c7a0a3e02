using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace utilities
{
	/// <summary>
	/// Summary description for OSInfo.
	/// </summary>
	public class OSInfo
	{
		public int Index { get; set; }
        public string Code { get; set; }
        public string SubCode { get; set; }
        public List<string> Locales { get; set; }
        public List<WimInfo> Wim { get; set; }//wim info

        /// <summary>
        /// When set variable in dictionary or list, distinct these by override Equals && GetHashCode
        /// http://stackoverflow.com/questions/8831052/c-sharp-overriding-the-equals-method
        /// http://stackoverflow.com/questions/891354/c-sharp-hashset-custom-equality-function
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Comparing exact runtime types means a subclass instance never equals a base OSInfo.
            // This keeps Equals symmetric.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            OSInfo os = obj as OSInfo;

            // Identity is Code, SubCode and Index only, compared case-sensitively. Locales and Wim
            // do not take part.
            return os != null && string.Equals(this.Code, os.Code) && string.Equals(this.SubCode, os.SubCode) && this.Index == os.Index;
        }
        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal objects always hash alike.
            // For example, Code "W", SubCode "X", Index 2 hashes the text "W:X:2".
            string hashString = string.Format("{0}:{1}:{2}", Code, SubCode, Index);
            return hashString.GetHashCode();
        }
    }

    public class OSInfoOperation {

        private const string AnyLanguage = "any";
        /// <summary>
        /// Returns the first entry whose Code and SubCode match and that has a locale starting with
        /// lang. Otherwise it returns the first such entry listing "any". A null list or no match
        /// gives null.
        /// </summary>
        public static OSInfo FilterOutImage(List<OSInfo> osList, string lang, string os, string subos)
        {
            OSInfo anyOSInfo = null;
            OSInfo selectedOSInfo = null;
            if (osList != null)
            {
                // 1. Filter by OS Code and SubCode to find the locale based os list
                foreach (var osInfo in osList)
                {
                    var locales = osInfo.Locales;
                    // OS and sub-OS codes match ignoring case. Entries with null or empty Locales
                    // are never candidates.
                    if (locales != null && locales.Any() && string.Compare(os, osInfo.Code, true) == 0
                        && string.Compare(subos, osInfo.SubCode, true) == 0)
                    {
                        // 2. try to find the exact system language locale based os Wim data or "any" matched locale based os wim data/
                        if (osInfo.Locales.Exists(e => { return e.StartsWith(lang, StringComparison.OrdinalIgnoreCase); }))
                        {
                            selectedOSInfo = osInfo;
                            // A language match wins even if an "any" entry appeared earlier in the
                            // list.
                            break;
                        }
                        // Only the first matching "any" entry is kept as the fallback.
                        if (anyOSInfo == null)
                        {
                            if (osInfo.Locales.Exists(e => { return e.ToLower() == AnyLanguage; }))
                            {
                                anyOSInfo = osInfo;
                            }
                        }
                    }
                }

                if (selectedOSInfo == null && anyOSInfo != null)
                    selectedOSInfo = anyOSInfo;
            }           
            return selectedOSInfo;
        }
    }
}
