using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.IO;

namespace Torritix.ServiceOS
{
    using System.ServiceProcess;
    using Microsoft.Win32;

    /// <summary>
    /// Static utility functions
    /// </summary>
    public static class ServiceUtils
    {
        /// <summary>
        /// Check if running operating system is supported
        /// </summary>
        /// <returns></returns>
        public static bool IsServiceOSSupported()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            Version version = osInfo.Version;
            return osInfo.Platform == PlatformID.Win32NT && version.Major >= MIN_SUPPORTED_WINDOW_OS_MAJOR_VERSION;
        }

        public static bool IsAppOpen(string appName)
        {
            return Process.GetProcessesByName(appName).Any();
        }

        ///
        /// <summary>
        /// Launches a program pointed by the provided file path
        /// </summary>
        /// <param name="programFilePath"> File path of the program. </param>
        /// <param name="arguments"> The arguments. </param>
        /// <param name="waitTimeoutSeconds"> When specified wait will timeout after the specified number of seconds
        /// Note that if not specified it will wait indefinitely
        /// If it timeout it will forcefully kill the process</param>
        /// <param name="windowStyle"> The window style to use when launching. </param>
        /// <param name="verb"></param>
        /// <param name="locationOfExecutable"></param>
        /// <param name="workingDirectory"> Working Directory.</param>
        /// <param name="shouldCreateNoWindow"> If true, will not open a new window(not for use with UseShellExecute) </param>
        /// <param name="shouldUseShellExecute"> If true process will be launched using shell execute </param>
        /// <param name="shouldRedirectStandardOutput"> If true, process will redirect standard output to
        /// user app via the test callback mechanism..</param>
        ///
        /// <returns> Process return exit code </returns>
        public static int LaunchApp(string programFilePath, string arguments, int waitTimeoutSeconds = 0,
                                    string verb = null, string workingDirectory = CURRENT_DIRECTORY,
                                    ProcessWindowStyle windowStyle = ProcessWindowStyle.Hidden,
                                    bool shouldCreateNoWindow = true, bool shouldUseShellExecute = false, bool shouldRedirectStandardOutput = false,
                                    DataReceivedEventHandler dataReceivedHandler = null)
        {
            int exit = -1;

            using (Process appProcess = new Process())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = windowStyle;
                startInfo.CreateNoWindow = shouldCreateNoWindow;
                startInfo.UseShellExecute = shouldUseShellExecute;
                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    startInfo.WorkingDirectory = workingDirectory;
                }
                else
                {
                    startInfo.WorkingDirectory = CURRENT_DIRECTORY;
                }

                startInfo.FileName = programFilePath;

                if (!string.IsNullOrEmpty(verb))
                {
                    startInfo.Verb = verb;
                }

                if (!string.IsNullOrEmpty(arguments))
                {
                    startInfo.Arguments = arguments;
                }

                startInfo.RedirectStandardOutput = shouldRedirectStandardOutput;

                if (shouldRedirectStandardOutput && (null != dataReceivedHandler))
                {
                    // Called when a new row is received in the captured output.
                    appProcess.OutputDataReceived += dataReceivedHandler;
                }

                // Start the process
                appProcess.StartInfo = startInfo;
                appProcess.Start();

                if (startInfo.RedirectStandardOutput)
                {
                    appProcess.BeginOutputReadLine();
                }

                if (waitTimeoutSeconds > 0)
                {
                    // Wait for specified amount of seconds.
                    appProcess.WaitForExit(waitTimeoutSeconds * SECOND);
                }
                else
                {
                    // wait indefinitely.
                    appProcess.WaitForExit();
                }

                // If it is not exited after timeout, kill it.
                if (!appProcess.HasExited)
                {
                    appProcess.Kill();
                    appProcess.WaitForExit();
                }

