using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DawsClient;
using Excal.Telemetry;
using Newtonsoft.Json.Linq;
using Tests.P1MessageClient;
using Xunit;

namespace Tests.ExcalTelemetry
{
    /// <summary>
    /// 027's DAWS telemetry. Its events name the program that runs them (Assembly.GetEntryAssembly), which the test
    /// host lacks under Mono, so each scenario runs in an application domain whose program is PostOnce.exe (run once
    /// without arguments) and hands its results back as the domain's data "result". One class: the scenarios take
    /// turns naming the DAWS test backend (SAR_DAWS_TEST_URL).
    /// </summary>
    public class EventManagerTests
    {
        private static readonly Lazy<AppDomain> Program = new Lazy<AppDomain>(() =>
        {
            AppDomain domain = AppDomain.CreateDomain("PostOnce", null, AppDomain.CurrentDomain.SetupInformation);
            domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostOnce.exe"), new string[0]);
            return domain;
        });

        private static EventManager s_manager;

        private static object Run(CrossAppDomainDelegate scenario, string input = null)
        {
            Program.Value.SetData("input", input);
            Program.Value.DoCallBack(scenario);
            return Program.Value.GetData("result");
        }

        private static void Result(object result) => AppDomain.CurrentDomain.SetData("result", result);

        private static string Input => (string)AppDomain.CurrentDomain.GetData("input");

        private static void PackEvents()
        {
            EvrivexEvent.BootMedia = "usbsos";
            EvrivexEvent.AppSession = "A1";
            Telemetry.GetInstance().SenderApp = Telemetry.App.Sos;
            var uninstall = new AgentApp(AgentApp.Operation.Uninstall);
            var repair = new OSRepaireResultEvent("S1", "2", EvrivexEvent.Status.Fail, "3", "1", "0x1F");
            Result(new[] { uninstall.eventTypeName, uninstall.additionalData1, repair.additionalData1 });
        }

        [Fact]
        public void Events_PackTheirDataAsKeyValuePairs()
        {
            var packed = (string[])Run(PackEvents);

            Assert.Equal("SOS_ACTION", packed[0]);
            Assert.Equal("Track=MAINOS_APP:PostOnce-0.0.0.0$;;Operation=Uninstall$;;sender=sos$;;", packed[1]);
            Assert.Equal("Track=SOS_APP.OSREPAIR_APP:PostOnce-0.0.0.0$;;SessionID=S1$;;Attempt=2$;;Status=Fail$;;TestPassed=3$;;" +
                "TestFailed=1$;;FailureCode=0x1F$;;boot_media=usbsos$;;appsession=A1$;;sender=sos$;;", packed[2]);
        }

        private static void QueueEvents()
        {
            TestMachine.StartFactory();
            string dir = Input;
            s_manager = new EventManager();
            s_manager.Init(Path.Combine(dir, "telemetry", "events.xml"), Path.Combine(dir, "backup.xml"), Path.Combine(dir, "Last_Posted.xml"));
            s_manager.Load();
            s_manager.Add(new AgentServiceDisable(AgentServiceDisable.Reason.AGENT_SERVICE_ENABLE, "4301"));
            s_manager.Add(new AgentServiceDisable(AgentServiceDisable.Reason.AGENT_SERVICE_DISABLE, "4301"));
            s_manager.Add(new AgentServiceDisable(AgentServiceDisable.Reason.AGENT_SERVICE_DISABLE, "4301"));
            s_manager.Add(new AgentApp(AgentApp.Operation.Uninstall));
            s_manager.Add(new EvrivexEvent
            {
                Event_Name = LogEvent.EventName.VOC_APP,
                Event_Category = LogEvent.EventCategory.Action,
                eventTypeName = EventType.VOC_APP.ToString(),
                additionalData1 = "Track=VOC_APP:MainUI-1.0$;;Comment=slow boot$;;",
            });
            s_manager.StartTimer();
        }

        private static void WaitForTheSends() => Result(SpinWait.SpinUntil(() => !s_manager.Running, 30000));

        [Fact]
        public void EventManager_QueuesInItsFile_DropsUnchangedStatus_PutsFeedbackFirst_AndSendsThroughDaws()
        {
            string dir = TestDirs.Create();
            string events = Path.Combine(dir, "telemetry", "events.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(events));
            File.WriteAllText(Path.Combine(dir, "backup.xml"), "<Telemetry><Event><eventTypeName>SOS_EXIT</eventTypeName>" +
                "<eventDatetime>2024-05-01 10:00:00.000</eventDatetime><additionalData1>Track=SOS_EXIT:MainUI-1.0$;;</additionalData1></Event></Telemetry>");
            using (var daws = new LocalEndpoint())
            {
                Environment.SetEnvironmentVariable(DawsLogger.TestEndPointSetting, daws.Url);
                Run(QueueEvents, dir);

                Assert.False(File.Exists(Path.Combine(dir, "backup.xml")));
                Assert.Equal(new[] { "VOC_APP", "SOS_EXIT", "SOS_NETWORK", "SOS_ACTION" },
                    XDocument.Load(events).Root.Elements("Event").Select(ev => (string)ev.Element("eventTypeName")));
                JObject[] posted = Enumerable.Range(0, 4).Select(i => JObject.Parse(daws.Next().Body)).ToArray();
                Assert.Equal(new[] { "CUSTOMER_FEEDBACK", "SOS_EXIT", "SOS_NETWORK", "SOS_ACTION" }, posted.Select(ev => (string)ev["EventType"]));
                Assert.Contains("Reason=AGENT_SERVICE_DISABLE$;;", (string)posted[2]["AdditionalData1"]);
                Assert.True((bool)Run(WaitForTheSends));
                Assert.Empty(XDocument.Load(events).Root.Elements());
            }
        }

        private static void InitWithoutPaths()
        {
            var manager = new EventManager();
            manager.Init();
            Result(manager.Running);
            manager.Clear();
        }

        [Fact]
        public void EventManager_InitWithoutPaths_StartsItsQueues()
        {
            Assert.True((bool)Run(InitWithoutPaths));
        }

        private static void SendOne()
        {
            DawsLogger.UseTestBackend = true;
            Result(new AgentApp(AgentApp.Operation.Install).Send());
        }

        [Theory]
        [InlineData(200, LogEvent.Result.RESPONSE_RECEIVED)]
        [InlineData(503, LogEvent.Result.EXCEPTION_ON_BACKEND)]
        [InlineData(400, LogEvent.Result.REQ_OR_ENV_ISSUE)]
        public void Send_TellsASentEventFromOneToKeepAndOneToDrop(int status, LogEvent.Result result)
        {
            using (var daws = new LocalEndpoint(status))
            {
                Environment.SetEnvironmentVariable(DawsLogger.TestEndPointSetting, daws.Url);

                Assert.Equal(result, Run(SendOne));
                Assert.Equal("SOS_ACTION", (string)JObject.Parse(daws.Next().Body)["EventType"]);
            }
        }
    }
}
