/*
 * Represents one telemetry event whose fields are stored as strings in a NameValueCollection keyed
 * by the N_ constants. It converts that event three ways: into an Event element of the cache XML,
 * back from such an element, and into a DawsClient.Event for sending. The constructor fills the
 * date, app version and item name, so every event starts with them. Send hands the
 * DawsClient.Event to DawsLogger and maps the outcome to a LogEvent.Result. Static helpers build
 * tracking codes and the delimited additionalData string, and turn a DiagsLog's text into
 * name/value pairs.
 */
using DawsClient;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using utilities;

namespace Excal.Telemetry
{
    /// <summary>
    /// This class extends LogEvent class, defines its own Params info that can be customized in whatever way needed by implementors.
    /// </summary>
    public class EvrivexEvent : LogEvent
    {
        #region Property Definition

        #region Properties Define

        /// <summary>
        /// Each N_ name is both the collection key and the XML element name, so changing one
        /// changes the file format and what the loader recognises.
        /// </summary>
        public const string N_EVENTTYPENAME = "eventTypeName";
        public const string N_EVENTDATETIME = "eventDatetime";
        public const string N_APPVERSION = "appVersion";
        public const string N_URL = "url";
        public const string N_FILENAME = "filename";
        public const string N_FILEVERSION = "fileVersion";
        public const string N_FILESIZE = "fileSize";
        public const string N_EXITCODE = "exitCode";
        public const string N_ITEMNAME = "itemName";
        public const string N_ADDITIONALDATA1 = "additionalData1";
        public const string N_ADDITIONALDATA2 = "additionalData2";
        public const string N_EVENTTRACKINGCODE = "eventTrackingCode";
        /// <summary>
        /// Extra keys BuildAdditionalData may append to the additionalData string; they are not in
        /// needCachedNodes.
        /// </summary>
        public const string Boot_Media = "boot_media";
        public const string App_Session = "appsession";
        private const string SENDER = "sender";
        /// <summary>
        /// Track code formats: "type:name-version" and "type.subtype:name-version".
        /// </summary>
        public const string TRACKCODEFMT = "{0}:{1}-{2}";
        public const string TRACKCODEFMT2 = "{0}.{1}:{2}-{3}";
        #endregion
        /// <summary>
        /// Backing store for every field; Get returns null for an absent key, which the builders
        /// below treat as unset, and Set replaces any earlier value.
        /// </summary>
        protected NameValueCollection _UriParams = new NameValueCollection();
        public NameValueCollection UriParams { get { return _UriParams; } }

        #endregion

        #region Action Define
        protected Protocol.ActionType _ActionName = Protocol.ActionType.LogEvent;
        public Protocol.ActionType ActionName { get { return _ActionName; } }

        #endregion

        #region _OtherParams Define

        /// <summary>
        /// Setters marked private are only set by BuildReqFromXmlNode inside this class.
        /// </summary>
        public string eventTypeName { get { return _UriParams.Get(N_EVENTTYPENAME); } set { _UriParams.Set(N_EVENTTYPENAME, value); } }
        public string eventDatetime { get { return _UriParams.Get(N_EVENTDATETIME); } set { _UriParams.Set(N_EVENTDATETIME, value); } }
        public string appVersion { get { return _UriParams.Get(N_APPVERSION); } set { _UriParams.Set(N_APPVERSION, value); } }
        public string url { get { return _UriParams.Get(N_URL); } private set { _UriParams.Set(N_URL, value); } }
        public string filename { get { return _UriParams.Get(N_FILENAME); } private set { _UriParams.Set(N_FILENAME, value); } }
        public string fileVersion { get { return _UriParams.Get(N_FILEVERSION); } private set { _UriParams.Set(N_FILEVERSION, value); } }
        public string fileSize { get { return _UriParams.Get(N_FILESIZE); } private set { _UriParams.Set(N_FILESIZE, value); } }
        public string exitCode { get { return _UriParams.Get(N_EXITCODE); } private set { _UriParams.Set(N_EXITCODE, value); } }
        public string itemName { get { return _UriParams.Get(N_ITEMNAME); } set { _UriParams.Set(N_ITEMNAME, value); } }
        public string additionalData1 { get { return _UriParams.Get(N_ADDITIONALDATA1); } set { _UriParams.Set(N_ADDITIONALDATA1, value); } }
        public string additionalData2 { get { return _UriParams.Get(N_ADDITIONALDATA2); } private set { _UriParams.Set(N_ADDITIONALDATA2, value); } }
        public string eventTrackingCode { get { return _UriParams.Get(N_EVENTTRACKINGCODE); } private set { _UriParams.Set(N_EVENTTRACKINGCODE, value); } }

