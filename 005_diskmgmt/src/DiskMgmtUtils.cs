/*
 * Wraps one disk partition as a snapshot of its properties plus the WMI management objects for the
 * partition and its volume, and sorts it into a PartitionClass from its GPT type GUID and label.
 * Operations are handed to WMI helpers, except type and attribute changes, which go through
 * DiskPart using the disk and partition indices; most synchronous methods block on their async
 * twin via Result. Formatting and labelling first switch a partition to the basic data type when
 * needed, run the volume operation, then restore the original type GUID. Each type change is
 * followed by RefreshAsync, which looks the partition up again by disk and partition index and
 * copies the fresh values into this instance, or clears both management objects when it is gone.
 */
using System;
using System.Security.Principal;

namespace diskmgmt
{
    /// <summary>
    /// Label texts that PartitionClass compares against Label, case-insensitively under the current
    /// culture; a label matching none of them leaves the partition as PartitionClass.Other.
    /// </summary>
    public struct ReservedPartitionNames
    {
        public const string EMPTY = "";
        public static readonly string ESP = "ESP";
        public static readonly string MSR = "MSR";
        public static readonly string WINRETOOLS = "WINRETOOLS";
        public static readonly string DSP = "DELLSUPPORT";
        public static readonly string IMAGE = "Image";
        public static readonly string OS = "OS";
        public static readonly string DATA = "DATA";
    }

    /// <summary>
    /// Immutable pair of bounds fixed at construction; nothing checks that min is not above max.
    /// </summary>
    public class PartitionSupportedSize
    {
        private ulong _min, _max;

        public ulong Min => _min;

        public ulong Max => _max;

        public PartitionSupportedSize (ulong min, ulong max)
        {
            _min = min;
            _max = max;
        }
    }

    /// <summary>
    /// GetGptTypeFromGUID normalizes its input with NormalizeGPTID and then matches it against
    /// these brace-less upper-case GUID strings exactly, so a type maps to a GptType only if the
    /// normalized text equals one of them character for character.
    /// </summary>
    public class Partition
    {
        // GPT partition types
        public const string System_Partition     = "C12A7328-F81F-11D2-BA4B-00A0C93EC93B";
        public const string Microsoft_Reserved   = "E3C9E316-0B5C-4DB8-817D-F92DF00215AE";
        public const string Basic_data           = "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7";
        public const string LDM_Metadata         = "5808C8AA-7E8F-42E0-85D2-E1E90434CFB3";
        public const string LDM_Data             = "AF9B60A0-1431-4F62-BC68-3311714A69AD";
        public const string Microsoft_Recovery   = "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC";
        public const string TORRITIX_SUPPORT_OEM     = "79FF1BC4-300C-4CEA-9781-9C6F07B8F382";

        /// <summary>
        /// Snapshot values taken at construction; they go stale after disk changes until Refresh or
        /// RefreshAsync overwrites every one of them through Update.
        /// </summary>
        private FileSystem _filesystem;
        private string _gptguid;
        private GptType _gptType;
        private string _label;
        private string _driveletter;
        private long _size;
        private long _offset;
        private long _freespace;
        private bool _bootable;
        private int _diskIndex;
        private int _partitionIndex;

        /// <summary>
        /// The partition object is used for resize, delete, mount, access paths and attributes, the
        /// volume object for format and label; RefreshAsync sets both to null once the partition
        /// can no longer be found.
        /// </summary>
        private System.Management.ManagementObject _partitionObject;
        private System.Management.ManagementObject _volumeObject;

        public GptType GptType => _gptType;

        /// <summary>
        /// Partition file system type
        /// </summary>
        public FileSystem FileSystem => _filesystem;

        /// <summary>
        /// Partition size
        /// </summary>
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// Partition free space
        /// </summary>
        public long Freespace
        {
            get
            {
                return _freespace;
            }
            set
            {
                _freespace = value;
            }
        }

        /// <summary>
        /// Partition GPT ID
        /// </summary>
        public string GPTGUID => _gptguid;

        /// <summary>
        /// Partition active flag
        /// </summary>
        public bool Bootable => _bootable;

        /// <summary>
        /// Partition offset
        /// </summary>
        public long Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// Partition label
        /// </summary>
        public string Label => _label;

        /// <summary>
        /// Partition drive letter
        /// </summary>
        public string DriveLetter => _driveletter;

        public int DiskIndex => _diskIndex;

        public int PartitionIndex => _partitionIndex;

