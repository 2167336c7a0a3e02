/*
 * Entry point: args[0] is a verb and args[1] the path of a result file that the caller must
 * already have created. A named mutex lets only one instance do work; a later launch just writes
 * Success and returns. On /install, Main creates the logger and disk manager, opens the named-pipe
 * WCF host, writes Success, starts the idle monitor and runs the message form until exit. An
 * ApplicationExit handler tears down the monitor, the host and the disk manager. Any exception on
 * that path is logged, the host is stopped and Failure is written.
 */
using PartitionManagement;
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using WcfServiceHost;

namespace SOSInstallerTool
{
    static class Program
    {
        /// <summary>
        /// Assigned in Main's using statement, so it is disposed when that block ends; the fixed
        /// name makes every launch open the same named mutex.
        /// </summary>
        internal static Mutex mutex = null;
        internal static string mutexName = "{E62AF33D-863F-4B74-9F64-B8F77F310B21}";
        /// <summary>
        /// For example, the log goes to &lt;MainOSLogDir&gt;\diskmgmt\SOSInstallerTool.log.
        /// </summary>
        internal static readonly string toolLogFileName = System.IO.Path.Combine(DorviNor.MainOSContents.MainOSLogDir, "diskmgmt", "SOSInstallerTool.log");
        internal static readonly string configDir = System.IO.Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, "diskmgmt", "config");
        internal static readonly string toolName = "SOSInstallerTool";
        /// <summary>
        /// The host and logger are static so the ApplicationExit handler and the catch block in
        /// Main can reach them; both stay null unless the /install path runs, which is why every
        /// use checks for null.
        /// </summary>
        internal static ServiceHost partitioningServiceHost = null;
        internal static JalleroLogger s_logger = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            NativeWrapper.NativeCrashPrevention.Initialize();

            // The UI-thread handler below logs only through s_logger, so exceptions raised before
            // the logger exists are not recorded.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(utilities.ExceptionHelper.GlobalExceptionHandler);
            Application.ThreadException += (sender, e) =>
            {
                s_logger?.Error("Unhandled UI thread exception: " + e.Exception?.ToString());
            };

