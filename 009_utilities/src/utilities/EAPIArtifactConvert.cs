using System.Collections.Generic;
using DorviNor;

namespace utilities
{
    /// <summary>
    /// Converts between the language codes of the OS-image artifacts that the backend (EAPI) lists and Windows
    /// culture names.
    /// </summary>
    public static class EAPIArtifactConvert
    {
        /// <summary>Artifact language code to culture name.</summary>
        public static readonly Dictionary<string, string> LangMapList = new Dictionary<string, string>
        {
            { "ar", LanguageInfo.arAE }, { "cs", LanguageInfo.csCZ }, { "da", LanguageInfo.daDK },
            { "de", LanguageInfo.deDE }, { "el", LanguageInfo.elGR }, { "en", LanguageInfo.enUS },
            { "es", LanguageInfo.esES }, { "fi", LanguageInfo.fiFI }, { "fr", LanguageInfo.frFR },
            { "he", LanguageInfo.heIL }, { "hu", LanguageInfo.huHU }, { "it", LanguageInfo.itIT },
            { "ja", LanguageInfo.jaJP }, { "ko", LanguageInfo.koKR }, { "nl", LanguageInfo.nlNL },
            { "nb", LanguageInfo.nbNO }, { "pl", LanguageInfo.plPL }, { "pt-BR", LanguageInfo.ptBR },
            { "pt-PT", LanguageInfo.ptPT }, { "ro", LanguageInfo.roRO }, { "ru", LanguageInfo.ruRU },
            { "sk", LanguageInfo.skSK }, { "sl", LanguageInfo.slSI }, { "sv", LanguageInfo.svSE },
            { "tr", LanguageInfo.trTR }, { "uk", LanguageInfo.ukUA }, { "zh-CN", LanguageInfo.zhCN },
            { "zh-TW", LanguageInfo.zhTW }, { "zh-HK", LanguageInfo.zhHK }, { "zh-MO", LanguageInfo.zhMO },
            { "zh-SG", LanguageInfo.zhSG },
        };
    }
}
