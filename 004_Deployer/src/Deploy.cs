using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LogWrapper;
using Microsoft.Dism;
using PrisaRix;
using utilities;
using xmlhelper;
using xmlhelper.Result;
using xmlhelper.Win;
using static PrisaRix.sosinstaller;

namespace Deployer
{
    /// <summary>
    /// The deployment of a download folder that the update plug-in (021) prepared. It reads the plan (XMLWrapper), updates
    /// the base sos.wim (-ubs), removes the delete nodes and installs the partitions' files (024's sosinstaller), updates the
    /// Service OS and WinRE images, runs the Windows installers, and writes deploy_result.xml, the plug-in's answer. Where
    /// the WPF program runs, the progress is shown in UpdatingWindow (Deploy.Windows.cs); without it the work is the same.
    /// </summary>
    partial class Deploy
    {
        private const int RestartRequired = 3010; // an installer's exit code: installed, the system must restart

        private readonly string _downloadDir;
        private readonly bool _updateBaseSOS;
        private readonly bool _silentMode;
        private readonly XMLWrapper _xmlWrapper;
        private readonly List<InstallResultInfo> _results = new List<InstallResultInfo>();
        private object _window; // the UpdatingWindow, where the WPF program runs
        private int _remainingSeconds;

        // The plan.
        private bool? _planRead;
        private List<InstallerInfo> _installers;
        private List<BackendFileInfo> _windowsFiles;
        private InstallEntry[] _entries, _sosWimEntries, _winreWimEntries;
        private Dictionary<PartitionType, List<BackendFileInfo>> _partitionFiles;
        private List<DeleteNodeInfo> _delNodes;
        private int _sosSeconds, _sosWimSeconds, _winreWimSeconds;

        /// <summary>args: the command line with the program first (Environment.GetCommandLineArgs()): "downloadDir" [-ubs] [-m].</summary>
        public Deploy(string[] args)
        {
            string[] parameters = (args ?? new string[0]).Skip(1).ToArray();
            if (parameters.Length == 0 || !Directory.Exists(parameters[0]))
                throw new WrongParameterException("Deployer.exe \"<download folder>\" [-ubs] [-m]: no download folder in \"" + string.Join(" ", parameters) + "\"");
            foreach (string option in parameters.Skip(1))
            {
                if (option.Equals("-ubs", StringComparison.OrdinalIgnoreCase))
                    _updateBaseSOS = true;
                else if (option.Equals("-m", StringComparison.OrdinalIgnoreCase))
                    _silentMode = true;
                else
                    throw new WrongParameterException("Deployer.exe: unknown option " + option);
            }
            _downloadDir = parameters[0];
            _xmlWrapper = new XMLWrapper(_downloadDir);
            Logger.Info(string.Format("Deploy {0}, base sos.wim update: {1}, silent: {2}", _downloadDir, _updateBaseSOS, _silentMode));
        }

        /// <summary>The estimated time of the whole deployment (the plan's copies and installers); false when the plan can't be read.</summary>
        public bool GetWholeDeploymentTimeSeconds(out int seconds)
        {
            try
            {
                if (_planRead == null)
                    _planRead = _xmlWrapper.GetDeployInfo(out _installers, out _windowsFiles, out _entries, out _sosWimEntries, out _winreWimEntries,
                        out _partitionFiles, out _delNodes, out _, out _, out _,
                        out _sosSeconds, out _sosWimSeconds, out _winreWimSeconds);
            }
            catch (Exception ex) // a plan without its manifests' copies
            {
                Logger.Error("Deploy: the plan can't be read: " + ex.Message);
                _planRead = false;
            }
            seconds = (_entries.Any() ? _sosSeconds : 0) + (_sosWimEntries.Any() ? _sosWimSeconds : 0) +
                (_winreWimEntries.Any() ? _winreWimSeconds : 0) + (_installers?.Sum(i => i.EstimatedSeconds) ?? 0);
            return _planRead.Value;
        }

        /// <summary>
        /// Deploys: on battery with the support partition to update, the user is asked (windows) or the update waits 30
        /// minutes. Where windows run the work goes on in a thread while they show it; else it is done on return.
        /// </summary>
        public void ExecuteDeploy()
        {
            _xmlWrapper.CleanDeployerResult();
            if (!GetWholeDeploymentTimeSeconds(out _remainingSeconds))
            {
                _results.Add(Result(PartitionType.TorritixSupport, InstallResultCode.FAIL_LACK_FILE, "The deployment plan can't be read"));
                Finish();
                return;
            }
            bool windows = WindowsRun;
            if (!PowerChecker.isPowerSupportUpdate(_downloadDir) && !(windows && !_silentMode && AskToContinueOnBattery()))
            {
                CreateRetryUpdateConfigResult(InstallResultCode.RETRY_AFTER_30M.ToString());
                return;
            }
            if (!windows)
            {
                DeployAll();
                return;
            }
            OpenProgressWindow();
            new Thread(DeployAll).Start();
        }

