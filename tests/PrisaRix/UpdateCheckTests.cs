using System;
using System.IO;
using System.Linq;
using DorviNor;
using Microsoft.Win32;
using PrisaRix;
using utilities;
using xmlhelper;
using Xunit;
using ManifestConfig = xmlhelper.Backend.ManifestConfig;
using ManifestType = xmlhelper.Backend.ManifestType;

namespace Tests.PrisaRix
{
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class UpdateCheckTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        [Fact]
        public void DoUpdateCheck_ListsTheFilesToDownloadAndWritesTheDeploymentPlan()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);

            DownloadInfo download = plugin.DoUpdateCheck(UpdateSite.Manifests(dl, UpdateSite.Sos(), UpdateSite.Windows()), new DownloadInfo());

            // No support partition here: its files are dropped and the Windows installer is what remains to download.
            ResourceInfo setup = download.listResources.Single();
            Assert.Equal(UpdateSite.Backend + "/windows/win/setup.exe", setup.resourceLocation);
            Assert.Equal(Path.Combine(dl, "windows", "agent", "setup.exe"), setup.absolutePath);
            Assert.Equal("EE05", setup.signature);
            Assert.Equal("4.2.0.1.57", download.options["sos.release.version"]);
            var plan = new DUPluginParameters(dl);
            Assert.True(Deployment.Parse(ref plan));
            Assert.Equal("SarTests Agent", plan.WindowsInstallers.Single().Program.DisplayName);
        }

        [Theory]
        [InlineData("blocklist")]
        [InlineData("os range")]
        [InlineData("locale")]
        [InlineData("plug-in version")]
        [InlineData("downgrade")]
        [InlineData("attempts")]
        public void DoUpdateCheck_GatesRefuseTheUpdate(string gate)
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            DownloadInfo manifests = UpdateSite.Manifests(dl,
                UpdateSite.Sos(osRange: gate == "os range" ? "minosversion='rs5' maxosversion='rs5'" : "minosversion='rs5' maxosversion='any'",
                    locale: gate == "locale" ? "xx-XX" : "all", minPlugin: gate == "plug-in version" ? "99.0" : "1.0.0"),
                UpdateSite.Windows());
            if (gate == "blocklist")
            {
                string overrides = Path.Combine(dl, MainOSContents.PropertyOverrides);
                Tests.Xmlhelper.Manifests.Write(overrides, "<platform><biosids><biosid>" + TestMachine.PlatformId +
                    "</biosid></biosids><property key='isexcluded'>true</property></platform>");
                manifests.listResources.Add(new ResourceInfo { absolutePath = overrides });
            }
            using (RegistryKey plugins = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(UpdateSite.PluginKey))
            using (RegistryKey sos = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(RegistryContents.SOS_HKLM_Regsitry_Entry))
            {
                object installed = sos.GetValue(RegistryContents.SOSVersion);
                if (gate == "downgrade")
                    sos.SetValue(RegistryContents.SOSVersion, "5.0.0.0");
                if (gate == "attempts")
                {
                    plugins.SetValue(ExcalDebugSwitcher.ManiSignatureName, BackendManifestsCopy.GenCombinedFilesHash(
                        ManifestConfig.GetLocalManifestName(ManifestType.Windows, dl), ManifestConfig.GetLocalManifestName(ManifestType.SOS, dl)));
                    plugins.SetValue(ExcalDebugSwitcher.ManiUpdateCountName, 3, RegistryValueKind.DWord);
                }
                try
                {
                    DownloadInfo download = plugin.DoUpdateCheck(manifests, new DownloadInfo());

                    Assert.False(download?.listResources?.Any() ?? false);
                    Assert.False(File.Exists(Path.Combine(dl, "deploy_config.xml")));
                }
                finally
                {
                    sos.SetValue(RegistryContents.SOSVersion, installed ?? "1.4.0.27");
                    plugins.DeleteValue(ExcalDebugSwitcher.ManiSignatureName, false);
                    plugins.DeleteValue(ExcalDebugSwitcher.ManiUpdateCountName, false);
                }
            }
        }
    }
}
