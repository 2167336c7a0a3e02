/*
 * Maps keyboard layout IDs to display names and back, using a fixed table of known layouts. A
 * display name is the layout name, the separator "_#", then the numeric ID, for example
 * "French_#1036". DisplayName2ID accepts either a bare number or such a display name, and for a
 * display name it looks up only the name part in the table. ID2DisplayName searches the table by
 * ID and falls back to the plain number. GetAllDisplayNames builds the selectable list in table
 * order from the same table.
 */
using System.Collections.Generic;

namespace Mailbox
{
    /// <summary>
    /// One entry of the layout table, pairing a layout name with its numeric ID; the static table
    /// at the end of the class holds every instance the lookups search.
    /// </summary>
    public class KeyboardInfo
    {
        /// <summary>
        /// Returned by DisplayName2ID whenever the input is neither an integer nor a known layout
        /// name, including null or blank input.
        /// </summary>
        public const int Invalid_Keyboard = 0;
        /// <summary>
        /// The table entry "United States - English" carries this same ID, so
        /// ID2DisplayName(Default_Keyboard) gives "United States - English_#1033".
        /// </summary>
        public const int Default_Keyboard = 1033; // "en-US"; English keyboard
        /// <summary>
        /// Joins name and ID in GetDisplayName; RetrieveNameFromDisplayName splits on the first
        /// occurrence of it.
        /// </summary>
        private const string Separator_In_DisplayName = "_#";

        public string Name;
        public int ID;

        public KeyboardInfo(string name, int id)
        {
            Name = name;
            ID = id;
        }

