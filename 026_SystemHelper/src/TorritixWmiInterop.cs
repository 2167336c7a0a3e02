/*
 * Drives a firmware command channel exposed through WMI in the root\wmi namespace. Initializer
 * first checks the SMBIOS support flag via TorritixSystemInfo, then connects and reads a buffer
 * size from the WMI_Query instance's QDATA bytes. It also caches the BFn instance, whose DoBFn
 * method InvokeTorritixBiosCmd later calls with a BDat object wrapping the caller's bytes.
 * Initializer must run before InvokeTorritixBiosCmd, because the scope, get options and BFn
 * instance are only assigned there. Failures in either method are traced and rethrown wrapped in
 * TorritixBiosInteropException.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using NativeWrapper;

namespace SystemHelper
{
    public class TorritixWmiInteropException : Exception
    {
        public TorritixWmiInteropException()
        {
        }

        public TorritixWmiInteropException(string msg) : base(msg)
        {
        }

        public TorritixWmiInteropException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }

    /// <summary>
    /// Thrown by InvokeTorritixBiosCmd when Initializer was called with supportWMI false, so
    /// callers can tell a disabled WMI path from a failed call.
    /// </summary>
    public class TorritixWmiInteropNotSupportWMIException : Exception
    {
        public TorritixWmiInteropNotSupportWMIException()
        {
        }

        public TorritixWmiInteropNotSupportWMIException(string msg) : base(msg)
        {
        }

        public TorritixWmiInteropNotSupportWMIException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }

    public sealed class TorritixWmiInterop
    {
        /// <summary>
        /// Built once by the static initializer through the private constructor; nothing connects
        /// to WMI until Initializer is called.
        /// </summary>
        private static readonly TorritixWmiInterop _inst = new TorritixWmiInterop();

        /// <summary>
        /// Local machine (\\.) root\wmi namespace; every class path below is resolved in this
        /// scope.
        /// </summary>
        private const string nsWMI = "\\\\.\\root\\wmi";
        private const string pathClsQDat = "QDat";
        private const string pathClsWMIQry = "WMI_Query";
        private const string pathClsBDat = "BDat";
        private const string pathClsBFn = "BFn";

        private const string instanceQry = "InstanceName";

        /// <summary>
        /// Substring matched against each instance's InstanceName when a class has more than one
        /// instance.
        /// </summary>
        private const string instanceName = "ACPI\\PNP0C14\\0_0";
        /// <summary>
        /// Filled from the fourth 32-bit value of QDATA. It stays 0 when WMI is off, the support
        /// flag is clear, or no query instance or QDATA is found.
        /// </summary>
        public int BDatSize;
        private ManagementScope mgmtScope;
        private ObjectGetOptions optsGet;
        private ManagementObject objBFnInst;
        private ManagementClass clsBDat;
        private Tracing Tracer;
        private TorritixSystemInfo SysInfo;

        private readonly ManagementPath mpathQDat = new ManagementPath(pathClsQDat);
        private readonly ManagementPath mpathWMIQry = new ManagementPath(pathClsWMIQry);
        private readonly ManagementPath mpathBDat = new ManagementPath(pathClsBDat);
        private readonly ManagementPath mpathBFn = new ManagementPath(pathClsBFn);
        /// <summary>
        /// Defaults to true, so only the parameterized Initializer can make InvokeTorritixBiosCmd
        /// refuse to run.
        /// </summary>
        private bool _supportWMI = true;

        /// <summary>
        /// Only grabs the tracer and system-info singletons; all connection work is deferred to
        /// Initializer.
        /// </summary>
        private TorritixWmiInterop()
        {
            SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(TorritixWmiInterop)} enter");
            Tracer = Tracing.Instance;
            SysInfo = TorritixSystemInfo.Instance;
            SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(TorritixWmiInterop)} leave");
        }

        internal static TorritixWmiInterop Instance => _inst != null ? _inst : null;

        internal void Initializer(bool supportWMI)
        {
            SystemHelperFactory.Log(
                $"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} enter. supportWMI:{supportWMI}");
            // Stored before anything else so that a later InvokeTorritixBiosCmd refuses to run
            // even though no connection was made.
            _supportWMI = supportWMI;
            if (!supportWMI) return;
            ManagementObject objQry = null;
            try
            {
                // When the SMBIOS flag is clear, the whole WMI setup is skipped and objBFnInst
                // stays null, so InvokeTorritixBiosCmd later returns null rather than throwing.
                var isWMIDACmdSupported = SysInfo.WMIDACmdSupported();
                SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} called {nameof(SysInfo.WMIDACmdSupported)}");
                if (isWMIDACmdSupported)
                {
                    mgmtScope = new ManagementScope(nsWMI);
                    // No context, a 60-second timeout and no amended qualifiers; the same options
                    // are reused for every class bound in this scope.
                    optsGet = new ObjectGetOptions(null, TimeSpan.FromSeconds(60), false);
                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} called new ObjectGetOptions");
                    mgmtScope.Connect();
                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} called mgmtScope.Connect()");
                    var clsQrys = new ManagementClass(mgmtScope, mpathWMIQry, optsGet);
                    var objsQry = clsQrys.GetInstances();
                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} called clsQrys.GetInstances()");
                    // A single instance is taken as is. Otherwise the first one whose InstanceName
                    // contains instanceName is used, and FirstOrDefault gives null when none
                    // matches.
                    if (objsQry.Count == 1)
                        objQry = objsQry.OfType<ManagementObject>().First();
                    else
                        objQry = objsQry.OfType<ManagementObject>()
                            .Where(p => p[instanceQry].ToString().Contains(instanceName)).FirstOrDefault();
                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} get objQry:{objQry}");
                    if (objQry != null)
                    {
                        var bufQry = (ManagementBaseObject) objQry["QDATA"];
                        if (bufQry != null)
                            using (var msqryData =
                                new BinaryReader(new MemoryStream((byte[]) bufQry["Bytes"], false)))
                            {
                                // BinaryReader reads little-endian, so the first three 32-bit
                                // values are skipped and bytes 12 to 15 become BDatSize; for
                                // example, bytes 00 10 00 00 there give 4096. Fewer than 16 bytes
                                // throw EndOfStreamException, which the catch below wraps.
                                msqryData.ReadUInt32();
                                msqryData.ReadUInt32();
                                msqryData.ReadUInt32();
                                BDatSize = msqryData.ReadInt32();
                            }
                    }

                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} after MemoryStream msqryData");
                    var clsBFns = new ManagementClass(mgmtScope, mpathBFn, optsGet);
                    var collBFns = clsBFns.GetInstances();
                    SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} after collBFns.Count:{collBFns.Count}");
                    // Same single-or-matching-instance choice as for the query object. A null
                    // result here leaves InvokeTorritixBiosCmd returning null.
                    if (collBFns.Count == 1)
                        objBFnInst = collBFns.OfType<ManagementObject>().First();
                    else
                        objBFnInst = collBFns.OfType<ManagementObject>()
                            .Where(p => p[instanceQry].ToString().Contains(instanceName)).FirstOrDefault();
                    clsBDat = new ManagementClass(mgmtScope, mpathBDat, optsGet);
                }
            }
            catch (Exception ex)
            {
                // Both the factory log and the tracer get the error before it is wrapped, and the
                // original exception is kept as the inner exception.
                SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} Exception: {ex}");
                var strTrace = string.Format("TorritixWmiInterop constructor method Exception: '{0}'", ex.Message);
                Tracer.AddLogMessage(strTrace);
                throw new TorritixBiosInteropException("TorritixWmiInterop constructor method failed with exception", ex);
            }
            SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(Initializer)} leave");
        }

        /// <summary>
        /// Performs the same sequence as Initializer(bool) without factory logging and without
        /// touching _supportWMI, which therefore keeps its current value.
        /// </summary>
        internal void Initializer()
        {
            ManagementObject objQry = null;
            try
            {
                if (SysInfo.WMIDACmdSupported())
                {
                    mgmtScope = new ManagementScope(nsWMI);
                    optsGet = new ObjectGetOptions(null, TimeSpan.FromSeconds(60), false);
                    mgmtScope.Connect();
                    var clsQrys = new ManagementClass(mgmtScope, mpathWMIQry, optsGet);
                    var objsQry = clsQrys.GetInstances();
                    if (objsQry.Count == 1)
                        objQry = objsQry.OfType<ManagementObject>().First();
                    else
                        objQry = objsQry.OfType<ManagementObject>()
                            .Where(p => p[instanceQry].ToString().Contains(instanceName)).FirstOrDefault();
                    if (objQry != null)
                    {
                        var bufQry = (ManagementBaseObject) objQry["QDATA"];
                        if (bufQry != null)
                            using (var msqryData =
                                new BinaryReader(new MemoryStream((byte[]) bufQry["Bytes"], false)))
                            {
                                msqryData.ReadUInt32();
                                msqryData.ReadUInt32();
                                msqryData.ReadUInt32();
                                BDatSize = msqryData.ReadInt32();
                            }
                    }

                    var clsBFns = new ManagementClass(mgmtScope, mpathBFn, optsGet);
                    var collBFns = clsBFns.GetInstances();

                    if (collBFns.Count == 1)
                        objBFnInst = collBFns.OfType<ManagementObject>().First();
                    else
                        objBFnInst = collBFns.OfType<ManagementObject>()
                            .Where(p => p[instanceQry].ToString().Contains(instanceName)).FirstOrDefault();

                    clsBDat = new ManagementClass(mgmtScope, mpathBDat, optsGet);
                }
            }
            catch (Exception ex)
            {
                var strTrace = string.Format("TorritixWmiInterop constructor method Exception: '{0}'", ex.Message);
                Tracer.AddLogMessage(strTrace);
                throw new TorritixBiosInteropException("TorritixWmiInterop constructor method failed with exception", ex);
            }
        }

        //SMBios Call - Unsupported call, use WMI method call
        public byte[] InvokeTorritixBiosCmd(byte[] WmiBuffer)
        {   
            // Checked before any WMI access so a disabled channel fails fast with the dedicated
            // exception type instead of the generic wrapper.
            if (!_supportWMI)
            {
                SystemHelperFactory.Log($"{nameof(TorritixWmiInterop)}.{nameof(InvokeTorritixBiosCmd)} shouldn't be called since WMI isn't supported!");
                throw new TorritixWmiInteropNotSupportWMIException("TorritixWmiInterop InvokeTorritixBiosCmd WMI isn't supported!");
            }
            byte[] bData = null;
            ManagementBaseObject inParam = null;
            ManagementBaseObject outParam = null;
            try
            {
                // objBFnInst is null when Initializer has not connected or found no BFn instance;
                // the method then returns null without calling WMI.
                if (objBFnInst != null)
                {
                    // The caller's buffer travels as the Bytes property of a freshly created BDat
                    // instance, which is set into the DoBFn Data parameter.
                    inParam = objBFnInst.GetMethodParameters("DoBFn");
                    var clsBDat = new ManagementClass(mgmtScope, mpathBDat, optsGet);
                    var objBDat = clsBDat.CreateInstance();
                    objBDat["Bytes"] = WmiBuffer;
                    inParam["Data"] = objBDat;
                    // The reply is read from the output Data object's Bytes property; a null
                    // output or a null Data also yields null.
                    outParam = objBFnInst.InvokeMethod("DoBFn", inParam, null);
                    if (outParam != null)
                    {
                        var objBData = (ManagementBaseObject) outParam["Data"];
                        if (objBData != null)
                            bData = (byte[]) objBData["Bytes"];
                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI or cast failure is traced and rethrown wrapped, so a failed call never
                // returns a value.
                bData = null;
                string strTrace = string.Format("InvokeTorritixBiosCmd method Exception: '{0}'", ex.Message);
                Tracer.AddLogMessage(strTrace);
                throw new TorritixBiosInteropException("InvokeTorritixBiosCmd method failed with exception", ex);
            }

            return bData;
        }
    }
}