        /// <summary>
        /// Static, so all events share one key pair: setting ApiKey or SecretKey on any instance
        /// changes it for every instance. The setters ignore null, so the keys, starting empty,
        /// never become null.
        /// </summary>
        private static string _ApiKey = string.Empty;
        private static string _SecretKey = string.Empty;

        /// <summary>
        /// Getter/Setter of ApiKey attribute
        /// </summary>
        public string ApiKey { get { return _ApiKey; } set { if (value != null) _ApiKey = value; } }

        /// <summary>
        /// Getter/Setter of SecretKey attribute
        /// </summary>
        public string SecretKey { get { return _SecretKey; } set { if (value != null) _SecretKey = value; } }
        #endregion

        #region Parse XML
        /// <summary>
        /// 
        /// must also output all of the keys, since this information is sent to the backened
        /// </summary>
        /// <param name="doc"></param>
        public override void BuildXmlFromEvent(ref XmlDocument doc)
        {
            // A null document gets a bare Telemetry root without an XML declaration, so the Event
            // still has a root to go under.
            if (doc == null)
            {
                doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Telemetry"));
            }
            XmlElement eveNode = doc.CreateElement("Event");

            foreach (var key in UriParams.Keys)
            {
                // Only whitelisted keys are written, so other keys placed in UriParams never reach
                // the file; null values are skipped too.
                if (!needCachedNodes.Contains(key as String))
                    continue;

                if (null != UriParams.Get(key as String))
                {
                    // For CUSTOMER_FEEDBACK events additionalData1 goes through
                    // PackFeedBackComment with true on write, while loading always passes it
                    // through with false, whatever the type.
                    XmlElement node = doc.CreateElement(key as String);
                    // transform if event is event_voc, the commen needs to be transformed
                    // first version use space as delimiter, second shall use HEX instead
                    // modify with additional1
                    if (string.Equals(N_ADDITIONALDATA1, key as String) && eventTypeName == DawsClient.EventType.CUSTOMER_FEEDBACK.ToString())
                        node.InnerText = VOC_APP.PackFeedBackComment(UriParams.Get(key as String), true);
                    else
                        node.InnerText = UriParams.Get(key as String);
                    eveNode.AppendChild(node);
                }
            }

            // LastChild must be the root element, which holds when a declaration precedes it as
            // Dump builds it.
            doc.LastChild.AppendChild(eveNode);
        }

