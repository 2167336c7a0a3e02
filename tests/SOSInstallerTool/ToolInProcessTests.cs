using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using PartitionManagement;
using SOSInstallerTool;
using Torritix.ServiceOS;
using WcfServiceHost;
using Xunit;

namespace Tests.SOSInstallerTool
{
    [Collection("Process-wide logger and settings")]
    public class ToolInProcessTests
    {
        private static void RunMain(params string[] args)
        {
            MethodInfo main = typeof(ServiceOSWcfService).Assembly.GetType("SOSInstallerTool.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // On a thread of its own: the test thread holds the mutex.
            var thread = new Thread(() => main.Invoke(null, new object[] { args }));
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void SecondStart_AnswersSuccessAtOnce_AndWritesNoMissingResultFile()
        {
            string dir = TestDirs.Create();
            string result = Path.Combine(dir, "launch.json");
            File.WriteAllText(result, string.Empty);

            // The tool's single-instance mutex, held as a running tool holds it (Mono's named mutexes are per process).
            using (var running = new Mutex(true, "{E62AF33D-863F-4B74-9F64-B8F77F310B21}"))
            {
                RunMain("/install", result);
                RunMain("/install", Path.Combine(dir, "missing.json"));
                running.ReleaseMutex();
            }

            Assert.Equal("{\"Result\":\"Success\",\"Verb\":\"\\/install\"}", File.ReadAllText(result));
            Assert.False(File.Exists(Path.Combine(dir, "missing.json")));
        }

        [Fact]
        public void PreSetupProgress_ReachesTheRegisteredClient()
        {
            var service = new ServiceOSWcfService();
            var host = new ServiceHost(service);
            int port = TestNet.FreePort();
            host.AddServiceEndpoint(typeof(ISOSInstallWcfServiceV1), new NetTcpBinding(SecurityMode.None),
                $"net.tcp://localhost:{port}/Torritix/ServiceOS/Install/");
            host.Open();
            var report = new CallbackReport(new JalleroLogger(Path.Combine(TestDirs.Create(), "SOSInstallerTool.log")));
            // The handler that OSRecoveryPreSetup registers with the engine's callback report.
            var handler = (CallbackReport.PartitioningEventHandler)Delegate.CreateDelegate(typeof(CallbackReport.PartitioningEventHandler),
                service, "NotifySetupOSRecoveryPartitionsProgress");
            try
            {
                // 022's client, registered as SOSInstallSvc registers it, with the progress callback it hands on.
                Environment.SetEnvironmentVariable(ServiceUtils.NetTcpPortSetting, port.ToString());
                var progress = new BlockingCollection<string>();
                var client = new SOSInstalWcfClient(null, (operation, percent) => progress.Add(operation + " " + percent));
                client.Start("4.0");
                report.RegisterCallbackHandler(handler, null);

                report.SetPercentCallback(Guid.NewGuid(), false, 40);

                string reported;
                Assert.True(progress.TryTake(out reported, TimeSpan.FromSeconds(30)));
                Assert.Equal("OSRecoveryPreSetupPartitioning 40", reported);
                client.Stop();
            }
            finally
            {
                report.UnRegisterCallbackHandler(handler, null);
                host.Abort();
            }
        }
    }
}
