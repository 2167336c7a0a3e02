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

        // Update files are signed with MD5, the base OS and driver files with SHA-256: a file already here is not fetched again.
        [Fact]
        public void RefreshDownloadList_ListsOnlyTheFilesWhoseHashDoesNotMatch()
        {
            DUPlugin plugin = UpdateSite.Start(out string dl);
            Directory.CreateDirectory(dl);
            string agent = Path.Combine(dl, "agent.exe"), sos = Path.Combine(dl, "sos.wim"), stale = Path.Combine(dl, "stale.exe");
            File.WriteAllText(agent, "agent");
            File.WriteAllText(sos, "base sos");
            File.WriteAllText(stale, "stale");
            var list = new System.Collections.Generic.List<ResourceInfo>
            {
                new ResourceInfo { absolutePath = agent, resourceLocation = UpdateSite.Backend + "/agent", signature = utilities.Utils.GenerateMD5FromFile(agent) },
                new ResourceInfo { absolutePath = sos, resourceLocation = UpdateSite.Backend + "/sos", signature = utilities.Utils.GenSHA256HashStringFromFile(sos).ToLowerInvariant() },
                new ResourceInfo { absolutePath = stale, resourceLocation = UpdateSite.Backend + "/stale", signature = "00", resourceSize = 42 },
            };

            ResourceInfo left = Assert.Single(plugin.RefreshDownloadList(new DownloadInfo { listResources = list }).listResources);
            Assert.Equal(stale, left.absolutePath);
            Assert.Equal(42, left.resourceSize);
        }
    }
}