        /// <summary>
        /// Rebuilds an event by matching child element names to the N_ keys. The new event keeps
        /// the constructor's current time, version and item name unless the element has those
        /// children. Unknown children are logged and ignored, and a repeated child overwrites the
        /// earlier value.
        /// </summary>
        public static EvrivexEvent BuildReqFromXmlNode(XmlNode parent_node)
        {

            EvrivexEvent clientEvent = new EvrivexEvent();

            foreach (var node in parent_node.ChildNodes)
            {
                switch (((XmlNode)node).Name)
                {
                    case N_EVENTTYPENAME: clientEvent.eventTypeName = ((XmlNode)node).InnerText; break;
                    case N_EVENTDATETIME: clientEvent.eventDatetime = ((XmlNode)node).InnerText; break;
                    case N_APPVERSION: clientEvent.appVersion = ((XmlNode)node).InnerText; break;
                    case N_URL: clientEvent.url = ((XmlNode)node).InnerText; break;
                    case N_FILENAME: clientEvent.filename = ((XmlNode)node).InnerText; break;
                    case N_FILEVERSION: clientEvent.fileVersion = ((XmlNode)node).InnerText; break;
                    case N_FILESIZE: clientEvent.fileSize = ((XmlNode)node).InnerText; break;
                    case N_EXITCODE: clientEvent.exitCode = ((XmlNode)node).InnerText; break;
                    case N_ITEMNAME: clientEvent.itemName = ((XmlNode)node).InnerText; break;
                    // needs to transform if eventTypeName = VOC_APP
                    case N_ADDITIONALDATA1: clientEvent.additionalData1 = VOC_APP.PackFeedBackComment(((XmlNode)node).InnerText, false); break;
                    case N_ADDITIONALDATA2: clientEvent.additionalData2 = ((XmlNode)node).InnerText; break;
                    case N_EVENTTRACKINGCODE: clientEvent.eventTrackingCode = ((XmlNode)node).InnerText; break;
                    default:
                        Utils.Log.Debug(String.Format("Unknown node:{0}", ((XmlNode)node).Name));
                        break;
                }
            }
            return clientEvent;
        }

        /// <summary>
        /// Copies every non-null field into a DawsClient.Event. COSRI_APP, VOC_APP, TOOL_FEEDBACK
        /// and CUSTOMER_SUGGESTION all map to CUSTOMER_FEEDBACK, and other names go through a
        /// case-sensitive Enum.Parse that throws on an unknown name. An unparseable date also
        /// throws; Send turns any such exception into REQ_OR_ENV_ISSUE.
        /// </summary>
        public DawsClient.Event BuildDawsClientEvent()
        {
            Utils.Log.Debug(String.Format("LogEvent.BuildDawsClientEvent()"));
            DawsClient.Event dawsEvent = new DawsClient.Event();

            if (null != ApiKey)
            dawsEvent.ApiKey = ApiKey;
            if (null != SecretKey)
                dawsEvent.SecretKey = SecretKey;

            if (null != eventTypeName)
            {
                // case sensitive

                if (eventTypeName == DawsClient.EventType.COSRI_APP.ToString() ||
                    eventTypeName == DawsClient.EventType.VOC_APP.ToString() ||
                    eventTypeName == DawsClient.EventType.TOOL_FEEDBACK.ToString() ||
                    eventTypeName == DawsClient.EventType.CUSTOMER_SUGGESTION.ToString())
                {
                    dawsEvent.EventType = DawsClient.EventType.CUSTOMER_FEEDBACK;
                }
                else
                {
                    dawsEvent.EventType = (DawsClient.EventType)Enum.Parse(typeof(DawsClient.EventType), eventTypeName);
                }
            }

            /*
             * NULL is not allowed to be passed to the classes in DawsClient dll
             */

            if (null != eventDatetime)
                dawsEvent.EventDateTime = DateTime.Parse(eventDatetime, CultureInfo.InvariantCulture);
            if (null != appVersion)
                dawsEvent.AppVersion = appVersion;
            if (null != url)
                dawsEvent.Url = url;
            if (null != filename)
                dawsEvent.Filename = filename;
            if (null != fileVersion)
                dawsEvent.FileVersion = fileVersion;
            // fileSize must parse as Int64 and exitCode as Int32, for example "1048576" and "0";
            // other text throws.
            if (null != fileSize)
                dawsEvent.FileSize = Convert.ToInt64(fileSize);
            if (null != exitCode)
                dawsEvent.ExitCode = Convert.ToInt32(exitCode);
            if (null != itemName)
                dawsEvent.ItemName = itemName;
            if (null != additionalData1)
                 dawsEvent.AdditionalData1 = additionalData1;
            if (null != additionalData2)
                dawsEvent.AdditionalData2 = additionalData2;
            if (null != eventTrackingCode)
                dawsEvent.EventTrackingCode = eventTrackingCode;

            Utils.Log.Debug(String.Format("LogEvent.BuildDawsClientEvent() Ok EventType: {0}", dawsEvent.EventType));
            return dawsEvent;
        }
        #endregion

