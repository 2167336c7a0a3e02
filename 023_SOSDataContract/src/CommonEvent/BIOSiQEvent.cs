/*
 * Turns an ordered list of BIOS-reported key/value pairs into a telemetry event. The constructor
 * takes out EventName and EventType and merges Name/OldVal/NewVal triples into one "MultiTriad"
 * entry. For UEFI-variable BSOD events it reads a UEFI variable and appends the JSON pairs parsed
 * from it. It then hashes the remaining values into FlagDistinct, replaces empty values with "NA"
 * and keeps the list as BIOSIQEvents. GetFieldCollection and GetLastDataFieldCollection later
 * reflect over the public members and use TelemetryEvent attributes to split them into action data
 * and status data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;
using utilities;
using BIOSiQUtils;
using System.Globalization;

namespace SOSDataContract.CommonEvent
{
    /// <summary>
    /// All processing happens in the constructor, which edits the caller's list in place and then
    /// stores that same list, so the order of the steps there decides what ends up in the hash and
    /// in the output.
    /// </summary>
    public class BIOSiQEvent : SOSBaseEvent
    {
        /// <summary>
        /// Returned for keys that are missing or have empty values, and written over empty values
        /// before the list is stored.
        /// </summary>
        const string DefaultValue = @"NA";
        const string Def_EventName = "EventName";
        const string Def_EventType = "EventType";
        const string Def_OldVal = "OldVal";
        const string Def_NewVal = "NewVal";
        const string Def_Name = "Name";
        const string Flag_Action = "Action";
        const string Def_FlagDistinct = "FlagDistinct";

        const string Def_BIOSIQ_Events = "BIOSIQEvents";
        const string Def_BIOSIQ_UEFI_VARIABLE_EVENT = "BIOSIQ_UEFI_VARIABLE_EVENT";
        const string Def_Source = "Source";
        const string Def_BSOD = "BSOD";
        const string Def_GUID = "GUID";

        /// <summary>
        /// Largest number of bytes read from the BSOD UEFI variable.
        /// </summary>
        const int DefBSOD_Data_LengthMax = 16384;

        /// <summary>
        /// Marked as status data and not as event data, so it appears in GetLastDataFieldCollection
        /// but not in GetFieldCollection.
        /// </summary>
        [TelemetryWrapper.CoreData.TelemetryEvent(Name = Def_FlagDistinct, IsEventData = false, IsStatusEvent = true)]
        public string FlagDistinct { set; get; }

        [TelemetryWrapper.CoreData.TelemetryEvent(Name = Def_BIOSIQ_Events)]
        public List<KeyValuePair<string, string>> BIOSIQEvents { set; get; }

        public BIOSiQEvent(List<KeyValuePair<string, string>> keyValuePairs_BIOSiQInfoOrAlert)
        {
            // A non-empty EventName pair is removed from the list, so it takes no part in the hash
            // or the stored events; an empty or missing one gives "NA".
            EventName = GetValueFromKeyValuePairs(Def_EventName, ref keyValuePairs_BIOSiQInfoOrAlert);

            string eventType = GetValueFromKeyValuePairs(Def_EventType, ref keyValuePairs_BIOSiQInfoOrAlert);
            // Only "Action" (ignoring case) gives Info; any other value, including "NA" for a
            // missing type, gives Alert.
            if (String.Equals(Flag_Action, eventType, StringComparison.CurrentCultureIgnoreCase))
                EventType = EventTypeEnum.Info;
            else
                EventType = EventTypeEnum.Alert;

            // Runs before the BSOD parse, so Name entries that belong to a triad are gone by the
            // time ParseBSODDatabyGUID looks for a Name key.
            CombineMultipleFieldsIntoOneField(Def_Name, ref keyValuePairs_BIOSiQInfoOrAlert);
            // Must run before hashing so that the JSON pairs it appends change FlagDistinct.
            ParseBSODDatabyGUID(ref keyValuePairs_BIOSiQInfoOrAlert);

            // Update this datacontract's 'FlagDistinct' property value to differentiate between Info and Alert events of same 'Guid'.
            FlagDistinct = MakeStringToMd5Key(keyValuePairs_BIOSiQInfoOrAlert);

            // Runs after hashing, so empty values add nothing to the MD5 input instead of "NA".
            ReplaceEmptyValueToDefaultValue(ref keyValuePairs_BIOSiQInfoOrAlert);

            // The stored list is the caller's own list object, now modified.
            BIOSIQEvents = keyValuePairs_BIOSiQInfoOrAlert;
        }

        /// <summary>
        /// Fills in only the event type and name; BIOSIQEvents stays unset.
        /// </summary>
        public override void GenerateDummyData()
        {
            EventType = EventTypeEnum.Info;
            EventName = DefaultValue;
        }

        public override List<KeyPair> GetLastDataFieldCollection()
        {
            List<KeyPair> Keypairs = new List<KeyPair>();
            // The null-conditional guards against GetMemberDataList returning null.
            GetMemberDataList(CollectDataTpe.StatusData)?.ForEach(p => { Keypairs.Add(new KeyPair(p.Key, p.Value)); });
            return Keypairs;
        }

        public override List<KeyValuePair<string, string>> GetFieldCollection()
        {
            return GetMemberDataList(CollectDataTpe.ActionData);
        }

        /// <summary>
        /// ActionData yields the stored BIOS pairs followed by public members that either have no
        /// TelemetryEvent attribute or have one with IsEventData; StatusData yields only members
        /// whose attribute has IsStatusEvent.
        /// </summary>
        private List<KeyValuePair<string, string>> GetMemberDataList(CollectDataTpe collectDataTpe)
        {
            // Copies BIOSIQEvents, so adding member pairs leaves the stored list unchanged.
            List<KeyValuePair<string, string>> GetKeyValuePairs = (collectDataTpe == CollectDataTpe.ActionData) ? BIOSIQEvents?.ToList() : new List<KeyValuePair<string, string>>();

            var thisClass = this;
            try
            {
                BindingFlags flags = BindingFlags.Public |
                                     BindingFlags.Instance;
                // Takes the runtime type's public instance properties and fields, including those
                // it inherits.
                var memberInfos = thisClass.GetType().GetMembers(flags).Where(p => p is PropertyInfo || p is FieldInfo);

                foreach (var memberInfo in memberInfos)
                {
                    dynamic memeber;
                    string type = string.Empty;
                    switch (memberInfo.MemberType)
                    {
                        case MemberTypes.Field:
                            memeber = memberInfo as FieldInfo;
                            type = memeber.PropertyType.Name;
                            break;
                        case MemberTypes.Property:
                            memeber = memberInfo as PropertyInfo;
                            type = memeber.PropertyType.Name;
                            break;
                        default:
                            memeber = memberInfo;
                            break;
                    }

                    var name = memeber.Name;
                    var toString = memeber.GetValue(thisClass)?.ToString();
                    // Skips members whose values are null or blank, and generic types other than
                    // Nullable<T>; the BIOSIQEvents list is skipped by this rule, and its pairs
                    // come from the copy made above.
                    if (string.IsNullOrWhiteSpace(toString) || (memeber.PropertyType.IsGenericType && Nullable.GetUnderlyingType(memeber.PropertyType) == null))
                    {
                        LogWrapper.Logger.Debug(string.Format("GetMemberCollectionData:Ignore {0} data, parName={1} and ToString()={2}", type, name, toString));
                        continue;
                    }
                    if (typeof(DateTime).Name.Equals(type))
                    {
                        // DateTime values get a fixed en-US form such as "2020-01-31 13:05:09.042"
                        // and not the current culture's format.
                        toString = ((DateTime)(memeber.GetValue(thisClass))).ToString("yyyy-MM-dd HH:mm:ss.fff", new CultureInfo("en-us"));
                    }
                    var telemetryAttribute = typeof(TelemetryEventAttribute);
                    var foundAttributes = memeber.GetCustomAttributes(telemetryAttribute, true);
                    if (foundAttributes.Length > 0)
                    {
                        // Only the first attribute is looked at, because every path through the
                        // body ends in break; a non-empty attribute Name replaces the member name
                        // as the key.
                        foreach (TelemetryEventAttribute attribute in foundAttributes)
                        {
                            if (!String.IsNullOrEmpty(attribute.Name))
                                name = attribute.Name;

                            if (collectDataTpe == CollectDataTpe.ActionData && attribute.IsEventData)
                            {
                                GetKeyValuePairs.Add(new KeyValuePair<string, string>(name, toString));
                                break;
                            }

                            if (collectDataTpe == CollectDataTpe.StatusData && attribute.IsStatusEvent)
                            {
                                GetKeyValuePairs.Add(new KeyValuePair<string, string>(name, toString));
                                break;
                            }
                            break;
                        }
                    }
                    else if (collectDataTpe == CollectDataTpe.ActionData)
                        GetKeyValuePairs.Add(new KeyValuePair<string, string>(name, toString));
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("GetMemberCollectionData error: " + e);
            }
            return GetKeyValuePairs;
        }

        /// <summary>
        /// Returns the value of the first pair whose key matches exactly (case-sensitive) and
        /// removes that pair. An empty value returns "NA" and leaves the pair in place. A missing
        /// key, or any exception such as a null value, also gives "NA".
        /// </summary>
        private string GetValueFromKeyValuePairs(string key, ref List<KeyValuePair<string, string>> pool)
        {
            string sRC = DefaultValue;

            try
            {
                for (int index = 0; index < pool.Count; index++)
                {
                    if (key == pool[index].Key)
                    {
                        if (pool[index].Value.Length > 0)
                        {
                            sRC = pool[index].Value;
                            pool.RemoveAt(index);
                        }
                        else
                        {
                            sRC = DefaultValue;
                        }
                        break;
                    }
                }
            }
            catch(Exception)
            {
                sRC = DefaultValue;
            }

            return sRC;
        }

        //Special case, BIOS EVT log issue
        private string CombineMultipleFieldsIntoOneField(string key, ref List<KeyValuePair<string, string>> pool)
        {
            // Merges each run of adjacent Name, OldVal, NewVal pairs into one string and appends
            // it to the pool as a single "MultiTriad" pair; other pairs keep their order. It
            // returns the combined string, or "NA" when no triple is found.
            string sRC = null;
            bool bFound = false;
            try
            {
                // The bound keeps index + 2 in range and is checked again after each removal;
                // pools with fewer than three entries are not scanned.
                for (int index = 0; index < pool.Count - 2; index++)
                {
                    if (key == Def_Name)
                    {
                        if (pool[index].Key == Def_Name)
                        {
                            if (pool[index + 1].Key == Def_OldVal)
                            {
                                if (pool[index + 2].Key == Def_NewVal)
                                {
                                    bFound = true;
                                    //Name
                                    string sTidyUpName = RemoveSepaChar(pool[index].Value);
                                    string sOldVal = pool[index + 1].Value;
                                    string sNewVal = pool[index + 2].Value;
                                    // For example Name "Boot Mode", OldVal "Legacy", NewVal "UEFI"
                                    // adds "BootMode_OldVal\Legacy\BootMode_NewVal\UEFI\"; a null
                                    // name is joined as empty.
                                    sRC += sTidyUpName + "_OldVal" + @"\" + sOldVal + @"\";
                                    sRC += sTidyUpName + "_NewVal" + @"\" + sNewVal + @"\";
                                    // Removes the triple, then steps index back by one so that,
                                    // for index > 0, the loop increment revisits the pair that
                                    // moved into that slot; the clamp keeps index at zero or
                                    // above.
                                    pool.RemoveRange(index--, 3);
                                    if (index < 0)
                                    {
                                        index = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                // A single pair holds every triple found, in order of appearance.
                if (bFound)
                    pool.Add(new KeyValuePair<string, string>(@"MultiTriad", sRC));
            }
            catch (Exception)
            {
                sRC = DefaultValue;
            }

            if (!bFound)
            {
                sRC = DefaultValue;
            }

            return sRC;
        }
        /// <summary>
        /// Runs only for UEFI variable events. It finds the Name and GUID of a BSOD source, reads
        /// that UEFI variable and appends the name/value pairs parsed from its JSON content to the
        /// list. Failures are logged, and the list keeps whatever it had before the failure.
        /// </summary>
        private void ParseBSODDatabyGUID(ref List<KeyValuePair<string, string>> events)
        {
            try
            {
                if (!string.Equals(EventName, Def_BIOSIQ_UEFI_VARIABLE_EVENT, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                bool isBSOD = false;
                string name = "";
                string guid = "";
                foreach (var e in events)
                {
                    if (string.Equals(e.Key, Def_Source, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.Equals(e.Value, Def_BSOD, StringComparison.CurrentCultureIgnoreCase))
                        {
                            isBSOD  = true;
                        }
                    }

                    // isBSOD stays true once a Source=BSOD pair is seen, so only Name and GUID
                    // pairs from that point on are captured, and later ones overwrite earlier
                    // ones.
                    if (isBSOD)
                    {
                        if (string.Equals(e.Key, Def_Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            name = e.Value;
                        }
                        else if (string.Equals(e.Key, Def_GUID, StringComparison.CurrentCultureIgnoreCase))
                        {
                            guid = e.Value;
                        }
                    }
                }

                LogWrapper.Logger.Info(string.Format("BIOSiQUtils ParseBSODDatabyGUID() isBSOD={0}",isBSOD.ToString()));

                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(guid))
                {
                    try
                    {
                        byte[] CountArray = null;
                        uint countofBytes = 0;
                        // The returned count is taken as the number of valid bytes in CountArray;
                        // zero means nothing was read.
                        countofBytes = OSUtilities.ReadUEFIVariable(name, guid, DefBSOD_Data_LengthMax, ref CountArray);
                        if (countofBytes > 0)
                        {
                            // Decodes as ASCII, so any byte above 127 becomes '?'.
                            string jsonString = ASCIIEncoding.ASCII.GetString(CountArray, 0, (int)countofBytes);
                            LogWrapper.Logger.Info(string.Format("BIOSiQUtils ParseBSODDatabyGUID() name={0} guid={1} length={2} json={3}", name, guid, countofBytes, jsonString));
                            if (!string.IsNullOrEmpty(jsonString))
                            {
                                List<KeyValuePair<string, string>> jsonData = BIOSiQ.CBIQJSONParser.JsonStringToNameValuePairs(jsonString);
                                if (jsonData != null)
                                {
                                    events.AddRange(jsonData);
                                }
                                jsonData = null;
                            }
                        }
                        else
                        {
                            LogWrapper.Logger.Info(string.Format("BIOSiQUtils ParseBSODDatabyGUID() name={0} guid={1} length={2}", name, guid, countofBytes));
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("BIOSiQUtils ParseBSODDatabyGUID() Failed to get json data : " + e);
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Info("Exception:{0} when ParseBSODDatabyGUID.", e.ToString());
            }
        }
        /// <summary>
        /// Joins the values of every pair except "Time Stamp" in list order with no separator, then
        /// hashes them, so two events that differ only in time stamp get the same key.
        /// </summary>
        private string MakeStringToMd5Key(List<KeyValuePair<string, string>> keyValuePairs)
        {
            string outString = "";
            StringBuilder sb = new StringBuilder();
            if (sb != null)
            {
                foreach (KeyValuePair<string, string> dataUnitPair in keyValuePairs)
                {
                    if (!String.Equals(dataUnitPair.Key, @"Time Stamp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        sb.Append(dataUnitPair.Value);
                    }
                }
                outString = ToMD5(sb.ToString());
            }
            return outString;
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex characters without dashes, or an
        /// empty string if hashing throws.
        /// </summary>
        private string ToMD5(string str)
        {
            try
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    //Transform String to Byte array
                    byte[] data = Encoding.UTF8.GetBytes(str);
                    //md5
                    return BitConverter.ToString(md5Hash.ComputeHash(data)).Replace("-", string.Empty).ToUpper();
                }
            }
            catch (Exception e)
            {
               LogWrapper.Logger.Info("Exception:{0} when calculating MD5.", e.ToString());
            }
            return "";
        }
        /// <summary>
        /// Trims the string and removes spaces, semicolons, slashes, colons and commas, so "CPU:
        /// Speed/Mode" becomes "CPUSpeedMode"; null gives null.
        /// </summary>
        private string RemoveSepaChar(String s)
        {
            string sC = null;
            if (s != null)
            {
                String[] array = s.Trim().Split(new Char[] { ' ', ';', '/', ':', ',' },
                    StringSplitOptions.RemoveEmptyEntries);

                sC = String.Concat(array);
            }
            return sC;
        }

        private void ReplaceEmptyValueToDefaultValue(ref List<KeyValuePair<string, string>> events)
        {
            try
            {
                for (int i = 0; i < events.Count; i++)
                {
                    // A null value throws here; the exception is logged, and the pairs after it
                    // are left unchanged.
                    if (events[i].Value.Length == 0)
                    {
                        events[i] = new KeyValuePair<string, string>(events[i].Key, DefaultValue);
                    }
                }
            }
            catch(Exception e)
            {
                LogWrapper.Logger.Info("Exception on ReplaceEmptyValueToDefaultValue: {0}.", e.ToString());
            }
        }
    }
}
