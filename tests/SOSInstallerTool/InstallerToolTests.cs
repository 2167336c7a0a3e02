using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using System.Threading;
using System.Runtime.Serialization;
using SOSInstallerTool;
using Torritix.ServiceOS;
using Xunit;

namespace Tests.SOSInstallerTool
{
    /// <summary>SOSInstallerTool.exe started as the agent starts it, with its service over NetTcp (SAR_WCF_NETTCP_PORT).</summary>
    public sealed class RunningTool : IDisposable
    {
        public readonly string ResultFile = Path.Combine(TestDirs.Create(), "launch.json");
        public readonly int Port;
        private Process _process;

        public RunningTool()
        {
            Port = TestNet.FreePort();

            // Under load Xvfb now and then refuses the tool's display and the tool exits: start it again then.
            for (int attempt = 0; attempt < 3 && !Start(); attempt++)
                _process.WaitForExit();
        }

        private bool Start()
        {
            File.WriteAllText(ResultFile, string.Empty);
            var start = new ProcessStartInfo("mono", $"\"{typeof(ServiceOSWcfService).Assembly.Location}\" /install \"{ResultFile}\"")
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables[ServiceUtils.NetTcpPortSetting] = Port.ToString();
            _process = Process.Start(start);

            for (int i = 0; i < 600 && File.ReadAllText(ResultFile).Length == 0 && !_process.HasExited; i++)
                Thread.Sleep(100);
            // The form runs after the result is written: give it a moment to come up or fail.
            return !_process.WaitForExit(3000);
        }

        /// <summary>022's client of the service, started as SOSInstallSvc starts it: connected and registered.</summary>
        internal SOSInstalWcfClient Connect(ServiceCallback.ServiceOSNotifyProgressHandler progress = null)
        {
            Environment.SetEnvironmentVariable(ServiceUtils.NetTcpPortSetting, Port.ToString());
            var client = new SOSInstalWcfClient(null, progress);
            client.Start("4.0");
            return client;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
        }
    }

    // The client reads SAR_WCF_NETTCP_PORT from this process's environment.
    [Collection("Process-wide logger and settings")]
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
            SOSInstalWcfClient client = _tool.Connect();

            Assert.Equal(typeof(ServiceOSWcfService).Assembly.GetName().Version.ToString(), client.PartitionMgmtSvc.GetInstallerVersion());
            Assert.True(client.PartitionMgmtSvc.RegisterPartitionMgmtClient("SupportAssist", "4.0"));
            client.Stop();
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
            // The fault that 022's client declares for the operation, with a detail that its ServiceException reads.
            FaultDescription declared = ContractDescription.GetContract(typeof(ISOSInstallWcfService))
                .Operations.Find("UnregisterPartitionMgmtClient").Faults[0];
            Assert.Equal(declared.Action, reply.Headers.Action);
            XmlDictionaryReader body = reply.GetReaderAtBodyContents();
            Assert.True(body.ReadToDescendant("ServiceException", "Torritix/ServiceOS/V1"));
            Assert.Equal("UNAUTHORIZED_ACCESS", ((ServiceException)new DataContractSerializer(declared.DetailType).ReadObject(body)).Message);
        }

        [Fact]
        public void OSRecoveryPreSetup_ReturnsTheEngineFailure_AndRecordsTheStatus()
        {
            SOSInstalWcfClient client = _tool.Connect();

            // As SOSInstallSvc.OSRecoveryPreSetup turns the answer into its public status.
            Assert.Equal(OSRecoveryPreSetupStatus.PRESETUP_FAILED, (OSRecoveryPreSetupStatus)client.PartitionMgmtSvc.OSRecoveryPreSetup(true));
            Assert.Contains("<OSRecoveryPreSetupStatus>2</OSRecoveryPreSetupStatus>",
                File.ReadAllText(DorviNor.MainOSContents.LocalSOSInstallerStatusXml));
            client.Stop();
        }

        [Fact]
        public void CleanupRepairOperationStatus_AnswersFalseWithoutTheEngine()
        {
            SOSInstalWcfClient client = _tool.Connect();

            Assert.False(client.PartitionMgmtSvc.CleanupRepairOperationStatus());
            client.Stop();
        }
    }
}