        #region public static

        public enum Status
        {
            Pass = 0,
            Fail = 1,
            Warning = 2,
            Cancel = 3,
            Repair = 4
        };

        /// <summary>
        /// These names become the first part of a track code through ToString.
        /// </summary>
        public enum Type
        {
            SOS_BOOT = 0,
            SOS_APP, SOS_EXIT, SOS_NETWORK, SOS_STATUS,
            MAINOS_APP, AGENT_SERVICE, SYS_INFO,
            UPDATER_MISSING_MANIFEST, DDRE_RESTORE,
            OS_REPAIR, DIAGNOSTICACTION, REPAIRACTION,
            POSTOSRI_EXIT, POSTOSRI_CIRRUS, POSTOSRI_PRISARIX, POSTOSRI_RESTORE, POSTOSRI_WU,
            OS_DOWNLOAD_INFO, COSRI_APP, PLUGIN
        };

        public enum BootMediaEnum
        {
            usbsos, cloudsos, localsos
        };

        public class AppEvent
        {
            public enum Type
            {
                RECOVERY_APP = 0,
                BACKUP_APP,
                AGENT_APP,
                OSREPAIR_COMPLETE
            }
        }
        /// <summary>
        /// Appended after every name=value pair, the last one included.
        /// </summary>
        public static string PARAM_DELIM = "$;;";

        private static string _name=null;
        private static string _version=null;
        /// <summary>
        /// Null assignments are ignored, so once set the invoker name and version cannot be
        /// cleared.
        /// </summary>
        public static string InVokerName
        {
            get { return _name; }
            set { if (null != value) _name = value; }
        }

        public static string InVokerVersion
        {
            get { return _version; }
            set { if (null != value) _version = value; }
        }

        public static string BootMedia
        {
            get;
            set;
        }
        public static string AppSession
        {
            get;
            set;
        }

        public static string BuildTrackCode(Type subevent, AssemblyName invoker)
        {
            if (null == _version || null == _name)
            {
                return String.Format(TRACKCODEFMT, subevent.ToString(), invoker.Name, invoker.Version);
            }
            return String.Format(TRACKCODEFMT, subevent.ToString(), _name, _version);
        }
        /// <summary>
        /// Same rule with a subtype: ("SOS", "BOOT") with X and 2 set gives "SOS.BOOT:X-2".
        /// </summary>
        public static string BuildTrackCode2(string type, string subtype, AssemblyName invoker)
        {
            if (null == _version || null == _name)
            {
                return String.Format(TRACKCODEFMT2, type, subtype, invoker.Name, invoker.Version);
            }
            return String.Format(TRACKCODEFMT2, type, subtype, _name, _version);
        }
        static private string BuildAdditionalData(string fmt, params object[] args)
        {
            return (string.Format(fmt, args));
        }

// this part builds additionaldata from nvc
        public static string BuildAdditionalData(NameValueCollection nvc, bool shouldExtendSOSBootSource = false, bool shouldExtendAppSession = false)
        {
            // Each non-blank pair becomes key=value$;;, so {Component=Disk, Status=Pass} gives
            // "Component=Disk$;;Status=Pass$;;". boot_media and appsession are added only when
            // their flag is true, the static value is non-empty and some pair was written. sender,
            // lower-cased, is added whenever the Telemetry singleton's SenderApp is not Invalid,
            // even for an empty collection.
            string AdditionalData = string.Empty;

                foreach (var key in nvc.Keys)
                {
                    if(!string.IsNullOrEmpty(nvc.Get(key as string)) && !string.IsNullOrWhiteSpace(nvc.Get(key as string)))
                        AdditionalData += BuildAdditionalData("{0}={1}{2}", key as string, nvc.Get(key as string), PARAM_DELIM);

                }
                if ((!string.IsNullOrEmpty(BootMedia) && !string.IsNullOrEmpty(AdditionalData)) && shouldExtendSOSBootSource)
                {
                    AdditionalData += BuildAdditionalData("{0}={1}{2}", Boot_Media, BootMedia, PARAM_DELIM);
                }

                if ((!string.IsNullOrEmpty(AppSession) && !string.IsNullOrEmpty(AdditionalData)) && shouldExtendAppSession)
                {
                    AdditionalData += BuildAdditionalData("{0}={1}{2}", App_Session, AppSession, PARAM_DELIM);
                }


            if (Telemetry.GetInstance().SenderApp != Telemetry.App.Invalid)
            {
                AdditionalData += BuildAdditionalData("{0}={1}{2}", SENDER, Telemetry.GetInstance().SenderApp.ToString().ToLower(), PARAM_DELIM);
            }

            return AdditionalData;
        }

