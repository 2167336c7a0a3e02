using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SOSDataContract.CommonEvent;
using Tests.P1MessageClient;
using TelemetryWrapper;
using TelemetryWrapper.Spooler;
using Xunit;

namespace Tests.TelemetryWrapper
{
    /// <summary>
    /// An agent-side program's telemetry in this process: the spool folder holds an event left by an earlier run
    /// when TelemetryService starts with the Platinum backend (the P1 client posting to a local endpoint).
    /// </summary>
    public sealed class TelemetryStart : IDisposable
    {
        public TelemetryStart()
        {
            TestMachine.EnsureSmbios();
            var config = new Dictionary<string, string>
            {
                { "outFolderPath", Folder }, { "lastPostedFileName", Path.Combine(Folder, "Last_Posted.xml") },
                { "apikey", Guid.NewGuid().ToString("N") }, { "secretKey", "secret" }, { "webSvcEndPoint", Endpoint.Url },
                { "maxEventCount", "5000" }, { "maxPostEventCount", "50" }, { "APP_ENUM_NAME", "AgentService" },
            };
            SpoolerLib.Instance.Init(config);
            var leftOver = new PluginOperation(AppOperationBaseEvent.Operation.Uninstall);
            SpoolerLib.Instance.SpoolEvent(leftOver);
            LeftOverFile = Path.Combine(Folder, leftOver.EventId + "APP_UNINSTALL.xml");
            LeftOverCreationTimeUTC = leftOver.CreationTimeUTC;
            MessageClientTests.WriteSettings("DelayedStartInSeconds", "0", "BatchSendIntervalInSeconds", "1");
            TelemetryService.Instance.Init(config);
            File.Delete("Platinum.config");
        }

        public string Folder { get; } = TestDirs.Create();

        internal LocalEndpoint Endpoint { get; } = new LocalEndpoint();

        public string LeftOverFile { get; }

        public string LeftOverCreationTimeUTC { get; }

        public void Dispose() => Endpoint.Dispose();
    }

    [Collection(MessageClientTests.PlatinumConfig)]
    public class TelemetryTests : IClassFixture<TelemetryStart>
    {
        private readonly TelemetryStart _start;

        public TelemetryTests(TelemetryStart start)
        {
            _start = start;
        }

        private static Dictionary<string, string> Fields(string spooledFile)
            => XDocument.Load(spooledFile).Descendants("Field").ToDictionary(field => (string)field.Element("Name"), field => (string)field.Element("Value"));

        [Fact]
        public void SpoolerWorker_SendsWhatIsSpooledAtTheStart_AndDeletesIt()
        {
            JToken posted = Assert.Single(JArray.Parse(_start.Endpoint.Next().Body));

            Assert.Equal("APP_UNINSTALL", (string)posted["ET"]);
            Assert.Equal("PLUGIN", (string)posted["EV"]["app_name"]);
            Assert.Equal(_start.LeftOverCreationTimeUTC, (string)posted["TS"]);
            Assert.False(File.Exists(_start.LeftOverFile));
        }

        [Fact]
        public void BaseEvent_CollectsEventDataUnderItsNames_AndStatusDataApart()
        {
            var uninstall = new AgentOperation(AppOperationBaseEvent.Operation.Uninstall) { AppVer = "4.1" };
            var restoreError = new InstantRestoreErrorEvent { ClientName = "SA", FailureSystem = InstantRestoreErrorEvent.SOSFail };

            var data = uninstall.GetFieldCollection().ToDictionary(field => field.Key, field => field.Value);
            Assert.Equal(new[] { "AGENT", "4.1", "Status", uninstall.EventId }, new[] { data["app_name"], data["AppVer"], data["EventType"], data["EventId"] });
            Assert.DoesNotContain("EventName", data.Keys);
            Assert.DoesNotContain("EventValue", data.Keys);
            var status = restoreError.GetLastDataFieldCollection().Select(pair => pair.Key + "=" + pair.Value).ToList();
            Assert.Equal(new[] { "ClientName=SA", "FailureSystem=SOS" }, status.Take(2));
            Assert.DoesNotContain(status, field => field.StartsWith("EventId="));
        }

        [Fact]
        public void EventsOfListedFields_CollectEachFieldOnce_AndLeaveTheListAlone()
        {
            KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);
            var audit = new List<KeyValuePair<string, string>> { Pair("Installer", "x") };
            var auditEvent = new AuditStatusEvent(audit);
            Assert.Equal(auditEvent.GetFieldCollection(), auditEvent.GetFieldCollection());
            Assert.Single(audit);

            var biosIq = new BIOSiQEvent(new List<KeyValuePair<string, string>>
            {
                Pair("EventName", "BIOSIQ_INFO"), Pair("EventType", "Action"), Pair("Time Stamp", "1"),
                Pair("Name", "Boot Order"), Pair("OldVal", "1"), Pair("NewVal", "2"),
                Pair("Name", "Sec Boot"), Pair("OldVal", "0"), Pair("NewVal", "1"),
            });
            Assert.Equal(@"BootOrder_OldVal\1\BootOrder_NewVal\2\SecBoot_OldVal\0\SecBoot_NewVal\1\",
                Assert.Single(biosIq.GetFieldCollection(), field => field.Key == "MultiTriad").Value);
        }

        [Fact]
        public void SpoolerLib_StoresLoadsAndDeletesEvents_SkippingWhatIsNoEvent()
        {
            var repair = new OSRepairCompleteEvent { Status = OSRepairCompleteEvent.Result.Failed.ToString() };
            File.WriteAllText(Path.Combine(_start.Folder, "history.xml"), "<OSRepairHistory/>");

            SpoolerLib.Instance.SpoolEvent(repair);
            Assert.False(SpoolerLib.Instance.SpoolEvent(new GenericBaseEvent(string.Empty, default)));

            EventModel loaded = Assert.Single(SpoolerLib.Instance.GetAllEvents(), model => model.EventID == repair.EventId);
            Assert.Equal("OSREPAIR_COMPLETE", loaded.EventName);
            Assert.Contains(new KeyValuePair<string, string>("RepairResult", "Failed"), loaded.EventValue);
            Assert.True(SpoolerLib.Instance.DeleteEvent(loaded));
            Assert.False(SpoolerLib.Instance.DeleteEvent(loaded));
            Assert.DoesNotContain(SpoolerLib.Instance.GetAllEvents(), model => model.EventID == repair.EventId);
        }

        [Fact]
        public void SOSEvent_PostFillsItsCoreFields_AndItsHistoryGrows()
        {
            var repair = new OSRepairCompleteEvent();
            repair.PostEvent();
            string spooled = Path.Combine(_start.Folder, repair.EventId + "OSREPAIR_COMPLETE.xml");
            string history = Path.Combine(TestDirs.Create(), "OS_repair_history.xml");
            repair.SerializeEventToHistory(history);
            repair.SerializeEventToHistory(history);

            Dictionary<string, string> fields = Fields(spooled);
            File.Delete(spooled);
            Assert.Equal(new[] { "agent", "True", "Passed" }, new[] { fields["Sender"], fields["IsSOSSupportedByBIOS"], fields["RepairResult"] });
            Assert.Matches("^[0-9A-F]{32}$", fields["AppSessionID"]);
            XElement[] entries = XDocument.Load(history).Root.Elements("Event").ToArray();
            Assert.Equal(2, entries.Length);
            Assert.Equal(repair.CreationTimeUTC, (string)entries[0].Attribute("Time"));
            Assert.Contains("$;;RepairResult=Passed$;;", "$;;" + entries[0].Value + "$;;");
        }
    }
}
