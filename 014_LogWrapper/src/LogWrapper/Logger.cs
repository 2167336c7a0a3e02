using log4net;
using log4net.Appender;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LogWrapper
{
    /// <summary>
    /// For Log.
    /// </summary>
    public class Logger
    {
        private static ILog _logger = null;

        private const string STACK_INFO_HEADER = " #StackInfo# ";

        /// <summary>
        /// Default folder until InitAppLog replaces it.
        /// </summary>
        private static string LogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix\\TorritixApp\\log");

        /// <summary>
        /// The log name.
        /// </summary>
        private const string LogName = "Logger";

        /// <summary>
        /// Log file suffix.
        /// </summary>
        public const string Logsuffix = ".log";

        /// <summary>
        /// Log file name.
        /// </summary>
        private const string LogFileName = "LogName";

        /// <summary>
        /// Log file path
        /// </summary>
        private const string LogFilePath = "LogPath";

        /// <summary>
        /// Process name
        /// </summary>
        private const string ProcessName = "ProcessName";

        /// <summary>
        /// The log config file name.
        /// </summary>
        private const string LogConfig = "log4net.xml";

        /// <summary>
        /// Separater between the log name and application name
        /// </summary>
        private const char LogNameSeperater = '.';

        /// <summary>
        /// Log sync object.
        /// </summary>
        private static object _syncObj = new object();

        /// <summary>
        /// Log beginner level enum
        /// </summary>
        private enum LogLevel { Debug, Info, Warn, Error, Fatal }


        private const string AppLoggerName = "Common";
        /// <summary>
        /// default subdirectory to save app log file
        /// </summary>
        public const string AppSubLogDir = "logs";

        /// <summary>
        /// default app log file name when no log file name is given
        /// </summary>
        private const string AppDefaultLogFileName = "TorritixApp.log";

        /// <summary>
        /// Initial Default Logger for App 
        /// 
        /// By Default, Common is Logger's name, the log file is written to the logs folder of the root directory;
        /// </summary>
        /// <param name="logFileName"></param>
        /// <param name="rootDir"></param>
        /// <param name="isSetDebugByParam">true to log at debug level.</param>
        /// <returns>true: success, false: failed</returns>
        public static bool InitAppLog(string logFileName = null, string rootDir = null,
            bool isSetDebugByParam = false)
        {
            string root = null;
            if (!string.IsNullOrEmpty(rootDir))
                root = rootDir;
            else
                root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

            // False only when no root could be found; nothing is configured in that case.
            if (!string.IsNullOrEmpty(root))
            {
                //if no log file name is given, use the default file name instead
                if (string.IsNullOrEmpty(logFileName))
                    logFileName = AppDefaultLogFileName;

                string logFileDir = Path.Combine(root, AppSubLogDir);
                
                if (!Directory.Exists(logFileDir))
                    Directory.CreateDirectory(logFileDir);

                // The full path is passed, so the old LogDir read inside _initialize is not used
                // for this file.
                _initialize(Path.Combine(logFileDir, logFileName), AppLoggerName, isSetDebugByParam);
                // Updated after initialization so later SetLogRelativePath calls resolve against
                // this folder.
                LogDir = logFileDir;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// initial Logger with log file's full path.
        /// </summary>
        /// <param name="path">full path of log file to be written.</param>
        /// <param name="logName">not used, the Common logger is always used.
        /// </param>
        /// <param name="isSetDebugByParam">true to log at debug level.</param>
        public static void Init(string path, string logName = null, bool isSetDebugByParam = false)
        {
            // An empty path leaves the current configuration untouched; logName is ignored and
            // Common is always used.
            if (string.IsNullOrEmpty(path))
                return;

            _initialize(path, AppLoggerName, isSetDebugByParam);
        }

        /// <summary>
        /// Initialize the logger.
        /// </summary>
        /// <param name="logpath">Full path of the log file; when empty, 
        /// the process name is used as file name in the log directory.
        /// </param>
        /// <param name="logname">Logger name.</param>
        /// <param name="isSetDebugByParam">true to log at debug level.</param>

        private static void _initialize(string logpath = null, string logname = null, bool isSetDebugByParam = false)
        {
            // Held for the whole reconfiguration so no _log call writes through a half-configured
            // logger; the Info calls at the end re-enter this lock on the same thread, which
            // Monitor allows.
            lock (_syncObj)
            {
                string strProcessName, strLogDir, strLogFileName;
                using (Process ps = Process.GetCurrentProcess())
                {
                    strProcessName = ps.ProcessName;
                }

                strLogDir = LogDir;
                // Used only when no path is given, e.g. process "MyApp" logs to MyApp.log in
                // LogDir.
                strLogFileName = strProcessName + Logsuffix;

                if (!string.IsNullOrEmpty(logpath))
                {
                    // A bare file name gives an empty directory here, so LogPath becomes empty.
                    strLogDir = Path.GetDirectoryName(logpath);
                    strLogFileName = Path.GetFileName(logpath);
                }

                // These context properties are set before Configure below, so the configuration
                // sees the new values when its appenders are built; setting them afterwards would
                // not move an already opened file.
                GlobalContext.Properties[ProcessName] = strProcessName;

                GlobalContext.Properties[LogFilePath] = strLogDir;
                GlobalContext.Properties[LogFileName] = strLogFileName;

                if (string.IsNullOrEmpty(logname))
                {
                    logname = LogName;
                }

                _logger = LogManager.GetLogger(logname);

                // Manifest resource name is the assembly name plus the file name, e.g. an assembly
                // named LogWrapper gives LogWrapper.log4net.xml.
                string strConfigPath = Assembly.GetExecutingAssembly().GetName().Name + "." + LogConfig;

                using (Stream configstream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strConfigPath))
                {
                    log4net.Config.XmlConfigurator.Configure(configstream);
                }

                // Runs after Configure so the Debug or Info level chosen here replaces whatever
                // level the configuration file set.
                DefaultLogLevel(isSetDebugByParam);

                // Null when the process has no managed entry assembly, in which case the version
                // lines are skipped.
                if (Assembly.GetEntryAssembly() != null)
                {
                    Info("Current Version of {0} is {1}.", Assembly.GetEntryAssembly().ManifestModule?.Name, Assembly.GetEntryAssembly().GetName()?.Version);
                    Info("Additional Build information: " + Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault()?.Description.ToString());
                }

                Info("Is Release Log Build:" + !isSetDebugByParam);
            }
        }

        private static void DefaultLogLevel(bool isSetDebugByParam = false)
        {
            string strLevel = "INFO";

            if (isSetDebugByParam)
            {
                strLevel = "DEBUG";
            }

            SetLogLevel(strLevel);
        }

        /// <summary>
        /// Set log level.
        /// 
        /// ALLOWED VALUE : 
        /// DEBUG
        /// INFO
        /// WARN
        /// ERROR
        /// FATAL
        /// </summary>
        /// <param name="strLogLevel">Debug level.</param>
        public static void SetLogLevel(string strLogLevel)
        {
            IList<log4net.Repository.ILoggerRepository> list = LogManager.GetAllRepositories();

            foreach (log4net.Repository.ILoggerRepository reptor in list)
            {
                // The threshold filters the whole repository; each existing logger's own level is
                // set as well so both agree.
                reptor.Threshold = reptor.LevelMap[strLogLevel];

                log4net.Repository.Hierarchy.Hierarchy his = (log4net.Repository.Hierarchy.Hierarchy)reptor;

                foreach (log4net.Core.ILogger logger in his.GetCurrentLoggers())
                {
                    ((log4net.Repository.Hierarchy.Logger)logger).Level = his.LevelMap[strLogLevel];
                }
            }
        }

        /// <summary>
        /// Set log file with a relative path
        /// </summary>
        /// <param name="path">Path releative to current log file.</param>
        public static void SetLogRelativePath(string path, string logname = null)
        {
            string logpath = null;

            if (!string.IsNullOrEmpty(path))
            {
                // Relative to the current LogDir; an empty path falls back to the process-name
                // file there.
                logpath = Path.Combine(LogDir, path);
            }

            // A null logname makes _initialize use the "Logger" name, not Common, and the level
            // always resets to Info.
            _initialize(logpath, logname, false);
        }

        /// <summary>
        /// Put debug information.
        /// </summary>
        /// <param name="args">Information arguments.</param>
        public static void Debug(string format, params object[] args)
        {
            // A null format is ignored rather than logged.
            if (format == null)
                return;
            
            _log(LogLevel.Debug, format, args);
        }

        /// <summary>
        /// if condition is false, then debug to log file
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void DebugIf(bool condition, string format, params object[] args)
        {
            // The If variants log only when the condition is false.
            if (condition)
                return;

            Debug(format, args);
        }

        /// <summary>
        /// Put information.
        /// </summary>
        /// <param name="args">Information arguments.</param>
        public static void Info(string format, params object[] args)
        {
            if (format == null)
                return;

            _log(LogLevel.Info, format, args);
        }

        /// <summary>
        /// if condition is false, then Info to log file
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void InfoIf(bool condition, string format, params object[] args)
        {
            if (condition)
                return;

            Info(format, args);
        }

        /// <summary>
        /// Put warning.
        /// </summary>
        /// <param name="args">Warning arguments.</param>
        public static void Warn(string format, params object[] args)
        {
            if (format == null)
                return;

            _log(LogLevel.Warn, format, args);
        }

        /// <summary>
        /// if condition is false, then Warn to log file
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WarnIf(bool condition, string format, params object[] args)
        {
            if (condition)
                return;

            Warn(format, args);
        }

        /// <summary>
        /// Put error.
        /// </summary>
        /// <param name="args">Error arguments.</param>
        public static void Error(string format, params object[] args)
        {
            if (format == null)
                return;

            _log(LogLevel.Error, format, args);
        }

        /// <summary>
        /// if condition is false, then Error to log file
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void ErrorIf(bool condition, string format, params object[] args)
        {
            if (condition)
                return;

            Error(format, args);
        }

        /// <summary>
        /// Put fatal.
        /// </summary>
        /// <param name="args">Fatal arguments.</param>
        public static void Fatal(string format, params object[] args)
        {
            if (format == null)
                return;

            _log(LogLevel.Fatal, format, args);
        }

        /// <summary>
        /// if condition is false, then Fatal to log file
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void FatalIf(bool condition, string format, params object[] args)
        {
            if (condition)
                return;

            Fatal(format, args);
        }

        /// <summary>
        /// Log in target level.
        /// </summary>
        /// <param name="level">Target log level.</param>
        /// <param name="args">Log arguments.</param>
        private static void _log(LogLevel level, string format, params object[] args)
        {
            // Calls made before any Init are dropped silently.
            if (_logger == null)
                return;

            // The header is appended to the format before formatting, so it lands after the
            // message text.
            format = format + STACK_INFO_HEADER;

            string strInfo;
            // Without args the format is written as is, so literal braces survive; with args they
            // must be escaped as {{ and }}.
            if (args == null || args.Length == 0)
            {
                strInfo = format;
            }
            else
            {
                strInfo = string.Format(format, args);
            }

            // Shares the lock with _initialize so a write never interleaves with a
            // reconfiguration.
            lock (_syncObj)
            {
                switch (level)
                {
                    case LogLevel.Debug:
                        _logger.Debug(strInfo);
                        break;

                    case LogLevel.Info:
                        _logger.Info(strInfo);
                        break;

                    case LogLevel.Warn:
                        _logger.Warn(strInfo);
                        break;

                    case LogLevel.Error:
                        _logger.Error(strInfo);
                        break;

                    case LogLevel.Fatal:
                        _logger.Fatal(strInfo);
                        break;
                }
            }
        }

        /// <summary>
        /// Get Log Base Path
        /// </summary>
        /// <returns></returns>
        public static string GetLogBasePath()
        {
            // Reflects the folder from the last InitAppLog call, or the default under
            // CommonApplicationData.
            return LogDir;
        }
    }
}
