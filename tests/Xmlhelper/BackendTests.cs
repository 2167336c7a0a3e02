using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public void SignedSosManifest_GivesFileDeleteAndRegistryListsVersionAndDate()
        {
            string file = Manifests.Write(Path.Combine(TestDirs.Create(), "manifest_sos.xml"), Manifests.Sos);

            XmlNode content = UpdateChecker.GetSignedManifestContentNode(file, false, false);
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

            Assert.Equal("4.2.0.1.57", ManifestConfig.GetBackendSOSVersion(file).ToString());
            Assert.Equal(new DateTime(2024, 5, 6, 13, 45, 0), ManifestConfig.GetBackendSOSReleaseDate(file));
        }

        [Fact]
        public void WindowsManifest_SkipsInstallersWhoseProgramIsInstalledAtThatVersion()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\sartests-installed";
            string Installer(string name, string version) => "<installer><program><DisplayName>" + name + "</DisplayName><DisplayVersion>" + version +
                "</DisplayVersion><Publisher>Torritix</Publisher></program><filenode><target_path>" + name + ".exe</target_path><md5>01</md5><url>w/" + name +
                ".exe</url></filenode><arguments>/s</arguments><priority>3</priority></installer>";
            string file = Manifests.Write(Path.Combine(TestDirs.Create(), "manifest_windows.xml"),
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
                    XmlNode windows = Utils.SelectSingleNode(UpdateChecker.GetSignedManifestContentNode(file, false, false), "windows");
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

        [Fact]
        public void ManifestsWithoutEnvelopeOrWithBadVersionsGiveNothing()
        {
            string dir = TestDirs.Create();
            string bare = Path.Combine(dir, "bare.xml");
            File.WriteAllText(bare, Manifests.Sos);
            Assert.Null(UpdateChecker.GetSignedManifestContentNode(bare, false, false));
            Assert.Null(ManifestConfig.GetBackendSOSVersion(bare));

            string badVersion = Manifests.Write(Path.Combine(dir, "bad.xml"), Manifests.Sos.Replace("4.2.0.1", "4.2.x"));
            Assert.Null(ManifestConfig.GetBackendSOSVersion(badVersion));
            string badDup = Manifests.Write(Path.Combine(dir, "dup.xml"), Manifests.Sos.Replace("'3.0.0'", "'three'"));
            Assert.False(Backend.ReqiredDUPVerConfig.Parse(UpdateChecker.GetSignedManifestContentNode(badDup, false, false), out Version min));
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
        }
    }
}
