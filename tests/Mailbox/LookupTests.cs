using global::Mailbox;
using Xunit;

namespace Tests.Mailbox
{
    public class LookupTests
    {
        [Fact]
        public void KeyboardInfo_MapsDisplayNamesAndIds()
        {
            Assert.Equal("German_#1031", KeyboardInfo.ID2DisplayName(1031));
            Assert.Equal(1031, KeyboardInfo.DisplayName2ID(" German_#1031 "));
            Assert.Equal(66567, KeyboardInfo.DisplayName2ID("German (IBM)"));
            Assert.Equal(66688, KeyboardInfo.DisplayName2ID("Uyghur"));
            Assert.Equal(1079, KeyboardInfo.DisplayName2ID("Georgian"));
            Assert.Equal(1036, KeyboardInfo.DisplayName2ID("1036"));
            Assert.Equal(KeyboardInfo.Invalid_Keyboard, KeyboardInfo.DisplayName2ID("Klingon"));
            Assert.Equal("99999", KeyboardInfo.ID2DisplayName(99999));
            Assert.Contains("French_#1036", KeyboardInfo.GetAllDisplayNames());
        }

        [Fact]
        public void LocaleInfo_MapsCultureNamesAndLcids()
        {
            Assert.Equal("de-DE_#1031", LocaleInfo.LCID2DisplayName(1031));
            Assert.Equal("de-DE", LocaleInfo.LCID2CultureName(1031));
            Assert.Equal(3079, LocaleInfo.DisplayName2LCID("de-AT_#3079"));
            Assert.Equal(1031, LocaleInfo.DisplayName2LCID("de-DE"));
            Assert.Equal(LocaleInfo.Invalid_Locale, LocaleInfo.DisplayName2LCID("xx-XX"));
            Assert.True(LocaleInfo.findLocaleInfo("fr"));
            Assert.False(LocaleInfo.findLocaleInfo("xx-XX"));
        }
    }
}
