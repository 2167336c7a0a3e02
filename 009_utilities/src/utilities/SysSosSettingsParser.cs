/*
 * Provides one process-wide settings parser whose values come from a base file and an override
 * file instead of from _file. The static constructor derives both paths from the running
 * executable, and the first GetInstace call builds the instance. The instance constructor runs
 * Reload at once, which passes the two current paths to the two-file Parse. The static path
 * setters only change where the next Reload reads; they do not reload by themselves.
 */
using System;
using System.IO;

namespace utilities
{
    public class SysSosSettingsParser : SysSettingsParser
    {
        private static SysSosSettingsParser _instance;
        private static readonly object _mutex;
        private const string BaseFileName = "sys_settings_sos.xml";
        private const string DebugFileName = @"data\sys_settings_sos.xml";
        public static String Base_Sys_Settings_Sos_Path =  null;
        public static String Debug_Sys_Settings_Sos_Path = null;

        private static void InitalConfigPath()
        {
            FileInfo exeFile = new FileInfo(ProgramInfo.GetCurrentProcessFileName());
            Base_Sys_Settings_Sos_Path = Path.Combine(exeFile.Directory.FullName, BaseFileName);
            // The base file sits beside the executable; the debug file sits under data at the root
            // of the executable's drive.
            Debug_Sys_Settings_Sos_Path = Path.Combine(exeFile.Directory.Root.FullName, DebugFileName);
        }

        static SysSosSettingsParser()
        {
            _instance = null;
            _mutex = new object();
            InitalConfigPath();
        }

        protected SysSosSettingsParser()
        {
            // Runs after the base constructor, so the platform ID is already set when the files
            // are read.
            this.Reload();
        }
        /**
         * Return Singleton instance
         */
        public static SysSosSettingsParser GetInstace()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the outer test from each creating
            // one.
            if (_instance == null)
            {
                lock (_mutex)
                {
                    if (_instance == null)
                    {
                        _instance = new SysSosSettingsParser();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// SOS Update, Exe run in TEMP folder, need reset base file by base directory
        /// </summary>
        /// <param name="dir">Base Directory</param>
        public static void ReSetFilePath(string dir)
        {
            Base_Sys_Settings_Sos_Path = Path.Combine(dir, @"apps\bin", BaseFileName);
            Debug_Sys_Settings_Sos_Path = Path.Combine(dir, DebugFileName);
        }

        /// <summary>
        /// WMI Manager, Need exe path as basefile
        /// </summary>
        /// <param name="file">Exe File</param>
        public static void ReSetFile(string file)
        {
            Base_Sys_Settings_Sos_Path = file;
            // An empty override path fails File.Exists, so only the given file is read and a
            // missing-file warning is logged for the other.
            Debug_Sys_Settings_Sos_Path = "";
        }

        /***
        * Reload system settings at runtime
        */
        public override void Reload()
        {
            //parse base file first.
            LogWrapper.Logger.Info("SOS setting load base: " + Base_Sys_Settings_Sos_Path);
            LogWrapper.Logger.Info("SOS setting load debug: " + Debug_Sys_Settings_Sos_Path);
            this.Parse(Base_Sys_Settings_Sos_Path, Debug_Sys_Settings_Sos_Path);
        }

        protected override bool Parse(string baseSettingsPath, string overrideSettingsPath)
        {
            return base.Parse(baseSettingsPath, overrideSettingsPath);
        }
    }
}
