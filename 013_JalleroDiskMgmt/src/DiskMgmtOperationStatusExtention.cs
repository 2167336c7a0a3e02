/*
 * Maps DiskMgmtOperationStatus values to the text of their Description attribute, and casts raw
 * UInt32 status codes into that enum so they can be described.
 */
using System;
using System.ComponentModel;
using System.Reflection;
namespace Jallero.DiskMgmt
{
    public static class DiskMgmtOperationStatusExtention
    {
        public static String ToDescriptionString(this DiskMgmtOperationStatus val)
        {
            if (!Enum.IsDefined(typeof(DiskMgmtOperationStatus), val))
            {
                return String.Empty;
            }
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return String.Empty;
            }
            return attributes[0].Description;
        }

        /// <summary>
        /// The cast has no range check; an unmatched code gives an undefined value, which
        /// ToDescriptionString turns into an empty string.
        /// </summary>
        public static DiskMgmtOperationStatus ErrorFromStatus(this UInt32 status)
        {
            return (DiskMgmtOperationStatus)status;
        }
    }
}
