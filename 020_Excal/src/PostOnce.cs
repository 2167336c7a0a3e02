/*
 * Posts a single uninstall telemetry event that is named on the command line. Main sets up logging
 * and stops early if posting is disabled. It then parses the /d, /e and /v options into static
 * fields and configures TLS. Init mounts any requested partition whose directory is missing and
 * points the telemetry service at either the mounted partition or the main OS folder. TrySend
 * posts the event and TearDown unmounts both partitions. The static fields carry state between
 * these steps, so the order Parse, Init, TrySend, TearDown matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorviNor;
using LogWrapper;
using SOSDataContract;
using SOSDataContract.CommonEvent;
using TelemetryWrapper;
using TelemetryWrapper.CoreData;
using utilities;
using CryptoUtilities;

namespace Excal
{
    public class PostOnce
    {
        /// <summary>
        /// Leading slashes are trimmed from each argument, so "/d", "//d" and "d" all select the
        /// same option.
        /// </summary>
        protected static char[] _opt_delim = { '/' };
        /// <summary>
        /// A null field means the option was not given; an empty string means it was given but its
        /// path failed validation.
        /// </summary>
        protected static string _ds_mp = null;
        protected static string _esp_mp = null;
        protected static string _event = null;
        /// <summary>
        /// TrySend also accepts RMHELPAPP, which this text does not list.
        /// </summary>
        public static string usages_info = @"
        /d        TorritixSupport partition mount point
        /e        ESP mount point
        /v        Torritix SupportAssist Remediation event to send
        Supported events:
        RMAGENT   Uninstall agent
        RMPLUGIN  Uninstall plugin
         ";

        /// <summary>
        /// Debug-level logging is enabled when the build is not a release build. If Logger.Init
        /// throws, the error goes to stderr and false is returned, which ends Main.
        /// </summary>
        private static bool InitLog()
        {
            string logfile_fullname = string.Empty;
            bool rc = false;

            try
            {
                logfile_fullname = Path.Combine(MainOSContents.MainOSLogDir, "PostOnce.log");
                bool isDebug = !Utils.IsReleaseBuild();
                Logger.Init(logfile_fullname, null, isDebug);
                rc = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: cannot created log file - \"" + (logfile_fullname ?? string.Empty) + "\" due to error: " + e.Message);
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// Each option takes the argument after it as its value. For example, "/d X:\mnt /v
        /// RMAGENT" sets _ds_mp to the validated path and _event to "RMAGENT". An option at the end
        /// with no value leaves its field unchanged. Unmatched arguments are logged and skipped.
        /// Returns false only when there are no arguments or an exception occurs.
        /// </summary>
        private static bool Parse(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Console.WriteLine("Usages:");
                Console.WriteLine(usages_info);
                return false;
            }

            try
            {
                var argEnumerator = args.GetEnumerator();
                while (argEnumerator.MoveNext())
                {
                    string value = Convert.ToString(argEnumerator.Current).TrimStart(_opt_delim);
                    switch (value.ToLower())
                    {
                        case "d":
                            if (!argEnumerator.MoveNext())
                            {
                                break;
                            }
                            string dsmp;
                            // When validation succeeds, the path produced by IsValidPath is
                            // stored; when it fails, the empty string is stored instead.
                            if (!FileUtils.IsValidPath(Convert.ToString(argEnumerator.Current), out dsmp))
                            {
                                dsmp = string.Empty;
                            }
                            _ds_mp = dsmp;
                            break;

                        case "e":
                            if (!argEnumerator.MoveNext())
                            {
                                break;
                            }
                            string espmp;
                            if (!FileUtils.IsValidPath(Convert.ToString(argEnumerator.Current), out espmp))
                            {
                                espmp = string.Empty;
                            }
                            _esp_mp = espmp;
                            break;

                        case "v":
                            if (!argEnumerator.MoveNext())
                            {
                                break;
                            }
                            // The event name is stored as given. TrySend matches it
                            // case-sensitively, so "rmagent" falls to its default branch.
                            _event = Convert.ToString(argEnumerator.Current);
                            break;

                        default:
                            Logger.Debug($"Unknown option:{value}");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Exception={e}");
                return false;
            }

            return true;
        }

        private static void Init()
        {
            string eventpath = null;
            string eventBackuppath = null;

            // A partition is mounted only when its directory is missing, and the parent directory
            // is created first. If the mount fails, the field is reset to null, so telemetry uses
            // the main OS folder and TearDown skips the unmount. An existing directory keeps its
            // non-null field, so TearDown still unmounts it.
            if (_ds_mp != null && !Directory.Exists(_ds_mp))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_ds_mp));

                try
                {
                    PartitionHelper.mount_dellsupport(_ds_mp, null, true, null);
                }
                catch (Exception e)
                {
                    Logger.Fatal($"Exception on mounting TorritixSupport {_ds_mp} error: {e.Message}");
                    _ds_mp = null;
                }
            }

            if (_esp_mp != null && !Directory.Exists(_esp_mp))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_esp_mp));

                try
                {
                    PartitionHelper.mount_esp(_esp_mp);
                }
                catch (Exception e)
                {
                    Logger.Fatal($"Exception on mounting Esp {_esp_mp} error: {e.Message}");
                    _esp_mp = null;
                }
            }

            // The event path depends on whether the support partition is in use. This path and the
            // backup path are only logged here.
            if (_ds_mp == null)
            {
                eventpath = Path.Combine(TelemetryPathInfo.LocalTelemetryFolderInMainOS, "telemetry\\events.xml");
            }
            else
            {
                eventpath = Path.Combine(_ds_mp, "telemetry\\events.xml");
            }

            eventBackuppath = Path.Combine(TelemetryPathInfo.LocalTelemetryFolderInMainOS, "telemetry\\events.xml");
            Logger.Info($"Eventpath:{eventpath}, EventBackuppath:{eventBackuppath},laststatus:{TelemetryPathInfo.last_Event_fullpath_mainos},esp:{_esp_mp}");
            string telemetryFolderPath;

            if (_ds_mp == null)
            {
                telemetryFolderPath = TelemetryPathInfo.TelemetryFolderInMainOS;
            }
            else
            {
                telemetryFolderPath = Path.Combine(_ds_mp, "telemetry");
            }

            // The last-posted record always lives in the local main OS telemetry folder.
            // TelemetryService must be initialized here before TrySend posts anything.
            IDictionary<string, string> configData = ConfigurationData.GetConfigData(AppEnum.PostOnce, telemetryFolderPath, Path.Combine(TelemetryPathInfo.LocalTelemetryFolderInMainOS, "logs\\Last_Posted.xml"));
            TelemetryService.Instance.Init(configData);
        }

        /// <summary>
        /// A null or unlisted event goes to the default branch and nothing is posted. Exceptions
        /// are logged and not rethrown, so TearDown still runs.
        /// </summary>
        private static void TrySend()
        {
            try
            {
                switch (_event)
                {
                    case "RMAGENT":
                        new AgentOperation(AppOperationBaseEvent.Operation.Uninstall).PostEvent();
                        break;
                    case "RMPLUGIN":
                        new PluginOperation(AppOperationBaseEvent.Operation.Uninstall).PostEvent();
                        break;
                    case "RMHELPAPP":
                        new HelpToolOperation(AppOperationBaseEvent.Operation.Uninstall).PostEvent();
                        break;
                    default:
                        Logger.Debug($"Unknown event={_event}");
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Exception={e}");
            }
        }

        /// <summary>
        /// Each unmount has its own try block, so a failure on the support partition does not
        /// prevent the ESP unmount.
        /// </summary>
        private static void TearDown()
        {
            try
            {
                if (_ds_mp != null)
                {
                    PartitionHelper.umount_dellsupport(_ds_mp);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Exception={e}");
            }

            try
            {
                if (_esp_mp != null)
                {
                    PartitionHelper.umount_esp(_esp_mp);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Exception={e}");
            }
        }

        private static void Main(string[] args)
        {
            try
            {
                // Init Log
                if (!InitLog()) { return; }

                // When posting is disabled, Main returns before parsing, so nothing is mounted and
                // nothing needs tearing down.
                if (Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestoreInWin)
                {
                    return;
                }

                // parse arguments
                if (!Parse(args)) { return; }

                // TLS is configured before the telemetry service is initialized and the event is
                // posted.
                CryptoUtils.SetupDefaultTLSConfiguration();
                // Init 
                Init();

                // Try send once
                TrySend();
            }
            catch (Exception e)
            {
                Logger.Error($"Exception={e}");
            }

            // TearDown sits outside the try block, so it runs after any caught exception. The
            // early returns above skip it, but they all happen before Init mounts anything.
            TearDown();
        }
    }
}
