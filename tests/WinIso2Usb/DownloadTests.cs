using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EsupportServiceClientLib;
using Toqe.Downloader.Business.DownloadManagerAPI;
using WinIso2Usb.Models;
using WinIso2Usb.Utils.ExcaliburUtils;
using Xunit;

namespace Tests.WinIso2Usb
{
    /// <summary>The image and bundle downloads of the OS Recovery Tool and its forced-update check, from a server on 127.0.0.1.</summary>
    [Collection("Process-wide logger and settings")]
    public class DownloadTests : IDisposable
    {
        internal const string Osri = "/non_du/supportassist/saremediation/releases/latest/osri/";
        private const string OsriMedia = "/non_du/supportassist/saremediation/releases/osrimedia/";
        private readonly FileServer server = FileServer.RemoteHost();
        private readonly string dir = TestDirs.Create();

        public void Dispose() => server.Dispose();

        private static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(i => (byte)(i * seed)).ToArray();

        private static string Sha(byte[] data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        private static ExcaliburDownloadFinishEventArgs Run(ExcalDownloadManager manager, Action start, List<ExcalFileType> started)
        {
            var finished = new TaskCompletionSource<ExcaliburDownloadFinishEventArgs>();
            manager.SetCallbackHandler((s, e) => { if (e.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Start) started.Add(e.DownloadFile.Type); },
                (s, e) => finished.TrySetResult(e));
            start();
            Assert.True(finished.Task.Wait(30000), "the download did not finish");
            return finished.Task.Result;
        }

        [Fact]
        public void IndividualDownloadHandler_FetchesAFileInChunksAndHashesIt()
        {
            byte[] image = Bytes(300000, 7);
            server.Files["/images/win10.iso"] = image;
            var handler = new IndividualDownloadHandler();
            handler.SetUp(dir);
            var states = new List<DownloadResult>();

            Assert.Equal(DownloadResult.Success, handler.DoDownload(server.BaseUri + "images/win10.iso", null, e => states.Add(e.State), false, 0, null, 1, 3));

            Assert.Equal(image, File.ReadAllBytes(Path.Combine(dir, "win10.iso")));
            string hash;
            while ((hash = handler.GetCompletedHashIfDone()) == null)
                Thread.Sleep(50);
            Assert.Equal(Sha(image), hash);
            Assert.Equal(DownloadResult.Success, states.Last());
            Assert.Equal(DownloadResult.SourceMetadataCorrupted, handler.DoDownload(server.BaseUri + "images/missing.iso", null, null, false, 0, null, 1, 1));
        }

        [Fact]
        public void ExcalDownloadSettings_BuildTheUrlsAndPathsOfABundle()
        {
            string host = server.BaseUri.TrimEnd('/');
            ExcalDownloadSettings.RefreshDownloadSetting(dir);
            try
            {
                Assert.Equal(host + Osri + "config/sys_settings_sos.xml", ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.SysSetting));
                Assert.Equal(host + Osri + "config/osri_manifest-0A5C.xml", ExcalDownloadSettings.GenManifestUrl("0A5C"));
                Assert.Equal(host + Osri + "sos/sos.iso", ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.ServiceOS, "[cosri]sos/sos.iso"));
                Assert.Equal(host + OsriMedia + "drv/a.cab", ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.Drivers, "drv/a.cab"));
                Assert.Equal(host + Osri + "drv/b.cab", ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.Drivers, "[cosri]drv/b.cab"));
                Assert.Equal(Path.Combine(dir, "CloudOSRI", "Drivers", "a.cab"), ExcalDownloadSettings.GenDownloadFullPath(ExcalFileType.Drivers, "http://h/drv/a.cab"));
                Assert.Equal(Path.Combine(dir, "CloudOSRI", "SystemImage", "system_image.png"), ExcalDownloadSettings.GenDownloadFullPath(ExcalFileType.SystemImage, "http://h/pc.jpg"));

