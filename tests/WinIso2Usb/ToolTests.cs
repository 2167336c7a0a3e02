using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EsupportServiceClientLib;
using TelemetryLib;
using Tests.EsupportServiceClientLib;
using Torritix.Pla.P1.MessageClient;
using WinIso2Usb;
using WinIso2Usb.Models;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using Xunit;

namespace Tests.WinIso2Usb
{
    [Collection("Process-wide logger and settings")]
    public class ToolTests
    {
        private const string Tag = TestMachine.ServiceTag;

        [Fact]
        public async Task ProductImages_IdentifyTheComputerAndWhetherItCanRecoverFromTheCloud()
        {
            TestMachine.EnsureSmbios();
            EsupportTestServer esupport = EsupportTestServer.Instance;
            esupport.Reset();
            using (var files = FileServer.RemoteHost())
            {
                files.Files["/img/pc.png"] = new byte[] { 1, 2, 3 };
                files.Add(DownloadTests.Osri + "config/sys_settings_sos.xml", FileServer.Settings("cosri.locales.excluded", "ja,ko"));
                Func<string, string> reply = language => "{\"serviceTag\":\"" + Tag + "\",\"model\":\"Latitude 14\",\"biosId\":\"0A5C\",\"lob\":\"Latitude\","
                    + "\"isExcaliburCapable\":true,\"shippedOSLang\":[\"" + language + "\"],\"systemImagePath\":\"" + files.BaseUri + "img/pc.png\"}";
                esupport.Replies["/PROD/serviceos/api/v1/osri/imageinfo/" + Tag] = Tuple.Create(200, reply("en"));
                IEsupportServiceClient client = EsupportServiceClientFactory.CreateEApiServiceClient(ExcalDownloadSettings.esupportServiceEnvironmentKind,
                    EsupportServiceClientFactory.EsupportServiceRevisionKind.production);
                ExcalSystemInfo info = ExcalSystemInfo.Instance;

                EsupportResponse response = await client.GetImagesV1Async(Tag, CancellationToken.None);
                await info.UpdateAsync(response, CancellationToken.None);

                Assert.Equal(("200", "0A5C", "Latitude 14", "Not available", true), (response.errorCode, info.BiosID, info.Model, info.ModelId, info.IsExcaliburCapable));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Utility.GetSystemImageLocalPath(Tag)));

                esupport.Replies["/PROD/serviceos/api/v1/osri/imageinfo/" + Tag] = Tuple.Create(200, reply("ja"));
                await info.UpdateAsync(await client.GetImagesV1Async(Tag, CancellationToken.None), CancellationToken.None);
                Assert.False(info.IsExcaliburCapable);
            }
        }

        [Fact]
        public void QRCodeHelper_WritesAReadableCodeOfTheSupportUrl()
        {
            string file = Path.Combine(TestDirs.Create(), "qr", "support.bmp");

            Assert.True(QRCodeHelper.GenerateQRCodeToFile(Utility.HelpDocUrl, 250, 250, file));

            using (var bitmap = new Bitmap(file))
                Assert.Equal(Utility.HelpDocUrl, new ZXing.BarcodeReader().Decode(bitmap)?.Text);
            Assert.False(QRCodeHelper.GenerateQRCodeToFile(string.Empty, 250, 250, file));
        }

        [Fact]
        public void DelaySendQueue_HoldsEventsUntilPrivacyConsentThenLogsThem()
        {
            string folder = TestDirs.Create();
            string endpoint = $"http://127.0.0.1:{TestNet.FreePort()}/";
            App.PlatinumService = new PlatinumService(new MessageClientConfiguration
            {
                ApiKey = "osritool-" + Guid.NewGuid().ToString("N"), SecretKey = "secret", WebSvcEndPoint = endpoint, PlatinumFolderPath = folder
            });
            DelaySendQueue queue = DelaySendQueue.Instance;
            queue.Clear();
            var data = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("OS Code", "WT64A") };
            try
            {
                App.privacyConstent = false;
                queue.TryEnqueue(DownloadManager.Download_Selection_page, data);
                Assert.False(queue.TrySendAll());
                Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));

                App.privacyConstent = true;
                queue.TryEnqueue(DownloadManager.Download_Selection_page, data);
                Assert.True(queue.TrySendAll());
                string message = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories)));
                Assert.Contains(DownloadManager.Download_Selection_page, message);
                Assert.Contains("WT64A", message);
            }
            finally
            {
                App.privacyConstent = false;
                App.PlatinumService.StopClient();
                App.PlatinumService = null;
            }
        }
    }
}
