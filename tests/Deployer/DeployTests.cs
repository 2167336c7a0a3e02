using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Deployer;
using global::PrisaRix;
using Microsoft.Win32;
using Tests.PrisaRix;
using utilities;
using xmlhelper.Result;
using Xunit;

namespace Tests.Deployer
{
    // Deployer.exe's work without its windows (WPF does not run here): Deploy on a download folder that the plug-in prepared.
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class DeployTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        private static List<InstallResultInfo> DeployResult(string dl, out string retry)
        {
            Assert.True(new DeployResultWrapper().Parse(dl, out retry, out List<InstallResultInfo> results));
            return results;
        }

        [Fact]
        public void ExecuteDeploy_InstallsThePlanRunsTheInstallerAndWritesDeployResult()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            UpdateSite.Downloaded(plugin, dl, out string installed, out string marker);

            new Deploy(new[] { "Deployer.exe", dl, "-m" }).ExecuteDeploy();

            Assert.True(File.Exists(installed));
            Assert.Equal("/s", File.ReadAllText(marker).Trim());
            List<InstallResultInfo> results = DeployResult(dl, out string retry);
            Assert.Equal(new[] { ("TorritixSupport", InstallResultCode.SUCCESS), ("Windows", InstallResultCode.SUCCESS) },
                results.Select(r => (r.ProgInfo.DisplayName, r.ResultCode)));
            Assert.Null(retry);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdateSite.PluginKey))
                Assert.Equal("SUCCESS", key.GetValue(ExcalDebugSwitcher.ErrorCodeName));
        }

        [Theory]
        [InlineData("")]
        [InlineData("/nonexistent/sartests")]
        [InlineData("/tmp -x")]
        public void WrongCommandLine_Throws(string commandLine)
        {
            string[] args = ("Deployer.exe " + commandLine).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Throws<WrongParameterException>(() => new Deploy(args));
        }

        [Fact]
        public void ExecuteDeploy_ReportsAChangedInstallerAndAMissingPlan()
        {
            try
            {
                DUPlugin plugin = UpdateSite.Start(out string dl);
                DownloadInfo download = UpdateSite.Downloaded(plugin, dl, out string installed, out string marker);
                File.AppendAllText(download.listResources.Single(f => f.absolutePath.EndsWith("setup.exe")).absolutePath, "# changed");

                new Deploy(new[] { "Deployer.exe", dl, "-m" }).ExecuteDeploy();

                Assert.False(File.Exists(marker));
                Assert.Equal(InstallResultCode.FAIL_CHECKSUM_ERROR, DeployResult(dl, out _).Single(r => r.ProgInfo.DisplayName == "Windows").ResultCode);
                Assert.Equal((int)InstallResultCode.FAIL_CHECKSUM_ERROR, Environment.ExitCode);

                string empty = TestDirs.Create();
                new Deploy(new[] { "Deployer.exe", empty }).ExecuteDeploy();
                Assert.Equal(InstallResultCode.FAIL_LACK_FILE, DeployResult(empty, out _).Single().ResultCode);
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }
    }
}
