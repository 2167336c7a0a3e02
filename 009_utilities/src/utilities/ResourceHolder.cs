/*
 * Picks a UI language, loads the matching localized resource assembly and serves strings from it
 * through a process-wide singleton. When running as the system account, the constructor takes the
 * culture from the logged-on user's registry language settings; otherwise it uses the current UI
 * culture. LoadSupportedLanguage maps that culture to an entry of SupportedLanguages and builds a
 * ResourceManager over the assembly in that entry's folder. GetResStringByKey and
 * GetResStringByKeyParms read from that manager and return null when loading failed.
 * CultureNameMapToSelect is a separate static helper that maps a culture onto a name from
 * mainLanguage.
 */
using System;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Win32;
using DorviNor;

namespace utilities
{
    public class ResourceHolder
    {
        private const string RESOURCE_ASSEMBLY_NAME = "Deployer.resources.dll";
        private const string DEFAULT_LANGUAGE = "en";

        // support Culture fallback
        //if we get a culture with country information, we can try to resolve it with only language
        //for example, en-US could be tried to match en.
        //if one couldn't be mapped, we should try finding the most matching 
        //Culture mapping filter, whatever the returned Culture will be fed to ResourcementManager to try it
        static readonly Dictionary<string, string> LanguageConversionFilter = new Dictionary<string, string>() {
            { "zh-hk", "zh-tw" },
            { "zh", "zh-cn" } };
        //store the longest descriptor as the key, the value is the expected sub folder name.

        #region member

        private ResourceManager _resMan;

        /// <summary>
        /// Ties a language key, matched case-insensitively, to its resource folder and to the base
        /// name the ResourceManager looks up.
        /// </summary>
        private class LanguageInfo
        {
            private const string ResourceDllBaseFolderName = "resource\\";
            public string LanguageName;
            public string ResourceAssemblyFolder;       //relative path following "[server root]\resource\"
            public string ResourceAssemblyBaseName;

            public LanguageInfo(string languageName, string resourceAssemblyFolderName, string resourceAssemblyBaseName)
            {
                LanguageName = languageName;
                // The folder stays relative to the install path; for example, ja-jp gives
                // resource\ja-JP.
                ResourceAssemblyFolder = ResourceDllBaseFolderName + resourceAssemblyFolderName;
                ResourceAssemblyBaseName = resourceAssemblyBaseName;
            }
        }

        // Supported Languages and corresponding resource assembly folders
        private static readonly LanguageInfo[] SupportedLanguages = new LanguageInfo[] {
            new LanguageInfo("ar", "ar", "Deployer.Resx.Resources.ar"),
            new LanguageInfo("cs", "cs", "Deployer.Resx.Resources.cs"),
            new LanguageInfo("da", "da", "Deployer.Resx.Resources.da"),
            new LanguageInfo("de", "de", "Deployer.Resx.Resources.de"),
            new LanguageInfo("el", "el", "Deployer.Resx.Resources.el"),
            new LanguageInfo("en", "en", "Deployer.Resx.Resources.en"),
            new LanguageInfo("es", "es", "Deployer.Resx.Resources.es"),
            new LanguageInfo("fi", "fi", "Deployer.Resx.Resources.fi"),
            new LanguageInfo("fr", "fr", "Deployer.Resx.Resources.fr"),
            new LanguageInfo("he", "he", "Deployer.Resx.Resources.he"),
            new LanguageInfo("hu", "hu", "Deployer.Resx.Resources.hu"),
            new LanguageInfo("it", "it", "Deployer.Resx.Resources.it"),
            new LanguageInfo("ja-jp", "ja-JP", "Deployer.Resx.Resources.ja-JP"),
            new LanguageInfo("ko", "ko", "Deployer.Resx.Resources.ko"),
            new LanguageInfo("nb", "nb", "Deployer.Resx.Resources.nb"),
            new LanguageInfo("no", "no", "Deployer.Resx.Resources.no"),
            new LanguageInfo("nl", "nl", "Deployer.Resx.Resources.nl"),
            new LanguageInfo("pl", "pl", "Deployer.Resx.Resources.pl"),
            new LanguageInfo("pt-br", "pt-br", "Deployer.Resx.Resources.pt-br"),
            new LanguageInfo("ro", "ro", "Deployer.Resx.Resources.ro"),
            new LanguageInfo("pt-pt", "pt-pt", "Deployer.Resx.Resources.pt-pt"),
            new LanguageInfo("ru", "ru", "Deployer.Resx.Resources.ru"),
            new LanguageInfo("sk", "sk", "Deployer.Resx.Resources.sk"),
            new LanguageInfo("sl", "sl", "Deployer.Resx.Resources.sl"),
            new LanguageInfo("sv", "sv", "Deployer.Resx.Resources.sv"),
            new LanguageInfo("tr", "tr", "Deployer.Resx.Resources.tr"),
            new LanguageInfo("uk", "uk", "Deployer.Resx.Resources.uk"),
            new LanguageInfo("zh-cn", "zh-cn", "Deployer.Resx.Resources.zh-cn"),
            new LanguageInfo("zh-mo", "zh-mo", "Deployer.Resx.Resources.zh-mo"),
            new LanguageInfo("zh-tw", "zh-tw", "Deployer.Resx.Resources.zh-tw"),
            new LanguageInfo("zh-hk", "zh-hk", "Deployer.Resx.Resources.zh-hk"),
            new LanguageInfo("zh-sg", "zh-sg", "Deployer.Resx.Resources.zh-sg") };

