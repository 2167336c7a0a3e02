/*
 * Keeps telemetry events in two in-memory queues and persists them to an XML file: a main queue,
 * and a feedback queue for events whose additionalData1 carries the VOC_APP name. Init picks the
 * event file, merging the backup into it or falling back to the backup path, then creates the
 * queues and starts the post timer. Add filters and queues a new event under _mutex and then calls
 * Dump. Dump trims both queues to their configured caps and rewrites the file. Feedback events are
 * kept at the front of the main queue so they come first in the file, and Clear tears all of this
 * down and deletes the files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Timers;
using utilities;
using DawsClient;

namespace Excal.Telemetry
{
    /// <summary>
    /// 
    /// Event reporting library abstraction:
    /// 
    /// Introduction:
    /// A library to provide threaded local event data (XML file) event queue management ability.
    /// Event manageer maintains the event queue, sync the event queue with local xml file, and schedulc the event reporting: event collection to event report request packets, when report condition is met. Event reporting is a sinlge thread event transmit with backend.
    /// </summary>
    /// <remarks>
    /// Telemetry Event management module, singletonized, provides convenient interface to store event, 
    /// EventManager maintains a FIFO queue standing for in-memory events records, at init stage, in-file event is laoded into queue.
    /// Procedure: Init->EventAdd(event)...EventAdd(event)->EventReport()
    /// </remarks>
    /// <example>
    /// To use, Init() is needed
    /// <code>
    /// EventManager.EventAdd(event);
    /// EventManager.EventReport(true);
    /// </code>
    /// </example>
    /// <see cref="EvrivexEvent"/>
    public class EventManager : EventManagerBase
    {
        /// <summary>
        /// Static count of accepted feedback events, shared by every instance; nothing here
        /// decrements it, so once it passes FeedbackMaxEventCount every later feedback event from
        /// Add stays out of the main queue.
        /// </summary>
        private static int FeedBackEventNumber = 0;

        /// <summary>
        /// Copies the caps and post interval from the configuration singleton, so that config must
        /// be ready before construction; the instance does nothing useful until Init.
        /// </summary>
        public EventManager()
        {
            MaxEventCount = Singleton<ConfigManager>.Instance.MaxEventNr;
            FeedbackMaxEventCount = Singleton<ConfigManager>.Instance.FDMaxEventNr;
            PostInterval = Singleton<ConfigManager>.Instance.PostInterval;
            MaxEventPost = Singleton<ConfigManager>.Instance.MaxEventPost;
            Running = false;
            Initialized = false;

        }

        /// <summary>
        /// Initializes the event paths, merges the backup event file and starts the post timer
        /// </summary>
        /// <param name="eventpath"></param>
        /// <param name="eventBackupPath"></param>
        /// <param name="last_event_path"></param>
        public void Init(string eventpath = null, string eventBackupPath = null, string last_event_path = null)
        {
            Utils.Log.Info(String.Format("EventManager.Init(): Initialized={0}", Initialized));

            // The paths are assigned before the re-init guard, so a repeated Init call still
            // repoints EventPath and EventPathBackup but rebuilds neither queues nor timer.
            EventPath = eventpath;
            EventPathBackup = eventBackupPath;

            // Avoid re-initlaized
            if (Initialized)
                return;

            // When the primary directory exists, the backup file's events are merged into the
            // primary file, capped at MaxEventNr; otherwise the backup path becomes the event
            // file, and if both arguments are blank EventPath stays null and no directory is
            // created.
            if (!string.IsNullOrWhiteSpace(eventpath) && Directory.Exists(Path.GetDirectoryName(EventPath)))
            {
                XMLHelper.MergeEventFile(eventBackupPath, EventPath, Singleton<ConfigManager>.Instance.MaxEventNr);
            }
            else
            {
                EventPath = eventBackupPath;
            }

            // event compare
            lastStautsCompare = new LastStatus(last_event_path);

            Utils.Log.Info(String.Format("EventManager.Init(): EventPath={0} last_event_path={1}", EventPath, last_event_path));
            if (!string.IsNullOrWhiteSpace(EventPath))
                Directory.CreateDirectory(Path.GetDirectoryName(EventPath));
            // Until these queues exist, Add and EventAdd silently ignore events because both check
            // _events for null.
            _events = new EventQueue();
            _feedbackevents = new EventQueue();
            InitTimer(PostInterval);
            #region OnSystemChanged

            /*Avoid event read & write conflict */

            OSUtilities.RegisterSystemChangedEvent(new SystemChangedEventHandler(OnSysChangedEvent));

            #endregion
            // Set last, so Dump stays a no-op until every field above is ready.
            Running = true;
            Initialized = true;
        }

        /// <summary>
        /// Tears state down under _mutex: afterwards Add and EventAdd drop events because the
        /// queues are null, and Dump saves nothing. Initialized is left true, so a later Init only
        /// updates the paths and returns. Any exception, such as a file that cannot be deleted, is
        /// logged and swallowed.
        /// </summary>
        public void Clear(string eventpath = null, string eventBackupPath = null)
        {
            Utils.Log.Info(String.Format("EventManager.Clear(): ", Initialized));

            try
            {
                lock (_mutex)
                {
                    EventPath = null;
                    EventPathBackup = null;
                    _events = null;
                    _feedbackevents = null;
                    if (_post_timer != null)
                        _post_timer.Dispose();

                    if (!string.IsNullOrWhiteSpace(eventpath) && File.Exists(eventpath))
                    {
                        File.Delete(eventpath);
                    }

                    if (!string.IsNullOrWhiteSpace(eventBackupPath) && File.Exists(eventBackupPath))
                    {
                        File.Delete(eventBackupPath);
                    }
                    Running = false;
                }
            }
            catch (Exception e)
            {
                Utils.Log.Error("Reset event manger exception:" + e);
            }
        }

        /// <summary>
        /// Returns the base class's static counter, which is shared by all instances.
        /// </summary>
        public int getSendTimes()
        {
            return EventManagerBase.OntimeEventCount;
        }

        /// <summary>
        /// Queues an event without the validity check, status de-duplication, feedback cap or Dump
        /// that Add performs. Feedback events go only to the feedback queue and raise
        /// FeedBackEventNumber; other events go to the tail of the main queue unless
        /// IsDeprecateEvent rejects them.
        /// </summary>
        public override void EventAdd(LogEvent lv)
        {
            lock (_mutex)
            {
                if (_events == null || lv == null)
                    return;
                EvrivexEvent clientEvent = lv as EvrivexEvent;
                var flag = FeedbackEventCheck(clientEvent);
                if (flag) // if VOC check
                {// add it to front for later process
                    Utils.Log.Debug("Telemetry add feedback queue from feedback.xml");
                    // feedback event has but with higher priority then older nomoarl event
 
                    _feedbackevents.Add(clientEvent);
                    FeedBackEventNumber++;
                }
                else
                {
                    if(!IsDeprecateEvent(clientEvent))
                    {
                    _events.Add(clientEvent);
                    }
                }
            }
        }

        /// <summary>
        /// An SOS_STATUS event counts as deprecated when additionalData1 lacks either the substring
        /// "Component" or "SosStatus"; for example, "Component=Disk$;;" alone is rejected. Events
        /// of any other type are never deprecated.
        /// </summary>
        protected bool IsDeprecateEvent(EvrivexEvent ev)
        {
            bool deprecatedEvent = false;
            if (ev.eventTypeName == DawsClient.EventType.SOS_STATUS.ToString())
            {
                if (!ev.additionalData1.Contains("Component") || !ev.additionalData1.Contains("SosStatus"))
                {
                    deprecatedEvent = true;
                }
            }
            return deprecatedEvent;
        }

        /// <summary>
        /// Main entry for new events. An Invalid name or category is logged and the event dropped.
        /// Status events need at least one key parameter and are dropped when the LastStatus built
        /// in Init reports the same values as before, while every other category is added. Each
        /// accepted event ends with Dump(Added).
        /// </summary>
        public override void Add(LogEvent lv)
        {
            lock (_mutex)
            {
                if (_events == null || lv == null)
                {
                    Utils.Log.Debug("events or ev  is null");
                    return;
                }
                // for status events, do not add if last one is like before
                bool needAdd = false;
                // do check early in all thread as well
                if (lv.Event_Category == LogEvent.EventCategory.Invalid || lv.Event_Name == LogEvent.EventName.Invalid)
                {
                    Utils.Log.Fatal("Event Name or Category can not be invalid");
                }
                else if (lv.Event_Category == LogEvent.EventCategory.Status)
                {
                    // compare with last one
                    if (lv.KeyParameters == null || lv.KeyParameters.Count < 1)
                    {
                        Utils.Log.Fatal("Event KeyParameters is invalid skip compare, not add");
                    }
                    else if (lastStautsCompare.IsSameAsLastStatus(lv.Event_Name.ToString(), lv.KeyParameters))
                    {
                        Utils.Log.Debug(String.Format("Event status {0} duplicated not add", lv.Event_Name.ToString()));
                    }
                    else
                    {
                        needAdd = true;
                    }
                }
                else
                {
                    needAdd = true;
                }

                if (needAdd)
                {
                    Utils.Log.Debug(String.Format("Event Action {0} add", lv.Event_Name.ToString()));
                    EvrivexEvent clientEvent = lv as EvrivexEvent;
                    var flag = FeedbackEventCheck(clientEvent);
                    if (flag) // if VOC check
                    {// add it to front for later process
                        Utils.Log.Debug("Telemetry add feedback queue new feedback");
                        // Past the cap, the event is kept only in the feedback queue and the
                        // counter stops growing; Dump later appends such entries to its snapshot.
                        if (FeedBackEventNumber > FeedbackMaxEventCount)
                        {
                            Utils.Log.Debug("Telemetry feedback is max and add to feedback queue");
                            _feedbackevents.Add(clientEvent);
                        }
                        else
                        {
                            // The index is the feedback count read before the new event joins that
                            // queue: with two feedback events queued it goes to index 2, keeping
                            // feedback ahead of ordinary events, which are appended at the tail.
                            _events.Insert(_feedbackevents.Count, lv);
                            _feedbackevents.Add(clientEvent);
                            FeedBackEventNumber++;
                        }
                    }
                    else
                    {
                        _events.Add(lv);
                    }
                    // EventNumber mirrors the main queue length, feedback entries inserted there
                    // included.
                    EventNumber = _events.Count;

                    Dump(DumpTypeEnum.Added);
                }
            }
        }

        /// <summary>
        /// Build LogEvent from a xml node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override LogEvent buildEvent(XmlNode node)
        {
            // Parsing leaves the keys from the constructor; reassigning them from config here
            // updates them for every event, since EvrivexEvent stores them statically.
            EvrivexEvent evt = EvrivexEvent.BuildReqFromXmlNode(node);
            //Set global ApiKey & SecKey to event instance
            evt.ApiKey = Singleton<ConfigManager>.Instance.ApiKey;
            evt.SecretKey = Singleton<ConfigManager>.Instance.SecKey;

            return evt;
        }

        /// <summary>
        /// set to setver alternatives before sending Events
        /// </summary>
        public override void SetServerType()
        {
            // treat release build as PRODUCT
            bool isTestingByProduct = ExcalDebugSwitcher.GetDawsBackendType();
            // Only a release build without the debug switcher's testing flag uses the production
            // backend; the staging flag is cleared and logged only on a switch away from staging,
            // so repeated calls log once.
            if (Utils.IsReleaseBuild() && !isTestingByProduct)
            {
                DawsLogger.UseTestBackend = false;
                if (_isStagingServer)
                {
                    _isStagingServer = false;
                    Utils.Log.Info("telemetry send to product daws");
                }
            }
            else
            {
                // Any non-release build, or a release build with the testing flag, goes to the
                // test backend.
                _isStagingServer = true;
                DawsLogger.UseTestBackend = true;
            }
        }

        protected override void SetOverFlowEvent()
        {

            // Sends the overflow notice at once instead of queueing it. No response, or a backend
            // error, puts it at the front of the main queue for a later attempt. A received
            // response or a request/environment problem only logs, so that notice is not retried;
            // any other result is ignored.
            EventNotfication overflow = new EventNotfication(EventNotfication.Content.MAIN_OS_TELEMETRY_OVERFLOW);
            LogEvent.Result result = overflow.Send();
            if (result == LogEvent.Result.RESPONSE_NOT_RECEIVED ||
                result == LogEvent.Result.EXCEPTION_ON_BACKEND)
            {
                Utils.Log.Info(string.Format("Event sent overflow Error:{0}", result));
                _events.Insert(0, overflow);
                return;
            }
            else if (result == LogEvent.Result.RESPONSE_RECEIVED ||
                result == LogEvent.Result.REQ_OR_ENV_ISSUE)
            {
                Utils.Log.Info(string.Format("Event sent overflow ok:{0}", result));

            }
        }

        /// <summary>
        /// Feedback is decided by additionalData1 containing the VOC_APP event name as a substring,
        /// whatever eventTypeName says.
        /// </summary>
        protected bool FeedbackEventCheck(EvrivexEvent ev)
        {
            bool FeedbackEvent = false;
            if (ev.additionalData1.Contains(LogEvent.EventName.VOC_APP.ToString()))
                FeedbackEvent = true;

            return FeedbackEvent;
        }

        /// <summary>
        /// Only feedback events are removed here, and only from the feedback queue; this method
        /// leaves the main queue unchanged.
        /// </summary>
        protected override void RemoveEvent(LogEvent lv)
        {
            EvrivexEvent clientEvent = lv as EvrivexEvent;
            bool FeedbackEvent = false;

            FeedbackEvent = FeedbackEventCheck(clientEvent);
            if (FeedbackEvent)
            {
                _feedbackevents.Remove(clientEvent);
            }
        }

        /// <summary>
        /// For FeedBack Event Need to be at the begining of the queue
        /// </summary>
        protected override void MergeFeedback()
        {
            // Inserts feedback events at indexes 0, 1, 2 and so on, keeping their order: feedback
            // [F1,F2] with main [A,B] gives [F1,F2,A,B].
            int count=0;
            foreach (LogEvent  fevent in _feedbackevents)
            {
                _events.Insert(count, fevent);
                count++;
            }
        }

        /// <summary>
        /// Uses the primary path if its directory exists, otherwise creates and uses the backup
        /// directory; if that fails, or the queues were cleared, nothing is saved. Added and Posted
        /// dumps are skipped until Loaded, so a file not yet read back is not overwritten by a
        /// partial queue.
        /// </summary>
        public override void Dump(DumpTypeEnum dumpTypeEnum = DumpTypeEnum.Default)
        {
            string dpath = null;

            if (!Initialized)
            {
                Utils.Log.Info("EventManager not initialized");
                return;
            }

            if (_events == null)
            {
                Utils.Log.Info("EventManager Event null");
            }
            else
            {
                if (Directory.Exists(Path.GetDirectoryName(EventPath)))
                {
                    dpath = EventPath;
                }
                else
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(EventPathBackup));
                        dpath = EventPathBackup;
                    }
                    catch (Exception e)
                    {
                        Utils.Log.Error(String.Format("EventManager create backup path EXCEPTION: {0}",
                            e));
                    }
                }
            }

            if (dpath == null)
            {
                Utils.Log.Error(string.Format("EventManager save path is null"));
            }
            else
            {
                try
                {
                    #region Avoidance of "partially loaded, then overwrite" issue

                    /*
                     * To avoid the issue, firstly after created EventManager instance in LogicController, the loading process is put into another thread,
                     * to not block the initialization.
                     */
                    if (DumpTypeEnum.Added == dumpTypeEnum || DumpTypeEnum.Posted == dumpTypeEnum)
                    {
                        if (!Loaded)
                        {
                            Utils.Log.Warning(String.Format("EventManager.Dump():Local data is still wait to load and exit dump for{0}",
                            dumpTypeEnum.ToString()));
                            return;
                        }
                    }
                    #endregion

                    Utils.Log.Info(String.Format("EventManager.Dump():Save Path={0}, add event count {1}",
                        dpath, _events.Count));
                    int eventCount =0;

                    /*To resovle "IOException which makes all data lost"*/
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, loading the file fetches no external DTDs or entities.
                    doc.XmlResolver = null;

                    // A fresh document with a Telemetry root is built once data is Loaded, when no
                    // file exists, or when the existing file fails isValid. Only a Default or
                    // Dispose dump before loading finishes reads the valid file and appends to it,
                    // so events still on disk are kept.
                    if (!(!Loaded && File.Exists(dpath)) ||
                        File.Exists(dpath) && !isValid())
                    {
                        Utils.Log.Info(String.Format("EventManager.Dump():create new event, loaded {0}",Loaded));
                        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                        doc.AppendChild(doc.CreateElement("Telemetry"));
                    }
                    else
                    {
                        doc.Load(dpath);
                        // LastChild is the Telemetry root because the declaration comes first; its
                        // child count seeds the logged total.
                        eventCount = doc.LastChild.ChildNodes.Count;
                        Utils.Log.Info(String.Format("EventManager.Dump(): add to event, existing count {0}", eventCount));
                    }

                    #region Make Copy of the Events, EventManager Data Thread is Blocked Only When Doing Copy
                    // need to remove the events from local list when update file, need snape shoot of current events
                    EventQueue tempevents = null;
                    // Drops the oldest feedback events, from the feedback queue head and from the
                    // main queue, until at most FeedbackMaxEventCount remain.
                    while (_feedbackevents.Count > FeedbackMaxEventCount)
                    {
                        LogEvent evt = _feedbackevents.Head();
                        _events.Remove(evt);
                        _feedbackevents.RemoveAt(0);
                    }

                // Removes the event just after the feedback block, which is the oldest ordinary
                // one: with MaxEventCount 3 and main [F,A,B,C] holding one feedback event, A goes,
                // leaving [F,B,C].
                while (_events.Count > MaxEventCount)
                {
                    _events.RemoveAt(_feedbackevents.Count);
                }
                // The snapshot copies the main queue, then appends feedback events not already in
                // it, such as those kept only in the feedback queue after the cap was reached.
                tempevents = new EventQueue();
                foreach (LogEvent ev in _events)
                {
                    tempevents.Add(ev);
                }

                    foreach (LogEvent ev in _feedbackevents)
                {
                    if (tempevents.IndexOf(ev) > -1)
                    {
                        Utils.Log.Debug("Telemetry add feedback queue from feedback.xml");
                    }
                    else
                    {
                        tempevents.Add(ev);
                        Utils.Log.Debug("Telemetry add to Telemety from feedback queue ");
                    }
                }

                    #endregion

                    #region Event Specific Operation Related
                    foreach (LogEvent ev in tempevents)
                {
                    // Each event appends its own Event element under the root.
                    ev.BuildXmlFromEvent(ref doc);
                        eventCount++;
                }

                    Utils.Log.Info(String.Format("EventManager.Dump(): event all count {0}",eventCount));
                    // Saving under the shared EventCacheMutex singleton keeps two saves that take
                    // this lock from running at once.
                    lock (Singleton<EventCacheMutex>.Instance)
                    {
                        doc.Save(dpath);
                    }


                    #endregion
                }
                catch (Exception e)
                {
                    // Load, build and save errors are logged and not rethrown; the trimming above
                    // has already changed the queues.
                    Utils.Log.Error(String.Format("EventManager.Dump(): EXCEPTION: {0}",e));
                }
            }

        }

        /// <summary>
        /// Stops the timer and writes a Dispose dump, which the Loaded gate does not block; it runs
        /// on the finalizer thread without taking _mutex.
        /// </summary>
        ~EventManager()
        {
            Utils.Log.Info(String.Format("EventManager dispose dump"));
            Running = false;
            if (_post_timer != null)
                _post_timer.Dispose();
            
            Dump(DumpTypeEnum.Dispose);
        }
    }

}
