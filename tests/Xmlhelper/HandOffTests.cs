using System.Collections.Generic;
using System.IO;
using System.Linq;
using utilities;
using xmlhelper;
using xmlhelper.Result;
using xmlhelper.Win;
using Xunit;
using ManifestConfig = xmlhelper.Backend.ManifestConfig;
using ManifestType = xmlhelper.Backend.ManifestType;

namespace Tests.Xmlhelper
{
    public class HandOffTests
    {
        [Fact]
        public void DeploymentBuildThenParse_GivesBackThePluginsParameters()
        {
            string dl = TestDirs.Create();
            string sosManifest = Manifests.Write(ManifestConfig.GetLocalManifestName(ManifestType.SOS, dl), Manifests.Sos);
            string winManifest = Manifests.Write(ManifestConfig.GetLocalManifestName(ManifestType.Windows, dl), "<windows/>");
            var installer = new InstallerInfo(new ProgramInfo("Torritix Update", "3.1.0", "Torritix"),
                new FullFileInfo("windows\\update.exe", "EE05", "win/update.exe", null, size: 42), "/s", 90, 2, true);
            var copies = new List<SOSCopyItem>
            {
                new SOSCopyItem("SOS\\TorritixSupport\\apps\\a.dll", "TorritixSupport", "apps\\a.dll", "", false),
                new SOSCopyItem("SOS\\SOSWIM\\drivers", "TorritixSupport", "drivers", "/sources/sos.wim", true, false),
            };
            var deletes = new List<DeleteNodeInfo> { new DeleteNodeInfo(PartitionType.ESP, false, "EFI\\old.efi", "", null, true) };
            var target = new TargetInfo("HKLM", "SOFTWARE\\Torritix", new List<ActionInfo>
                { new ActionInfo("add", new List<RegObjectInfo> { new RegObjectInfo("value", "Mode", "String", "1", null) }) });
            var changes = new List<RegistryChangeInfo> { new RegistryChangeInfo(PartitionType.TorritixSupport, "", new List<TargetInfo> { target }) };

            Assert.True(Deployment.Build(dl, "SOS\\", "SOS\\SOSWIM", "SOS\\WINREWIM", new List<InstallerInfo> { installer },
                copies, deletes, changes, 12, 34, 56));
            var p = new DUPluginParameters(dl);
            // The backend manifests travel along; unsigned, they are refused (false, no partition files), the rest is read back.
            Assert.False(Deployment.Parse(ref p));
            Assert.Empty(p.PartitionFiles);

            Assert.Equal(new[] { "SOS\\", "SOS\\SOSWIM", "SOS\\WINREWIM" }, new[] { p.Sos_base_folder, p.Soswim_base_folder, p.Winre_base_folder });
            Assert.Equal(new[] { 12, 34, 56 }, new[] { p.SOSCopyEstimatedSeconds, p.SoswimCopyEstimatedSeconds, p.WinrewimCopyEstimatedSeconds });
            InstallerInfo back = p.WindowsInstallers.Single();
            Assert.Equal(new object[] { "Torritix Update", "3.1.0", "Torritix", "/s", 90, 2, true, "windows\\update.exe", "EE05", 42L },
                new object[] { back.Program.DisplayName, back.Program.DisplayVersion, back.Program.Publisher, back.Arguments,
                    back.EstimatedSeconds, back.Priority, back.IsWinInstaller, back.TargetPath, back.MD5, back.Size });
            Assert.Equal(copies.Select(c => (c.SourcePath, c.TargetPartition, c.TargetPath, c.Container, c.DriverInject, c.IsFile)),
                p.Copies.Select(c => (c.SourcePath, c.TargetPartition, c.TargetPath, c.Container, c.DriverInject, c.IsFile)));
            DeleteNodeInfo delete = p.DelNodes.Single();
            Assert.Equal((PartitionType.ESP, "EFI\\old.efi", true), (delete.Partition, delete.TargetPath, delete.IsMirror));
            RegObjectInfo value = p.RegistryChanges.Single().TargetInfos.Single().ActionInfos.Single().ObjInfos.Single();
            Assert.Equal(("Mode", "String", "1"), (value.Name, value.Kind, value.Value));

            // Their SHA-256 counts the deployer's attempts.
            Assert.Equal(Utils.GenSHA256HashStringFromFile(winManifest) + ":" + Utils.GenSHA256HashStringFromFile(sosManifest),
                BackendManifestsCopy.HashString);
        }

