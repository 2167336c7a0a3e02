/*
 * Provides a non-blocking busy flag that serializes engine use across threads, together with
 * delegates back to the service's refresh and apply methods. TryAqquireEngine claims the flag and
 * records the calling thread, and ReleaseEngine clears it only for that thread.
 */
namespace Jallero.DiskMgmt
{
    class JalleroSvcSync
    {
        public delegate DiskMgmtOperationStatus UpdateConfigurationType(bool tryRecoverWinInfo = true);
        public delegate DiskMgmtOperationStatus ApplyChangesType(bool bRebootForce = false);

        private bool busy;
        private int owner;
        private readonly object operationLock = new object();

        private UpdateConfigurationType m_update;
        private ApplyChangesType m_apply;

        public JalleroSvcSync(UpdateConfigurationType update, ApplyChangesType apply)
        {
            m_update = update;
            m_apply = apply;
        }

        /// <summary>
        /// Relies on the delegate's default argument, so this refresh keeps Windows details from
        /// the old snapshot.
        /// </summary>
        public DiskMgmtOperationStatus UpdateConfiguration()
        {
            return m_update();
        }

        public DiskMgmtOperationStatus ApplyChanges(bool bRebootForce)
        {
            return m_apply(bRebootForce);
        }

        public bool TryAqquireEngine()
        {
            lock (operationLock)
            {
                if (busy) return false;
                busy = true;
                owner = System.Threading.Thread.CurrentThread.ManagedThreadId;
                return true;
            }
        }

        public void ReleaseEngine()
        {
            lock(operationLock)
            {
                // Callers release in finally even after a failed claim. The owner check stops such
                // a call from freeing another thread's claim.
                if (owner == System.Threading.Thread.CurrentThread.ManagedThreadId)
                    busy = false;
            }
        }
    }
}
