using System;
using System.IO;
using System.Linq;
using PrisaRix;
using xmlhelper.Result;
using Xunit;

namespace Tests.PrisaRix
{
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class InitiateUpdateTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        // Deployer.exe starts only for a plan whose manifests are signed with the production key and whose files are all there.
        [Theory]
        [InlineData("unsigned manifests", "FAIL_WRONG_PARAMETER")]
        [InlineData("missing file", "FAIL_LACK_FILE")]
        public void InitiateUpdate_StartsNoDeployerForUnsignedManifestsOrAMissingFile(string plan, string status)
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            DownloadInfo download = UpdateSite.Plan(dl, out string marker);
            if (plan == "missing file")
                File.Delete(download.listResources[0].absolutePath);

            InstallResult result = plugin.InitiateUpdate(download, null).installResults.Single();

            Assert.Equal(("Service OS Installer", status), (result.appName, result.status));
            Assert.False(File.Exists(Path.Combine(dl, "deploy_result.xml")));
            Assert.False(File.Exists(marker));
        }
    }
}
