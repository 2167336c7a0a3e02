/*
 * Reads platform facts from SMBIOS tables through the shared SMBiosTableReader singleton, plus one
 * native firmware-type query. Each getter asks the reader for records of one SMBIOS type and
 * deserializes the record bytes into a struct. It then resolves a string index or an OEM string
 * tag through the reader. Most getters accept only a single record and return null, or false for
 * WMIDACmdSupported, when none or several exist. GetHEVCFlag instead falls back to true. The class
 * is a process-wide singleton built during type initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NativeWrapper;

namespace SystemHelper
{
    public sealed class TorritixSystemInfo
    {
        private SMBiosTableReader smbReader;
        /// <summary>
        /// Created eagerly by the static initializer, and the private constructor prevents any
        /// other instance.
        /// </summary>
        private static readonly TorritixSystemInfo _inst = new TorritixSystemInfo();
        private Tracing Tracer;

        public static TorritixSystemInfo Instance => _inst != null ? _inst : null;

        /// <summary>
        /// Caches the reader and tracer singletons so every getter shares one SMBIOS reader.
        /// </summary>
        private TorritixSystemInfo()
        {
            smbReader = SMBiosTableReader.Instance;
            Tracer = Tracing.Instance;
        }

        // use SystemHelperInterop and Help Dll to check whether it is Legacy OR UEFI
        public SystemHelperInterop.FIRMWARE_TYPE FirmwareType
        {
            // When the native GetFirmwareType call reports failure, the out value is ignored and
            // FIRMWARE_TYPE_UNKNOWN is returned instead.
            get
            {
                SystemHelperInterop.FIRMWARE_TYPE FirmwareUsed;
                return SystemHelperInterop.GetFirmwareType(out FirmwareUsed) ? FirmwareUsed : SystemHelperInterop.FIRMWARE_TYPE.FIRMWARE_TYPE_UNKNOWN;
            }
        }

        // Query SMBIOS Strings
        // Request SMBIOS Tables
        public bool WMIDACmdSupported()
        {
            var isSupport = false;

            // Only a single record of this type is inspected; a null result, zero records or
            // several records all leave the answer false.
            var wmiDaSupports = smbReader.GetRecordsOfTypeID(177);
            if (wmiDaSupports != null)
                if (wmiDaSupports.Count == 1)
                {
                    // << get byte data to struct SMBiosMiscBiosFlags
                    byte[] bData = wmiDaSupports.OfType<SMBiosRecord>().First().RecordData;
                    var miscBiosFlags = (SMBiosMiscBiosFlags) Utils.DeserializeObj(bData, typeof(SMBiosMiscBiosFlags));

                    // The flag is tested by masking, so other bits set in Flags0 do not change the
                    // result.
                    if ((miscBiosFlags.Flags0 & MiscBiosFlags0.WMIDAAuthenticationSupported) == MiscBiosFlags0.WMIDAAuthenticationSupported)
                        isSupport = true;
                }
            return isSupport;
        }

        public string GetBiosPlatformID()
        {
            string platformId = null;
            // Type 11 is the SMBIOS OEM Strings structure; the platform ID is whatever the reader
            // finds under tag "1", and it stays null unless exactly one such record exists.
            var oemStrings = smbReader.GetRecordsOfTypeID(11);
            if (oemStrings != null)
                if (oemStrings.Count == 1)
                {
                    byte[] bData = oemStrings.OfType<SMBiosRecord>().First().RecordData;

                    platformId = smbReader.GetOemStrByTag(bData, "1");
                }
            return platformId;
        }

        public string GetServiceTag()
        {
            string serviceTag = null;
            var sysEnclosures = smbReader.GetRecordsOfTypeID(3);
            if (sysEnclosures != null)
            {
                // Each enclosure record is deserialized so its Type byte can be checked. Masking
                // with 127 drops bit 7, so a raw value of 140 (128 + 12) is excluded just like 12.
                var systemEnclosures = from systemCnc in sysEnclosures
                    let recCnc = systemCnc
                    let sseCnc = (SMBiosSystemEnclosure) Utils.DeserializeObj(recCnc.RecordData,
                        typeof(SMBiosSystemEnclosure))
                    where (sseCnc.Type & 127) != 12
                    select new
                    {
                        recCnc,
                        sseCnc
                    };
                // Every remaining enclosure overwrites serviceTag, so with several enclosures the
                // last one in reader order wins; with none left the result stays null.
                foreach (var x in systemEnclosures)
                    serviceTag = smbReader.getRecStrByIdx(x.recCnc.RecordData,
                        x.recCnc.RecordHdr.Length - Marshal.SizeOf(typeof(SMBiosRecordHdr)), x.sseCnc.SerialNumber);
            }
            return serviceTag;
        }

        public string GetMotherboardPPID()
        {
            string ppid = null;
            var smBiosPpids = smbReader.GetRecordsOfTypeID(2);
            if (smBiosPpids != null)
                if (smBiosPpids.Count == 1)
                {
                    var rec = smBiosPpids.OfType<SMBiosRecord>().First();
                    var sse = (SMBiosBaseboard) Utils.DeserializeObj(rec.RecordData, typeof(SMBiosBaseboard));

                    // The offset passed is the header's Length minus the marshalled header size,
                    // for example 15 - 4 = 11 if the header marshals to 4 bytes. The SerialNumber
                    // byte is the string index resolved from there.
                    ppid = smbReader.getRecStrByIdx(rec.RecordData,
                        rec.RecordHdr.Length - Marshal.SizeOf(typeof(SMBiosRecordHdr)), sse.SerialNumber);
                }
            return ppid;
        }

        public string GetBiosVersion()
        {
            string biosVersion = null;
            var smBiosBiosVersion = smbReader.GetRecordsOfTypeID(0);
            if (smBiosBiosVersion != null && smBiosBiosVersion.Count == 1)
            {
                var rec = smBiosBiosVersion.OfType<SMBiosRecord>().First();
                var smBersion = (SMBiosBiosInfo) Utils.DeserializeObj(rec.RecordData, typeof(SMBiosBiosInfo));

                // Resolves the BiosVersion string index the same way as GetMotherboardPPID; zero
                // or several type 0 records yield null.
                biosVersion = smbReader.getRecStrByIdx(rec.RecordData,
                    rec.RecordHdr.Length - Marshal.SizeOf(typeof(SMBiosRecordHdr)), smBersion.BiosVersion);
            }

            return biosVersion;
        }

        private const string feature_HEVC_Disable = "Feature - 000"; // Disable HEVC Option
        public bool GetHEVCFlag()
        {
            // HEVC stays allowed unless the OEM string under tag "34" matches feature_HEVC_Disable
            // ignoring case. A missing record, an empty string, any other text or an exception all
            // keep true.
            var retVal = true;//default Nature: HEVC allowed
            IReadOnlyCollection<SMBiosRecord> smBiosOemStringsHEVC = null;
            try
            {
                smBiosOemStringsHEVC = smbReader.GetRecordsOfTypeID(11);
                if (smBiosOemStringsHEVC != null)
                {
                    if (smBiosOemStringsHEVC.Count == 1)
                    {
                        var bData = smBiosOemStringsHEVC.OfType<SMBiosRecord>().First().RecordData;
                        var hevcFlag = smbReader.GetOemStrByTag(bData, "34");
                        bool isNullOrEmpty = string.IsNullOrEmpty(hevcFlag);
                        LogWrapper.Logger.Info("HEVC flag from bios: " + hevcFlag, Array.Empty<object>());
                        if (!isNullOrEmpty && hevcFlag.Equals(feature_HEVC_Disable, StringComparison.InvariantCultureIgnoreCase))//HEVC disabled
                        {
                            retVal = false;
                            LogWrapper.Logger.Info(nameof(SMBiosRecord)+" for HEVC Flag :"+ hevcFlag, Array.Empty<object>());
                        }
                        else if (isNullOrEmpty)
                            LogWrapper.Logger.Info("HEVC flag is null or empty", Array.Empty<object>());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so callers cannot tell a failure from an allowed
                // flag.
                LogWrapper.Logger.Error("GetHEVCFlag() threw exception : " + ex.Message, Array.Empty<object>());
            }
            return retVal;
        }
    }
}
