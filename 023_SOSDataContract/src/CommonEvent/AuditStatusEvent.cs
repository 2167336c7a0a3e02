/*
 * Wraps a caller-supplied list of audit key/value pairs as an "AUDIT_STATUS" event and builds
 * verification lists from it by reflection. GetFieldCollection and GetLastDataFieldCollection both
 * call GetMemberDataList. That method walks the public instance members, drops blank values and
 * non-nullable generic types, and sorts the rest by their TelemetryEventAttribute flags. The
 * action list also starts with a copy of AuditStatusEvents, while the status list starts empty.
 */
using Microsoft.CSharp.RuntimeBinder;
using SOSDataContract.BusinessData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TelemetryWrapper.CoreData;
using utilities;
namespace SOSDataContract.CommonEvent
{
	public class AuditStatusEvent : SOSBaseEvent
	{
		private const string EVENT_NAME = "AUDIT_STATUS";

		private const string AUDIT_STATUS_EVENT = "AuditStatusEvents";
		/// <summary>
		/// The generic-type check in GetMemberDataList skips this property, so its pairs reach
		/// output only through the copy made for ActionData, never under this attribute name.
		/// </summary>
		[TelemetryEvent(Name = AUDIT_STATUS_EVENT)]
		public List<KeyValuePair<string, string>> AuditStatusEvents { get; set; }

		/// <summary>
		/// Keeps the caller's list reference, so later changes the caller makes to that list show
		/// up in this event.
		/// </summary>
		public AuditStatusEvent(List<KeyValuePair<string, string>> fields)
		{
			this.EventName = EVENT_NAME;
			this.EventType = EventTypeEnum.EVENT;
			AuditStatusEvents = fields;
		}

		public override List<KeyPair> GetLastDataFieldCollection()
		{
			List<KeyPair> dataFieldCollection = new List<KeyPair>();
			// Status data starts empty, so only members tagged with IsStatusEvent end up here,
			// each converted to a KeyPair.
			GetMemberDataList(CollectDataTpe.StatusData)?.ForEach(p => dataFieldCollection.Add(new KeyPair(p.Key, p.Value)));
			return dataFieldCollection;
		}

		/// <summary>
		/// Return event' s datafield list(for output test file)
		/// </summary>
		public override List<KeyValuePair<string, string>> GetFieldCollection()
		{
			return GetMemberDataList(CollectDataTpe.ActionData);
		}

		/// <summary>
		/// Resets only the name and type; AuditStatusEvents keeps whatever it already held.
		/// </summary>
		public override void GenerateDummyData()
		{
			this.EventName = EVENT_NAME;
			this.EventType = EventTypeEnum.EVENT;
		}

		/// <summary>
		/// Get event member's value and type to build verification data list
		/// </summary>
		private List<KeyValuePair<string, string>> GetMemberDataList(CollectDataTpe collectDataTpe)
		{
			// ToList copies the pairs, so members appended below never alter AuditStatusEvents
			// itself.
			List<KeyValuePair<string, string>> memberDataList = (CollectDataTpe.ActionData == collectDataTpe) ? AuditStatusEvents?.ToList() : new List<KeyValuePair<string, string>>();
			try
			{
				foreach (var member in this.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance).Where(p => p is System.Reflection.PropertyInfo || p is System.Reflection.FieldInfo))
				{
					dynamic parMemberObj = member;
					string memberTypeStr = string.Empty;
					switch (member.MemberType)
					{
						case MemberTypes.Field:
							{
								parMemberObj = member as FieldInfo;
								memberTypeStr = parMemberObj.PropertyType.Name;
								break;
							}
						case MemberTypes.Property:
							{
								parMemberObj = member as PropertyInfo;
								memberTypeStr = parMemberObj.PropertyType.Name;
								break;
							}
					}
					var memberName = parMemberObj.Name;
					var memberValObj = parMemberObj.GetValue(this)?.ToString();
					// Drops a value that prints as blank, and any generic type other than
					// Nullable<T>: for example, List<KeyValuePair<string,string>> is skipped while
					// int? passes.
					if (string.IsNullOrWhiteSpace(memberValObj) || (parMemberObj.PropertyType.IsGenericType && (Nullable.GetUnderlyingType(parMemberObj.PropertyType) == null)))
					{
						LogWrapper.Logger.Debug(string.Format("GetMemberCollectionData:Ignore {0} data, parName={1} and ToString()={2}", memberTypeStr, memberName, memberValObj));
						continue;
					}
					if (typeof(DateTime).Name.Equals(memberTypeStr))
					{
						// A fixed format and culture keep timestamps comparable; for example, a
						// time of 9:05 plus 7 ms is written as "09:05:00.007" after the date part.
						memberValObj = ((DateTime)parMemberObj.GetValue(this)).ToString("yyyy-MM-dd HH:mm:ss.fff", new CultureInfo("en-us"));
					}
					/**As TelemetryWrapper.CoreData.BaseEvent has member variables (EventName/Type/Retension), thus get ExpectEventAttribute contained object at first**/
					var telemetryEventAttTypes = typeof(TelemetryEventAttribute);
					var telemetryEventAttrObj = parMemberObj.GetCustomAttributes(telemetryEventAttTypes, true);
					if (telemetryEventAttrObj.Length > 0)
					{
						// Only the first attribute is examined, because every branch breaks. The
						// continue that follows means a tagged member whose flag does not match
						// the requested kind is left out entirely.
						foreach (var attrObj in telemetryEventAttrObj)
						{
							var telEventAttr = (TelemetryEventAttribute)attrObj;
							if (!string.IsNullOrEmpty(telEventAttr.Name))
							{
								memberName = telEventAttr.Name;
							}
							if (collectDataTpe == CollectDataTpe.ActionData && telEventAttr.IsEventData)
							{
								memberDataList.Add(new KeyValuePair<string, string>(memberName, memberValObj));
								break;
							}
							else if (CollectDataTpe.StatusData == collectDataTpe && telEventAttr.IsStatusEvent)
							{
								memberDataList.Add(new KeyValuePair<string, string>(memberName, memberValObj));
								break;
							}
							break;
						}
						continue;
					}
					// A member with no TelemetryEventAttribute goes into the action list under its
					// own name, and never into the status list.
					if (collectDataTpe == CollectDataTpe.ActionData)
					{
						memberDataList.Add(new KeyValuePair<string, string>(memberName, memberValObj));
					}
				}
			}
			catch (Exception ex)
			{
				// The error is only logged, and the caller gets whatever pairs were gathered
				// before the failure.
				LogWrapper.Logger.Error($"GetMemberCollectionData error: {ex}");
			}

			return memberDataList;
		}
	}
}
