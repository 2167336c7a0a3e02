/*
 * Implements the host's update-plugin contract for a recovery service OS (SOS) kept on disk
 * partitions, for its Windows agent application and, optionally, for the base SOS WIM with
 * platform drivers. The host calls Initialize, then PreUpdateCheck for the manifests to fetch,
 * then DoUpdateCheck, which compares those backend manifests with locally scanned ones and returns
 * the binaries to download. RefreshDownloadList drops files already verified, and InitiateUpdate
 * runs Deployer.exe and maps its results. Instance fields set in DoUpdateCheck feed
 * InitiateUpdate, so both must run on one instance in that order. The static _mutex and
 * _genManifestInProgress keep partition scanning, local manifest parsing and deployment apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Torritix.Asimov.Update.Custom;
using DorviNor;
using Microsoft.Win32;
using static PrisaRix.sosinstaller;
using utilities;
using xmlhelper;
using static xmlhelper.Backend;
using static xmlhelper.Common;
using xmlhelper.Result;

namespace PrisaRix
{
    /// <summary>
    /// Per-run decisions (base SOS update, post-install tool, silent flag, versions before upgrade)
    /// live in instance fields. The download root, timers, lock and scan flag are static and so are
    /// shared by every instance in the process. A second instance's Initialize replaces the static
    /// timers and the download root.
    /// </summary>
    public class DUPlugin : IDUPlugin
    {
        /// <summary>
        /// Outcome of CheckOverrideFile. SrcError means a downloaded resource has no local path,
        /// and DoUpdateCheck then returns at once. BlockList means the property-override file marks
        /// this platform as excluded. Passed covers everything else, including the case where no
        /// override file was downloaded at all.
        /// </summary>
        enum OverrideFileCheck {
            SrcError,
            BlockList,
            Passed
        }

        /// <summary>
        /// Sentinel that exitCode holds until a deployer process actually returns. If the launch
        /// throws, exitCode keeps this value and deployerRet stays false, so the result is built as
        /// FAIL_CREATE_PROCESS rather than from an exit code.
        /// </summary>
        private const int INVALID_EXITCODE = -123456;
        /// <summary>
        /// Matches the default downloadDir parameter of Initialize. The working directory actually
        /// used is the derived _downloadFilesBaseDir.
        /// </summary>
        private const string Temp_Update_Root_Folder = @"C:\temp\PrisaRix\downloads";
        /// <summary>
        /// Root for every downloaded manifest and binary. Initialize sets it to downloadDir plus
        /// SARemediation\DownloadFiles\ and normalizes it through Utils.UnifyFileFullName, and a
        /// previous subfolder holds the fallback release manifests. GetManifestResource and
        /// CheckOverrideFile match resources by exact path under this root, so Initialize must run
        /// before PreUpdateCheck and DoUpdateCheck.
        /// </summary>
        private static string _downloadFilesBaseDir;
        private const string Deployer_Program_Name = "Deployer.exe";
        /// <summary>
        /// Used as appName for results the plugin builds itself (missing files, bad parameters,
        /// failed launch, retry code), as opposed to the per-component results reported by the
        /// deployer.
        /// </summary>
        private const string SOS_Installer_DisplayName = "Service OS Installer";
        /// <summary>
        /// Filler for version, log path and status fields that have no real value, for example the
        /// three statuses in NotifyDeployerStatus when the deployer produced no result list.
        /// </summary>
        private const string MeaninglessString = "Unknown";

        public const string LogRelativeDir = @"plugin/plugin.log";

        /// <summary>
        /// Mount point for the support partition. RetrieveSOSVer mounts it to read MainUI.exe or
        /// buildinfo.txt, and ensureDelNode mounts it to check delete targets; each unmounts it
        /// again after use.
        /// </summary>
        private static readonly string SosMP = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\sos\dellsupport");
        /// <summary>
        /// Mount point for the EFI system partition, used only by ensureDelNode to check ESP delete
        /// targets.
        /// </summary>
        private static readonly string ESPMP = Path.Combine(MainOSContents.ExcaliburDataFolder, @"plugin\sos\esp");

        /// <summary>
        /// Lowercase prefix that every ESP delete target must start with after being lowercased.
        /// Targets outside it are dropped by ensureDelNode.
        /// </summary>
        private const string SOSDirInESP = @"efi\torritix\sos";
        /// <summary>
        /// Together with PluginKeyPath, these are the only HKLM subtrees under which ensureDelNode
        /// keeps registry delete nodes for the Windows partition.
        /// </summary>
        private const string AgentKeyPath = @"SOFTWARE\TORRITIX\SARemediation";
        private const string PluginKeyPath = @"SOFTWARE\Wow6432Node\TORRITIX\SARemediation";

        /// <summary>
        /// Decided in DoUpdateCheck from the override file's silent-agent version range and sent to
        /// the host as option plugin.host.issilent. RefreshDownloadList repeats it, and
        /// IsOnlyBackgroundApp reads it; true there makes the deployer run in the background with
        /// -m.
        /// </summary>
        private bool _isSilentUpdateAgent;

        /// <summary>
        /// Telemetry period in minutes. The default of 4320 minutes is three days, which Initialize
        /// turns into 4320 * 60 * 1000 = 259,200,000 ms. A positive TelemetryUtilityInterval debug
        /// registry value replaces it.
        /// </summary>
        private int _telemetryinterval = 4320;

        #region Interface IDUPlugin implementation

        /// <summary>
        /// Cache that GetCredentials fills only after a password decrypts. While it is null, every
        /// call reads and decrypts the stored values again.
        /// </summary>
        private System.Net.NetworkCredential Credentials = null;

        private const int _manifestscaninterval = 1200000;// One Day 86400000, 1 week 604800000, every twenty minutes 1200000

        /// <summary>
        /// Age in whole days at which isPartLocalManExpired treats a local manifest as stale.
        /// </summary>
        private const int _intervalDay = 7;

        /// <summary>
        /// True while scanAndGenerateLocalManifest rewrites local manifests or a user-session
        /// deployer runs; DoUpdateCheck returns null or abandons file resolution when it sees it.
        /// It is volatile because DoUpdateCheck reads it without taking _mutex.
        /// </summary>
        private static volatile bool _genManifestInProgress = false;
        /// <summary>
        /// Lock shared by local manifest generation, by ParseLocalFullFiles in DoUpdateCheck and by
        /// the user-session deployer launch. While one of them holds it, the others cannot run.
        /// </summary>
        private static object _mutex = new object();
        /// <summary>
        /// Static, so Dispose on any instance disposes and clears it.
        /// </summary>
        static System.Timers.Timer _manifestTimer = null;

        /// <summary>
        /// Created by Initialize with AutoReset, so TelemetryScanTimerElapsed fires every
        /// _telemetryinterval minutes until Dispose disposes the timer.
        /// </summary>
        static System.Timers.Timer _telemetryTimer = null;

        /// <summary>
        /// The limit of 3 is used in two places. IsUpdateReady stops deferring after three
        /// requests, and DoUpdateCheck stops updating from the same manifest pair after three
        /// attempts unless unlimited updates are allowed.
        /// </summary>
        const int _maxReqCount = 3;
        /// <summary>
        /// CheckDownloadFailCount sends failure telemetry once, on the call that finds a stored
        /// count of exactly 3. It then moves the count to 4, so later failures are only logged.
        /// </summary>
        private const int MaxDownloadFailCount = 3;


        /// <summary>
        /// Set only by CheckBackendExptionInfo, to the version of the exception entry it accepts.
        /// </summary>
        public string ReleaseVersion { get; private set; }

        /// <summary>
        /// Name and version of the assembly that called Initialize. The static timer handler passes
        /// them as the first two arguments of TelemetryUtility.exe.
        /// </summary>
        private static string _name = "";

        private static string _version = "";

        /// <summary>
        /// SOS version parsed from the backend SOS manifest in DoUpdateCheck. It is reported as the
        /// version of a FAIL_LACK_FILE result and as TargetVersion in the deployer status file.
        /// </summary>
        private string _downloadedVersion;

        /// <summary>
        /// Reset and then set by GenBaseSOSDownloadInfo on every DoUpdateCheck. When true,
        /// DoUpdateCheck treats the SOS partition as valid, skips the SOS downgrade check and
        /// resolves files against SOSWIM instead of MainOS, and InitiateUpdate passes -ubs to the
        /// deployer.
        /// </summary>
        private bool _needUpdateBaseSOS;

        /// <summary>
        /// SOS version read before deployment, with the build number appended when required, and
        /// copied into the status that NotifyDeployerStatus writes. It keeps its earlier value when
        /// the downgrade check is skipped.
        /// </summary>
        private string _sosVersionBeforeUpgrade;

        /// <summary>
        /// Agent version read from the registry during DoUpdateCheck and reported next to the SOS
        /// version by NotifyDeployerStatus.
        /// </summary>
        private string _agentVersionBeforeUpgrade;

        /// <summary>
        /// Cleared by PreUpdateCheck, then loaded from the BaseSOS manifest by
        /// GetPostInstallToolInfo, which also stores its local path. InvokePostInstallTool runs it
        /// after the deployer. It is null whenever the manifest entry is missing or invalid.
        /// </summary>
        private PostInstallConfig _postInstallConfig;

        /// <summary>
        /// Runs once per process before the first instance or static member is used, so the log
        /// file is reset before Initialize writes to it.
        /// </summary>
        static DUPlugin()
        {
            //Clear the log file at very begining
            DUPluginAdapter.InitLogFile();

            LogWrapper.Logger.Info("DUPlugin()" + ":" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));           
        }

        /// <summary>
        /// Result of UpdateChecker.isSupported from Initialize. PreUpdateCheck returns null while
        /// it is false, so no update check happens on an unsupported platform.
        /// </summary>
        private bool isSupported = false;

        /// <summary>
        /// API used to let the host know if this DUP plugin is enabled(supported) on the platform
        /// </summary>
        /// <param name="downloadDir"></param>
        /// <returns>
        /// True - DUP plugin is enabled
        /// False- DUP plugin is NOT enabled
        /// </returns>
        public bool Initialize(string downloadDir = @"C:\temp\PrisaRix\downloads")
        {
            // The debugger attach and version logging come first, then the telemetry timer is
            // armed, then the platform ID and download root are stored for later manifest paths,
            // and only then is support checked. An unsupported platform starts agent removal on a
            // separate thread, but Initialize still runs the settings steps and returns false.
            ExcalDebugSwitcher.AttachToDebugger(UpdaterUtils.ShouldPluginAttachToDebugger());

            LogWrapper.Logger.Info(string.Format("Current Version of {0} is {1}.",
                Assembly.GetExecutingAssembly().ManifestModule.Name, Assembly.GetExecutingAssembly().GetName().Version));
            // Only a positive value replaces the default. A value of 0 or a missing value leaves
            // 4320 minutes.
            int temInterval=ExcalDebugSwitcher.getKeyAsInt(@"SOFTWARE\TORRITIX\SARemediation\Plugin\Debug",
                    "TelemetryUtilityInterval", 0);
            if (temInterval > 0)
            {
                _telemetryinterval = temInterval;
            }
            LogWrapper.Logger.Info(string.Format("DUPlugin Telemetry TelemetryInverval {0}",
                _telemetryinterval));

            // GetCallingAssembly reports the caller of Initialize rather than this plugin, so
            // _name and _version describe the loading assembly.
            AssemblyName assemblyName = Assembly.GetCallingAssembly().GetName();
            _name = assemblyName.Name;
            _version = assemblyName.Version.ToString();
            LogWrapper.Logger.Info(string.Format("DUPlugin name:{0} version:{1}", _name,_version));

            // Converts minutes to milliseconds; the default 4320 becomes 4320 * 60 * 1000 =
            // 259,200,000. Setting Enabled to true starts the recurring countdown, and
            // TelemetryDelayStart then calls Start on its own thread after an optional one-minute
            // wait.
            _telemetryTimer = new System.Timers.Timer(_telemetryinterval * 60 * 1000);//Millisecond
            _telemetryTimer.Elapsed += TelemetryScanTimerElapsed;
            _telemetryTimer.AutoReset = true; // recurring event
            _telemetryTimer.Enabled = true; 
            Thread CollectTelemetry = new Thread(TelemetryDelayStart);
            CollectTelemetry.Start();

            // The SMBIOS platform ID is converted and stored on ManifestConfig.PlatformID before
            // PreUpdateCheck builds any manifest name.
            var platformID = SMbios_utils.getPlatformID();
            ManifestConfig.PlatformID = UpdaterUtils.getPlatformID(platformID);

            // For the default downloadDir this yields
            // C:\temp\PrisaRix\downloads\SARemediation\DownloadFiles\ before normalization.
            _downloadFilesBaseDir = Utils.UnifyFileFullName(downloadDir + @"\SARemediation\DownloadFiles\");

            isSupported = UpdateChecker.isSupported();
            LogWrapper.Logger.Info("DUPlugin Initialize() isSupported:" + isSupported.ToString()+ ", platformID:" + platformID + ", baseDir:" + _downloadFilesBaseDir);
            // Removal runs on a background thread, so Initialize returns without waiting for the
            // uninstall to finish.
            if (!isSupported)
            {
                LogWrapper.Logger.Info("BIOS don't support SOS. Remove Agent");

                StartUninstallAgent();
            }

            // Both steps run again at the end of InitiateUpdate, so the BIOS connect URL and the
            // agent service start type follow the current settings file after each update.
            SetBiosConnectURL();
            CheckAgentServiceSetting();

            // Start wim health check
            WimHealthHelper.GetInstance().Start();

            return isSupported;
        }

        /// <summary>
        /// Thread body started by Initialize. In the test modes it deletes the multi-update and
        /// update-failed text files that CheckForTooManyUpdates and CheckDownloadFailCount write,
        /// optionally waits, and then starts the timer. Exceptions are logged here because an
        /// unhandled exception on a plain thread would end the process.
        /// </summary>
        private void TelemetryDelayStart()
        {
            try
            {
                if(Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestoreInWin) // for internal testing
                {
                    Txt_Utils.DeleteTxt(MainOSContents.LocalMultiUpdateTxt);
                    Txt_Utils.DeleteTxt(MainOSContents.LocalUpdateFailedTxt);
                }

                int telemetryUtilityDelay = ExcalDebugSwitcher.getKeyAsInt(@"SOFTWARE\TORRITIX\SARemediation\Plugin\Debug",
                    "TelemetryUtilityDelay", 0);
                // Only the exact value 1 causes a delay, and that delay is a fixed 60 seconds.
                if (1 == telemetryUtilityDelay)
                {
                    LogWrapper.Logger.Info(string.Format("DUPlugin Telemetry TelemetryUtilityDelay {0} mins",
                       telemetryUtilityDelay));
                    Thread.Sleep(60 * 1000);
                }
                _telemetryTimer.Start();
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("TelemetryDelayStart error: " + e);
            }
        }

        /// <summary>
        /// Returns true when a local manifest must be regenerated: the file is missing, larger than
        /// 500,000 bytes, or last written at least _intervalDay days ago. An oversized file is
        /// deleted, and the method returns true even if the delete fails. For example, a file
        /// written 8 days ago gives Days = 8 and true, while 6.9 days gives 6 and false.
        /// </summary>
        private static bool isPartLocalManExpired(string fileName)
        {
            bool result = false;

            if (File.Exists(fileName))
            {
                DateTime nowTime = DateTime.Now;
                DateTime LastChangeDateTime;
                FileInfo fileInfo = new FileInfo(fileName);
                long fileLength = fileInfo.Length;
                if(500000 < fileLength) // file is too big, might be corrupted
                {
                    LogWrapper.Logger.Fatal("isPartLocalManExpired Local manifest is too big, might be corrupted! File:" + fileName
                    + ", length:" + fileLength.ToString());
                    try
                    {
                        fileInfo.Delete();
                        LogWrapper.Logger.Info("isPartLocalManExpired Corrupted local manifest was removed. File:" + fileName
                            + ", length:" + fileLength.ToString());
                    }
                    catch(Exception e)
                    {
                        LogWrapper.Logger.Error("isPartLocalManExpired Failed to remove corrupted local manifest! File:" + fileName
                            + ", length:" + fileLength.ToString() + ", Exception:" + e);
                    }
                    result = true;
                }
                else
                {
                    LastChangeDateTime = fileInfo.LastWriteTime;
                    // TimeSpan.Days truncates, and Math.Abs below also counts write times in the
                    // future. A timestamp 10 days ahead of the clock therefore reads as expired as
                    // well.
                    int DataMofidyDays = new TimeSpan(nowTime.Ticks - LastChangeDateTime.Ticks).Days;
                    LogWrapper.Logger.Debug("isPartLocalManExpired fileName:" + fileName + ", DataMofidy days: " + DataMofidyDays);
                    if (Math.Abs(DataMofidyDays) >= _intervalDay)
                    {
                        result = true;
                    }
                }
            }
            else
            {
                result = true;
            }

            LogWrapper.Logger.Info(fileName + " to be update: " + result);

            return result;
        }

        /// <summary>
        /// Check the local manifest files, just after bootup
        /// </summary>
        /// <returns></returns>
        private bool IsUpdateReady()
        {
            // True means the update may proceed. When a local manifest is missing, the method
            // raises the stored request count and returns false until that count reaches
            // _maxReqCount, then returns true anyway. Stored counts 0, 1 and 2 become 1, 2 and 3
            // with false, and a stored 3 yields true. A negative stored count is treated as 0, and
            // any exception yields false.
            bool result = true;

            LogWrapper.Logger.Debug("CheckInitUpdateCheck() check local manifest files");
            try
            {
                foreach (Local.ManifestConfig minConf in Local.Manifests)
                {
                    if (!File.Exists(minConf.GetManifestPath()))
                    {
                        result = false;
                        break;
                    }
                }

                if(!result)
                {
                    int count = Utils.GetUpdateRequestCount();
                    LogWrapper.Logger.Debug("IsUpdateReady count: " + count); 
                    if (count < _maxReqCount)
                    {
                        count = count < 0 ? 0 : count;
                        Utils.SetUpdateRequestCount(count + 1);
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("CheckInitUpdateCheck():" + e);
                return false;
            }
            return result;
        }

        /// <summary>
        /// API to get the list of resources used for update check
        /// </summary>
        /// <returns>
        /// resources   :   Resource list that contain resource location and its local absolute path which will be used to retrieve manifests and binaries
        /// credentials :   Credentials to be used to download manifest package
        ///                 Currently we are using a non-auth scheme for downloads. Any value returned from this function will be ignored.
        /// </returns>
        public DownloadInfo PreUpdateCheck()
        {
            try
            {
                // Returns null to skip this cycle when the platform is unsupported, the system is
                // in OOBE, the support partition cannot be mounted, its space is below the
                // threshold or a WIM health check is running. An exception returns an empty
                // DownloadInfo instead. Otherwise each resource pairs a backend URL with a local
                // path under _downloadFilesBaseDir or its previous subfolder, and DoUpdateCheck
                // later matches these paths exactly.
                LogWrapper.Logger.Info("PreUpdateCheck: enter");
                List<ResourceInfo> resources = new List<ResourceInfo>();
                DownloadInfo packageDownloadInfo = new DownloadInfo();
                packageDownloadInfo.listResources = resources;
                packageDownloadInfo.applicationName = "SupportAssist OS Recovery Tools";

                packageDownloadInfo.credentials = GetCredentials();

                ResourceInfo resource = new ResourceInfo();

                ManifestType manType = ManifestType.BaseSOS;
                // The BaseSOS backend manifest is added before the gates below, but it only
                // reaches the host when every gate passes.
                resource.resourceLocation = ManifestConfig.GetBackendManifestName(manType, false);
                resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, _downloadFilesBaseDir);
                resources.Add(resource);

                if (!isSupported)
                {
                    LogWrapper.Logger.Info("BIOS don't support SOS. PreUpdateCheck exit");
                    return null;
                }

                if(!Utils.IsInUserMode())
                {
                    LogWrapper.Logger.Info("PreUpdateCheck: Don't need to check the update when OOBE stage");
                    return null;
                }

                // A nonzero result means the partition could not be mounted. The unmount call is
                // still made before returning.
                if(0 != sosinstaller.try_mount_dellsupport(true))
                {
                    LogWrapper.Logger.Error("PreUpdateCheck: Couldn't access DSP or is missing.");
                    sosinstaller.try_umount_dellsupport();
                    return null;
                }

                int minDSPMBThreshold;
                // The size check applies only when enabled, with the minimum in MB supplied
                // through the out parameter. For a threshold of 1024, an 800 MB partition ends the
                // cycle.
                if (Utils.IsSpaceCheckEnabled(out minDSPMBThreshold))
                {
                    long currentDSPSizeMB = sosinstaller.GetTorritixSupportPartitionSizeMB();
                    LogWrapper.Logger.Info("PreUpdateCheck: Current DSP partition size in MB: " + currentDSPSizeMB);
                    if (currentDSPSizeMB < minDSPMBThreshold)
                    {
                        LogWrapper.Logger.Info("PreUpdateCheck: DSP partition size is lesser than the min threshold of " + minDSPMBThreshold);
                        return null;
                    }
                }

                if (WimHealthHelper.GetInstance().IsInProgress())
                {
                    LogWrapper.Logger.Info("PreUpdateCheck: Wim health check is running.");
                    return null;
                }

                LogWrapper.Logger.Info("Platform exclude test preupdatechech");

                //the global settings backend file may not exist, try to get it if online
                resource = new ResourceInfo();
                // The override file may be absent on the backend. CheckOverrideFile treats a
                // missing entry as Passed.
                resource.resourceLocation = ManifestConfig.BackendBaseURL + "/" + DorviNor.MainOSContents.PropertyOverrides;
                resource.absolutePath = Path.Combine(_downloadFilesBaseDir, DorviNor.MainOSContents.PropertyOverrides);
                resources.Add(resource);

                manType = ManifestType.SOS;
                resource = new ResourceInfo();
                resource.resourceLocation = ManifestConfig.GetBackendManifestName(manType, false);
                resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, _downloadFilesBaseDir);
                resources.Add(resource);

                resource = new ResourceInfo();
                manType = ManifestType.Windows;
                resource.resourceLocation = ManifestConfig.GetBackendManifestName(manType, false);
                resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, _downloadFilesBaseDir);
                resources.Add(resource);

                // The previous release set mirrors the current one (override file, SOS manifest
                // and Windows manifest), so DoUpdateCheck can retry the whole check against it.
                var prelivedir = Path.Combine(_downloadFilesBaseDir, "previous");

                //the global settings backend file may not exist, try to get it if online
                resource = new ResourceInfo();
                resource.resourceLocation = ManifestConfig.BackendBaseURL + "/previous/" + DorviNor.MainOSContents.PropertyOverrides;
                resource.absolutePath = Path.Combine(prelivedir, DorviNor.MainOSContents.PropertyOverrides);
                resources.Add(resource);

                manType = ManifestType.SOS;
                resource = new ResourceInfo();
                // The second argument true selects the previous-release backend name, and the
                // local copy goes under the previous subfolder.
                resource.resourceLocation = ManifestConfig.GetBackendManifestName(manType, true);
                resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, prelivedir);
                resources.Add(resource);

                resource = new ResourceInfo();
                manType = ManifestType.Windows;
                resource.resourceLocation = ManifestConfig.GetBackendManifestName(manType, true);
                resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, prelivedir);
                resources.Add(resource);

                // The Drivers and BaseSOS manifests come from virtual backend URLs, and this
                // BaseSOS entry shares the local path of the first one. When base SOS update is
                // not disabled, IsExistKeyFile later requires both manifests to have been
                // downloaded.
                if (!UpdaterUtils.ShouldDisableBaseSOSUpdate())
                {
                    resource = new ResourceInfo();
                    manType = ManifestType.Drivers;
                    resource.resourceLocation = ManifestConfig.GetVirtualBackendManifestUrl(manType);
                    resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, _downloadFilesBaseDir);
                    resources.Add(resource);

                    resource = new ResourceInfo();
                    manType = ManifestType.BaseSOS;
                    resource.resourceLocation = ManifestConfig.GetVirtualBackendManifestUrl(manType);
                    resource.absolutePath = ManifestConfig.GetLocalManifestName(manType, _downloadFilesBaseDir);
                    resources.Add(resource);
                }

                // The post-install config is cleared so DoUpdateCheck reloads it. The local
                // partitions are then scanned synchronously, so fresh local manifests exist before
                // the host downloads and calls DoUpdateCheck.
                _postInstallConfig = null;
                this.scanAndGenerateLocalManifest();

                LogWrapper.Logger.Info("PreUpdateCheck: " + packageDownloadInfo);
                return packageDownloadInfo;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("Error occurs while doing PreUpdateCheck.");
                LogWrapper.Logger.Error("Error Message: " + e.Message);
                LogWrapper.Logger.Error("StackTrace: " + e.StackTrace);
                // An exception yields a DownloadInfo with no resources rather than null.
                return new DownloadInfo();
            }
        }


        /// <summary>
        /// Thread body for StartUninstallAgent. Failures are only logged because nothing waits on
        /// this thread.
        /// </summary>
        private void UninstallServiceAgent()
        {
            try
            {
                ServiceHelper.UninstallAgentFunc();
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("UninstallServiceAgent: " + e);
            }
        }

        private void StartUninstallAgent()
        {
            LogWrapper.Logger.Debug("StartUninstallAgent() start");
            Thread uninstallThread = new Thread(UninstallServiceAgent);
            uninstallThread.Start();
        }

        /// <summary>
        /// Counts consecutive cycles in which the current SOS or Windows manifest failed to
        /// download; URLs are compared case-insensitively, and other failed entries do not count. A
        /// cycle without such a failure resets a nonzero count to 0. The count rises from 0 to 3
        /// without telemetry. The cycle that finds 3 writes the DUP version and the failed URLs to
        /// the update-failed file and sends command 200, and counts above 3 are only logged.
        /// </summary>
        private void CheckDownloadFailCount(DownloadInfo manifestsFailed)
        {
            LogWrapper.Logger.Info("CheckDownloadFailCount manifestsFailed:" + manifestsFailed);
            bool hasFailedManifests = false;
            string downloadFailedUrl = string.Empty;
            if (manifestsFailed?.listResources != null && manifestsFailed != null && manifestsFailed.listResources.Count > 0)
            {
                var sosManifestName = ManifestConfig.GetBackendManifestName(ManifestType.SOS, false);
                var windowsManifestName = ManifestConfig.GetBackendManifestName(ManifestType.Windows, false);

                foreach (var resource in manifestsFailed.listResources)
                {
                    // check only for baseos and win app update manifests
                    if (string.Compare(resource.resourceLocation, sosManifestName, true) == 0
                        || string.Compare(resource.resourceLocation, windowsManifestName, true) == 0)
                    {
                        hasFailedManifests = true;
                        // Failed URLs are concatenated without a separator.
                        downloadFailedUrl += resource.resourceLocation;
                    }
                }
            }

            if (hasFailedManifests)
            {
                int count = Utils.GetDownloadFailCount();
                if (count < MaxDownloadFailCount)
                {
                    LogWrapper.Logger.Info(string.Format("Manifest Download Failed less than {0} times send", MaxDownloadFailCount));
                    Utils.SetDownloadFailCount(count + 1);
                }
                else if (count == MaxDownloadFailCount)
                {

                    #region In internal test mode(one useful test mode for our test team) Send failed telemetry even hourly
                    // In the test modes the count stays at 3, so each later failure reaches this
                    // branch again without sending anything.
                    if (Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestoreInWin)
                    {
                        LogWrapper.Logger.Info("Manifest Download Failed more than3 times, but telemetry is disabled.");
                        return;
                    }
                    #endregion In internal test mode(one useful test mode for our test team) Send failed telemetry even hourly

                    // Moving the count to 4 before notifying limits the telemetry to one send
                    // until a successful cycle resets the count.
                    Utils.SetDownloadFailCount(count + 1); // to avoid resetting FailCount to 0 when IQ01 failed temporarily
                    string fileListString = ""; // json format string

                    fileListString = GetDUPversion();
                    Txt_Utils.DeleteTxt(MainOSContents.LocalUpdateFailedTxt);
                    Txt_Utils.WriteToTxt(MainOSContents.LocalUpdateFailedTxt, fileListString);
                    Txt_Utils.WriteToTxt(MainOSContents.LocalUpdateFailedTxt, downloadFailedUrl);

                    LogWrapper.Logger.Info(string.Format("Manifest Download Failed more than {0} times send", MaxDownloadFailCount));
                    NotifyAgentService(200);
                }
                else
                {
                    LogWrapper.Logger.Info(string.Format("Manifest Download Failed more than {0} times not send", count));
                }
            }
            else
            {
                if (Utils.GetDownloadFailCount() != 0)
                {
                    Utils.SetDownloadFailCount(0);
                    LogWrapper.Logger.Info("Manifest Download Success and set key to 0");
                }
            }
        }

        /// <summary>
        /// Looks for the property-override file (current or previous set) among the downloaded
        /// resources and loads it as the UpdateRequirement returned through the out parameter. The
        /// loop runs backwards because the matching entry is removed from manifestsSuccessful in
        /// place, so later manifest lookups never see it. The entry is removed whether or not the
        /// platform is excluded. Paths are compared with case-sensitive Equals.
        /// </summary>
        OverrideFileCheck CheckOverrideFile(DownloadInfo manifestsSuccessful, out UpdateRequirement updateRequirement, bool isPrevious = false)
        {
            var result = OverrideFileCheck.Passed;
            updateRequirement = null;

            var backendOverrideFile = Path.Combine(isPrevious ?
                Path.Combine(_downloadFilesBaseDir, "previous") : _downloadFilesBaseDir,
                DorviNor.MainOSContents.PropertyOverrides);

            LogWrapper.Logger.Info("platform excluded checking, isPrevious:" + isPrevious + ". File: " + backendOverrideFile);

            string localoverrwidefile;
            //remove the global settings file from the download list in order to skip parsing backend manifest file for basesos.wim
            for (var i = manifestsSuccessful.listResources.Count - 1; i >= 0; i--)
            {
                localoverrwidefile = manifestsSuccessful.listResources[i].absolutePath;
                // A null path on any entry stops the check with SrcError, even when that entry is
                // unrelated to the override file.
                if(localoverrwidefile == null)
                {
                    LogWrapper.Logger.Fatal("ResourceInfo absolutpath is null");
                    return OverrideFileCheck.SrcError;
                }

                if (backendOverrideFile.Equals(localoverrwidefile))
                {
                    LogWrapper.Logger.Debug("check override file info.");
                    updateRequirement = UpdateRequirement.GetInstanceFromFile(localoverrwidefile);
                    if (updateRequirement != null && updateRequirement.IsExcluded)
                    {
                        LogWrapper.Logger.Info("platform is " + updateRequirement.BisoID + ", it is excluded by " + localoverrwidefile);
                        result = OverrideFileCheck.BlockList;
                    }

                    //remove the global settings file from the download list in order to skip parsing backend manifest file for basesos.wim
                    manifestsSuccessful.listResources.RemoveAt(i);
                }
            }

            LogWrapper.Logger.Info("platform excluded result:" + result);
            return result;
        }

        /// <summary>
        /// Finds the downloaded resource whose absolutePath equals the expected local manifest path
        /// for the given type, under the base directory or its previous subfolder. The first match
        /// wins, and the result is null when that manifest was not downloaded.
        /// </summary>
        ResourceInfo GetManifestResource(DownloadInfo manifestsSuccessful, ManifestType type, bool isPrevious = false)
        {
            ResourceInfo result = null;

            var localDir = !isPrevious ? _downloadFilesBaseDir : Path.Combine(_downloadFilesBaseDir, "previous");
            var supportMan = ManifestConfig.GetLocalManifestName(type, localDir);
            LogWrapper.Logger.Info(string.Format("GetManifestResource type: {0}, file: {1}", supportMan, isPrevious));

            string localmanfile;
            foreach (var resinfo in manifestsSuccessful.listResources)
            {
                localmanfile = resinfo.absolutePath;
                if (supportMan.Equals(localmanfile))
                {
                    result = resinfo;
                    break;
                }
            }

            if(result == null)
            {
                LogWrapper.Logger.Info("GetManifestResource() failed: " + supportMan);
            }

            return result;
        }

        /// <summary>
        /// Applies one backend manifest's gates in order: OS version range, supported locale list,
        /// parsing of its full file list into partitionFileListMngs, and finally the minimum DUP
        /// version, which the override file can replace. Failing an early gate returns false
        /// without touching the lists. Failing the DUP version clears the backend files already
        /// added: for every non-Windows partition when isSOS is true, or only for the Windows
        /// partition when it is false.
        /// </summary>
        bool CheckBackendManifest(UpdateRequirement updateRequirement, ref List<PartitionFileListManage> partitionFileListMngs, string file, bool isSOS = true)
        {
            bool err;
            var pass = true;

            LogWrapper.Logger.Info("CheckBackendManifest: " + file);
            // First do the backend OS range check to quickly get out  
            if ( !ResolveOSVersion.VerifyBackendOSRange(updateRequirement, file, out err))
            {
                pass = false;
                if (err)
                {
                    LogWrapper.Logger.Error("DoUpdateCheck OS version, pare error, manifest:" + file);
                } else
                {
                    LogWrapper.Logger.Info("DoUpdateCheck OS version isn't matched for manifest:" + file);
                }
                return (pass);
            }

            Version minDUPVer;
            SupportedLangFilter langFilter = null;

            // IsSupportAllLocale is tested first, so the filter is consulted only when the
            // manifest limits locales. The comparison uses the installed UI culture name, such as
            // en-US.
            pass = SupportedLocalesParser.ParseBackendLocaleList(file, ref langFilter);
            if (pass)
            {
                if (!SupportedLocalesParser.IsSupportAllLocale
                    && !langFilter.Qualify(System.Globalization.CultureInfo.InstalledUICulture.Name))
                {
                    LogWrapper.Logger.Error("DoUpdateCheck current operating system is not in supported locale list, stop updating!");
                    pass = false;
                }
                else
                {
                    pass = ResolveFileList.ParseBackendFullFiles(file, partitionFileListMngs, out minDUPVer);
                    if (!pass)
                    {
                        LogWrapper.Logger.Error("DoUpdateCheck Parse backend full files failed for manifest:" + file);
                    } 
                    else
                    {
                        //step-9, filter review
                        if (updateRequirement != null && updateRequirement.DUPMinVersion != null)
                        {
                            LogWrapper.Logger.Debug("Required Min DUP version is overrode, oldValue=" + (minDUPVer == null ? "Null" : minDUPVer.ToString()) + ", newValue=" + updateRequirement.DUPMinVersion.ToString());
                            minDUPVer = updateRequirement.DUPMinVersion;
                        }
                        pass = isSupportedUpdate(minDUPVer);
                        if(!pass)
                        {
                            foreach (PartitionFileListManage partMng in partitionFileListMngs)
                            {
                                if(isSOS && partMng.Type != PartitionType.Windows)
                                {
                                    partMng.FullBackendFiles.Clear();
                                }
                                else if(!isSOS && partMng.Type == PartitionType.Windows)
                                {
                                    partMng.FullBackendFiles.Clear();
                                }
                            }
                        }
                    }
                }
            }

            return pass;
        }

        /// <summary>
        /// Fallback used when both release sets failed the version check. It reads the exception
        /// entries from the SOS manifest and accepts the first entry that is not older than the
        /// installed SOS (unless downgrades are allowed), whose minimum DUP version is met and
        /// whose locale limits fit. The accepted version becomes the backend release path and
        /// ReleaseVersion. A missing file or no matching entry returns false.
        /// </summary>
        private bool CheckBackendExptionInfo(string file)
        {
            var result = false;
            var parseResult = false;

            if (!File.Exists(file))
            {
                LogWrapper.Logger.Warn("CheckBackendExptionInfo() miss menifest file:" + file);
                return false;
            }

            LogWrapper.Logger.Info("CheckBackendExptionInfo() enter: " + file);
            List<BackendUpInfo> backendUpInfos;
            parseResult = SOSRelException.ParseSOSBackendFileException(file, out backendUpInfos);
            try
            {
                if (parseResult && backendUpInfos?.Count > 0)
                {
                    foreach (BackendUpInfo backendUpInfo in backendUpInfos)
                    {
                        if (!UpdaterUtils.AllowDowngradeSOS())
                        {
                            var baVer = new ExcaliburVersion(backendUpInfo.Version);
                            var osVersion = RetrieveSOSVer();
                            osVersion = AppendBuildNumber(osVersion);
                            if (osVersion != null)
                            {
                                LogWrapper.Logger.Info("Current sos version" + osVersion + " Backend SOS version: " + backendUpInfo.Version);

                                parseResult = new ExcaliburVersion(osVersion).CompareTo(baVer) <= 0;
                            }
                        }

                        if (parseResult &&
                            isSupportedUpdate(backendUpInfo.MinDUPVer) &&
                            (backendUpInfo.IsNoLocaleLimit
                            || backendUpInfo.LangFilter.Qualify(System.Globalization.CultureInfo.InstalledUICulture.Name)))
                        {
                            result = true;
                            ManifestConfig.SetBackendRelPath(backendUpInfo.Version);
                            ReleaseVersion = backendUpInfo.Version;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Logger.Error("CheckBackendExptionInfo: " + exc);
            }

            return result;
        }

        /// <summary>
        /// API to perform the actual update check
        /// </summary>
        /// <param name="manifestsSuccessful"></param> Manifests already downloaded by the host
        /// <param name="manifestsFailed"></param> Manifests which failed to be downloaded
        /// <returns>
        /// downloadInfo :   List of resources includes both manifests and binaries that need to be downloaded by the host to proceed with update
        ///                  If there is no update available for any reason, this should be a NULL or empty list
        ///                  Once the download is complete, the downloaded files should be placed at absolutePath specified in the resource location
        /// credentials :   Credentials to be used to download any resource in your downloadInfo list
        ///                 Currently we are using a non-auth scheme for downloads. Any value returned from this function will be ignored.
        /// </returns>
        public DownloadInfo DoUpdateCheck(DownloadInfo manifestsSuccessful, DownloadInfo manifestsFailed)
        {
            // First adds the post-install tool and base SOS resources. It then checks the SOS
            // manifest of the current release and, if that fails, of the previous release,
            // followed by the Windows manifest from the same set. Next it compares backend and
            // local file lists, prunes delete nodes, writes the deployer manifest and appends the
            // files to download. Several outcomes instead uninstall the agent, do nothing or
            // record an exception release, and return the partly built packageDownloadInfo.
            LogWrapper.Logger.Info("DoUpdateCheck manifestsSuccessful:" + manifestsSuccessful);
            
            DownloadInfo packageDownloadInfo = null;

            // Without any downloaded manifest there is nothing to compare.
            if (manifestsSuccessful == null || manifestsSuccessful.listResources == null 
                || 0 >= manifestsSuccessful.listResources.Count)
            {
                LogWrapper.Logger.Error("DoUpdateCheck manifestsSuccessful is invalid, stop updating!");
                return null;
            }

            // IsExistKeyFile requires the current SOS or Windows manifest and, unless base SOS
            // update is disabled, both the Drivers and BaseSOS manifests.
            if (!IsExistKeyFile(manifestsSuccessful, false))
            {
                LogWrapper.Logger.Warn("SOS manifest file & Windows manifest file all not existing, stop updating!");
                return null;
            }

            // GenBaseSOSDownloadInfo reads the installed base SOS version from this local
            // manifest, so a missing file stops the check.
            var local_basesos_file = MainOSContents.GetPartLocalManPath("BASESOS");
            if (!File.Exists(local_basesos_file))
            {
                LogWrapper.Logger.Warn("BASESOS local manifest file is missing, stop updating!");
                return null;
            }

            // Checked without the lock. A scan or user-session deployer in progress makes this
            // cycle return null.
            if(_genManifestInProgress)
            {
                LogWrapper.Logger.Warn("Plugin is generating the manifest. Aborting update checks for now.");
                return null;
            }

            // The post-install tool is added first, then the base SOS drivers and sources. A false
            // return means a required base SOS item is missing while no base SOS is installed
            // locally. In that case whatever was gathered is returned without any file comparison.
            GenCustomActionDownloadInfo(ref packageDownloadInfo, manifestsSuccessful);
            var toContinueCheckUpdates = GenBaseSOSDownloadInfo(ref packageDownloadInfo, manifestsSuccessful, local_basesos_file);
            if(!toContinueCheckUpdates)
            {
                LogWrapper.Logger.Error("GenBaseSOSDownloadInfo stop the update process as missed some key information!");
                return packageDownloadInfo;
            }

            // One list per partition, shared by the SOS and Windows manifest checks (which fill
            // backend files) and by ParseLocalFullFiles (which fills local files) before
            // ResolveUpdatedAndObsoleteFiles compares them.
            var partitionFileListMngs = PartitionFileListManage.createFullPartitionList();

            // hasSame false means a manifest failed to verify or parse, and the call returns null.
            // needRemove marks a block-listed platform for agent removal, and hasExcluded records
            // that an SOS manifest was found. inBlockList prevents the exception-file fallback,
            // versionCheckResult ends the loop, and isPrevious selects the previous release set.
            bool hasSame = true;
            bool needRemove = false;
            bool hasExcluded = false;
            bool inBlockList = false;
            bool versionCheckResult = false;
            var isPrevious = false;
            UpdateRequirement updateRequirement = null;
            bool isValidWinRE;

            bool isValidPartSOS;
            // A base SOS update rebuilds the SOS WIM, so the partition is treated as valid without
            // checking it.
            if (_needUpdateBaseSOS)
            {
                isValidPartSOS = true;
            }
            else
            {
                isValidPartSOS = WimScanner.IsValidPartition(WimScanner.CompID.SOS);
            }

            // Download-failure telemetry is tracked only while an SOS partition is present or is
            // being rebuilt.
            if (isValidPartSOS)
            {
                CheckDownloadFailCount(manifestsFailed);
            }

            // Runs at most twice: first with the current release set and, if its check fails, with
            // the previous one. A failure on the previous pass breaks out with versionCheckResult
            // still false. For example, a current manifest older than the installed SOS fails the
            // downgrade check, and the previous set is tried next.
            while (!versionCheckResult)
            {
                //check the global settings manifest file first, if force to install previous, parse the previous files
                var overrCheck = CheckOverrideFile(manifestsSuccessful, out updateRequirement, isPrevious);
                if(overrCheck == OverrideFileCheck.Passed)
                {
                    needRemove = false;
                    ResourceInfo backendSupportMan = GetManifestResource(manifestsSuccessful, ManifestType.SOS, isPrevious);
                    if (backendSupportMan != null)
                    {
                        //step-8, check backend support manifest's OS Min/Max Version
                        hasExcluded = true;
                        var file = backendSupportMan.absolutePath;
                        if (file == null)
                        {
                            return packageDownloadInfo;
                        }

                        file.Substring(file.LastIndexOf('\\') + 1).ToLower();
                        // A manifest that fails verification sets hasSame to false, which breaks
                        // the loop and makes the call return null.
                        hasSame = UpdateChecker.verifyManifest(file, false);

                        if (hasSame)
                        {
                            //check the DUP up limmit
                            ExcaliburVersion versionInMan;
                            hasSame = ResolveFileList.ParseSOSVersionInfo(file, out versionInMan);
                            if (versionInMan != null)
                            {
                                // Kept even when later checks fail, so failure results can still
                                // name the downloaded version.
                                _downloadedVersion = versionInMan.ToString();
                            }

                            if (hasSame && !UpdaterUtils.AllowDowngradeSOS() && !_needUpdateBaseSOS) // baseos are maintained by us, so main os update is always safe
                            {
                                // do the downgrade checking
                                var osVersion = RetrieveSOSVer();
                                osVersion = AppendBuildNumber(osVersion);
                                _sosVersionBeforeUpgrade = osVersion;

                                if (osVersion != null)
                                {
                                    LogWrapper.Logger.Info("Current sos version" + osVersion + " Backend SOS version: " + versionInMan);
                                    ExcaliburVersion osVer;
                                    if (ExcaliburVersion.TryParse(osVersion, out osVer))
                                    {
                                        versionCheckResult = osVer.CompareTo(versionInMan) <= 0;
                                    }
                                    else
                                    {
                                        LogWrapper.Logger.Error(string.Format("Cannot compare Backend SOS version {0} to Current sos version {1}. ", versionInMan, osVersion));
                                        versionCheckResult = false;
                                    }
                                }
                                else
                                {
                                    // An unknown installed SOS version does not block the update.
                                    LogWrapper.Logger.Debug("Cannot retrieve SOS version, continue to check.");
                                    versionCheckResult = true;
                                }
                            }
                            else
                            {
                                versionCheckResult = true;
                            }

                            _agentVersionBeforeUpgrade = ApplicationInfoHelper.GetApplicationVersionFromOnlineRegistry(
                               MainOSContents.Publisher, new string[] { MainOSContents.WinServiceAppName });
                        }

                        if (!hasSame)
                        {
                            break;
                        }

                        if (versionCheckResult)
                        {
                            //step-9, filter review
                            versionCheckResult = CheckBackendManifest(updateRequirement, ref partitionFileListMngs, file);
                        }
                    }
                    else
                    {
                        //neither win supported manifest nor sos supported manifest is found in backend, stop at here, no update
                        hasSame = true;
                        if (!isPrevious)
                        {
                            needRemove = false;
                            hasExcluded = false;
                        }
                    }
                }
                else
                {
                    // SrcError returns at once. BlockList on the current pass marks the platform
                    // for removal, while on the previous pass it changes no flag.
                    if(overrCheck == OverrideFileCheck.SrcError)
                    {
                        return packageDownloadInfo;
                    } else if(overrCheck == OverrideFileCheck.BlockList)
                    {
                        LogWrapper.Logger.Info("platform is in block list");
                        if (!isPrevious)
                        {
                            inBlockList = true;
                            needRemove = true;
                            hasExcluded = false;
                        }
                    }

                }

                // if the first attempt fails, retry once again with the previous manifests
                if (!versionCheckResult)
                {
                    if (isPrevious)
                    {
                        break;
                    }
                    isPrevious = true;
                }
            }

            LogWrapper.Logger.Debug("SOSCheck result, file condition ispassed: " + versionCheckResult + ", file format parsed:" + hasSame);
            LogWrapper.Logger.Debug("Excalibur SOS support:" + hasExcluded + " mount " + isValidPartSOS);

            // A failed verification returns null. A block-listed platform, or a missing SOS
            // manifest with no valid SOS partition, clears the backend release path and starts
            // agent removal. A missing SOS manifest with a valid partition only clears the path.
            // When both version checks failed, the next step falls back to the exception file.
            if (!hasSame)
            {
                return null;
            }
            else if (needRemove || (!hasExcluded && !isValidPartSOS))
            {
                LogWrapper.Logger.Debug("Don't support SOS. Remove Agent");
                ManifestConfig.ClearbackendRelPath();
                StartUninstallAgent();
                return packageDownloadInfo;
            }
            else if(!hasExcluded)
            {
                LogWrapper.Logger.Info("Don't support SOS. Donothing");
                ManifestConfig.ClearbackendRelPath();
                return packageDownloadInfo;
            }

            // Unless the platform is block-listed, the exception entries in the current SOS
            // manifest may set a specific release path through CheckBackendExptionInfo. Either
            // way, this cycle returns without comparing files.
            if (!versionCheckResult)
            {
                //check the backend exception file, if no specific releaes version can be used for this platform
                LogWrapper.Logger.Debug("SOS manifest exceptions in blocklist: " + needRemove);
                if (!inBlockList)
                {
                    var manFile = ManifestConfig.GetLocalManifestName(ManifestType.SOS, _downloadFilesBaseDir);
                    versionCheckResult = CheckBackendExptionInfo(manFile);
                    if (!versionCheckResult)
                    {
                        ManifestConfig.ClearbackendRelPath();
                    }
                }
                return packageDownloadInfo;
            }

            if (versionCheckResult)
            {
                // The Windows manifest is taken from the same release set that passed the SOS
                // check. When it is missing, only the SOS-side files are compared.
                ResourceInfo winAplManifest = GetManifestResource(manifestsSuccessful, ManifestType.Windows, isPrevious);

                if (winAplManifest != null)
                {
                    needRemove = false;
                    hasExcluded = true;
                    LogWrapper.Logger.Debug("Doupdatecheck() check windows applciation");
                    var file = winAplManifest.absolutePath;
                    if (file == null)
                    {
                        return packageDownloadInfo;
                    }
                    file.Substring(file.LastIndexOf('\\') + 1).ToLower();
                    hasSame = UpdateChecker.verifyManifest(file, false);
                    if (hasSame)
                    {
                        hasSame = CheckBackendManifest(updateRequirement, ref partitionFileListMngs, file);
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("DoUpdatecheck() can't find winidows manifest file! isPrevious:" + isPrevious);
                }
            }

            // If the combined SOS and Windows manifest hash equals the last update's signature,
            // three recorded attempts on it stop further updates unless unlimited updates are
            // allowed.
            bool isSameAsLastManifest = false;
            if (hasSame)
            {
                isSameAsLastManifest = IsSameManifestAsLast(manifestsSuccessful, isPrevious);
                if (isSameAsLastManifest && !UpdaterUtils.ShouldAllowUnlimitedUpdates())
                {
                    int count = UpdaterUtils.GetCountOfUpdateAttempts();
                    if (count >= _maxReqCount)
                    {
                        LogWrapper.Logger.Info(string.Format("Disabling updates on this build as we tried {0} times already. It's more than max threshold for this manifest", count));
                        return packageDownloadInfo;
                    }
                }

                // Local manifests are parsed under the same lock the scanner holds. If a scan is
                // already flagged, file resolution is abandoned for this cycle.
                if (_genManifestInProgress)
                {
                    LogWrapper.Logger.Warn("DoUpdateCheck give up update because local manifests are being generated!");
                    hasSame = false;
                }
                else
                {
                    lock (_mutex)
                    {
                        hasSame = ResolveFileList.ParseLocalFullFiles(partitionFileListMngs);
                        LogWrapper.Logger.FatalIf(hasSame, "DoUpdateCheck ParseLocalFullFiles failed!");
                    }
                }

                if (hasSame) 
                {
                    // A base SOS update resolves against the SOS WIM partition type; otherwise
                    // files are resolved against MainOS.
                    if (_needUpdateBaseSOS)
                    {
                        hasSame = ResolveFileList.ResolveUpdatedAndObsoleteFiles(partitionFileListMngs, isPrevious, PartitionType.SOSWIM);
                    }
                    else
                    {
                        hasSame = ResolveFileList.ResolveUpdatedAndObsoleteFiles(partitionFileListMngs, isPrevious, PartitionType.MainOS);
                    }
                    LogWrapper.Logger.FatalIf(hasSame, "DoUpdateCheck ResolveUpdatedAndObsoleteFiles failed!");
                    if (hasSame)
                    {
                        //if WinRE partition is not exist, force Deployer to no scan. Adapt situation that no SOS or winRE partition
                        isValidWinRE = WimScanner.IsValidPartition(WimScanner.CompID.WRE);

                        LogWrapper.Logger.Info("DoUpdateCheck isValidPartSOS:" + isValidPartSOS + ", isValidWinRE:" + isValidWinRE);
                        foreach(PartitionFileListManage partMng in partitionFileListMngs)
                        {
                            if(!isValidPartSOS && (partMng.Type == PartitionType.TorritixSupport ||
                                partMng.Type == PartitionType.ESP ||
                                partMng.Type == PartitionType.SOSWIM)
                                || (!isValidWinRE && partMng.Type == PartitionType.WINREWIM))
                            {
                                partMng.Reset();
                                LogWrapper.Logger.Info("DoUpdateCheck cleared invlid partition files. Type: " + partMng.Type);
                            }
                        }

                        // Prunes delete nodes down to targets that exist and are allowed before
                        // the deployer manifest is written.
                        ensureDelNode(partitionFileListMngs);

                        Directory.CreateDirectory(_downloadFilesBaseDir);
                        // The deployer manifest is written into the download root, which is the
                        // directory InitiateUpdate later passes to Deployer.exe.
                        hasSame = ResolveFileList.BuildManifestForDeployer(_downloadFilesBaseDir, partitionFileListMngs, isPrevious);
                        LogWrapper.Logger.FatalIf(hasSame, "DoUpdateCheck BuildManifestForDeployer failed!");
                        if(hasSame)
                        {
                            //generate download list
                            GenDownloadInfo(ref packageDownloadInfo, partitionFileListMngs, isSameAsLastManifest, isPrevious);
                            // The silent flag is computed only when an override file supplied an
                            // UpdateRequirement; otherwise it keeps its prior value.
                            if(packageDownloadInfo != null && updateRequirement != null)
                            {
                                _isSilentUpdateAgent = IsSilentUpdateAgent(updateRequirement);
                                packageDownloadInfo.options["plugin.host.issilent"] = _isSilentUpdateAgent.ToString();
                                LogWrapper.Logger.Info("options " + "plugin.host.issilent" + ":" + _isSilentUpdateAgent);
                            }
                        }
                    }
                }
            }

            // Adds the SOS release metadata whenever the result lists any resources.
            AttachSOSMetadata(packageDownloadInfo, manifestsSuccessful, isPrevious);

            LogWrapper.Logger.Info("DoUpdateCheck: isSuccessful:" + hasSame + ", updated files:" + getFilesCount(packageDownloadInfo));
            LogWrapper.Logger.Info("DoUpdateCheck: " + packageDownloadInfo);

            return packageDownloadInfo;
        }

        /// <summary>
        /// Copies the SOS release version and release date from the backend SOS manifest into the
        /// download options, but only when resources are listed. Failures are logged, not thrown.
        /// </summary>
        private void AttachSOSMetadata(DownloadInfo downloadInfo, DownloadInfo manifestList, bool isPrevious)
        {
            if (downloadInfo != null)
            {
                if (downloadInfo.listResources?.Count > 0)
                {
                    try
                    {                        
                        // At this point it's possible that some files are downloaded. 
                        //so there is no use of error filtering here. Errors will be handled in deployment phase.

                        var manInfo = GetManifestResource(manifestList, ManifestType.SOS, isPrevious);
                        if (manInfo != null)
                        {
                            var rv = ManifestConfig.GetBackendSOSVersion(manInfo.absolutePath);
                            if (rv != null)
                            {
                                downloadInfo.options["sos.release.version"] = rv.ToString();
                            }

                            var rd = ManifestConfig.GetBackendSOSReleaseDate(manInfo.absolutePath);
                            if (rd != null && rd.HasValue)
                            {
                                downloadInfo.options["sos.release.date"] = rd.Value.ToString();
                            }
                        }
                    }
                    catch(Exception em)
                    {
                        LogWrapper.Logger.Fatal("AttachSOSMetadata failed with exception:" + em);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the post-install tool entry from the current BaseSOS manifest. When the entry is
        /// valid, it builds a resource under the BaseSOS config's BackendURLComponentPath in the
        /// download root, with the entry's signature and size, and stores the same local path on
        /// the config for InvokePostInstallTool. An invalid entry clears _postInstallConfig and
        /// returns null.
        /// </summary>
        private ResourceInfo GetPostInstallToolInfo(DownloadInfo manifestList)
        {
            ResourceInfo ret = null;
            var manInfo = GetManifestResource(manifestList, ManifestType.BaseSOS, false);
            if (manInfo != null)
            {
                _postInstallConfig = PostInstallConfig.InitFrom(manInfo.absolutePath);
                if(_postInstallConfig != null)
                {
                    if(_postInstallConfig.isValid())
                    {
                        var cfg = ManifestConfig.GetManifestConfig(ManifestType.BaseSOS);

                        ret = new ResourceInfo();
                        ret.absolutePath = Utils.UnifyFileFullName(_downloadFilesBaseDir + cfg.BackendURLComponentPath + @"\" + _postInstallConfig.Path);
                        ret.resourceLocation = cfg.GenerateBackendURL(_postInstallConfig.Path, false);
                        ret.signature = _postInstallConfig.Signature;
                        ret.resourceSize = _postInstallConfig.PostInstallToolSize;

                        _postInstallConfig.PostInstallToolLocalPath = ret.absolutePath;
                    }
                    else
                    {
                        _postInstallConfig = null;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs after the deployer, from InitiateUpdate's finally block. A nonzero return is only
        /// logged and does not change the install results.
        /// </summary>
        private void InvokePostInstallTool()
        {
            if(_postInstallConfig?.isValid() ?? false)
            {
                int res = _postInstallConfig.Run(null);
                if(res != 0)
                {
                    LogWrapper.Logger.Error(string.Format("Error launching post install tool {0} with error code {1}: ",
                        _postInstallConfig.PostInstallToolLocalPath, res));
                }
            }
        }

        /// <summary>
        /// Silent agent update is allowed when the installed SOS version lies inside the override's
        /// silent-agent range, where each bound is optional. With min 1.0 and max 2.0, installed
        /// 1.5 gives true and 2.1 gives false. No bounds at all gives false, and an unknown
        /// installed version leaves the result true.
        /// </summary>
        private bool IsSilentUpdateAgent(UpdateRequirement ur)
        {
            bool result = true;
            if (ur.SilentAgentMaxVersion == null && ur.SilentAgentMinVersion == null)
            {
                LogWrapper.Logger.Info("silentagent max version and silentagent min version are both null");
                result = false;
            }
            else
            {
                string BaVersion = RetrieveSOSVer();
                if (!string.IsNullOrEmpty(BaVersion))
                {
                    var baversion = new Version(BaVersion);
                    if (ur.SilentAgentMinVersion != null && baversion.CompareTo(ur.SilentAgentMinVersion) < 0)
                    {
                        result = false;
                    }
                    if (result && ur.SilentAgentMaxVersion != null && baversion.CompareTo(
                        ur.SilentAgentMaxVersion) > 0)
                    {
                        result = false;
                    }
                }
            }
            LogWrapper.Logger.Info("IsSilentUpdateAgent returns " + result);
            return result;
        }

        /// <summary>
        /// Hashes the Windows and SOS manifests together and compares the result with the signature
        /// stored by the last update. An empty hash never matches.
        /// </summary>
        private bool IsSameManifestAsLast(DownloadInfo manifestList, bool isPrevious)
        {
            bool result = false;
            string curSignature = null;

            var sourceFile = GetManifestResource(manifestList, ManifestType.Windows, isPrevious);
            var destFile = GetManifestResource(manifestList, ManifestType.SOS, isPrevious);
            curSignature = BackendManifestsCopy.GenCombinedFilesHash(sourceFile?.absolutePath, destFile?.absolutePath);

            string signature = UpdaterUtils.GetLastUpdateSignature();
            if (!string.IsNullOrEmpty(curSignature) && string.Equals(signature, curSignature))
            {
                result = true;
            }
            LogWrapper.Logger.Info("IsSameManifestAsLast result: " + result + ", hash value:" + curSignature);
            return result;
        }

        /// <summary>
        /// Adds one resource per updated file, with URL, MD5 and size, saved under the partition's
        /// local path in the download root. It also decides whether delete nodes require a manifest
        /// to be listed. Partitions other than the WinRE WIM count when they have any delete node;
        /// when the manifests match the last update, only nodes not tied to a new release count.
        /// </summary>
        private void GenDownloadInfo(ref DownloadInfo packageDownloadInfo, 
            List<PartitionFileListManage> partitionFileListMngs, bool isSameManifest,
            bool isPrevious = false)
        {
            List<ResourceInfo> rsouceList = null;
            if (packageDownloadInfo != null)
            {
                rsouceList = packageDownloadInfo.listResources;
            }
            
            if(rsouceList == null)
            {
                rsouceList = new List<ResourceInfo>();
            }

            if (partitionFileListMngs == null)
            {
                return;
            }

            bool? toCopyManifests = false;

            foreach (PartitionFileListManage partition in partitionFileListMngs)
            {
                var updatedFiles = partition.UpdatedFiles;

                if (updatedFiles != null && 0 < updatedFiles.Count)
                {
                    foreach (BackendFileInfo mrFile in updatedFiles)
                    {
                        ResourceInfo resource = new ResourceInfo();
                        resource.absolutePath = partition.GetLocalSavedFileFullPath(_downloadFilesBaseDir, mrFile);
                        resource.resourceLocation = mrFile.FileInfo.URL;
                        resource.signature = mrFile.FileInfo.MD5;
                        resource.resourceSize = mrFile.FileInfo.Size;

                        rsouceList.Add(resource);
                    }
                }

                // Once one partition yields true, later partitions are not re-evaluated, so a
                // false result cannot overwrite it.
                if (partition.Type != PartitionType.WINREWIM && !toCopyManifests.GetValueOrDefault())
                {
                    if (isSameManifest)
                    {
                        toCopyManifests = partition.DelNodesList?.Any((node) => { return !node.IfNewRelease; });
                    } else
                    {
                        toCopyManifests = partition.DelNodesList?.Any();
                    }
                }

            }

            LogWrapper.Logger.Debug("GenDownloadInfo() delenode action " + toCopyManifests);
            // When there is no file to download but deletions are pending, one manifest already on
            // disk is listed with its MD5: the Windows manifest, else the SOS manifest, else the
            // override file. This leaves the list non-empty.
            if (!rsouceList.Any() && toCopyManifests.GetValueOrDefault())
            {
                var localfolder = isPrevious ?
                    Path.Combine(_downloadFilesBaseDir, "previous") : _downloadFilesBaseDir;

                string supportMan = null;

                var resource = new ResourceInfo();
                var type = ManifestType.Windows;
                supportMan = ManifestConfig.GetLocalManifestName(
                        type, localfolder);

                if (File.Exists(supportMan))
                {
                    resource.absolutePath = supportMan;
                    resource.resourceLocation = ManifestConfig.GetBackendManifestName(type, false);
                    resource.signature = Utils.GenerateMD5FromFile(supportMan);
                    rsouceList.Add(resource);
                } else
                {
                    type = ManifestType.SOS;
                    supportMan = ManifestConfig.GetLocalManifestName(
                        type, localfolder);

                    if (File.Exists(supportMan))
                    {
                        resource.absolutePath = supportMan;
                        resource.resourceLocation = ManifestConfig.GetBackendManifestName(type, false);
                        resource.signature = Utils.GenerateMD5FromFile(supportMan);
                        rsouceList.Add(resource);
                    } else
                    {
                        supportMan = Path.Combine(localfolder, MainOSContents.PropertyOverrides);
                        if (File.Exists(supportMan))
                        {
                            resource.absolutePath = supportMan;
                            resource.resourceLocation = ManifestConfig.BackendBaseURL + "/" + MainOSContents.PropertyOverrides;
                            resource.signature = Utils.GenerateMD5FromFile(supportMan);
                            rsouceList.Add(resource);
                        }
                    }
                }
            }

            // A new DownloadInfo is created only when none exists. When packageDownloadInfo
            // already has a list, the resources above were appended to that list in place.
            if (packageDownloadInfo == null)
            {
                packageDownloadInfo = new DownloadInfo();
                packageDownloadInfo.listResources = rsouceList;
                packageDownloadInfo.applicationName = "SupportAssist OS Recovery Tools";

                packageDownloadInfo.credentials = GetCredentials();
            }
           
            LogWrapper.Logger.Debug("DoUpdateCheck Build downloadInfo successfuly.");
        }

        /// <summary>
        /// Adds the post-install tool resource when the BaseSOS manifest defines a valid one,
        /// creating the DownloadInfo if needed. DoUpdateCheck calls this first, so it may create
        /// the object that later steps extend.
        /// </summary>
        private void GenCustomActionDownloadInfo(ref DownloadInfo packageDownloadInfo, DownloadInfo manifestList)
        {
            var ppiTool = GetPostInstallToolInfo(manifestList);
            if (ppiTool != null)
            {
                List<ResourceInfo> rsouceList = null;
                if (packageDownloadInfo != null)
                {
                    rsouceList = packageDownloadInfo.listResources;
                }

                if (rsouceList == null)
                {
                    rsouceList = new List<ResourceInfo>();
                }

                rsouceList.Add(ppiTool);

                if (packageDownloadInfo == null)
                {
                    packageDownloadInfo = new DownloadInfo();
                    packageDownloadInfo.listResources = rsouceList;
                    packageDownloadInfo.applicationName = "SupportAssist OS Recovery Tools";

                    packageDownloadInfo.credentials = GetCredentials();
                }
            }
            LogWrapper.Logger.Debug("DoUpdateCheck Build custom action downloadInfo successfuly.");
        }

        /// <summary>
        /// Decides whether the base SOS WIM must be replaced. When the backend version is newer
        /// than the local one, or no local version exists, it collects every driver and every
        /// source file with SHA-256 hashes, and sets _needUpdateBaseSOS only if all entries are
        /// valid. It returns false only when a required item is missing or invalid and no local
        /// base SOS exists, which tells DoUpdateCheck to stop.
        /// </summary>
        private bool GenBaseSOSDownloadInfo(ref DownloadInfo packageDownloadInfo, DownloadInfo manifestList, string localManifestFilePath)
        {
            var resources = new List<ResourceInfo>();
            var shouldContinueCheckUpdates = true;
            _needUpdateBaseSOS = false;
            var baseSosMan = GetManifestResource(manifestList, ManifestType.BaseSOS, false);

            if (baseSosMan != null)
            {
                var backendVersion = ManifestConfig.GetBackendBaseSOSVersion(baseSosMan.absolutePath);

                var localVersion = UpdaterUtils.GetLocalBaseSOSWimVersionFromManifest(localManifestFilePath);

                if (backendVersion != null)
                {
                    // For example, local 1.0.3 against backend 1.0.4 needs an update, while equal
                    // versions or a newer local version do not.
                    if (localVersion == null || (localVersion != null && localVersion < backendVersion))
                    {
                        LogWrapper.Logger.Info($"GenBaseSOSDownloadInfo get the backend base SOS version is {backendVersion} and local base SOS is {localVersion} so if need to be updated.");

                        var rootDir = Path.Combine(_downloadFilesBaseDir, "BaseSOS");

                        var driverMan = GetManifestResource(manifestList, ManifestType.Drivers, false);

                        if (driverMan != null)
                        {
                            var driverInfo = ManifestConfig.GetBackendBaseSOSDriverInfo(driverMan.absolutePath);
                            if (driverInfo != null && driverInfo.Drivers?.Count > 0)
                            {
                                var getValidDriverInfo = true;
                                foreach (var item in driverInfo.Drivers)
                                {
                                    // A single driver with an empty hash, a non-positive size or a
                                    // non-absolute URL abandons the base SOS update.
                                    if (string.IsNullOrWhiteSpace(item.Sha256) || item.Size <= 0 || !Uri.IsWellFormedUriString(item.Url, UriKind.Absolute))
                                    {
                                        LogWrapper.Logger.Error($"Detect driver info item {item.Title} include invalid information (url or hash value) for {driverInfo.PlatformInfo} platform!");
                                        getValidDriverInfo = false;
                                        shouldContinueCheckUpdates = localVersion != null;
                                        break;
                                    }

                                    var r = new ResourceInfo();
                                    r.resourceLocation = item.Url;
                                    // Drivers are saved under BaseSOS\drivers by the file name in
                                    // the URL path. A URL path ending in /pkg/drv.cab is saved as
                                    // BaseSOS\drivers\drv.cab.
                                    r.absolutePath = Path.Combine(rootDir, "drivers", Path.GetFileName(new Uri(item.Url).LocalPath));
                                    r.signature = item.Sha256;
                                    r.hashAlgorithmType = HashAlgorithmName.Sha256;
                                    r.resourceSize = item.Size;
                                    resources.Add(r);
                                }
                                _needUpdateBaseSOS = getValidDriverInfo;

                            }
                            else
                            {
                                LogWrapper.Logger.Error("No drivers found for this platform to support update base sos.wim");

                                shouldContinueCheckUpdates = localVersion != null;
                            }
                        }
                        else
                        {
                            LogWrapper.Logger.Error("No backend driver manifest found for this platform to support update base sos.wim");

                            shouldContinueCheckUpdates = localVersion != null;
                        }

                        var platLst = ManifestConfig.GetBackendBaseSOSFileList(baseSosMan.absolutePath);

                        // Source files are gathered only when the drivers were valid. An empty
                        // source list cancels the base SOS update.
                        if (platLst?.Count > 0 && shouldContinueCheckUpdates && _needUpdateBaseSOS)
                        {
                            var getValidPlatform = true;
                            foreach (var plat in platLst)
                            {
                                var r = new ResourceInfo();
                                r.resourceLocation = UpdaterUtils.GetBaseSOSDownloadUrl(plat.TargetPath);
                                r.absolutePath = UpdaterUtils.GetBaseSOSDownloadSavePath(rootDir, plat.TargetPath);
                                r.signature = plat.Sha256;
                                r.resourceSize = plat.Size;
                                r.hashAlgorithmType = HashAlgorithmName.Sha256;
                                if (string.IsNullOrWhiteSpace(r.signature) || !Uri.IsWellFormedUriString(r.resourceLocation, UriKind.Absolute))
                                {
                                    LogWrapper.Logger.Error("Detected " + plat.TargetPath + " cannot be added into the download list. Download url is " + r.resourceLocation + ", signature is " + r.signature + ". Base SOS wim update will be given up.");
                                    getValidPlatform = false;
                                    shouldContinueCheckUpdates = localVersion != null;
                                    break;
                                }
                                resources.Add(r);
                            }
                            _needUpdateBaseSOS = getValidPlatform;
                        }
                        else
                        {
                            LogWrapper.Logger.Error("No source files found for this platform to support update base sos.wim");
                            _needUpdateBaseSOS = false;
                        }

                        // Only a complete, valid set is added to the download list; otherwise none
                        // of the collected resources are used.
                        if (_needUpdateBaseSOS)
                        {
                            if (packageDownloadInfo == null)
                            {
                                packageDownloadInfo = new DownloadInfo();
                            }
                            if (resources?.Count > 0)
                            {
                                if (packageDownloadInfo.listResources == null)
                                {
                                    packageDownloadInfo.listResources = resources;
                                }
                                else
                                {
                                    packageDownloadInfo.listResources.AddRange(resources);
                                }
                            }

                            packageDownloadInfo.applicationName = "SupportAssist OS Recovery Tools";

                            packageDownloadInfo.credentials = GetCredentials();
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Warn("GenBaseSOSDownloadInfo detected no need to update base sos wim.");
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn("GenBaseSOSDownloadInfo detected no need to update base sos wim.");
                }
            }
            else
            {
                LogWrapper.Logger.Warn("GenBaseSOSDownloadInfo cannot find backend basesos manifest, stop the update process!");
            }

            LogWrapper.Logger.Info($"GenBaseSOSDownloadInfo return shouldContinueCheckUpdates={shouldContinueCheckUpdates}, NeedUpdateBaseSOS={_needUpdateBaseSOS}.");
            return shouldContinueCheckUpdates;
        }

        /// <summary>
        /// Sends a custom control code to the agent service when ServiceHelper.GetService finds it.
        /// Code 200 reports manifest download failures, 201 too many updates on one manifest, 202 a
        /// written deployer status and 205 a failed update. Exceptions from ExecuteCommand reach
        /// the caller, and the controller is disposed either way.
        /// </summary>
        private void NotifyAgentService(int command = 200)
        {
            LogWrapper.Logger.Info("DoUpdateCheck NotifyAgentService:");
            ServiceController service = null;
            try
            {
                if (ServiceHelper.GetService(MainOSContents.WinServiceAppName, out service))
                {
                    LogWrapper.Logger.Info("DoUpdateCheck NotifyAgentService send command: " + command);
                    service.ExecuteCommand(command);
                }
            }
            finally
            {
                service?.Dispose();
            }
        }

        /// <summary>
        /// Parses the deployer parameters from the download directory (IsFileOK reports whether
        /// parsing succeeded) and decides whether the deployer may run without UI. The result is
        /// true when the silent-agent flag or the silent-install setting is on, or when parsing
        /// succeeded and every copy command targets ESP or MainOS. A single copy command for any
        /// other target makes it false.
        /// </summary>
        private bool IsOnlyBackgroundApp(string downloadDir, out bool IsFileOK,
            Dictionary<string, string> options)
        {
            var blackgound = false;
            DUPluginParameters parameters =new DUPluginParameters(downloadDir);
            IsFileOK=Deployment.Parse(ref parameters);

            blackgound = _isSilentUpdateAgent;
            if(!blackgound)
            {
                if (UpdaterUtils.ShouldInstallSilently())
                {
                    blackgound = true;
                }
            }
            if (!blackgound&&IsFileOK)
            {
                blackgound = true;
                if (parameters.Copies != null)
                {
                    if(parameters.Copies.Exists((item)=>!item.IsESPUpdate()&&!item.IsMainOSUpdate()))
                    {
                        //Exists SOS Update Command
                        blackgound = false;
                    }
                   
                }

            }
            LogWrapper.Logger.Info("IsOnlyBackgroundApp :" + blackgound);
            return blackgound;
        }

        /// <summary>
        /// A null or empty list returns false, so calling InitiateUpdate with nothing listed fails
        /// with FAIL_LACK_FILE.
        /// </summary>
        private bool AreAllFilesDownloaded(List<ResourceInfo> resources)
        {
            bool ret = false;
            if (resources != null && resources.Count > 0)
            {
                ret = resources.All((res)=> { return !String.IsNullOrEmpty(res.absolutePath) && File.Exists(res.absolutePath); });
            }

            return ret;
        }

        /// <summary>
        /// Hashes the manifests in the download directory, notes whether they match the last
        /// update's signature, and saves that together with the error code. Failures are only
        /// logged.
        /// </summary>
        private void SaveErrorInfo(string downloadDir, string errorCode)
        {
            try
            {
                BackendManifestsCopy.CalManifestHashString(downloadDir);

                string latestSignature = UpdaterUtils.GetLastUpdateSignature();
                bool checkSameBuild = latestSignature != null && string.Equals(latestSignature, BackendManifestsCopy.HashString);

                UpdaterUtils.SaveUpdateInfo(errorCode, checkSameBuild, BackendManifestsCopy.HashString,
                    BackendManifestsCopy.VerBuildName);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("DUPlugin.SaveErrorInfo error: " + e);
            }
        }

        /// <summary>
        /// API to initiate update of the host
        /// </summary>
        /// <param name="packages"></param> Download details of all resources(manifests and binaries) returned from DoUpdateCheck call
        /// <returns>
        /// restartRequired  :   Specify if system restart is required as part of update installation
        /// installResults   :   Results of update installation per component (success/failure)
        /// </returns>
        public UpdateResult InitiateUpdate(DownloadInfo packages, LaunchConfig cfg)
        {
            // Checks that every listed file exists, builds the Deployer.exe command line and runs
            // it with WIM health checks disabled, then turns the deployer's result file into
            // per-component results. Full success clears the release path and removes or renames
            // the download folder, while any failure sends command 205. The source is made
            // writable on entry and set back to read-only on each of the method's return paths.
            LogWrapper.Logger.Info("InitiateUpdate: " + packages);

            int fileCount = getFilesCount(packages);
            LogWrapper.Logger.Info("InitiateUpdate: updated files:" + fileCount);
            UpdaterUtils.SetSourceToReadOnly(false);

            string downloadDir = _downloadFilesBaseDir;

            UpdateResult updateResult = new UpdateResult();

            List<ResourceInfo> updatedRes = packages.listResources;

            if (!AreAllFilesDownloaded(updatedRes))
            {
                LogWrapper.Logger.Error("Aborting the update as all the files needed for this update are not downloaded!");

                var _failerInstallResults = new List<InstallResult>()
                {
                    new InstallResult() {
                        appName = SOS_Installer_DisplayName,
                        status = InstallResultCode.FAIL_LACK_FILE.ToString(),
                        version = string.IsNullOrEmpty(_downloadedVersion) ? MeaninglessString : _downloadedVersion,
                        logPath = MeaninglessString
                    }
                };

                updateResult.installResults = _failerInstallResults;
                UpdaterUtils.SetSourceToReadOnly(true);
                SaveErrorInfo(downloadDir, InstallResultCode.FAIL_LACK_FILE.ToString());
                return updateResult;
            }

            // Deployer.exe sits in the install directory; a trailing separator is added to that
            // path first if it is missing.
            string fullprogrampath = Utils.GetInstallPath();
            if (!fullprogrampath.EndsWith(Utils.PATH_SEPARATOR_WINDOWS_STRING))
            {
                fullprogrampath += Utils.PATH_SEPARATOR_WINDOWS_STRING;
            }
            string ProgramName = fullprogrampath + Deployer_Program_Name;

            int exitCode = INVALID_EXITCODE;
            bool deployerRet = false;

            DeployResultWrapper wrapper = new DeployResultWrapper();
            // Clean is called on the download directory before the deployer starts, and Parse
            // reads from the same directory after it exits.
            wrapper.Clean(downloadDir);
            var str = downloadDir;
            // The trailing backslash is removed before quoting, because a backslash right before
            // the closing quote would escape that quote in Windows command-line parsing. For
            // example, C:\d\DownloadFiles\ with a base SOS update in background mode becomes
            // "C:\d\DownloadFiles" -ubs -m.
            if(str.EndsWith(Utils.PATH_SEPARATOR_WINDOWS_STRING))
            {
                str = str.Substring(0, str.Length-1);
            }

            str = "\"" + str + "\"";
            if(this._needUpdateBaseSOS)
            {
                str+= " -ubs";
            }

            bool checkResult = true;
            // A failure to parse the deployer parameters ends the update with FAIL_WRONG_PARAMETER
            // before anything runs.
            bool backgroundApp = IsOnlyBackgroundApp(downloadDir, out checkResult,packages.options);
            if (!checkResult)
            {
                LogWrapper.Logger.Info("InitiateUpdate(), check deploy file list error! ");
                List<InstallResult> _failerInstallResults = new List<InstallResult> { new InstallResult() {
                        appName = SOS_Installer_DisplayName,
                        status = InstallResultCode.FAIL_WRONG_PARAMETER.ToString(),
                        version = MeaninglessString,
                        logPath = MeaninglessString
                    }
                };
                updateResult.installResults = _failerInstallResults;
                UpdaterUtils.SetSourceToReadOnly(true);
                return updateResult;
            }
            if (backgroundApp)
            {
                str += " -m";
            }
            var isRunDeployerInUIMode = false;
            var isShouldPreserveDownloadFolder = false;
            isRunDeployerInUIMode = UpdaterUtils.DoRunDeployerInUIMode(false);
            isShouldPreserveDownloadFolder = UpdaterUtils.ShouldPreserveDownloadFolder(false);

            LogWrapper.Logger.Info("InitiateUpdate: isRunDeployerInUIMode=" + isRunDeployerInUIMode +
                ", deployerProgramName=[" + ProgramName + "], deployerArguments=[" + str + "] shouldRenameFolder=["
                + isShouldPreserveDownloadFolder + "] createOnlyForActiveUser=" +
                "True");

            try
            {
                // WIM health checks are off while the deployer works and are turned back on in
                // finally, even when the launch throws.
                WimHealthHelper.GetInstance().DisableWimHealthCheck(true);
                // In UI mode or for a background run, Deployer.exe is started directly and
                // awaited. Otherwise ProcessHelper launches it into the user session while _mutex
                // is held and _genManifestInProgress is true, which keeps the scanner and
                // DoUpdateCheck away during deployment.
                if (isRunDeployerInUIMode || backgroundApp)
                {
                    var startInfo = new ProcessStartInfo();
                    startInfo.FileName = ProgramName;
                    startInfo.Arguments = str;
                    using (var proc = Process.Start(startInfo))
                    {
                        proc.WaitForExit();
                        exitCode = proc.ExitCode;
                        deployerRet = true;
                    }
                }
                else
                {
                    lock (_mutex)
                    {
                        _genManifestInProgress = true;
                        try
                        {
                            exitCode = ProcessHelper.CreateUIProcessFromLocalSystem(ProgramName, str, true, false);
                            deployerRet = true;
                        }
                        finally
                        {
                            _genManifestInProgress = false;
                        }
                    }
                }
                LogWrapper.Logger.Info("Deployer existed : exitCode" + exitCode);
            }
            catch (Win32Exception e)
            {
                LogWrapper.Logger.Warn("InitiateUpdate: Win32Exception:" + e);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal("InitiateUpdate: Create process Exception:" + e);
            } finally
            {
                // The post-install tool runs even when the deployer could not be started.
                InvokePostInstallTool();
                WimHealthHelper.GetInstance().DisableWimHealthCheck(false);
            }

            updateResult.shouldRestartSystem = false;
            List<InstallResult> installResults = null;

            bool allSucceeded = false;

            // A retry code from the deployer becomes one result with that status, and parsed
            // component results are copied one per component. An unreadable result file gives
            // FAIL_LACK_FILE and a failed launch gives FAIL_CREATE_PROCESS, each as a single built
            // result.
            if (deployerRet)
            {
                string retryUpdate = "";
                List<InstallResultInfo> softwareInstallResults;
                
                var retparse = wrapper.Parse(downloadDir, out retryUpdate, out softwareInstallResults);
                LogWrapper.Logger.WarnIf(retparse, "deployResultWrapper.Parse failed");
                if (retparse)
                {
                    if (!string.IsNullOrEmpty(retryUpdate))
                    {
                        LogWrapper.Logger.Info("parse retryUpdate success.retrycode is " + retryUpdate);
                        installResults = new List<InstallResult> {
                            new InstallResult() {
                                appName = SOS_Installer_DisplayName, status = retryUpdate, version = MeaninglessString, logPath = MeaninglessString}};
                    } else
                    {
                        var shouldRestartSystemFlag = false;
                        LogWrapper.Logger.FatalIf(softwareInstallResults != null && 0 < softwareInstallResults.Count,
                            "Abnormal deployResult:" + (softwareInstallResults == null ? "null" : softwareInstallResults.Count.ToString()));
                        NotifyDeployerStatus(softwareInstallResults);
                        installResults = new List<InstallResult>();
                        allSucceeded = true;
                        // allSucceeded stays true only if every component reports SUCCESS. A
                        // restart is requested as soon as any one component asks for it.
                        foreach (InstallResultInfo softwareInstallResult in softwareInstallResults)
                        {
                            shouldRestartSystemFlag |= softwareInstallResult.ShouldRestartSystem;
                            string appName, appVersion;
                            if(softwareInstallResult.ProgInfo != null)
                            {
                                appName = softwareInstallResult.ProgInfo.DisplayName;
                                appVersion = softwareInstallResult.ProgInfo.DisplayVersion;
                            } else
                            {
                                appName = null;
                                appVersion = null;
                            }
                            allSucceeded = allSucceeded && (softwareInstallResult.ResultCode == InstallResultCode.SUCCESS);
                            installResults.Add(new InstallResult()
                            {
                                appName = appName,
                                status = softwareInstallResult.ResultCode.ToString(),
                                version = appVersion,
                                logPath = softwareInstallResult.LogFullPath
                            });
                        }

                        updateResult.shouldRestartSystem = shouldRestartSystemFlag;
                        // After full success the download folder is either renamed, by appending
                        // the current tick count to its trimmed path so DownloadFiles becomes
                        // DownloadFiles followed by the tick digits, or deleted. A failure here is
                        // only logged, and the success results stand.
                        if (allSucceeded)
                        {
                            try
                            {
                                //remove backend file path info
                                ManifestConfig.ClearbackendRelPath();
                                if(isShouldPreserveDownloadFolder)
                                {
                                    var sTemp = _downloadFilesBaseDir.Trim();
                                    while (sTemp.EndsWith(Utils.PATH_SEPARATOR_WINDOWS_STRING))
                                    {
                                        sTemp = sTemp.Substring(0, sTemp.Length - 1);
                                    }
                                    sTemp = sTemp + DateTime.Now.Ticks.ToString();

                                    Directory.Move(_downloadFilesBaseDir, sTemp);
                                } else
                                {
                                    Directory.Delete(downloadDir, true);
                                }
                            }
                            catch (Exception em)
                            {
                                LogWrapper.Logger.Fatal("Directory.Delete failed in InitiateUpdate(). Exception:" + em);
                            }
                        }
                    }
                } else
                {
                    NotifyDeployerStatus(null);
                    installResults = new List<InstallResult> { new InstallResult() {
                            appName = SOS_Installer_DisplayName,
                            status = InstallResultCode.FAIL_LACK_FILE.ToString(),
                            version = MeaninglessString,
                            logPath = MeaninglessString
                        }
                    };
                }
            } else
            {
                NotifyDeployerStatus(null);
                installResults = new List<InstallResult> {
                    new InstallResult() {
                        appName = SOS_Installer_DisplayName,
                        status = InstallResultCode.FAIL_CREATE_PROCESS.ToString(),
                        version = MeaninglessString,
                        logPath = MeaninglessString
                    }
                };
            }

            updateResult.installResults = installResults;
            // Runs after every one of the result shapes above, so the too-many-updates check reads
            // the attempt counter whether or not this attempt succeeded.
            CheckForTooManyUpdates(packages);

            // Retry codes, parse failures and launch failures all leave allSucceeded false and
            // therefore send command 205.
            if(!allSucceeded)
            {
                NotifyUpdateFailedCommand();
            }

            var sb = new StringBuilder("UpdateResult: shouldRestartSystem:").Append(updateResult.shouldRestartSystem)
                .Append(", installResults:");
            if (installResults == null)
            {
                sb.Append("null");
            }
            else
            {
                installResults.ForEach((ir) => sb.Append("App:").Append(ir.appName)
                    .Append(", logPath:").Append(ir.logPath)
                    .Append(", status:").Append(ir.status)
                    .Append(", version:").Append(ir.version).Append("\n"));
            }

            SetBiosConnectURL();
            CheckAgentServiceSetting();
            UpdaterUtils.SetSourceToReadOnly(true);
            LogWrapper.Logger.Info("DUPlugin InitiateUpdate exist : " + sb.ToString());

            return updateResult;
        }

        private void NotifyUpdateFailedCommand()
        {
            NotifyAgentService(205);
        }

        /// <summary>
        /// Writes the deployer status file and sends command 202. With a result list, the WinRE,
        /// support-partition and Windows statuses come from results whose display name equals the
        /// PartitionType name, or None when there is no such result. Without a list, all three are
        /// Unknown and the file is not written, but 202 is still sent.
        /// </summary>
        private void NotifyDeployerStatus(List<InstallResultInfo> deployResult)
        {
            UpdateResultStatus urs = new UpdateResultStatus();
            urs.CurrentSOSVersion = _sosVersionBeforeUpgrade;
            urs.CurrentWinAppVersion = _agentVersionBeforeUpgrade;
            InstallResultInfo ir = null;

            if (deployResult == null)
            {
                urs.WinreStatus = MeaninglessString;
                urs.WinAppStatus = MeaninglessString;
                urs.SosStatus = MeaninglessString;
            }
            else
            {
                ir = deployResult?.Find((e) => Enum.GetName(typeof(PartitionType), PartitionType.WINREWIM).Equals(e.ProgInfo.DisplayName));
                urs.WinreStatus = ir != null ? ir.ResultCode.ToString() : "None";

                ir = deployResult?.Find((e) => Enum.GetName(typeof(PartitionType), PartitionType.TorritixSupport).Equals(e.ProgInfo.DisplayName));
                urs.SosStatus = ir != null ? ir.ResultCode.ToString() : "None";

                ir = deployResult?.Find((e) => Enum.GetName(typeof(PartitionType), PartitionType.Windows).Equals(e.ProgInfo.DisplayName));
                urs.WinAppStatus = ir != null ? ir.ResultCode.ToString() : "None";


                urs.TargetVersion = _downloadedVersion;

                ManifestUtil.Serialize(urs, MainOSContents.LocalDeployerStatusXml, true);
            }

            NotifyAgentService(202);
        }

        /// <summary>
        /// Public threshold at which CheckForTooManyUpdates sends its telemetry.
        /// </summary>
        public const int MAX_UPDATES_PER_MANIFEST = 3;
        /// <summary>
        /// Acts only when the stored attempt count equals exactly 3, and the test modes skip it. It
        /// writes the version, the signature, the number of listed resources and up to the first
        /// three paths to the multi-update file. For example, five resources give three paths, each
        /// followed by a semicolon, and a count of 5.
        /// </summary>
        private void CheckForTooManyUpdates(DownloadInfo packages)
        {
            int count = 0;
            LogWrapper.Logger.Debug("CheckForTooManyUpdates() enter");
            try
            {
                count = UpdaterUtils.GetCountOfUpdateAttempts();
                if (count == MAX_UPDATES_PER_MANIFEST)
                {
                    #region In internal test mode(one useful test mode for our test team) Send failed telemetry even hourly
                    if (Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestoreInWin)
                    {
                        return;
                    }
                    #endregion In internal test mode(one useful test mode for our test team) Send failed telemetry even hourly
                    string fileList = string.Empty;
                    string version, sig;
                    int downloadFailed = 0;
                    if (packages != null && packages.listResources != null && packages.listResources.Count > 0)
                    {
                        downloadFailed = (packages.listResources.Count > 3) ? 3 : packages.listResources.Count;
                        for (int i = 0; i < downloadFailed; i++)
                        {
                            fileList += packages.listResources[i].absolutePath + ";";
                        }
                        downloadFailed = packages.listResources.Count;
                        LogWrapper.Logger.Debug("fileList: " + fileList);
                    }
                    else
                    {
                        fileList = "null";
                    }

                    UpdaterUtils.GetManyUpdateInfo(out version, out sig);

                    if (string.IsNullOrEmpty(version))
                    {
                        version = "unknown";
                    }
                    if (string.IsNullOrEmpty(sig))
                    {
                        sig = "NA";
                    }

                    Txt_Utils.DeleteTxt(MainOSContents.LocalMultiUpdateTxt);
                    Txt_Utils.WriteToTxt(MainOSContents.LocalMultiUpdateTxt, version);
                    Txt_Utils.WriteToTxt(MainOSContents.LocalMultiUpdateTxt, sig);
                    Txt_Utils.WriteToTxt(MainOSContents.LocalMultiUpdateTxt, downloadFailed.ToString());
                    Txt_Utils.WriteToTxt(MainOSContents.LocalMultiUpdateTxt, fileList);

                    LogWrapper.Logger.Info("Update Download same manifest files count: " + count);
                    NotifyAgentService(201);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("CheckForTooManyUpdates:" + e);
            }
        }

        /// <summary>
        /// API to help host to notify host specific error(e.g. failed to download files) during update process
        /// </summary>
        /// <param name="error"></param>
        /// <param name="packages"></param>
        public void OnError(DUPluginError error, DownloadInfo packages)
        {
            // On a host error the whole download root is deleted, and WIM health checks are
            // re-enabled in every case.
            LogWrapper.Logger.Warn("DUPlugin OnError is called. error=" + error);
            try
            {
                Directory.Delete(_downloadFilesBaseDir, true);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal("DUPlugin Directory.Delete failed in OnError(). Exception:" + e);
            } finally
            {
                WimHealthHelper.GetInstance().DisableWimHealthCheck(false);
            }
        }

        /// <summary>
        /// API to facilitate plugin to parform some cleanup if any
        /// </summary>
        public void Cleanup()
        {
            LogWrapper.Logger.Info("DUPlugin Cleanup() enter");
        }

        /// <summary>
        /// API to facilitate the plugin to perform any disposal specific work
        /// </summary>
        public void Dispose()
        {
            // Disposes and clears the static timers, which stops telemetry for every instance,
            // then disposes the WIM health helper singleton.
            LogWrapper.Logger.Info("DUPlugin Dispose() enter");
            if (_manifestTimer != null)
            {
                _manifestTimer.Dispose();
                _manifestTimer = null;
            }

            if(_telemetryTimer != null)
            {
                _telemetryTimer.Dispose();
                _telemetryTimer = null;
            }

            WimHealthHelper.GetInstance().Dispose();

            LogWrapper.Logger.Info("DUPlugin Dispose() exit");
        }

        /// <summary>
        /// Replaces the backend base URL used by every manifest URL built afterwards, including the
        /// override file URLs in PreUpdateCheck.
        /// </summary>
        public void SetDownloadServerURL(string url)
        {
            LogWrapper.Logger.Info("DUPlugin SetDownloadServerURL:" + url);
            ManifestConfig.BackendBaseURL = url;
        }

        public string GetDownloadServerURL()
        {
            var url = ManifestConfig.BackendBaseURL;
            LogWrapper.Logger.Info("DUPlugin GetDownloadServerURL:" + url);
            return url;
        }

        /// <summary>
        /// API to help host to refresh download list.
        /// </summary>
        /// <param name="packages">
        /// Download package previously provided to host by DUP.
        /// </param>
        /// <returns>
        /// downloadInfo :   List of resources includes both manifests and binaries that need to be downloaded by the host to proceed with update
        ///                  If there is no update available for any reason, this should be a NULL or empty list
        ///                  Once the download is complete, the downloaded files should be placed at absolutePath specified in the resource location
        /// credentials :   Credentials to be used to download any resource in your downloadInfo list
        ///                 Currently we are using a non-auth scheme for downloads. Any value returned from 
        ///                 this function will be ignored.
        /// </returns>
        public DownloadInfo RefreshDownloadList(DownloadInfo packages)
        {
            // Rebuilds the list with only the resources that still need downloading. A file that
            // exists and whose hash equals the stored signature, ignoring case, is dropped; a
            // missing or mismatched file is copied over. The list is walked backwards, so the
            // result comes out in reverse order.
            LogWrapper.Logger.Info("RefreshDownloadList Enter: " + packages);
            LogWrapper.Logger.Info("RefreshDownloadList: updated files:" + getFilesCount(packages)); 
            string hash = null;
            List<ResourceInfo> packagesList = packages.listResources;

            ResourceInfo resource, packageResoure;
            bool checkResult;
            DownloadInfo downloadInfo = new DownloadInfo();
            List<ResourceInfo> resourceList = new List<ResourceInfo>();

            if (packagesList != null)
            {
                for (int i = packagesList.Count - 1; i >= 0; i--)
                {
                    packageResoure = packagesList[i];
                    checkResult = false;

                    if (File.Exists(packageResoure.absolutePath))
                    {
                        // A 64-character signature is a hex SHA-256 digest (256 bits are 64 hex
                        // digits), so that algorithm is used. Any other length, or a null
                        // signature, is checked as MD5.
                        hash = packageResoure.signature?.Length == 64
                            ? Utils.GenSHA256HashStringFromFile(packageResoure.absolutePath)
                            : Utils.GenerateMD5FromFile(packageResoure.absolutePath);
                        if(!string.IsNullOrWhiteSpace(hash) && hash.Equals(packageResoure.signature, StringComparison.OrdinalIgnoreCase))
                        {
                            checkResult = true;
                        }

                        LogWrapper.Logger.Info("RefreshDownloadList MD5 matched?:" + checkResult +", back:" 
                            + packageResoure.absolutePath + ", local:" + hash);
                    }

                    if (!checkResult)
                    {
                        resource = new ResourceInfo();
                        resource.absolutePath = packageResoure.absolutePath;
                        resource.resourceLocation = packageResoure.resourceLocation;
                        resource.signature = packageResoure.signature;
                        resource.hashAlgorithmType = packageResoure.hashAlgorithmType;
                        resource.resourceSize = packageResoure.resourceSize;
                        resourceList.Add(resource);
                    }
                }
            }

            downloadInfo.listResources = resourceList;
            downloadInfo.applicationName = "SupportAssist OS Recovery Tools";

            downloadInfo.credentials = GetCredentials();
            // A non-empty options dictionary is reused by reference, so setting the silent flag
            // below also writes it into packages.options.
            if (packages.options != null && packages.options.Count > 0)
            {
                downloadInfo.options = packages.options;
            }

            if (downloadInfo.options == null)
            {
                downloadInfo.options = new Dictionary<string, string>();
            }
            downloadInfo.options["plugin.host.issilent"] = _isSilentUpdateAgent.ToString();

            LogWrapper.Logger.Info("RefreshDownloadList Result: " + downloadInfo);
            LogWrapper.Logger.Info("RefreshDownloadList: Result updated files:" + getFilesCount(downloadInfo)); 
            return downloadInfo;
        }

        private static bool isSupportedUpdate(Version minDUPVersion)
        {
            bool result;
            Version curDUPVersion = Assembly.GetCallingAssembly().GetName().Version;

            if (null == minDUPVersion)
            {
                result = true;
            }
            else
            {
                result = (0 <= curDUPVersion.CompareTo(minDUPVersion));
                LogWrapper.Logger.ErrorIf(result, "Will skip not supported update! DLL:" + curDUPVersion + ", Manifest:" + minDUPVersion);
            }
            LogWrapper.Logger.Info("isSupportedUpdate result:" + result + ", DLL:" + curDUPVersion + ", Manifest:" + minDUPVersion);
            return result;
        }

        /// <summary>
        /// Version of the calling assembly, which CheckDownloadFailCount writes to the
        /// update-failed file.
        /// </summary>
        private static string GetDUPversion()
        {
            Version curDUPVersion = Assembly.GetCallingAssembly().GetName().Version;
            LogWrapper.Logger.Info("Duplugin version:" + curDUPVersion);
            return curDUPVersion.ToString();
        }

        /// <summary>
        /// Zero for a null DownloadInfo or a null list.
        /// </summary>
        private static int getFilesCount(DownloadInfo dlInfo)
        {
            return (null == dlInfo || null == dlInfo.listResources) ? 0 : dlInfo.listResources.Count;
        }

        /// <summary>
        /// Returns the cached credential, or builds one from the stored backend user name and a
        /// base64-encoded encrypted password decrypted by CommonCipher. Missing values or a failed
        /// decryption return null, and the next call tries again.
        /// </summary>
        private NetworkCredential GetCredentials()
        {
            var ret = this.Credentials;
            if (ret == null)
            {
                string userName;
                string password;
                if (UpdaterUtils.getBackendCredentials(out userName, out password) == true)
                {
                    var decodedPasswd = CommonCipher.GetInstance().DecryptBase64EncodedData(password);
                    if (decodedPasswd != null)
                    {
                        this.Credentials = ret = new NetworkCredential(userName, decodedPasswd);
                        decodedPasswd = null;
                        LogWrapper.Logger.Info("GetCredentials Using credentials for downloads from backend");
                    }
                    else
                    {
                        LogWrapper.Logger.Warn("GetCredentials Invalid password! Ignoring credential info and using null credentials");
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn("GetCredentials getBackendCredentials failed.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Regenerates local manifests under _mutex. The support partition, ESP and base SOS
        /// version are always rescanned, while the SOS and WinRE WIMs are scanned only when their
        /// local manifests are missing. The method returns at once if a scan is already flagged.
        /// The flag is cleared in finally, even after an exception, which is logged with its
        /// message only.
        /// </summary>
        private void scanAndGenerateLocalManifest()
        {
            if(_genManifestInProgress)
            {
                return;
            }

            LogWrapper.Logger.Info("onWimScanTimerElapsed enter");

            var sosMainfestPath = MainOSContents.GetPartLocalManPath("SOSWIM");
            var sosMainfestPath_winre = MainOSContents.GetPartLocalManPath("WREWIM");

            try
            {
                // If in parent process scanner thread pool, none of the sync may be working as expected
                // So run this thread in parallel to try if lock/sync helps make it synchronous
                // if not fallback to check if deployer/DUP are not scanning partitions to avoid
                // EPD validation errors during winre extraction
                lock (_mutex)
                {
                    SetBiosConnectURL();

                    // Set inside the lock so DoUpdateCheck's unlocked check sees it while the
                    // files are being rewritten.
                    _genManifestInProgress = true; // create/overwrite deployer inifiles only under lock
                    LogWrapper.Logger.Info("Start to scan torritix support partition.");
                    sosinstaller.force_scan_dellsupport();
                    LogWrapper.Logger.Info("Finished to scan torritix support partition.");

                    LogWrapper.Logger.Info("Start to scan ESP.");
                    sosinstaller.force_scan_esp();
                    LogWrapper.Logger.Info("Finished to scan ESP");


                    LogWrapper.Logger.Info("Start to scan base sos wim version.");
                    sosinstaller.force_scan_basesos();
                    LogWrapper.Logger.Info("Finished to scan base sos wim version.");

                    if (!File.Exists(sosMainfestPath))
                    {
                        LogWrapper.Logger.Debug(string.Format("soswim manifest file is Expired, Before ScanSosWim:{0}", DateTime.Now.ToString("yyyyMMdd-HHmmss")));
                        WimScanner.ScanSosWim();
                        LogWrapper.Logger.Debug(string.Format("After ScanSosWim:{0}", DateTime.Now.ToString("yyyyMMdd-HHmmss")));
                    }

                    if (!File.Exists(sosMainfestPath_winre))
                    {
                        LogWrapper.Logger.Debug(string.Format("wrewim manifest file is Expired, Before ScanWinreWim:{0}", DateTime.Now.ToString("yyyyMMdd-HHmmss")));
                        WimScanner.ScanWreWim();
                        LogWrapper.Logger.Debug(string.Format("After ScanWinreWim:{0}", DateTime.Now.ToString("yyyyMMdd-HHmmss")));
                    }

                }
           }
           catch(Exception e)
           {
                LogWrapper.Logger.Error(string.Format("Exception on WIM generation: {0}", e.Message));
           }
           finally
           {
                _genManifestInProgress = false;
           }
        }

        /// <summary>
        /// Timer handler that runs on a thread-pool thread. It launches TelemetryUtility.exe from
        /// an audit folder inside the directory that Directory.GetParent returns for the install
        /// path, passing the stored name, version and 5. The value -123000 means the process was
        /// not started and -123001 means an exception occurred; the exit code is only logged.
        /// </summary>
        private static void TelemetryScanTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            LogWrapper.Logger.Info("TelemetryTimerElapsed enter");
            int nRet = -123000;
            string duPluginPath = Path.Combine(Directory.GetParent(Utils.GetInstallPath()).ToString(), "audit");
            string curDUPCfg = Path.Combine(duPluginPath, "TelemetryUtility.exe");

            string param = string.Format("{0} {1} 5", _name,_version);
            try
            {
                LogWrapper.Logger.Info(string.Format("Launching TelemetryUtility process:{0} {1}", curDUPCfg, param));
                nRet = ProcessHelper.SimpleProcessStart(curDUPCfg, param);
                LogWrapper.Logger.Info("Completed launching TelemetryUtility process. exitCode:" + nRet);
                LogWrapper.Logger.ErrorIf(nRet == 0,
                    "Failed to launching profile ollector process. exitCode:" + nRet);
            }
            catch (Exception e1)
            {
                LogWrapper.Logger.Error("Failed to create user process to collect profile from Service. Exception:" + e1);
                nRet = -123001;
            }

            LogWrapper.Logger.Debug("Leave collectCurrentUserProfile() ExitCode:" + nRet);
        }
       

        /// <summary>
        /// Reads the installed SOS version from the first source that has one: the SOS value in the
        /// 32-bit HKLM view, then the installed agent's version, then MainUI.exe's product version
        /// on the mounted support partition, then the Service OS line of buildinfo.txt. Returns
        /// null if none of them gives a value.
        /// </summary>
        static string RetrieveSOSVer()
        {
            string result = null;

            #region Get SOS version information from HKLM.
            RegistryKey key = null;
            RegistryKey baseKey = null;
            try
            {
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                key = baseKey.OpenSubKey(RegistryContents.SOS_HKLM_Regsitry_Entry, false);
                if (key != null)
                {
                    object regValue = key.GetValue(RegistryContents.SOSVersion);
                    if (regValue != null)
                    {
                        result = regValue.ToString();
                    }
                    LogWrapper.Logger.Info("Find SOS verion from register: " + result);
                }
             } catch (Exception e)
            {
                LogWrapper.Logger.Warn("Error to retrieve sos version from register, exception: " + e);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                   
                }
                if(baseKey!=null)
                {
                    baseKey.Close();
                }
            }
            #endregion End getting SOS version information from HKLM.

            if (result != null)
            {
                return result;
            }

            result = ApplicationInfoHelper.GetApplicationVersionFromOnlineRegistry(MainOSContents.Publisher, new string[] { MainOSContents.WinServiceAppName });

            if (result != null)
            {
                LogWrapper.Logger.Info("Current installed agent version is: " + result);
                return result;
            }

            if (PartitionHelper.TryMountPartition(PartitionHelper.CompID.MainOS, SosMP, null))
            {
                FileInfo fileInfo = null;
                const string mainUI = @"apps\bin\MainUI.exe";
                string path = Path.Combine(SosMP, mainUI);
                LogWrapper.Logger.Info("MainUI.exe path: " + path);
                try
                {
                    fileInfo = new FileInfo(path);
                } catch (Exception e)
                {
                    LogWrapper.Logger.Error("Exception occurs when retrieving MainUI.exe file infor: " + e);
                }
               
                if (fileInfo != null && fileInfo.Exists)
                {

                    result = FileVersionInfo.GetVersionInfo(path).ProductVersion;
                    LogWrapper.Logger.Info("MainUI.exe version is " + result);
                }
                else
                {
                    LogWrapper.Logger.Error("MainUI.exe doesnot exist, path: " + path); 
                }

                if (result == null)
                {
                    const string srcPath = @"apps\bin\buildinfo.txt";

                    path = Path.Combine(SosMP, srcPath);
                    try
                    {
                        // Each line starting with Service OS overwrites the result with the text
                        // after its first colon, so Service OS: 5.2.1 yields 5.2.1. The last such
                        // line wins.
                        using (StreamReader sr = new StreamReader(path, Encoding.Default))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line.StartsWith("Service OS"))
                                {
                                    string[] arrTem = line.Split(':');
                                    if (arrTem != null && arrTem.Length > 1)
                                    {
                                        result = arrTem[1].Trim();
                                        LogWrapper.Logger.Info("SOS version extracting from buildinfo.txt is " + result);
                                    }

                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("Exception when retrieving SOS version from " + path + " exception:" + e);
                    }
                }
                
                // The partition is unmounted whether or not a version was found.
                PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.MainOS, SosMP);
            }

            return result;
        }

        /// <summary>
        /// Appends the local build number when Utils.IsAppendingBuildNumberRequired asks for it;
        /// 5.2.1 with build 1234 becomes 5.2.1.1234.
        /// </summary>
        static string AppendBuildNumber(string sosVersion)
        {
            
            if (Utils.IsAppendingBuildNumberRequired(sosVersion))
            {
                int buildNumber = Utils.GetBuildNumber();
                return sosVersion + "." + buildNumber;
            }
            return sosVersion;
        }

        /// <summary>
        /// Filters each partition's delete nodes down to those worth passing to the deployer. For
        /// the support partition it keeps file or folder targets that exist on the mounted
        /// partition plus every container entry, and drops registry entries. For Windows it keeps
        /// registry entries under the two allowed HKLM paths whose value exists and differs from
        /// NewData, or whose NewData is empty. For the ESP it keeps existing paths under
        /// efi\torritix\sos. A failed support-partition mount returns false and leaves later
        /// partitions unfiltered; a failed ESP mount skips only the ESP.
        /// </summary>
        private bool ensureDelNode(List<PartitionFileListManage> partMngLst)
        {
            bool mp1IsMounted = false;
            bool espIsMounted = false;

            foreach (PartitionFileListManage partMng in partMngLst)
            {
                if (partMng.DelNodesList == null || partMng.DelNodesList.Count == 0)
                {
                    LogWrapper.Logger.Debug("no delete node for partition: " + partMng.Type);
                    continue;
                }

                if (partMng.Type == PartitionType.TorritixSupport)
                {
                    if (!mp1IsMounted)
                    {
                        if (!PartitionHelper.TryMountPartition(PartitionHelper.CompID.MainOS, SosMP, null))
                            return false;
                        mp1IsMounted = true;
                    }

                    List<DeleteNodeInfo> ret = new List<DeleteNodeInfo>();
                    foreach (DeleteNodeInfo delInfo in partMng.DelNodesList)
                    {
                        if(delInfo.IsRegisterKey)
                        {
                            LogWrapper.Logger.Warn("Not support register key deleting ");
                        } else if (string.IsNullOrEmpty(delInfo.Container))
                        {   
                            string path = Path.Combine(SosMP ,  delInfo.TargetPath);
                            LogWrapper.Logger.Debug("Delete node path: " + path);

                            if (Directory.Exists(path))
                            {
                                LogWrapper.Logger.Debug("Add delete node: " + delInfo.TargetPath);
                                ret.Add(delInfo);
                            }
                            else if (File.Exists(path)) {
                                LogWrapper.Logger.Debug("Add delete node: " + delInfo.TargetPath);
                                ret.Add(delInfo);
                            }
                        } else
                        {
                            LogWrapper.Logger.Debug("Add delete node: " + delInfo.TargetPath + ", container: " + delInfo.Container);
                            ret.Add(delInfo);
                        }
                    }
                    partMng.DelNodesList = ret;

                    if (mp1IsMounted)
                    {
                        PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.MainOS, SosMP);
                        mp1IsMounted = false;
                    }
                }

                if (partMng.Type == PartitionType.Windows)
                {
                    List<DeleteNodeInfo> ret = new List<DeleteNodeInfo>();
                    foreach (DeleteNodeInfo delInfo in partMng.DelNodesList)
                    {
                        if(!delInfo.IsRegisterKey)
                        {
                            LogWrapper.Logger.Warn("Not support for windows, delete node path: " + delInfo.TargetPath);
                        } else
                        {
                            LogWrapper.Logger.Debug("Delete register path: " + delInfo.TargetPath);
                            RegistryHive regBaseKey = RegistryHive.LocalMachine;
                            string key = string.Empty;
                            string valueName = string.Empty;
                            if (DeleteNodeConfig.ParseRegPath(delInfo.TargetPath, ref regBaseKey, ref key, ref valueName))
                            {
                                // Only HKLM keys under AgentKeyPath or PluginKeyPath are accepted.
                                // SOFTWARE\TORRITIX\SARemediation\Plugin passes, while
                                // SOFTWARE\Other is refused.
                                if (string.IsNullOrEmpty(key) ||
                                    regBaseKey != RegistryHive.LocalMachine ||
                                    (!key.StartsWith(AgentKeyPath) && !key.StartsWith(PluginKeyPath)))
                                {
                                    LogWrapper.Logger.Warn("Delete register is forbidden, delete node path: " + delInfo.TargetPath);
                                }
                                else
                                {
                                    object regValue = null;
                                    RegistryValueKind regKind = RegistryValueKind.String;
                                    if (Utils.GetRegistryInfo(regBaseKey, key, valueName, out regValue, out regKind, RegistryView.Registry64))
                                    {
                                        // A node whose NewData already equals the current value,
                                        // ignoring case, is dropped because there is nothing to
                                        // change. A node with empty NewData is kept.
                                        if (string.IsNullOrEmpty(delInfo.NewData) || string.Compare(
                                                delInfo.NewData,
                                                regValue.ToString(), true) != 0)
                                        {
                                            LogWrapper.Logger.Debug("Add delete node : " + delInfo.TargetPath);
                                            ret.Add(delInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    partMng.DelNodesList = ret;
                }

                if (partMng.Type == PartitionType.ESP)
                {
                    if (!espIsMounted)
                    {
                        if (!PartitionHelper.TryMountPartition(PartitionHelper.CompID.ESP, ESPMP, null))
                        {
                            LogWrapper.Logger.Warn("mount ESP failed, mount point: " + ESPMP);
                            continue;
                        }
                        espIsMounted = true;
                    }

                    List<DeleteNodeInfo> ret = new List<DeleteNodeInfo>();
                    foreach (DeleteNodeInfo delInfo in partMng.DelNodesList)
                    {
                        if(delInfo.IsRegisterKey)
                        {
                            LogWrapper.Logger.Warn("Not support for ESP, delete node path: " + delInfo.TargetPath);
                            continue;
                        }

                        string key = delInfo.TargetPath;
                        if (!string.IsNullOrEmpty(key))
                        {
                            // Lowercasing makes the prefix test case-insensitive. The lowercased
                            // path is then joined to the ESP mount point for the existence check.
                            key = key.ToLower();
                            if (!key.StartsWith(SOSDirInESP))
                            {
                                LogWrapper.Logger.Warn("This op is forbidden for ESP, delete node path: " + delInfo.TargetPath);
                                continue;
                            } else
                            {
                                key = Path.Combine(ESPMP, key);
                            }
                        } else
                        {
                            continue;
                        }

                       
                        LogWrapper.Logger.Debug("Delete node path: " + key);

                        if (Directory.Exists(key))
                        {
                            LogWrapper.Logger.Debug("Add delete node: " + delInfo.TargetPath);
                            ret.Add(delInfo);
                        }
                        else if (File.Exists(key))
                        {
                            LogWrapper.Logger.Debug("Add delete node: " + delInfo.TargetPath);
                            ret.Add(delInfo);
                        }
                    }
                    partMng.DelNodesList = ret;

                    if (espIsMounted)
                    {
                        PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.ESP, ESPMP);
                        espIsMounted = false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When telemetry resend is enabled with a date in yyyy/MM/dd form and the last-posted
        /// event file exists, the file is renamed to Last_Posted_, the date as yyyyMMdd, and .bak
        /// in the telemetry folder. This happens once per date: an existing backup is left alone. A
        /// malformed date makes ParseExact throw, and the exception is logged.
        /// </summary>
        private void ApplySystemSettings()
        {
            string sys_setting_file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"torritix\saremediation\settings\sys_settings_win.xml");
            if (!File.Exists(sys_setting_file))
            {
                LogWrapper.Logger.Debug(string.Format("System setting file {0} does not exist.", sys_setting_file));
                return;
            }

            var settingsList = SysWinSettingsParser.GetInstace();
            {
                settingsList.Reload();

                try
                {
                    if (settingsList.GetBoolValue("telemetry.resend.enabled", false)
                        && File.Exists(TelemetryPathInfo.last_Event_fullpath_mainos))
                    {
                        string resendDate = settingsList.GetValue("telemetry.resend.date", string.Empty);
                        if (!string.IsNullOrEmpty(resendDate))
                        {
                            LogWrapper.Logger.Info("Telemetry resend enable, resend date: " + resendDate);
                            DateTime resendt = DateTime.ParseExact(resendDate, "yyyy/MM/dd", CultureInfo.InvariantCulture);
                            string bakTelemetryFile = Path.Combine(TelemetryPathInfo.LocalTelemetryFolderInMainOS,
                                "Last_Posted_" + resendt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".bak");

                            if (!File.Exists(bakTelemetryFile))
                            {
                                LogWrapper.Logger.Info(string.Format("Telemetry resend file rename {0} to {1}.",
                                    TelemetryPathInfo.last_Event_fullpath_mainos, bakTelemetryFile));
                                File.Move(TelemetryPathInfo.last_Event_fullpath_mainos, bakTelemetryFile);
                            }
                            else
                            {
                                LogWrapper.Logger.Info("Telemetry resend file exists. " + bakTelemetryFile);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    LogWrapper.Logger.Error("Exception when getting the telemetry resend tag, exception:" + e);
                }
            }
        }

        /// <summary>
        /// Copies cloudsos.url from the settings file into the BIOS connect URL, as UTF-8 bytes,
        /// only when the stored value is empty or differs ignoring case. An empty setting leaves
        /// the BIOS value untouched.
        /// </summary>
        private void SetBiosConnectURL()
        {
            var settingsList = SysWinSettingsParser.GetInstace();
            settingsList.Reload();

            string val = settingsList.GetValue("cloudsos.url", string.Empty);
            if (string.IsNullOrEmpty(val))
            {
                LogWrapper.Logger.Warn(string.Format("Url for biosconnect is invalid."));
                return;
            }

            string biosConnecUrl = OSUtilities.GetBcURL();
            if (string.IsNullOrEmpty(biosConnecUrl) || string.Compare(biosConnecUrl, val, true) != 0)
            {
                OSUtilities.SetBcURL(Encoding.UTF8.GetBytes(val));
                LogWrapper.Logger.Info("Set biosconnect base url: " + val);
            }
        }

        /// <summary>
        /// The agent service is stopped and disabled on a background task, so callers do not wait.
        /// The setting is checked again inside the task.
        /// </summary>
        private void CheckAgentServiceSetting()
        {
            LogWrapper.Logger.Debug("UpdateAgentServiceStartType" + Utils.ShouldDisableAgentService());
            if (Utils.ShouldDisableAgentService())
            {
                Task.Run(() =>
                {
                    UpdateAgentServiceStartType();
                });
            }
        }

        private void UpdateAgentServiceStartType()
        {
            try
            {
                if (Utils.ShouldDisableAgentService())
                {
                    ServiceHelper.StopServcie(MainOSContents.WinServiceAppName);
                    ServiceHelper.ChangeStartType(MainOSContents.WinServiceAppName, "Disabled");
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("UpdateAgentServiceStartType error: " + e);
            }
        }

        /// <summary>
        /// Requires the SOS or Windows manifest of the chosen release set. Unless base SOS update
        /// is disabled, the current Drivers and BaseSOS manifests must both be present as well.
        /// </summary>
        private bool IsExistKeyFile(DownloadInfo manifestsSuccessful, bool isPrevious)
        {
            var sosMan = GetManifestResource(manifestsSuccessful, ManifestType.SOS, isPrevious);
            var winMan = GetManifestResource(manifestsSuccessful, ManifestType.Windows, isPrevious);
            var driverMan = GetManifestResource(manifestsSuccessful, ManifestType.Drivers, false);
            var baseSosMan = GetManifestResource(manifestsSuccessful, ManifestType.BaseSOS, false);
           
            if(sosMan != null || winMan != null)
            {
                if (!UpdaterUtils.ShouldDisableBaseSOSUpdate())
                {
                    if (driverMan == null || baseSosMan == null)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
        #endregion Interface IDUPlugin implementation

        /// <summary>
        /// Public parameterless constructor. The static constructor has already set up the log by
        /// the time it runs.
        /// </summary>
        public DUPlugin() :base()
        {

        }
    }

    
}
