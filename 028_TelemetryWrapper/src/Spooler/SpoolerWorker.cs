/*
 * Runs a long-lived background loop that posts spooled telemetry events and deletes their files
 * after a successful send. Each pass reloads every spooled file through SpoolerLib.GetAllEvents
 * into the queue shared with SpoolerLib. It then dequeues events one at a time, converts each back
 * to a GenericBaseEvent and hands it to TelemetryService.DirectSendEvent. SpoolerLib.Init must run
 * before Init here, because Init takes its folder from SpoolerLib.EventPath and fails when that is
 * empty. StartWorker launches the loop, and StopWorker cancels it and waits for it to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelemetryWrapper.CoreData;
using utilities;

namespace TelemetryWrapper.Spooler
{
    public class SpoolerWorker : Singleton<SpoolerWorker>, ISpoolerWorker
    {
        /// <summary>
        /// Counts completed passes of the worker loop and is reset to zero by each StartWorker.
        /// </summary>
        public int SendEventTimes = 0;
        /// <summary>
        /// Cleared by StopWorker or when the post limit is exceeded; both loops check it before
        /// posting more.
        /// </summary>
        public bool IsInPostWork = false;
        /// <summary>
        /// Counts successful posts. StartWorker does not reset it, so the limits below also count
        /// posts from earlier runs.
        /// </summary>
        private int PostedEventCount
        {
            get;
            set;
        }
        private int MaxEventCount
        {
            get;
            set;
        }
        private int MaxPostEventCount
        {
            get;
            set;
        }
        private static bool _isInitialized = false;
        private static readonly object _mutex = new object();
        private string _eventFolder = String.Empty;
        public string EventPath { get => _eventFolder; }
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private Task _worker;
        /// <summary>
        /// Pause between passes in milliseconds: 300000 ms is five minutes.
        /// </summary>
        int _waitTicks = 300000;
        SpoolerLib spoolerLib = SpoolerLib.Instance;
        public bool Init(IDictionary<string, string> configData)
        {
            bool initResult = true;
            try
            {

                if (null == configData)
                {
                    LogWrapper.Logger.Warn("SpoolerWorker.Init(): config data is null and stopped telemetry Init.");
                    return false;
                }

                lock (_mutex)
                {
                    if (_isInitialized)
                    {
                        LogWrapper.Logger.Warn("SpoolerWorker.Init(): Duplicate initialize and stopped telemetry Init.");
                        return true;
                    }
                }
                // Get event folder from spooler
                _eventFolder = spoolerLib.EventPath;
                LogWrapper.Logger.Debug("SpoolerWorker.Init():EventFolder Path:" + _eventFolder);
                if (String.IsNullOrEmpty(_eventFolder))
                {
                    LogWrapper.Logger.Info("SpoolerWorker.Init(): Config folder path is empty");
                    return false;
                }

                // Get Max Event Count
                string maxEventCountString = "0";
                // A missing or non-numeric value leaves the limit at 0. A MaxEventCount of 0 keeps
                // the worker from posting anything, because the posting loop requires it to be
                // positive.
                configData.TryGetValue("maxEventCount", out maxEventCountString);
                int maxEventCount = 0;
                Int32.TryParse(maxEventCountString, out maxEventCount);
                MaxEventCount = maxEventCount;

                // Get Max Post Event Count, Send Event Count this Time
                string maxPostEventCountString = "0";
                // MaxPostEventCount decides when the whole worker stops: once more than this many
                // posts have succeeded, the loop ends after its current pass.
                configData.TryGetValue("maxPostEventCount", out maxPostEventCountString);
                int maxPostEventCount = 0;
                Int32.TryParse(maxPostEventCountString, out maxPostEventCount);
                MaxPostEventCount = maxPostEventCount;
                _isInitialized = true;

                LogWrapper.Logger.Warn(string.Format("SpoolerWorker.Init(): maxEventCount={0} maxPostEventCount={1}", maxEventCount, maxPostEventCount));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SpoolerWorker.Init() fail,errormsg=" + ex.ToString());
                initResult = false;
            }

            return initResult;
        }

        public bool StartWorker()
        {
            bool postResult = false;
            SendEventTimes = 0;
            IsInPostWork = true;
            _cts = new CancellationTokenSource();

            _worker = Task.Factory.StartNew(() =>
            {
                while (!_cts.Token.IsCancellationRequested)
                {
                    try
                    {
                        // && binds tighter than ||, so files are reloaded unless posting is
                        // disabled or both restore flags are set.
                        if (!(Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestore && Utils.IsAdaptCFIRestoreInWin))
                        {
                            var events = spoolerLib.GetAllEvents();

                            if (events.Count > 0)
                            {
                                // Every loaded file is enqueued on each pass, so an event whose
                                // post failed earlier is still on disk and comes back this way.
                                spoolerLib.SpoolerEventQueue.BatchEnqueue(events);
                            }
                        }
                        // Posting needs a positive MaxEventCount and stops once PostedEventCount
                        // exceeds it. The check runs before each post, so with MaxEventCount 3 and
                        // a count starting at 0, up to four posts go out.
                        while (spoolerLib.SpoolerEventQueue.QueueCount > 0 && MaxEventCount > 0 && PostedEventCount <= MaxEventCount && IsInPostWork && !_cts.Token.IsCancellationRequested)
                        {

                            EventModel currentData = new EventModel();
                            LogWrapper.Logger.Info(string.Format("SpoolerWorker: StartWorker SpoolerEvent Current Queue Count:{0}", spoolerLib.SpoolerEventQueue.QueueCount));
                            bool getResult = spoolerLib.SpoolerEventQueue.TryDequeue(out currentData);
                            LogWrapper.Logger.Info("SpoolerWorker: StartWorker Current Event name:" + currentData.EventName);


                            if (getResult && currentData != null)
                            {
                                string currentDataFileName = spoolerLib.GetEventFileName(currentData);
                                LogWrapper.Logger.Info("SpoolerWorker: StartWorker Dump File Name [" + currentDataFileName + "]");
                                LogWrapper.Logger.Info(string.Format("SpoolerWorker: StartWorker current data software event type is  [{0}]", currentData.SoftwareEventType));
                                // For each event, either restore flag alone skips it. When posting
                                // is disabled, only events with SoftwareEventType 0 still go out.
                                // Skipped events keep their files on disk.
                                if (Utils.IsAdaptCFIRestore || Utils.IsAdaptCFIRestoreInWin || (Utils.ShouldDisableTelemetryPosting() && (int)currentData.SoftwareEventType != 0))
                                {
                                    LogWrapper.Logger.Info("SpoolerWorker: StartWorker Skipping posting of event :" + currentData.EventName);
                                    continue;
                                }
                                postResult = false;
                                // Takes the same static lock as Init, so a send cannot run while
                                // Init holds it.
                                lock (_mutex)
                                {
                                    var eventData = SetBaseEventData(currentData);
                                    LogWrapper.Logger.Info(string.Format("SpoolerWorker: StartWorker SetBaseEventData result:{0}", eventData));
                                    postResult = TelemetryService.Instance.DirectSendEvent(eventData);
                                    LogWrapper.Logger.Info(string.Format("SpoolerWorker: StartWorker Direct send event result:{0}", postResult));
                                }

                                if (postResult)
                                {
                                    LogWrapper.Logger.Info("SpoolerWorker: StartWorker Direct send event is success");
                                    PostedEventCount = PostedEventCount + 1;
                                    // The file is deleted only after a successful send, so an
                                    // event that fails to post stays spooled for a later pass.
                                    spoolerLib.DeleteEvent(currentData);
                                    LogWrapper.Logger.Info(string.Format("SpoolerWorker: StartWorker Deleted Event name:{0},Total PostEvent:{1}", currentData.EventName, PostedEventCount));

                                    // One-second pause between posts, which returns early when
                                    // StopWorker cancels.
                                    _cts.Token.WaitHandle.WaitOne(1000);
                                    continue;
                                }
                                else
                                {
                                    LogWrapper.Logger.Debug(string.Format("SpoolerWorker: StartWorker SpoolerEvent Current Queue Count After Processing:{0}", spoolerLib.SpoolerEventQueue.QueueCount));
                                    LogWrapper.Logger.Debug("SpoolerWorker: StartWorker Thread:" + currentDataFileName + " failed");
                                    // A failed send ends this pass; the event's file remains, and
                                    // events still in the queue wait for the next pass.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("SpoolerWorker.StartWorker() fail,errormsg=" + e.ToString() + ",stackTrace=" + e.StackTrace);
                    }

                    SendEventTimes++;
                    // Example: with MaxPostEventCount 10, the worker exits for good after the pass
                    // in which the eleventh successful post happens; otherwise it sleeps
                    // _waitTicks or until cancelled.
                    if (PostedEventCount > MaxPostEventCount || !IsInPostWork)
                    {
                        IsInPostWork = false;
                        break;
                    }
                    else
                        _cts.Token.WaitHandle.WaitOne(_waitTicks);

                }
            }, _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            // Returns as soon as the task is scheduled, without waiting for any post from this
            // run.
            return postResult;
        }

        public bool StopWorker()
        {
            bool stoppedResult = true;
            LogWrapper.Logger.Info(string.Format("StopWorker: Stopped the spooler worker thread"));
            IsInPostWork = false;
            // Cancelling wakes both waits early. WaitAny then blocks until the loop finishes its
            // current step, which may include a send in progress.
            _cts.Cancel();
            if (_worker != null) Task.WaitAny(_worker);
            return stoppedResult;
        }

        /// <summary>
        /// Maps a stored EventModel back to a GenericBaseEvent for sending and returns null for
        /// null input. If a setter throws, it returns the partly filled object, or null when the
        /// constructor itself throws.
        /// </summary>
        public GenericBaseEvent SetBaseEventData(EventModel eventData)
        {
            GenericBaseEvent eventModel = null;
            if (null == eventData)
            {
                return eventModel;
            }

            try
            {
                eventModel = new GenericBaseEvent(eventData.EventName, eventData.SoftwareEventType);
                eventModel.EventValue = eventData.EventValue;
                eventModel.EventId = eventData.EventID;
                eventModel.CreationTimeUTC = eventData.CreateUTCTime;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("SpoolerWorker SetBaseEventData() failed " + e?.ToString());
                return eventModel;
            }

            return eventModel;
        }

    }
}
