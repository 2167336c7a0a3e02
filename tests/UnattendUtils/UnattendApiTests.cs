using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnattendUtils;
using UnattendUtils.Components;
using Xunit;

namespace Tests.UnattendUtils
{
    public class UnattendApiTests
    {
        private static readonly XNamespace U = "urn:schemas-microsoft-com:unattend";
        private static readonly XNamespace Wcm = "http://schemas.microsoft.com/WMIConfig/2002/State";
        private const string Shell = "Microsoft-Windows-Shell-Setup";

        private static string Template(string dir)
        {
            string path = Path.Combine(dir, "template.xml");
            File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8'?><unattend xmlns='" + U + "'>" +
                "<settings pass='specialize'><component name='" + Shell + "'><ComputerName>*</ComputerName></component></settings>" +
                "<settings pass='oobeSystem'><component name='" + Shell + "'><ProductKey>XXXXX-XXXXX</ProductKey><TimeZone>UTC</TimeZone></component></settings></unattend>");
            return path;
        }

        private static XElement Component(XDocument doc, string pass, string name)
        {
            return doc.Root.Elements(U + "settings").Single(s => (string)s.Attribute("pass") == pass)
                .Elements(U + "component").Single(c => (string)c.Attribute("name") == name);
        }

        [Fact]
        public void CreateAnswerFile_WritesTheElementsSettingsIntoTheTemplate()
        {
            string dir = TestDirs.Create();
            string result = Path.Combine(dir, "unattend.xml");
            var element = new UnattendElement
            {
                TemplateUnattendFile = Template(dir),
                ImageCatalogFile = Path.Combine(dir, "missing.clg"),
                LocalAccountList = new List<LocalAccount>
                {
                    new LocalAccount { Name = "anna", Group = "Administrators", Password = new AccountPassword { Value = "UABhAHMAcwA=" } },
                    new LocalAccount { Name = "ben", Group = "Users" },
                },
                AutoLogon_AuditSystem = new AutoLogon { Username = "Administrator" },
                AutoLogon_OOBESystem = new AutoLogon { Username = "anna", LogonCount = 2 },
                OobeBehavior = new OobeBehavior { HideEULAPage = false },
                FirstLogonCommands = { new SynchronousCommand { CommandLine = "cmd /c first.cmd", Description = "First", Order = 1 } },
                LogonCommands = { new AsynchronousCommand { CommandLine = "C:\\torritix\\usmt\\SetWallpaper.exe", Description = "Set Wallpaper", Order = 1 } },
                RunSynchronousCommandList = { new RunSynchronousCommand { Path = "C:\\torritix\\apps\\audit.exe", Description = "Launch Audit", Order = 1 } },
                SystemLocale = "fr-FR", UILanguage = "fr-FR", UserLocale = "fr-FR",
            };
            string error = null;

            Assert.True(new UnattendApi().CreateAnswerFile(element, result, ref error));

            XDocument doc = XDocument.Load(result);
            XElement oobe = Component(doc, "oobeSystem", Shell);
            Assert.Null(oobe.Element(U + "ProductKey"));
            Assert.Equal("UTC", (string)oobe.Element(U + "TimeZone"));
            Assert.Equal("*", (string)Component(doc, "specialize", Shell).Element(U + "ComputerName"));

            XElement[] accounts = Component(doc, "auditSystem", Shell).Descendants(U + "LocalAccount").ToArray();
            Assert.Equal(new[] { "anna", "ben" }, accounts.Select(a => (string)a.Element(U + "Name")));
            Assert.All(accounts, a => Assert.Equal("add", (string)a.Attribute(Wcm + "action")));
            Assert.Equal(new[] { "UABhAHMAcwA=", "false" }, accounts[0].Element(U + "Password").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "", "true" }, accounts[1].Element(U + "Password").Elements().Select(e => e.Value));
            Assert.Equal("Administrator", (string)Component(doc, "auditSystem", Shell).Element(U + "AutoLogon").Element(U + "Username"));

            XElement autoLogon = oobe.Element(U + "AutoLogon");
            Assert.Equal(new[] { "anna", "2", "", "true" }, new[] { "Username", "LogonCount", "Password", "Password" }
                .Select((n, i) => i < 2 ? (string)autoLogon.Element(U + n) : (string)autoLogon.Element(U + n).Elements().ElementAt(i - 2)));
            Assert.Equal(new[] { "false", "3" }, new[] { "HideEULAPage", "ProtectYourPC" }.Select(n => (string)oobe.Element(U + "OOBE").Element(U + n)));
            Assert.Equal("cmd /c first.cmd", (string)oobe.Descendants(U + "SynchronousCommand").Single().Element(U + "CommandLine"));
            Assert.Equal("C:\\torritix\\usmt\\SetWallpaper.exe", (string)oobe.Descendants(U + "AsynchronousCommand").Single().Element(U + "CommandLine"));

            XElement international = Component(doc, "oobeSystem", "Microsoft-Windows-International-Core");
            Assert.Equal(new[] { "en-US", "fr-FR", "fr-FR", "fr-FR" },
                new[] { "InputLocale", "SystemLocale", "UserLocale", "UILanguage" }.Select(n => (string)international.Element(U + n)));
            XElement run = Component(doc, "auditUser", "Microsoft-Windows-Deployment").Descendants(U + "RunSynchronousCommand").Single();
            Assert.Equal(new[] { "C:\\torritix\\apps\\audit.exe", "1", "Never" }, new[] { "Path", "Order", "WillReboot" }.Select(n => (string)run.Element(U + n)));
        }

        [Fact]
        public void CreateAnswerFile_ATemplateThatIsNoAnswerFileFailsWithAMessage()
        {
            string dir = TestDirs.Create();
            string template = Path.Combine(dir, "template.xml");
            File.WriteAllText(template, "<settings/>");
            string error = null;

            Assert.False(new UnattendApi().CreateAnswerFile(new UnattendElement { TemplateUnattendFile = template }, Path.Combine(dir, "out.xml"), ref error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.False(File.Exists(Path.Combine(dir, "out.xml")));
        }
    }
}
