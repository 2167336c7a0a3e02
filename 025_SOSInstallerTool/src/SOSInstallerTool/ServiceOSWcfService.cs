/*
 * Implements the WCF install service that Program hosts on a named pipe. Clients register per WCF
 * session with a duplex callback channel, kept in a list that every access locks. The pre-setup
 * call hands HardDiskManager a progress delegate, which forwards each update to all registered
 * callbacks and drops the ones that fail. Calls feed InstallerMonitor: version and registration
 * requests reset the idle clock, and pre-setup brackets its work with OperationStarted and
 * OperationEnded so idle exit cannot fire mid-operation. Afterwards the result is recorded in a
 * status XML file and, with user consent, the partitioning details in a second one.
 */
using NativeWrapper;
using PartitionManagement;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Permissions;
using System.Security.Principal;
using System.Reflection;
using OSRecoveryPreSetupResult = WcfServiceHost.OSRecoveryPreSetupStatus;
using WcfServiceHost;
using System.Diagnostics;
using utilities;

namespace SOSInstallerTool
{
    /// <summary>
    /// Single instance with Multiple concurrency: one object serves every client and calls may
    /// overlap, which is why each touch of _clients takes a lock on it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [RolePermissionAtrribute(SecurityAction.Demand, WellKnowSid = WellKnownSidType.BuiltinAdministratorsSid)]
    public class ServiceOSWcfService : ISOSInstallWcfServiceV1
    {
        const string INSTANT_RESTORE_NOT_AVAILABLE = "INSTANT_RESTORE_NOT_AVAILABLE";
        const string UNAUTHORIZED_ACCESS = "UNAUTHORIZED_ACCESS";
        const string SERVICE_CRITICAL_FAILURE = "SERVICE_CRITICAL_FAILURE";
        /// <summary>
        /// Computed once per process from the executing assembly, so the string has the four-part
        /// form Version.ToString produces.
        /// </summary>
        private static readonly string SERVICE_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// One entry per registered session, holding its name and callback proxy; because the
        /// service is single-instance, this list is shared by all callers and serves as its own
        /// lock object.
        /// </summary>
        List<ServiceClient> _clients = new List<ServiceClient>();

        /// <summary>
        /// Version of the Installer Tool service
        /// </summary>
        /// <returns></returns>
        public string GetInstallerVersion()
        {
            // Counts as activity, so the monitor restarts its three-minute idle count.
            InstallerMonitor.SetLatestActionTime();
            return SERVICE_VERSION;
        }

        #region OSRecoveryPreSetup
        public OSRecoveryPreSetupResult OSRecoveryPreSetup(bool UserConsent)
        {
            // Stays UNKNOWN when pre-setup throws, and that UNKNOWN is what gets recorded and
            // returned.
            OSRecoveryPreSetupResult _returnVal = OSRecoveryPreSetupResult.UNKNOWN;
            // Marks the tool busy, so the monitor will not exit however long the disk work runs.
            InstallerMonitor.OperationStarted();
            try
            {
                // The result goes through Helper.ToWcfResult, so a status missing from its table
                // also comes back as UNKNOWN.
                _returnVal = HardDiskManager.Instance.OSRecoveryPreSetup(NotifySetupOSRecoveryPartitionsProgress, UserConsent).ToWcfResult();
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"OSRecoveryPreSetup returned error: {ex}");
            }
            // The catch swallows every exception, so this runs on both paths; without it the busy
            // flag would stay set and the tool would never exit when idle.
            InstallerMonitor.OperationEnded();

            //Save tool status
            PrepareSOSInstallerEvent(_returnVal);