        #region UI Language Selection
        /// <summary>
        /// Candidate names for CultureNameMapToSelect. Order matters, because the fallback takes
        /// the first entry that starts with the culture's two-letter language.
        /// </summary>
        static List<string> mainLanguage = new List<string>() { "ar-AE", "cs-CZ", "da-DK", "de-DE",
            "el-GR", "en-US", "es-ES", "fi-FI", "fr-FR", "he-IL", "hu-HU",
            "it-IT", "ja-JP", "ko-KR", "nl-NL", "nb-NO", "pl-PL",
            "pt-BR", "pt-PT", "ro-RO", "ru-RU", "ro-RO", "sk-SK", "sl-SI",
            "sv-SE", "tr-TR", "uk-UA", "zh-CN", "zh-MO", "zh-TW", "zh-HK", "zh-SG" };

        /// <summary>
        /// Returns the culture's own name when it is in mainLanguage, compared case-sensitively.
        /// Otherwise it returns the first entry starting with the two-letter language, so de-AT
        /// gives de-DE and en-GB gives en-US. If neither matches, it returns the default SOS
        /// language.
        /// </summary>
        public static string CultureNameMapToSelect(CultureInfo cul)
        {
            string cultureName = cul.Name;
            // A culture equal to LanguageInfoSpecial.nnNO is replaced by the
            // DorviNor.LanguageInfo.nbNO culture before matching, so both resolve the same way.
            if (LanguageInfoSpecial.nnNO.Equals(cultureName)) {
                cul = new CultureInfo(DorviNor.LanguageInfo.nbNO);
                cultureName = cul.Name;
            }

            foreach (string lang in mainLanguage) {
                if (cultureName.Equals(lang)) {
                    return cultureName;
                }
            }

            string oldLanguage = cul.TwoLetterISOLanguageName;
            foreach (string lang in mainLanguage) {
                if (lang.StartsWith(oldLanguage)) {
                    return lang;
                }
            }

            return MainOSContents.DefaultSOSLanguage;
        }
        #endregion
        #endregion

        #region singleton
        static private ResourceHolder _instance = null;
        static private readonly object _lock = new object();

        /// <summary>
        /// runAsSysAccount picks the culture source. The result of LoadSupportedLanguage is not
        /// checked, so a failed load leaves _resMan null and every lookup returns null.
        /// </summary>
        private ResourceHolder(bool runAsSysAccount) {
            System.Globalization.CultureInfo culi;
            if (runAsSysAccount)
                culi = GetLogonUserUICultureInfo();
            else 
                culi = CultureInfo.CurrentUICulture;
            LoadSupportedLanguage(culi);
        }

        /// <summary>
        /// Double-checked locking creates a single instance. runAsSysAccount counts only on the
        /// first call; later calls return the existing instance whatever they pass.
        /// </summary>
        static public ResourceHolder GetInstance(bool runAsSysAccount = true) {
            if (_instance == null) {
                lock (_lock) {
                    if (_instance == null) {
                        _instance = new ResourceHolder(runAsSysAccount);
                    }
                }
            }

            return _instance;
        }
        #endregion
        #region functions

