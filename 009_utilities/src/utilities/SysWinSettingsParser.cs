/*
 * Holds one lazily created, lock-guarded parser for a fixed settings file under the common
 * application data folder. The constructor stores that path in _file and calls Reload, which
 * parses only if the file exists, so later Reload calls re-read the same path.
 */
using System;
using System.IO;

namespace utilities
{
    public class SysWinSettingsParser : SysSettingsParser
    {
        static private String Default_Sys_Settings_Win_Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"torritix\saremediation\settings\sys_settings_win.xml");
        protected SysWinSettingsParser() : base()
        {
            this._file = Default_Sys_Settings_Win_Path;
            this.Reload();
        }
        
        static private SysWinSettingsParser _instance = null;
        static private readonly object _mutex = new object();

        public static SysWinSettingsParser GetInstace()
        {
            if (_instance == null)
            {
                lock(_mutex)
                {
                    if (_instance == null)
                    {
                        _instance = new SysWinSettingsParser();
                    }
                }
            }

            return _instance;
        }
    }
}
