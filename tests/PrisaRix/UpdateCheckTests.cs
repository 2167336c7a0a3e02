using System;
using System.IO;
using System.Linq;
using PrisaRix;
using Xunit;

namespace Tests.PrisaRix
{
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class UpdateCheckTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        // Only manifests signed with the production key are checked; the plan and its gates are followed through the code.
        [Fact]
        public void DoUpdateCheck_WritesNoPlanForUnsignedBackendManifests()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);

            DownloadInfo download = plugin.DoUpdateCheck(UpdateSite.Manifests(dl, Tests.Xmlhelper.Manifests.Sos, UpdateSite.Windows()), new DownloadInfo());

            Assert.False(download?.listResources?.Any() ?? false);
            Assert.False(File.Exists(Path.Combine(dl, "deploy_config.xml")));
        }
    }
}
