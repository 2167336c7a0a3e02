/*
 * Writes SDK log messages to the console. Each message is prefixed with a bracketed level tag, and
 * every level also has an overload that writes only when a given condition holds.
 */
namespace Torritix.ServiceOS
{
    using System;

    /// <summary>
    /// SOSInstallSvc's constructor installs this logger, and it stays in use until Setup supplies
    /// another ISDKLogger.
    /// </summary>
    internal class DefaultLogger : ISDKLogger
    {
        public void Debug(string text2Log)
        {
            Console.WriteLine("[DEBUG] " + text2Log);
        }

        /// <summary>
        /// With a false condition nothing is written; this pattern repeats for every level.
        /// </summary>
        public void Debug(bool condition, string text2Log)
        {
            if(condition == true)
            {
                Console.WriteLine("[DEBUG] " + text2Log);
            }
        }

        public void Error(string text2Log)
        {
            Console.WriteLine("[ERROR] " + text2Log);
        }

        public void Error(bool condition, string text2Log)
        {
            if(condition == true)
            {
                Console.WriteLine("[ERROR] " + text2Log);
            }
        }

        /// <summary>
        /// Fatal is only a different tag here: it writes like the other levels and does not stop
        /// the process.
        /// </summary>
        public void Fatal(string text2Log)
        {
            Console.WriteLine("[FATAL] " + text2Log);
        }

        public void Fatal(bool condition, string text2Log)
        {
            if(condition == true)
            {
                Console.WriteLine("[FATAL] " + text2Log);
            }
        }

        public void Info(string text2Log)
        {
            Console.WriteLine("[INFO] " + text2Log);
        }

        public void Info(bool condition, string text2Log)
        {
            if(condition == true)
            {
                Console.WriteLine("[INFO] " + text2Log);
            }
        }

        public void Warn(string text2Log)
        {
            Console.WriteLine("[WARN] " + text2Log);
        }

        public void Warn(bool condition, string text2Log)
        {
            if(condition == true)
            {
                Console.WriteLine("[WARN] " + text2Log);
            }
        }
    }
}