        /// <summary>
        /// Also returns null for an unknown key, since ResourceManager.GetString returns null for
        /// names it lacks.
        /// </summary>
        public string GetResStringByKey(string key) {
            if (null == _resMan || string.IsNullOrWhiteSpace(key)) {
                return null;
            }

            return _resMan.GetString(key);
        }

        /// <summary>
        /// args fill the resource's placeholders. A missing or empty resource returns null without
        /// formatting, and a placeholder index beyond args makes string.Format throw
        /// FormatException.
        /// </summary>
        public string GetResStringByKeyParms(string key, params object[] args) {
            string szResource = GetResStringByKey(key);
            if (!string.IsNullOrEmpty(szResource)) {
                return string.Format(szResource, args);
            }
            return null;
        }

        #region private

        /// <summary>
        /// Starts from the default SOS language and replaces it only with a value read from the
        /// active user's registry hive. Every failure along the way is logged and keeps the
        /// default.
        /// </summary>
        private CultureInfo GetLogonUserUICultureInfo() {
            string localCultureName = DorviNor.MainOSContents.DefaultSOSLanguage;

            //get logon user info
            string szUserDomain, szUserName, szUserSID, szUserPath = null, szUserProfileNode = null;
            string machinename = System.Environment.MachineName;
            LogWrapper.Logger.Info("ResourceHolder start to get logon user's UI culture information");
            int sessionId;
            bool bGotActiveUser = AccountUtils.GetActiveAccount(out szUserDomain, out szUserName, out szUserSID,
                out szUserPath, out szUserProfileNode, out sessionId);

            if (!bGotActiveUser) {
                LogWrapper.Logger.Error("ResourceHolder GotActiveUser failed.");
            }
            else {
                bool isActive;
                // The SID from GetActiveAccount is overwritten here by the one resolved from
                // domain and user name, and the resolved SID is the one used to open the hive.
                bool bsidGot = AccountUtils.ParseUserSIDActiveStatus(szUserDomain, szUserName, out szUserSID, out isActive);

                if (bsidGot && !string.IsNullOrEmpty(szUserSID)) {
                    try
                    {
                        // Opens the per-user key under HKEY_USERS. An override value wins;
                        // otherwise the first name in the language list is used. A missing key or
                        // an unexpected value type throws inside the try, is logged, and leaves
                        // the default in place.
                        RegistryKey regKey = Microsoft.Win32.Registry.Users.OpenSubKey(Path.Combine(szUserSID, RegistryContents.LanguageProfileKeyString));
                        object regKeyValue = regKey.GetValue(RegistryContents.LanguageProfileOverrideValueName);
                        if (regKeyValue != null) {
                            localCultureName = regKeyValue.ToString();
                        }

                        else {
                            string[] userfullLang = (string[])regKey.GetValue(RegistryContents.LanguageProfileValueName, new string[0]);
                            if (userfullLang != null && userfullLang.Length > 0) {
                                localCultureName = userfullLang[0];
                            }
                        }
                    }
                    catch (Exception e) {
                        LogWrapper.Logger.Error("ResourceHolder read user " + szUserSID + " registry failed. " + e.Message);
                    }
                }
                else {
                    string obfusString = Utils.ObfuscateMsg.ObfuscateUsername(szUserName);
                    LogWrapper.Logger.Error("ResourceHolder ParseUserSIDActiveStatus failed with user name " + obfusString + ".");
                }

            }

            LogWrapper.Logger.Info("ResourceHolder finally get logon user's UI culture name is " + localCultureName);

            // Neutral names become specific ones, so de becomes de-DE. A name .NET does not
            // recognize throws CultureNotFoundException, which is outside any try and escapes the
            // constructor and GetInstance.
            CultureInfo localCulture = CultureInfo.CreateSpecificCulture(localCultureName);
            
            return localCulture;
        }