            // Partitioning details are recorded only when the user consented; the status file is
            // written for every outcome.
            if (UserConsent)
            {
                //Save tool partitioning info
                PrepareSOSInstallerPartitioningEvent();
            }
            return _returnVal;
        }
        /// <summary>
        /// Passed to HardDiskManager as the progress delegate, so it runs during pre-setup for each
        /// reported step.
        /// </summary>
        private void NotifySetupOSRecoveryPartitionsProgress(Guid taskID, string operation, int progress)
        {
            // Failed clients are collected separately because List.ForEach throws if the list
            // changes while it is iterating.
            List<ServiceClient> disconnectedClients = new List<ServiceClient>();

            lock (_clients)
            {
                _clients.ForEach((c) =>
                {
                    try
                    {
                        // A throw here, for example from a client whose channel is gone, marks
                        // that client for removal so later progress steps skip it.
                        c?.Proxy?.OnServiceNotifyProgression(operation, progress);
                        LogWrapper.Logger.Debug($"NotifySetupOSRecoveryPartitionsProgress: Notify progress back to client {c.SessionId}: {operation} > {progress}");
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Warn($"NotifySetupOSRecoveryPartitionsProgress: Couldn't notify progress back to client " + (c?.SessionId ?? string.Empty));
                        disconnectedClients.Add(c);
                    }
                });

                // Removal happens inside the same lock, so no registration can interleave between
                // notifying and pruning.
                disconnectedClients.ForEach((d) =>
                {
                    _clients.Remove(d);
                });
            }
        }
        #endregion



        /// <summary>
        /// Discards the pending restart operation.
        /// </summary>
        /// <returns> A boolean indicating whether discarding restart operational attempt is succesfully complete.</returns>
        public bool CleanupRepairOperationStatus()
        {
            // Unlike the version and registration calls, this one does not reset the monitor's
            // idle clock.
            return HardDiskManager.Instance.DiscardRestartOperation();
        }

        #region TheClient
        public bool RegisterPartitionMgmtClient(string name, string version)
        {
            // Registering resets the idle clock; unregistering does not.
            InstallerMonitor.SetLatestActionTime();
            return RegisterClient(name, version);
        }

        public void UnregisterPartitionMgmtClient()
        {
            // The bool result is discarded; an unregistered caller receives a fault instead.
            UnregisterClient();
        }

        /// <summary>
        /// internal helper
        /// </summary> 
        /// <returns></returns>
        private bool RegisterClient(string name, string version)
        {
            try
            {
                // A null or blank name returns false and stores nothing.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // OperationContext.Current describes the WCF call being served, so the session
                    // id and callback channel belong to the calling client; the callback cast
                    // requires a duplex contract.
                    string sessionId = OperationContext.Current.SessionId;
                    IServiceOSWcfServiceCallbackV1 callback = OperationContext.Current.GetCallbackChannel<IServiceOSWcfServiceCallbackV1>();
                    AddSession(sessionId, name, callback);

                    LogWrapper.Logger.Debug("Client " + sessionId + " connected to Service OS WCF Host");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("RegisterClient returned error: " + ex);
            }

            return false;
        }

        private bool UnregisterClient()
        {
            string sessionId = OperationContext.Current.SessionId;
            // The check sits outside the try so the FaultException reaches the client instead of
            // being logged and turned into false.
            if (!IsSessionAuthorized(sessionId))
            {
                throw new FaultException<ServiceExceptionV1>(new ServiceExceptionV1(UNAUTHORIZED_ACCESS));
            }

            try
            {
                LogWrapper.Logger.Debug("Client {0} disconnected", sessionId);
                RemoveSession(sessionId);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("UnregisterClient returned error: " + ex);
            }

            return false;
        }

