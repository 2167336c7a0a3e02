using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Tests.P1MessageClient;
using TelemetryWrapper;
using Xunit;

namespace Tests.PostOnce
{
    /// <summary>PostOnce.exe run under Mono as its user runs it; its log is the machine's PostOnce.log.</summary>
    public class PostOnceTests
    {
        private static readonly string LogFile = Path.Combine(DorviNor.MainOSContents.MainOSLogDir, "PostOnce.log");

        /// <summary>Runs PostOnce.exe; with an endpoint, the P1 settings name it. Returns what it printed.</summary>
        private static string Run(LocalEndpoint endpoint, params string[] args)
        {
            TestMachine.EnsureSmbios();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostOnce.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = TestDirs.Create(),
            };
            if (endpoint != null)
            {
                start.EnvironmentVariables[ConfigurationData.EndPointSetting] = endpoint.Url;
                start.EnvironmentVariables[ConfigurationData.ApiKeySetting] = Guid.NewGuid().ToString("N");
                start.EnvironmentVariables[ConfigurationData.SecretKeySetting] = "secret";
            }

            using (Process postOnce = Process.Start(start))
            {
                string output = postOnce.StandardOutput.ReadToEnd();
                Assert.True(postOnce.WaitForExit(60000));
                return output;
            }
        }

        [Theory]
        [InlineData("RMAGENT", "AGENT")]
        [InlineData("RMPLUGIN", "PLUGIN")]
        [InlineData("RMHELPAPP", "HELPAPP")]
        public void UninstallEvent_IsSpooledOnTheSupportPartitionAndPosted(string eventSwitch, string app)
        {
            string supportPartition = TestDirs.Create();
            using (var endpoint = new LocalEndpoint())
            {
                Run(endpoint, "/v", eventSwitch, "/d", supportPartition, "/e", TestDirs.Create());

                JToken posted = Assert.Single(JArray.Parse(endpoint.Next().Body));
                Assert.Equal("APP_UNINSTALL", (string)posted["ET"]);
                Assert.Equal(new[] { app, "Status", "True", "agent" },
                    new[] { "app_name", "EventType", "IsSOSSupportedByBIOS", "Sender" }.Select(field => (string)posted["EV"][field]));
                string spooled = Path.Combine(supportPartition, "telemetry", posted["EV"]["EventId"] + "APP_UNINSTALL.xml");
                Assert.Contains("Event File FullName=" + spooled, TestDirs.ReadShared(LogFile));
                Assert.False(File.Exists(spooled));
            }
        }

        [Fact]
        public void NoArgumentsPrintUsage_AndAnUnknownEventPostsNothing()
        {
            using (var endpoint = new LocalEndpoint())
            {
                Assert.Contains("/v        Torritix SupportAssist Remediation event to send", Run(endpoint));
                string supportPartition = TestDirs.Create();
                Run(endpoint, "/V", "RMEVERYTHING", "/d", supportPartition, "/x");

                Assert.True(endpoint.Idle(1000));
                Assert.Empty(Directory.GetFiles(supportPartition, "*", SearchOption.AllDirectories));
                string log = TestDirs.ReadShared(LogFile);
                Assert.Contains("Unknown event=RMEVERYTHING", log);
                Assert.Contains("Unknown option:x", log);
            }
        }

        [Fact]
        public void WithoutP1Settings_TheEventStaysSpooledForALaterRun()
        {
            string supportPartition = TestDirs.Create();
            Run(null, "/v", "RMAGENT", "/d", supportPartition);

            string spooled = Assert.Single(Directory.GetFiles(Path.Combine(supportPartition, "telemetry"), "*APP_UNINSTALL.xml"));
            var fields = XDocument.Load(spooled).Descendants("Field").Select(field => (string)field.Element("Name") + "=" + (string)field.Element("Value"));
            Assert.Contains("app_name=AGENT", fields);
            Assert.Contains("EventType=Status", fields);

            Run(null, "/v", "RMHELPAPP", "/d", supportPartition);
            using (var endpoint = new LocalEndpoint())
            {
                Run(endpoint, "/v", "RMPLUGIN", "/d", supportPartition);

                var apps = JArray.Parse(endpoint.Next().Body).Select(posted => (string)posted["EV"]["app_name"]).OrderBy(app => app);
                Assert.Equal(new[] { "AGENT", "HELPAPP", "PLUGIN" }, apps);
                Assert.True(endpoint.Idle(1000));
                Assert.Empty(Directory.GetFiles(Path.Combine(supportPartition, "telemetry"), "*.xml"));
            }
        }

        [Fact]
        public void ASupportPartitionThatCantBeMounted_LeavesTheEventInTheMainOSTelemetryFolder()
        {
            string missing = Path.Combine(TestDirs.Create(), "dellsupport");
            Run(null, "/v", "RMPLUGIN", "/d", missing);

            string log = TestDirs.ReadShared(LogFile);
            Assert.Contains("Exception on mounting TorritixSupport " + missing, log);
            string spooled = log.Split('\n').Last(line => line.Contains("Event File FullName=")).Split('=')[1].Split(' ')[0];
            Assert.StartsWith(DorviNor.TelemetryPathInfo.TelemetryFolderInMainOS, spooled);
            Assert.True(File.Exists(spooled));
            File.Delete(spooled);
            Assert.False(Directory.Exists(missing));
        }
    }
}
