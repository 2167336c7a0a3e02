/*
 * Holds one instance of each sub-helper in a single shared factory, taken from their own
 * singletons in the private constructor. Initializer runs their initializers in a fixed order:
 * SMBIOS reader, WMI interop, BIOS interop, then partition helper. It sets FactoryInitialized only
 * after all four succeed. Every property accessor returns null until that flag is set. When any
 * step throws, the flag is cleared and the exception is passed on, so a later call repeats the
 * whole sequence, including helpers that had already finished.
 */
using System;

namespace SystemHelper
{
    #region SystemHelperFactory Class.
    public class SystemHelperFactoryException : Exception
    {
        public SystemHelperFactoryException() : base()
        {
        }

        public SystemHelperFactoryException(String msg) : base(msg)
        {
        }

        public SystemHelperFactoryException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }

    public sealed class SystemHelperFactory
    {
        private static readonly SystemHelperFactory _inst = new SystemHelperFactory();

        static string debug_time_info = string.Empty;

        public static void Log(string msg)
        {
        }

        public static string GetLogMsg()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gates both the one-time initialization and every accessor below.
        /// </summary>
        private bool FactoryInitialized = false;
        TorritixBiosCommands BiosCmds = null;
        TorritixSystemInfo SysInfo = null;
        SMBiosTableReader smbReader = null;

        TorritixWmiInterop  WmiInterop = null;
        TorritixBiosInterop DBInterop  = null;
        PartitionHelper PHInterop  = null;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static SystemHelperFactory Instance
        {
            get { return ((_inst != null) ? _inst : null); }
        }

        //! The constructor of the object.
        /*!
         * Please noe this is a singlton object, also it initializes all the Sub-helpers - <br>
         * Since they are also singlton <br>
         * This does not do any stuff just initializes the singlton objects.<br>
         *  i.e. to get this initialized initializer has to be called.
         */
        //-----------------------------------
        private SystemHelperFactory()
        {
            smbReader   = SMBiosTableReader.Instance;
            SysInfo     = TorritixSystemInfo.Instance;
            WmiInterop  = TorritixWmiInterop.Instance;
            BiosCmds    = TorritixBiosCommands.Instance;
            DBInterop   = TorritixBiosInterop.Instance;
            PHInterop   = PartitionHelper.Instance;
        }

        //-----------------------------------
        public void Initializer(bool supportWMI)
        {
            Log("SystemHelperFactory.Initializer enter FactoryInitialized:" + FactoryInitialized.ToString() + ", supportWMI:" + supportWMI.ToString());
            try
            {
                // Once initialization has succeeded, further calls do nothing, so a different
                // supportWMI value on a later call has no effect here.
                if (FactoryInitialized == false)
                {
                    smbReader.Initializer();
                    WmiInterop.Initializer(supportWMI);
                    // The same supportWMI flag is passed to both the WMI and the BIOS interop
                    // helpers.
                    DBInterop.Initializer(supportWMI);
                    PHInterop.Initializer();
                    FactoryInitialized = true;
                }
            }
            catch (Exception exc)
            {
                Log("SystemHelperFactory.Initializer Exception:" + exc.ToString());
                FactoryInitialized = false;
                throw exc;
            }

            Log("SystemHelperFactory.Initializer leave");
        }

        //-----------------------------------
        public void Initializer()
        {
            // Runs the same sequence with the parameterless initializers of the WMI and BIOS
            // helpers, and writes no log entries.
            try
            {
                if (FactoryInitialized == false)
                {
                    smbReader.Initializer();
                    WmiInterop.Initializer();
                    DBInterop.Initializer();
                    PHInterop.Initializer();
                    FactoryInitialized = true;
                }
            }
            catch (Exception exc)
            {
                FactoryInitialized = false;
                throw exc;
            }
        }

        //-----------------------------------
        public void InitWmiInterop(bool supportWMI)
        {
            Log(string.Format("SystemHelperFactory.InitWmiInterop enter: supportWMI={0}", supportWMI));
            // Reinitializes only the WMI helper and ignores FactoryInitialized, so it can run
            // before or after the full Initializer.
            WmiInterop.Initializer(supportWMI);
            Log(string.Format("SystemHelperFactory.InitWmiInterop leave: supportWMI={0}", supportWMI));
        }

        #region Properties Accessors
        public TorritixBiosCommands Commands
        {
            get 
            {
                // All six accessors share this rule: null before a successful Initializer, the
                // shared sub-helper afterwards.
                return ((FactoryInitialized) ? BiosCmds : null);
            }
        }

        public TorritixSystemInfo SystemInfo
        {
            get 
            {
                return ((FactoryInitialized) ? SysInfo : null);
            }
        }

        public SMBiosTableReader SMBiosReader
        {
            get 
            {
                return ((this.FactoryInitialized) ? smbReader : null);
            }
        }

        public TorritixWmiInterop BiosWmi
        {
            get
            {
                return ((FactoryInitialized) ? WmiInterop : null);
            }
        }

        public TorritixBiosInterop BiosInterop
        {
            get
            {
                return ((FactoryInitialized) ? DBInterop : null);
            }
        }
        public PartitionHelper PartitionInterop
        {
            get
            {
                return ((FactoryInitialized) ? PHInterop : null);
            }
        }
        #endregion
    }
    #endregion
}
