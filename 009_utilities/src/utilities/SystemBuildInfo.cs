///============================================================================
/// \file       SystemBuildInfo.cs
/// \brief      SystemBuildInfo implementation file.
///             
/// \details    This file defines a singleton SystemBuildInfo class. The GetInstace()
///             function will return an object with all the ver list, which could be
///             use for Win build and ver comparison/mapping.
///             To use it,
///             1. Instantiate a new class object through GetInstace()
///             2. Call 
///                 a. GetCurrenBuildName() to get current build name of current Windows 
///                 b. GetBuildVersion() to Get the build ver.
///                 c. AddBuildInfo() to Add a newly found build to existing list.
///
/// \notes      In the future, if you have any new "versioning build scope" to
///             define, use AddBuildInfo() on the singleton object to add to
///             the ver list(SysMap).
///          
///                Win10TH2Version = "10.0.10586";
///                Win10RS1Version = "10.0.14393";
///                Win10RS2Version = "10.0.15063";
///                Win10RS3Version = "10.0.16299";
///                Win10RS4Version = "10.0.17134";
///                Win10RS5Version = "10.0.17763";
///                Win1019H1Version = "10.0.18362";
///                Win1019H2Version = "10.0.18363";
///                Win1020H1Version = "10.0.19041";
///                Win1020H2Version = "10.0.19042";
///                Win1021H1Version = "10.0.19043";
///============================================================================

using System;
using System.Linq;
using System.Collections.Generic;

namespace utilities
{
    /// <summary>
    /// Singleton SystemBuildInfo class.
    /// To instatiate a new object of SystemBuildInfo class,
    /// use SystemBuildInfo.GetInstace().
    /// </summary>
    public class SystemBuildInfo
    {
        public static readonly string Win10TH2Version = "10.0.10586";
        public static readonly string Win10RS1Version = "10.0.14393";
        public static readonly string Win10RS2Version = "10.0.15063";
        public static readonly string Win10RS3Version = "10.0.16299";
        public static readonly string Win10RS4Version = "10.0.17134";
        public static readonly string Win10RS5Version = "10.0.17763";
        public static readonly string Win1019H1Version = "10.0.18362";//	19H1
        public static readonly string Win1019H2Version = "10.0.18363";//	19H2
        public static readonly string Win1020H1Version = "10.0.19041";//	20H1
        public static readonly string Win1020H2Version = "10.0.19042";//	20H2
        public static readonly string Win1021H1Version = "10.0.19043";//	21H1
        public static readonly string Win11Version = "10.0.22000";//	Win11
        
        /// <summary>
        /// Seeds the map in ascending version order, which GetCurrenBuildName relies on when it
        /// walks the entries.
        /// </summary>
        private SystemBuildInfo()
        {
            SysMap = new Dictionary<string, Version>()
                {
                    { "th2",    new Version(Win10TH2Version) },//"10.0.10586"
                    { "rs1",    new Version(Win10RS1Version) },//"10.0.14393"
                    { "rs2",    new Version(Win10RS2Version) },//"10.0.15063"
                    { "rs3",    new Version(Win10RS3Version) },//"10.0.16299"
                    { "rs4",    new Version(Win10RS4Version) },//"10.0.17134"
                    { "rs5",    new Version(Win10RS5Version) },//"10.0.17763"
                    { "19h1",   new Version(Win1019H1Version)},//"10.0.18362"
                    { "19h2",   new Version(Win1019H2Version)},//"10.0.18363"
                    { "20h1",   new Version(Win1020H1Version)},//"10.0.19041"
                    { "20h2",   new Version(Win1020H2Version)},//"10.0.19042"
                    { "21h1",   new Version(Win1021H1Version)},//"10.0.19043"
                    { "WinNext",new Version(Win11Version)}     //"10.0.22000"
                };
        }

