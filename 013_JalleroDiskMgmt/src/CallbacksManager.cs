/*
 * Holds a queue of progress reports and hands out the current one, falling back to the default
 * report when the queue is empty. AddCallback appends reports, SetApply marks the start of a run,
 * and SwitchCallback advances the queue as each operation starts. All access goes through one
 * lock.
 */
using System.Collections.Generic;

namespace Jallero.DiskMgmt
{
    public class CallbacksManager
    {
        private ICallbackReport defaultCallback;
        private List<ICallbackReport> callbacks;
        private bool afterApply;
        private bool firstOperation;
        private readonly object m_Lock = new object();


        public CallbacksManager(ICallbackReport defCallback)
        {
            defaultCallback = defCallback;
            callbacks = new List<ICallbackReport>();
            afterApply = false;
            firstOperation = false;
        }


        public ICallbackReport GetCallback()
        {
            lock (m_Lock)
            {
                if (callbacks.Count > 0)
                {
                    return callbacks[0];

                }
                else
                {
                    return defaultCallback;
                }
            }
        }

        public ICallbackReport SwitchCallback()
        {
            lock (m_Lock)
            {
                // Right after SetApply the head is kept for the first operation, and later calls
                // drop it. Example: add A and B, call SetApply, and three switches then return A,
                // B, then the default report.
                if (!firstOperation && (callbacks.Count > 0))
                {
                    callbacks.RemoveAt(0);
                }
                firstOperation = false;
                return GetCallback();
            }
        }

        public void AddCallback(ICallbackReport callback)
        {
            lock (m_Lock)
            {
                // The first report added after an apply starts a fresh queue, discarding reports
                // left from the previous run.
                if (afterApply)
                {
                    callbacks.Clear();
                }
                afterApply = false;
                callbacks.Add(callback);
            }
        }

        public void SetApply()
        {
            lock (m_Lock)
            {
                afterApply = true;
                firstOperation = true;
            }
        }

    }
}
