using System;
using System.IO;
using System.Threading;
using DorviNor;
using Microsoft.Win32;
using Torritix.Asimov.Update;
using Xunit;

namespace Tests.PrisaRix
{
    // The update host's part (README, "021 DUPluginAdapter"): it loads the registered plug-in and hands it its download folder.
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class PluginHostTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        private class Host : IUpdatePluginContext
        {
            public string DownloadPath { get; set; }
            public event StateChangedEventHandler StateChanged { add { } remove { } }
        }

        [Fact]
        public void Adapter_InitializesOnTheHostsFolderMovesTheGroupToGlobalAndCleansUp()
        {
            UpdateSite.Prepare();
            using (RegistryKey registration = Registry.LocalMachine.CreateSubKey(MainOSContents.RegistryKeyPlugin))
                registration.SetValue(MainOSContents.RegistryGroup, MainOSContents.RegistryLocal);
            var plugin = (IUpdatePlugin)Activator.CreateInstance(typeof(global::PrisaRix.DUPlugin).Assembly.GetType("PrisaRix.DUPluginAdapter"));

            Assert.False(plugin.InitializeAsync(new Host(), CancellationToken.None).Result);
            Assert.True(plugin.InitializeAsync(new Host { DownloadPath = TestDirs.Create() }, CancellationToken.None).Result);

            Assert.Equal(new Guid("{4D0C52DC-A509-4597-A975-12363ACB0E29}"), plugin.UniqueID);
            using (RegistryKey registration = Registry.LocalMachine.OpenSubKey(MainOSContents.RegistryKeyPlugin))
                Assert.Equal(MainOSContents.RegistryGlobal, registration.GetValue(MainOSContents.RegistryGroup));
            // The manifests are listed after the support partition is mounted (Storage WMI): nothing here.
            Assert.Null(plugin.GetManifestInfoAsync(null, CancellationToken.None).Result);
            plugin.CleanupAsync(CancellationToken.None).Wait();
            Assert.Equal(Guid.Empty, plugin.UniqueID);
        }
    }
}
