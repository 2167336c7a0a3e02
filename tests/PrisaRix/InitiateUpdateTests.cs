using System;
using System.IO;
using System.Linq;
using PrisaRix;
using utilities;
using xmlhelper.Result;
using Xunit;

namespace Tests.PrisaRix
{
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class InitiateUpdateTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        [Fact]
        public void InitiateUpdate_RunsDeployerExeAndReportsItsResult()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            DownloadInfo download = UpdateSite.Downloaded(plugin, dl, out string installed, out string marker);
            // The plug-in names "<install folder>\Deployer.exe"; Mono starts it at "/" but takes the folder before the last
            // "/" as the program's: MONO_PATH lets it find its assemblies (Deployer.exe is beside the tests).
            Environment.SetEnvironmentVariable("MONO_PATH", Utils.GetInstallPath());

            UpdateResult result = plugin.InitiateUpdate(download, null);

            // Main-OS files only: Deployer.exe runs silently (-m), without windows here, and the download folder goes.
            Assert.Equal(new[] { ("TorritixSupport", "SUCCESS"), ("Windows", "SUCCESS") }, result.installResults.Select(r => (r.appName, r.status)));
            Assert.False(result.shouldRestartSystem);
            Assert.True(File.Exists(installed));
            Assert.True(File.Exists(marker));
            Assert.False(Directory.Exists(dl));
        }

        [Fact]
        public void InitiateUpdate_WithoutAllFilesStartsNothing()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            DownloadInfo download = UpdateSite.Downloaded(plugin, dl, out string installed, out string marker);
            File.Delete(download.listResources[0].absolutePath);

            InstallResult result = plugin.InitiateUpdate(download, null).installResults.Single();

            Assert.Equal(InstallResultCode.FAIL_LACK_FILE.ToString(), result.status);
            Assert.False(File.Exists(marker));
        }
    }
}