        /// <summary>
        /// Builds a path of the form install path\resource\de\ followed by RESOURCE_ASSEMBLY_NAME.
        /// A load failure is logged as fatal, leaves _resMan null and returns false.
        /// </summary>
        private bool LoadSupportedLanguage(CultureInfo cultureInfo) {
            bool success = false;
            string resourceAssemblyFolder;
            string resourceAssemblyBaseName;
            GetCultureResourceAssemblyInfo(cultureInfo, out resourceAssemblyFolder, out resourceAssemblyBaseName);

            string resourceAssemblyFilePath = Utils.GetInstallPath() + @"\" + resourceAssemblyFolder + @"\" + RESOURCE_ASSEMBLY_NAME;

            Assembly resAssembly = null;
            try {
                resAssembly = Assembly.LoadFrom(resourceAssemblyFilePath);
                if (null != resAssembly) {
                    _resMan = new ResourceManager(resourceAssemblyBaseName, resAssembly);
                    success = true;
                }
            } catch (Exception err) {
                LogWrapper.Logger.Fatal("Failed to load resource. Exception:" + err);
            }

            return success;
        }

        /// <summary>
        /// Tries, in order: the full culture name in SupportedLanguages, then its two-letter
        /// language, then LanguageConversionFilter by full name and by two-letter name, and finally
        /// en. For example, ja-JP matches ja-jp directly and en-US falls back to en. zh-Hans, whose
        /// two-letter name zh is not listed, is mapped by the filter to zh-cn.
        /// </summary>
        private void GetCultureResourceAssemblyInfo(CultureInfo cultureInfo, out string resAssemblyFolder, out string resAssemblyBaseName) {

            //get System CultureName
            string sysCultureName = cultureInfo.Name;
            string sysIso639LanguageName = cultureInfo.TwoLetterISOLanguageName;
            string targetLang = null;

            //match the System Language to the mapping table and filter to get target language
            //for many the case the sysLanguage should be able to mapped into the same resAssembly.
            if (IsSupportedLanguage(sysCultureName)) {
                targetLang = sysCultureName;
            }
            else if (IsSupportedLanguage(sysIso639LanguageName)) {
                targetLang = sysIso639LanguageName;
            }
            else {
                //try to filter
                bool isFiltered = false;
                //first try whole descriptor, like "en-US" 
                foreach (KeyValuePair<string, string> entry in LanguageConversionFilter) {
                    // Filter keys are compared case-insensitively against the full name before any
                    // two-letter comparison, so a full-name entry takes priority.
                    if (Utils.isStringEqualIgoreCase(entry.Key, sysCultureName)) {
                        targetLang = entry.Value;
                        isFiltered = true;
                        break;
                    }
                }
                //then try abbreviation descriptor, like "en"
                if (!isFiltered) {
                    foreach (KeyValuePair<string, string> entry in LanguageConversionFilter) {
                        if (Utils.isStringEqualIgoreCase(entry.Key, sysIso639LanguageName)) {
                            targetLang = entry.Value;
                            isFiltered = true;
                            break;
                        }
                    }
                }
                //Default to English when couldn't found match
                if (!isFiltered) {
                    // Every possible target, including the filter values and this default, is a
                    // SupportedLanguages entry, so the lookup below always fills both out values.
                    targetLang = DEFAULT_LANGUAGE;
                }
            }

            GetLangResourceAssemblyInfo(targetLang, out resAssemblyFolder, out resAssemblyBaseName);
        }

        //check if target language could find sub folder for resource dll
        private bool IsSupportedLanguage(string targetLang) {
            bool ret = false;

            // Blank names are never supported. Other names are compared case-insensitively with
            // LanguageName.
            if (!string.IsNullOrWhiteSpace(targetLang)) {
                foreach (LanguageInfo planguageInfo in SupportedLanguages) {
                    if (Utils.isStringEqualIgoreCase(planguageInfo.LanguageName, targetLang)) {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the folder and base name of the first case-insensitive match. With no match,
        /// both outs stay null and the result is false, which GetCultureResourceAssemblyInfo
        /// ignores.
        /// </summary>
        private bool GetLangResourceAssemblyInfo(string targetLang, out string resAssemblyFolder, out string resAssemblyBaseName) {
            bool ret = false;
            resAssemblyFolder = null;
            resAssemblyBaseName = null;

            if (!string.IsNullOrWhiteSpace(targetLang)) {
                foreach (LanguageInfo planguageInfo in SupportedLanguages) {
                    if (Utils.isStringEqualIgoreCase(planguageInfo.LanguageName, targetLang)) {
                        ret = true;
                        resAssemblyFolder = planguageInfo.ResourceAssemblyFolder;
                        resAssemblyBaseName = planguageInfo.ResourceAssemblyBaseName;
                        break;
                    }
                }
            }
            return ret;
        }

        #endregion

        #endregion
    }
}
