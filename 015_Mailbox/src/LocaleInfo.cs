/*
 * Maps between numeric locale ids, culture names such as "en-US", and combined display strings
 * such as "en-US_#1033", using a fixed in-memory table of LocaleInfo rows held in _commonLocales.
 * Each public static method searches that table linearly with List.Find, which returns the first
 * matching row in list order. LCID2DisplayName and GetAllDisplayNames build display strings
 * through GetDisplayName, and DisplayName2LCID reverses them by splitting at the "_#" separator in
 * RetrieveCultureNameFromDisplayName. When no row matches, the methods return the number as text
 * or Invalid_Locale instead of throwing. The table is built by a static initializer, so no setup
 * call is needed before any lookup.
 */
using System;
using System.Collections.Generic;

namespace Mailbox
{
    /// <summary>
    /// Each instance is one row of the locale table, and the class also holds the static lookups
    /// that search those rows.
    /// </summary>
    public class LocaleInfo
    {
        /// <summary>
        /// DisplayName2LCID returns this when its input is blank or names no culture in the table.
        /// No row in _commonLocales has LCID 0, so this value cannot be confused with a real table
        /// match. The numeric string "0" also yields 0, through the parse path.
        /// </summary>
        public const int Invalid_Locale = 0;
        /// <summary>
        /// The table maps this id to the "en-US" row, so LCID2CultureName(Default_Locale) gives
        /// "en-US" and LCID2DisplayName gives "en-US_#1033".
        /// </summary>
        public const int Default_Locale = 1033;

        /// <summary>
        /// Joins CultureName and LCID in display strings. No culture name in the table contains an
        /// underscore, so splitting at the first occurrence of this separator gives back the
        /// culture name exactly.
        /// </summary>
        private const string Separator_In_DisplayName = "_#";

        /// <summary>
        /// Numeric key for LCID2DisplayName and LCID2CultureName, and the value DisplayName2LCID
        /// returns when a culture name matches.
        /// </summary>
        public int LCID;
        /// <summary>
        /// Key for DisplayName2LCID and findLocaleInfo, compared case-sensitively, so "en-us" does
        /// not match the "en-US" row.
        /// </summary>
        public string CultureName;   //Unique name
        /// <summary>
        /// LocaleName, LanguageName and LocalLanguageName are carried as data only. The lookups in
        /// this class match on CultureName and LCID alone, so editing these strings changes no
        /// lookup result.
        /// </summary>
        public string LocaleName;    //Name in English
        public string LanguageName;
        public string LocalLanguageName;  //Name in local language
        /// <summary>
        /// The code page values are stored exactly as the constructor receives them, and no method
        /// here derives or checks them.
        /// </summary>
        public int ANSICodePage;
        public int OEMCodePage;
        /// <summary>
        /// Three-letter abbreviations stored without validation. Several rows share them: "az",
        /// "az-Cyrl-AZ" and "az-Latn-AZ" all use "AZE" twice, and "en" and "en-US" both use "USA"
        /// and "ENU". They cannot serve as unique keys.
        /// </summary>
        public string CountryOrRegionNameAbbr;
        public string LanguageNameAbbr;

        /// <summary>
        /// Copies the nine positional arguments into the fields with no checks, so a null or
        /// swapped value goes straight into the table. Swapping the culture name with another
        /// string argument in a table row would silently change what DisplayName2LCID and
        /// findLocaleInfo can find.
        /// </summary>
        public LocaleInfo(int LCID, string cultureName, string localeName, string languageName, string localLanguageName, int ANSICodePage, int OEMCodePage, string countryOrRegionNameAbbr, string languageNameAbbr)
        {
            // The parameter has the same name as the field, so "this." is required here. Without
            // it the statement would assign the parameter to itself and leave the field at 0.
            this.LCID = LCID;
            this.CultureName = cultureName;
            this.LocaleName = localeName;
            this.LanguageName = languageName;
            this.LocalLanguageName = localLanguageName;
            // ANSICodePage and OEMCodePage are also parameters named like their fields, so "this."
            // again selects the field in both assignments.
            this.ANSICodePage = ANSICodePage;
            this.OEMCodePage = OEMCodePage;
            this.CountryOrRegionNameAbbr = countryOrRegionNameAbbr;
            this.LanguageNameAbbr = languageNameAbbr;
        }

        /// <summary>
        /// return locale id by locale id or relative name
        /// </summary>
        public static int DisplayName2LCID(string localeDisplayName)
        {
            // Starts at the failure value and changes only if a table row has the extracted
            // culture name.
            int localeID = Invalid_Locale;

            int localeIDFromString;
            // Purely numeric text is taken as an LCID and returned without checking the table, so
            // "1033" gives 1033 and "99999" gives 99999 although no row has that id. Under its
            // default style, int.TryParse accepts surrounding whitespace and a leading sign, so "
            // -5 " gives -5. Null and overflowing text such as "99999999999" fail the parse and
            // fall through to the name lookup, where that long number matches no row and yields 0.
            if (int.TryParse(localeDisplayName, out localeIDFromString))
            {
                localeID = localeIDFromString;
                return localeID;
            }

            // Strips the separator and what follows it: "en-US_#1033" becomes "en-US", and a bare
            // "en-US" passes through. The digits after the separator are discarded, so
            // "en-US_#9999" still resolves to the row's 1033.
            string localeName = RetrieveCultureNameFromDisplayName(localeDisplayName);
            // Null comes back only for null, empty or whitespace-only input, which leaves the
            // result at Invalid_Locale.
            if (localeName != null)
            {
                // Every row in the table has a non-null CultureName, so calling Equals on it
                // cannot throw. Find stops at the first matching row in list order, or returns
                // null.
                LocaleInfo locale = _commonLocales.Find(l => l.CultureName.Equals(localeName));
                // A well-formed but unknown name such as "xx-YY" finds no row and leaves localeID
                // at Invalid_Locale.
                if (locale != null)
                {
                    localeID = locale.LCID;
                }
            }
            // Returns the row's LCID on a match, and otherwise 0, unless the parse path has
            // already returned.
            return localeID;
        }

        /// <summary>
        /// Reports whether some row has exactly this culture name. It expects a bare culture name,
        /// not a display string: "en-US" gives true, but "en-US_#1033" and "EN-US" give false. It
        /// does no trimming, so " en-US" also gives false. Null gives false because no row's name
        /// is null.
        /// </summary>
        public static bool findLocaleInfo(string localename)
        {
            bool found = false;

            // String == is ordinal and case-sensitive, the same rule as the Equals call in
            // DisplayName2LCID, so both methods agree on which names exist.
            LocaleInfo locale = _commonLocales.Find(l => l.CultureName == localename);

            if (locale != null)
            {
                found = true;
            }

            return found;
        }

        /// <summary>
        /// return locale display name by locale id
        /// </summary>
        public static string LCID2DisplayName(int localeID)
        {
            // Holds either a display string for a known id or the bare number for an unknown one.
            // A caller can tell the two apart only by checking for the separator.
            string displayName;
            // Linear scan by LCID; returns the first row in table order with this id, or null.
            LocaleInfo locale = _commonLocales.Find(l => l.LCID == localeID);
            if (locale != null)
            {
                // A known id gives culture name, separator and id, so 1031 becomes "de-DE_#1031".
                displayName = locale.GetDisplayName();
            }
            else
            {
                // An unknown id falls back to its decimal text, so 12345 becomes "12345".
                // DisplayName2LCID parses that straight back to 12345, so the round trip holds
                // even for ids outside the table.
                displayName = localeID.ToString();
            }
            return displayName;
        }