        /// <summary>The user closed the window before the deployment: the plug-in is told that the user refused it.</summary>
        public void OnCancel()
        {
            _xmlWrapper.BuildDeployResult(new List<InstallResultInfo> { Result(PartitionType.TorritixSupport, InstallResultCode.FAIL_USER_REJECT) }, null);
        }

        /// <summary>The user postponed the deployment: deploy_result.xml holds only the retry code (RETRY_AFTER_30M ...).</summary>
        public bool CreateRetryUpdateConfigResult(string retryCode)
        {
            return _xmlWrapper.BuildDeployResult(new List<InstallResultInfo>(), retryCode);
        }

        private void DeployAll()
        {
            try
            {
                if (_updateBaseSOS)
                {
                    Progress(Resx.Resources.WIM_Installer_DisplayName, 0);
                    if (!sosinstaller.StartBaseSOSWimUpdate(_downloadDir, true))
                        _results.Add(Result(PartitionType.SOSWIM, InstallResultCode.FAIL_UPDATE_BASE_WIM));
                }
                InstallPartitionFiles();
                UpdateWim(PartitionType.SOSWIM, _sosWimEntries, _sosWimSeconds);
                UpdateWim(PartitionType.WINREWIM, _winreWimEntries, _winreWimSeconds);
                RunWindowsInstallers();
            }
            catch (Exception ex)
            {
                Logger.Error("Deploy failed: " + ex);
                _results.Add(Result(PartitionType.TorritixSupport, InstallResultCode.FAIL_UNKNOWN, ex.Message));
            }
            Finish();
        }

        // The delete nodes, then the files of the support partition, the ESP and the main OS (install_result.xml).
        private void InstallPartitionFiles()
        {
            bool deleted;
            InternalInstallResult removed = sosinstaller.uninstall(_delNodes, _partitionFiles, out deleted);
            if (removed != InternalInstallResult.SUCCESS)
                Logger.Warn("Deploy: the delete nodes were not removed: " + removed);
            if (!_entries.Any() && !deleted)
                return;
            Progress(Resx.Resources.SOS_Installer_DisplayName, _sosSeconds);
            _xmlWrapper.CleanInstallResult(_downloadDir);
            sosinstaller.start(_entries, Path.Combine(_downloadDir, "install_result.xml"), deleted);
            InstallResultInfo result;
            _results.Add(_xmlWrapper.ParseInstallResult(_downloadDir, out result) ? result
                : Result(PartitionType.TorritixSupport, InstallResultCode.FAIL_UNKNOWN, "No install_result.xml"));
        }