        /// <summary>
        /// Splits the DiagsLog's ToString output into non-empty lines and each line on "=",
        /// dropping empty pieces and keeping the first two: "a=b=c" gives a=b, while "=x" or a line
        /// without "=" is skipped. A later duplicate name replaces the earlier value, and any
        /// exception returns the pairs read so far.
        /// </summary>
        public static NameValueCollection BuildDiagsLogData(DiagsLog dlog)
        {
            string[] lines = null;
            
            NameValueCollection nvc = new NameValueCollection();
            try
            {
                string logout = string.Empty;
                logout = dlog.ToString();

                lines = logout.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var kv in lines)
                {
                    var temps = kv.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (1 < temps.Count())
                        nvc.Set(temps[0], temps[1]);
                }
            }
            catch (Exception)
            {
            }
            return nvc;
        }

        #endregion

        #region LogEvent.Send() Override

        /// <summary>
        /// The twelve keys BuildXmlFromEvent writes, matching the cases BuildReqFromXmlNode reads
        /// back.
        /// </summary>
        protected List<string> needCachedNodes = new List<string>()
        {
            N_EVENTTYPENAME, N_EVENTDATETIME, N_APPVERSION, N_URL, N_FILENAME , N_FILEVERSION, N_FILESIZE, N_EXITCODE, N_ITEMNAME, N_ADDITIONALDATA1, N_ADDITIONALDATA2, N_EVENTTRACKINGCODE,
        };
        /// <summary>
        /// Each new event gets the config key pair, the current local time in an invariant format
        /// that BuildDawsClientEvent can parse, this assembly's version and the configured app
        /// name.
        /// </summary>
        public EvrivexEvent()
        {
            _ActionName = Protocol.ActionType.LogEvent;

            // End to End feature: ApiKey and SecKey can be specified in EvrivexEvent object for the first time, via Config Class.
            ApiKey = Singleton<ConfigManager>.Instance.ApiKey;
            SecretKey = Singleton<ConfigManager>.Instance.SecKey;

            eventDatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            itemName = Singleton<ConfigManager>.Instance.AppName;
        }

        /// <summary>
        /// True from DawsLogger.LogEvent maps to RESPONSE_RECEIVED and false to
        /// EXCEPTION_ON_BACKEND; any exception, including a conversion failure in
        /// BuildDawsClientEvent, is logged and maps to REQ_OR_ENV_ISSUE.
        /// </summary>
        public override LogEvent.Result Send()
        {
            Utils.Log.Debug(string.Format("LogEvent.Send()"));
            try
            {
              bool dawsLoggingSuccessful = DawsLogger.LogEvent(BuildDawsClientEvent());
                if (dawsLoggingSuccessful)
                    return LogEvent.Result.RESPONSE_RECEIVED;
            }
            catch (Exception e)
            {
                Utils.Log.Error(string.Format("Exception: {0}", e));
                return LogEvent.Result.REQ_OR_ENV_ISSUE;
            }
            
            return LogEvent.Result.EXCEPTION_ON_BACKEND;
        }

        #endregion
    }

}
