/*
 * Persists telemetry events as one XML file per event in a configured folder and reads them back
 * for posting. Init stores the folder taken from the "outFolderPath" config entry, and SpoolEvent,
 * Dump, DeleteEvent and GetAllEvents all build paths from it through GetEventFileName, so Init has
 * to run first. SpoolEvent writes an incoming event straight to disk, while Dump drains the shared
 * queue to disk. GetAllEvents loads the files oldest first into EventModel objects; SpoolerWorker
 * enqueues them, posts them and calls DeleteEvent to remove each file once it has been sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using utilities;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Xml.Serialization;
namespace TelemetryWrapper.Spooler
{
    class SpoolerLib : Singleton<SpoolerLib>, ISpoolerInterface
    {
        /// <summary>
        /// Shared with SpoolerWorker through SpoolerEventQueue: the worker fills it from
        /// GetAllEvents and dequeues from it to post, and Dump drains it to disk.
        /// </summary>
        private EventQueue<EventModel> _eventQueue = new EventQueue<EventModel>();
        private string _eventFolder = String.Empty;

        public string EventPath { get => _eventFolder; }
        public EventQueue<EventModel> SpoolerEventQueue
        {
            get { return _eventQueue; }
            set { _eventQueue = value; }
        }

        /// <summary>
        /// A positive value caps how many events GetAllEvents returns per call; zero or less means
        /// no cap.
        /// </summary>
        private int MaxEventCount
        {
            get;
            set;
        }
        /// <summary>
        /// Static flag, so a second Init on the singleton logs a warning and returns true without
        /// rereading the config.
        /// </summary>
        private static bool _isInitialized = false;
        private static readonly object _mutex = new object();
        public bool Init(IDictionary<string, string> configData)
        {
            bool initResult = true;

            try
            {

                if (null == configData)
                {
                    LogWrapper.Logger.Warn("SpoolerLib.Init(): config data is null and stopped telemetry Init.");
                    return false;
                }

                lock (_mutex)
                {
                    if (_isInitialized)
                    {
                        LogWrapper.Logger.Warn("SpoolerLib.Init(): Duplicate initialize and stopped telemetry Init.");
                        return true;
                    }
                }

                // Get Config Folder
                string eventFolder = string.Empty;
                // A missing key leaves the folder null, and GetAllEvents then returns an empty
                // list because it checks the path first.
                configData.TryGetValue("outFolderPath", out eventFolder);
                _eventFolder = eventFolder;
                LogWrapper.Logger.Debug("SpoolerLib.Init(): EventFolder Path=" + _eventFolder);

                _isInitialized = true;
                LogWrapper.Logger.Info(string.Format("SpoolerLib.Init(): Initialzed result={0}", initResult));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.Init() fail,errormsg=" + ex.ToString());
                initResult = false;
            }

            return initResult;
        }

        public bool SpoolEvent(CoreData.BaseEvent eventData)
        {
            bool result = false;
            if (null == eventData)
            {
                return false;
            }

            if (string.IsNullOrEmpty(eventData.EventName))
            {
                LogWrapper.Logger.Warn("SpoolerLib.SpoolEvent(): Event eventName is empty and not added");
                return false;
            }
            try
            {
                // The event's own field collection is appended to any values the caller already
                // set, so the caller's EventValue list grows; spooling the same object twice adds
                // the fields twice.
                var eventFieldCollection = eventData.GetFieldCollection();
                if (eventData.EventValue != null)
                {
                    eventData.EventValue.AddRange(eventFieldCollection);
                }
                else
                {
                    eventData.EventValue = eventFieldCollection;
                }
                EventModel currentData = new EventModel()
                {
                    EventName = eventData.EventName,
                    EventID = eventData.EventId,
                    CreateUTCTime = eventData.CreationTimeUTC,
                    EventValue = eventData.EventValue,
                    SoftwareEventType = eventData.SoftwareEventType
                };

                //Set Dump Full File Name
                string currentDataFileName = GetEventFileName(currentData);
                LogWrapper.Logger.Info("SpoolerLib.SpoolEvent(): Event File FullName=" + currentDataFileName);

                //Dump Event Data to EventFolder
                currentData.ReleaseMultiTriad(currentData.EventValue);
                // EventValueInternal is filled before serialization; GetAllEvents rebuilds
                // EventValue from the loaded file with ConvertToKVList.
                currentData.EventValueInternal = currentData.ConvertToInternalKVList();

                result = DumpSingleEvent(currentData, currentDataFileName);
                // Grants the current Windows user full control of the event file; any exception
                // from this call is caught below and makes the method return false.
                AccountUtils.AddFullControlToUser(currentDataFileName, WindowsIdentity.GetCurrent().User);

                LogWrapper.Logger.Info(string.Format("SpoolEvent.Dump() CurrentDataEvent: {0} {1} {2} dump {3}", currentData.ApplicationName, currentData.EventName, currentData.EventType, result));

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.SpoolEvent() fail,errormsg=" + ex.ToString());
                result = false;
            }

            return result;
        }

        public bool DeleteEvent(EventModel eventData)
        {
            bool result = true;
            if (null == eventData)
            {
                return false;
            }

            try
            {
                string currentDataFileName = GetEventFileName(eventData);
                // Returns true only when the event's file existed and was deleted; a missing file
                // or a failed delete returns false.
                if (File.Exists(currentDataFileName))
                {
                    File.Delete(currentDataFileName);
                    LogWrapper.Logger.Debug("SpoolerLib DeleteEvent Thread:" + currentDataFileName + " sent successful and be deleted!");
                }
                else
                {
                    LogWrapper.Logger.Debug("SpoolerLib DeleteEvent Thread:" + currentDataFileName + " failed");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.DeleteEvent() fail,errormsg=" + ex.ToString());
                result = false;
            }

            return result;
        }

        public List<EventModel> GetAllEvents()
        {
            List<EventModel> currentEventList = new List<EventModel>();

            int totalLoadEventCount = 0;
            try
            {
                // An empty or missing folder yields an empty list rather than an error.
                if (!String.IsNullOrWhiteSpace(_eventFolder) && Directory.Exists(_eventFolder))
                {
                    DirectoryInfo inf = new DirectoryInfo(_eventFolder);
                    // Oldest files come first by creation time, so events are returned roughly in
                    // the order they were spooled.
                    var orderedEvents = inf.EnumerateFiles("*.xml", SearchOption.TopDirectoryOnly).OrderBy(file => file.CreationTime);
                    // Count() enumerates the folder once and the foreach below enumerates it
                    // again; totalLoadEventCount is used only for logging.
                    totalLoadEventCount = orderedEvents.Count();
                    foreach (FileInfo file in orderedEvents)
                    {
                        // Example: with MaxEventCount 100 and 250 files, the first 100 files by
                        // creation time are loaded and the rest wait for a later call.
                        if (MaxEventCount > 0 && currentEventList.Count >= MaxEventCount)
                        {
                            LogWrapper.Logger.Warn(string.Format("SpoolerLib.GetAllEvents(): loaded event count over flow max count event model count={0} and total fileCount={1} ", currentEventList.Count, totalLoadEventCount));
                            break;
                        }

                        XDocument singleEventDoc = null;
                        try
                        {
                            singleEventDoc = XDocument.Load(file.FullName);
                            // Any XML file in the folder whose root is not <Event> is skipped
                            // rather than parsed as an event.
                            if (singleEventDoc.Root == null || singleEventDoc.Root.Name.LocalName != "Event")
                            {
                                LogWrapper.Logger.Warn("SpoolerLib.GetAllEvents(): Skipping non-event xml file=" + file.FullName + ", root element=<" + singleEventDoc.Root?.Name.LocalName + ">");
                                continue;
                            }

                            EventModel currentEvent = ManifestUtil.DeserializeForXmlData<EventModel>(singleEventDoc.Root);
                            if (currentEvent != null)
                            {
                                currentEvent.EventValue = currentEvent.ConvertToKVList();
                                currentEventList.Add(currentEvent);
                            }
                        }
                        catch (Exception e)
                        {
                            // A corrupt or unreadable file is logged and skipped, so one bad file
                            // does not stop the rest from loading; the file stays on disk.
                            LogWrapper.Logger.Warn("SpoolerLib.GellAllEvents(): load filename =" + file.FullName + " happen issue=" + e.Message);
                        }
                        finally
                        {
                            // Clears the loaded tree after each file, whether it loaded, was
                            // skipped or failed.
                            singleEventDoc?.RemoveNodes();
                            singleEventDoc = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.GellAllEvents() fail,errormsg=" + ex.ToString() + ",stackTrace=" + ex.StackTrace);
            }




            LogWrapper.Logger.Info(string.Format("SpoolerLib.GellAllEvents(): fileCount={0} event model count={1}", totalLoadEventCount, currentEventList.Count));



            return currentEventList;
        }

        /// <summary>
        /// Serializes the model, moves unqualified elements into their parent's namespace, and
        /// saves the result to dumpFileName, creating the folder if needed. Returns false for a
        /// null model, an empty serialization or any exception.
        /// </summary>
        private bool DumpSingleEvent(EventModel eventData, string dumpFileName)
        {
            bool result = true;
            if (null == eventData)
            {
                return false;
            }

            try
            {
                string resultXML = ManifestUtil.SerializeToXmlData(eventData);

                if (!string.IsNullOrEmpty(resultXML))
                {
                    XDocument singleEventDoc = null;
                    try
                    {
                        var xmlNodes = XDocument.Parse(resultXML)?.Root;
                        singleEventDoc = new XDocument();
                        singleEventDoc.Add(xmlNodes);

                        // Descendants runs in document order, so a parent is renamed before its
                        // children, and each unqualified element inherits the namespace just set
                        // on its parent, cascading down from the root's namespace. The root is not
                        // among its own descendants and keeps its namespace.
                        foreach (var element in singleEventDoc.Root.Descendants())
                        {

                            if (element.Name.NamespaceName == "")
                            {
                                // Drops any plain xmlns attribute so the saved element carries no
                                // default-namespace declaration of its own.
                                element.Attributes("xmlns").Remove();
                                element.Name = element.Parent.Name.Namespace + element.Name.LocalName;
                            }
                        }

                        string folderName = Path.GetDirectoryName(dumpFileName);
                        if (!Directory.Exists(folderName))
                        {
                            Directory.CreateDirectory(folderName);
                        }

                        // Save overwrites an existing file of the same name.
                        singleEventDoc.Save(dumpFileName);
                        result = true;
                    }
                    finally
                    {
                        singleEventDoc = null;
                    }
                }
                else
                {
                    result = false;
                    LogWrapper.Logger.Info(dumpFileName + " dump fail!");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.DumpSingleEvent() fail,errormsg=" + ex.ToString());
                result = false;
            }

            return result;
        }

        public string GetEventFileName(EventModel currentData)
        {
            // The name is EventID followed directly by EventName; for example, EventID 42 and
            // EventName "Boot" give 42Boot.xml inside the event folder. Two events with the same
            // ID and name share one file, so the later save replaces the earlier one.
            return Path.Combine(_eventFolder, currentData.EventID + currentData.EventName + ".xml");
        }

        public void Dump()
        {
            try
            {
                EventModel currentData = null;
                bool dumpResult = false;

                // Drains the shared queue and writes each event to its own file. A failed
                // TryDequeue just rechecks the count, and a failed dump is only logged, so that
                // event leaves the queue without a file.
                while (_eventQueue.QueueCount > 0)
                {
                    if (_eventQueue.TryDequeue(out currentData))
                    {
                        string currentDataFileName = GetEventFileName(currentData);
                        dumpResult = DumpSingleEvent(currentData, currentDataFileName);

                        LogWrapper.Logger.Debug(string.Format("SpoolerLib.Dump() CurrentDataEvent: {0} {1} {2} dump {3}", currentData.ApplicationName, currentData.EventName, currentData.EventType, dumpResult));
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerLib.Dump() fail,errormsg=" + ex.ToString());
            }
        }
    }
}
