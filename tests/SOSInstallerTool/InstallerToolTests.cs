using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Threading;
using SOSInstallerTool;
using Xunit;

namespace Tests.SOSInstallerTool
{
    /// <summary>SOSInstallerTool.exe started as the agent starts it, with its service over NetTcp.</summary>
    public sealed class RunningTool : IDisposable
    {
        public readonly string ResultFile = Path.Combine(TestDirs.Create(), "launch.json");
        public readonly int Port;
        private readonly Process _process;

        public RunningTool()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            File.WriteAllText(ResultFile, string.Empty);
            var start = new ProcessStartInfo("mono", $"\"{typeof(ServiceOSWcfService).Assembly.Location}\" /install \"{ResultFile}\"")
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["SAR_WCF_NETTCP_PORT"] = Port.ToString();
            _process = Process.Start(start);

            for (int i = 0; i < 600 && File.ReadAllText(ResultFile).Length == 0; i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public class InstallerToolTests : IClassFixture<RunningTool>
    {
        private readonly RunningTool _tool;

        public InstallerToolTests(RunningTool tool)
        {
            _tool = tool;
        }

        [Fact]
        public void Install_WritesSuccessIntoTheResultFile()
        {
            Assert.Equal("{\"Result\":\"Success\",\"Verb\":\"\\/install\"}", File.ReadAllText(_tool.ResultFile));
        }

        [Fact]
        public void Service_GivesItsVersionAndRegistersAndUnregistersClients()
        {
            ISOSInstallWcfService service = new InstallClient().Connect(_tool.Port);

            Assert.Equal(typeof(ServiceOSWcfService).Assembly.GetName().Version.ToString(), service.GetInstallerVersion());
            Assert.True(service.RegisterPartitionMgmtClient("SupportAssist", "4.0"));
            service.UnregisterPartitionMgmtClient();
        }

        [Fact]
        public void Unregister_WithoutRegister_FaultsWithUnauthorizedAccess()
        {
            // Read as a raw message: Mono's WCF client can't parse the SOAP 1.2 fault code that Mono's service writes.
            IChannelFactory<IDuplexSessionChannel> factory = new NetTcpBinding(SecurityMode.None).BuildChannelFactory<IDuplexSessionChannel>();
            factory.Open();
            IDuplexSessionChannel channel = factory.CreateChannel(new EndpointAddress($"net.tcp://localhost:{_tool.Port}/Torritix/ServiceOS/Install/"));
            channel.Open();
            Message request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "Torritix/ServiceOS/V1/ISOSInstallWcfService/UnregisterPartitionMgmtClient");
            request.Headers.MessageId = new UniqueId();
            request.Headers.ReplyTo = new EndpointAddress(EndpointAddress.AnonymousUri);
            request.Headers.To = channel.RemoteAddress.Uri;
            channel.Send(request);

            Message reply = channel.Receive(TimeSpan.FromSeconds(30));
            Assert.True(reply.IsFault);
            Assert.Equal("Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException", reply.Headers.Action);
            Assert.Contains("<ServiceException xmlns=\"Torritix/ServiceOS/V1\"", reply.ToString());
            Assert.Contains("<Message>UNAUTHORIZED_ACCESS</Message>", reply.ToString());
        }

        [Fact]
        public void OSRecoveryPreSetup_ReturnsTheEngineFailure_AndRecordsTheStatus()
        {
            ISOSInstallWcfService service = new InstallClient().Connect(_tool.Port);
            Assert.True(service.RegisterPartitionMgmtClient("SupportAssist", "4.0"));

            Assert.Equal(OSRecoveryPreSetupStatusData.PRESETUP_FAILED, service.OSRecoveryPreSetup(true));
            Assert.Contains("<OSRecoveryPreSetupStatus>2</OSRecoveryPreSetupStatus>",
                File.ReadAllText(DorviNor.MainOSContents.LocalSOSInstallerStatusXml));
        }

        [Fact]
        public void CleanupRepairOperationStatus_AnswersFalseWithoutTheEngine()
        {
            Assert.False(new InstallClient().Connect(_tool.Port).CleanupRepairOperationStatus());
        }
    }
}
