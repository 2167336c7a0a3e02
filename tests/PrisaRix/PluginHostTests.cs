using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DorviNor;
using Microsoft.Win32;
using PrisaRix;
using Torritix.Asimov.Update;
using Torritix.Asimov.Update.Custom;
using Xunit;

namespace Tests.PrisaRix
{
    // The update host's part (README, "021 DUPluginAdapter", its Host and Download as written there): it loads the registered
    // plug-in, hands it its download folder and downloads what the plug-in requests.
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class PluginHostTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        class Host : IUpdatePluginContext { public string DownloadPath { get; set; } public event StateChangedEventHandler StateChanged; }

        // The host fetches each item to its FilePathName.
        static ResponseInfo Download(RequestInfo request) => new ResponseInfo(request.RequestItemList.Select(item =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(item.FilePathName));
            try { new WebClient().DownloadFile(item.RequestUri, item.FilePathName); return new ResponseItemInfo(item.UniqueID, item.FilePathName, ResponseState.Succeeded); }
            catch (WebException) { return new ResponseItemInfo(item.UniqueID, item.FilePathName, ResponseState.Failed); }
        }).ToList().AsReadOnly());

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

        [Fact]
        public void Host_DownloadsEachFileThePluginRequestsToItsPath()
        {
            using (var server = new Tests.WinIso2Usb.FileServer())
            {
                server.Add("/win/setup.exe", "setup");
                string folder = TestDirs.Create();
                // What GetManifestInfoAsync / GetFileInfoAsync hand the host for the files that the plug-in lists.
                RequestInfo request = UpdateHelper.ExtractRequestInfo(new DownloadInfo { listResources = new List<ResourceInfo>
                {
                    new ResourceInfo { absolutePath = Path.Combine(folder, "windows", "setup.exe"), resourceLocation = server.BaseUri + "win/setup.exe" },
                    new ResourceInfo { absolutePath = Path.Combine(folder, "gone.exe"), resourceLocation = server.BaseUri + "gone.exe" },
                } });

                ResponseInfo response = Download(request);

                Assert.Equal("setup", File.ReadAllText(Path.Combine(folder, "windows", "setup.exe")));
                Assert.Equal(new[] { ResponseState.Succeeded, ResponseState.Failed }, response.ResponseItemList.Select(item => item.State).ToArray());
                Assert.Equal(request.RequestItemList.Select(item => (item.UniqueID, item.FilePathName)),
                    response.ResponseItemList.Select(item => (item.UniqueID, item.FilePathName)));
            }
        }
    }
}
