/*
 * Loads key/value settings from XML files into a lookup that ignores key case, and offers typed
 * getters over it. The constructor fixes the platform ID once. Parse then uses QuerySettings to
 * read the settings blocks for that platform and for the generic "any" platform, and merges them
 * so platform values win. _sysSettings is replaced only when the merge yields at least one entry.
 * Subclasses choose the source: either a single file in _file, which Reload re-reads, or a
 * base/override file pair. GetValue and the Get*Value helpers only read _sysSettings, and they
 * fall back to the caller's default when it is null or lacks the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Concurrent;
using System.Collections;
using System.Collections.Generic;

namespace utilities
{
    public abstract class SysSettingsParser
    {
        /// <summary>
        /// Platform name used for the generic settings block and as the fallback platform when no
        /// ID is reported; QuerySettings matches it case-insensitively.
        /// </summary>
        protected const string AnyPlatform = "any";

        #region XML nodes & Attributes
        /// <summary>
        /// Name is the attribute that carries both a platform's name and a setting's key; Setting
        /// is the element name of a single setting.
        /// </summary>
        protected const string Name = "name";
        protected const string Setting = "setting";
        #endregion

        /// <summary>
        /// Path used by the single-file Parse and by Reload; it stays null until a subclass or a
        /// Parse argument sets it.
        /// </summary>
        protected string _file = null;
        protected string _platform = null;
        /// <summary>
        /// Filled only by the two-file Parse: generic and platform-specific values, each gathered
        /// across both files before they are merged.
        /// </summary>
        protected Dictionary<string, string> _anySettings = null;
        protected Dictionary<string, string> _spSettings = null;
        /// <summary>
        /// Final merged settings with an OrdinalIgnoreCase comparer; null until a parse yields at
        /// least one entry, and left unchanged by a parse that yields none.
        /// </summary>
        protected ConcurrentDictionary<string, string> _sysSettings = null;

        public SysSettingsParser()
        {
            // Read once per instance; a null or empty ID falls back to the generic platform, so
            // only the "any" block applies.
            _platform = SMbios_utils.getPlatformID();
            if (!string.IsNullOrEmpty(_platform))
            {
                _platform = _platform.ToLower(); // sync to XML settings
            }
            else
            {
                _platform = AnyPlatform;
            }
        }

        /// <summary>
        /// Single-file load: a blank argument reuses the stored _file, otherwise the argument
        /// becomes the new _file before any check, so Reload later reads it again. Returns false
        /// when the file is missing, fails manifest verification in release builds, or cannot be
        /// loaded; otherwise returns true, even when no settings matched.
        /// </summary>
        protected virtual bool Parse(string file = null)
        {
            if(!String.IsNullOrWhiteSpace(file))
            {
                this._file = file;
            }

            LogWrapper.Logger.Debug("SysSettingsParser file: " + this._file);
            if (!System.IO.File.Exists(this._file))
            {
                LogWrapper.Logger.Warn("SysSettingsParser file not existed: " + this._file);
                return false;
            }
            //Validate _file before parsing
            if (Utils.IsReleaseBuild() && !UpdateChecker.verifyManifest(this._file, false))
            {
                LogWrapper.Logger.Error("Failed to pass system settings file signature checking: " + this._file);
                return false;
            }

            try
            {
                XDocument doc = XDocument.Load(this._file);
                // Both blocks are queried from the same document; either can come back null when
                // the expected nodes are absent.
                var result_Win = QuerySettings(doc, AnyPlatform);
                var result_Platform = QuerySettings(doc, this._platform);

                Dictionary<string, string> dicSetting = new Dictionary<string, string>();		//<setting name, setting value>
                // Platform entries go in first, and a later duplicate among them overwrites an
                // earlier one; generic entries then only fill keys that are still missing.
                // Example: any has a=1 and b=2, platform has a=5, so the result is a=5, b=2.
                if (result_Platform != null)
                {
                    foreach (Platform platformItem in result_Platform)
                    {
                        foreach (Settings settingItem in platformItem.PFSettings)
                        {
                            dicSetting[settingItem.Name] = settingItem.Value;
                        }
                    }
                }

                if (result_Win != null)
                {
                    foreach (Platform platformItem in result_Win)
                    {
                        foreach (Settings settingItem in platformItem.PFSettings)
                        {
                            if (!dicSetting.ContainsKey(settingItem.Name))
                            {
                                dicSetting[settingItem.Name] = settingItem.Value;
                            }
                        }
                    }
                }

                // An empty merge leaves any earlier _sysSettings in place instead of clearing it.
                if( dicSetting != null && dicSetting.Count > 0 )
                {
                    this._sysSettings = new ConcurrentDictionary<string, string>(dicSetting, StringComparer.OrdinalIgnoreCase);// make sys setting read from xml settings ignore case
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("Failed to parse system settings, exception: " + e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parse Sys_Settings_SosPath
        /// </summary>
        /// <param name="baseSettingsPath">AnyPlatform System Setting Path</param>
        /// <param name="overrideSettingsPath">Platform System Setting Path</param>
        /// <returns>Successful or Failed</returns>
        protected virtual bool Parse(string baseSettingsPath, string overrideSettingsPath)
        {
            // Both maps are rebuilt on every call, so a reload drops values from a file that has
            // since disappeared. Files are read in list order, base then override, and within each
            // map a later file overwrites an earlier one.
            this._anySettings = new Dictionary<string, string>();
            this._spSettings = new Dictionary<string, string>();
            Dictionary<string, string> dicSetting = new Dictionary<string, string>();		//<setting name, setting value>

            List<string> files = new List<string> { baseSettingsPath, overrideSettingsPath };

            foreach (string file in files)
            {
                // A missing, unverified or unreadable file is logged and skipped, and the other
                // file is still processed; the method returns true in every case.
                if (!File.Exists(file))
                {
                    LogWrapper.Logger.Warn("SysSettingsParser file is missing:" + file + ".");
                    continue;
                }
                //Validate _file before parsing
                if (Utils.IsReleaseBuild() && !UpdateChecker.verifyManifest(file, false))
                {
                    LogWrapper.Logger.Error("The system settings file didn't pass signature checks:" + file + ".");
                    continue;
                }

                try
                {
                    XDocument doc = XDocument.Load(file);
                    var result_Any = QuerySettings(doc, AnyPlatform);
                    var result_Platform = QuerySettings(doc, this._platform);
                    
                    // Prase all platform xml settings
                    if (result_Platform != null)
                    {
                        foreach (Platform platformItem in result_Platform)
                        {
                            foreach (Settings settingItem in platformItem.PFSettings)
                            {
                                this._spSettings[settingItem.Name] = settingItem.Value;
                            }
                        }
                    }

                    // Parse AnyPlatform Prase
                    if (result_Any != null)
                    {
                        foreach (Platform platformItem in result_Any)
                        {
                            foreach (Settings settingItem in platformItem.PFSettings)
                            {
                                this._anySettings[settingItem.Name] = settingItem.Value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error(string.Format("Got an exception when parsing system settings:{0}, exception detail:{1}.", file, e));
                    continue;
                }
            }
            
            // Merge order: dicSetting is still empty here, so the Concat just copies the generic
            // values, and then every platform-specific value overwrites. Example: base has any a=1
            // and platform a=2, override has any a=3; _anySettings ends with a=3 and _spSettings
            // with a=2, so the result is a=2, because a platform value from either file beats a
            // generic value from either file.
            if (dicSetting != null)
            {
                // Any Setting Independent, when key is existing override.
                if (_anySettings != null)
                {
                    dicSetting = _anySettings.Concat(dicSetting).ToDictionary(x => x.Key, x => x.Value);
                }

                // Platform Setting Override Any Setting
                if (_spSettings != null)
                {
                    foreach (var item in _spSettings)
                    {
                        dicSetting[item.Key] = item.Value;
                    }
                }

            }

            if (dicSetting != null && dicSetting.Count > 0)
            {
                this._sysSettings = new ConcurrentDictionary<string, string>(dicSetting, StringComparer.OrdinalIgnoreCase);// make sys setting read from xml settings ignore case
            }

            return true;
        }


        /// <summary>
        /// Returns one Platform per matching platform element, each holding its setting children as
        /// name attribute and element text. Elements are looked up under Object/settings in the
        /// root's default namespace.
        /// </summary>
        private List<Platform> QuerySettings(XDocument doc, string platform)
        {
            XElement root = doc.Root;
            XNamespace ns = root.GetDefaultNamespace();

            IEnumerable<Platform> result = null;
            IEnumerable<Platform> result_pfg = null;
            IEnumerable<Platform> result_ret = null;
            // When a node along Object/settings is missing, Element returns null and the next call
            // throws; the exception is logged and whatever was assigned before it is kept. The
            // queries are deferred, so matching and building the lists happen at the final ToList.
            try
            {
                //settings with attribute "platform"
                result = doc.Root.Element(ns + "Object")  //get Object node
                                 .Element(ns + "settings") //get settings node
                                 .Elements(ns + "platform").Where(e => string.Equals((string)e.Attribute(Name), platform, StringComparison.OrdinalIgnoreCase)) 
                                 .Select(e => new Platform
                                 {
                                     PFSettings = e.Elements(ns + Setting).Select(r => new Settings { Name = (string)r.Attribute(Name), Value = r.Value }).ToList()
                                });
                //settings wihtout attribute "platform"
                if (!string.Equals(platform, AnyPlatform, StringComparison.OrdinalIgnoreCase))
                {
                    // Group form: only the first platformgroup element is searched, and a platform
                    // child whose name matches receives every setting element of its parent group.
                    // Example: a group listing platforms x and y with setting a gives both x and y
                    // the setting a. This is skipped for "any", and a document without a
                    // platformgroup throws here, which keeps the direct result already built.
                    result_pfg = doc.Root.Element(ns + "Object")  //get Object node
                                 .Element(ns + "settings") //get settings node
                                 .Element(ns + "platformgroup")
                                 .Elements(ns + "platform").Where(e => string.Equals((string)e.Attribute(Name), platform, StringComparison.OrdinalIgnoreCase))
                                 .Select(e => new Platform
                                 {
                                     PFSettings = e.Parent.Elements(ns + Setting).Select(r => new Settings { Name = (string)r.Attribute(Name), Value = r.Value }).ToList()
                                 });
                }
            }
            catch (Exception exc)
            {
                result_ret = null;
                LogWrapper.Logger.Error("QuerySettings exception: " + exc);
            }

            // If the direct query threw, result_pfg was never assigned either, so null is returned
            // and callers skip this platform.
            if (result != null)
            {
                result_ret = result;
                if (result_pfg != null)
                {
                    result_ret = result.Union(result_pfg);
                }
            }
            else
            {
                result_ret = result_pfg;
            }

            return ((result_ret == null) ? null : result_ret.ToList());
        }

        /***
         * Reload system settings at runtime
         */
        public virtual void Reload()
        {
            // Re-reads only the stored _file and only if it exists; otherwise the current settings
            // stay in effect.
            if (System.IO.File.Exists(this._file))
            {
                this.Parse(this._file);
            }
        }

        #region Public APIs
        /**
         * Get system setting, default value is null if requested key is not existed
         */
        public string GetValue(string key)
        {
            return GetValue(key, null);
        }

        /**
         * Get system setting, return defaultVal value if requested key is not existed
         */
        public string GetValue(string key, string defaultVal)
        {
            // A null or empty key, no loaded settings, or an absent key all give defaultVal; the
            // lookup ignores key case.
            if (string.IsNullOrEmpty(key) || (_sysSettings == null) || (!_sysSettings.ContainsKey(key)))
            {
                return defaultVal;
            }
            return _sysSettings[key];
        }

        /***
         * Get requested settings and convert it to bool if possilbe, return defaultVal if failed
         */
        public bool GetBoolValue(string key, bool defaultVal)
        {
            bool bResult = defaultVal;
            string strVal = GetValue(key, null);
            if (strVal != null)
            {
                // TryParse writes false into bResult on failure, so the default is restored
                // explicitly. It accepts "true" and "false" in any case, while "1" or "yes" give
                // defaultVal.
                if (!Boolean.TryParse(strVal, out bResult))
                {
                    // return default value if failed init bool.
                    bResult = defaultVal;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Return defaultVal value if requested key is not existed
        /// </summary>
        /// <typeparam name="T">Enum type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="defaultVal">Default Val</param>
        /// <returns>defaultVal while failed, otherwise getted value</returns>
        public T GetEnumValue<T>(string key, T defaultVal) where T : struct, IConvertible
        {
            // A non-enum T makes ParseEnum throw, which is logged here and yields defaultVal; a
            // missing key also yields defaultVal.
            T result = defaultVal;
            try
            {
                string strVal = GetValue(key, null);
                if (strVal != null)
                {
                    result = ParseEnum<T>(strVal, defaultVal);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Error occured at GetEnumValue. Error: " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Matches by member name only, after trimming the input and ignoring case, so " Red "
        /// finds Red while a numeric string such as "1" falls back to defaultValue.
        /// </summary>
        private static T ParseEnum<T>(string value, T defaultValue)
                where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (item.ToString().ToLower().Equals(value.Trim().ToLower())) return item;
            }
            return defaultValue;
        }
        /***
         * Get requested settings and convert it to int if possilbe, return defaultVal if failed
         */
        public int GetIntValue(string key, int defaultVal)
        {
            int iResult = defaultVal;
            string strVal = GetValue(key, null);
            if (strVal != null)
            {
                // int.TryParse sets iResult to zero on failure, hence the reset; input such as
                // "12.5" or a value beyond the int range yields defaultVal.
                if (!int.TryParse(strVal, out iResult))
                {
                    // return default value if failed init int.
                    iResult = defaultVal;
                }
            }

            return iResult;
        }

        #endregion
    }
}
