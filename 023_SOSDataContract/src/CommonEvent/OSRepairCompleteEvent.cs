/*
 * Reports the result of an OS repair as a status event and can append that event to an XML history
 * file. Status holds the name of a Result member and starts as Passed.
 */
using System.Linq;
using System.Xml;
using System.Collections;
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;
using utilities;
using LogWrapper;

namespace SOSDataContract.CommonEvent
{
    public class OSRepairCompleteEvent : SOSBaseEvent
    {
        private const string EVENT_NAME = "OSREPAIR_COMPLETE";
        /// <summary>
        /// Status holds the member name as text; for example Result.Canceled.ToString() gives
        /// "Canceled".
        /// </summary>
        public enum Result
        {
            Passed = 0,
            Failed = 1,
            Canceled = 2,
            Disabled = 3,
        }

        [TelemetryEvent(Name = "RepairResult", IsEventData = true)]
        public string Status { get; set; }

        public OSRepairCompleteEvent() : base()
        {
            EventType = EventTypeEnum.Status;
            EventName = EVENT_NAME;
            Status = Result.Passed.ToString();
        }

        /// <summary>
        /// Loads the file with OSRepairHistory as its root. When the load returns null, nothing is
        /// written.
        /// </summary>
        public void SerializeEventToHistory(string historyFilePath)
        {
            string root = "OSRepairHistory";
            XmlDocument doc = XMLHelper.LoadXMLFile(historyFilePath, root);
            if (doc != null)
            {
                Hashtable ht = new Hashtable();
                // The creation time goes to CreateNode in a hashtable under the key Time, apart
                // from the node text.
                ht.Add("Time", CreationTimeUTC);
                // Each EventValue entry becomes Key=Value and the entries are joined with "$;;";
                // for example, pairs A=1 and B=2 give "A=1$;;B=2".
                XMLHelper.CreateNode(doc, doc.SelectSingleNode(root), "Event", string.Join("$;;", EventValue.Select(d => d.Key + "=" + d.Value)), ht);
                XMLHelper.SaveXMLFile(doc, historyFilePath);
            }
        }

        public override void GenerateDummyData()
        {
            Status = Result.Passed.ToString();
        }
    }
}