        /// <summary>
        /// An image update: the partition's sos.wim or winre.wim is copied to the temp WIM, mounted, given the entries (driver
        /// folders injected), committed, handed over as the ready WIM (which WimHealthHelper puts back when the last copy is
        /// cut) and copied onto the partition; then its local manifest is made again and a new WinRE is registered.
        /// </summary>
        private void UpdateWim(PartitionType type, InstallEntry[] entries, int seconds)
        {
            if (!entries.Any())
                return;
            Progress(Resx.Resources.WIM_Installer_DisplayName, seconds);
            bool sos = type == PartitionType.SOSWIM;
            WimScanner.CompID partition = sos ? WimScanner.CompID.SOS : WimScanner.CompID.WRE;
            string partitionMP = sos ? WimScanner.SosMP : WimScanner.WreMP;
            string relPath = sos ? WimScanner.SosWimRelPath : WimScanner.WreWimRelPath;
            string temp = sos ? WimScanner.SosWimTempFullPath : WimScanner.WreWimTempFullPath;
            string ready = sos ? WimScanner.SosWimReadyFullPath : WimScanner.WreWimReadyFullPath;
            string wimMP = sos ? WimScanner.SosWimMP : WimScanner.WreWimMP;
            if (!WimScanner.TryMountPartition(partition, partitionMP))
            {
                _results.Add(Result(type, sos ? InstallResultCode.FAIL_SOS_PARTITION_MOUNT : InstallResultCode.FAIL_WINRE_PARTITION_MOUNT));
                return;
            }
            string wim = Path.Combine(partitionMP, relPath);
            bool ok = false;
            try
            {
                ok = FileUtils.CopyFileQuietly(wim, temp) && DismUtils.Instance.MountImage(temp, wimMP);
                if (ok)
                {
                    try
                    {
                        foreach (InstallEntry entry in entries.Where(e => !e.DriverInject))
                            Utils.copy_entry(entry.src, Path.Combine(wimMP, entry.dest.TrimStart('\\', '/')));
                        if (entries.Any(e => e.DriverInject))
                        {
                            DismSession session = DismUtils.Instance.OpenSessionForWimImage(wimMP);
                            ok = session != null && entries.Where(e => e.DriverInject).All(e => DismUtils.Instance.AddDriver(session, e.src, true));
                            if (session != null)
                                DismUtils.Instance.CloseSessionForWimImage(session);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Deploy: the WIM update failed: " + ex.Message);
                        ok = false;
                    }
                    ok = DismUtils.Instance.UnmountAndClean(wimMP, null, ok) && ok && FileUtils.CopyFileQuietly(temp, ready);
                    // The ready copy stays when it can't be put back: WimHealthHelper restores the partition's WIM from it.
                    ok = ok && FileUtils.CopyFileQuietly(ready, wim);
                    if (ok)
                        FileUtils.DeleteFileQuietly(ready);
                }
                if (ok)
                {
                    Dictionary<string, List<string>> scanFiles = sos ? WimScanner.SoswimFiles : WimScanner.WrewimFiles;
                    WimScanner.GetWimScanFile();
                    WimScanner.ExtendScanFiles(scanFiles, entries);
                    WimScanner.ScanWim(sos ? WimScanner.CompID.SOSWIM : WimScanner.CompID.WREWIM, partitionMP, relPath, wimMP, scanFiles);
                }
            }
            finally
            {
                WimScanner.TryUnmountPartition(partition, partitionMP);
                FileUtils.DeleteFileQuietly(temp);
            }
            ok = ok && (sos || WinreInstaller.SetSOSEntryInWinreForMainOS());
            _results.Add(Result(type, ok ? InstallResultCode.SUCCESS : InstallResultCode.FAIL_MOUNT_WIM));
        }

        // The Windows installers of the plan, by priority, once all their files match the manifest's MD5.
        private void RunWindowsInstallers()
        {
            if (_installers == null || _installers.Count == 0)
                return;
            if (!_xmlWrapper.AreWindowsFilesSignatureMatched(_windowsFiles))
            {
                _results.Add(Result(PartitionType.Windows, InstallResultCode.FAIL_CHECKSUM_ERROR));
                return;
            }
            foreach (InstallerInfo installer in _installers.OrderBy(i => i.Priority))
            {
                Progress(installer.Program.DisplayName, installer.EstimatedSeconds);
                string file = Utils.UnifyFileFullName(_downloadDir + Utils.PATH_SEPARATOR_WINDOWS_STRING + installer.TargetPath); // the plan's path: "windows\..."
                int exitCode;
                try
                {
                    exitCode = ProcessHelper.LaunchApp(file, installer.Arguments, 0);
                }
                catch (Exception ex)
                {
                    Logger.Error("Deploy: " + file + " can't be run: " + ex.Message);
                    exitCode = -1;
                }
                bool installed = exitCode == 0 || exitCode == RestartRequired;
                _results.Add(new InstallResultInfo(installed ? InstallResultCode.SUCCESS : InstallResultCode.FAIL_UNKNOWN, exitCode == RestartRequired,
                    new ProgramInfo(PartitionType.Windows.ToString(), installer.Program.DisplayVersion, installer.Program.Publisher), null,
                    installed ? null : installer.Program.DisplayName + " returned " + exitCode));
            }
        }

        private void Progress(string step, int seconds)
        {
            int left = Math.Max(0, _remainingSeconds - seconds);
            Logger.Info(string.Format("Deploy: {0}, {1} s, {2} s left after it", step, seconds, left));
            if (_window != null)
                ShowStep(step, _remainingSeconds, left);
            _remainingSeconds = left;
        }

        // deploy_result.xml, the attempt of these manifests (the plug-in allows 3), the exit code, the result window.
        private void Finish()
        {
            _xmlWrapper.BuildDeployResult(_results, null);
            InstallResultInfo failed = _results.FirstOrDefault(r => r.ResultCode != InstallResultCode.SUCCESS);
            if (_planRead == true)
            {
                BackendManifestsCopy.CalManifestHashString(_downloadDir);
                string signature = BackendManifestsCopy.HashString;
                UpdaterUtils.SaveUpdateInfo((failed?.ResultCode ?? InstallResultCode.SUCCESS).ToString(),
                    signature == UpdaterUtils.GetLastUpdateSignature(), signature, BackendManifestsCopy.VerBuildName);
            }
            if (failed != null)
                NotifyError(failed.ResultCode);
            if (_window != null)
                CloseProgressWindow(failed == null);
        }

        private static InstallResultInfo Result(PartitionType type, InstallResultCode code, string failReason = null)
        {
            return new InstallResultInfo(code, false, new ProgramInfo(type.ToString(), Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                DorviNor.MainOSContents.Publisher), null, failReason);
        }
    }
}
