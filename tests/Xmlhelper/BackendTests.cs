using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Win32;
using utilities;
using xmlhelper;
using Xunit;
using ManifestConfig = xmlhelper.Backend.ManifestConfig;
using ManifestType = xmlhelper.Backend.ManifestType;

namespace Tests.Xmlhelper
{
    [Collection(BackendState.Name)]
    public class BackendTests
    {
        private const string Releases = "https://updater.example/non_du/supportassist/saremediation/releases/";

        [Fact]
        public void ManifestUrls_FollowTheReleasePathAndTheStagingSwitch()
        {
            TestMachine.EnsureSmbios();
            ManifestConfig.ClearbackendRelPath();
            ManifestConfig.PlatformID = "i14700-cad";
            Assert.Equal(Releases + "latest/sos/manifest_i14700-cad.xml", ManifestConfig.GetBackendManifestName(ManifestType.SOS));
            Assert.Equal(Releases + "latest/previous/windows/windows_manifest-" + TestMachine.PlatformId + ".xml",
                ManifestConfig.GetBackendManifestName(ManifestType.Windows, true));
            try
            {
                ManifestConfig.SetBackendRelPath("4.2.0");
                Assert.Equal(Releases + "4.2.0/windows/custom_action.xml", ManifestConfig.GetBackendManifestName(ManifestType.CustomAction));
                Assert.Equal(Releases + "4.2.0", UpdaterUtils.BackendURLInRegistry(Releases + "latest"));

                ExcalDebugSwitcher.SetInAppBackendType(true);
                ManifestConfig.SetBackendRelPath("4.3.0");
                Assert.Equal("https://updater.example/non_du/supportassist/saremediation/staging/4.3.0/sos/manifest_i14700-cad.xml",
                    ManifestConfig.GetBackendManifestName(ManifestType.SOS));
                Assert.Equal("https://updater.example/serviceos/staging/driverset/primarydrivermanifest.xml",
                    ManifestConfig.GetVirtualBackendManifestUrl(ManifestType.Drivers));
            }
            finally
            {
                ExcalDebugSwitcher.SetInAppBackendType(false);
                ManifestConfig.ClearbackendRelPath();
            }
            Assert.Equal(Releases + "latest/sos/manifest_i14700-cad.xml", ManifestConfig.GetBackendManifestName(ManifestType.SOS));
            Assert.Equal("https://updater.example/serviceos/production/basesos/sosmanifest.xml", ManifestConfig.GetVirtualBackendManifestUrl(ManifestType.BaseSOS));

            string dir = TestDirs.Create();
            string local = ManifestConfig.GetLocalManifestName(ManifestType.SOS, dir);
            Assert.Equal(Path.Combine(dir, "BackendManifests", "manifest_sos.xml"), local);
            Assert.True(Directory.Exists(Path.GetDirectoryName(local)));
        }

        [Fact]
        public void ManifestsNotSignedWithTheProductionKeyGiveNothing()
        {
            string dir = TestDirs.Create();
            string bare = Path.Combine(dir, "bare.xml");
            File.WriteAllText(bare, Manifests.Sos);
            X509Certificate2 testKey = TestCertificates.Create();
            string signedWithTestKey = Manifests.WriteSignedWith(testKey, Path.Combine(dir, "manifest_sos.xml"), Manifests.Sos);
            var signature = new XmlDocument { PreserveWhitespace = true };
            signature.Load(signedWithTestKey);
            var signedXml = new SignedXml(signature);
            signedXml.LoadXml(signature.DocumentElement);
            Assert.True(signedXml.CheckSignature(testKey.PublicKey.Key)); // a sound signature, by another key

            foreach (string file in new[] { bare, signedWithTestKey })
            {
                Assert.False(UpdateChecker.VerifyManifest(file));
                Assert.Null(UpdateChecker.GetSignedManifestContentNode(file, false, false));
                Assert.Null(ManifestConfig.GetBackendSOSVersion(file));
            }
        }

        // What the backend manifests' parsers read from a manifest's content (the signed file's Object).
        [Fact]
        public void SosManifestContent_GivesFileDeleteAndRegistryListsVersionAndDate()
        {
            XmlNode content = Manifests.Content(Manifests.Sos);
            XmlNode sos = Utils.SelectNodes(content, "sos").Cast<XmlNode>().Single();
            Assert.True(Backend.PartitionConfig.GetPartitionConfig(PartitionType.TorritixSupport)
                .ParseAllSubFiles(sos, out List<BackendFileInfo> files, out List<DeleteNodeInfo> deletes, out List<RegistryChangeInfo> changes));

            // sos.wim's files go to the SOSWIM list; a 2023 boot loader only where the Secure Boot db holds the 2023 CA
            // (it can't be read here, so it counts as empty).
            Assert.Equal(new[] { "apps\\bin\\mainui.exe", "EFI\\boot\\old.efi" }, files.Select(f => f.FileInfo.TargetPath));
            Assert.Equal(10, files[0].FileInfo.Size);
            DeleteNodeInfo delete = deletes.Single();
            Assert.Equal(PartitionType.TorritixSupport, delete.Partition);
            Assert.Equal("apps\\old.dll", delete.TargetPath);
            Assert.True(delete.IsMirror);
            TargetInfo target = changes.Single().TargetInfos.Single();
            Assert.Equal("SOFTWARE\\Torritix", target.Path);
            RegObjectInfo value = target.ActionInfos.Single().ObjInfos.Single();
            Assert.Equal(new[] { "add", "Mode", "String", "1" }, new[] { target.ActionInfos[0].Name, value.Name, value.Kind, value.Value });

            Assert.True(Backend.PartitionConfig.GetPartitionConfig(PartitionType.SOSWIM).ParseAllSubFiles(sos, out files, out deletes, out changes));
            Assert.Equal("windows\\x.sys", files.Single().FileInfo.TargetPath);

            Assert.True(Backend.SOSVerConfig.Parse(sos, out ExcaliburVersion version));
            Assert.Equal("4.2.0.1.57", version.ToString());
            Assert.True(Backend.ReleaseDateConfig.Parse(sos, out DateTime date));
            Assert.Equal(new DateTime(2024, 5, 6, 13, 45, 0), date);
        }

