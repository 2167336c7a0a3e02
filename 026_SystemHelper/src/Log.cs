using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SystemHelper
{
    #region Tracing Class.
    /// <summary>
    /// Singleton holder for Trace file output; Instance always returns the one object created
    /// eagerly at type load.
    /// </summary>
    public sealed class Tracing
    {
        private static readonly Tracing _inst = new Tracing();

        public static Tracing Instance
        {
            get { return ((_inst != null) ? _inst : null); }
        }

        //! Initialize the Log file.
        /*!
         *  Parameters - <BR/>
         *  pathLogFile - LogFileName with full path. <BR/>
         *  It creates the TextWriterTraceListener object and prepare the AutoFlush<BR/>
         *  to ON and then AddedListener. <BR/>
         */
        //--------------------------------
        public void InitLogFile(string pathLogFile)
        {
            // A null or empty path leaves the Trace listeners unchanged.
            if(pathLogFile != null && pathLogFile.Length != 0)
            {
                TextWriterTraceListener logFile = null;
                try
                {
                    logFile = new TextWriterTraceListener(pathLogFile);
                    // AutoFlush is process-wide for Trace, so every listener flushes after each
                    // write, not just this file.
                    Trace.AutoFlush = true;
                    Trace.Listeners.Add(logFile);
                }
                catch
                {
                    // Any failure is swallowed; the listener is removed only if it was created, so
                    // the Trace setup is left as it was.
                    if(logFile != null)
                    {
                        Trace.Listeners.Remove(logFile);
                        logFile = null;
                    }
                }
            }
        }

        //! Logging Function - AddLogMessage.
        /*!
         *  Parameters - <BR/>
         *  msg - Log Info to be stored in the log file. <BR/>
         *  add - Current Time is appended to the msg. <BR/>
         */
        //--------------------------------

        public void AddLogMessage(string msg)
        {
            StringBuilder sLog = new StringBuilder();

            sLog.Append(DateTime.Now.ToString());
            sLog.Append(" Torritix.BareMetal.Desktop.App: ");
            sLog.Append(msg);
        }

    }
    #endregion

    #region Logger for Server.

    public class Log
    {
        private static String _logFileName;

        /// <summary>
        /// Runs once per AppDomain, so every Info call in a process run appends to the same file,
        /// named by start time down to ten-thousandths of a second plus "_test.log".
        /// </summary>
        static Log()
        {
            string dirPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            if(!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            
            _logFileName = Path.Combine(dirPath, DateTime.Now.ToString("yyyyMMdd.HHmmss.ffff") + "_test.log");
        }

        public static void Info(string content, bool console = true)
        {
            // G is the current culture's general date and time; a period is always appended after
            // content.
            var message = string.Format("{0:G}: {1}.", DateTime.Now, content);

            // The file is opened, appended and closed on every call and is created if absent, so
            // no handle stays open between calls.
            using (var sw = File.AppendText(_logFileName))
            {
                sw.WriteLine(message);
            }

            if (console)
            {
                Console.WriteLine(message);
            }
        }
    }
    #endregion
}
