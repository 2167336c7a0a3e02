using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Text;
using Torritix.ServiceOS;
using Torritix.ServiceOS.Exceptions;
using Xunit;

namespace Tests.TorritixServiceOS
{
    // The clients read SAR_WCF_NETTCP_PORT from this process's environment.
    [Collection("Process-wide logger and settings")]
    public class ServiceOSClientTests
    {
        [Fact]
        public void InstallClientAndToolService_AgreeOnTheWire()
        {
            ContractDescription client = ContractDescription.GetContract(typeof(ISOSInstallWcfService));
            ContractDescription service = ContractDescription.GetContract(typeof(WcfServiceHost.ISOSInstallWcfServiceV1));

            Assert.Equal(service.Name, client.Name);
            Assert.Equal(service.Namespace, client.Namespace);
            Assert.Equal(service.SessionMode, client.SessionMode);
            // The operations and the progress callback: request, reply and callback actions.
            foreach (OperationDescription operation in service.Operations)
            {
                OperationDescription called = client.Operations.Find(operation.Name);
                Assert.Equal(operation.Messages.Select(message => message.Action), called.Messages.Select(message => message.Action));
            }

            // Each status the tool answers reads as the client's status of the same value (REBOOT_NEDEED included).
            foreach (WcfServiceHost.OSRecoveryPreSetupStatus status in Enum.GetValues(typeof(WcfServiceHost.OSRecoveryPreSetupStatus)))
            {
                if (status == WcfServiceHost.OSRecoveryPreSetupStatus.UNKNOWN)
                    continue;
                var stream = new MemoryStream();
                new DataContractSerializer(status.GetType()).WriteObject(stream, status);
                stream.Position = 0;
                var read = (OSRecoveryPreSetupStatusData)new DataContractSerializer(typeof(OSRecoveryPreSetupStatusData)).ReadObject(stream);
                Assert.Equal((int)status, (int)read);
            }
        }

        [Fact]
        public void InstallClient_Start_FailsWhenNoServiceListens()
        {
            Environment.SetEnvironmentVariable(ServiceUtils.NetTcpPortSetting, TestNet.FreePort().ToString());

            // EndpointNotFoundException on Windows (SOSInstallSvc retries until its timeout), a SocketException here.
            Assert.ThrowsAny<Exception>(() => new SOSInstalWcfClient(null, null).Start("4.0"));
        }

        [Fact]
        public void AgentClient_WithoutTheAgentService_KeepsNoServices()
        {
            Environment.SetEnvironmentVariable(ServiceUtils.NetTcpPortSetting, TestNet.FreePort().ToString());
            var client = new ServiceOSWcfClient(null, null, new DefaultLogger());

            client.Start("4.0");

            Assert.Null(client.OSRecoverySvc);
            Assert.Null(client.InstantRestoreSvc);
            Assert.Null(client.DiskCloningSvc);
            client.Stop();
        }

        [Fact]
        public void ServiceOSSvc_RefusesOffWindows_AndFindsNoAgentService()
        {
            var svc = new ServiceOSSvc();
            object reported = null;

            Assert.Throws<NotSupportedSystemException>(() => svc.GetServiceVersion());
            svc.IsInstantRestoreEnabled(null, null, (context, exception) => reported = exception);
            Assert.IsType<NotSupportedSystemException>(reported);
            Assert.Throws<ServiceOSAgentNotInstalledException>(() => svc.StartServiceOSEngine());
        }

        [Fact]
        public void SetConfig_WritesTheJsonFile()
        {
            string name = "test-" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(ServiceUtils.SARConfigFolder, name + ServiceUtils.Json_Suffix);
            var svc = new ServiceOSSvc();
            try
            {
                Assert.True(svc.SetConfig(name, "old"));
                Assert.True(svc.SetConfig(name, "new"));
                Assert.Equal("{\"name\":\"" + name + "\",\"value\":\"new\"}", File.ReadAllText(file));
                Assert.False(svc.SetConfig(name, " "));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LaunchApp_ReturnsTheExitCode_AndHandsOnTheOutput()
        {
            var output = new StringBuilder();

            int exit = ServiceUtils.LaunchApp("/bin/sh", "-c \"echo started; exit 3\"", shouldRedirectStandardOutput: true,
                dataReceivedHandler: (sender, line) => output.Append(line.Data));

            Assert.Equal(3, exit);
            Assert.Contains("started", output.ToString());
        }

        [Fact]
        public void LaunchApp_KillsTheProcessPastItsTimeout()
        {
            var watch = Stopwatch.StartNew();

            int exit = ServiceUtils.LaunchApp("/bin/sleep", "60", 1);

            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            Assert.NotEqual(0, exit);
        }
    }
}
