/*
 * Builds the heartbeat status event from two caller-filled holders: VersionCollect supplies
 * component versions, and ParitionSunmmary supplies disk and partition state. Each version becomes
 * both a Params entry and a KeyPair, under a key looked up in _compenetsCollection, with blank
 * values replaced by N/A. Disk data is flattened into strings, and manufacturing dates are read
 * through SMbios_utils. The disk layout goes only to KeyParameters, and Params is finally packed
 * into additionalData1.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SystemHeartbeat : EvrivexEvent
    {
        #region HeartBeat
        public enum Component
        {
            PrisaRix = 0,
            BIOS,       
            Windows,
            Agent,
			ePSA,
            SupportAssitUpdatePlugin,
            WirelessNetworkAdapter
        }

        public enum PartitionStatus
        {
            Good = 0,
            Mountable = 1,
            Missing = 2
        }    

        /// <summary>
        /// Describes one disk. Size is an unsigned 64-bit value and IsPrimary is a string, and both
        /// are printed as they are into num_disks.
        /// </summary>
        public class DiskData
        {
            public string Type { get; set; }
            public UInt64 Size { get; set; }
            public string IsPrimary { get; set; }
        }

        //Partion summary
        public class ParitionSunmmary
        {
            /// <summary>
            /// DiskNums is sent as given and is never compared with the count of DiskList.
            /// </summary>
            public int DiskNums;
            public List<DiskData> DiskList;
            /// <summary>
            /// Each key is printed after SN=, followed by its list of numbers; see the layout loop
            /// in the constructor.
            /// </summary>
            public Dictionary<string,List<UInt64>> DiskLayout;
            public PartitionStatus SosStatus;
            public PartitionStatus WreStatus;
            public PartitionStatus ImageStatus;
            public bool isBiosCapable;
        }

        //Version info
        public class VersionCollect
        {
            public string AgentVer;
            public string OsVer;
            public string DuVer;
            public string SosVer;
            public string BiosVer;
            public string EpsaVer;
            public string SAUpdatePluginVer;
            public string WifiAdapter;
        }


        protected NameValueCollection Params = new NameValueCollection() { 
            {"Track", BuildTrackCode(Type.SOS_APP, Assembly.GetEntryAssembly().GetName())},
        };

        /// <summary>
        /// Maps each component to its payload key, and every Component member has an entry. A
        /// failed lookup would throw inside the first try block, which logs the exception and skips
        /// any versions not yet written.
        /// </summary>
        Dictionary<Component, string> _compenetsCollection = new Dictionary<Component, string>() {
            {Component.Agent, "AgentVersion"},
            {Component.BIOS,"BiosVersion" },
            {Component.Windows,"WindowsVersion"},
            {Component.PrisaRix,"DUVersion"},          
            {Component.ePSA,"ePSAVersion"}, 
            {Component.SupportAssitUpdatePlugin,"SupportAssitUpdatePlugin"},
            {Component.WirelessNetworkAdapter,"wlan"}
        };

        /// <summary>
        /// Written in place of a version that is null, empty or whitespace, and in place of a date
        /// that is null or empty.
        /// </summary>
        const string N_A = "N/A";

        public SystemHeartbeat(VersionCollect vers,ParitionSunmmary pars)
        {
            eventTypeName = EventType.SYSTEM_TIME.ToString();
            Event_Name = LogEvent.EventName.HeartbeatInfo;
            Event_Category = LogEvent.EventCategory.Status;

            // Set overwrites the SOS_APP track from the field initializer with a MAINOS_APP track.
            Params.Set("Track", BuildTrackCode(Type.MAINOS_APP, Assembly.GetEntryAssembly().GetName()));

            string manuDate = N_A;
            string powerOnDate = N_A;

            // A null vers throws on its first read inside this block; the exception is caught and
            // logged, so no version keys are added. The later SosVer read, which sits outside the
            // try, then throws uncaught.
            try
            {
                String tempVersion = "";
                // Component is always Agent, whatever versions follow.
                Params.Set("Component", Component.Agent.ToString());           
                // Example: an AgentVer of "  " becomes N/A, while "1.2" is kept as is.
                tempVersion = string.IsNullOrWhiteSpace(vers.AgentVer) ? N_A : vers.AgentVer;
                Params.Set(_compenetsCollection[Component.Agent], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.Agent], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.BiosVer) ? N_A : vers.BiosVer;
                Params.Set(_compenetsCollection[Component.BIOS], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.BIOS], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.OsVer) ? N_A : vers.OsVer;
                Params.Set(_compenetsCollection[Component.Windows], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.Windows], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.DuVer) ? N_A : vers.DuVer;
                Params.Set(_compenetsCollection[Component.PrisaRix], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.PrisaRix], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.EpsaVer) ? N_A : vers.EpsaVer;
                Params.Set(_compenetsCollection[Component.ePSA], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.ePSA], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.SAUpdatePluginVer) ? N_A : vers.SAUpdatePluginVer;
                Params.Set(_compenetsCollection[Component.SupportAssitUpdatePlugin], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.SupportAssitUpdatePlugin], tempVersion));

                tempVersion = string.IsNullOrWhiteSpace(vers.WifiAdapter) ? N_A : vers.WifiAdapter;
                Params.Set(_compenetsCollection[Component.WirelessNetworkAdapter], tempVersion);
                KeyParameters.Add(new KeyPair(_compenetsCollection[Component.WirelessNetworkAdapter], tempVersion));
            }
            catch (Exception e)
            {
                utilities.Utils.Log.Error(" SystemHeartbeat(): " + e);
            }

            // SosVer gets no N/A substitution, so a null value is stored as null.
            Params.Set("SOS", vers.SosVer);
            KeyParameters.Add(new KeyPair("SOS", vers.SosVer));

            //build disk param for heartbeat
            StringBuilder diskstatus = new StringBuilder(20);
            foreach (DiskData disk in pars.DiskList)
            {
                diskstatus.Append(string.Format(";type={0},size={1},primary={2}", disk.Type, disk.Size, disk.IsPrimary));
            }
            Params.Set("num_disks", pars.DiskNums.ToString() + diskstatus.ToString());
            Params.Set("SosStatus", pars.SosStatus.ToString());
            Params.Set("WreStatus", pars.WreStatus.ToString());
            Params.Set("ImageStatus", pars.ImageStatus.ToString());
            Params.Set("BIOScapable", pars.isBiosCapable.ToString());

            KeyParameters.Add(new KeyPair("SosStatus", pars.SosStatus.ToString()));
            KeyParameters.Add(new KeyPair("WreStatus", pars.WreStatus.ToString()));
            KeyParameters.Add(new KeyPair("ImageStatus", pars.ImageStatus.ToString()));
            KeyParameters.Add(new KeyPair("BIOScapable", pars.isBiosCapable.ToString()));

            StringBuilder layoutInfo = new StringBuilder(20);
            // Keys A with 0,1 and B with 2 give the string SN=A  0 1SN=B  2. That is a space after
            // each key, a space before each number, and no gap between groups.
            foreach (string SN in pars.DiskLayout.Keys)
            {
                layoutInfo.Append("SN=" + SN + " ");
                foreach (UInt64 index in pars.DiskLayout[SN])
                    layoutInfo.Append(string.Format(" {0}",index));
            }
            KeyParameters.Add(new KeyPair("DiskLayout", layoutInfo.ToString()));

            try
            {
                // Any exception is ignored. The dates then hold N/A or whatever was written before
                // the throw, and empty values become N/A below.
                SMbios_utils.GetManufacturingDate(out manuDate, out powerOnDate);
            }
            catch (Exception)
            {
            }

            Params.Set("ManufactureDate", string.IsNullOrEmpty(manuDate) ? N_A : manuDate);
            Params.Set("FirstPowerOnDate", string.IsNullOrEmpty(powerOnDate) ? N_A : powerOnDate);

            // Both flags are false, as in AccountSummary.
            additionalData1 = BuildAdditionalData(Params, false, false);
        }
        #endregion
    }
}
