/*
 * Keeps the pending telemetry events in an in-memory queue guarded by _mutex and drives their
 * delivery with a timer. Load reads events persisted as XML at EventPath once per instance, and
 * batchSend queues events from another XML file. Add validates each event, drops status events
 * that repeat the last known status, and dumps after queuing. When the timer fires, SendAll posts
 * events from the head of the queue until a limit, a failure or an empty queue stops it, then
 * persists changes and either restarts the timer or clears Running. Derived classes supply
 * buildEvent, Dump, RemoveEvent, MergeFeedback, SetServerType and SetOverFlowEvent; their bodies
 * here do nothing. InitTimer must run before StartTimer, and Running must be true for SendAll to
 * post anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using utilities;
using System.Timers;
using System.Threading;
using System.Runtime;

namespace Excal.Telemetry
{
    public class EventManagerBase
    {
        #region PROPERTY

        /// <summary>
        /// Passed to Dump to say why state is being saved: Added from Add, Posted from SendAll when
        /// the queue size changed, ShutDown on a system change, and SendException when a send pass
        /// throws.
        /// </summary>
        public enum DumpTypeEnum
        {
            Default,
            Added,
            Posted,
            Dispose,
            ShutDown,
            SendException,
        }

        /// <summary>
        /// Only the setter takes _mutex; reads are unsynchronized.
        /// </summary>
        protected bool Initialized
        {
            get
            {
                return _initialized;
            }

            set
            {
                lock (_mutex)
                {
                    _initialized = value;
                }
            }
        }

        protected string EventPath
        {
            get
            {
                return _event_path;
            }
            set
            {
                _event_path = value;
            }
        }
        /// *=== loaded To ensure load only one time and overload the updated events when each time app startup
        ///         =====*
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
            }
        }
        protected int MaxEventCount
        {
            get
            {
                return _max_event_nr;
            }
            set
            {
                lock (_mutex)
                {
                    _max_event_nr = value;
                }
            }
        }
        protected int FeedbackMaxEventCount
        {
            get
            {
                return _feedback_max_event_nr;
            }
            set
            {
                lock (_mutex)
                {
                    _feedback_max_event_nr = value;
                }
            }
        }

        /// <summary>
        /// Assigned in seconds but stored and returned in milliseconds: assigning 5 makes the
        /// getter return 5000, the value suited to Timer.Interval.
        /// </summary>
        public int PostInterval
        {
            get
            {
                return _post_interval;
            }
            set
            {
                lock (_mutex)
                {
                    _post_interval = value * 1000;
                }
            }
        }

        public int MaxEventPost
        {
            get
            {
                return _max_event_post;
            }
            set
            {
                lock (_mutex)
                {
                    _max_event_post = value;
                }
            }
        }

        public bool Running
        {
            get
            {
                return _running;
            }
            set
            {
                lock (_mutex)
                {
                    _running = value;
                }
            }
        }

        #endregion

        #region INTERANL
        /// <summary>
        /// 10 × 1024 × 1024 bytes. Load deletes an event file larger than this instead of parsing
        /// it.
        /// </summary>
        protected const int Max_Event_File_Size = 10485760;//10m

        /// <summary>
        /// Guards the queue, the counters and the status baseline; setters and the add, remove and
        /// count-sync steps all lock on it.
        /// </summary>
        protected object _mutex = new object();
        protected object _mutexSend = new object();
        private string _event_path = String.Empty;
        private bool _initialized = false;
        private bool _loaded = false; //To ensure load only one time and overload the updated events when each time app startup
        private int _max_event_nr;
        private int _feedback_max_event_nr;
        private int _post_interval;
        private int _max_event_post;
        private bool _running = false;
        protected System.Timers.Timer _post_timer = new System.Timers.Timer();
        /// <summary>
        /// Counts sends over the whole life of the instance, since the shown code never resets it.
        /// After MaxEventPost sends (for example 50), later SendAll passes skip the loop and clear
        /// Running.
        /// </summary>
        private int EventsentNumber = 0;
        /// <summary>
        /// The queue size last persisted or observed. SendAll compares it with the current count to
        /// decide whether to call Dump(Posted).
        /// </summary>
        protected int EventNumber = 0;
        /// <summary>
        /// When true, a send pass that leaves the queue empty clears Running instead of
        /// rescheduling the timer.
        /// </summary>
        public bool SendOnce = true;
        protected string _batchFile = null;
        protected bool _isStagingServer = true;//default -> staging server
        #endregion

        protected string EventPathBackup = String.Empty;
        /// <summary>
        /// Files of 128 bytes or fewer are treated as holding no events by both isValid and Load.
        /// </summary>
        protected int _min_log_len = 128;
        /// <summary>
        /// Static, so it counts SendAll passes that got past the timer check across all instances.
        /// </summary>
        protected static int OntimeEventCount = 0;
        protected LastStatus lastStautsCompare;
        /// <summary>
        /// The queue is never created in this class; until it is set, Load, EventAdd, Add and
        /// SendAll return without doing anything.
        /// </summary>
        protected EventQueue _events = null;
        protected EventQueue _feedbackevents = null;

        protected EventManagerBase()
        {
            Loaded = false;
            Running = false;
            Initialized = false;
        }

        public virtual void Init(string baseFolderInSOS = null, string last_event_path = null)
        {
        }

        /// <summary>
        /// Safe to call repeatedly; it only logs when the timer is already stopped.
        /// </summary>
        public virtual void StopTimer()
        {
            if (!_post_timer.Enabled)
            {
                Utils.Log.Debug(string.Format("_post_timer status is stop"));
                return;
            }
            Utils.Log.Debug(string.Format("_post_timer set to stop"));
            _post_timer.Stop();
        }

        /// <summary>
        /// No effect and only a log line when the timer is already running; it does nothing useful
        /// until InitTimer has set the interval and handler.
        /// </summary>
        public virtual void StartTimer()
        {
            if (_post_timer.Enabled)
            {
                Utils.Log.Debug(string.Format("_post_timer status is start"));
                return;
            }
            Utils.Log.Debug(string.Format("_post_timer start"));
            _post_timer.Start();
        }

        /// <summary>
        /// Expects milliseconds (see PostInterval). Each call subscribes OnTimedEvent again, so
        /// calling it twice would make every tick run SendAll twice. The timer is left disabled
        /// until StartTimer.
        /// </summary>
        protected void InitTimer(int TimeInterval)
        {
            _post_timer.Interval = TimeInterval;

            Utils.Log.Info(string.Format("Manager.InitTimer() : interval={0} seconds", _post_timer.Interval));
            _post_timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            _post_timer.AutoReset = true;
            _post_timer.Enabled = false;
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs ea)
        {
            SendAll();
        }

        /// <summary>
        /// Returns false when the file is 128 bytes or smaller or its first line is blank. An
        /// exception, such as a missing file making FileInfo.Length throw, is logged and the method
        /// still returns true.
        /// </summary>
        protected bool isValid()
        {
            try
            {
                if (_min_log_len >= new FileInfo(EventPath).Length)
                {
                    return false;
                }
                using (var reader = new StreamReader(EventPath))
                {
                    string content = reader.ReadLine();
                    if (string.IsNullOrEmpty(content) || string.IsNullOrWhiteSpace(content))
                        return false;
                }
            }
            catch (Exception e)
            {
                Utils.Log.Error(string.Format("Exception on checking validity:{0}", e.Message));
            }
            return true;
        }

        /// <summary>
        /// Only queues events; sending is left to SendAll. Events go through EventAdd, so they are
        /// neither validated, checked for duplicate status, nor dumped.
        /// </summary>
        public virtual void batchSend(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external resources referenced by the file are not fetched
                // while it is parsed.
                xmldoc.XmlResolver = null;
                xmldoc.Load(file);
                // Takes the children of the document's last top-level node (normally the root
                // element). If LastChild is null, the resulting NullReferenceException is caught
                // and logged below.
                XmlNodeList nodelist = xmldoc.LastChild.ChildNodes;
                if (null == nodelist)
                    return;
                foreach (XmlNode node in nodelist)
                {
                    EventAdd(buildEvent(node));
                }
                _batchFile = file;
                lock (_mutex)
                {
                    // Syncs the count so the next SendAll treats the batch as already persisted
                    // and does not dump just because of it.
                    EventNumber = _events.Count;
                }
            }
            catch (Exception e)
            {
                Utils.Log.Error(String.Format("Exception raises up: {0}", e));
            }
        }

        public virtual void Dump()
        {
        }

        public virtual void Dump(DumpTypeEnum dumpType = DumpTypeEnum.Default)
        {
        }


        /// <summary>
        /// Runs at most once per instance. Every exit after the queue check, including a small
        /// file, an oversize file that gets deleted, a parse error or an exception, sets Loaded so
        /// the file is not read again. A missing file is logged at error level but is not treated
        /// as a failure.
        /// </summary>
        public virtual void Load()
        {
            Utils.Log.Info(String.Format("EventManager.Load():Loaded={0}", Loaded));
            if (_events == null || Loaded) //Loading is only for once.
            {
                Utils.Log.Info(String.Format("EventManager.Load() event ==null"));
                return;
            }
            if (!File.Exists(EventPath))
            {
                Loaded = true;
                Utils.Log.Error(String.Format("EventManager.Load() event not exist load={0}", Loaded));
                return;
            }

            FileInfo fileinfo = new FileInfo(EventPath);
            long lLen = fileinfo.Length;

            if (_min_log_len >= lLen)
            {
                Loaded = true;
                Utils.Log.Error(String.Format("EventManager.Load() file size is small than min log length,filesize={0},load={1}", lLen, Loaded));
                return;
            }
            if (Max_Event_File_Size < lLen)
            {
                fileinfo.Delete();
                Loaded = true;
                Utils.Log.Error(String.Format("EventManager.Load() file size is larger than max log length,filesize={0},load={1}", lLen, Loaded));
                return;
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(EventPath);
                XmlNodeList nodelist = xmldoc.LastChild.ChildNodes;

                if (null == nodelist)
                {
                    Loaded = true;
                    Utils.Log.Info(String.Format("EventManager.Load() event error content load={0}", Loaded));
                    return;
                }

                int load_count = 0;
                foreach (XmlNode node in nodelist)
                {
                    EventAdd(buildEvent(node));
                    ++load_count;
                    // Stops after adding 2 × MaxEventCount + 1 nodes; with MaxEventCount 5000 the
                    // loop breaks once load_count reaches 10001. Nodes for which buildEvent
                    // returns null still count toward this limit even though EventAdd discards
                    // them.
                    if ((2 * MaxEventCount) < load_count)
                    {
                        Utils.Log.Info(String.Format("EventManager.Load(): Local file event count over flow, preload count {0}, loaded count {1}", nodelist.Count, load_count));
                        break;
                    }
                }

                // Releases the parsed document and forces a collection before merging feedback,
                // because the file can be up to 10 MB.
                xmldoc.RemoveAll();
                xmldoc = null;
                nodelist = null;
                GC.Collect();
                MergeFeedback();

                lock (_mutex)
                {
                    // Counting after MergeFeedback means merged events are also treated as already
                    // persisted.
                    EventNumber = _events.Count;
                }
                Loaded = true;
                Utils.Log.Info(String.Format("EventManager.Load()  Success:Loaded={0}", Loaded));
            }
            catch (Exception e)
            {
                Utils.Log.Error(String.Format("EventManager.Dump(): EXCEPTION: {0}", e));
                Loaded = true;
            }
        }

        public virtual LogEvent buildEvent(XmlNode node)
        {
            return null;
        }

        /// <summary>
        /// Queues without validation or Dump. Load and batchSend use it for events that came from a
        /// file.
        /// </summary>
        public virtual void EventAdd(LogEvent ev)
        {
            if (null == _events || null == ev)
                return;
            lock (_mutex)
            {
                _events.Add(ev);
            }
        }

        /// <summary>
        /// lastStautsCompare is not assigned in this class; it must be set before this method or a
        /// Status event reaches Add, or a NullReferenceException follows.
        /// </summary>
        public virtual void appendLastStatus(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            lock (_mutex)
            {
                lastStautsCompare.load(file);
            }
        }
        public virtual void SetServerType()
        {
        }
        //virtual event add
        public virtual void Add(LogEvent ev)
        {
            Utils.Log.Debug(" virtual Add");
            if (null == _events || null == ev)
            {
                Utils.Log.Debug("events or ev  is null");
                return;
            }

            lock (_mutex)
            {
                bool final_res = false;
                if (ev.Event_Category == LogEvent.EventCategory.Invalid || ev.Event_Name == LogEvent.EventName.Invalid)
                {
                    Utils.Log.Fatal("Event Name or Category can not be invalid");
                }
                else if (ev.Event_Category == LogEvent.EventCategory.Status)
                {
                    if (ev.KeyParameters == null || ev.KeyParameters.Count < 1)
                    {
                        Utils.Log.Fatal("Event KeyParameters is invalid skip compare, not add");
                    }
                    else if (lastStautsCompare.IsSameAsLastStatus(ev.Event_Name.ToString(), ev.KeyParameters))
                    {
                        Utils.Log.Debug(String.Format("Event status {0} duplicated not add", ev.Event_Name.ToString()));
                    }
                    else
                    {
                        final_res = true;
                    }
                }
                else
                {
                    final_res = true;
                }

                if (final_res)
                {
                    Utils.Log.Debug(String.Format("Event Action {0} add", (ev.Event_Name).ToString()));
                    _events.Add(ev);
                    EventNumber = _events.Count;
                    Dump(DumpTypeEnum.Added);
                }
            }
        }

        public virtual void SendAll()
        {
            if (null == _events)
                return;
            // A tick after the timer has been stopped ends the pass. Stopping it next keeps a new
            // Elapsed tick from starting while this pass sleeps between sends.
            if (!(_post_timer.Enabled))
            {
                Utils.Log.Info(String.Format("EventManager.SendAll() _post_timer is Stop end this send "));
                return;
            }
            _post_timer.Stop();
            try
            {
                LogEvent ev = null;
                SetServerType();
                ++OntimeEventCount;
                // Conditions are checked on every iteration: a lost connection, a cleared Running,
                // an empty queue or an exhausted lifetime send budget ends the loop.
                while (SystemInfo.hasConnection() && Running && 0 < _events.Count && EventsentNumber < MaxEventPost)
                {
                    ++EventsentNumber;
                    Utils.Log.Debug("telemetry send number:" + EventsentNumber);
                    ev = _events.Head();
                    LogEvent.Result ret = ev.Send();

                    // On these results the event stays at the head and the pass ends, so it is
                    // retried first on the next tick.
                    if (LogEvent.Result.RESPONSE_NOT_RECEIVED == ret || LogEvent.Result.EXCEPTION_ON_BACKEND == ret)
                    {
                        Utils.Log.Info(String.Format("Event sent Error:{0}", ret));
                        break;
                    }
                    // The enum's zero value and REQ_OR_ENV_ISSUE both remove the event. The
                    // RemoveEvent hook sees the head before it is dropped. Any other result leaves
                    // the event at the head, and the next iteration sends it again while still
                    // using up the budget.
                    if ((LogEvent.Result)0 == ret || LogEvent.Result.REQ_OR_ENV_ISSUE == ret)
                    {
                        Utils.Log.Info(String.Format("Event sent ok:{0}", ret));
                        lock (_mutex)
                        {
                            RemoveEvent(_events.Head());
                            _events.RemoveHead();
                        }
                    }
                    if (Running)
                    {
                        // Sending pauses one second between events, so a pass of 50 sends takes at
                        // least 50 seconds.
                        Thread.Sleep(1000);
                    }
                }
                bool bEventChgNumber = false;
                lock (_mutex)
                {
                    if (EventNumber != _events.Count)
                    {
                        bEventChgNumber = true;
                        Utils.Log.Info(String.Format("Event number change from: {0} to {1}", EventNumber, _events.Count));
                        EventNumber = _events.Count;
                    }
                }

                if (bEventChgNumber)
                {
                    Dump(DumpTypeEnum.Posted);
                }

                // The timer is restarted only in the last branch. For example, with MaxEventPost
                // 50 and 60 queued events that all succeed, 50 are sent, 10 remain, Running is
                // cleared and SetOverFlowEvent runs. If Running was already false, the timer stays
                // stopped.
                if (Running)
                {
                    if (0 == _events.Count && SendOnce)
                    {
                        Utils.Log.Info(string.Format("Event Count is 0"));
                        Utils.Log.Debug("no event running set to false ");
                        Running = false;
                    }
                    else if (!(EventsentNumber < MaxEventPost))
                    {
                       Utils.Log.Info(String.Format("Event number sent: {0}  Max: {1}, stop ", EventsentNumber, MaxEventPost));
                        Running = false;
                        SetOverFlowEvent();
                    }
                    else
                    {
                        _post_timer.Start();
                    }
                }


            }
            catch (Exception e)
            {
                // After an exception the timer is not restarted, so sending stays paused until
                // StartTimer is called again.
                Dump(DumpTypeEnum.SendException);
                Utils.Log.Error(String.Format("EventManager.SendAll(): {0}", e));
            }
        }

        protected virtual void SetOverFlowEvent()
        {

        }

        protected virtual void RemoveEvent(LogEvent le)
        {
            return;
        }

        protected virtual void MergeFeedback()
        {
        }

        /// <summary>
        /// EventPath is switched before the copy, so after a failed copy it names the new location
        /// while the old file is left in place. The copy overwrites an existing file at the target.
        /// A missing source or an unusable directory throws inside the try, and the error is
        /// logged.
        /// </summary>
        public void EventPathMove(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;
            try
            {

                Utils.Log.Debug("EventPathChange to " + path);
                lock (_mutex)
                {
                    string oldpath = EventPath;
                    EventPath = path;

                    string newpath_dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(newpath_dir))
                    {
                        Directory.CreateDirectory(newpath_dir);
                    }
                    File.Copy(oldpath, path, true);
                    File.Delete(oldpath);
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Error("EventPathChange() error: " + ex);
            }

        }

        /// <summary>
        /// Stops further sends, persists the queue with the ShutDown reason, and unsubscribes
        /// itself so later system changes do not call it again.
        /// </summary>
        protected void OnSysChangedEvent(SystemChangedEventArgs e)
        {
            Running = false;
            Dump(DumpTypeEnum.ShutDown);
            OSUtilities.UnRegisterSystemChangedEvent(OnSysChangedEvent);
        }
    }
    //=== for batch file
    public class EventCacheMutex : Singleton<EventCacheMutex>
    {
    }
}