                ExcalDownloadSettings.IsStagingEnabled = true;
                ExcalDownloadSettings.StagingVersion = "4.2";
                Assert.Equal(host + "/non_du/supportassist/saremediation/staging/4.2/osri/config/sys_settings_sos.xml",
                    ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.SysSetting));
                Assert.Equal(host + "/non_du/supportassist/saremediation/staging/osrimedia/drv/a.cab",
                    ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.Drivers, "[osrimedia]drv/a.cab"));
            }
            finally
            {
                ExcalDownloadSettings.IsStagingEnabled = false;
                ExcalDownloadSettings.StagingVersion = null;
            }
        }

        [Fact]
        public void ExcalDownloadManager_FetchesTheBundleThatTheSupportApiLists()
        {
            byte[] sos = Bytes(50000, 3), driver = Bytes(3000, 5);
            server.Files["/sos/sos.iso"] = sos;
            server.Files["/drv/net.cab"] = driver;
            server.Files["/img/pc.png"] = new byte[] { 1, 2, 3 };
            server.Add(Osri + "config/sys_settings_sos.xml", FileServer.Settings("sos.drivers.exclude", "audio"));
            var manager = new ExcalDownloadManager(2, TestMachine.ServiceTag);
            manager.SetUp(dir);
            ExcalDownloadSettings.SystemImageUrl = server.BaseUri + "img/pc.png";
            ExcalDownloadSettings.UpdateSOSDriverDownloadList(new List<Swb>
            {
                new Swb { type = "DRIVER", subSystem = "Network", files = new List<FileDownloadInfo> { new FileDownloadInfo { url = server.BaseUri + "drv/net.cab", sha256 = Sha(driver) } } }
            });
            Func<string, List<SOSImage>> sosImages = sha => new List<SOSImage>
            {
                new SOSImage { imageType = "Excalibur", osCodes = new List<string> { "EX64" }, osCode90 = new List<string> { "EXCAL" }, releaseDate = "2024-01-01",
                    files = new List<FileDownloadInfo> { new FileDownloadInfo { url = server.BaseUri + "sos/sos.iso", sha256 = sha, size = "50000" } } }
            };
            ExcalDownloadSettings.UpdateSOSDownloadList(sosImages(Sha(sos)), "Excalibur", "EX64", "EXCAL");
            var started = new List<ExcalFileType>();

            ExcaliburDownloadFinishEventArgs done = Run(manager, manager.StartWithEsupport, started);

            Assert.Equal(DownloadResult.Success, done.Result);
            Assert.Equal(new[] { ExcalFileType.SysSetting, ExcalFileType.SystemImage, ExcalFileType.ServiceOS, ExcalFileType.Drivers }, started.ToArray());
            string bundle = Path.Combine(dir, "CloudOSRI");
            Assert.Equal(sos, File.ReadAllBytes(Path.Combine(bundle, "ServiceOS", "sos.iso")));
            Assert.Equal(driver, File.ReadAllBytes(Path.Combine(bundle, "Drivers", "net.cab")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(bundle, "SystemImage", "system_image.png")));
            var image = new ImageInfo(done.DownloadInfo);
            Assert.Equal((ImageFormatType.EXCAL, Path.Combine(bundle, "ServiceOS", "sos.iso")), (image.ImageFormat, image.FullPath));

            ExcalDownloadSettings.UpdateSOSDownloadList(sosImages(Sha(driver)), "Excalibur", "EX64", "EXCAL");
            Assert.Equal(DownloadResult.Corrupted, Run(manager, manager.StartWithEsupport, started).Result);
        }

        // The OSRI download style reads only settings and manifests signed with the production key.
        [Fact]
        public void ExcalDownloadManager_RefusesUnsignedOsriSettingsAndManifest()
        {
            server.Add(Osri + "config/sys_settings_sos.xml", FileServer.Settings("osritool.minversion", "1.0"));
            ExcalSystemInfo info = ExcalSystemInfo.Instance;
            ExcalSystemInfo.ExcalDownloadStyle style = info.ExcaliburDownloadStyle;
            info.ExcaliburDownloadStyle = ExcalSystemInfo.ExcalDownloadStyle.Manifest;
            ExcalDownloadSettings.SystemImageUrl = null;
            ExcalDownloadSettings.BiosID = "0A5C";
            var manager = new ExcalDownloadManager(2, TestMachine.ServiceTag);
            manager.SetUp(dir);
            var started = new List<ExcalFileType>();
            try
            {
                Assert.Equal(DownloadResult.Corrupted, Run(manager, manager.Start, started).Result);
            }
            finally
            {
                info.ExcaliburDownloadStyle = style;
            }

            Assert.Equal(new[] { ExcalFileType.SysSetting }, started.ToArray());
            string manifest = Path.Combine(dir, "osri_manifest.xml");
            File.WriteAllText(manifest, "<manifest><system><serviceos><sospart>[cosri]sos/sos.iso</sospart></serviceos></system></manifest>");
            Assert.Null(ExcalDownloadCheck.CheckOsriManifest(manifest));
        }

        // What the download fetches from a signed OSRI manifest's content: the Service OS and driver groups, with URLs and paths.
        [Fact]
        public void OsriManifestContent_GivesTheBundlesFiles()
        {
            ExcalDownloadSettings.RefreshDownloadSetting(dir);
            var manifest = new System.Xml.XmlDocument();
            manifest.LoadXml("<manifest><system><serviceos><sospart sha256='ab'>[cosri]sos/sos.iso</sospart></serviceos>" +
                "<drivers><driver category='network' sha256='cd'>drv/net.cab</driver></drivers></system></manifest>");
            Assert.True(xmlhelper.CloudOSRI.parse(manifest.DocumentElement, out xmlhelper.CloudOSRI.FileListInfo list));

            ExcalDownloadInfo info = ExcalDownloadCheck.GenerateDownloadInfo(list);

            string host = server.BaseUri.TrimEnd('/'), bundle = Path.Combine(dir, "CloudOSRI");
            Assert.Equal(new[]
            {
                (ExcalFileType.ServiceOS, host + Osri + "sos/sos.iso", Path.Combine(bundle, "ServiceOS", "sos.iso"), "ab"),
                (ExcalFileType.Drivers, host + OsriMedia + "drv/net.cab", Path.Combine(bundle, "Drivers", "net.cab"), "cd")
            }, info.GroupList.SelectMany(g => g.FileList).Select(f => (f.Type, f.Url, f.DstFullPath, f.AttrList["sha256"])).OrderBy(f => f.Type == ExcalFileType.Drivers));
        }

        [Fact]
        public void IsLessThanMinVersion_AsksForAnUpdateWhenTheServedMinimumIsHigher()
        {
            server.Add(Osri + "config/sys_settings_sos.xml", FileServer.Settings("osritool.minversion", "99.0"));

            Assert.True(ExcalOSRecoveryUpdate.IsLessThanMinVersion());
        }
    }
}