                exit = appProcess.ExitCode;
            }

            return exit;
        }

        private static bool GetService(string serviceName, ISDKLogger logger, out ServiceController service)
        {
            service = null;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                for (int i = 0; i < services.Length; ++i)
                {
                    // Service name is case insensitive
                    if (String.Compare(services[i].DisplayName.ToString(), serviceName, true) == 0)
                    {
                        service = services[i];
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Service[" + serviceName + "] Serach failed: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Check whether the service is running
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceRunning(string serviceName, ISDKLogger logger)
        {
            bool isRunning = false;

            try
            {
                ServiceController service;
                if (GetService(serviceName, logger, out service))
                {
                    if (service != null && service.Status == ServiceControllerStatus.Running)
                    {
                        isRunning = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Service[" + serviceName + "] check running status exception: " + ex.Message);
            }

            return isRunning;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StartService(string serviceName, ISDKLogger logger)
        {
            ServiceController scm = new ServiceController(serviceName);
            try
            {
                if (scm != null)
                {
                    if (scm.Status != ServiceControllerStatus.Running)
                    {
                        scm.Start();
                        scm.WaitForStatus(ServiceControllerStatus.Running);
                    }

                    logger.Debug("Service[" + serviceName + "] Start Succeed: " );
                    return true;
                }
                else
                {
                    logger.Debug("Service[" + serviceName + "] is null");
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("Service[" + serviceName + "] Stop failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Check whether the service is installed
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public static bool IsServiceInstalled(string serviceName, ISDKLogger logger)
        {
            bool isInstalled = false;

            try
            {
                ServiceController service;
                if (GetService(serviceName, logger, out service))
                {
                    if (service != null)
                    {
                        isInstalled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Check servcie[" + serviceName + "] installed exception: " + ex.Message);
            }

            return isInstalled;
        }

        public static bool IsCyberel(ISDKLogger logger)
        {
            bool iscyberel = false;
            try
            {
                string[] systemBios = (string[])(Registry.LocalMachine.OpenSubKey(HKLM_HARDWARE_DESCRIPTION_SYSTEM)
                    .GetValue(REGISTRY_KEY_SYSTEMBIOSVERSION));
                if (systemBios.Length > 0)
                {
                    if (systemBios[0].StartsWith("ALWARE", StringComparison.CurrentCultureIgnoreCase) || systemBios[0].StartsWith("CYBEREL", StringComparison.CurrentCultureIgnoreCase))
                    {
                        iscyberel = true;
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("IsCyberel Failed! Exception:" + ex?.ToString());
            }

            return iscyberel;
        }

        /// <summary>
        /// Get WCF Binding channel: named pipes, or NetTcp with transport security when the setting SAR_WCF_NETTCP_PORT
        /// (environment variable) holds a port (Mono's WCF can't hold a duplex session over named pipes)
        /// </summary>
        /// <returns></returns>
        public static System.ServiceModel.Channels.Binding GetBinding()
        {
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.TransferMode = TransferMode.Buffered;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = 65535 * 100; // 65535 elements = 65535 x 100 bytes.
            binding.ReaderQuotas.MaxBytesPerRead = 65535 * 100;
            binding.ReaderQuotas.MaxNameTableCharCount = 65535 * 100;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.OpenTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;
            if (NetTcpPort.HasValue)
            {
                // Mono waits with WaitHandle.WaitOne, which takes at most int.MaxValue milliseconds (about 24 days).
                TimeSpan longest = TimeSpan.FromMilliseconds(int.MaxValue);
                return new NetTcpBinding(SecurityMode.Transport) { TransferMode = binding.TransferMode, MaxReceivedMessageSize = binding.MaxReceivedMessageSize,
                    ReaderQuotas = binding.ReaderQuotas, ReceiveTimeout = longest, OpenTimeout = longest, SendTimeout = longest };
            }
            return binding;
        }

        /// <summary>
        /// Get the address of a service: its net.pipe URL, or that URL over net.tcp on the port of SAR_WCF_NETTCP_PORT,
        /// ending with '/' as the hosts listen (Mono's net.tcp listener matches the path exactly)
        /// </summary>
        public static EndpointAddress GetEndpointAddress(string serviceUrl)
        {
            if (!NetTcpPort.HasValue)
            {
                return new EndpointAddress(serviceUrl);
            }
            return new EndpointAddress(new UriBuilder(serviceUrl.TrimEnd('/') + "/") { Scheme = "net.tcp", Port = NetTcpPort.Value }.Uri);
        }

        public const string NetTcpPortSetting = "SAR_WCF_NETTCP_PORT";

        private static int? NetTcpPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable(NetTcpPortSetting), out port) ? port : (int?)null;
            }
        }

        public static string AgentTorritixServiceName = @"Torritix SupportAssist Remediation";
        public static string AgentCyberelServiceName = @"Cyberel SupportAssist Remediation";
        private const string CURRENT_DIRECTORY = ".";        
        private const int MIN_SUPPORTED_WINDOW_OS_MAJOR_VERSION = 10;
        private const int SECOND = 1000;
        public static readonly string SARConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Torritix\SARemediation\config");
        public static readonly string Json_Suffix = ".json";
        private const string HKLM_HARDWARE_DESCRIPTION_SYSTEM = @"HARDWARE\DESCRIPTION\SYSTEM";
        private const string REGISTRY_KEY_SYSTEMBIOSVERSION = "SYSTEMBIOSVERSION";
        private const string REGISTRY_KEY_PLUGIN = @"SOFTWARE\TORRITIX\UpdatePlugins\PrisaRix.DUPluginAdapter";

        public static string PluginLocation()
        {
            string location = string.Empty;
            using (var local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64))
            {
                using (var subKey = local.OpenSubKey(REGISTRY_KEY_PLUGIN))
                {
                    if (null != subKey)
                    {
                        location = Path.GetDirectoryName((string)subKey.GetValue("Location"));
                    }
                }
            }

            return location;
        }
    }
}
