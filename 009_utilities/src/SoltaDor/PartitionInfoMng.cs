/*
 * Keeps a process-wide table from partition type to the drive root where that partition is
 * mounted, with "?" meaning not mounted, and maps partition types to and from volume labels. Roots
 * come in one at a time through SetMountedDriveRoot or as a positional array through
 * SetDriveRootPaths. CombineDriveRootPathStrs writes the table out in the same enum order that
 * SetDriveRootPaths reads it in. GetSourceDrive separately reads a drive string from the local
 * machine registry and caches it for the SOSExternalBootDrive property.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace SoltaDor
{
    public static class PartitionInfoMng
    {
        // PARTITION_BASIC_DATA_GUID & PARTITION_SYSTEM_GUID & PARTITION_MSFT_RECOVERY_GUID
        public static readonly Guid PARTITION_BASIC_DATA_GUID = new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");

        public static readonly Guid PARTITION_SYSTEM_GUID = new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");

        public static readonly Guid PARTITION_MSFT_RECOVERY_GUID = new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");

        public static readonly Guid TORRITIX_SUPPORT_GUID = new Guid("79FF1BC4-300C-4CEA-9781-9C6F07B8F382");

        /// <summary>
        /// The mountable form of the support partition uses the same type GUID as the Microsoft
        /// recovery partition type above, so the two fields compare equal.
        /// </summary>
        public static readonly Guid MOUNTABLE_TORRITIX_SUPPORT_GUID = PARTITION_MSFT_RECOVERY_GUID;

        private static readonly string volume_lable_TorritixSupport = "DELLSUPPORT";
        private static readonly string volume_lable_ESP = "ESP";
        private static readonly string volume_lable_IMAGE = "Image";
        private static readonly string volume_lable_MSR = "MSR";
        private static readonly string volume_lable_WINRETOOLS = "WINRETOOLS";
        private static readonly string volume_lable_OS = "OS";

        private static readonly string env_root_DS = "SADriveRootTorritixSupport";
        private static readonly string env_root_ESP = "SADriveRootESP";
        private static readonly string env_root_IMAGE = "SADriveRootIMAGE";

        /// <summary>
        /// Placeholder root meaning not mounted; GetMountedDriveRoot turns it into null, while
        /// CombineDriveRootPathStrs writes it out as is.
        /// </summary>
        private const string param_invalid_drive_root = "?";

        public const string SOURCEDRIVE_SUBKEY = @"SYSTEM\CurrentControlSet\Control";
        public const string SOURCEDRIVE_VALUENAME = "PEBootRamdiskSourceDrive";

        // Create the dictionary.
        static private Dictionary<PartitionType, string> _partRootPaths = new Dictionary<PartitionType, string>();

        // the external boot drive given from registry
        static private string _sosExternalBootDrive = null;

        /// <summary>
        /// Seeds the four partition types that SetMountedDriveRoot accepts with the placeholder, so
        /// those keys exist from the start and read back as null until a real root is set.
        /// </summary>
        static PartitionInfoMng()
        {
            SetMountedDriveRoot(PartitionType.TorritixSupport, param_invalid_drive_root);
            SetMountedDriveRoot(PartitionType.ESP, param_invalid_drive_root);
            SetMountedDriveRoot(PartitionType.Image, param_invalid_drive_root);
            SetMountedDriveRoot(PartitionType.HDDTorritixSupport, param_invalid_drive_root);
        }

        /// <summary>
        /// Stays null until GetSourceDrive finds the Control key; after that it holds what that
        /// call read, which is null if the value is missing.
        /// </summary>
        static public string SOSExternalBootDrive
        {
            get { return _sosExternalBootDrive; }
        }

        /// <summary>
        /// Not the inverse of GetPartitionType for every type: both support types give the same
        /// label, and every other type apart from Image, including MSR, OS and WinreTools, falls
        /// through to the ESP label.
        /// </summary>
        public static string GetVolumeLabel(PartitionType partitionType)
        {
            if (PartitionType.TorritixSupport == partitionType
                || PartitionType.HDDTorritixSupport == partitionType)
            {
                return volume_lable_TorritixSupport;
            }
            else if (PartitionType.Image == partitionType)
            {
                return volume_lable_IMAGE;
            }
            else
            {
                return volume_lable_ESP;
            }
        }

        /// <summary>
        /// Returns false and leaves the table unchanged for a null or whitespace root, or for any
        /// type other than TorritixSupport, Image, ESP and HDDTorritixSupport; the "?" placeholder
        /// passes the check, so it can be used to reset a root.
        /// </summary>
        public static bool SetMountedDriveRoot(PartitionType partitionType, string mountedDriveRoot)
        {
            if (string.IsNullOrWhiteSpace(mountedDriveRoot))
            {
                return false;
            }

            bool ret = true;
            if (PartitionType.TorritixSupport != partitionType && PartitionType.Image != partitionType &&
                PartitionType.ESP != partitionType && PartitionType.HDDTorritixSupport != partitionType)
            {
                ret = false;
            }

            if (ret)
            {
                _partRootPaths[partitionType] = mountedDriveRoot;
            }

            return ret;
        }

        /// <summary>
        /// Returns null both when the type was never stored and when its root is blank or the
        /// placeholder, so callers see only real roots.
        /// </summary>
        public static string GetMountedDriveRoot(PartitionType partitionType)
        {
            string drvRoot = null;

            if (_partRootPaths.ContainsKey(partitionType))
            {
                drvRoot = _partRootPaths[partitionType];

                if (string.IsNullOrWhiteSpace(drvRoot) ||
                    (drvRoot == param_invalid_drive_root))
                {
                    drvRoot = null;
                }
            }

            return drvRoot;
        }

        /// <summary>
        /// Walks every PartitionType value in ascending enum order and appends a space plus that
        /// type's root, or "?" when it has none, so the result has one entry per enum value and
        /// starts with a space.
        /// </summary>
        public static string CombineDriveRootPathStrs()
        {
            string drvRootPathsCombStr = string.Empty;

            foreach (PartitionType e in Enum.GetValues(typeof(PartitionType)))
            {
                string drvRoot = _partRootPaths.ContainsKey(e) ? _partRootPaths[e] : param_invalid_drive_root;

                drvRootPathsCombStr += " " + drvRoot;
            }

            return drvRootPathsCombStr;
        }

        /// <summary>
        /// Assigns roots by position in the same enum order that CombineDriveRootPathStrs uses:
        /// element 0 goes to the first PartitionType value, element 1 to the second, and so on.
        /// Unlike SetMountedDriveRoot it checks neither the type nor the string, so any enum value,
        /// including MSR or OS, can receive a root, and blank entries are stored as given.
        /// </summary>
        public static void SetDriveRootPaths(string[] drvRoots)
        {
            string drvRootPathsCombStr = string.Empty;
            if (drvRoots != null)
            {
                for (int ii = 0; ii < drvRoots.Length; ii++)
                {
                    drvRootPathsCombStr += " [" + drvRoots[ii] + "]";
                }
            }

            // A null or empty array leaves the table untouched.
            if (drvRoots == null || drvRoots.Length == 0)
            {
                return;
            }

            int jj = 0;

            foreach (PartitionType e in Enum.GetValues(typeof(PartitionType)))
            {
                _partRootPaths[e] = drvRoots[jj];
                jj++;

                // Stops when the array runs out, so a short array updates only the leading types
                // and keeps the rest, and entries beyond the number of enum values are ignored.
                if (jj >= drvRoots.Length)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the Control key under HKEY_LOCAL_MACHINE in the default registry view and returns
        /// its PEBootRamdiskSourceDrive string. A missing key, a non-string value or any other
        /// exception yields the empty string, and a missing value yields null.
        /// </summary>
        public static string GetSourceDrive()
        {
            string sourceDrive = string.Empty;
            RegistryKey baseReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            RegistryKey key = null;
            try
            {
                key = baseReg.OpenSubKey(SOURCEDRIVE_SUBKEY);
                if (key != null)
                {
                    sourceDrive = (string)key.GetValue(SOURCEDRIVE_VALUENAME);
                    // The cache is written only on this path, so a missing key or a failed read
                    // leaves the earlier cached value in place.
                    _sosExternalBootDrive = sourceDrive;
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            // The base key is closed last, after the finally block has already closed the subkey.
            baseReg.Close();
            return sourceDrive;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against the six labels; null or any other text,
        /// including the same label in a different letter case, gives Unknown.
        /// </summary>
        public static PartitionType GetPartitionType(string argPartitionLabel)
        {
            if (argPartitionLabel == volume_lable_TorritixSupport)
                return PartitionType.TorritixSupport;
            else if (argPartitionLabel == volume_lable_ESP)
                return PartitionType.ESP;
            else if (argPartitionLabel == volume_lable_IMAGE)
                return PartitionType.Image;
            else if (argPartitionLabel == volume_lable_MSR)
                return PartitionType.MSR;
            else if (argPartitionLabel == volume_lable_OS)
                return PartitionType.OS;
            else if (argPartitionLabel == volume_lable_WINRETOOLS)
                return PartitionType.WinreTools;
            else
                return PartitionType.Unknown;
        }
    }
}
