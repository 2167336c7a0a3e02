/*
 * Wraps log4net behind static methods so the whole program writes through one shared ILog.
 * Initialization works out a log directory and file name, stores them with the process name as
 * log4net GlobalContext properties, and only then loads the XML configuration embedded in this
 * assembly. It then resets every logger to INFO. Each level method formats the message, appends a
 * marker and writes it under the same lock that initialization holds. One of the init methods must
 * run before any logging call, because the shared logger starts out null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Util;

namespace RenreTra
{
    public class Logger
    {
        /// <summary>
        /// Appended to the format string before String.Format runs, so it always ends the written
        /// message.
        /// </summary>
        const string STACK_INFO_HEADER = " #StackInfo# ";
        const string LogName="Logger";
        public const string Logsuffix = ".log";
        /// <summary>
        /// These three are GlobalContext property keys, not values; _initialize fills them with the
        /// file name, directory and process name.
        /// </summary>
        const string LogFileName = "LogName";
        const string LogFilePath = "LogPath";
        const string ProcessName = "ProcessName";
        const string LogConfig = "log4net.xml";
        const char LogNameSeperater = '.';
        private const string AppLoggerName = "OSRecoveryTool";
        /// <summary>
        /// Sub directory to store Application products logs.
        /// </summary>
        public const string AppSubLogDir = "logs";
        private const string AppDefaultLogFileName = "TorritixApp.log";
            
        /// <summary>
        /// initialize single log file of Application 
        /// </summary>
        /// <param name="logFileName"> file name only</param>
        /// <param name="rootDir">log file root dir</param>
        /// <returns></returns>
        public static bool InitAppLog(string logFileName = null ,string rootDir=null)
        {
            // With no rootDir, the root of the drive holding the system folder is used. For
            // example, "C:\Windows\system32" gives "C:\", so the file becomes
            // C:\logs\TorritixApp.log.
            string rootPath = null;
            //Set up root path depends on OS
            if (!string.IsNullOrEmpty(rootDir))
            {
                rootPath = rootDir;
            }
            else
            {
                rootPath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            
            // Returns false only when no root could be worked out, and in that case nothing is
            // initialized.
            if (!string.IsNullOrEmpty(rootPath))
            {
                //Calculate Log file path and Log directory path
                if (string.IsNullOrEmpty(logFileName))
                {
                    logFileName = AppDefaultLogFileName;
                }
                var logPath = Path.Combine(rootPath, AppSubLogDir);
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                _initialize(Path.Combine(logPath,logFileName),AppLoggerName);
                // LogDir is set after initializing, so later SetLogRelativePath calls resolve
                // against this logs directory.
                LogDir = logPath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty path returns without initializing, and the logger name used is always
        /// AppLoggerName.
        /// </summary>
        public static void Init(string path, string logName=null)
        {
            //Validate Parameter
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            _initialize(path, AppLoggerName);
        }
        /// <summary>
        /// With no logpath, the file is the process name plus ".log" inside the current LogDir. For
        /// example, process "Tool" gives LogDir\Tool.log.
        /// </summary>
        private static void _initialize(string logpath=null, string logname=null)
        {
            lock (_syncObj)
            {
                //initialize log name & path
                string processName = Process.GetCurrentProcess().ProcessName;
                string logdir = LogDir;
                var logFileName = processName + Logsuffix;
                if (!string.IsNullOrEmpty(logpath))
                {
                    logdir = Path.GetDirectoryName(logpath);
                    logFileName = Path.GetFileName(logpath);
                }
                GlobalContext.Properties[ProcessName] = processName;
                GlobalContext.Properties[LogFilePath] = logdir;
                GlobalContext.Properties[LogFileName] = logFileName;
                //initialize Logger context name
                if (string.IsNullOrEmpty(logname))
                {
                    // A null or empty name falls back to the logger named "Logger".
                    _logger = LogManager.GetLogger(LogName);
                }
                else
                {
                    _logger = LogManager.GetLogger(logname);
                }

                // The resource name is the assembly name plus ".log4net.xml". For example,
                // assembly "RenreTra" looks for "RenreTra.log4net.xml".
                var configName = Assembly.GetExecutingAssembly().GetName().Name + "." + LogConfig;
                using (var configStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(configName))
                {
                    XmlConfigurator.Configure(configStream);
                }

                // Every initialization forces INFO, so any level set earlier is lost when the log
                // is re-initialized.
                DefaultLogLevel();
                if (null != Assembly.GetEntryAssembly())
                {
                    // Info re-enters _syncObj through _log on the same thread, and lock is
                    // reentrant, so this call does not deadlock.
                    Info("Current Version of {0} is {1}.", Assembly.GetEntryAssembly().ManifestModule?.Name, Assembly.GetEntryAssembly().GetName()?.Version);
                }
            }
        }

        private static void DefaultLogLevel()
        {
            Logger.SetLogLevel("INFO");
        }

        public static void SetLogLevel(string strLogLevel)
        {
            // Sets both each repository's threshold and the level of every logger that exists at
            // call time. The name is looked up in LevelMap, for example "DEBUG". The cast assumes
            // each repository is a Hierarchy.
            ILoggerRepository[] repositories = log4net.LogManager.GetAllRepositories();
            foreach (ILoggerRepository r in repositories)
            {
                r.Threshold = r.LevelMap[strLogLevel];
                Hierarchy repository = (Hierarchy)r;
                ILogger[] loggers = repository.GetCurrentLoggers();
                foreach (ILogger l in loggers)
                {
                    ((log4net.Repository.Hierarchy.Logger)l).Level = repository.LevelMap[strLogLevel];
                }
            }
        }

        //Move Log Path
        public static void SetLogRelativePath(string path,string logname=null)
        {
            string logPath = null;
            if (!string.IsNullOrEmpty(path))
            {
                // The path is taken relative to the current LogDir, which stays unchanged. For
                // example, "sub\a.log" becomes LogDir\sub\a.log. A null or empty path gives the
                // process-name default.
                logPath = Path.Combine(LogDir, path);
            }
            _initialize(logPath, logname);
        }

        public static void Debug(String format, params object[] args)
        {
            // A null format is dropped silently. The same holds for every level method.
            if (format == null) return;
            _log(LogLevel.Debug, format, args);
        }
        public static void DebugIf(bool condition, String format, params object[] args)
        {
            // The condition is tested before anything is formatted, but the caller has already
            // evaluated the arguments.
            if (!condition) return;
            Debug(format, args);
        }
        public static void Info(String format, params object[] args)
        {
            if (format == null) return;
            _log(LogLevel.Info, format, args);
        }
        public static void InfoIf(bool condition, String format, params object[] args)
        {
            if (!condition) return;
            Info(format, args);
        }
        public static void Warn(String format, params object[] args)
        {
            if (format == null) return;
            _log(LogLevel.Warn, format, args);
        }
        public static void WarnIf(bool condition, String format, params object[] args)
        {
            if (!condition) return;
            Warn(format, args);
        }
        public static void Error(String format, params object[] args)
        {
            if (format == null) return;
            _log(LogLevel.Error, format, args);
        }
        public static void ErrorIf(bool condition, String format, params object[] args)
        {
            if (!condition) return;
            Error(format, args);
        }
        public static void Fatal(String format, params object[] args)
        {
            if (format == null) return;
            _log(LogLevel.Fatal, format, args);
        }
        public static void FatalIf(bool condition, String format, params object[] args)
        {
            if (!condition) return;
            Fatal(format, args);
        }
        private static void _log(LogLevel level, String format, params object[] args)
        {
            // For example, "x={0}" with 5 becomes "x=5 #StackInfo# ". Without args, the text is
            // not passed to String.Format, so literal braces are kept as written.
            format = format + STACK_INFO_HEADER;

            String _logString;
            if (args != null && args.Length > 0)
            {
                _logString = String.Format(format, args);
            }
            else
            {
                _logString = format;
            }
            // Shares the lock with _initialize, so no message is written while _logger is being
            // replaced.
            lock (_syncObj)
            {
                switch (level)
                {

                case LogLevel.Debug:
                    _logger.Debug(_logString);
                    break;
                case LogLevel.Info:
                    _logger.Info(_logString);
                    break;
                case LogLevel.Warn:
                    _logger.Warn(_logString);
                    break;
                case LogLevel.Error:
                    _logger.Error(_logString);
                    break;
                case LogLevel.Fatal:
                    _logger.Fatal(_logString);
                    break;
                default:
                    break;
                }
            }
        }
        //Get Current Log directory
        public static string GetLogBasePath()
        {
            return LogDir;
        }
        /// <summary>
        /// Stays null until the first initialization, and each _initialize call replaces it.
        /// </summary>
        private static ILog _logger = null;

        //Default Log Dir
        private static string LogDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Torritix\TorritixApp\log");

        /// <summary>
        /// Serializes initialization and writes to _logger.
        /// </summary>
        private static object _syncObj = new object();
        /// <summary>
        /// Selects which ILog method _log calls. A value outside these five writes nothing.
        /// </summary>
        private enum LogLevel
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }
    }
}