        /// <summary>
        /// Uses the same lookup as LCID2DisplayName but returns only the culture name. 1041 gives
        /// "ja-JP", while an unknown 12345 gives "12345", which is not a culture name, so passing
        /// it to findLocaleInfo returns false.
        /// </summary>
        public static string LCID2CultureName(int localeID)
        {
            // This local shares its name with the instance field. Inside this static method the
            // bare name means the local, while locale.CultureName below reads the row's field.
            string CultureName;
            LocaleInfo locale = _commonLocales.Find(l => l.LCID == localeID);
            if (locale != null)
            {
                CultureName = locale.CultureName;
            }
            else
            {
                // The same numeric-text fallback as LCID2DisplayName, so a caller must not assume
                // the result is a real culture name.
                CultureName = localeID.ToString();
            }
            return CultureName;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching the table. It
        /// holds one display string per row in table order, from "af_#54" first to "zu-ZA_#1077"
        /// last.
        /// </summary>
        public static List<string> GetAllDisplayNames()
        {
            var displayNames = new List<string>();
            // Reads the shared table without changing it and adds exactly one string per row, so
            // the count equals the number of rows.
            foreach (LocaleInfo locale in _commonLocales)
            {
                displayNames.Add(locale.GetDisplayName());
            }
            return displayNames;
        }

        /// <summary>
        /// The format shared by LCID2DisplayName and GetAllDisplayNames is the culture name, then
        /// "_#", then the decimal LCID, so "en-US" with 1033 gives "en-US_#1033".
        /// </summary>
        private string GetDisplayName()
        {
            return CultureName + Separator_In_DisplayName + LCID.ToString();
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only text. Otherwise it returns the trimmed
        /// text up to the first separator, or the whole trimmed text when the separator is missing
        /// or starts the string.
        /// </summary>
        private static string RetrieveCultureNameFromDisplayName(string displayName)
        {
            string cultureName;
            // Checking for blank text first means null never reaches Trim, and the trimmed text
            // below is never empty.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                cultureName = null;
            }
            else
            {
                // Trimming before the separator search lets " en-US_#1033 " resolve the same way
                // as the text without the spaces.
                displayName = displayName.Trim(); //trim whitespaces and some special characters, eg \t\r\n\f
                // Finds only the first separator, so "a_#b_#c" splits to "a".
                int idx = displayName.IndexOf(Separator_In_DisplayName);
                // idx >= 1 requires at least one character before the separator. With idx 0, as in
                // "_#1033", the whole text is kept as the name and matches no row; with -1 there
                // is no separator at all.
                if (idx >= 1)
                {
                    // Takes the characters before the separator: for "en-US_#1033", idx is 5 and
                    // the result is "en-US".
                    cultureName = displayName.Substring(0, idx);
                }
                else
                {
                    // With no usable separator, the trimmed text is treated as a culture name, so
                    // "fr-FR" passes through unchanged.
                    cultureName = displayName;
                }
            }
            return cultureName;
        }

        /// <summary>
        /// Every static lookup searches this fixed table. Rows list the LCID, culture name, English
        /// name, language name, native name, two code pages, country or region abbreviation and
        /// language abbreviation, in that order. Static initializers run in text order, but the
        /// other statics here are constants, so nothing reads this list before it is built.
        /// readonly fixes only the reference, not the list's contents. A row added to the list
        /// would join the lookups at its position, and for equal keys the earlier row wins.
        /// </summary>
        private static readonly List<LocaleInfo> _commonLocales = new List<LocaleInfo>
        {
            new LocaleInfo(54, "af", "Afrikaans", "Afrikaans", "Afrikaans", 1252, 850, "ZAF", "AFK"),
            new LocaleInfo(1078, "af-ZA", "Afrikaans (South Africa)", "Afrikaans", "Afrikaans (Suid Afrika)", 1252, 850, "ZAF", "AFK"),
            new LocaleInfo(1118, "am-ET", "Amharic (Ethiopia)", "Amharic", "አማርኛ (ኢትዮጵያ)", 0, 1, "eth", "AMH"),
            new LocaleInfo(1, "ar", "Arabic‎", "Arabic", "العربية‏", 1256, 720, "SAU", "ARA"),
            new LocaleInfo(14337, "ar-AE", "Arabic (U.A.E.)‎", "Arabic", "العربية (الإمارات العربية المتحدة)‏", 1256, 720, "ARE", "ARU"),
            new LocaleInfo(15361, "ar-BH", "Arabic (Bahrain)‎", "Arabic", "العربية (البحرين)‏", 1256, 720, "BHR", "ARH"),
            new LocaleInfo(5121, "ar-DZ", "Arabic (Algeria)‎", "Arabic", "العربية (الجزائر)‏", 1256, 720, "DZA", "ARG"),
            new LocaleInfo(3073, "ar-EG", "Arabic (Egypt)‎", "Arabic", "العربية (مصر)‏", 1256, 720, "EGY", "ARE"),
            new LocaleInfo(2049, "ar-IQ", "Arabic (Iraq)‎", "Arabic", "العربية (العراق)‏", 1256, 720, "IRQ", "ARI"),
            new LocaleInfo(11265, "ar-JO", "Arabic (Jordan)‎", "Arabic", "العربية (الأردن)‏", 1256, 720, "JOR", "ARJ"),
            new LocaleInfo(13313, "ar-KW", "Arabic (Kuwait)‎", "Arabic", "العربية (الكويت)‏", 1256, 720, "KWT", "ARK"),
            new LocaleInfo(12289, "ar-LB", "Arabic (Lebanon)‎", "Arabic", "العربية (لبنان)‏", 1256, 720, "LBN", "ARB"),
            new LocaleInfo(4097, "ar-LY", "Arabic (Libya)‎", "Arabic", "العربية (ليبيا)‏", 1256, 720, "LBY", "ARL"),
            new LocaleInfo(6145, "ar-MA", "Arabic (Morocco)‎", "Arabic", "العربية (المملكة المغربية)‏", 1256, 720, "MAR", "ARM"),
            new LocaleInfo(1146, "arn-CL", "Mapudungun (Chile)", "Mapudungun", "Mapudungun (Chile)", 1252, 850, "CHL", "MPD"),
            new LocaleInfo(8193, "ar-OM", "Arabic (Oman)‎", "Arabic", "العربية (عمان)‏", 1256, 720, "OMN", "ARO"),
            new LocaleInfo(16385, "ar-QA", "Arabic (Qatar)‎", "Arabic", "العربية (قطر)‏", 1256, 720, "QAT", "ARQ"),
            new LocaleInfo(1025, "ar-SA", "Arabic (Saudi Arabia)‎", "Arabic", "العربية (المملكة العربية السعودية)‏", 1256, 720, "SAU", "ARA"),
            new LocaleInfo(10241, "ar-SY", "Arabic (Syria)‎", "Arabic", "العربية (سوريا)‏", 1256, 720, "SYR", "ARS"),
            new LocaleInfo(7169, "ar-TN", "Arabic (Tunisia)‎", "Arabic", "العربية (تونس)‏", 1256, 720, "TUN", "ART"),
            new LocaleInfo(9217, "ar-YE", "Arabic (Yemen)‎", "Arabic", "العربية (اليمن)‏", 1256, 720, "YEM", "ARY"),
            new LocaleInfo(1101, "as-IN", "Assamese (India)", "Assamese", "অসমীয়া (ভাৰত)", 0, 1, "IND", "ASM"),
            new LocaleInfo(44, "az", "Azeri", "Azeri (Latin)", "Azərbaycan\u00ADılı", 1254, 857, "AZE", "AZE"),
            new LocaleInfo(2092, "az-Cyrl-AZ", "Azeri (Cyrillic, Azerbaijan)", "Azeri (Cyrillic)", "Азәрбајҹан (Азәрбајҹан)", 1251, 866, "AZE", "AZE"),
            new LocaleInfo(1068, "az-Latn-AZ", "Azeri (Latin, Azerbaijan)", "Azeri (Latin)", "Azərbaycan\u00ADılı (Azərbaycanca)", 1254, 857, "AZE", "AZE"),
            new LocaleInfo(1133, "ba-RU", "Bashkir (Russia)", "Bashkir", "Башҡорт (Россия)", 1251, 866, "RUS", "BAS"),
            new LocaleInfo(35, "be", "Belarusian", "Belarusian", "Беларускі", 1251, 866, "BLR", "BEL"),
            new LocaleInfo(1059, "be-BY", "Belarusian (Belarus)", "Belarusian", "Беларускі (Беларусь)", 1251, 866, "BLR", "BEL"),
            new LocaleInfo(2, "bg", "Bulgarian", "Bulgarian", "български", 1251, 866, "BGR", "BGR"),
            new LocaleInfo(1026, "bg-BG", "Bulgarian (Bulgaria)", "Bulgarian", "български (България)", 1251, 866, "BGR", "BGR"),
            new LocaleInfo(2117, "bn-BD", "Bengali (Bangladesh)", "Bengali", "বাংলা (বাংলা)", 0, 1, "BDG", "BNG"),
            new LocaleInfo(1093, "bn-IN", "Bengali (India)", "Bengali", "বাংলা (ভারত)", 0, 1, "IND", "BNG"),
            new LocaleInfo(1105, "bo-CN", "Tibetan (PRC)", "Tibetan", "བོད་ཡིག (ཀྲུང་ཧྭ་མི་དམངས་སྤྱི་མཐུན་རྒྱལ་ཁབ།)", 0, 1, "CHN", "BOB"),
            new LocaleInfo(1150, "br-FR", "Breton (France)", "Breton", "brezhoneg (Frañs)", 1252, 850, "FRA", "BRE"),
            new LocaleInfo(8218, "bs-Cyrl-BA", "Bosnian (Cyrillic, Bosnia and Herzegovina)", "Bosnian (Cyrillic)", "босански (Босна и Херцеговина)", 1251, 855, "BIH", "BSC"),
            new LocaleInfo(5146, "bs-Latn-BA", "Bosnian (Latin, Bosnia and Herzegovina)", "Bosnian (Latin)", "bosanski (Bosna i Hercegovina)", 1250, 852, "BIH", "BSB"),
            new LocaleInfo(3, "ca", "Catalan", "Catalan", "català", 1252, 850, "ESP", "CAT"),
            new LocaleInfo(1027, "ca-ES", "Catalan (Catalan)", "Catalan", "català (català)", 1252, 850, "ESP", "CAT"),
            new LocaleInfo(1155, "co-FR", "Corsican (France)", "Corsican", "Corsu (France)", 1252, 850, "FRA", "COS"),
            new LocaleInfo(5, "cs", "Czech", "Czech", "čeština", 1250, 852, "CZE", "CSY"),
            new LocaleInfo(1029, "cs-CZ", "Czech (Czech Republic)", "Czech", "čeština (Česká\u00A0republika)", 1250, 852, "CZE", "CSY"),
            new LocaleInfo(1106, "cy-GB", "Welsh (United Kingdom)", "Welsh", "Cymraeg (y Deyrnas Unedig)", 1252, 850, "GBR", "CYM"),
            new LocaleInfo(6, "da", "Danish", "Danish", "dansk", 1252, 850, "DNK", "DAN"),
            new LocaleInfo(1030, "da-DK", "Danish (Denmark)", "Danish", "dansk (Danmark)", 1252, 850, "DNK", "DAN"),
            new LocaleInfo(7, "de", "German", "German", "Deutsch", 1252, 850, "DEU", "DEU"),
            new LocaleInfo(3079, "de-AT", "German (Austria)", "German", "Deutsch (Österreich)", 1252, 850, "AUT", "DEA"),
            new LocaleInfo(2055, "de-CH", "German (Switzerland)", "German", "Deutsch (Schweiz)", 1252, 850, "CHE", "DES"),
            new LocaleInfo(1031, "de-DE", "German (Germany)", "German", "Deutsch (Deutschland)", 1252, 850, "DEU", "DEU"),
            new LocaleInfo(5127, "de-LI", "German (Liechtenstein)", "German", "Deutsch (Liechtenstein)", 1252, 850, "LIE", "DEC"),
            new LocaleInfo(4103, "de-LU", "German (Luxembourg)", "German", "Deutsch (Luxemburg)", 1252, 850, "LUX", "DEL"),
            new LocaleInfo(101, "div", "Divehi‎", "Divehi", "ދިވެހިބަސް‏", 0, 1, "MDV", "DIV"),
            new LocaleInfo(1125, "div-MV", "Divehi (Maldives)‎", "Divehi", "ދިވެހިބަސް (ދިވެހި ރާއްޖެ)‏", 0, 1, "MDV", "DIV"),
            new LocaleInfo(8, "el", "Greek", "Greek", "ελληνικά", 1253, 737, "GRC", "ELL"),
            new LocaleInfo(1032, "el-GR", "Greek (Greece)", "Greek", "ελληνικά (Ελλάδα)", 1253, 737, "GRC", "ELL"),
            new LocaleInfo(9, "en", "English", "English", "English", 1252, 437, "USA", "ENU"),
            new LocaleInfo(9225, "en-029", "English (Caribbean)", "English", "English (Caribbean)", 1252, 850, "CAR", "ENB"),
            new LocaleInfo(3081, "en-AU", "English (Australia)", "English", "English (Australia)", 1252, 850, "AUS", "ENA"),
            new LocaleInfo(10249, "en-BZ", "English (Belize)", "English", "English (Belize)", 1252, 850, "BLZ", "ENL"),
            new LocaleInfo(4105, "en-CA", "English (Canada)", "English", "English (Canada)", 1252, 850, "CAN", "ENC"),
            new LocaleInfo(2057, "en-GB", "English (United Kingdom)", "English", "English (United Kingdom)", 1252, 850, "GBR", "ENG"),
            new LocaleInfo(6153, "en-IE", "English (Ireland)", "English", "English (Eire)", 1252, 850, "IRL", "ENI"),
            new LocaleInfo(16393, "en-IN", "English (India)", "English", "English (India)", 1252, 437, "IND", "ENN"),
            new LocaleInfo(8201, "en-JM", "English (Jamaica)", "English", "English (Jamaica)", 1252, 850, "JAM", "ENJ"),
            new LocaleInfo(17417, "en-MY", "English (Malaysia)", "English", "English (Malaysia)", 1252, 437, "MYS", "ENM"),
            new LocaleInfo(5129, "en-NZ", "English (New Zealand)", "English", "English (New Zealand)", 1252, 850, "NZL", "ENZ"),
            new LocaleInfo(13321, "en-PH", "English (Republic of the Philippines)", "English", "English (Philippines)", 1252, 437, "PHL", "ENP"),
            new LocaleInfo(18441, "en-SG", "English (Singapore)", "English", "English (Singapore)", 1252, 437, "SGP", "ENE"),
            new LocaleInfo(11273, "en-TT", "English (Trinidad and Tobago)", "English", "English (Trinidad y Tobago)", 1252, 850, "TTO", "ENT"),
            new LocaleInfo(1033, "en-US", "English (United States)", "English", "English (United States)", 1252, 437, "USA", "ENU"),
            new LocaleInfo(7177, "en-ZA", "English (South Africa)", "English", "English (South Africa)", 1252, 437, "ZAF", "ENS"),
            new LocaleInfo(12297, "en-ZW", "English (Zimbabwe)", "English", "English (Zimbabwe)", 1252, 437, "ZWE", "ENW"),
            new LocaleInfo(10, "es", "Spanish", "Spanish", "español", 1252, 850, "ESP", "ESP"),
            new LocaleInfo(11274, "es-AR", "Spanish (Argentina)", "Spanish", "Español (Argentina)", 1252, 850, "ARG", "ESS"),
            new LocaleInfo(16394, "es-BO", "Spanish (Bolivia)", "Spanish", "Español (Bolivia)", 1252, 850, "BOL", "ESB"),
            new LocaleInfo(13322, "es-CL", "Spanish (Chile)", "Spanish", "Español (Chile)", 1252, 850, "CHL", "ESL"),
            new LocaleInfo(9226, "es-CO", "Spanish (Colombia)", "Spanish", "Español (Colombia)", 1252, 850, "COL", "ESO"),
            new LocaleInfo(5130, "es-CR", "Spanish (Costa Rica)", "Spanish", "Español (Costa Rica)", 1252, 850, "CRI", "ESC"),
            new LocaleInfo(7178, "es-DO", "Spanish (Dominican Republic)", "Spanish", "Español (República Dominicana)", 1252, 850, "DOM", "ESD"),
            new LocaleInfo(12298, "es-EC", "Spanish (Ecuador)", "Spanish", "Español (Ecuador)", 1252, 850, "ECU", "ESF"),
            new LocaleInfo(3082, "es-ES", "Spanish (Spain)", "Spanish", "español (España)", 1252, 850, "ESP", "ESN"),
            new LocaleInfo(4106, "es-GT", "Spanish (Guatemala)", "Spanish", "Español (Guatemala)", 1252, 850, "GTM", "ESG"),
            new LocaleInfo(18442, "es-HN", "Spanish (Honduras)", "Spanish", "Español (Honduras)", 1252, 850, "HND", "ESH"),
            new LocaleInfo(2058, "es-MX", "Spanish (Mexico)", "Spanish", "Español (México)", 1252, 850, "MEX", "ESM"),
            new LocaleInfo(19466, "es-NI", "Spanish (Nicaragua)", "Spanish", "Español (Nicaragua)", 1252, 850, "NIC", "ESI"),
            new LocaleInfo(6154, "es-PA", "Spanish (Panama)", "Spanish", "Español (Panamá)", 1252, 850, "PAN", "ESA"),
            new LocaleInfo(10250, "es-PE", "Spanish (Peru)", "Spanish", "Español (Perú)", 1252, 850, "PER", "ESR"),
            new LocaleInfo(20490, "es-PR", "Spanish (Puerto Rico)", "Spanish", "Español (Puerto Rico)", 1252, 850, "PRI", "ESU"),
            new LocaleInfo(15370, "es-PY", "Spanish (Paraguay)", "Spanish", "Español (Paraguay)", 1252, 850, "PRY", "ESZ"),
            new LocaleInfo(17418, "es-SV", "Spanish (El Salvador)", "Spanish", "Español (El Salvador)", 1252, 850, "SLV", "ESE"),
            new LocaleInfo(21514, "es-US", "Spanish (United States)", "Spanish", "Español (Estados Unidos)", 1252, 850, "USA", "EST"),
            new LocaleInfo(14346, "es-UY", "Spanish (Uruguay)", "Spanish", "Español (Uruguay)", 1252, 850, "URY", "ESY"),
            new LocaleInfo(8202, "es-VE", "Spanish (Venezuela)", "Spanish", "Español (Republica Bolivariana de Venezuela)", 1252, 850, "VEN", "ESV"),
            new LocaleInfo(37, "et", "Estonian", "Estonian", "eesti", 1257, 775, "EST", "ETI"),
            new LocaleInfo(1061, "et-EE", "Estonian (Estonia)", "Estonian", "eesti (Eesti)", 1257, 775, "EST", "ETI"),
            new LocaleInfo(45, "eu", "Basque", "Basque", "euskara", 1252, 850, "ESP", "EUQ"),
            new LocaleInfo(1069, "eu-ES", "Basque (Basque)", "Basque", "euskara (euskara)", 1252, 850, "ESP", "EUQ"),
            new LocaleInfo(41, "fa", "Persian‎", "Persian", "فارسى‏", 1256, 720, "IRN", "FAR"),
            new LocaleInfo(1065, "fa-IR", "Persian‎", "Persian", "فارسى (ايران)‏", 1256, 720, "IRN", "FAR"),
            new LocaleInfo(11, "fi", "Finnish", "Finnish", "suomi", 1252, 850, "FIN", "FIN"),
            new LocaleInfo(1035, "fi-FI", "Finnish (Finland)", "Finnish", "suomi (Suomi)", 1252, 850, "FIN", "FIN"),
            new LocaleInfo(1124, "fil-PH", "Filipino (Philippines)", "Filipino", "Filipino (Pilipinas)", 1252, 437, "PHL", "FPO"),
            new LocaleInfo(56, "fo", "Faroese", "Faroese", "føroyskt", 1252, 850, "FRO", "FOS"),
            new LocaleInfo(1080, "fo-FO", "Faroese (Faroe Islands)", "Faroese", "føroyskt (Føroyar)", 1252, 850, "FRO", "FOS"),
            new LocaleInfo(12, "fr", "French", "French", "français", 1252, 850, "FRA", "FRA"),
            new LocaleInfo(2060, "fr-BE", "French (Belgium)", "French", "français (Belgique)", 1252, 850, "BEL", "FRB"),
            new LocaleInfo(3084, "fr-CA", "French (Canada)", "French", "français (Canada)", 1252, 850, "CAN", "FRC"),
            new LocaleInfo(4108, "fr-CH", "French (Switzerland)", "French", "français (Suisse)", 1252, 850, "CHE", "FRS"),
            new LocaleInfo(1036, "fr-FR", "French (France)", "French", "français (France)", 1252, 850, "FRA", "FRA"),
            new LocaleInfo(5132, "fr-LU", "French (Luxembourg)", "French", "français (Luxembourg)", 1252, 850, "LUX", "FRL"),
            new LocaleInfo(6156, "fr-MC", "French (Principality of Monaco)", "French", "français (Principauté de Monaco)", 1252, 850, "MCO", "FRM"),
            new LocaleInfo(1122, "fy-NL", "Frisian (Netherlands)", "Frisian", "Frysk (Nederlân)", 1252, 850, "NLD", "FYN"),
            new LocaleInfo(2108, "ga-IE", "Irish (Ireland)", "Irish", "Gaeilge (Éire)", 1252, 850, "IRL", "IRE"),
            new LocaleInfo(86, "gl", "Galician", "Galician", "galego", 1252, 850, "ESP", "GLC"),
            new LocaleInfo(1110, "gl-ES", "Galician (Galician)", "Galician", "galego (galego)", 1252, 850, "ESP", "GLC"),
            new LocaleInfo(1156, "gsw-FR", "Alsatian (France)", "Alsatian", "Elsässisch (Frànkrisch)", 1252, 850, "FRA", "GSW"),
            new LocaleInfo(71, "gu", "Gujarati", "Gujarati", "ગુજરાતી", 0, 1, "IND", "GUJ"),
            new LocaleInfo(1095, "gu-IN", "Gujarati (India)", "Gujarati", "ગુજરાતી (ભારત)", 0, 1, "IND", "GUJ"),
            new LocaleInfo(1128, "ha-Latn-NG", "Hausa (Latin, Nigeria)", "Hausa (Latin)", "Hausa (Nigeria)", 1252, 437, "NGA", "HAU"),
            new LocaleInfo(13, "he", "Hebrew‎", "Hebrew", "עברית‏", 1255, 862, "ISR", "HEB"),
            new LocaleInfo(1037, "he-IL", "Hebrew (Israel)‎", "Hebrew", "עברית (ישראל)‏", 1255, 862, "ISR", "HEB"),
            new LocaleInfo(57, "hi", "Hindi", "Hindi", "हिंदी", 0, 1, "IND", "HIN"),
            new LocaleInfo(1081, "hi-IN", "Hindi (India)", "Hindi", "हिंदी (भारत)", 0, 1, "IND", "HIN"),
            new LocaleInfo(26, "hr", "Croatian", "Croatian", "hrvatski", 1250, 852, "HRV", "HRV"),
            new LocaleInfo(4122, "hr-BA", "Croatian (Latin, Bosnia and Herzegovina)", "Croatian (Latin)", "hrvatski (Bosna i Hercegovina)", 1250, 852, "BIH", "HRB"),
            new LocaleInfo(1050, "hr-HR", "Croatian (Croatia)", "Croatian", "hrvatski (Hrvatska)", 1250, 852, "HRV", "HRV"),
            new LocaleInfo(14, "hu", "Hungarian", "Hungarian", "magyar", 1250, 852, "HUN", "HUN"),
            new LocaleInfo(1038, "hu-HU", "Hungarian (Hungary)", "Hungarian", "magyar (Magyarország)", 1250, 852, "HUN", "HUN"),
            new LocaleInfo(43, "hy", "Armenian", "Armenian", "Հայերեն", 0, 1, "ARM", "HYE"),
            new LocaleInfo(1067, "hy-AM", "Armenian (Armenia)", "Armenian", "Հայերեն (Հայաստան)", 0, 1, "ARM", "HYE"),
            new LocaleInfo(33, "id", "Indonesian", "Indonesian", "Bahasa Indonesia", 1252, 850, "IDN", "IND"),
            new LocaleInfo(1057, "id-ID", "Indonesian (Indonesia)", "Indonesian", "Bahasa Indonesia (Indonesia)", 1252, 850, "IDN", "IND"),
            new LocaleInfo(1136, "ig-NG", "Igbo (Nigeria)", "Igbo", "Igbo (Nigeria)", 1252, 437, "NGA", "IBO"),
            new LocaleInfo(1144, "ii-CN", "Yi (PRC)", "Yi", "ꆈꌠꁱꂷ (ꍏꉸꏓꂱꇭꉼꇩ)", 0, 1, "CHN", "III"),
            new LocaleInfo(15, "is", "Icelandic", "Icelandic", "íslenska", 1252, 850, "ISL", "ISL"),
            new LocaleInfo(1039, "is-IS", "Icelandic (Iceland)", "Icelandic", "íslenska (Ísland)", 1252, 850, "ISL", "ISL"),
            new LocaleInfo(16, "it", "Italian", "Italian", "italiano", 1252, 850, "ITA", "ITA"),
            new LocaleInfo(2064, "it-CH", "Italian (Switzerland)", "Italian", "italiano (Svizzera)", 1252, 850, "CHE", "ITS"),
            new LocaleInfo(1040, "it-IT", "Italian (Italy)", "Italian", "italiano (Italia)", 1252, 850, "ITA", "ITA"),
            new LocaleInfo(1117, "iu-Cans-CA", "Inuktitut (Syllabics, Canada)", "Inuktitut", "ᐃᓄᒃᑎᑐᑦ (ᑲᓇᑕ)", 0, 1, "CAN", "IUS"),
            new LocaleInfo(2141, "iu-Latn-CA", "Inuktitut (Latin, Canada)", "Inuktitut (Latin)", "Inuktitut (Kanatami) (kanata)", 1252, 437, "CAN", "IUK"),
            new LocaleInfo(17, "ja", "Japanese", "Japanese", "日本語", 932, 932, "JPN", "JPN"),
            new LocaleInfo(1041, "ja-JP", "Japanese (Japan)", "Japanese", "日本語 (日本)", 932, 932, "JPN", "JPN"),
            new LocaleInfo(55, "ka", "Georgian", "Georgian", "ქართული", 0, 1, "GEO", "KAT"),
            new LocaleInfo(1079, "ka-GE", "Georgian (Georgia)", "Georgian", "ქართული (საქართველო)", 0, 1, "GEO", "KAT"),
            new LocaleInfo(63, "kk", "Kazakh", "Kazakh", "Қазащb", 1251, 866, "KAZ", "KKZ"),
            new LocaleInfo(1087, "kk-KZ", "Kazakh (Kazakhstan)", "Kazakh", "Қазақ (Қазақстан)", 1251, 866, "KAZ", "KKZ"),
            new LocaleInfo(1135, "kl-GL", "Greenlandic (Greenland)", "Greenlandic", "kalaallisut (Kalaallit Nunaat)", 1252, 850, "GRL", "KAL"),
            new LocaleInfo(1107, "km-KH", "Khmer (Cambodia)", "Khmer", "ខ្មែរ (កម្ពុជា)", 0, 1, "KHM", "KHM"),
            new LocaleInfo(75, "kn", "Kannada", "Kannada", "ಕನ್ನಡ", 0, 1, "IND", "KDI"),
            new LocaleInfo(1099, "kn-IN", "Kannada (India)", "Kannada", "ಕನ್ನಡ (ಭಾರತ)", 0, 1, "IND", "KDI"),
            new LocaleInfo(18, "ko", "Korean", "Korean", "한국어", 949, 949, "KOR", "KOR"),
            new LocaleInfo(87, "kok", "Konkani", "Konkani", "कोंकणी", 0, 1, "IND", "KNK"),
            new LocaleInfo(1111, "kok-IN", "Konkani (India)", "Konkani", "कोंकणी (भारत)", 0, 1, "IND", "KNK"),
            new LocaleInfo(1042, "ko-KR", "Korean (Korea)", "Korean", "한국어 (대한민국)", 949, 949, "KOR", "KOR"),
            new LocaleInfo(64, "ky", "Kyrgyz", "Kyrgyz", "Кыргыз", 1251, 866, "KGZ", "KYR"),
            new LocaleInfo(1088, "ky-KG", "Kyrgyz (Kyrgyzstan)", "Kyrgyz", "Кыргыз (Кыргызстан)", 1251, 866, "KGZ", "KYR"),
            new LocaleInfo(1134, "lb-LU", "Luxembourgish (Luxembourg)", "Luxembourgish", "Lëtzebuergesch (Luxembourg)", 1252, 850, "LUX", "LBX"),
            new LocaleInfo(1108, "lo-LA", "Lao (Lao P.D.R.)", "Lao", "ລາວ (ສ.ປ.ປ. ລາວ)", 0, 1, "LAO", "LAO"),
            new LocaleInfo(39, "lt", "Lithuanian", "Lithuanian", "lietuvių", 1257, 775, "LTU", "LTH"),
            new LocaleInfo(1063, "lt-LT", "Lithuanian (Lithuania)", "Lithuanian", "lietuvių (Lietuva)", 1257, 775, "LTU", "LTH"),
            new LocaleInfo(38, "lv", "Latvian", "Latvian", "latviešu", 1257, 775, "LVA", "LVI"),
            new LocaleInfo(1062, "lv-LV", "Latvian (Latvia)", "Latvian", "latviešu (Latvija)", 1257, 775, "LVA", "LVI"),
            new LocaleInfo(1153, "mi-NZ", "Maori (New Zealand)", "Maori", "Reo Māori (Aotearoa)", 0, 1, "NZL", "MRI"),
            new LocaleInfo(47, "mk", "Macedonian", "Macedonian (FYROM)", "македонски јазик", 1251, 866, "MKD", "MKI"),
            new LocaleInfo(1071, "mk-MK", "Macedonian (Former Yugoslav Republic of Macedonia)", "Macedonian (FYROM)", "македонски јазик (Македонија)", 1251, 866, "MKD", "MKI"),
            new LocaleInfo(1100, "ml-IN", "Malayalam (India)", "Malayalam", "മലയാളം (ഭാരതം)", 0, 1, "IND", "MYM"),
            new LocaleInfo(80, "mn", "Mongolian", "Mongolian (Cyrillic)", "Монгол\u00A0хэл", 1251, 866, "MNG", "MON"),
            new LocaleInfo(1104, "mn-MN", "Mongolian (Cyrillic, Mongolia)", "Mongolian (Cyrillic)", "Монгол\u00A0хэл (Монгол\u00A0улс)", 1251, 866, "MNG", "MON"),
            new LocaleInfo(2128, "mn-Mong-CN", "Mongolian (Traditional Mongolian, PRC)", "Mongolian (Traditional Mongolian)", "ᠮᠣᠩᠭᠤᠯ ᠬᠡᠯᠡ (ᠪᠦᠭᠦᠳᠡ ᠨᠠᠢᠷᠠᠮᠳᠠᠬᠤ ᠳᠤᠮᠳᠠᠳᠤ ᠠᠷᠠᠳ ᠣᠯᠣᠰ)", 0, 1, "CHN", "MNG"),
            new LocaleInfo(1148, "moh-CA", "Mohawk (Mohawk)", "Mohawk", "Kanien'kéha (Canada)", 1252, 850, "CAN", "MWK"),
            new LocaleInfo(78, "mr", "Marathi", "Marathi", "मराठी", 0, 1, "IND", "MAR"),
            new LocaleInfo(1102, "mr-IN", "Marathi (India)", "Marathi", "मराठी (भारत)", 0, 1, "IND", "MAR"),
            new LocaleInfo(62, "ms", "Malay", "Malay", "Bahasa Malaysia", 1252, 850, "MYS", "MSL"),
            new LocaleInfo(2110, "ms-BN", "Malay (Brunei Darussalam)", "Malay", "Bahasa Malaysia (Brunei Darussalam)", 1252, 850, "BRN", "MSB"),
            new LocaleInfo(1086, "ms-MY", "Malay (Malaysia)", "Malay", "Bahasa Malaysia (Malaysia)", 1252, 850, "MYS", "MSL"),
            new LocaleInfo(1082, "mt-MT", "Maltese (Malta)", "Maltese", "Malti (Malta)", 0, 1, "MLT", "MLT"),
            new LocaleInfo(1044, "nb-NO", "Norwegian, Bokmål (Norway)", "Norwegian (Bokmål)", "norsk, bokmål (Norge)", 1252, 850, "NOR", "NOR"),
            new LocaleInfo(1121, "ne-NP", "Nepali (Nepal)", "Nepali", "नेपाली (नेपाल)", 0, 1, "NEP", "NEP"),
            new LocaleInfo(19, "nl", "Dutch", "Dutch", "Nederlands", 1252, 850, "NLD", "NLD"),
            new LocaleInfo(2067, "nl-BE", "Dutch (Belgium)", "Dutch", "Nederlands (België)", 1252, 850, "BEL", "NLB"),
            new LocaleInfo(1043, "nl-NL", "Dutch (Netherlands)", "Dutch", "Nederlands (Nederland)", 1252, 850, "NLD", "NLD"),
            new LocaleInfo(2068, "nn-NO", "Norwegian, Nynorsk (Norway)", "Norwegian (Nynorsk)", "norsk, nynorsk (Noreg)", 1252, 850, "NOR", "NON"),
            new LocaleInfo(20, "no", "Norwegian", "Norwegian (Bokmål)", "norsk", 1252, 850, "NOR", "NOR"),
            new LocaleInfo(1132, "nso-ZA", "Sesotho sa Leboa (South Africa)", "Sesotho sa Leboa", "Sesotho sa Leboa (Afrika Borwa)", 1252, 850, "ZAF", "NSO"),
            new LocaleInfo(1154, "oc-FR", "Occitan (France)", "Occitan", "Occitan (França)", 1252, 850, "FRA", "OCI"),
            new LocaleInfo(1096, "or-IN", "Oriya (India)", "Oriya", "ଓଡ଼ିଆ (ଭାରତ)", 0, 1, "IND", "ORI"),
            new LocaleInfo(70, "pa", "Punjabi", "Punjabi", "ਪੰਜਾਬੀ", 0, 1, "IND", "PAN"),
            new LocaleInfo(1094, "pa-IN", "Punjabi (India)", "Punjabi", "ਪੰਜਾਬੀ (ਭਾਰਤ)", 0, 1, "IND", "PAN"),
            new LocaleInfo(21, "pl", "Polish", "Polish", "polski", 1250, 852, "POL", "PLK"),
            new LocaleInfo(1045, "pl-PL", "Polish (Poland)", "Polish", "polski (Polska)", 1250, 852, "POL", "PLK"),
            new LocaleInfo(1164, "prs-AF", "Dari (Afghanistan)", "Dari", "درى (افغانستان)", 1256, 720, "AFG", "PRS"),
            new LocaleInfo(1123, "ps-AF", "Pashto (Afghanistan)", "Pashto", "پښتو (افغانستان)", 0, 1, "AFG", "PAS"),
            new LocaleInfo(22, "pt", "Portuguese", "Portuguese", "Português", 1252, 850, "BRA", "PTB"),
            new LocaleInfo(1046, "pt-BR", "Portuguese (Brazil)", "Portuguese", "Português (Brasil)", 1252, 850, "BRA", "PTB"),
            new LocaleInfo(2070, "pt-PT", "Portuguese (Portugal)", "Portuguese", "português (Portugal)", 1252, 850, "PRT", "PTG"),
            new LocaleInfo(1158, "qut-GT", "K'iche (Guatemala)", "K'iche", "K'iche (Guatemala)", 1252, 850, "GTM", "QUT"),
            new LocaleInfo(1131, "quz-BO", "Quechua (Bolivia)", "Quechua", "runasimi (Bolivia Suyu)", 1252, 850, "BOL", "QUB"),
            new LocaleInfo(2155, "quz-EC", "Quechua (Ecuador)", "Quechua", "runasimi (Ecuador Suyu)", 1252, 850, "ECU", "QUE"),
            new LocaleInfo(3179, "quz-PE", "Quechua (Peru)", "Quechua", "runasimi (Peru Suyu)", 1252, 850, "PER", "QUP"),
            new LocaleInfo(1047, "rm-CH", "Romansh (Switzerland)", "Romansh", "Rumantsch (Svizra)", 1252, 850, "CHE", "RMC"),
            new LocaleInfo(24, "ro", "Romanian", "Romanian", "română", 1250, 852, "ROM", "ROM"),
            new LocaleInfo(1048, "ro-RO", "Romanian (Romania)", "Romanian", "română (România)", 1250, 852, "ROM", "ROM"),
            new LocaleInfo(25, "ru", "Russian", "Russian", "русский", 1251, 866, "RUS", "RUS"),
            new LocaleInfo(1049, "ru-RU", "Russian (Russia)", "Russian", "русский (Россия)", 1251, 866, "RUS", "RUS"),
            new LocaleInfo(1159, "rw-RW", "Kinyarwanda (Rwanda)", "Kinyarwanda", "Kinyarwanda (Rwanda)", 1252, 437, "RWA", "KIN"),
            new LocaleInfo(79, "sa", "Sanskrit", "Sanskrit", "संस्कृत", 0, 1, "IND", "SAN"),
            new LocaleInfo(1157, "sah-RU", "Yakut (Russia)", "Yakut", "саха (Россия)", 1251, 866, "RUS", "SAH"),
            new LocaleInfo(1103, "sa-IN", "Sanskrit (India)", "Sanskrit", "संस्कृत (भारतम्)", 0, 1, "IND", "SAN"),
            new LocaleInfo(3131, "se-FI", "Sami, Northern (Finland)", "Sami (Northern)", "davvisámegiella (Suopma)", 1252, 850, "FIN", "SMG"),
            new LocaleInfo(1083, "se-NO", "Sami, Northern (Norway)", "Sami (Northern)", "davvisámegiella (Norga)", 1252, 850, "NOR", "SME"),
            new LocaleInfo(2107, "se-SE", "Sami, Northern (Sweden)", "Sami (Northern)", "davvisámegiella (Ruoŧŧa)", 1252, 850, "SWE", "SMF"),
            new LocaleInfo(1115, "si-LK", "Sinhala (Sri Lanka)", "Sinhala", "සිංහ (ශ්‍රී ලංකා)", 0, 1, "LKA", "SIN"),
            new LocaleInfo(27, "sk", "Slovak", "Slovak", "slovenčina", 1250, 852, "SVK", "SKY"),
            new LocaleInfo(1051, "sk-SK", "Slovak (Slovakia)", "Slovak", "slovenčina (Slovenská republika)", 1250, 852, "SVK", "SKY"),
            new LocaleInfo(36, "sl", "Slovenian", "Slovenian", "slovenski", 1250, 852, "SVN", "SLV"),
            new LocaleInfo(1060, "sl-SI", "Slovenian (Slovenia)", "Slovenian", "slovenski (Slovenija)", 1250, 852, "SVN", "SLV"),
            new LocaleInfo(6203, "sma-NO", "Sami, Southern (Norway)", "Sami (Southern)", "åarjelsaemiengiele (Nöörje)", 1252, 850, "NOR", "SMA"),
            new LocaleInfo(7227, "sma-SE", "Sami, Southern (Sweden)", "Sami (Southern)", "åarjelsaemiengiele (Sveerje)", 1252, 850, "SWE", "SMB"),
            new LocaleInfo(4155, "smj-NO", "Sami, Lule (Norway)", "Sami (Lule)", "julevusámegiella (Vuodna)", 1252, 850, "NOR", "SMJ"),
            new LocaleInfo(5179, "smj-SE", "Sami, Lule (Sweden)", "Sami (Lule)", "julevusámegiella (Svierik)", 1252, 850, "SWE", "SMK"),
            new LocaleInfo(9275, "smn-FI", "Sami, Inari (Finland)", "Sami (Inari)", "sämikielâ (Suomâ)", 1252, 850, "FIN", "SMN"),
            new LocaleInfo(8251, "sms-FI", "Sami, Skolt (Finland)", "Sami (Skolt)", "sääm´ǩiõll (Lää´ddjânnam)", 1252, 850, "FIN", "SMS"),
            new LocaleInfo(28, "sq", "Albanian", "Albanian", "shqipe", 1250, 852, "ALB", "SQI"),
            new LocaleInfo(1052, "sq-AL", "Albanian (Albania)", "Albanian", "shqipe (Shqipëria)", 1250, 852, "ALB", "SQI"),
            new LocaleInfo(31770, "sr", "Serbian", "Serbian (Latin)", "srpski", 1251, 855, "SCG", "SRB"),
            new LocaleInfo(7194, "sr-Cyrl-BA", "Serbian (Cyrillic, Bosnia and Herzegovina)", "Serbian (Cyrillic)", "српски (Босна и Херцеговина)", 1251, 855, "BIH", "SRN"),
            new LocaleInfo(3098, "sr-Cyrl-SP", "Serbian (Cyrillic, Serbia)", "Serbian (Cyrillic)", "српски (Србија\u00A0и\u00A0Црна\u00A0Гора)", 1251, 855, "SCG", "SRB"),
            new LocaleInfo(6170, "sr-Latn-BA", "Serbian (Latin, Bosnia and Herzegovina)", "Serbian (Latin)", "srpski (Bosna i Hercegovina)", 1250, 852, "BIH", "SRS"),
            new LocaleInfo(2074, "sr-Latn-SP", "Serbian (Latin, Serbia)", "Serbian (Latin)", "srpski (Srbija i Crna Gora)", 1250, 852, "SCG", "SRL"),
            new LocaleInfo(29, "sv", "Swedish", "Swedish", "svenska", 1252, 850, "SWE", "SVE"),
            new LocaleInfo(2077, "sv-FI", "Swedish (Finland)", "Swedish", "svenska (Finland)", 1252, 850, "FIN", "SVF"),
            new LocaleInfo(1053, "sv-SE", "Swedish (Sweden)", "Swedish", "svenska (Sverige)", 1252, 850, "SWE", "SVE"),
            new LocaleInfo(65, "sw", "Kiswahili", "Kiswahili", "Kiswahili", 1252, 437, "KEN", "SWK"),
            new LocaleInfo(1089, "sw-KE", "Kiswahili (Kenya)", "Kiswahili", "Kiswahili (Kenya)", 1252, 437, "KEN", "SWK"),
            new LocaleInfo(90, "syr", "Syriac‎", "Syriac", "ܣܘܪܝܝܐ‏", 0, 1, "SYR", "SYR"),
            new LocaleInfo(1114, "syr-SY", "Syriac (Syria)‎", "Syriac", "ܣܘܪܝܝܐ (سوريا)‏", 0, 1, "SYR", "SYR"),
            new LocaleInfo(73, "ta", "Tamil", "Tamil", "தமிழ்", 0, 1, "IND", "TAM"),
            new LocaleInfo(1097, "ta-IN", "Tamil (India)", "Tamil", "தமிழ் (இந்தியா)", 0, 1, "IND", "TAM"),
            new LocaleInfo(74, "te", "Telugu", "Telugu", "తెలుగు", 0, 1, "IND", "TEL"),
            new LocaleInfo(1098, "te-IN", "Telugu (India)", "Telugu", "తెలుగు (భారత\u00A0దేశం)", 0, 1, "IND", "TEL"),
            new LocaleInfo(1064, "tg-Cyrl-TJ", "Tajik (Cyrillic, Tajikistan)", "Tajik (Cyrillic)", "Тоҷикӣ (Тоҷикистон)", 1251, 866, "TAJ", "TAJ"),
            new LocaleInfo(30, "th", "Thai", "Thai", "ไทย", 874, 874, "THA", "THA"),
            new LocaleInfo(1054, "th-TH", "Thai (Thailand)", "Thai", "ไทย (ไทย)", 874, 874, "THA", "THA"),
            new LocaleInfo(1090, "tk-TM", "Turkmen (Turkmenistan)", "Turkmen", "türkmençe (Türkmenistan)", 1250, 852, "TKM", "TUK"),
            new LocaleInfo(1074, "tn-ZA", "Setswana (South Africa)", "Setswana", "Setswana (Aforika Borwa)", 1252, 850, "ZAF", "TSN"),
            new LocaleInfo(31, "tr", "Turkish", "Turkish", "Türkçe", 1254, 857, "TUR", "TRK"),
            new LocaleInfo(1055, "tr-TR", "Turkish (Turkey)", "Turkish", "Türkçe (Türkiye)", 1254, 857, "TUR", "TRK"),
            new LocaleInfo(68, "tt", "Tatar", "Tatar", "Татар", 1251, 866, "RUS", "TTT"),
            new LocaleInfo(1092, "tt-RU", "Tatar (Russia)", "Tatar", "Татар (Россия)", 1251, 866, "RUS", "TTT"),
            new LocaleInfo(2143, "tzm-Latn-DZ", "Tamazight (Latin, Algeria)", "Tamazight (Latin)", "Tamazight (Djazaïr)", 1252, 850, "DZA", "TZM"),
            new LocaleInfo(1152, "ug-CN", "Uighur (PRC)", "Uighur", "ئۇيغۇر يېزىقى (جۇڭخۇا خەلق جۇمھۇرىيىتى)", 1256, 720, "CHN", "UIG"),
            new LocaleInfo(34, "uk", "Ukrainian", "Ukrainian", "україньска", 1251, 866, "UKR", "UKR"),
            new LocaleInfo(1058, "uk-UA", "Ukrainian (Ukraine)", "Ukrainian", "україньска (Україна)", 1251, 866, "UKR", "UKR"),
            new LocaleInfo(32, "ur", "Urdu‎", "Urdu", "اُردو‏", 1256, 720, "PAK", "URD"),
            new LocaleInfo(1056, "ur-PK", "Urdu (Islamic Republic of Pakistan)‎", "Urdu", "اُردو (پاکستان)‏", 1256, 720, "PAK", "URD"),
            new LocaleInfo(67, "uz", "Uzbek", "Uzbek (Latin)", "U'zbek", 1254, 857, "UZB", "UZB"),
            new LocaleInfo(2115, "uz-Cyrl-UZ", "Uzbek (Cyrillic, Uzbekistan)", "Uzbek (Cyrillic)", "Ўзбек (Ўзбекистон)", 1251, 866, "UZB", "UZB"),
            new LocaleInfo(1091, "uz-Latn-UZ", "Uzbek (Latin, Uzbekistan)", "Uzbek (Latin)", "U'zbek (U'zbekiston Respublikasi)", 1254, 857, "UZB", "UZB"),
            new LocaleInfo(42, "vi", "Vietnamese", "Vietnamese", "Tiếng Việt", 1258, 1258, "VNM", "VIT"),
            new LocaleInfo(1066, "vi-VN", "Vietnamese (Vietnam)", "Vietnamese", "Tiếng Việt (Việt Nam)", 1258, 1258, "VNM", "VIT"),
            new LocaleInfo(2094, "wee-DE", "Lower Sorbian (Germany)", "Lower Sorbian", "dolnoserbšćina (Nimska)", 1252, 850, "GER", "DSB"),
            new LocaleInfo(1070, "wen-DE", "Upper Sorbian (Germany)", "Upper Sorbian", "hornjoserbšćina (Němska)", 1252, 850, "GER", "HSB"),
            new LocaleInfo(1160, "wo-SN", "Wolof (Senegal)", "Wolof", "Wolof (Sénégal)", 1252, 850, "SEN", "WOL"),
            new LocaleInfo(1076, "xh-ZA", "isiXhosa (South Africa)", "isiXhosa", "isiXhosa (uMzantsi Afrika)", 1252, 850, "ZAF", "XHO"),
            new LocaleInfo(1130, "yo-NG", "Yoruba (Nigeria)", "Yoruba", "Yoruba (Nigeria)", 1252, 437, "NGA", "YOR"),
            new LocaleInfo(2052, "zh-CN", "Chinese (People's Republic of China)", "Chinese", "中文(中华人民共和国)", 936, 936, "CHN", "CHS"),
            new LocaleInfo(4, "zh-Hans", "Chinese (Simplified)", "Chinese", "中文(简体)", 936, 936, "CHN", "CHS"),
            new LocaleInfo(31748, "zh-Hant", "Chinese (Traditional)", "Chinese", "中文(繁體)", 950, 950, "TWN", "CHT"),
            new LocaleInfo(3076, "zh-HK", "Chinese (Hong Kong S.A.R.)", "Chinese", "中文(香港特别行政區)", 950, 950, "HKG", "ZHH"),
            new LocaleInfo(5124, "zh-MO", "Chinese (Macao S.A.R.)", "Chinese", "中文(澳門特别行政區)", 950, 950, "MCO", "ZHM"),
            new LocaleInfo(4100, "zh-SG", "Chinese (Singapore)", "Chinese", "中文(新加坡)", 936, 936, "SGP", "ZHI"),
            new LocaleInfo(1028, "zh-TW", "Chinese (Taiwan)", "Chinese", "中文(台灣)", 950, 950, "TWN", "CHT"),
            new LocaleInfo(1077, "zu-ZA", "isiZulu (South Africa)", "isiZulu", "isiZulu (iNingizimu Afrika)", 1252, 850, "ZAF", "ZUL"),
        };

    }
}