        /// <summary>
        /// Needs both the GPT type and the label, except for Microsoft_Reserved, which is MSR
        /// whatever its label; e.g. a System_Partition labelled "esp" gives ESP, one labelled
        /// anything else, or with a blank label, gives Other.
        /// </summary>
        public PartitionClass PartitionClass
        {
            get
            {
                PartitionClass partitionClass = PartitionClass.Other;

                switch (GptType)
                {
                    case GptType.System_Partition:
                        if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.ESP, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.ESP;
                        }
                        break;
                    case GptType.Microsoft_Reserved:
                        partitionClass = PartitionClass.MSR;
                        break;
                    case GptType.Basic_data:
                        if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.OS, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.OS;
                        }
                        break;
                    // Recovery partitions are checked against three labels in turn: IMAGE, then
                    // WINRETOOLS, then DSP; the DSP label gives the same class as the OEM support
                    // type below.
                    case GptType.Microsoft_Recovery:
                        if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.IMAGE, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.Image;
                        }
                        else if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.WINRETOOLS, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.WinreTools;
                        }
                        else if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.DSP, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.TorritixSupport;
                        }
                        break;
                    case GptType.TORRITIX_SUPPORT_OEM:
                        if (!string.IsNullOrWhiteSpace (Label) && Label.Equals (ReservedPartitionNames.DSP, StringComparison.CurrentCultureIgnoreCase))
                        {
                            partitionClass = PartitionClass.TorritixSupport;
                        }
                        break;
                }

                return partitionClass;
            }
        }

        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public Partition (bool bootable,
                                int diskIndex,
                                string driveletter,
                                string filesystem,
                                long freespace,
                                string gptguid,
                                string label,
                                long offset,
                                int partitionIndex,
                                long size,
                                string gptType,
                                System.Management.ManagementObject partitionObj,
                                System.Management.ManagementObject volumeObj)
        {
            // The file system and GPT type strings are parsed into enums here, and any text that
            // is not recognized becomes Unknown rather than throwing.
            _bootable = bootable;
            _diskIndex = diskIndex;
            _driveletter = driveletter;
            _filesystem = GetFileSystem (filesystem);
            _freespace = freespace;
            _gptguid = gptguid;
            _label = label;
            _offset = offset;
            _partitionIndex = partitionIndex;
            _size = size;
            _gptType = GetGptTypeFromGUID (gptType);
            _partitionObject = partitionObj;
            _volumeObject = volumeObj;
        }

        #endregion ctor

        public string GetPartitionType ()
        {
            return string.Empty;
        }

        #region public methods

        /// <summary>
        /// Format this partition
        /// </summary>
        public bool Format ()
        {
            // Reformats with the current file system and label as a full format (quickFormat
            // false); blocking on Result wraps any exception in an AggregateException.
            return FormatAsync (FileSystem, Label, false).Result;
        }

        /// <summary>
        /// Format this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FormatAsync ()
        {
            return await FormatAsync (FileSystem, Label, false);
        }

        /// <summary>
        /// Format this partition
        /// </summary>
        public bool Format (FileSystem fs, string label = "", bool quickFormat = false)
        {
            return FormatAsync (fs, label, quickFormat).Result;
        }

        /// <summary>
        /// Format this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FormatAsync (FileSystem fs, string label = "", bool quickFormat = false)
        {
            bool result = false;
            // A type switch is needed when there is no volume object or the type is neither basic
            // data nor recovery; e.g. a System_Partition with a volume gives true, a Basic_data
            // partition with a volume gives false.
            bool changeTypeGuid = _volumeObject == null || (GptType != GptType.Basic_data && GptType != GptType.Microsoft_Recovery);
            // Braces are stripped so the restore call passes the same bare GUID form used by the
            // type constants.
            string originalGPTGUID = GPTGUID.TrimStart ('{').TrimEnd ('}');

            if (changeTypeGuid)
            {
                // ChangeTypeGUID succeeds only if DiskPart applies the type and the refresh that
                // follows yields a volume object; on failure this returns false with nothing
                // formatted.
                if (!await ChangeTypeGUID (Basic_data))
                {
                    // Return if we fail to change type due to safety reasons
                    return result;
                }
            }

            // Must run after ChangeTypeGUID, since its refresh replaces _volumeObject; the
            // continuation records the outcome and restores the type before FormatAsync returns.
            await WMI.FormatPartition (_volumeObject, label, fs, quickFormat).ContinueWith (res =>
            {
                result = res != null && res.Result;

                // Change back the partition type GUID and wait for this to finish
                if (changeTypeGuid)
                {
                    // Wait blocks until the original type is back in place; the restore result is
                    // ignored, and its refresh updates GptType and the management objects again.
                    ChangeTypeGUID (originalGPTGUID).Wait();
                }
            });

            return result;
        }

        /// <summary>
        /// Resize this partition
        /// </summary>
        public bool Resize (ulong sizeInBytes)
        {
            return ResizeAsync (sizeInBytes).Result;
        }

        /// <summary>
        /// Resize this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ResizeAsync (ulong sizeInBytes)
        {
            return await WMI.ResizePartition (_partitionObject, sizeInBytes);
        }

        /// <summary>
        /// Delete this partition
        /// </summary>
        public bool Delete ()
        {
            return DeleteAsync ().Result;
        }

        /// <summary>
        /// Delete this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteAsync ()
        {
            return await WMI.DeletePartition (_partitionObject);
        }

        /// <summary>
        /// Assign a drive letter to this partition
        /// </summary>
        public bool AssignLetter(string letter = "")
        {
            // True only when the WMI call returns 0; any other return code means the access path
            // was not added.
            return AssignDriveLetter (letter) == 0;
        }

        /// <summary>
        /// Assign a drive letter to this partition
        /// </summary>
        public uint AssignDriveLetter (string letter = "")
        {
            System.Management.ManagementBaseObject outObj;

            // Wraps the stored partition management object in the MSFT_PARTITION class each time,
            // so a null object after a failed refresh cannot yield a usable wrapper.
            Microsoft.WMI.Storage.MSFT_PARTITION msftPartition = new Microsoft.WMI.Storage.MSFT_PARTITION (this._partitionObject);

            // With no letter given, a null access path plus the assign flag lets the system pick
            // the next free letter.
            if (string.IsNullOrEmpty (letter))
            {
                return msftPartition.AddAccessPath(null, true, out outObj);
            }

            // A bare letter gets a colon appended, e.g. "E" becomes "E:", and automatic assignment
            // is turned off.
            return msftPartition.AddAccessPath(letter + ":", false, out outObj);
        }

        /// <summary>
        /// Mount this partition
        /// </summary>
        public bool Mount (string mountPoint)
        {
            return MountAsync (mountPoint).Result;
        }

        /// <summary>
        /// Mount this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> MountAsync (string mountPoint)
        {
            return await WMI.MountPartition (this._partitionObject, mountPoint);
        }

        /// <summary>
        /// Unmount this partition
        /// </summary>
        public bool UnMount (string mountPoint = "")
        {
            return UnMountAsync (mountPoint).Result;
        }

        /// <summary>
        /// Unmount this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UnMountAsync (string mountPoint = "")
        {
            return await WMI.UnMountPartition (this._partitionObject, mountPoint);
        }

        /// <summary>
        /// Set the label for this partition
        /// </summary>
        public bool SetLabel (string label)
        {
            return SetLabelAsync (label).Result;
        }

        /// <summary>
        /// Set the label for this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetLabelAsync (string label)
        {
            bool result = false;
            // Same type switch as FormatAsync: partitions without a volume object, or of any type
            // other than basic data or recovery, are temporarily made basic data.
            bool changeTypeGuid = _volumeObject == null || (GptType != GptType.Basic_data && GptType != GptType.Microsoft_Recovery);
            string originalGPTGUID = GPTGUID.TrimStart ('{').TrimEnd ('}');

            if (changeTypeGuid)
            {
                if (!await ChangeTypeGUID (Basic_data))
                {
                    // Return if we fail to change type due to safety reasons
                    return result;
                }
            }

            // Uses the volume object replaced by the refresh inside ChangeTypeGUID, and restores
            // the original type inside the continuation before returning.
            await WMI.SetFileSystemLabel (_volumeObject, label).ContinueWith (res =>
            {
                result = res != null && res.Result;

                // Change back the partition type GUID and wait for this to finish
                if (changeTypeGuid)
                {
                    ChangeTypeGUID (originalGPTGUID).Wait();
                }
            });

            return result;
        }

        /// <summary>
        /// Set the attributes for this partition
        /// </summary>
        public bool SetPartitionAttributes(bool isReadOnly, bool noDefaultDriveLetter, bool isActive, bool isHidden)
        {
            return SetPartitionAttributesAsync (isReadOnly, noDefaultDriveLetter, isActive, isHidden).Result;
        }

        /// <summary>
        /// Set the attributes for this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetPartitionAttributesAsync (bool isReadOnly, bool noDefaultDriveLetter, bool isActive, bool isHidden)
        {
            // The four flags are passed straight through together, so each call sets all of these
            // attributes at once.
            return await WMI.SetPartitionAttributes (this._partitionObject, isReadOnly, noDefaultDriveLetter, isActive, isHidden);
        }

        /// <summary>
        /// Set the GPT type of this partition
        /// </summary>
        public bool SetGPTType (string gptType)
        {
            return SetGPTTypeAsync (gptType).Result;
        }

        /// <summary>
        /// Set the GPT type of this partition asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetGPTTypeAsync (string gptType)
        {
            // Works from the disk and partition indices rather than the management objects, cast
            // to uint; this instance's GptType stays unchanged until a refresh.
            return await DiskPart.SetPartitionGPTType ((uint)DiskIndex, (uint)PartitionIndex, gptType);
        }

        /// <summary>
        /// Set GPT attributes of this partition using DiskPart
        /// </summary>
        public bool SetGPTAttributes (string attributes)
        {
            return SetGPTAttributesAsync (attributes).Result;
        }

        /// <summary>
        /// Set GPT attributes of this partition asynchronously using DiskPart
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetGPTAttributesAsync (string attributes)
        {
            return await DiskPart.SetPartitionGPTAttributes ((uint)DiskIndex, (uint)PartitionIndex, attributes);
        }

        /// <summary>
        /// Try to refresh the partition properties if the partition is still alive (its management objects are still valid).
        /// </summary>
        public bool Refresh ()
        {
            return RefreshAsync ().Result;
        }

        /// <summary>
        /// Runs the lookup on the thread pool; a found partition is copied in with Update, while a
        /// missing one clears both management objects so later volume and partition operations have
        /// nothing to act on.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RefreshAsync ()
        {
            bool result = false;
            await System.Threading.Tasks.Task.Run (()=>
            {
                Partition newPart = PartitionUtils.GetPartitionOnDisk(DiskIndex, PartitionIndex);

                if (newPart != null)
                {
                    Update (newPart);
                    result = true;
                }
                else
                {
                    // this partition object is no longer valid
                    result = false;
                    _volumeObject = null;
                    _partitionObject = null;
                }

            });

            return result;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Enum.TryParse matches member names case-sensitively and also accepts numeric strings;
        /// null, empty or unknown names fall back to Unknown.
        /// </summary>
        private FileSystem GetFileSystem (string fs)
        {
            FileSystem result = FileSystem.Unknown;

            if (!Enum.TryParse (fs, out result))
            {
                return FileSystem.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Null or empty input gives Unknown, as does any normalized GUID that matches none of the
        /// seven type constants.
        /// </summary>
        private GptType GetGptTypeFromGUID (string typeGUID)
        {
            if (string.IsNullOrEmpty (typeGUID))
            {
                return GptType.Unknown;
            }

            typeGUID = utilities.Utils.NormalizeGPTID (typeGUID);

            GptType result = GptType.Unknown;

            switch (typeGUID)
            {
                case Basic_data:
                    result = GptType.Basic_data;
                    break;
                case TORRITIX_SUPPORT_OEM:
                    result = GptType.TORRITIX_SUPPORT_OEM;
                    break;
                case LDM_Data:
                    result = GptType.LDM_Data;
                    break;
                case LDM_Metadata:
                    result = GptType.LDM_Metadata;
                    break;
                case Microsoft_Recovery:
                    result = GptType.Microsoft_Recovery;
                    break;
                case Microsoft_Reserved:
                    result = GptType.Microsoft_Reserved;
                    break;
                case System_Partition:
                    result = GptType.System_Partition;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies every field, management objects included, so callers holding this instance see
        /// the fresh state without swapping references.
        /// </summary>
        private void Update (Partition newPart)
        {
            _bootable = newPart.Bootable;
            _diskIndex = newPart.DiskIndex;
            _driveletter = newPart.DriveLetter;
            _filesystem = newPart.FileSystem;
            _freespace = newPart.Freespace;
            _gptguid = newPart.GPTGUID;
            _label = newPart.Label;
            _offset = newPart.Offset;
            _partitionIndex = newPart.PartitionIndex;
            _size = newPart.Size;
            _gptType = newPart.GptType;
            _partitionObject = newPart._partitionObject;
            _volumeObject = newPart._volumeObject;
        }

        /// <summary>
        /// Succeeds only when DiskPart applies the type, the refresh finds the partition again and
        /// a volume object exists; the refresh makes GptType and the management objects reflect the
        /// new type.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ChangeTypeGUID (string typeGuid = Partition.Basic_data)
        {
            bool result = false;
            if (await DiskPart.SetPartitionGPTType ((uint)DiskIndex, (uint)PartitionIndex, typeGuid))
            {
                if (await RefreshAsync() && _volumeObject != null)
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion private methods
    }
}