        [Fact]
        public void DeploymentParse_APlanWithOnlyTheSosManifestCopyIsRead()
        {
            string dl = TestDirs.Create();
            string sosManifest = Manifests.Write(ManifestConfig.GetLocalManifestName(ManifestType.SOS, dl), Manifests.Sos);
            Assert.True(Deployment.Build(dl, "SOS\\", "SOS\\SOSWIM", "SOS\\WINREWIM", new List<InstallerInfo>(),
                new List<SOSCopyItem>(), new List<DeleteNodeInfo>(), new List<RegistryChangeInfo>()));
            var p = new DUPluginParameters(dl);

            // The missing Windows manifest copy has no hash (it threw before); the SOS one still counts.
            Assert.False(Deployment.Parse(ref p));
            Assert.Equal(":" + Utils.GenSHA256HashStringFromFile(sosManifest), BackendManifestsCopy.HashString);
            Assert.Equal("SOS\\", p.Sos_base_folder);
        }

        [Fact]
        public void SosActionsParse_AMalformedDeleteNodeDropsTheDeletesButKeepsTheCopies()
        {
            string sos = TestDirs.Create();
            Assert.True(SOSAction.Build(sos, new List<SOSCopyItem> { new SOSCopyItem("a", "ESP", "b", "", false) },
                new List<DeleteNodeInfo> { new DeleteNodeInfo(PartitionType.ESP, false, "c", "") }, null));
            string file = Path.Combine(sos, "actions.xml");
            File.WriteAllText(file, File.ReadAllText(file).Replace("<register>False</register>", "<register>maybe</register>"));

            Assert.False(SOSAction.Parse(sos, out List<SOSCopyItem> copies, out List<DeleteNodeInfo> deletes, out List<RegistryChangeInfo> changes));
            Assert.Equal("a", copies.Single().SourcePath);
            Assert.Null(deletes);
        }

        [Fact]
        public void SosActions_AMalformedCopyOrAFailedSaveIsReported()
        {
            string sos = TestDirs.Create();
            Assert.True(SOSAction.Build(sos, new List<SOSCopyItem> { new SOSCopyItem("a", "ESP", "b", "", false) },
                new List<DeleteNodeInfo> { new DeleteNodeInfo(PartitionType.ESP, false, "c", "") }, null));
            string file = Path.Combine(sos, "actions.xml");
            File.WriteAllText(file, File.ReadAllText(file).Replace("<container></container>", ""));

            Assert.False(SOSAction.Parse(sos, out List<SOSCopyItem> copies, out List<DeleteNodeInfo> deletes, out List<RegistryChangeInfo> changes));
            Assert.Null(copies);
            Assert.Equal("c", deletes.Single().TargetPath);

            File.Delete(file);
            Directory.CreateDirectory(file);
            Assert.False(SOSAction.Build(sos, new List<SOSCopyItem>(), null, null));
        }

        [Fact]
        public void ResultFiles_BuildParseAndClean()
        {
            string dir = TestDirs.Create();
            var sos = new InstallResultInfo(InstallResultCode.FAIL_INSTALL_TO_DSP, true, new ProgramInfo("SOS", "4.2.0.1.57", "Torritix"),
                "C:\\logs\\sos.log", "mount failed", "low space");
            var winre = new InstallResultInfo(InstallResultCode.SUCCESS, false, new ProgramInfo("WINRE", "1.0", "Torritix"), "C:\\logs\\re.log");

            var deploy = new DeployResultWrapper();
            Assert.True(deploy.Build(dir, "RetryAfter30M", new List<InstallResultInfo> { sos, winre }));
            Assert.True(deploy.Parse(dir, out string retry, out List<InstallResultInfo> results));
            Assert.Equal("RetryAfter30M", retry);
            Assert.Equal(new[] { "FAIL_INSTALL_TO_DSP", "SUCCESS" }, results.Select(r => r.ResultCode.ToString()));
            InstallResultInfo first = results[0];
            Assert.Equal(new object[] { true, "SOS", "4.2.0.1.57", "C:\\logs\\sos.log", "mount failed", "low space" },
                new object[] { first.ShouldRestartSystem, first.ProgInfo.DisplayName, first.ProgInfo.DisplayVersion, first.LogFullPath, first.Fail_reason, first.Warning_message });

            var install = new InstallResultWrapper();
            Assert.True(install.Build(dir, winre));
            Assert.True(install.Parse(dir, out InstallResultInfo single));
            Assert.Equal(("WINRE", false), (single.ProgInfo.DisplayName, single.ShouldRestartSystem));

            deploy.Clean(dir);
            Assert.False(File.Exists(Path.Combine(dir, "deploy_result.xml")));
            Assert.False(deploy.Parse(dir, out retry, out results));
            Assert.True(File.Exists(Path.Combine(dir, "install_result.xml")));
        }
    }
}
