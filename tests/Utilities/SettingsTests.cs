using utilities;
using Xunit;

namespace Tests.Utilities
{
    [Collection("Process-wide logger and settings")]
    public class SettingsTests
    {
        private enum DownloadStyle { Http, Bits }

        private static void WriteSettings(string path, string settings)
        {
            TestDirs.WriteWindowsPath(path, TestDirs.SettingsFile(settings));
        }

        [Fact]
        public void SysWinSettings_PlatformEntriesOverrideAnyAndValuesConvert()
        {
            TestMachine.EnsureSmbios();
            string file = TestDirs.SysWinSettingsPath;
            WriteSettings(file,
                "<platform name=\"any\"><setting name=\"retry.count\">3</setting><setting name=\"feature.on\">true</setting>" +
                "<setting name=\"download.style\">http</setting><setting name=\"bad.int\">x1</setting></platform>" +
                "<platform name=\"0A5C\"><setting name=\"retry.count\">9</setting></platform>" +
                "<platformgroup><platform name=\"0a5c\"/><platform name=\"0B11\"/><setting name=\"group.only\">yes</setting></platformgroup>");
            try
            {
                SysWinSettingsParser settings = SysWinSettingsParser.GetInstace();
                settings.Reload();

                Assert.Equal(9, settings.GetIntValue("RETRY.count", 0));
                Assert.Equal("yes", settings.GetValue("group.only"));
                Assert.True(settings.GetBoolValue("feature.on", false));
                Assert.Equal(DownloadStyle.Http, settings.GetEnumValue("download.style", DownloadStyle.Bits));
                Assert.Equal(7, settings.GetIntValue("bad.int", 7));
                Assert.Equal(DownloadStyle.Bits, settings.GetEnumValue("missing", DownloadStyle.Bits));
                Assert.Null(settings.GetValue("missing"));
            }
            finally
            {
                TestDirs.DeleteWindowsPath(file);
            }
        }

        [Fact]
        public void SysSosSettings_DebugFileOverridesBaseFile()
        {
            TestMachine.EnsureSmbios();
            SysSosSettingsParser.ReSetFilePath(TestDirs.Create());
            WriteSettings(SysSosSettingsParser.Base_Sys_Settings_Sos_Path,
                "<platform name=\"any\"><setting name=\"a\">1</setting><setting name=\"b\">base</setting></platform>" +
                "<platform name=\"0a5c\"><setting name=\"c\">platform</setting></platform>" +
                "<platform name=\"0B11\"><setting name=\"a\">other platform</setting></platform>");
            WriteSettings(SysSosSettingsParser.Debug_Sys_Settings_Sos_Path,
                "<platform name=\"any\"><setting name=\"b\">debug</setting><setting name=\"c\">any</setting></platform>");

            SysSosSettingsParser settings = SysSosSettingsParser.GetInstace();
            settings.Reload();

            Assert.Equal("1", settings.GetValue("a"));
            Assert.Equal("debug", settings.GetValue("b"));
            Assert.Equal("platform", settings.GetValue("c"));
        }
    }
}