        /// <summary>
        /// Converts user-chosen text back to a layout ID. Text that parses as an integer is
        /// returned as is, even when no table entry has that ID: "1033" gives 1033 and "99999"
        /// gives 99999. Otherwise only the name part is matched and the number after the separator
        /// is ignored, so "French_#9" still gives 1036.
        /// </summary>
        public static int DisplayName2ID(string keyboardDisplayName)
        {
            int id = Invalid_Keyboard;
            int number;
            // int.TryParse with default settings allows surrounding whitespace and a leading sign,
            // so " -5 " returns -5 without any table check.
            if (int.TryParse(keyboardDisplayName, out number))
            {
                id = number;
            }
            else
            {
                string name = RetrieveNameFromDisplayName(keyboardDisplayName);
                // RetrieveNameFromDisplayName returns null only for null, empty or whitespace-only
                // input, which leaves the result at Invalid_Keyboard.
                if (name != null)
                {
                    // The comparison is exact and case-sensitive, so "french_#1036", or "French
                    // _#1036" with a space before the separator, finds nothing and yields
                    // Invalid_Keyboard.
                    KeyboardInfo ki = _commonKeyboards.Find(k => k.Name.Equals(name));
                    if (ki != null)
                    {
                        id = ki.ID;
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Returns the display name of the first table entry with the given ID. Some IDs appear
        /// under several names, so the earlier entry wins: 3072 gives "Buginese_#3072" and 1068
        /// gives "Azerbaijani (Standard)_#1068".
        /// </summary>
        public static string ID2DisplayName(int keyboardID)
        {
            string displayName;
            KeyboardInfo ki = _commonKeyboards.Find(k => k.ID == keyboardID);
            if (ki != null)
            {
                displayName = ki.GetDisplayName();
            }
            else
            {
                // IDs not in the table come back as the bare number, for example 12345 gives
                // "12345", which DisplayName2ID parses straight back to 12345.
                displayName = keyboardID.ToString();
            }

            return displayName;
        }

        /// <summary>
        /// Builds a new list on every call, with one string per table entry in table order, so a
        /// caller can change the list without touching the table. Entries that share an ID still
        /// produce separate strings because their names differ.
        /// </summary>
        public static List<string> GetAllDisplayNames()
        {
            List<string> displayNames = new List<string>();
            foreach (var keyboardInfo in _commonKeyboards)
            {
                displayNames.Add(keyboardInfo.GetDisplayName());
            }

            return displayNames;
        }

        /// <summary>
        /// For the entry ("French", 1036) this gives "French_#1036", the form DisplayName2ID splits
        /// again.
        /// </summary>
        private string GetDisplayName()
        {
            return Name + Separator_In_DisplayName + ID.ToString();
        }

        /// <summary>
        /// Returns the trimmed text before the first separator, or the whole trimmed text when no
        /// usable separator is found. Trimming happens before the search, so "  French_#1036  "
        /// gives "French".
        /// </summary>
        private static string RetrieveNameFromDisplayName(string displayName)
        {
            string name = null;
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                displayName = displayName.Trim();
                int pos = displayName.IndexOf(Separator_In_DisplayName);
                // A separator at position 0 leaves no name before it, so the whole string is kept:
                // "_#1036" is returned unchanged and later matches no table entry. A missing
                // separator gives -1 and takes the same branch.
                if (1 <= pos)
                {
                    name = displayName.Substring(0, pos);
                }
                else
                {
                    name = displayName;
                }
            }

            return name;
        }

//https://msdn.microsoft.com/en-us/library/windows/desktop/ms776320(v=vs.85).aspx
//http://kbdlayout.info/
        private readonly static List<KeyboardInfo> _commonKeyboards = new List<KeyboardInfo>()
        {
                new KeyboardInfo("Albanian", 1052),
                new KeyboardInfo("Arabic (101)", 1025),
                new KeyboardInfo("Arabic (102)", 66561),
                new KeyboardInfo("Arabic (102) AZERTY", 132097),
                new KeyboardInfo("Armenian Eastern", 1067),
                new KeyboardInfo("Armenian Phonetic", 132139),
                new KeyboardInfo("Armenian Typewriter", 197675),
                new KeyboardInfo("Armenian Western", 66603),
                new KeyboardInfo("Assamese - Inscript", 1101),
                new KeyboardInfo("Azerbaijani (Standard)", 1068),
                new KeyboardInfo("Azeri Cyrillic", 2092),
                new KeyboardInfo("Azeri Latin", 1068),
                new KeyboardInfo("Bashkir", 1133),
                new KeyboardInfo("Belarusian", 1059),
                new KeyboardInfo("Belgian (Comma)", 67596),
                new KeyboardInfo("Belgian (Period)", 2067),
                new KeyboardInfo("Belgian French", 2060),
                new KeyboardInfo("Bengali", 1093),
                new KeyboardInfo("Bengali - INSCRIPT", 132165),
                new KeyboardInfo("Bengali - INSCRIPT (Legacy)", 66629),
                new KeyboardInfo("Bosnian (Cyrillic)", 8218),
                new KeyboardInfo("Buginese", 3072),
                new KeyboardInfo("Bulgarian", 197634),
                new KeyboardInfo("Bulgarian (Latin)", 66562),
                new KeyboardInfo("Bulgarian (phonetic layout)", 132098),
                new KeyboardInfo("Bulgarian (phonetic traditional)", 263170),
                new KeyboardInfo("Bulgarian (Typewriter)", 1026),
                new KeyboardInfo("Canadian French", 4105),
                new KeyboardInfo("Canadian French (Legacy)", 3084),
                new KeyboardInfo("Canadian Multilingual Standard", 69641),
                new KeyboardInfo("Central Atlas Tamazight", 2143),
                new KeyboardInfo("Central Kurdish", 1065),
                new KeyboardInfo("Cherokee Nation", 1116),
                new KeyboardInfo("Cherokee Nation Phonetic", 66652),
                new KeyboardInfo("Chinese (Simplified) - US Keyboard", 2052),
                new KeyboardInfo("Chinese (Traditional) - US Keyboard", 1028),
                new KeyboardInfo("Chinese (Traditional, Hong Kong S.A.R.)", 3076),
                new KeyboardInfo("Chinese (Traditional Macao S.A.R.) US Keyboard", 5124),
                new KeyboardInfo("Chinese (Simplified, Singapore) - US keyboard", 4100),
                new KeyboardInfo("Croatian", 1050),
                new KeyboardInfo("Czech", 1029),
                new KeyboardInfo("Czech (QWERTY)", 66565),
                new KeyboardInfo("Czech Programmers", 132101),
                new KeyboardInfo("Danish", 1030),
                new KeyboardInfo("Devanagari-INSCRIPT", 1081),
                new KeyboardInfo("Divehi Phonetic", 1125),
                new KeyboardInfo("Divehi Typewriter", 66661),
                new KeyboardInfo("Dutch", 1043),
                new KeyboardInfo("Estonian", 1061),
                new KeyboardInfo("Faeroese", 1080),
                new KeyboardInfo("Finnish", 1035),
                new KeyboardInfo("Finnish with Sami", 67643),
                new KeyboardInfo("French", 1036),
                new KeyboardInfo("Futhark", 3072),
                new KeyboardInfo("Gaelic", 71689),
                new KeyboardInfo("Georgian", 1079),
                new KeyboardInfo("Georgian (Ergonomic)", 132151),
                new KeyboardInfo("Georgian (QWERTY)", 66615),
                new KeyboardInfo("Georgian Ministry of Education and Science Schools", 197687),
                new KeyboardInfo("Georgian (Old Alphabets)", 263223),
                new KeyboardInfo("German", 1031),
                new KeyboardInfo("German (IBM)", 66567),
                new KeyboardInfo("Gothic", 3072),
                new KeyboardInfo("Greek", 1032),
                new KeyboardInfo("Greek (220)", 66568),
                new KeyboardInfo("Greek (220) Latin", 197640),
                new KeyboardInfo("Greek (319)", 132104),
                new KeyboardInfo("Greek (319) Latin", 263176),
                new KeyboardInfo("Greek Latin", 328713),
                new KeyboardInfo("Greek Polytonic", 394248),
                new KeyboardInfo("Greenlandic", 1135),
                new KeyboardInfo("Guarani", 1140),
                new KeyboardInfo("Gujarati", 1095),
                new KeyboardInfo("Hausa", 1128),
                new KeyboardInfo("Hebrew", 1037),
                new KeyboardInfo("Hindi Traditional", 66617),
                new KeyboardInfo("Hungarian", 1038),
                new KeyboardInfo("Hungarian 101-key", 66574),
                new KeyboardInfo("Icelandic", 1039),
                new KeyboardInfo("Igbo", 1136),
                new KeyboardInfo("India", 16393),
                new KeyboardInfo("Inuktitut - Latin", 2141),
                new KeyboardInfo("Inuktitut - Naqittaut", 66653),
                new KeyboardInfo("Irish", 6153),
                new KeyboardInfo("Italian", 1040),
                new KeyboardInfo("Italian (142)", 66576),
                new KeyboardInfo("Japanese", 1041),
                new KeyboardInfo("Javanese", 3072),
                new KeyboardInfo("Kannada", 1099),
                new KeyboardInfo("Kazakh", 1087),
                new KeyboardInfo("Khmer", 1107),
                new KeyboardInfo("Khmer (NIDA)", 66643),
                new KeyboardInfo("Korean", 1042),
                new KeyboardInfo("Kyrgyz Cyrillic", 1088),
                new KeyboardInfo("Lao", 1108),
                new KeyboardInfo("Latin American", 2058),
                new KeyboardInfo("Latvian (Standard)", 1062),
                new KeyboardInfo("Latvian (Legacy)", 66598),
                new KeyboardInfo("Lisu (Basic)", 461824),
                new KeyboardInfo("Lisu (Standard)", 527360),
                new KeyboardInfo("Lithuanian", 66599),
                new KeyboardInfo("Lithuanian IBM", 1063),
                new KeyboardInfo("Lithuanian Standard", 132135),
                new KeyboardInfo("Luxembourgish", 1134),
                new KeyboardInfo("Macedonia (FYROM)", 1071),
                new KeyboardInfo("Macedonia (FYROM) - Standard", 66607),
                new KeyboardInfo("Malayalam", 1100),
                new KeyboardInfo("Maltese 47-Key", 1082),
                new KeyboardInfo("Maltese 48-key", 66618),
                new KeyboardInfo("Maori", 1153),
                new KeyboardInfo("Marathi", 1102),
                new KeyboardInfo("Mongolian (Mongolian Script - Legacy)", 2128),
                new KeyboardInfo("Mongolian (Mongolian Script - Standard)", 2128),
                new KeyboardInfo("Mongolian Cyrillic", 1104),
                new KeyboardInfo("Myanmar", 68608),
                new KeyboardInfo("N'ko", 592896),
                new KeyboardInfo("Nepali", 1121),
                new KeyboardInfo("New Tai Lue", 134144),
                new KeyboardInfo("Norwegian", 1044),
                new KeyboardInfo("Norwegian with Sami", 1083),
                new KeyboardInfo("Ol Chiki", 3072),
                new KeyboardInfo("Old Italic", 3072),
                new KeyboardInfo("Oriya", 1096),
                new KeyboardInfo("Osmanya", 3072),
                new KeyboardInfo("Pashto (Afghanistan)", 1123),
                new KeyboardInfo("Persian", 1065),
                new KeyboardInfo("Persian (Standard)", 328745),
                new KeyboardInfo("Phags-pa", 658432),
                new KeyboardInfo("Polish (214)", 66581),
                new KeyboardInfo("Polish (Programmers)", 1045),
                new KeyboardInfo("Portuguese", 2070),
                new KeyboardInfo("Portuguese (Brazilian ABNT)", 1046),
                new KeyboardInfo("Portuguese (Brazilian ABNT2)", 66582),
                new KeyboardInfo("Punjabi", 1094),
                new KeyboardInfo("Romanian (Legacy)", 1048),
                new KeyboardInfo("Romanian (Programmers)", 132120),
                new KeyboardInfo("Romanian (Standard)", 66584),
                new KeyboardInfo("Russian", 1049),
                new KeyboardInfo("Russian - Mnemonic", 132121),
                new KeyboardInfo("Russian (Typewriter)", 66585),
                new KeyboardInfo("Sakha", 1157),
                new KeyboardInfo("Sami Extended Finland-Sweden", 133179),
                new KeyboardInfo("Sami Extended Norway", 66619),
                new KeyboardInfo("Serbian (Cyrillic)", 3098),
                new KeyboardInfo("Serbian (Latin)", 2074),
                new KeyboardInfo("Sesotho sa Leboa", 1132),
                new KeyboardInfo("Setswana", 1074),
                new KeyboardInfo("Sinhala", 1115),
                new KeyboardInfo("Sinhala - wij 9", 66651),
                new KeyboardInfo("Slovak", 1051),
                new KeyboardInfo("Slovak (QWERTY)", 66587),
                new KeyboardInfo("Slovenian", 1060),
                new KeyboardInfo("Sora", 3072),
                new KeyboardInfo("Sorbian Extended", 66606),
                new KeyboardInfo("Sorbian Standard", 132142),
                new KeyboardInfo("Sorbian Standard (Legacy)", 1070),
                new KeyboardInfo("Spanish", 1034),
                new KeyboardInfo("Spanish Variation", 66570),
                new KeyboardInfo("Swedish", 1053),
                new KeyboardInfo("Swedish with Sami", 2107),
                new KeyboardInfo("Swiss French", 4108),
                new KeyboardInfo("Swiss German", 2055),
                new KeyboardInfo("Syriac", 1114),
                new KeyboardInfo("Syriac Phonetic", 66650),
                new KeyboardInfo("Tai Le", 199680),
                new KeyboardInfo("Tajik", 1064),
                new KeyboardInfo("Tamil", 1097),
                new KeyboardInfo("Tatar", 1092),
                new KeyboardInfo("Tatar (Legacy)", 1092),
                new KeyboardInfo("Telugu", 1098),
                new KeyboardInfo("Thai Kedmanee", 1054),
                new KeyboardInfo("Thai Kedmanee (non-ShiftLock)", 132126),
                new KeyboardInfo("Thai Pattachote", 66590),
                new KeyboardInfo("Thai Pattachote (non-ShiftLock)", 197662),
                new KeyboardInfo("Tibetan (PRC - Standard)", 1105),
                new KeyboardInfo("Tibetan (PRC - Legacy)", 1105),
                new KeyboardInfo("Tifinagh (Basic)", 330752),
                new KeyboardInfo("Tifinagh (Full)", 396288),
                new KeyboardInfo("Turkish F", 66591),
                new KeyboardInfo("Turkish Q", 1055),
                new KeyboardInfo("Turkmen", 1090),
                new KeyboardInfo("Uyghur (Legacy)", 1152),
                new KeyboardInfo("Ukrainian", 1058),
                new KeyboardInfo("Ukrainian (Enhanced)", 132130),
                new KeyboardInfo("United Kingdom", 2057),
                new KeyboardInfo("United Kingdom Extended", 1106),
                new KeyboardInfo("United States - Dvorak", 66569),
                new KeyboardInfo("United States - International", 132105),
                new KeyboardInfo("United States-Dvorak for left hand", 197641),
                new KeyboardInfo("United States-Dvorak for right hand", 263177),
                new KeyboardInfo("United States - English", 1033),
                new KeyboardInfo("Urdu", 1056),
                new KeyboardInfo("Uyghur", 66688),
                new KeyboardInfo("Uzbek Cyrillic", 2115),
                new KeyboardInfo("Vietnamese", 1066),
                new KeyboardInfo("Wolof", 1160),
                new KeyboardInfo("Yakut", 1157),
                new KeyboardInfo("Yoruba", 1130)
        };
    }
}
