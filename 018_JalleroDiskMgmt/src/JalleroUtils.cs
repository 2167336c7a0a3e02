using System;

namespace Jallero.DiskMgmt
{
    public class JalleroUtils
    {
        /// <summary>
        /// This is the engine captured at construction. These calls never go through
        /// JalleroSvcSync, so they do not wait for the engine lock.
        /// </summary>
        protected readonly IHdmengineApi m_hdmApi;
        protected readonly IHdmEngineLogger m_logger;

        public JalleroUtils(IHdmengineApi hdmApi, IHdmEngineLogger logger)
        {
            m_hdmApi = hdmApi;
            m_logger = logger;
        }

        /// <summary>
        /// Get string like "--.-- TiB", "--.-- GiB", "--.-- MiB", "-- KiB", "xx B" 
        /// </summary>
        /// <param name="SizeBytes">Size</param>
        /// <param name="bBytes">Value representation in bytes</param>
        /// <returns>represenation string</returns>
        [System.Obsolete("Deprecated")]
        public string SizeBytesToString(ulong SizeBytes, bool bBytes = false)
        {
            return m_hdmApi.SizeBytesToString(SizeBytes, bBytes);
        }

        /// <summary>
        /// Convert enum type for file system to its string representation
        /// </summary>
        /// <param name="fsType"></param>
        /// <returns>String representation of this file system</returns>
        public string GetFsName(PartitionFsType fsType)
        {
            return m_hdmApi.GetPartitionFsName(fsType);
        }

        /// <returns>True if status is success, Just query after last engine operation fail</returns>
        public DiskMgmtOperationStatus GetBluescreenError(out DiskMgmtOperationStatus pErr)
        {

            uint err = 0;
            uint status = m_hdmApi.GetBluescreenError(out err);
            m_logger.Debug($"Get last bluescreen error - Get method status:{status}, bluescreen error code:{err}");
            // pErr is taken from err even when the query itself fails. Check the returned status
            // before trusting it.
            pErr = DiskMgmtOperationStatusExtention.ErrorFromStatus(err);
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Get text description of hdmengine internal error code
        /// </summary>
        /// <param name="err">Error code</param>
        /// <returns>Description if this error code or empty or error code</returns>
        public string GetErrorInternalDescription(uint err)
        {
            return m_hdmApi.GetErrorDescription(err);
        }

        /// <summary>
        /// Remove out of engine bsresult value
        /// </summary>
        /// <returns>Engine successfully cleared bluescreen error</returns>
        public DiskMgmtOperationStatus ClearBluescreenResult()
        {
            uint status = m_hdmApi.ClearBluescreenResult();
            m_logger.Debug($"Clear bluescreen result, status = {status}");
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <returns>Engine just aborted last operation via bluescreen, engine has bluescreen error, bluescreen restart required</returns>
        public bool IsRebootPending()
        {
            bool installed = false;
            // The query status is only logged. If the call fails, the caller gets whatever the
            // engine wrote to installed and cannot tell that it failed.
            uint status = m_hdmApi.IsBluescreenInstalled(out installed);

            m_logger.Debug($"Is bluescreen installed result, status = {status}");
            return installed;
        }

        public void LogMessage(string str)
        {

            m_hdmApi.LogMessage(str);
        }

    }
}