        private string GetClientName()
        {
            string clientName = string.Empty;

            lock (_clients)
            {
                clientName = _clients?.Find(c => string.Equals(c.SessionId, OperationContext.Current.SessionId, System.StringComparison.Ordinal))?.Name;
            }
                        
            if (string.IsNullOrWhiteSpace(clientName))
            {
                clientName = Process.GetCurrentProcess().ProcessName;
            }

            return clientName;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="proxy"></param>
        private void AddSession(string sessionId, string name, IServiceOSWcfServiceCallbackV1 proxy)
        {
            lock(_clients)
            {
                // Removing any entry for the same session before adding keeps at most one entry
                // per session id, so a client that registers twice is replaced rather than
                // notified twice.
                _clients.RemoveAll(s => string.Equals(s.SessionId, sessionId, System.StringComparison.Ordinal));                
                _clients.Add(new ServiceClient(sessionId, name, proxy));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sessionId"></param>
        private ServiceClient FindSession(string sessionId)
        {
            lock (_clients)
            {
                return _clients.Find(s => string.Equals(s.SessionId, sessionId, System.StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sessionId"></param>
        private void RemoveSession(string sessionId)
        {
            lock (_clients)
            {
                // Does nothing when the session was never registered.
                _clients.RemoveAll(s => string.Equals(s.SessionId, sessionId, System.StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        private bool IsSessionAuthorized(string sessionId)
        {
            lock (_clients)
            {
                // Authorized simply means registered: only a session that called
                // RegisterPartitionMgmtClient with a non-blank name passes the check in
                // UnregisterClient.
                return _clients.Exists(s => string.Equals(s.SessionId, sessionId, System.StringComparison.Ordinal));
            }
        }

        #endregion
        /// <summary>
        /// Check whether Installer Tool is enabled in System Configuration XML
        /// </summary>
        /// <returns></returns>
        private bool IsFeatureEnabled()
        {
            SysSettingsParser parser = SysWinSettingsParser.GetInstace();
            return parser.GetBoolValue(SysSettingsConstants.KEY_SOS_INSTALLER_SWITCH, true);
        }

        private bool IsOSBIOSSupported()
        {
            bool isOSsupported = UpdateChecker.getWindowsVersion() == "10";
            bool isBIOSsupported = SMbios_utils.isExcaliburCapableBIOS(WinAPI.Provider.RSMB, 0);

            LogWrapper.Logger.Debug("isOSsupported=" + isOSsupported + ", isBIOSsupported=" + isBIOSsupported);

            return isOSsupported && isBIOSsupported;
        }

        private bool IsOSRecoveryComplete()
        {
            bool isOSRecoveryComplete = false;
            string dspMountPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, "dellsupporttest"));
            if (PartitionHelper.TryMountPartition(PartitionHelper.CompID.Dsp, dspMountPath))
            {
                LogWrapper.Logger.Info("DSP(Torritix Support Parition) has been mounted to '" + dspMountPath + "' successfully.");

                string MUIPath = @"apps\bin\MainUI.exe";
                string wimPath = @"sources\sos.wim";

                string muiPathComplete = System.IO.Path.Combine(dspMountPath, MUIPath);
                string wimPathComplete = System.IO.Path.Combine(dspMountPath, wimPath);

                if (System.IO.File.Exists(muiPathComplete) && System.IO.File.Exists(wimPathComplete))
                {
                    isOSRecoveryComplete = true;
                }

                PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.Dsp, dspMountPath);
            }
            else
            {
                LogWrapper.Logger.Error("Failed to mount DSP(Torritix Support Parition) to '" + dspMountPath + "'!");
            }

            return isOSRecoveryComplete;
        }

        /// <summary>
        /// Stores the integer value of the WCF enum; errors are logged and swallowed, so a
        /// recording failure never changes what OSRecoveryPreSetup returns.
        /// </summary>
        private void PrepareSOSInstallerEvent(OSRecoveryPreSetupResult result)
        {
            try
            {
                SOSInstallerStatus sosInstallerStatus = new SOSInstallerStatus
                {
                    OSRecoveryPreSetupStatus = (int)result
                };

                ManifestUtil.Serialize(sosInstallerStatus, DorviNor.MainOSContents.LocalSOSInstallerStatusXml, true);
                LogWrapper.Logger.Debug($"[PrepareSOSInstallerEvent] Record OSRecoveryPreSetup in status file: " + DorviNor.MainOSContents.LocalSOSInstallerStatusXml);

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"[PrepareSOSInstallerEvent] Exception during Recording OSRecoveryPreSetup in status file: {ex}");
            }
        }
        private void PrepareSOSInstallerPartitioningEvent()
        {
            try
            {
                SOSInstallerPartitioning partitioning = HardDiskManager.Instance.SOSInstallerPartitioning;
                // A null object leaves this method without calling Serialize, so it does not touch
                // the partitioning file.
                if (partitioning == null)
                {
                    LogWrapper.Logger.Debug($"[PrepareSOSInstallerPartitioningEvent] Record OSRecoveryPreSetup partitioning object is null");
                    return;
                }
                // Written to a fixed path from MainOSContents; as with the status file, an
                // exception is only logged.
                ManifestUtil.Serialize(partitioning, DorviNor.MainOSContents.LocalSOSInstallerPartitioningXml, true);
                LogWrapper.Logger.Debug($"[PrepareSOSInstallerPartitioningEvent] Record OSRecoveryPreSetup in partitioning file: " + DorviNor.MainOSContents.LocalSOSInstallerPartitioningXml);

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"[PrepareSOSInstallerPartitioningEvent] Exception during Recording OSRecoveryPreSetup in partitioning file: {ex}");
            }
        }
    }
}
