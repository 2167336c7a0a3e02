/*
 * Holds telemetry events in a thread-safe FIFO so they can be sent later in one batch. TryEnqueue
 * wraps each event as a one-entry dictionary keyed by its tag and queues it only with privacy
 * consent. TrySendAll drains the queue and logs each non-empty event. RemoveDataByEventTag drains
 * the queue and puts back only entries without the given tag. Clear discards everything by
 * swapping in a new queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using utilities;

namespace WinIso2Usb.Telemetry
{
    public class DelaySendQueue : Singleton<DelaySendQueue>
    {
        /// <summary>
        /// Each element is a dictionary holding exactly one tag-to-data pair when queued; removal
        /// by tag can leave it empty.
        /// </summary>
        private ConcurrentQueue<ConcurrentDictionary<string, List<KeyValuePair<string, string>>>> _queue = new ConcurrentQueue<ConcurrentDictionary<string, List<KeyValuePair<string, string>>>>();

        public bool TryEnqueue(string eventTag, List<KeyValuePair<string, string>> eventData) {
            ConcurrentDictionary<string, List<KeyValuePair<string, string>>> data = new ConcurrentDictionary<string, List<KeyValuePair<string, string>>>();
            // The dictionary is new, so TryAdd fails only on a null or empty tag, which the first
            // check already rules out.
            bool added = (!string.IsNullOrEmpty(eventTag)) && data.TryAdd(eventTag, eventData);
            if (added && App.privacyConstent)
            {
                _queue.Enqueue(data);
                return added;
            }
            else { 
                // Logged whenever the entry is not queued, including when consent is missing even
                // though the add succeeded.
                LogWrapper.Logger.Warn($"{eventTag}data added into queue fail,data count={eventData.Count}");
            }
            return added;
        }

        public bool TrySendAll() {
            bool sent = false;
            try {
                LogWrapper.Logger.Info($"trysendAll queue count={_queue.Count}");
                if (_queue.Count > 0)
                {
                    ConcurrentDictionary<string, List<KeyValuePair<string, string>>> data = null;
                    while (_queue.TryDequeue(out data))
                    {
                        // An emptied dictionary yields a default pair with a null key, so the key
                        // check skips it before Value is touched.
                        var tempData = data.FirstOrDefault();
                        if (!string.IsNullOrEmpty(tempData.Key) && tempData.Value.Count > 0)
                        {
                            App.PlatinumService?.Client.LogEvent(tempData.Key, tempData.Value, CustomDeviceInfo.Instance.CustomerDeviceProfile);
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    // True once the queue was non-empty and drained without an exception; an empty
                    // queue returns false.
                    sent = true;
                }
            } catch(Exception err) {
                LogWrapper.Logger.Error($"{nameof(TrySendAll)} fail,errormsg={err.Message},Stacktrace={err.StackTrace}");
                sent = false;
            }
            
            return sent;
        }


        public void Clear() {
            try
            {
                _queue = new ConcurrentQueue<ConcurrentDictionary<string, List<KeyValuePair<string, string>>>>();
            }
            catch (Exception err) {
                LogWrapper.Logger.Error($"{nameof(Clear)} fail,errormsg={err.Message},Stacktrace={err.StackTrace}");
            }            
        }

        /// <summary>
        /// Example: queue [A, B, A] with tag "A" leaves only B; returns true whenever the tag is
        /// non-blank and the queue was non-empty, even if nothing matched.
        /// </summary>
        public bool RemoveDataByEventTag(string eventTag) {
            bool removed = false;
            try {
                LogWrapper.Logger.Debug($"RemoveDataByEventTag queue count={_queue.Count}, eventTag={eventTag}");
                if (!string.IsNullOrWhiteSpace(eventTag) && _queue.Count > 0)
                {
                    HashSet<ConcurrentDictionary<string, List<KeyValuePair<string, string>>>> removedDatarows =
                        new HashSet<ConcurrentDictionary<string, List<KeyValuePair<string, string>>>>();
                    ConcurrentDictionary<string, List<KeyValuePair<string, string>>> data = null;
                    while (_queue.TryDequeue(out data))
                    {
                        List<KeyValuePair<string, string>> temp = null;
                        bool toRemove = false;
                        if (data.ContainsKey(eventTag)) {
                            toRemove=data.TryRemove(eventTag,out temp);
                        }
                        // Entries whose tag was removed are dropped; all others are collected and
                        // re-queued after draining.
                        if (!toRemove) {
                            removedDatarows.Add(data);
                        }
                    }

                    removedDatarows.ToList().ForEach(row => {
                        _queue.Enqueue(row);
                    });
                    removed = true;
                }
            }
            catch (Exception err) {
                LogWrapper.Logger.Error($"{nameof(RemoveDataByEventTag)} fail,errormsg={err.Message},Stacktrace={err.StackTrace}");
                removed = false;
            }           

            return removed;
        }
    }
}
