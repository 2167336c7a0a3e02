using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Torritix.Pla.P1.MessageClient;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Xunit;

namespace Tests.P1MessageClient
{
    /// <summary>One collection: the tests take turns writing ./Platinum.config, where 008 reads its settings.</summary>
    [Collection(PlatinumConfig)]
    public class MessageClientTests : IDisposable
    {
        /// <summary>The collection of the tests that write ./Platinum.config.</summary>
        public const string PlatinumConfig = "Platinum.config";

        private static readonly List<KeyValuePair<string, string>> Values =
            new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Step", "burn") };

        internal static void WriteSettings(params string[] keysAndValues)
        {
            var settings = new StringBuilder("<configuration><appSettings>");
            for (int i = 0; i < keysAndValues.Length; i += 2)
                settings.Append($"<add key=\"{keysAndValues[i]}\" value=\"{keysAndValues[i + 1]}\" />");
            File.WriteAllText("Platinum.config", settings.Append("</appSettings></configuration>").ToString());
        }

        public void Dispose() => File.Delete("Platinum.config");

        private static QueueMessageClient Client(string endpoint, string folder, Func<string, string> encryptor = null)
            => QueueMessageClient.GetInstance(new MessageClientConfiguration
            {
                ApiKey = Guid.NewGuid().ToString("N"),
                WebSvcEndPoint = endpoint,
                SecretKey = "secret",
                PlatinumFolderPath = folder,
                ApplicationVersion = "1.2",
            }, encryptor ?? (s => s));

