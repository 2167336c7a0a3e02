/*
 * Wraps a `ConcurrentQueue` as a FIFO that skips items already present. `BatchEnqueue` feeds each
 * list item through `Enqueue`, so duplicates are filtered one at a time, including duplicates
 * within the same list. `TryDequeue` hands back null when nothing is taken. `Clear` swaps in a new
 * queue rather than draining the old one.
 */
using LogWrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper.Spooler
{
    public class EventQueue<T> where T : class
    {
        private ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        public int QueueCount => _queue.Count;

        /// <summary>
        /// Enqueue
        /// </summary>
        /// <param name="eventValue"></param>
        /// <returns></returns>
        public bool Enqueue(T eventValue)
        {
            bool ret = false;
            try
            {
                // `Contains` scans the whole queue using the default equality of `T` (reference
                // equality unless `T` overrides `Equals`).
                if (!_queue.Contains(eventValue))
                {
                    _queue.Enqueue(eventValue);
                }
                // Also true when the item was skipped as a duplicate, so callers cannot tell an
                // add from a skip.
                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
                LogWrapper.Logger.Error("EventQueue.Enqueue() error info " + ex.ToString());
            }


            return ret;
        }

        /// <summary>
        /// TryDequeue
        /// </summary>
        /// <param name="eventValue"></param>
        /// <returns></returns>
        public bool TryDequeue(out T eventValue)
        {
            var ret = false;
            T transId = default(T);

            try
            {
                if (!_queue.IsEmpty)
                {
                    // When the queue is empty or the dequeue fails, `eventValue` stays null and
                    // false is returned.
                    ret = _queue.TryDequeue(out transId);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("EventQueue.TryDequeue() fail,errormsg={1},Stacktrace={2}", "TrySendAll", ex.Message, ex.StackTrace));
                ret = false;
            }

            eventValue = transId;

            return ret;
        }
        /// <summary>
        /// Batch Enqueue from List
        /// </summary>
        /// <param name="eventDataList"></param>
        public void BatchEnqueue(List<T> eventDataList)
        {
            if ((eventDataList == null) || (eventDataList.Count == 0))
            {
                return;
            }

            int sucCount = 0;
            int failCount = 0;
            // Each item goes through `Enqueue` in list order, so an item repeated within the list
            // is queued only once.
            eventDataList.ForEach(p => { if (Enqueue(p)) { sucCount++; } else { failCount++; } });
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            try
            {
                // Replaces the instance instead of draining it; `QueueCount` then reports the new,
                // empty queue.
                _queue = new ConcurrentQueue<T>();
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("EventQueu.Clear: fail errorinfo =" + ex.ToString());
            }
        }

    }
}