        /// <summary> Instance function for singleton object.
        /// </summary> 
        public static SystemBuildInfo GetInstace()
        {
            // The instance is created on the first call and shared by all later callers, so
            // AddBuildInfo changes are seen by every user.
            if (_instance == null)
                _instance = new SystemBuildInfo();
            return _instance;
        }
        public const string UnknownBuild = "Unknown";
        /// <summary>
        /// Public and writable. Entries set here directly skip the one-name-per-version rule and
        /// the re-sort done by AddBuildInfo.
        /// </summary>
        public Dictionary<string, System.Version> SysMap = new Dictionary<string, System.Version>();
        private static SystemBuildInfo _instance = null;

        /// <summary>
        /// Rebuilds the map from a sequence sorted by version, so enumeration again runs from
        /// lowest to highest.
        /// </summary>
        private void sortDictionary()
        {
            Dictionary<string, System.Version> mySortDictionary = SysMap.OrderBy(o => o.Value).ToDictionary(p => p.Key, o => o.Value);
            SysMap = mySortDictionary;
        }

        private void RemoveValue(System.Version ver)
        {
            if (ver == null)
                return;
            foreach (KeyValuePair<string, System.Version> verInfo in SysMap)
            {
                if (ver.Equals(verInfo.Value))
                {
                    // Returning right after Remove stops the enumeration, which would otherwise
                    // throw because the dictionary has changed.
                    SysMap.Remove(verInfo.Key);
                    return;
                }
            }
        }
        /// <summary>
        /// Add a new build version to maping list.
        /// </summary>
        public void AddBuildInfo(string build, System.Version ver)
        {
            if (string.IsNullOrEmpty(build) || ver == null)
                return;

            // For a known name the version can only move up. A lower or equal version is ignored.
            if (SysMap.ContainsKey(build))
            {
                if (ver.CompareTo(SysMap[build]) > 0)
                {
                    SysMap[build] = ver;
                }
            }
            else
            {
                // force build and ver pair to 1:1
                if (SysMap.ContainsValue(ver))
                {
                    //Remove with key
                    RemoveValue(ver);
                }
                SysMap.Add(build, ver);

                //sorted
                sortDictionary();
            }
        }

        /// <summary>
        /// Compare current build version with database.
        /// Return build name string. If fail, return unknown.
        /// </summary>
        public string GetCurrenBuildName(System.Version ver)
        {
            string Res = UnknownBuild;

            if (ver != null && SysMap.Count > 0)
            {
                // Cuts the version to three parts before comparing. Version.CompareTo ranks
                // 10.0.19041.1 above 10.0.19041, so a revision number would otherwise prevent the
                // exact match with 20h1.
                string verString = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();

                Version curVer;
                // A two-part version has Build -1, which gives a string like "10.0.-1" that does
                // not parse. The version as passed in is then compared instead.
                if (!Version.TryParse(verString, out curVer))
                {
                    curVer = ver;
                }

                Dictionary<string, Version>.Enumerator em = SysMap.GetEnumerator();
                int idx = 0;
                while (em.MoveNext())
                {
                    int result = curVer.CompareTo(em.Current.Value);

                    if (result == 0)// exact match
                    {
                        Res = em.Current.Key;
                        break;
                    }
                    else if (result < 0)// curVer < em.Value
                    {
                        // A version that falls between two entries gets the name of the higher
                        // one: 10.0.19044 lies between 21h1 and WinNext, so it returns "WinNext".
                        // A version below the first entry, such as 10.0.10240, returns Unknown. So
                        // does one above the last entry, such as 10.0.22621, because the loop ends
                        // without a match.
                        if (idx > 0)
                            Res = em.Current.Key;
                        break;
                    }
                    idx++;
                }
                em.Dispose();
            }
            return Res;
        }

        /// <summary>
        /// Look up build name in database.
        /// Return build version. If fail, return null.
        /// </summary>
        public Version GetBuildVersion(string build)
        {
            Version Ver = null;
            // Lookup is by exact, case-sensitive name. Null, blank or unknown names return null.
            if (!string.IsNullOrWhiteSpace(build) &&
                SysMap.ContainsKey(build))
            {
                Ver = SysMap[build];
            }
            return Ver;
        }

    }
}
