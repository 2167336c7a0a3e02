/*
 * Thin helpers that pass straight to the engine for size text, file-system names, error
 * descriptions, logging and the bluescreen result, without claiming the engine or using the disk
 * snapshot. The engine and logger are fixed at construction, so an instance keeps using the engine
 * it was built with.
 */
using System;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Service svc for work DiskMgmt without coling disks information
    /// </summary>
    public class JalleroUtils
    {
        protected readonly IHdmengineApi m_hdmApi;
        protected readonly IHdmEngineLogger m_logger;

        public JalleroUtils(IHdmengineApi hdmApi, IHdmEngineLogger logger)
        {
            m_hdmApi = hdmApi;
            m_logger = logger;
        }

        public String SizeBytesToString(ulong SizeBytes, bool bBytes = false)
        {
            return m_hdmApi.SizeBytesToString(SizeBytes, bBytes);
        }

        public String GetFsName(PartitionFsType fsType)
        {
            return m_hdmApi.GetPartitionFsName(fsType);
        }

        /// <summary>
        /// Returns the status of the call itself, while the stored bluescreen error code comes back
        /// through pErr. Both are mapped by ErrorFromStatus.
        /// </summary>
        public DiskMgmtOperationStatus GetBluescreenError(out DiskMgmtOperationStatus pErr)
        {
            uint lastError = 0; //DiskMgmtOperationStatus
            uint status = m_hdmApi.GetBluescreenError(out lastError);
            m_logger.Debug(String.Format("Get last bluescreen error - Get method status:{0}, bluescreen error code:{1}" , status, lastError));
            pErr = DiskMgmtOperationStatusExtention.ErrorFromStatus(lastError);
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        public String GetErrorInternalDescription(uint err)
        {
            return m_hdmApi.GetErrorDescription(err);
        }

        public DiskMgmtOperationStatus ClearBluescreenResult()
        {
            uint status = m_hdmApi.ClearBluescreenResult();
            m_logger.Debug(String.Format("Clear bluescreen result, status = {0}", status));
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Returns the engine's bluescreen-installed flag; the call status is only logged.
        /// </summary>
        public Boolean IsRebootPending()
        {
            bool installed = false;
            uint status = m_hdmApi.IsBluescreenInstalled(out installed);
            m_logger.Debug(String.Format("Is bluescreen installed result, status = {0}", status));
            return installed;
        }        

        public void LogMessage(String str)
        {
            m_hdmApi.LogMessage(str);
        }
    }
}