        [Fact]
        public void PostLogEvent_IsPostedInBatchesByTheScheduledSender_UntilStopped()
        {
            WriteSettings("DelayedStartInSeconds", "0", "BatchSendIntervalInSeconds", "1", "BatchSize", "2");
            string folder = TestDirs.Create();
            using (var endpoint = new LocalEndpoint())
            {
                QueueMessageClient client = Client(endpoint.Url, folder, s => new string(s.Reverse().ToArray()));
                for (int i = 0; i < 3; i++)
                    Assert.True(client.PostLogEvent("Burn" + i, "2024-05-01 10:00:00.000", Values));

                client.ScheduleStart();
                var first = endpoint.Next();
                var second = endpoint.Next();
                client.ScheduleStop();

                var messages = JArray.Parse(first.Body).Concat(JArray.Parse(second.Body)).ToList();
                Assert.Equal(new[] { 2, 1 }, new[] { JArray.Parse(first.Body).Count, JArray.Parse(second.Body).Count });
                Assert.Equal(new[] { "Burn0", "Burn1", "Burn2" }, messages.Select(m => (string)m["ET"]).OrderBy(t => t));
                Assert.All(messages, m => Assert.Equal("nrub", (string)m["EV"]["Step"]));
                Assert.Equal("2024-05-01 10:00:00.000", (string)messages[0]["TS"]);
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("secret")))
                    Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(first.Body))), first.Headers["Signature"]);
                Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length == 0, 30000));

                Assert.True(client.PostLogEvent("AfterStop", "2024-05-01 10:00:01.000", Values));
                Assert.True(endpoint.Idle(2500));
                Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ScheduleStop_DuringASlowScheduledSend_SendsEverythingQueued()
        {
            WriteSettings("DelayedStartInSeconds", "0", "BatchSendIntervalInSeconds", "60", "BatchSize", "2");
            string folder = TestDirs.Create();
            using (var endpoint = new LocalEndpoint(answerDelay: 1500))
            {
                QueueMessageClient client = Client(endpoint.Url, folder);
                for (int i = 0; i < 3; i++)
                    Assert.True(client.PostLogEvent("Burn" + i, "", Values));

                client.ScheduleStart();
                Assert.Equal(2, JArray.Parse(endpoint.Next().Body).Count); // the first batch, not yet answered
                client.ScheduleStop();

                Assert.Equal("Burn2", (string)JArray.Parse(endpoint.Next().Body).Single()["ET"]);
                Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void Settings_ComeFromPlatinumConfig_WithDefaultsAndTheBatchCap()
        {
            string folder = TestDirs.Create();
            WriteSettings("BatchSize", "50", "BatchSendIntervalInSeconds", "soon", "PlatinumFolderPath", folder, "MaxStoredMessages", "7");

            Assert.Equal(30, SettingHelper.GetBatchSize());
            Assert.Equal(180, SettingHelper.GetMessageSchedulerIntervalInSeconds());
            Assert.Equal(7, SettingHelper.GetMaxStoredMessages());
            Assert.Equal(60, SettingHelper.GetDelayedStartTimeInSeconds());
            Assert.Equal(folder, SettingHelper.GetFolderPath());

            WriteSettings();
            Assert.Throws<FolderPathException>(() => SettingHelper.GetFolderPath());
        }

        [Fact]
        public void EventJson_NestsComplexValuesAndTagsEachKind()
        {
            JObject complex = JObject.Parse(new SoftwareComplexEvent("Burn", new[] { new KeyValuePair<string, string>("Drive", "E:") }).GetEventJson());
            JObject metric = JObject.Parse(new SoftwareMetricEvent("Temperature", "42").GetEventJson());
            JObject counter = JObject.Parse(new SoftwareEventCounter("Reboots").GetEventJson());

            Assert.Equal("E:", (string)complex["EV"]["Drive"]);
            Assert.Equal(new[] { "Burn", "SWC", "True", "True" }, new[] { complex["ET"], complex["ETT"], complex["IsComplexEvent"], complex["IsEncryptionSupported"] }.Select(v => (string)v));
            Assert.Equal(new[] { "Temperature", "42", "SW", "False" }, new[] { metric["ET"], metric["EV"], metric["ETT"], metric["IsEncryptionSupported"] }.Select(v => (string)v));
            Assert.Equal("Reboots", (string)counter["ET"]);
            Assert.Null(counter["EV"]);
            Assert.True(Guid.TryParse((string)counter["EUID"], out _));
        }

        [Fact]
        public void PostLogEvent_RefusesPastTheStoredMessageLimit()
        {
            WriteSettings("MaxStoredMessages", "2");
            using (var endpoint = new LocalEndpoint())
            {
                QueueMessageClient client = Client(endpoint.Url, TestDirs.Create());

                Assert.True(client.PostLogEvent("A", "", Values));
                Assert.True(client.PostLogEvent("B", "", Values));
                Assert.False(client.PostLogEvent("C", "", Values));
            }
        }

        [Fact]
        public void FailedBatch_StaysQueuedUntilTheSendThreshold_RefusedSchemaIsDropped()
        {
            WriteSettings("DelayedStartInSeconds", "0", "BatchSendIntervalInSeconds", "1", "SendThresholdInSeconds", "60");
            foreach (int status in new[] { 500, 400 })
            {
                string folder = TestDirs.Create();
                using (var endpoint = new LocalEndpoint(status))
                {
                    QueueMessageClient client = Client(endpoint.Url, folder);
                    var reached = new List<Exception>();
                    client.ExceptionReached += (sender, e) => { lock (reached) reached.Add(e.ExceptionDetails); };
                    client.PostLogEvent("Burn", "", Values);
                    client.ScheduleStart();
                    endpoint.Next();
                    Assert.True(endpoint.Idle(2500));
                    client.ScheduleStop();

                    Assert.IsType(status == 500 ? typeof(System.Net.WebException) : typeof(MessageSchemaException), Assert.Single(reached));
                    Assert.Equal(status == 500 ? 1 : 0, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
                }
            }
        }

        [Fact]
        public void GetInstance_RefusesAnIncompleteConfigurationOrAnUnwritableFolder()
        {
            string file = Path.Combine(TestDirs.Create(), "file");
            File.WriteAllText(file, "");

            using (var endpoint = new LocalEndpoint())
            {
                Assert.Throws<ArgumentException>(() => Client("", TestDirs.Create()));
                Assert.Throws<ArgumentException>(() => Client(endpoint.Url.Replace("http:", "ftp:"), TestDirs.Create()));
                Assert.Throws<FolderPathException>(() => Client(endpoint.Url, file));
            }
        }
    }
}