        [Fact]
        public void WindowsManifest_SkipsInstallersWhoseProgramIsInstalledAtThatVersion()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\sartests-installed";
            string Installer(string name, string version) => "<installer><program><DisplayName>" + name + "</DisplayName><DisplayVersion>" + version +
                "</DisplayVersion><Publisher>Torritix</Publisher></program><filenode><target_path>" + name + ".exe</target_path><md5>01</md5><url>w/" + name +
                ".exe</url></filenode><arguments>/s</arguments><priority>3</priority></installer>";
            XmlNode content = Manifests.Content(
                "<windows>" + Installer("SarTestsCurrent", "2.0.0") + Installer("SarTestsOlder", "2.1.0") + Installer("SarTestsNew", "1.0") + "</windows>");
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                foreach (var (suffix, name, version) in new[] { ("1", "SarTestsCurrent", "2.0.0"), ("2", "SarTestsOlder", "2.0.5") })
                    using (RegistryKey app = baseKey.CreateSubKey(key + suffix))
                    {
                        app.SetValue("DisplayName", name);
                        app.SetValue("DisplayVersion", version);
                    }
                try
                {
                    XmlNode windows = Utils.SelectSingleNode(content, "windows");
                    Assert.True(Backend.PartitionConfig.GetPartitionConfig(PartitionType.Windows).ParseAllSubFiles(windows, out List<BackendFileInfo> files, out _, out _));
                    Assert.Equal(new[] { "SarTestsOlder.exe", "SarTestsNew.exe" }, files.Select(f => f.FileInfo.TargetPath));
                    var installer = (xmlhelper.Win.InstallerInfo)files[0].FileInfo;
                    Assert.Equal(("2.1.0", "/s", 3), (installer.Program.DisplayVersion, installer.Arguments, installer.Priority));
                }
                finally
                {
                    baseKey.DeleteSubKey(key + "1");
                    baseKey.DeleteSubKey(key + "2");
                }
            }
        }

        // The update plug-in's gates (DoUpdateCheck) read these from a manifest's content: OS range, locales, minimum plug-in version.
        [Fact]
        public void ManifestContent_GivesTheGatesOsRangeLocalesAndMinimumPluginVersion()
        {
            XmlNode sos = Utils.SelectSingleNode(Manifests.Content(Manifests.Sos.Replace("<app_version>",
                "<RequiredOSVersion minosversion='RS5' maxosversion='Any'/><supported_locales><locale>fr</locale></supported_locales><app_version>")), "sos");
            Assert.True(OsversionRange.GetVersionRange(sos, out string max, out string min));
            Assert.Equal(("any", "rs5"), (max, min));
            Assert.NotNull(SystemBuildInfo.GetInstace().GetBuildVersion(min));
            SupportedLangFilter locales = null;
            bool all = true;
            Assert.True(Common.LocaleInfoWrapper.Parse(sos, Common.LocaleInfoWrapper.NodeTag_supported_locale, ref locales, ref all));
            Assert.False(all);
            Assert.True(locales.Qualify("fr-FR"));
            Assert.False(locales.Qualify("de-DE"));
            Assert.True(Backend.ReqiredDUPVerConfig.Parse(sos, out Version minPlugin));
            Assert.Equal(new Version(3, 0, 0), minPlugin);

            XmlNode bad = Utils.SelectSingleNode(Manifests.Content(Manifests.Sos.Replace("4.2.0.1", "4.2.x").Replace("'3.0.0'", "'three'")), "sos");
            Assert.False(Backend.SOSVerConfig.Parse(bad, out ExcaliburVersion version));
            Assert.False(Backend.ReqiredDUPVerConfig.Parse(bad, out minPlugin));
        }

        [Fact]
        public void UpgradeExceptions_GiveEachAllowedVersionWithItsMinimumPlugin()
        {
            string file = Path.Combine(TestDirs.Create(), "manifest.xml");
            File.WriteAllText(file, "<sos><upgradeexceptions><supported_release><version><sos_version>4.1.0</sos_version>" +
                "<ReqiredDUPVer MinVersion='3.1.0'/></version><version><sos_version>4.0.2</sos_version></version></supported_release></upgradeexceptions></sos>");

            Assert.True(SOSRelException.ParseSOSBackendFileException(file, out List<BackendUpInfo> ups));
            Assert.Equal(new[] { "4.1.0", "4.0.2" }, ups.Select(u => u.Version));
            Assert.Equal(new[] { new Version(3, 1, 0), null }, ups.Select(u => u.MinDUPVer));

            // a version without its number fails the whole list
            File.WriteAllText(file, "<sos><upgradeexceptions><supported_release><version><sos_version>4.1.0</sos_version></version>" +
                "<version><ReqiredDUPVer MinVersion='3.1.0'/></version></supported_release></upgradeexceptions></sos>");
            Assert.False(SOSRelException.ParseSOSBackendFileException(file, out _));
        }
    }
}
