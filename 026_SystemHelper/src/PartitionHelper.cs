/*
 * Finds the GPT boot disk through the Windows Storage WMI classes, groups its partitions by GPT
 * type, and manages two of them: the EFI system partition and the partition typed
 * GptType_TorritixSupport. Initializer must run first: it connects the scope, picks the disk,
 * fills dictPartsObjs and enables the symlink privilege, and most other members read dictPartsObjs
 * or mobjBootDisk. Mounting creates a directory symlink under %SystemRoot%\Temp that points at the
 * partition's GLOBALROOT device path, and records it in dictPartsMPs; the path and unmount methods
 * read it back from there. Free space can be made by shrinking the largest basic data partition,
 * and the support partition can then be created and formatted. Stop disposes the WMI objects and
 * drops both dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading.Tasks;
using System.Linq;

using LibIO = System.IO;

namespace SystemHelper
{
	/// <summary>
	/// The PartitionHelper methods that rethrow use this type, and the two-argument constructor
	/// keeps the caught exception as InnerException.
	/// </summary>
	public class PartitionHelperException : System.Exception
	{
		public PartitionHelperException()
		{ }

		public PartitionHelperException(string msg)
			: base(msg)
		{ }

		public PartitionHelperException(string msg, System.Exception inner)
			: base(msg, inner)
		{ }
	}

	public sealed class PartitionHelper
	{
		#region  Constants

		/// <summary>
		/// The WMI namespace that holds MSFT_Disk and MSFT_Partition; Initializer connects
		/// mgmtScope to it.
		/// </summary>
		const string nsStorage = @"\\.\root\microsoft\windows\storage";
		const string pathClsDisk = "MSFT_Disk";
		const string pathClsPart = "MSFT_Partition";

		/// <summary>
		/// D1 sets a minimum of one digit and adds no padding. For example, disk 0 with partition 2
		/// gives \\?\GLOBALROOT\Device\Harddisk0\partition2\ and disk 12 gives Harddisk12.
		/// </summary>
		const string gblDevpathTemplate = @"\\?\GLOBALROOT\Device\Harddisk{0:D1}\partition{1:D1}\";

		const string GptType_Null = "{00000000-0000-0000-0000-000000000000}";
		/// <summary>
		/// These strings are compared with the GptType values read from partitions as dictionary
		/// keys, using ordinal, case-sensitive string equality, so braces and letter case must
		/// match what the provider returns.
		/// </summary>
		const string GptType_EFISysPart = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";
		const string GptType_MsftResv = "{e3c9e316-0b5c-4db8-817d-f92df00215ae}";
		const string GptType_BasicData = "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}";
		const string GptType_MsftRecovery = "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";
		const string GptType_TorritixSupport = "{79ff1bc4-300c-4cea-9781-9c6f07b8f382}";

		/// <summary>
		/// Used as the FileSystemLabel when FormatTorritixSOSVolume formats the support volume.
		/// </summary>
		const string TorritixSupport_Label = "DELLSUPPORT";
		const string ESP_Label = "ESP";

		#endregion

		#region  Static Members

		/// <summary>
		/// Assigned during type initialization, and the constructor is private, so Instance hands
		/// out this single object.
		/// </summary>
		static readonly PartitionHelper _inst = new PartitionHelper();

		internal static PartitionHelper Instance
		{
			get
			{
				if (null!=_inst)
				{
					return _inst;
				}
				return null;
			}
		}

		#endregion  Static Members

		#region Instance Members

		//the partition style and boot partition indicator on the MSFT_Disk instance
		//are used to find the disk that is boot and gpt format
		public enum DiskPartitionStyle 
			: 
			ushort
		{
			/// <summary>
			/// The members are numbered 0, 1 and 2 so that the UInt16 PartitionStyle value read in
			/// Initializer casts directly; only GPT is acted on.
			/// </summary>
			Unknown = 0,
			MBR,
			GPT
		}


		/// <summary>
		/// Used as the key of dictPartsMPs. Default struct equality compares all four fields, so a
		/// lookup key must be built exactly the way the Mount methods stored it.
		/// </summary>
		public struct DiskPart
		{
			public uint DiskNum;
			public uint PartNum;
			public string GptType;
			/// <summary>
			/// The position within the list stored for GptType in dictPartsObjs; every shown caller
			/// passes 0.
			/// </summary>
			public int gpttypeInst;

			public DiskPart(uint DiskNo, uint PartNo, string PartType, int Idx)
			{
				DiskNum = DiskNo;
				PartNum = PartNo;
				GptType = PartType;
				gpttypeInst = Idx;
			}
		}


		//mount point directories of the mounted boot disk partitions
		Dictionary<DiskPart, LibIO.DirectoryInfo> dictPartsMPs;

		//dictPartsObjs is a Dictionary of the MSFT_Partition instances
		//assocated with the boot disk
		//using the GPT Type Guid as their key for lookups
		SimpleMultiVaulesDict<string, ManagementObject> dictPartsObjs;

		/// <summary>
		/// Becomes true only after every step of Initializer succeeds, and is reset to false when
		/// any step fails.
		/// </summary>
		bool InstanceStarted = false;

		ManagementScope mgmtScope = null;
		ObjectGetOptions optsGet = null;
		ManagementPath mpathDisk = new ManagementPath(pathClsDisk);
		ManagementPath mpathPart = new ManagementPath(pathClsPart);

		//ManagementObject instance for the boot disk, starts out null until Initializer finds it
		ManagementObject mobjBootDisk = null;

		/// <summary>
		/// Obtained in the constructor and written to in each catch block below.
		/// </summary>
		Tracing Tracer = null;

		#endregion Instance Members

		PartitionHelper()
		{
			Tracer = Tracing.Instance;
			Tracer.AddLogMessage("PartitionHelper Constructor Entry...");
		}	

		public bool Initialized
		{
			get { return InstanceStarted; }
		}

		/// <summary>
		/// Needs Initializer to have run first; before that, or after Stop, dictPartsObjs is null
		/// and this property throws.
		/// </summary>
		public bool TorritixSOSPartitionExists
		{
			get
			{ 
				return dictPartsObjs.ContainsKey(GptType_TorritixSupport); 
			}
		}

		public bool ESPPartitionExists
		{
			get 
			{ 
				return dictPartsObjs.ContainsKey(GptType_EFISysPart);
			}
		}

		public void Initializer()
		{
			SystemHelperFactory.Log("PartitionHelper.Initializer enter ");
			try
			{
				bool bRes;

				mgmtScope = new ManagementScope(nsStorage);
				// Sets a 60-second timeout on WMI get operations and does not request amended
				// qualifiers.
				optsGet = new ObjectGetOptions(null, new TimeSpan(0, 0, 60), false);
				dictPartsObjs = new SimpleMultiVaulesDict<string, ManagementObject>();
				dictPartsMPs = new Dictionary<DiskPart, LibIO.DirectoryInfo>();
				SystemHelperFactory.Log("PartitionHelper.Initializer called new ObjectGetOptions");

				mgmtScope.Connect();
				SystemHelperFactory.Log("PartitionHelper.Initializer called mgmtScope.Connect();");
				ManagementClass clsDisk = new ManagementClass(mgmtScope, mpathDisk, optsGet);
				ManagementObjectCollection collDisks = clsDisk.GetInstances();
				SystemHelperFactory.Log("PartitionHelper.Initializer called clsDisk.GetInstances()");
				bRes = false;
				// If more than one disk is both boot and GPT, the last one enumerated is kept. If
				// none is, mobjBootDisk stays null on a first run, dictPartsObjs stays empty, and
				// initialization still continues.
				foreach (ManagementObject diskInst in collDisks)
				{
					bool bBoot = (bool)diskInst["BootFromDisk"];
					DiskPartitionStyle dt = (DiskPartitionStyle)(UInt16)diskInst["PartitionStyle"];
					if (bBoot && dt == DiskPartitionStyle.GPT)
					{
						mobjBootDisk = diskInst;
						bRes = true;
					}
				}
				SystemHelperFactory.Log("PartitionHelper.Initializer called foreach collDisks BootDiskFound:"+bRes.ToString());
				//
				//for each Related MSFT_Partition instance gather the partitions by GPT type
				if (bRes)
				{
					ManagementObjectCollection collParts = mobjBootDisk.GetRelated("msft_partition");
					SystemHelperFactory.Log("PartitionHelper.Initializer called mobjBootDisk.GetRelated");
					foreach (ManagementObject mPart in collParts)
					{
						string guidPartType = (string)mPart["GptType"];
						if (!string.IsNullOrEmpty(guidPartType))
						{
							// Several partitions can share a GPT type. Each one is appended in
							// GetRelated order, so index 0 is the first partition returned for
							// that type.
							dictPartsObjs.Add(guidPartType, mPart);
						}
						else
						{
							SystemHelperFactory.Log("PartitionHelper.Initializer PartitionHelperException");
							// A single partition with an empty GptType aborts the whole
							// initialization.
							throw new PartitionHelperException("Start failed converting GUIDs from Msft_Partition instance");
						}
					}
					SystemHelperFactory.Log("PartitionHelper.Initializer called foreach (collParts)");
				}
				// The Mount methods later create symlinks through Win32Wrapper.CreateSymLink, so
				// the privilege is enabled up front; a false result makes initialization fail.
				bool bod = Win32Wrapper.EnableSymlinkPrivilege();
				SystemHelperFactory.Log("PartitionHelper.Initializer called EnableSymlinkPrivilege");
				if (!bod)
				{
					throw new PartitionHelperException("PartitionHelper Start failed getting Symlink Privilege");
				}
				InstanceStarted = true;
			}
			catch (Exception ex)
			{
				SystemHelperFactory.Log("PartitionHelper.Initializer Exception:" + ex?.ToString());
				InstanceStarted = false;
				string message = string.Format("Start method Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				// The PartitionHelperExceptions thrown inside the try block land here as well and
				// are wrapped again, so callers can see nested inner exceptions.
				throw new PartitionHelperException("Start method failed with exception", ex);
			}
			SystemHelperFactory.Log("PartitionHelper.Initializer leave");
		}

		public void DumpBootDiskInfo()
		{
			string message = string.Empty;
			string sdata = string.Empty;
			try
			{
				if (null!=mobjBootDisk)
				{
					// Get() refreshes the disk, so the logged values are current rather than those
					// captured at enumeration time. Nothing is logged when no boot disk was found.
					mobjBootDisk.Get();
					UInt32 ldata = (UInt32)mobjBootDisk["Number"];
					message = string.Format("Disk: Number: {0}", ldata);
					Tracer.AddLogMessage(message);

					sdata = (string)mobjBootDisk["FriendlyName"];
					if (!string.IsNullOrEmpty(sdata))
					{
						message = string.Format("Disk: FriendlyName: {0}", sdata);
						Tracer.AddLogMessage(message);
					}

					UInt64 ldsize = (UInt64)mobjBootDisk["LargestFreeExtent"];
					message = string.Format("Disk: LargestFreeExtent: {0}", ldsize);
					Tracer.AddLogMessage(message);

					ldata = (UInt32)mobjBootDisk["NumberOfPartitions"];
					message = string.Format("Disk: NumberOfPartitions: {0}", ldata);
					Tracer.AddLogMessage(message);

					sdata = (string)mobjBootDisk["Path"];
					message = string.Format("Disk: Path: {0}", sdata);
					Tracer.AddLogMessage(message);
				}
			}
			catch (Exception ex)
			{
				message = string.Format("DumpBootDiskInfo Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("DumpBootDiskInfo failed with exception", ex);
			}
		}

		public void DumpBootPartitionsInfo()
		{
			string message = string.Empty;
			string sdata = string.Empty;
			try
			{
				UInt32 u32;
				UInt64 u64;
				// Iterates over a snapshot of the key/list pairs and refreshes each partition
				// before reading its properties.
				foreach (KeyValuePair<string, IReadOnlyCollection<ManagementObject>> kvp in dictPartsObjs)
				{
					foreach (ManagementObject mobjPart in kvp.Value)
					{
						mobjPart.Get();
						u32 = (UInt32)mobjPart["DiskNumber"];
						message = string.Format("Partition: DiskNumber: {0}", u32);
						Tracer.AddLogMessage(message);

						u32 = (UInt32)mobjPart["PartitionNumber"];
						message = string.Format("Partition: PartitionNumber: {0}", u32);
						Tracer.AddLogMessage(message);

						u64 = (UInt64)mobjPart["Size"];
						message = string.Format("Partition: Size: {0}", u64);
						Tracer.AddLogMessage(message);

						sdata = (string)mobjPart["GptType"];
						message = string.Format("Partition: GptType: {0}", sdata);
						Tracer.AddLogMessage(message);

						sdata = (string)mobjPart["Guid"];
						message = string.Format("Partition: Guid: {0}", sdata);
						Tracer.AddLogMessage(message);
					}
				}
			}
			catch (Exception ex)
			{
				message = string.Format("DumpBootPartitionsInfo Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("DumpBootPartitionsInfo failed with exception", ex);
			}
		}

		/// <summary>
		/// Returns true at once when dictPartsMPs already has a link for this partition. Returns
		/// false without throwing when no EFI system partition is recorded. Otherwise it creates
		/// the link and records it, and any failure is rethrown as PartitionHelperException.
		/// </summary>
		public bool MountEFISysPart()
		{
			bool bRes = false;
			try
			{
				DirectoryInfo dirinf = GetPartDirInfo(DiskPartFromPartMObj(GptType_EFISysPart, 0));
				if (null!=dirinf) return true;

				ManagementObject mobjESP = GetGptTypePartMObj(GptType_EFISysPart, 0);
				if (null != mobjESP)
				{
					UInt32 dn = (UInt32)mobjESP["DiskNumber"];
					UInt32 pn = (UInt32)mobjESP["PartitionNumber"];
					string sdevpath = string.Format(gblDevpathTemplate, dn, pn);
					// Only a free path is chosen here; CreateSymLink receives that path and makes
					// the link.
					DirectoryInfo tmpMountPoint = GetTempMountDirPath();

					Task<string> tsklnk = Win32Wrapper.CreateSymLink(tmpMountPoint.FullName,sdevpath);
					// Wait rethrows a faulted task as an AggregateException, which goes to the
					// catch below. A completed task also needs a result containing
					// Win32Wrapper.ResultOK.
					tsklnk.Wait();
					if (tsklnk.Status==TaskStatus.RanToCompletion &&
						!string.IsNullOrEmpty(tsklnk.Result) &&
						tsklnk.Result.Contains(Win32Wrapper.ResultOK))
					{
						// The key has the same form that DiskPartFromPartMObj builds, so
						// GetPartDirInfo finds this entry later.
						DiskPart tmpDiskPart = new DiskPart(dn, pn, GptType_EFISysPart, 0);
						dictPartsMPs.Add(tmpDiskPart, tmpMountPoint);
						bRes = true;
					}
					else
					{
						throw new PartitionHelperException("MountEFISysPart CreateSymLink failed");
					}
				}
			}
			catch (Exception ex)
			{
				bRes = false;
				string message = string.Format("MountEFISysPart Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("MountEFISysPart failed with exception", ex);
			}
			return bRes;
		}

		//NB: removes the directory symlink if present
		public void UnMountEFISysPart()
		{
			DirectoryInfo dirinf = null;
			try
			{
				// When the partition is not recorded or not mounted, no dictPartsMPs entry matches
				// and the method does nothing.
				DiskPart dp = DiskPartFromPartMObj(GptType_EFISysPart, 0);
				dirinf = GetPartDirInfo(dp);
				if(null!=dirinf)
				{
					if (dirinf.Exists)
					{
						dirinf.Delete();
						dirinf = null;
					}
					// The entry is removed even when the directory is already gone, so a later
					// Mount creates a fresh link instead of returning early.
					dictPartsMPs.Remove(dp);
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("UnMountEFISysPar Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("UnMountEFISysPar failed with exception", ex);
			}
		}

		/// <summary>
		/// Returns an empty string when the partition is not mounted, its link directory is
		/// missing, or an error occurs; it never throws.
		/// </summary>
		public string EFISysPartPath()
		{
			DirectoryInfo dirinf = null;
			string spath = string.Empty;
			try
			{
				dirinf = GetPartDirInfo(DiskPartFromPartMObj(GptType_EFISysPart, 0));
				if(null!=dirinf && dirinf.Exists)
				{
					spath = dirinf.FullName;
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("EFISysPartPath Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				spath = string.Empty;
			}
			return spath;
		}

		/// <summary>
		/// Follows the same flow as MountEFISysPart, for the first GptType_TorritixSupport
		/// partition.
		/// </summary>
		public bool MountTorritixSOSPartition()
		{
			bool bRes = false;
			try
			{
				DirectoryInfo dirinf = GetPartDirInfo(DiskPartFromPartMObj(GptType_TorritixSupport, 0));
				if (null != dirinf) return true;

				ManagementObject mobjSOS = GetGptTypePartMObj(GptType_TorritixSupport, 0);
				if (null!=mobjSOS)
				{
					UInt32 dn = (UInt32)mobjSOS["DiskNumber"];
					UInt32 pn = (UInt32)mobjSOS["PartitionNumber"];
					string sdevpath = string.Format(gblDevpathTemplate, dn, pn);
					DirectoryInfo tmpMountPoint = GetTempMountDirPath();

					Task<string> tsklnk = Win32Wrapper.CreateSymLink(tmpMountPoint.FullName, sdevpath);
					tsklnk.Wait();
					if (tsklnk.Status == TaskStatus.RanToCompletion &&
						!string.IsNullOrEmpty(tsklnk.Result) &&
						tsklnk.Result.Contains(Win32Wrapper.ResultOK))
					{
						// The key is stored with GptType_EFISysPart and index 0, the same form
						// DiskPartFromPartMObj builds for any type, so lookups match on the disk
						// and partition numbers.
						DiskPart tmpDiskPart = new DiskPart(dn, pn, GptType_EFISysPart, 0);
						dictPartsMPs.Add(tmpDiskPart, tmpMountPoint);
						bRes = true;
					}
					else
					{
						throw new PartitionHelperException("MountEFISysPart CreateSymLink failed");
					}
				}
			}
			catch (Exception ex)
			{
				bRes = false;
				string message = string.Format("MountTorritixSOSPartition Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("MountTorritixSOSPartition failed with exception", ex);
			}
			return bRes;
		}

		//NB: removes the directory symlink if present
		public void UnMountTorritixSOSPartition()
		{
			DirectoryInfo dirinf = null;
			try
			{
				// Builds the key the same way MountTorritixSOSPartition stored it.
				DiskPart dp = DiskPartFromPartMObj(GptType_TorritixSupport, 0);
				dirinf = GetPartDirInfo(dp);
				if(null!=dirinf)
				{
					if (dirinf.Exists)
					{
						dirinf.Delete();
						dirinf=null;
					}
					dictPartsMPs.Remove(dp);
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("UnMountTorritixSOSPartition Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("UnMountTorritixSOSPartition failed with exception", ex);
			}
		}

		public string TorritixSOSPartPath()
		{
			DirectoryInfo dirinf =null;
			string spath = string.Empty;
			try
			{
				// Gives the same empty-string results as EFISysPartPath.
				dirinf = GetPartDirInfo(DiskPartFromPartMObj(GptType_TorritixSupport, 0));
				if (null!=dirinf && dirinf.Exists)
				{
					spath = dirinf.FullName;
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("TorritixSOSPartPath Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				spath = string.Empty;
			}
			return spath;
		}

		/// <summary>
		/// Builds random names under %SystemRoot%\Temp until one does not exist as a directory. The
		/// directory is not created here, and null is returned if anything throws.
		/// </summary>
		DirectoryInfo GetTempMountDirPath()
		{
			DirectoryInfo MountPointInf = null;
			string spath = string.Empty;
			try
			{
				do
				{
					string smpt = Path.GetRandomFileName();
					spath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\" + smpt);
				}
				while (Directory.Exists(spath));
				MountPointInf = new DirectoryInfo(spath);
			}
			catch (Exception ex)
			{
				string message = string.Format("GetTempMountDirectory Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				MountPointInf = null;
			}
			return MountPointInf;
		}

		/// <summary>
		/// Returns entry Idx of the list for GptType after refreshing it with Get(). Returns null
		/// when the type is absent, when Idx is beyond the list (ElementAt throws and the catch
		/// turns that into null), or when the refresh fails.
		/// </summary>
		ManagementObject GetGptTypePartMObj(string GptType, int Idx)
		{
			ManagementObject mobjPart = null;
			try
			{
				IReadOnlyCollection<ManagementObject> lst = null;
				if (dictPartsObjs.ContainsKey(GptType))
				{
					lst = dictPartsObjs[GptType];
				}

				if (null!=lst && (0 != lst.Count))
				{
					mobjPart = lst.ElementAt(Idx);
				}

				if (null != mobjPart)
				{
					mobjPart.Get();
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("GetGptTypePartMObj Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				mobjPart = null;
			}
			return mobjPart;
		}

		/// <summary>
		/// Builds the dictPartsMPs lookup key for a recorded partition. When none exists it returns
		/// the default struct (0, 0, null, 0), which never equals a stored key, because stored keys
		/// carry a non-null GptType.
		/// </summary>
		DiskPart DiskPartFromPartMObj(string GptType, int Idx)
		{
			DiskPart dp = new DiskPart();
			try
			{
				ManagementObject mobjPart = GetGptTypePartMObj(GptType, Idx);
				if(null!=mobjPart)
				{
					UInt32 dn = (UInt32)mobjPart["DiskNumber"];
					UInt32 pn = (UInt32)mobjPart["PartitionNumber"];
					dp = new DiskPart(dn, pn, GptType_EFISysPart, 0);
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("DiskPartFromPartMObj Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				dp = new DiskPart();
			}
			return dp;
		}

		DirectoryInfo GetPartDirInfo(DiskPart dp)
		{
			DirectoryInfo dirinfo = null;
			try
			{
				// The ContainsKey check keeps a missing key from throwing KeyNotFoundException; a
				// missing key yields null.
				if(dictPartsMPs.ContainsKey(dp))
				{
					dirinfo = dictPartsMPs[dp];
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("GetPartDirInfo Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				dirinfo = null;
			}
			return dirinfo;
		}

		/// <summary>
		/// Returns 0 both when there is no boot disk and when reading the disk fails, so a 0 result
		/// does not tell the two apart.
		/// </summary>
		public UInt64 BootDiskFreeSpace()
		{
			UInt64 lFspace = 0;
			string message = string.Empty;
			try
			{
				if (null != mobjBootDisk)
				{
					mobjBootDisk.Get();
					lFspace = (UInt64)mobjBootDisk["LargestFreeExtent"];
					message = string.Format("Disk: LargestFreeExtent: {0}", lFspace);
					Tracer.AddLogMessage(message);
				}
			}
			catch (Exception ex)
			{
				message = string.Format("BootDiskFreeSpace Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				lFspace = 0;
			}
			return lFspace;
		}

		/// <summary>
		/// Shrinks the largest basic data partition so that FreeSpaceExtent becomes available. For
		/// example, a request of 10 GB against a 2 GB LargestFreeExtent goes ahead; with a 100 GB
		/// partition whose SizeMin is 60 GB, 100 - 60 = 40 ≥ 10, so the partition is resized to 90
		/// GB.
		/// </summary>
		public void MakeBootDiskFreeSpace(UInt64 FreeSpaceExtent)
		{
			string sRes = string.Empty;
			string message = string.Empty;
			UInt64 LargestFreeExtent = 0L;
			UInt64 LargestPartSize = 0L;
			ManagementObject PartObjectToResize = null;
			bool bCheck = false;
			ManagementBaseObject mbo = null;
			ManagementBaseObject resObj = null;
			UInt32 retCode;
			string cimError = string.Empty;
			string partName = string.Empty;
			try
			{
				if (null != mobjBootDisk)
				{
					mobjBootDisk.Get();
					LargestFreeExtent = (UInt64)mobjBootDisk["LargestFreeExtent"];
					// Nothing is done when enough space already exists. Without a boot disk,
					// LargestFreeExtent stays 0, so any positive request goes ahead.
					if (FreeSpaceExtent <= LargestFreeExtent)
					{
						return;
					}
				}

				IReadOnlyCollection<ManagementObject> lst = null;
				if (dictPartsObjs.ContainsKey(GptType_BasicData))
				{
					lst = dictPartsObjs[GptType_BasicData];
				}

				if (null != lst && (0 != lst.Count))
				{
					// Each candidate is refreshed before its Size is compared. On a tie in size
					// the earlier partition is kept.
					foreach (ManagementObject partInst in lst)
					{
						partInst.Get();
						UInt64 lpsize = (UInt64)partInst["Size"];
						if (lpsize > LargestPartSize)
						{
							LargestPartSize = lpsize;
							PartObjectToResize = partInst;
						}
					}
				}

				if (null == PartObjectToResize) 
				{
					// Reached when no basic data partition is recorded, or when every recorded one
					// reports a Size of 0.
					throw new PartitionHelperException("MakeBootDiskFreeSpace: No Data partition is as big as free space request");
				}

				resObj = PartObjectToResize.InvokeMethod("GetSupportedSize", null, null);
				retCode = (UInt32)resObj["ReturnValue"];
				if (Win32Result.SUCCEEDED((int)retCode))
				{
					UInt64 lMinSize = (UInt64)resObj["SizeMin"];
					// SizeMin is the smallest size the partition can shrink to, so the request
					// fits only when the shrinkable amount covers it.
					bCheck = ((LargestPartSize - lMinSize) >= FreeSpaceExtent);
				}
				else
				{
					ManagementObject mobjStatus = (ManagementObject)resObj["ExtendedStatus"];
					cimError = (string)mobjStatus["CIMStatusCodeDescription"];
					throw new PartitionHelperException(string.Format("MakeBootDiskFreeSpace failed with error: {0} and CimError: {1}", retCode, cimError));
				}

				// When the check fails, the method returns without resizing and without an error,
				// so callers need to re-read BootDiskFreeSpace to know whether space was made.
				if (bCheck)
				{
					//set Size parameter and Invoke GptType_BasicData (data partition) Resize
					mbo = PartObjectToResize.GetMethodParameters("Resize");
					UInt64 partSize = LargestPartSize - FreeSpaceExtent;
					mbo["Size"] = partSize;
					resObj = PartObjectToResize.InvokeMethod("Resize", mbo, null);

					retCode = (UInt32)resObj["ReturnValue"];
					if (Win32Result.FAILED((int)retCode))
					{
						ManagementObject mobjStatus = (ManagementObject)resObj["ExtendedStatus"];
						cimError = (string)mobjStatus["CIMStatusCodeDescription"];
						throw new PartitionHelperException(string.Format("MakeBootDiskFreeSpace failed with error: {0} and CimError: {1}", retCode, cimError));
					}
				}
			}
			catch (Exception ex)
			{
				message = string.Format("MakeBootDiskFreeSpace Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("MakeBootDiskFreeSpace failed with exception", ex);
			}
		}

		/// <summary>
		/// Refuses to run if a support partition is already recorded, or if sizePartition exceeds
		/// LargestFreeExtent. It creates the partition with no drive letter and then records it in
		/// dictPartsObjs, so GetGptTypePartMObj(GptType_TorritixSupport, 0) finds it afterwards.
		/// </summary>
		public void CreateTorritixSOSPartition(UInt64 sizePartition)
		{
			string sPartInstId = string.Empty;
			try
			{
				if (null != GetGptTypePartMObj(GptType_TorritixSupport,0))
				{
					throw new PartitionHelperException("CreateTorritixSOSPartition: TorritixSOSPartition already exists");
				}

				if (null != mobjBootDisk )
				{
					//check available space vs size of partition requested
					mobjBootDisk.Get();
					UInt64 lspace = (UInt64)mobjBootDisk["LargestFreeExtent"];
					if(sizePartition > lspace)
					{
						throw new PartitionHelperException("CreateTorritixSOSPartition: Failed because requested partition size is larger than disk free space");
					}

					ManagementBaseObject mbo = mobjBootDisk.GetMethodParameters("CreatePartition");
					mbo["Size"] = sizePartition;
					mbo["AssignDriveLetter"] = false;
					mbo["GptType"] = GptType_TorritixSupport;
					var resObj = mobjBootDisk.InvokeMethod("CreatePartition", mbo, null);

					var retCode = (UInt32)resObj["ReturnValue"];
					if (Win32Result.SUCCEEDED((int)retCode))
					{
						var mbo2 = (ManagementBaseObject)resObj["CreatedPartition"];
						// ObjectId identifies the new partition among the disk's related
						// partitions fetched below.
						sPartInstId = (string)mbo2["ObjectId"];
					}
					else
					{
						ManagementObject mobj3 = (ManagementObject)resObj["ExtendedStatus"];
						var cimError = (string)mobj3["CIMStatusCodeDescription"];
						throw new PartitionHelperException(string.Format("CreateTorritixSOSPartition failed with error: {0} and CimError: {1}", retCode, cimError));
					}
					if (!string.IsNullOrEmpty(sPartInstId) && null!=mobjBootDisk)
					{
						//get the new instance and make sure it Gets into the enumeration structure
						ManagementObjectCollection collParts = mobjBootDisk.GetRelated("msft_partition");
						bool bInstNew = false;
						foreach (ManagementObject partInst in collParts)
						{
							if (string.Equals((string)partInst["ObjectId"], sPartInstId))
							{
								dictPartsObjs.Add(GptType_TorritixSupport, partInst);
								bInstNew = true;
							}
						}

						// The partition was created, but if it cannot be found again an error is
						// thrown and the dictionary stays unchanged.
						if (!bInstNew)
						{
							throw new PartitionHelperException("CreateTorritixSOSPartition: failed obtaining TorritixSOS ManagementObject Partition instance");
						}
					}
				}
				else
				{
					throw new PartitionHelperException("CreateTorritixSOSPartition: Failed obtaining Boot disk MSFT_DISK instance");
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("CreateTorritixSOSPartition Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("CreateTorritixSOSPartition failed with exception", ex);
			}
		}

		/// <summary>
		/// Changes the support partition's type to basic data with a diskpart script, formats its
		/// single volume, and then runs a second script that sets the type back to
		/// GptType_TorritixSupport. When no support partition is recorded, bres stays false and the
		/// else branch below throws.
		/// </summary>
		public void FormatTorritixSOSVolume()
		{
			bool bres = false;
			try
			{
				UInt32 DiskNo = 0, PartNo = 0;
				ManagementObject mobjVol = null;
				ManagementObject mobjPart = GetGptTypePartMObj(GptType_TorritixSupport, 0);
				if (null != mobjPart)
				{
					mobjPart.Get();
					DiskNo = (UInt32)mobjPart["DiskNumber"];
					PartNo = (UInt32)mobjPart["PartitionNumber"];
					
					Task<string> tskdps = Win32Wrapper.InvokeDiskPartScript(new string[] { string.Format("select disk {0}",DiskNo),
					string.Format("select partition {0}", PartNo),
					string.Empty,
					string.Format("set id={0}", GptType_BasicData.Trim(new char[] { '{', '}' })) });
					tskdps.Wait();
					bres = tskdps.Status == TaskStatus.RanToCompletion && !string.IsNullOrEmpty(tskdps.Result) && tskdps.Result.Contains(Win32Wrapper.ResultOK);
					if(!bres)
					{
						throw new PartitionHelperException("FormatTorritixSOSVolume InvokeDiskPartScript failed");
					}
				}
				if (bres)
				{
					mobjPart.Get();
					ManagementObjectCollection coll = mobjPart.GetRelated("msft_volume");
					// Exactly one MSFT_Volume must be associated with the partition; zero or
					// several volumes are treated as failure.
					if (coll.Count == 1)
					{
						mobjVol = coll.OfType<ManagementObject>().First();
					}
					else
					{
						throw new PartitionHelperException("FormatTorritixSOSVolume: Wrong number of MSFT_Volume(s) assoc with Parition");
					}
				}
				else
				{
					throw new PartitionHelperException("FormatTorritixSOSVolume: Parition Entry has incorrect GUID for Volume Format task");
				}

				if (null != mobjVol)
				{
					ManagementBaseObject mboInParams = mobjVol.GetMethodParameters("Format");
					// Performs a quick (not full), forced FAT32 format with the
					// TorritixSupport_Label label.
					mboInParams["FileSystem"] = "FAT32";
					mboInParams["FileSystemLabel"] = TorritixSupport_Label;
					mboInParams["Full"] = false;
					mboInParams["Force"] = true;
					ManagementBaseObject mboOutParams = mobjVol.InvokeMethod("Format", mboInParams, null);
					UInt32 retComp = (UInt32)mboOutParams["ReturnValue"];

					// The type is restored before the Format return code is checked, so a failed
					// format still leaves the partition with the support type. The exception is
					// when the restore script itself fails, because that throws first.
					mobjPart.Get();
					DiskNo = (UInt32)mobjPart["DiskNumber"];
					PartNo = (UInt32)mobjPart["PartitionNumber"];
					Task<string> tskdps = Win32Wrapper.InvokeDiskPartScript(new string[] { string.Format("select disk {0}",DiskNo),
					string.Format("select partition {0}", PartNo),
					string.Empty,
					string.Format("set id={0}", GptType_TorritixSupport.Trim(new char[] { '{', '}' })) });
					tskdps.Wait();
					bres = tskdps.Status == TaskStatus.RanToCompletion && !string.IsNullOrEmpty(tskdps.Result) && tskdps.Result.Contains(Win32Wrapper.ResultOK);
					if(!bres)
					{
						throw new PartitionHelperException("FormatTorritixSOSVolume InvokeDiskPartScript2 failed");
					}

					mobjPart.Get();
					if (Win32Result.FAILED((int)retComp))
					{
						ManagementBaseObject mo = (ManagementBaseObject)mboOutParams["ExtendedStatus"];
						string msg;
						if (null != mo)
						{
							string cimError = (string)mo["CIMStatusCodeDescription"];
							msg = string.Format("FormatTorritixSOSVolume failed with error: {0} and CIMError: {1}", retComp, cimError);
						}
						else
						{
							msg = string.Format("FormatTorritixSOSVolume failed with error: {0}", retComp);
						}
						throw new PartitionHelperException(msg);
					}
				}
				else
				{
					throw new PartitionHelperException("FormatTorritixSOSVolume: Failed to obtain MSFT_Volume instance");
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("FormatTorritixSOSVolume Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("FormatTorritixSOSVolume failed with exception", ex);
			}
		}

		/// <summary>
		/// After Stop, Initializer must run again before the other members are used. Link
		/// directories recorded in dictPartsMPs are not deleted here; the UnMount methods remove
		/// them.
		/// </summary>
		public void Stop()
		{
			try
			{
				if (null!=mobjBootDisk)
				{
					mobjBootDisk.Dispose();
					mobjBootDisk = null;
				}
				if (null != dictPartsObjs)
				{
					foreach (KeyValuePair<string, IReadOnlyCollection<ManagementObject>> kv in dictPartsObjs)
					{
						foreach (ManagementObject mo in kv.Value)
						{
							mo.Dispose();
						}
					}
					dictPartsObjs.Clear();
					dictPartsObjs = null;
				}
				if (null!=dictPartsMPs)
				{
					dictPartsMPs.Clear();
					dictPartsMPs = null;
				}
			}
			catch (Exception ex)
			{
				string message = string.Format("Stop method Exception: '{0}'", ex.Message);
				Tracer.AddLogMessage(message);
				throw new PartitionHelperException("Stop method failed with exception", ex);
			}
		}

	}

	/// <summary>
	/// Maps each key to a list of values and exposes each list only as IReadOnlyCollection; new
	/// values enter only through Add.
	/// </summary>
	class SimpleMultiVaulesDict<TKey, TValue> : IReadOnlyDictionary<TKey, IReadOnlyCollection<TValue>>
	{
		protected Dictionary<TKey, List<TValue>> _dict;

		public SimpleMultiVaulesDict()
		{
			this._dict = new Dictionary<TKey, List<TValue>>();
		}

		public int Count
		{
			get
			{
				// Counts keys, not stored values.
				return _dict.Keys?.Count() ?? 0;
			}
		}

		public IEnumerable<TKey> Keys
		{
			get
			{
				return _dict.Keys;
			}
		}

		public IEnumerable<IReadOnlyCollection<TValue>> Values
		{
			get
			{
				//copies the values collection at the time of the call
				return _dict.Values.ToList();
			}
		}

		public IReadOnlyCollection<TValue> this[TKey key]
		{
			get
			{
				// Throws KeyNotFoundException for a missing key, which is why the callers check
				// ContainsKey first.
				return _dict[key];
			}
		}

		public bool ContainsKey(TKey key)
		{
			return _dict.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out IReadOnlyCollection<TValue> value)
		{
			List<TValue> tval = null;

			value = null;

			if (!_dict.TryGetValue(key, out tval))
			{
				return false;
			}
			value = tval;
			return true;
		}

		/// <summary>
		/// Appends a value to the key's existing list, or starts a new list. The insertion order is
		/// kept, and duplicate values are allowed.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			if (_dict.ContainsKey(key))
			{
				_dict[key].Add(value);
			}
			else
			{
				var list = new List<TValue>();
				list.Add(value);
				_dict.Add(key, list);
			}
		}

		public void Clear()
		{
			_dict.Clear();
		}


		/// <summary>
		/// Copies the key/list pairs into a new list, so adding a key during enumeration does not
		/// break the loop. Each value is still the live inner list, though, so appending to a key
		/// that is being enumerated does.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, IReadOnlyCollection<TValue>>> GetEnumerator()
		{
			List<KeyValuePair<TKey, IReadOnlyCollection<TValue>>> lst = new List<KeyValuePair<TKey, IReadOnlyCollection<TValue>>>();

			foreach (KeyValuePair<TKey, List<TValue>> kvp in _dict)
			{
				var kvpri = new KeyValuePair<TKey, IReadOnlyCollection<TValue>>(kvp.Key, kvp.Value);
				lst.Add(kvpri);
			}
			return lst.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
