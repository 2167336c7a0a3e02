/*
 * Provides one busy flag that serializes engine use across threads. TryAqquireEngine sets the flag
 * and records the calling thread, and ReleaseEngine clears it only when called from that same
 * thread. The object also carries the two delegates given by its creator, so holders can trigger a
 * snapshot refresh or an apply.
 */
namespace Jallero.DiskMgmt
{
    internal class JalleroSvcSync
    {
        public delegate DiskMgmtOperationStatus ApplyChangesType(bool bRebootForce = false);
        public delegate DiskMgmtOperationStatus UpdateConfigurationType(bool tryRecoverWinInfo = true);

        private readonly object operationLock = new object();
        private bool busy = false;
        private int owner;

        //instead of ref
        private UpdateConfigurationType m_update;
        private ApplyChangesType m_apply;

        public JalleroSvcSync(UpdateConfigurationType update, ApplyChangesType apply)
        {
            m_update = update;
            m_apply = apply;
        }

        public DiskMgmtOperationStatus UpdateConfiguration()
        {
            return m_update(true);
        }
        public DiskMgmtOperationStatus ApplyChanges(bool bRebootForce)
        {
            return m_apply(bRebootForce);
        }

        public bool TryAqquireEngine()
        {
            lock (operationLock)
            {
                if (busy)
                {
                    return false;
                }
                else
                {
                    busy = true;
                    owner = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    return true;
                }
            }
        }
        public void ReleaseEngine()
        {
            lock (operationLock)
            {
                // A release from any other thread leaves the flag set.
                if (owner == System.Threading.Thread.CurrentThread.ManagedThreadId)
                    busy = false;
            }
        }
    }
}
