/*
 * Lists the status codes returned for disk, partition, file and job operations, each a 32-bit
 * unsigned value paired with a DescriptionAttribute that holds its user-facing message. A message
 * can be read by reflecting on the enum field and fetching its DescriptionAttribute, the usual way
 * System.ComponentModel descriptions are consumed. Zero is the sole success value, and every other
 * member compares unequal to it, including members that mark deferred or partial completion. Codes
 * are not kept in numeric order, and close meanings such as busy, not found, cancelled and path
 * errors are spread over separate values that a handler has to test one by one.
 */
using System.ComponentModel;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// The uint base type holds every code without sign, up to SERR_UNKNOWN at 0xFFFFFFFF, so a
    /// signed -1 reinterpreted unchecked as uint lands on SERR_UNKNOWN. A cast from any uint yields
    /// a value of this type even when no member matches, so Enum.IsDefined is needed before relying
    /// on the name or description.
    /// </summary>
    public enum DiskMgmtOperationStatus : uint
    {
        /// <summary>
        /// Being zero, this is the default value of the enum, so an unset field or
        /// default(DiskMgmtOperationStatus) reads as success. Comparing against this member is the
        /// only success test the enum offers.
        /// </summary>
        [Description("Success")]
        SERR_SUCCESS = 0x0000,
        /// <summary>
        /// Describes a second initialization within one process; SERR_MANEXIST and SERR_BUSY are
        /// separate values, so a check for this code does not catch them.
        /// </summary>
        [Description("Engine in this process is already initialized")]
        SERR_ENGINE_ALREADY_RUN = 0x00011028,
        /// <summary>
        /// Nonzero, so a plain comparison with SERR_SUCCESS counts a restart-pending result as a
        /// failure; code that accepts deferred completion must recognize this value itself.
        /// Problems with the restart data itself use other codes, such as SERR_NO_RESTART_LOCATION
        /// and SERR_BAD_RESTART_LOG.
        /// </summary>
        [Description("Operation require restart for completion")]
        SERR_NEEDRESTART = 0x0001100B,
        /// <summary>
        /// One of several not-found codes with distinct values: SERR_PART_NOT_FOUND,
        /// SERR_OBJ_NOT_FOUND, SERR_DISK_NOT_CONSIST and SERR_VENDOR_DISK_NOT_FOUND each need their
        /// own case in a switch.
        /// </summary>
        [Description("Disk not found")]
        SERR_DISK_NOT_FOUND = 0x00011008,
        [Description("Partition not found")]
        SERR_PART_NOT_FOUND = 0x0001101b,
        [Description("Operation not allowed for object")]
        SERR_INCOMPATIBLEOP = 0x00012002,
        [Description("Incompatible partition")]
        SERR_BADPART = 0x00010005,
        /// <summary>
        /// General parameter failure; narrower codes such as SERR_BADPARTPARAMS, SERR_SRIPTPARAMS
        /// and SERR_PARAMS_MEMORY have their own values, so a handler keyed on this one misses
        /// them.
        /// </summary>
        [Description("Bad parameter")]
        SERR_BADPARAM = 0x00010060,
        [Description("Incompatible disk")]
        SERR_BADDISK = 0x00011009,
        /// <summary>
        /// Separate from SERR_NOTSUPPORTED and SERR_INCOMPATIBLEOP; all three describe a refused
        /// operation but compare unequal.
        /// </summary>
        [Description("Not implemented operation")]
        SERR_NOTIMPLEMENTED = 0x000100A4,
        [Description("Required service is not available")]
        SERR_INIT_REQUIRED_SERVICE = 0x0001114b,
        [Description("Virtual image is already connected")]
        SERR_VHD_ALREADY_CONNECTED = 0x0001201B,
        /// <summary>
        /// This code and SERR_ENGINE_BUSY lie far above the rest numerically (0x01000000 and
        /// 0x01000001, against the others between 0x00010001 and 0x00012036). A check that assumes
        /// every failure code stays below 0x00020000 would therefore leave them out. SERR_BADOBJ is
        /// a different object-validity code.
        /// </summary>
        [Description("Invalid object used")]
        SERR_INVALID_OBJECT = 0x01000000,
        /// <summary>
        /// Distinct from the plain SERR_BUSY (0x00011013); both report a busy state, so busy
        /// handling has to test both.
        /// </summary>
        [Description("Engine busy")]
        SERR_ENGINE_BUSY = 0x01000001,
        [Description("partition overrun (partition parameters out of disk limits)")]
        SERR_PARTOVERRUN = 0x00010001,
        [Description("cross-linked partitions")]
        SERR_CROSSLINK = 0x00010002,
        /// <summary>
        /// Concerns room for a new partition on the disk; lack of space inside a volume is reported
        /// as SERR_VOLUME_NO_FREE_SPACE instead.
        /// </summary>
        [Description("no free partition space (can't create partition of requested size)")]
        SERR_NOFREESPACE = 0x00010003,
        [Description("no free partition entry (can't create primary record)")]
        SERR_NOFREEENTRY = 0x00010004,
        [Description("extended partition not found.")]
        SERR_NOEXTENDED = 0x00010007,
        [Description("extended partition already exists.")]
        SERR_EXTENDEDEXISTS = 0x0001000a,
        [Description("FDISK structure corrupted")]
        SERR_BADFDISK = 0x00010010,
        [Description("invalid drive specified.")]
        SERR_BADDRV = 0x00010011,
        [Description("no logical disk for this partition")]
        SERR_NOLOGICAL = 0x00010012,
        [Description("unknown partition type (unsupported file system).")]
        SERR_BADPARTTYPE = 0x00010013,
        [Description("Object is not found")]
        SERR_OBJ_NOT_FOUND = 0x00010014,
        /// <summary>
        /// Its text points the user to CHKDSK. The separate FixFsExitStatusType enum carries check
        /// results with its own small numbers (Failed = 1, for example), which do not line up with
        /// these codes and cannot be cast between the two.
        /// </summary>
        [Description("incorrect file system - file allocation faults (f.e.: crosslinked files). CHKDSK should be used to correct.")]
        SERR_BADFS = 0x00010018,
        /// <summary>
        /// Out-of-memory condition; a parameter buffer that is too small is reported separately as
        /// SERR_PARAMS_MEMORY.
        /// </summary>
        [Description("not enough memory.")]
        SERR_NOMEMORY = 0x0001001a,
        [Description("File Input/Output error.")]
        SERR_FILEIO = 0x0001001b,
        [Description("partition parameters out of range.")]
        SERR_BADPARTPARAMS = 0x0001001c,
        /// <summary>
        /// Path failures are split across several distinct values: SERR_BADDIR,
        /// SERR_PATH_NOT_FOUND, SERR_BAD_PATH and SERR_INVALID_PATH.
        /// </summary>
        [Description("Directory is invalid or not exists")]
        SERR_BADDIR = 0x00010021,
        [Description("internal error.")]
        SERR_INTERNAL = 0x00010022,
        [Description("can't open/create file.")]
        SERR_OPENFILE = 0x00010023,
        [Description("invalid archive file.")]
        SERR_BADARC = 0x00010025,
        [Description("An unexpected error has occurred during file execution")]
        SERR_FILEEXEC = 0x00010028,
        [Description("Incorrect volume label. (In delete or restore the partition)")]
        SERR_BADLBL = 0x0001002C,
        [Description("invalid script parameters.")]
        SERR_SRIPTPARAMS = 0x0001002E,
        /// <summary>
        /// Distinct from SERR_ACCESS_DENIED and SERR_OPDENIED_CAUSE_NOSEEK, although all three
        /// report a refusal.
        /// </summary>
        [Description("operation denied.")]
        SERR_OPDENIED = 0x0001002F,
        [Description("incorrect password for decrypt.")]
        SERR_BAD_PASSWORD = 0x00010036,
        [Description("invalid code page file.")]
        SERR_CODEPAGE = 0x00010041,
        [Description("incompatible version components.")]
        SERR_BADVER = 0x00010042,
        [Description("Can't read dynamic disk info.")]
        SERR_DYNINFO_ERROR = 0x0001004B,
        [Description("can't mount partition")]
        SERR_CANT_MOUNT = 0x0001004C,
        [Description("can't umount partition")]
        SERR_CANT_UMOUNT = 0x0001004D,
        /// <summary>
        /// One of several in-use codes, alongside SERR_LOCK_FAILED, SERR_VOLUME_IN_USE and
        /// SERR_CANT_OPERATE_WITH_LOCKED_ARCHIVE; each has its own value.
        /// </summary>
        [Description("Cannot access the file because it is mounted or being used by another process")]
        SERR_SHARING_VIOLATION = 0x0001004F,
        [Description("No restart-demanding operations are available for locked partitions of physical disks ")]
        SERR_CANT_REBOOT_TO_SAFE_MODE = 0x00010050,
        [Description("Sector size specified is not supported.")]
        SERR_UNSUPPORTED_SECTOR_SIZE = 0x00010051,
        [Description("Cluster size specified is not supported.")]
        SERR_UNSUPPORTED_CLUSTER_SIZE = 0x00010056,
        [Description("Access is denied")]
        SERR_ACCESS_DENIED = 0x0001005A,
        /// <summary>
        /// The description embeds a \n line feed, as several others below do, so a display of these
        /// texts has to handle multi-line strings.
        /// </summary>
        [Description("None of the supported devices has been found.\nPlease connect an appropriate device and restart the program.")]
        SERR_VENDOR_DISK_NOT_FOUND = 0x0001005B,
        [Description("Cannot perform the operation cause selected disk is not SSD")]
        SERR_DISK_IS_NOT_SSD = 0x0001005C,
        [Description("Cannot perform the operation cause selected SSD disk is frozen")]
        SERR_SSD_DISK_IS_FROZEN = 0x0001005D,
        [Description("Cannot perform the operation cause selected SSD disk is locked")]
        SERR_SSD_DISK_IS_LOCKED = 0x0001005E,
        [Description("Cannot delete the file or folder")]
        SERR_CANT_DELETE_FILE = 0x0001005F,
        /// <summary>
        /// A user stop is reported by two values, this one and SERR_CANCELLED (0x00012003), so
        /// cancellation handling that tests only one of them misses the other.
        /// </summary>
        [Description("aborted by user.")]
        SERR_ABORTED = 0x00010091,
        [Description("This operation is not supported")]
        SERR_NOTSUPPORTED = 0x00010092,
        [Description("invalid operation code.")]
        SERR_BADOPCODE = 0x00010093,
        [Description("BIO error.")]
        SERR_BIO = 0x00010094,
        /// <summary>
        /// General failure, distinct from SERR_UNDEFINED (0x00011018) and SERR_UNKNOWN
        /// (0xFFFFFFFF); a catch-all handler has to test all three or fall to a default branch.
        /// </summary>
        [Description("Operation failed")]
        SERR_FAILED = 0x00010095,
        [Description("I/O to bad block caused error")]
        SERR_BADBLOCK = 0x00010099,
        [Description("Can't lock source partition")]
        SERR_CANT_LOCK_SOURCE_PART = 0x000100A1,
        [Description("Can't lock target partition")]
        SERR_CANT_LOCK_TARGET_PART = 0x000100A2,
        /// <summary>
        /// The text contains escaped double quotes and refers to a Retry action, so it reads as a
        /// prompt to the user rather than a short status line.
        /// </summary>
        [Description("PM is unable to complete the operation because Windows has performed a write to the source disk. Please make sure that all other open programs are closed and press \"Retry\" to instruct PM to restart the operation. If the problem persists, use the MS-DOS mode version of PM.")]
        SERR_DISK_WRITE = 0x000100A3,
        /// <summary>
        /// Also points the user to CHKDSK. It is not the same as FixFsExitStatusType.NeedReplay,
        /// which is the value 6 in a different enum, while this code is 0x000100A5.
        /// </summary>
        [Description("It is not possible to perform operation because journal is not empty.\nRun CHKDSK to replay journal.")]
        SERR_NEED_REPLAY_JOURNAL = 0x000100A5,
        /// <summary>
        /// These two codes (0x00010062 and 0x00010063) are listed after the 0x000100Ax codes but
        /// are numerically smaller. Because entries are not in value order, a new code has to be
        /// checked against the whole list, since C# accepts a duplicate value silently and
        /// Enum.ToString may then return either name.
        /// </summary>
        [Description("Unable to write file")]
        SERR_WRITE_FILE = 0x00010062,
        [Description("Unable to read file")]
        SERR_READ_FILE = 0x00010063,
        /// <summary>
        /// The stub codes that follow come in exists/doesn't-exist pairs with adjacent values, for
        /// example SERR_PREVEXIST 0x00011002 and SERR_PREVNOTEXIST 0x00011003.
        /// </summary>
        [Description("Stub manager already exists")]
        SERR_MANEXIST = 0x00011000,
        [Description("Stub library wasn't initialized")]
        SERR_STUB_INIT = 0x00011001,
        [Description("Previous Stub virtual manager exists")]
        SERR_PREVEXIST = 0x00011002,
        [Description("Previous Stub virtual manager doesn't exist")]
        SERR_PREVNOTEXIST = 0x00011003,
        [Description("Next Stub virtual manager exists")]
        SERR_NEXTEXIST = 0x00011004,
        [Description("Next Stub virtual manager not doesn't exist")]
        SERR_NEXTNOTEXIST = 0x00011005,
        [Description("Object is not valid")]
        SERR_BADOBJ = 0x00011006,
        [Description("operation is not associated with given StubMan")]
        SERR_BADMAN = 0x00011007,
        [Description("Can't undelete primary partition inside extended partition")]
        SERR_PRIMARYUNDEL = 0x0001100D,
        /// <summary>
        /// Marks the end of a search rather than a fault, but it is nonzero and so fails an
        /// equality test against SERR_SUCCESS; a caller that treats it as a normal end must check
        /// for it explicitly.
        /// </summary>
        [Description("Search ended")]
        SERR_SEARCHENDED = 0x0001100C,
        [Description("Device I/O error")]
        SERR_DEVICE_IO = 0x00011010,
        [Description("Service exception")]
        SERR_SERVICE_EXEPTION = 0x00011011,
        [Description("Bad buffer")]
        SERR_BADBUF = 0x00011012,
        /// <summary>
        /// Plain busy state, separate from SERR_ENGINE_BUSY and SERR_STUB_TEMPORARY_ERROR.
        /// </summary>
        [Description("Busy")]
        SERR_BUSY = 0x00011013,
        [Description("There is no media")]
        SERR_NOMEDIA = 0x00011014,
        /// <summary>
        /// Describes an incomplete result, yet it is nonzero, so a comparison with SERR_SUCCESS
        /// does not count it as success.
        /// </summary>
        [Description("Partial file or operation")]
        SERR_PARTIAL = 0x00011016,
        [Description("File too long")]
        SERR_FILE_TO_LONG = 0x00011017,
        /// <summary>
        /// Catch-all value separate from SERR_UNKNOWN and SERR_FAILED.
        /// </summary>
        [Description("Undefined error")]
        SERR_UNDEFINED = 0x00011018,
        /// <summary>
        /// Reports a buffer that is too small for the parameters, as opposed to the general memory
        /// shortage in SERR_NOMEMORY.
        /// </summary>
        [Description("parameter memory is to small")]
        SERR_PARAMS_MEMORY = 0x0001101A,
        [Description("Information about restart not found")]
        SERR_NO_RESTART_LOCATION = 0x0001101E,
        [Description("Invalid header signature in restart file")]
        SERR_INVALID_RESTART_HEADER_MAGIC = 0x00011021,
        [Description("Invalid operation signature in restart file")]
        SERR_INVALID_RESTART_OPERATION_MAGIC = 0x00011022,
        [Description("Invalid signature in restart location structure")]
        SERR_INVALID_RESTART_LOCATION_MAGIC = 0x00011024,
        [Description("There was an error during restart")]
        SERR_AFTER_RESTART = 0x00011026,
        [Description("Can't create process")]
        SERR_CREATE_PROCESS = 0x00011029,
        /// <summary>
        /// The message contains a \n line feed that breaks it into two lines.
        /// </summary>
        [Description("The cluster size too small to change file system. \nTry to encrease the size of cluster before file system convert.")]
        SERR_SMALL_CLUSTER_TO_CONVERT_TO_FAT = 0x0001102B,
        [Description("Target disk drive is not found")]
        SERR_DISK_NOT_CONSIST = 0x0001102F,
        [Description("Cannot modify this dynamic group.\nPlease make sure that all dynamic disks are connected.")]
        SERR_DYNAMIC_GROUP_NOT_CONSIST = 0x00011031,
        [Description("Cannot perform a task over virtual partition or volume")]
        SERR_INVALID_OPERATION_OVER_VIRTUAL_PART = 0x00011032,
        [Description("Cannot retain selected disk")]
        SERR_CANT_RETAIN_DISK = 0x00011033,
        [Description("Hotpat service is not available")]
        SERR_HOTPAT_NODRIVER = 0x0001103f,
        [Description("Hotpat service internal error")]
        SERR_HOTPAT_INTERNAL = 0x00011040,
        [Description("Cannot modify this dynamic group.\nDuplicate FDISK structure exists.")]
        SERR_FDISK_DUPLICATE = 0x00011041,
        [Description("Cannot destroy the GPT protective partition.")]
        SERR_CANT_DELETE_GPT_PROTECTIVE = 0x00011042,
        [Description("The selected path is not found")]
        SERR_PATH_NOT_FOUND = 0x00011047,
        [Description("The selected resource does not exist or not available at the moment")]
        SERR_RESOURCE_NOT_FOUND = 0x00011048,
        [Description("The scheduled task is not found")]
        SERR_SCHE_TASK_NOT_FOUND = 0x00011049,
        [Description("Path is not valid")]
        SERR_BAD_PATH = 0x0001104a,
        [Description("Directory is not empty")]
        SERR_DIR_NOT_EMPTY = 0x0001104b,
        [Description("Directory is read only")]
        SERR_DIR_READ_ONLY = 0x0001104c,
        [Description("String identifier has wrong format")]
        SERR_BAD_STRING_ID_FORMAT = 0x0001104d,
        [Description("Source object was not processed")]
        SERR_SOURCE_OBJECT_NOT_PROCESSED = 0x0001104e,
        [Description("Unable to open UIM-component")]
        SERR_UIM_NODRIVER = 0x00011100,
        [Description("Unknown Image-format or failed to open specified file")]
        SERR_UIM_UNKNOWN_IMAGE = 0x00011101,
        [Description("UIM failed to complete specified operation.")]
        SERR_UIM_GENERAL_ERROR = 0x00011102,
        [Description("Can't defragment System Windows partitition.\nUse Rescure disk to deframent it")]
        SERR_DEFRAGMENT_FROM_RESCURE_CD = 0x00011103,
        [Description("BootManager exists")]
        SERR_BOOTMANAGER_EXISTS = 0x00011104,
        [Description("BootManager doesn't exist")]
        SERR_BOOTMANAGER_NOEXISTS = 0x00011105,
        [Description("Bad patch area CRC - abort immediately")]
        SERR_BAD_PATCH_AREA = 0x00011110,
        [Description("Can't create/release rwblock, because of old one is using")]
        SERR_RWBLOCK_IN_USE = 0x00011114,
        [Description("Not enough free space on the volume")]
        SERR_VOLUME_NO_FREE_SPACE = 0x00011115,
        [Description("Disk is offline")]
        SERR_DISK_OFFLINE = 0x00011116,
        [Description("Could not find suitable partition for installing system recovery environment.")]
        SERR_CANT_INSTALL_PSR = 0x00011117,
        [Description("Driver not found in repository.")]
        SERR_DRIVER_NOT_FOUND_IN_REPOSITORY = 0x0001111D,
        [Description("Hot processing is not available")]
        SERR_HOTPROCESSING_IS_NOT_AVAILABLE = 0x0001111E,
        [Description("Disk is not initialized")]
        SERR_DISK_NOT_INIT = 0x00011120,
        [Description("Disk is not unique")]
        SERR_DISK_NOT_UNIQUE = 0x00011121,
        [Description("Volumes are incompatible for this operation")]
        SERR_INCOMPATIBLE_VOLUMES = 0x00011122,
        [Description("CopyDisk test failed - facet structure information incompatible.")]
        SERR_COPY_DISK_TEST_FAILED = 0x00011124,
        [Description("Operation denied cause no seek")]
        SERR_OPDENIED_CAUSE_NOSEEK = 0x00011125,
        [Description("Can't Init Volume UFSD")]
        SERR_UFSD_INIT_VOLUME = 0x00011126,
        [Description("There is no possibility to change volume's file system with Windows OS installed.")]
        SERR_CANT_CONVERT_WIN_VISTA_PLUS_PART_TO_NON_NTFS = 0x00011128,
        [Description("You're only allowed to change file system of a volume that accomodates Windows OS between FAT and NTFS file systems.")]
        SERR_CANT_CONVERT_WIN_PART_TO_NON_NTFS_OR_FAT = 0x00011129,
        [Description("There is no possibility to change file system of the volume with Boot Configuration Data.")]
        SERR_CANT_CONVERT_BCD_PART_TO_NON_NTFS = 0x0001112A,
        [Description("There is no possibility to copy virtual disk or partition to itself")]
        SERR_CANT_COPY_VHD_TO_ITSELF = 0x0001112B,
        [Description("There is no possibility to copy virtual container file to itself")]
        SERR_CANT_COPY_VHD_FILE_TO_ITSELF = 0x0001112C,
        [Description("Cannot proceed the operation cause no one partition or disk was passed on.")]
        SERR_CANT_PERFORM_OPERATION_NO_OBJECT_PASSED = 0x0001112D,
        [Description("Disk is not valid exclude object.")]
        SERR_CANT_EXCLUDE_DISK = 0x0001112E,
        [Description("Archive name is not valid.")]
        SERR_BAD_ARCHIVE_NAME = 0x0001112F,
        [Description("Selected disk does not support this operation.")]
        SERR_NOT_VALID_OBJECT_DISK = 0x00011130,
        [Description("Selected partition does not support this operation.")]
        SERR_NOT_VALID_OBJECT_PART = 0x00011131,
        [Description("Extended partition is not valid object for the operation.")]
        SERR_NOT_VALID_OBJECT_EXTENDED = 0x00011132,
        [Description("Selected disk is too small for the operation.")]
        SERR_NOT_VALID_DISK_SIZE = 0x00011133,
        [Description("Virtual container vendor is invalid.")]
        SERR_BAD_VIRTUAL_VENDOR_TYPE = 0x00011135,
        [Description("Dynamic disk is not unique")]
        SERR_DYNAMIC_DISK_COLLISION = 0x0001113C,
        [Description("The disk size exceeds maximum supported size limit of the selected container type.")]
        SERR_DISK_SIZE_IS_OVER_LIMIT = 0x0001113D,
        [Description("Selected object is not valid for file-level operation.")]
        SERR_BAD_FILE_LEVEL_OBJECT = 0x0001113E,
        [Description("A name cannot contain any of the following characters")]
        SERR_BAD_WIN32_NAME = 0x00011142,
        [Description("Failed to perform TRIM command.")]
        SERR_TRIM_COMMAND_FAILED = 0x0001114A,
        [Description("Disk layout contains errors.")]
        SERR_DISK_LAYOUT_ERRORS = 0x0001114C,
        [Description("Some disk layout errors could not be fixed.")]
        SERR_CANT_REPAIR_DISK_LAYOUT = 0x0001114D,
        [Description("Simultaneously copy and resize is required but not possible.")]
        SERR_SIMULTANEOUSLY_COPY_AND_RESIZE_NOT_POSSIBLE = 0x00011151,
        [Description("Disk read/write performance could not be calculated because of no suitable disk area found.")]
        SERR_NOSPACE_TO_CALCULATE_DISK_PERFORMANCE = 0x00011152,
        [Description("Bitlocked Drive Encryption operation failed.")]
        SERR_BDE_OPERATION_FAILED = 0x00011159,
        [Description("PGP wde version is not supported.")]
        SERR_PGPWDE_VERSION_NOT_SUPPORTED = 0x0001115A,
        [Description("PGP wde current configuration is not supported.")]
        SERR_PGPWDE_CONFIGURATION_NOT_SUPPORTED = 0x0001115B,
        [Description("PGP wde current configuration is corrupted.")]
        SERR_PGPWDE_CONFIGURATION_CORRUPTED = 0x0001115C,
        [Description("Bitlocker current configuration is not supported.")]
        SERR_BDE_CONFIGURATION_NOT_SUPPORTED = 0x0001115D,
        [Description("Bitlocker current configuration is corrupted.")]
        SERR_BDE_CONFIGURATION_CORRUPTED = 0x0001115E,
        [Description("Task Scheduler is not available")]
        SERR_SCHE_SERVICE_NOT_AVAILABLE = 0x00011161,
        [Description("Task Scheduler error has occurred")]
        SERR_SCHE_SERVICE_ERROR = 0x00011162,
        [Description("Jobs service is not available")]
        SERR_JOBS_SERVICE_NOT_AVAILABLE = 0x00011163,
        /// <summary>
        /// The SERR_JOBS_ codes cover the job database and job state. A locked database
        /// (SERR_JOBS_DATABASE_LOCKED) and a read-only one (SERR_JOBS_DATABASE_RO) are distinct
        /// values, as are the refusals for a running job and for a finished one.
        /// </summary>
        [Description("Cannot open jobs database")]
        SERR_JOBS_DATABASE_OPEN = 0x00011164,
        [Description("Cannot perform the operation due to database error")]
        SERR_JOBS_DATABASE_ERROR = 0x00011165,
        [Description("Jobs database is not supported of the current version of program")]
        SERR_JOBS_DATABASE_INCOMPATIBLE_VERSION = 0x00011166,
        [Description("Job data is not supported of the current version of program")]
        SERR_JOBS_INCOMPATIBLE_JOB_VERSION = 0x00011167,
        [Description("Item is not found in database")]
        SERR_JOBS_NOT_FOUND_IN_DATABASE = 0x00011168,
        [Description("Job operation code doesn't match to jobs database")]
        SERR_JOBS_JOB_CODE_NOT_MATCH = 0x00011169,
        [Description("Cannot perform the operation cause the job is running")]
        SERR_JOBS_FAILED_CAUSE_JOB_IS_RUNNING = 0x0001116A,
        [Description("Base archive data is not found in database")]
        SERR_JOBS_BACKUP_SET_NOT_FOUND = 0x0001116B,
        [Description("Operation is failed.Possible it has terminated unexpectedly")]
        SERR_JOBS_JOB_FAILED_OR_TERMINATED = 0x0001116F,
        [Description("Cannot delete item.Possible it's in use")]
        SERR_JOBS_JOB_CANT_DELETE = 0x00011170,
        [Description("Job item is already exists in database")]
        SERR_JOBS_ALREADY_EXISTS_IN_DATABASE = 0x00011172,
        [Description("Cannot perform the operation due to database is locked")]
        SERR_JOBS_DATABASE_LOCKED = 0x00011173,
        [Description("Cannot perform the operation cause the job is already done")]
        SERR_JOBS_FAILED_CAUSE_JOB_IS_DONE = 0x00011174,
        [Description("Cannot perform the operation cause not enough permission to access database")]
        SERR_JOBS_DATABASE_RO = 0x00011175,
        [Description("Can't modify protected partition")]
        SERR_PROTECTED = 0x00012000,
        /// <summary>
        /// The description quotes a file name with escaped double quotes; SERR_BAD_RESTART_LOG
        /// covers the case where that file exists but has the wrong format.
        /// </summary>
        [Description("No \"restart.log\" found")]
        SERR_NORESTARTLOG = 0x00012001,
        /// <summary>
        /// Pairs with SERR_ABORTED (0x00010091) as the other value for a stopped operation.
        /// </summary>
        [Description("Operation was cancelled")]
        SERR_CANCELLED = 0x00012003,
        [Description("Path is invalid.")]
        SERR_INVALID_PATH = 0x00012004,
        [Description("Requested action can not be done from this CD.Insert main disk.")]
        SERR_INSERT_MAIN_DISK = 0x00012005,
        [Description("Temporary error")]
        SERR_STUB_TEMPORARY_ERROR = 0x00012007,
        [Description("This version can't be rebooted")]
        SERR_NO_REBOOT_ENABLE = 0x00012009,
        [Description("Dynamic disk can't be used as the target one while disk copy operation.")]
        SERR_CANT_COPY_TO_DYNAMIC = 0x0001200F,
        [Description("Restart log file has wrong format")]
        SERR_BAD_RESTART_LOG = 0x00012010,
        [Description("Can create mask for wipe operation")]
        SERR_WIPER_MASK_ERROR = 0x00012013,
        [Description("Windows Server is not supported")]
        SERR_LICENCE_NO_NT_SERVERS_SUPPORT = 0x00012014,
        /// <summary>
        /// Volume-level lock failure, distinct from SERR_CANT_LOCK_SOURCE_PART and
        /// SERR_CANT_LOCK_TARGET_PART.
        /// </summary>
        [Description("Operation failed because volume was locked by another application")]
        SERR_LOCK_FAILED = 0x00012015,
        [Description("Invalid registry hive")]
        SERR_BAD_REGISTRY_HIVE = 0x00012017,
        [Description("Restart operation not found")]
        SERR_RESTART_OPERATION_NOT_FOUND = 0x00012019,
        [Description("Can't operate with restart operation")]
        SERR_CANT_OPERATE_WITH_RESTART_OPERATION = 0x0001201A,
        [Description("Unknown virtual image type")]
        SERR_VHD_UNKNOWN_TYPE = 0x0001201C,
        [Description("Bad virtual image size")]
        SERR_VHD_BADSIZE = 0x0001201D,
        [Description("Partition is too large for selected file system.")]
        SERR_FS_SIZE_TOO_LARGE = 0x00012021,
        [Description("Device limit overrun")]
        SERR_VM_DEVICE_LIMIT = 0x00012022,
        [Description("Cannot remove bitlocker protected partition, please remove it first manually")]
        SERR_CANT_REMOVE_BITLOCKER_VOLUME = 0x0001202A,
        [Description("Bitlocker-encrypted partition is not successfully unlocked")]
        SERR_BITLOCKER_PARTITION_IS_NOT_UNLOCKED = 0x0001202B,
        [Description("The operation cannot be performed as an other operation (i.e backup, copy, etc.,using volume is currently in progress")]
        SERR_VOLUME_IN_USE = 0x0001202E,
        [Description("Cannot perform the operation cause archive is in use")]
        SERR_CANT_OPERATE_WITH_LOCKED_ARCHIVE = 0x0001202F,
        [Description("Write to disk with enabled SIP is denied")]
        SERR_WRITE_TO_SIP_ENABLED_DISK = 0x00012032,
        [Description("Can't perform SSD Trim on partition with unaligned start or cluster size")]
        SERR_TRIM_UNALIGNED_PARTITION = 0x00012035,
        [Description("The requested size change is too small, please make larger change")]
        SERR_RESIZE_CHANGE_TOO_SMALL = 0x00012036,
        /// <summary>
        /// This is the largest uint value, 0xFFFFFFFF. Converted to int in an unchecked context it
        /// becomes -1, and a checked conversion throws OverflowException.
        /// </summary>
        [Description("Unknown error")]
        SERR_UNKNOWN = 0xFFFFFFFF,
    };
}
