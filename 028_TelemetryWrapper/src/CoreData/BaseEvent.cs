/*
 * Serves as the base for telemetry events, giving each instance a fresh GUID id and a UTC creation
 * timestamp when it is constructed. Subclasses add their own members. Reflection over the runtime
 * type's public instance properties and fields turns an event into name/value string pairs.
 * TelemetryEventAttribute decides which members count as action data or status data, and under
 * what key. GetFieldCollection and GetLastDataFieldCollection are two views over that one routine.
 * PostEvent and DirectSendEvent hand the whole event to the TelemetryService singleton.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using utilities;

namespace TelemetryWrapper.CoreData
{
    public abstract class BaseEvent
    {
        /// <summary>
        /// Const fields are static, so GetMemberDataList, which scans instance members only, never
        /// collects these.
        /// </summary>
        public const string UNDEFINED = "NA";
        public const string Def_MultiTriad = "MultiTriad";

        #region PrivateVariable

        private EventTypeEnum _eventTypeEnum;

        private string _eventName = string.Empty;

        private SoftwareEventTypeEnum _softwareEventType = SoftwareEventTypeEnum.MetricBased;        

        #endregion

        #region Constructor
        /// <summary>
        /// Subclasses must implement this; nothing shown here calls it.
        /// </summary>
        public abstract void GenerateDummyData();
        
        public BaseEvent()
        {
            EventId = GetEventID();
            // The timestamp has millisecond precision and uses a fixed en-us culture, so its text
            // does not depend on the machine's locale settings.
            CreationTimeUTC = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", new CultureInfo("en-us"));
            SoftwareEventType = SoftwareEventTypeEnum.MetricBased;
        }

        #endregion

        #region PrivateFunction

        private string GetEventID()
        {
            return Guid.NewGuid().ToString();
        }

        #endregion


        #region Common Property

        /// <summary>
        /// IsEventData true puts this member into the action data from GetFieldCollection, where
        /// the enum value goes out as its name through ToString.
        /// </summary>
        [TelemetryEvent(IsEventData = true)]
        public EventTypeEnum EventType
        {
            get { return _eventTypeEnum; }
            protected set
            {
                _eventTypeEnum = value;
            }
        }

        /// <summary>
        /// IsEventData is false and no status flag is set, so EventName is left out of both
        /// collections.
        /// </summary>
        [TelemetryEvent(IsEventData = false)]
        public string EventName
        {
            get { return _eventName; }
            protected set
            {
                _eventName = value;
            }
        }

        [TelemetryEvent(IsEventData = true)]
        public string EventId { get; set; }

        [TelemetryEvent(IsEventData = false)]
        public string CreationTimeUTC { get; set; }

        [TelemetryEvent(IsEventData = false)]
        public SoftwareEventTypeEnum SoftwareEventType
        {
            get { return _softwareEventType; }
            protected set { 
                _softwareEventType = value; 
            }
        }

        /// <summary>
        /// This member has no attribute, but its type is a generic List, so GetMemberDataList skips
        /// it and its pairs never reach either collection.
        /// </summary>
        public List<KeyValuePair<string, string>> EventValue { get; set; }       

        #endregion
       
       
        #region DAL properties
        /// <summary>
        /// Builds the status view: only members whose TelemetryEventAttribute has IsStatusEvent
        /// set, copied into KeyPair objects.
        /// </summary>
        public virtual List<KeyPair> GetLastDataFieldCollection()
        {
            List<KeyPair> result = new List<KeyPair>(); 
            GetMemberDataList(CollectDataTpe.StatusData)?.ForEach(p => result.Add(new KeyPair(p.Key, p.Value)));
            return result;
        }

        /// <summary>
        /// Builds the action view: members flagged IsEventData, plus every member that carries no
        /// TelemetryEventAttribute at all.
        /// </summary>
        public virtual  List<KeyValuePair<string,string>> GetFieldCollection()
        {
            return  GetMemberDataList(CollectDataTpe.ActionData);
        }

        private List<KeyValuePair<string, string>> GetMemberDataList(CollectDataTpe collectDataTpe)
        {
            List<KeyValuePair<string, string>> collectMemberData = new List<KeyValuePair<string, string>>();
            var @this = this;
            try
            {
                //Get Property and Field data
                BindingFlags bindFlage = BindingFlags.Public | BindingFlags.Instance;
                // GetType() returns the runtime subclass, so members declared by subclasses are
                // scanned too; the filter drops methods, events and constructors.
                foreach (var memberInfo in @this.GetType().GetMembers(bindFlage).Where(p => p is PropertyInfo || p is FieldInfo))
                {
                    dynamic member = memberInfo;
                    string parType = string.Empty;
                    Type valueType = null;

                    switch (memberInfo.MemberType)
                    {
                        case MemberTypes.Field:
                        member = (FieldInfo)memberInfo;
                        valueType = member.FieldType;
                        parType = valueType.Name;
                        break;
                        case MemberTypes.Property:
                        member = (PropertyInfo)memberInfo;
                        valueType = member.PropertyType;
                        parType = valueType.Name;
                        break;                    
                        default:
                        break;
                    }

                    var parName = member.Name;
                    var parValue = member.GetValue(@this);
                    var parValueToString = parValue?.ToString();

                    // Members are skipped when their value is null or blank, or when their type is
                    // generic but not Nullable<T>. For example, an int? holding 5 passes, while a
                    // List never does.
                    if (String.IsNullOrWhiteSpace(parValueToString) ||
                        (valueType.IsGenericType && (Nullable.GetUnderlyingType(valueType) == null)))
                    {
                        LogWrapper.Logger.Debug($"GetMemberCollectionData:Ignore {parType} data, parName={parName} and ToString()={parValueToString}");
                        continue;
                    }


                    // DateTime members get the same fixed format as CreationTimeUTC instead of the
                    // culture-dependent default ToString.
                    if ((typeof(DateTime).Name.Equals(parType)))
                        parValueToString = ((DateTime)member.GetValue(@this)).ToString("yyyy-MM-dd HH:mm:ss.fff", new CultureInfo("en-us"));

                    //check the custom attribute and property value
                    var propertyAttribute = (member.GetCustomAttributes(typeof(TelemetryEventAttribute), true)); 
                    if (propertyAttribute.Length > 0)
                    {
                        foreach (var attribute in (propertyAttribute))
                        {
                            // Only the first TelemetryEventAttribute is used, because the loop
                            // breaks after one pass. A non-empty Name replaces the member name as
                            // the key.
                            var teleEventAtrribute = (TelemetryEventAttribute)attribute;
                            if (!String.IsNullOrEmpty(teleEventAtrribute.Name))
                                parName = teleEventAtrribute.Name;

                            //step #1:  Collect event meta data.
                            if ((collectDataTpe == CollectDataTpe.ActionData) && (teleEventAtrribute.IsEventData))
                                collectMemberData.Add(new KeyValuePair<string, string>(parName, parValueToString));

                            //step #2:  Collect status data.
                            else if ((CollectDataTpe.StatusData == collectDataTpe) && (teleEventAtrribute.IsStatusEvent))
                                collectMemberData.Add(new KeyValuePair<string, string>(parName, parValueToString));

                            break;
                        }
                    }
                    else if (CollectDataTpe.ActionData == collectDataTpe)
                        collectMemberData.Add(new KeyValuePair<string, string>(parName, parValueToString));

                }

            }
            catch (Exception ex)
            {
                // An exception ends the scan; the pairs gathered before it are returned rather
                // than the error being thrown.
                LogWrapper.Logger.Error("GetMemberCollectionData error: " + ex);
            }
            return collectMemberData;
        }
        public enum CollectDataTpe
        {
            ActionData,
            StatusData
        }
        #endregion        


        #region Transaction function

        public virtual bool PostEvent()
        {
            // Passes this event to the shared TelemetryService instance and returns its bool
            // result unchanged.
            return TelemetryService.Instance.AddEvent(this);
        }

        public virtual bool DirectSendEvent()
        {
            return TelemetryService.Instance.DirectSendEvent(this);
        }
        
        #endregion
        #region SupportData Enum

        public enum SoftwareEventTypeEnum
        {
            OTP,
            MetricBased
        }
        #endregion
    }
}
