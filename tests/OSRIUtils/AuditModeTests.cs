using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using OSRIUtils;
using USMTUtils;
using utilities;
using Xunit;

namespace Tests.OSRIUtils
{
    [Collection("Process-wide logger and settings")]
    public class AuditModeTests
    {
        private static readonly XNamespace U = "urn:schemas-microsoft-com:unattend";

        // What AuditUtils.SetupAuditMode does once the audit tools are on the OS partition: the answer file from the
        // template of the download drive, with the commands that OSRIAppInstallationWrapper prepares.
        private static XDocument AnswerFile(string language)
        {
            TestMachine.EnsureSmbios(); // the settings singleton that the wrapper creates takes the platform id
            string dir = TestDirs.Create();
            string template = Path.Combine(dir, "template.xml");
            File.WriteAllText(template, "<?xml version='1.0' encoding='utf-8'?><unattend xmlns='" + U + "'/>");
            string os = Path.Combine(dir, "os"), answer = Path.Combine(os, "unattend.xml");
            string apps = Path.Combine(dir, "apps");
            Directory.CreateDirectory(apps);
            Assert.True(AuditUtils.GenerateUnattendFile(os, dir, apps, language, template, answer, null, out string error), error);
            return XDocument.Load(answer);
        }

        private static string[] Commands(XDocument doc, string what) =>
            doc.Descendants(U + "RunSynchronousCommand").Select(c => (string)c.Element(U + what)).ToArray();

        [Fact]
        public void AuditModeAnswerFileRunsOobeAndSystemConfiguration()
        {
            XDocument doc = AnswerFile("fr-FR");

            Assert.Equal(new[] { "OOBE", "System Configuration" }, Commands(doc, "Description"));
            Assert.Equal(new[] { "1", "2" }, Commands(doc, "Order"));
            Assert.Equal(new[] { "cmd /c " + Path.Combine("c:\\", "windows\\system32\\sysprep\\sysprep.exe") + " /oobe /quit", "cmd /c timeout /t 0" },
                Commands(doc, "Path"));
            XElement international = doc.Descendants(U + "component").First(c => (string)c.Attribute("name") == "Microsoft-Windows-International-Core");
            Assert.Equal(new[] { "fr-FR", "fr-FR", "fr-FR", "fr-FR" },
                new[] { "InputLocale", "SystemLocale", "UserLocale", "UILanguage" }.Select(n => (string)international.Element(U + n)));
        }

        [Fact]
        public void MigratedUsersAreCreatedAndTheFirstAdministratorLogsOn()
        {
            TestMachine.EnsureSmbios();
            SysSosSettingsParser.ReSetFilePath(TestDirs.Create());
            TestDirs.WriteWindowsPath(SysSosSettingsParser.Base_Sys_Settings_Sos_Path, "<Signature><Object><settings><platform name='any'>" +
                string.Concat(new[] { "HideEULAPage", "HideLocalAccountScreen", "HideOEMRegistrationScreen", "HideOnlineAccountScreens", "HideWirelessSetupInOOBE" }
                    .Select(n => "<setting name='oobe." + n + "'>true</setting>")) + "<setting name='oobe.ProtectYourPC'>1</setting></platform></settings></Object></Signature>");
            SysSosSettingsParser.GetInstace().Reload();
            DataMigration migration = DataMigration.Instance;
            SecureString Password(string text) { var s = new SecureString(); text.ToList().ForEach(s.AppendChar); return s; }
            migration.IsUSMT = true;
            migration.CurrentMigrationConfig = new MigrationConfig { SystemLocale = "de-DE", UserLocale = "de-CH", SecondInputLocale = "fr-CH" };
            migration.MigUserInfo = new List<LocalUserWithPassword>
            {
                new LocalUserWithPassword { IsSelected = true, UserInfo = new LocalUser("1001", "anna", "Administrators", "Anna M", "", null, null), SecurePassword = Password("pw1") },
                new LocalUserWithPassword { IsSelected = false, UserInfo = new LocalUser("1002", "ben", "Users", "", "", null, null), SecurePassword = Password("pw2") },
            };
            try
            {
                XDocument doc = AnswerFile("en-US");

                Assert.Equal(new[] { "anna" }, doc.Descendants(U + "LocalAccount").Select(a => (string)a.Element(U + "Name")));
                Assert.Equal(OSRIAppInstallationWrapper.EncryptSensitiveData("pw1"), doc.Descendants(U + "LocalAccount").Single().Element(U + "Password").Element(U + "Value").Value);
                Assert.Equal(new[] { "Administrator", "anna" }, doc.Descendants(U + "AutoLogon").Select(a => (string)a.Element(U + "Username")));
                Assert.Equal("true", (string)doc.Descendants(U + "HideOnlineAccountScreens").Single());
                Assert.Empty(doc.Descendants(U + "ProtectYourPC"));              // privacy settings not migrated: left to the user
                XElement international = doc.Descendants(U + "component").First(c => (string)c.Attribute("name") == "Microsoft-Windows-International-Core");
                Assert.Equal(new[] { "de-CH;fr-CH", "de-DE", "de-CH", "en-US" },
                    new[] { "InputLocale", "SystemLocale", "UserLocale", "UILanguage" }.Select(n => (string)international.Element(U + n)));
            }
            finally
            {
                migration.IsUSMT = false;
                migration.MigUserInfo.Clear();
            }
        }
    }
}