            string safeFilePath;
            // With fewer than two arguments, or a null or blank path, Main returns without writing
            // any result.
            if (args.Length > 1 && IsValidPath(args[1], out safeFilePath))
            {
                // Passing true requests initial ownership; if another process already holds the
                // mutex, creation still succeeds but without ownership.
                using (mutex = new Mutex(true, mutexName))
                {
                    // A zero timeout means no waiting: when another instance owns the mutex this
                    // fails at once, and this launch only reports Success for its verb.
                    if (!mutex.WaitOne(TimeSpan.Zero, true))
                    {
                        SaveResult(safeFilePath, new LaunchResult(args[0], "Success"));
                    }
                    else
                    {
                        // When the mutex was created here with initial ownership, WaitOne added a
                        // second, recursive ownership, so this single release leaves the first one
                        // in place while the tool runs.
                        mutex.ReleaseMutex();
                        try
                        {
                            // Only /install, compared case-insensitively, starts any work; any
                            // other verb falls through and nothing is written to the result file.
                            if (String.Equals(args[0], "/install", StringComparison.OrdinalIgnoreCase))
                            {
                                //
                                // Initialize JalleroLogger and HardDiskManager
                                //
                                s_logger = new JalleroLogger(toolLogFileName);
                                // The logger is created first because Initialize receives it.
                                HardDiskManager.Instance.Initialize(s_logger, configDir);
                                //                                
                                // Setup PartitioningService WCF Host
                                //                                
                                partitioningServiceHost = Start("Torritix/ServiceOS/Install");

                                //
                                // Let sos.UI knows we're ready to work.
                                //
                                SaveResult(safeFilePath, new LaunchResult(args[0], "Success"));

                                // Idle time is counted from this point; after three idle minutes
                                // the monitor's timer calls Application.Exit, which ends
                                // Application.Run below.
                                InstallerMonitor.Run();

                                // Registered before Application.Run so it fires however the exit
                                // starts; the monitor is stopped first so its timer cannot fire
                                // again during teardown.
                                Application.ApplicationExit += (s, e) =>
                                {
                                    try
                                    {
                                        InstallerMonitor.Stop();

                                        //
                                        // Unregister WCF Proxy
                                        //
                                        if (partitioningServiceHost != null)
                                        {
                                            WcfServiceUtils.Stop(partitioningServiceHost);
                                            partitioningServiceHost = null;
                                        }

                                        //
                                        // De-allocate resources.
                                        //
                                        HardDiskManager.Instance.Shutdown();
                                    }
                                    catch (Exception ex)
                                    {
                                        // A throw from any cleanup step skips the steps after it;
                                        // the error is only logged.
                                        s_logger?.Error("ApplicationExit cleanup error: " + ex);
                                    }
                                };

                                using (var installer = new MessageForm())
                                {
                                    // Blocks on the message loop until Application.Exit; the using
                                    // statement then disposes the form.
                                    Application.Run(installer);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers failures from logger creation through the end of the message
                            // loop; if the logger constructor itself threw, s_logger is still null
                            // and nothing is logged.
                            s_logger?.Error(ex.ToString());
                            //
                            // Unregister WCF Proxy
                            //
                            if (partitioningServiceHost != null)
                            {
                                WcfServiceUtils.Stop(partitioningServiceHost);
                            }

                            SaveResult(safeFilePath, new LaunchResult(args[0], "Failure"));
                        }
                    }
                }
            }
        }

        

        private static ServiceHost Start(string nameSpace)
        {
            ServiceHost host = null;
            Uri baseAddress = new Uri($"net.pipe://localhost/{nameSpace}/");
            baseAddress = WcfServiceUtils.GetListenAddress(baseAddress);
            try
            {
                System.ServiceModel.Channels.Binding binding = WcfServiceUtils.CreateDefaultBinding();
                // The host is given the service type, so WCF creates the instance according to the
                // class's ServiceBehavior; a single endpoint exposes the install contract over the
                // default binding.
                host = new ServiceHost(typeof(ServiceOSWcfService));
                host.AddServiceEndpoint(typeof(WcfServiceHost.ISOSInstallWcfServiceV1), binding, baseAddress);
                host.Open();
                s_logger?.Info("Service OS WCF Service Host started successfully.");
            }
            catch (Exception ex)
            {                
                s_logger?.Error("Service OS WCF Service Host failed to start due to error: " + ex);
                host = null;
            }
            return host;
        }

        /// <summary>
        /// Writes the JSON only when the file already exists; a missing file or any write error is
        /// logged and swallowed, so Main never sees a save failure.
        /// </summary>
        private static void SaveResult(string output, LaunchResult result)
        {
            try
            {
                if (System.IO.File.Exists(output))
                {                   
                    // DataContractJsonSerializer orders members alphabetically by default, so the
                    // output looks like {"Result":"Success","Verb":"/install"}.
                    var serializer = new DataContractJsonSerializer(result.GetType());

                    using (var stream = System.IO.File.OpenWrite(output))
                    {
                        serializer.WriteObject(stream, result);
                    }
                }
                else
                {
                    s_logger?.Error($"[SaveResult] {output} do not exist and couldn't save result.");
                }
            }
            catch (Exception ex)
            {
                s_logger?.Error($"[SaveResult] Couldn't save result: {ex}");
            }
        }

        /// <summary>
        /// Returns false only for null, empty or whitespace input; otherwise safeFilePath receives
        /// a character-by-character copy of inputPath, e.g. "C:\r.json" yields true and the same
        /// text.
        /// </summary>
        private static bool IsValidPath(String inputPath, out string safeFilePath)
        {
            safeFilePath = null;
            if (string.IsNullOrWhiteSpace(inputPath))
            {
                return false;
            }
            try
            {
                //Store Normalized file path (Ideally Valid path stored in the variable)
                char[] safeOutputPath = new char[inputPath.Length];
                Array.Copy(inputPath.ToCharArray(), safeOutputPath, inputPath.Length);
                safeFilePath = new string(safeOutputPath);
            }
            catch
            {
                s_logger?.Error("IsValidPath Failed to Normalize given input path: " + inputPath + " ");
                return false;
            }
            return true;
        }
    }
}
