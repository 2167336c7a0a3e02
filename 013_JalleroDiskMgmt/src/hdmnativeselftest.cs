/*
 * Checks that structures filled by native code arrive in managed structs as expected. Each public
 * Test method asks Hdmnative to fill one structure and builds an expected copy by hand from fixed
 * sample values. It compares the two field by field and prints a message, returning 0 on a match
 * or -1 otherwise. The helpers compare fixed byte buffers element by element and compare pointer
 * fields by the data they point to rather than by address, because the expected copy points at its
 * own pinned managed buffers. Those handles must stay allocated until the comparison ends and are
 * freed right after it.
 */
namespace Jallero.DiskMgmt {
 using System.Runtime.InteropServices;
 using System.Text;
 using System.IO;
 using System;

    /// <summary>
    /// Static holder for the self-test entry points. It keeps no state beyond the two sample GUIDs,
    /// so the tests can run in any order, and each test pins and frees its own buffers.
    /// </summary>
    public class HdmnativeSelftest
    {
    	/// <summary>
    	/// Sample GUID that expected structures hold as a Guid value (report IDs, disk, group,
    	/// volume and partition IDs), so it is compared with Guid equality rather than as text.
    	/// </summary>
    	private static System.Guid testGuid1 = new System.Guid("00011111-2222-3333-0001-020304050607");
    	/// <summary>
    	/// Sample GUID that expected structures store as text: Guid.ToString() gives the
    	/// 36-character hyphenated form, which is encoded into 40-byte buffers, leaving the tail
    	/// zero.
    	/// </summary>
    	private static System.Guid testGuid2 = new System.Guid("33a270f4-ab6f-4e01-88aa-aa3a1f22bf44");

        /// <summary>
        /// Ordinal element-wise comparison of two char arrays. Different lengths fail at once, and
        /// two empty arrays count as equal. Both arguments must be non-null, since their Length is
        /// read first.
        /// </summary>
        private static bool CharArraysEqual(char[] a1, char[] a2)
        {
            if (a1.Length != a2.Length)
            	return false;

            for (int index = 0; index < a1.Length; ++index)
            {
            	if (a1[index] != a2[index])
            		return false;
            }
            return true;
        }

    	/// <summary>
    	/// Element-wise comparison used for every fixed-size byte buffer in the structures. The
    	/// expected buffer must have the same length as the marshaled one and must also match it in
    	/// the zero padding after the text. Both arrays must be non-null.
    	/// </summary>
    	private static bool ByteArraysEqual(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
            	return false;

            for (int index = 0; index < a1.Length; ++index)
            {
            	if (a1[index] != a2[index])
            		return false;
            }

            return true;
        }

        /// <summary>
        /// Compares size bytes at two unmanaged addresses by copying each block into a managed
        /// array. A null address with a positive size fails. A size of zero succeeds even when
        /// either or both addresses are null, because that case is checked before any copy.
        /// </summary>
        private static bool ByteMemoryEqual(IntPtr data1, IntPtr data2, int size)
        {
            if ((data1 == IntPtr.Zero) || (data2 == IntPtr.Zero))
       		{
       			if (size > 0)
       				return false;
       		}
            if (size == 0)
           		return true;

 			byte[] a1 = new byte[size];
 			byte[] a2 = new byte[size];

 			// Each copy reads exactly size bytes from its address, so the caller must pass a size
 			// no larger than what both blocks hold.
 			Marshal.Copy(data1, a1, 0, size);
 			Marshal.Copy(data2, a2, 0, size);

            return ByteArraysEqual(a1, a2);
        }

        /// <summary>
        /// Compares two pointers by the text they reference, not by address. The expected structure
        /// points at its own pinned buffer while the native one points elsewhere, so the addresses
        /// would differ even when the text matches. Two nulls are equal; exactly one null is
        /// unequal.
        /// </summary>
        private static bool StringMemoryEqual(IntPtr data1, IntPtr data2)
        {
            if ((data1 == IntPtr.Zero) && (data2 == IntPtr.Zero))
        		return true;

            if ((data1 == IntPtr.Zero) || (data2 == IntPtr.Zero))
            {
            	// Reached with exactly one null side, where the two pointers always differ, so
            	// this returns false.
            	if (data1 != data2)
            		return false;
            }

 			// Both pointers are non-null here. Each is decoded by Hdmnative.StringFromUtf8Ptr, and
 			// the results are compared with String.Equals, which is ordinal and case-sensitive.
 			String string1 = Hdmnative.StringFromUtf8Ptr(data1);
 			String string2 = Hdmnative.StringFromUtf8Ptr(data2);

            return string1.Equals(string2);
        }

        /// <summary>
        /// Compares the bad-block set arrays as raw bytes. A zero count is equal whatever the
        /// pointers hold; otherwise both pointers must be non-null. The byte length is the count
        /// times the marshaled size of WipeReportBadBlocksSet, so 3 sets of S bytes each compare
        /// 3*S bytes.
        /// </summary>
        private static bool BlocksetsDataEqual(IntPtr data1, IntPtr data2, int blocksCount)
        {
            if (blocksCount == 0)
        		return true;

            if ((data1 == IntPtr.Zero) || (data2 == IntPtr.Zero))
            	return false;

            int size = blocksCount * Marshal.SizeOf(typeof(WipeReportBadBlocksSet));

            return ByteMemoryEqual(data1, data2, size);
        }

		// Compare RestartOperationInfo structures
        private static bool RestartOperationInfoEquals(ref RestartOperationInfo info1, ref RestartOperationInfo info2)
        {
            // The move, object and resize parts are compared with their own Equals. The
            // description pointer goes through StringMemoryEqual, so its text is compared rather
            // than its address. Because || short-circuits, the first mismatch ends the check.
            if (!info1.movePartitionInfo.Equals(info2.movePartitionInfo) ||
            	info1.operationBrokenCode != info2.operationBrokenCode ||
            	info1.operationStatus != info2.operationStatus ||
            	!info1.objectInfo.Equals(info2.objectInfo) ||
            	!info1.resizePartitionInfo.Equals(info2.resizePartitionInfo) ||
            	!StringMemoryEqual(info1.pOperationBrokenCodeDescription, info2.pOperationBrokenCodeDescription))
            {
            	return false;
            }

            return true;
        }

		// Compare EnumPartitionsInfo structures
        private static bool EnumPartitionInfoEquals(ref EnumPartitionsInfo info1, ref EnumPartitionsInfo info2)
        {
        	// The counts are compared first, so the zero-count shortcut and the loop below can
        	// rely on both sides having the same number of partitions.
        	if ((IntPtr) info1.partitionsCount != info2.partitionsCount)
        		return false;

        	// With zero partitions no partition array is read, which is the case the DiskInfo test
        	// builds (count and pointer both zero).
        	if (info1.partitionsCount == (IntPtr) 0)
        		return true;

			// Each enum is expanded into a managed PartitionInfo array by
			// Hdmnative.GetPartitionsInfoFromEnum.
			PartitionInfo[] partitions1 = Hdmnative.GetPartitionsInfoFromEnum(ref info1);
			PartitionInfo[] partitions2 = Hdmnative.GetPartitionsInfoFromEnum(ref info2);

			// The loop walks partitions1 and indexes partitions2 at the same position, so it
			// relies on both arrays having the length set by the matching counts. Each pair goes
			// through PartitionInfoEquals, including its Windows description text.
			for (int i = 0; i < partitions1.Length; ++i)
			{
				if (!PartitionInfoEquals(ref partitions1[i], ref partitions2[i]))
					return false;
			}

        	return true;
        }

		// Compare WipeReport structures
        private static bool WipeReportEquals(ref WipeReport report1, ref WipeReport report2)
        {
        	// Order matters for the pointer checks. BadBlocksSetCount is compared before
        	// BlocksetsDataEqual uses report1's count. BytesPerSector and SectorsDumpCount are
        	// both compared before the sector dump size is taken from report1, so the length read
        	// from report2's memory is one both sides agree on. In the test, 512 bytes per sector
        	// times 1 dump gives 512 bytes.
        	if (report1.BadBlocksSetCount != report2.BadBlocksSetCount ||
        		!BlocksetsDataEqual(report1.pBadBlocksSets, report2.pBadBlocksSets, (int) report1.BadBlocksSetCount) ||
        		report1.bOperationWipe != report2.bOperationWipe ||
        		report1.bTargetPart != report2.bTargetPart ||
        		!ByteArraysEqual(report1.CustomAlgorithmName, report2.CustomAlgorithmName) ||
        		report1.DiskInfo.BytesPerSector != report2.DiskInfo.BytesPerSector ||
        		report1.DiskInfo.DiskNumber != report2.DiskInfo.DiskNumber ||
 				!ByteArraysEqual(report1.DiskInfo.ModelNumber, report2.DiskInfo.ModelNumber) ||
 				!ByteArraysEqual(report1.DiskInfo.SerialNumber, report2.DiskInfo.SerialNumber) ||
 				report1.DiskInfo.SizeBytes != report2.DiskInfo.SizeBytes ||
 				!ByteArraysEqual(report1.DiskInfo.Uuid, report2.DiskInfo.Uuid) ||
        		report1.EndTime != report2.EndTime ||
 				report1.PartInfo.bExtended != report2.PartInfo.bExtended ||
 				report1.PartInfo.bLogical != report2.PartInfo.bLogical ||
 				!ByteArraysEqual(report1.PartInfo.Label, report2.PartInfo.Label) ||
 				report1.PartInfo.PartNumber != report2.PartInfo.PartNumber ||
 				report1.PartInfo.SizeBytes != report2.PartInfo.SizeBytes ||
 				report1.ReportID != report2.ReportID ||
 				report1.Result != report2.Result ||
        		report1.SectorsDumpCount != report2.SectorsDumpCount ||
 				!ByteMemoryEqual(report1.pSectorsDumps, report2.pSectorsDumps, (int) (report1.DiskInfo.BytesPerSector * report1.SectorsDumpCount)) ||
 				report1.SetStamp != report2.SetStamp ||
 				!ByteArraysEqual(report1.StampSystemID, report2.StampSystemID) ||
 				report1.StartTime != report2.StartTime ||
 				!ByteArraysEqual(report1.SysInfo.BiosDate, report2.SysInfo.BiosDate) ||
 				!ByteArraysEqual(report1.SysInfo.BiosVersion, report2.SysInfo.BiosVersion) ||
 				!ByteArraysEqual(report1.SysInfo.CompName, report2.SysInfo.CompName) ||
 				!ByteArraysEqual(report1.SysInfo.OsDescription, report2.SysInfo.OsDescription) ||
 				!ByteArraysEqual(report1.SysInfo.ProductId, report2.SysInfo.ProductId) ||
 				report1.TotalBadBlocks != report2.TotalBadBlocks ||
 				report1.VerifyPercent != report2.VerifyPercent ||
 				report1.WipeExInfo.FillPasses != report2.WipeExInfo.FillPasses ||
 				report1.WipeExInfo.Index != report2.WipeExInfo.Index ||
 				!StringMemoryEqual(report1.WipeExInfo.pDescription, report2.WipeExInfo.pDescription) ||
 				!StringMemoryEqual(report1.WipeExInfo.pName, report2.WipeExInfo.pName) ||
 				report1.WipeExInfo.VerifyPasses != report2.WipeExInfo.VerifyPasses ||
 				report1.WipeInfo.GroupPasses != report2.WipeInfo.GroupPasses ||
 				!ByteArraysEqual(report1.WipeInfo.Mask, report2.WipeInfo.Mask) ||
 				!ByteArraysEqual(report1.WipeInfo.PassCount, report2.WipeInfo.PassCount) ||
 				report1.WipeInfo.SetsInGroup != report2.WipeInfo.SetsInGroup ||
 				report1.WipeObjSizeSectors != report2.WipeObjSizeSectors ||
 				report1.WipeObjStartSectors != report2.WipeObjStartSectors ||
 				report1.WipeType != report2.WipeType)
        	{
        		return false;
        	}

            return true;
        }

        // Compare DiskInfo structures
        private static bool DiskInfoEquals(ref DiskInfo info1, ref DiskInfo info2)
        {
        	// Fields are checked in the order listed, and the first mismatch returns false.
        	// Partition data goes through EnumPartitionInfoEquals, which matches the counts first
        	// and expands the partitions only when the count is non-zero. Byte-buffer fields need
        	// expected buffers sized like the marshaled ones.
        	if (info1.ActFlags != info2.ActFlags ||
        		info1.BytesPerPhysicalSector != info2.BytesPerPhysicalSector ||
        		info1.BytesPerSector != info2.BytesPerSector ||
        		info1.CylinderSizeBytes != info2.CylinderSizeBytes ||
        		info1.CylindersPerDisk != info2.CylindersPerDisk ||
        		info1.BusType != info2.BusType ||
        		info1.DiskMbrID != info2.DiskMbrID ||
        		info1.DiskMinSizeBytes != info2.DiskMinSizeBytes ||
        		info1.DiskNumber != info2.DiskNumber ||
        		info1.DiskPhysicalSizeBytes != info2.DiskPhysicalSizeBytes ||
        		info1.DiskSizeBytes != info2.DiskSizeBytes ||
        		!ByteArraysEqual(info1.DisplayName, info2.DisplayName) ||
        		info1.DynamicLdmInfo.bRetained != info2.DynamicLdmInfo.bRetained ||
 				info1.DynamicLdmInfo.DiskId != info2.DynamicLdmInfo.DiskId ||
 				!ByteArraysEqual(info1.DynamicLvmInfo.DiskUuid, info2.DynamicLvmInfo.DiskUuid) ||
 				!EnumPartitionInfoEquals(ref info1.enumPartitionsInfo, ref info2.enumPartitionsInfo) ||
 				info1.Flags != info2.Flags ||
 				info1.freeblocksNumber != info2.freeblocksNumber ||
 				info1.GptInfo.bRetained != info2.GptInfo.bRetained ||
 				info1.GptInfo.DiskId != info2.GptInfo.DiskId ||
 				info1.VdInfo.Attributes != info2.VdInfo.Attributes ||
 				!ByteArraysEqual(info1.VdInfo.Path, info2.VdInfo.Path) ||
 				info1.VdInfo.VdVendor != info2.VdInfo.VdVendor ||
 				!ByteArraysEqual(info1.ModelNumber, info2.ModelNumber) ||
 				!ByteArraysEqual(info1.ModelNumberEx, info2.ModelNumberEx) ||
 				info1.partitionsNumber != info2.partitionsNumber ||
 				info1.SectorsPerTrack != info2.SectorsPerTrack ||
 				!ByteArraysEqual(info1.SerialNumber, info2.SerialNumber) ||
 				!ByteArraysEqual(info1.FirmwareRev, info2.FirmwareRev) ||
 				info1.SystemPartitionLetter != info2.SystemPartitionLetter ||
 				info1.TracksPerCylinder != info2.TracksPerCylinder)
        	{
        		return false;
        	}

            return true;
        }

		// Compare PartitionInfo structures
        private static bool PartitionInfoEquals(ref PartitionInfo info1, ref PartitionInfo info2)
        {
        	// Field-by-field check of one partition, used directly by the partition test and for
        	// each partition of a disk enum. Fixed byte buffers are compared in full.
        	// WindowsInfo.pDescription is compared by its text through StringMemoryEqual, so the
        	// expected value may point at any buffer holding the same string.
        	if (info1.ActFlags != info2.ActFlags ||
        	info1.ClusterSizeSectors != info2.ClusterSizeSectors ||
        	info1.DiskNumber != info2.DiskNumber ||
        	!ByteArraysEqual(info1.DisplayName, info2.DisplayName) ||
        	info1.DynamicLdmInfo.DiskId != info2.DynamicLdmInfo.DiskId ||
        	info1.DynamicLdmInfo.DynamicType != info2.DynamicLdmInfo.DynamicType ||
        	!ByteArraysEqual(info1.DynamicLdmInfo.DynamicTypeDescription, info2.DynamicLdmInfo.DynamicTypeDescription) ||
        	info1.DynamicLdmInfo.GroupId != info2.DynamicLdmInfo.GroupId ||
        	!ByteArraysEqual(info1.DynamicLdmInfo.GroupName, info2.DynamicLdmInfo.GroupName) ||
        	info1.DynamicLdmInfo.GroupState != info2.DynamicLdmInfo.GroupState ||
        	info1.DynamicLdmInfo.VolumeId != info2.DynamicLdmInfo.VolumeId ||
        	!ByteArraysEqual(info1.DynamicLdmInfo.VolumeName, info2.DynamicLdmInfo.VolumeName) ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.DiskUuid, info2.DynamicLvmInfo.DiskUuid) ||
        	info1.DynamicLvmInfo.DynamicType != info2.DynamicLvmInfo.DynamicType ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.DynamicTypeDescription, info2.DynamicLvmInfo.DynamicTypeDescription) ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.GroupName, info2.DynamicLvmInfo.GroupName) ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.GroupUuid, info2.DynamicLvmInfo.GroupUuid) ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.PartName, info2.DynamicLvmInfo.PartName) ||
        	!ByteArraysEqual(info1.DynamicLvmInfo.PartUuid, info2.DynamicLvmInfo.PartUuid) ||
        	info1.Flags != info2.Flags ||
        	info1.FsSizeBytes != info2.FsSizeBytes ||
        	info1.FsType != info2.FsType ||
 			info1.FsTypeMaskConvert != info2.FsTypeMaskConvert ||
        	info1.FsTypeMaskFormat != info2.FsTypeMaskFormat ||
        	info1.FsVersionMajor != info2.FsVersionMajor ||
        	info1.FsVersionMinor != info2.FsVersionMinor ||
        	info1.GptInfo.Attributes != info2.GptInfo.Attributes ||
        	info1.GptInfo.DiskId != info2.GptInfo.DiskId ||
        	info1.GptInfo.PartId != info2.GptInfo.PartId ||
        	info1.GptInfo.PartType != info2.GptInfo.PartType ||
        	!ByteArraysEqual(info1.GptInfo.PartTypeDescription, info2.GptInfo.PartTypeDescription) ||
        	info1.GptInfo.SlotNumber != info2.GptInfo.SlotNumber ||
        	!ByteArraysEqual(info1.Label, info2.Label) ||
        	info1.LabelBytes != info2.LabelBytes ||
        	info1.Letter != info2.Letter ||
       		info1.MaskClusterSizeSectors != info2.MaskClusterSizeSectors ||
        	info1.MaxClusterSizeSectors != info2.MaxClusterSizeSectors ||
        	info1.MaxEndBytes != info2.MaxEndBytes ||
        	info1.MaxFsSizeBytes != info2.MaxFsSizeBytes ||
        	info1.MaxSizeBytes != info2.MaxSizeBytes ||
        	info1.MaxStartBytes != info2.MaxStartBytes ||
        	info1.MbrType != info2.MbrType ||
        	info1.MbrTypeEx != info2.MbrTypeEx ||
        	info1.MinClusterSizeSectors != info2.MinClusterSizeSectors ||
        	info1.MinEndBytes != info2.MinEndBytes ||
        	info1.MinFsSizeBytes != info2.MinFsSizeBytes ||
			info1.MinSizeBytes != info2.MinSizeBytes ||
			info1.MinStartBytes != info2.MinStartBytes ||
			!ByteArraysEqual(info1.MountPath, info2.MountPath) ||
        	info1.PartitionNumber != info2.PartitionNumber ||
        	!ByteArraysEqual(info1.SerialNumber, info2.SerialNumber) ||
        	info1.SerialNumberBytes != info2.SerialNumberBytes ||
        	info1.SizeBytes != info2.SizeBytes ||
        	info1.StartBytes != info2.StartBytes ||
        	info1.UsedSizeBytes != info2.UsedSizeBytes ||
        	info1.VolumeFsSizeBytes != info2.VolumeFsSizeBytes ||
        	info1.VolumeSizeBytes != info2.VolumeSizeBytes ||
        	info1.VolumeUsedSizeBytes != info2.VolumeUsedSizeBytes ||
        	info1.DependenceType != info2.DependenceType ||
        	info1.WindowsInfo.b64Bit != info2.WindowsInfo.b64Bit ||
        	info1.WindowsInfo.bServer != info2.WindowsInfo.bServer ||
        	info1.WindowsInfo.BuildNumber != info2.WindowsInfo.BuildNumber ||
        	!StringMemoryEqual(info1.WindowsInfo.pDescription, info2.WindowsInfo.pDescription) ||
        	info1.WindowsInfo.Type != info2.WindowsInfo.Type ||
        	info1.WindowsInfo.Version != info2.WindowsInfo.Version ||
        	info1.WindowsInfo.VersionServer != info2.WindowsInfo.VersionServer)
 			{
 				return false;
 			}

            return true;
        }

        /// <summary>
        /// The native side fills report1, and an expected report2 is built from constants.
        /// WipeReportEquals compares them, and the three pinned buffers are freed before the result
        /// is printed and returned as 0 or -1.
        /// </summary>
        public static int TestWipeReport()
        {
            System.Console.WriteLine("Check fill WipeReport");
			WipeReport report1;

        	Hdmnative.TestWipeReport(out report1);

        	// Make WipeReport structure to compare with filled in the code above
			WipeReport report2 = new WipeReport();

			const string dumpString = "Sectors Dump";
			// A 512-byte buffer, matching the expected BytesPerSector with one dump, so its size
			// equals the 512 bytes WipeReportEquals compares at pSectorsDumps.
			byte[] sectorDump = new byte[(int) 512];

			// Every byte is set to zero and the ASCII text then overwrites the start, so the
			// expected dump is the text followed by zeros.
			for (int i = 0; i < sectorDump.Length; ++i)
				sectorDump[i] = 0;

			// Add dump sector sample to memory
			ASCIIEncoding asciiEncoding = new ASCIIEncoding();
			asciiEncoding.GetBytes(dumpString).CopyTo(sectorDump, 0);

			// Pinned so the address stored in pSectorsDumps stays fixed while WipeReportEquals
			// copies from it. The handle is freed only after that comparison.
			GCHandle pSectorDump = GCHandle.Alloc(sectorDump, GCHandleType.Pinned);

        	// Prepare WipeExInfo sample
			const string exinfoName = "ExInfo name";
        	// The appended "\0" gives the encoded bytes a terminating zero, so the pinned buffer
        	// reads as a C string when StringMemoryEqual decodes it.
        	GCHandle pExinfoName = GCHandle.Alloc(asciiEncoding.GetBytes(exinfoName + "\0"), GCHandleType.Pinned);

			const string exinfoDescription = "ExInfo Description";
        	GCHandle pExinfoDescription = GCHandle.Alloc(asciiEncoding.GetBytes(exinfoDescription + "\0"), GCHandleType.Pinned);

			// Fill WipeReport structure with sample data
     		report2.bOperationWipe = true;
			report2.bTargetPart = false;
			// Each fixed buffer is allocated at the length the comparison expects, and the encoded
			// text is copied to offset 0, so the remaining bytes stay zero. A different length
			// would fail the length check in ByteArraysEqual.
			report2.CustomAlgorithmName = new byte[260];
			Hdmnative.ByteUtf8FromString("Custom algorithm").CopyTo(report2.CustomAlgorithmName, 0);
			report2.DiskInfo.BytesPerSector = 512;
			report2.DiskInfo.DiskNumber = 13107;
			report2.DiskInfo.ModelNumber = new byte[40];
			Hdmnative.ByteUtf8FromString("Disk model").CopyTo(report2.DiskInfo.ModelNumber, 0);
			report2.DiskInfo.SerialNumber = new byte[20];
			Hdmnative.ByteUtf8FromString("Serial 01234").CopyTo(report2.DiskInfo.SerialNumber, 0);
			report2.DiskInfo.SizeBytes = 384307168202282325;
			report2.DiskInfo.Uuid = new byte[40];
			// The GUID is stored as its 36-character text form, not as its bytes, and fits in the
			// 40-byte buffer with zero padding.
			Hdmnative.ByteUtf8FromString(testGuid2.ToString()).CopyTo(report2.DiskInfo.Uuid, 0);
			report2.PartInfo.bExtended = true;
			report2.PartInfo.bLogical = false;
			report2.PartInfo.Label = new byte[259];
			Hdmnative.ByteUtf8FromString("Partition label 1").CopyTo(report2.PartInfo.Label, 0);
			report2.PartInfo.PartNumber = 209715;
			report2.PartInfo.SizeBytes = 538030035483195255;
			// No bad-block sets. With a zero count, BlocksetsDataEqual returns true without
			// reading either pointer, so the native report must also carry zero sets.
			report2.pBadBlocksSets = (IntPtr) 0;
			report2.BadBlocksSetCount = (uint) 0;
 			// Points at the pinned dump. With SectorsDumpCount 1 and BytesPerSector 512, the
 			// comparison reads the whole 512-byte buffer.
 			report2.pSectorsDumps = pSectorDump.AddrOfPinnedObject();
			report2.SectorsDumpCount = (uint) 1;
			report2.ReportID = testGuid1;
			report2.Result = (uint) 1;
			report2.SetStamp = true;
			report2.StampSystemID = new byte[40];
			Hdmnative.ByteUtf8FromString("Stamp System ID 1234").CopyTo(report2.StampSystemID, 0);
			report2.StartTime = 76861433640456465;
			report2.EndTime = 461168601842738790;
			report2.SysInfo.BiosDate = new byte[64];
			Hdmnative.ByteUtf8FromString("BIOS date").CopyTo(report2.SysInfo.BiosDate, 0);
			report2.SysInfo.BiosVersion = new byte[64];
			Hdmnative.ByteUtf8FromString("BIOS version").CopyTo(report2.SysInfo.BiosVersion, 0);
			report2.SysInfo.ProductId = new byte[64];
			Hdmnative.ByteUtf8FromString("Product ID").CopyTo(report2.SysInfo.ProductId, 0);
			report2.SysInfo.OsDescription = new byte[256];
			Hdmnative.ByteUtf8FromString("OS description").CopyTo(report2.SysInfo.OsDescription, 0);
			report2.SysInfo.CompName = new byte[64];
			Hdmnative.ByteUtf8FromString("Comp name").CopyTo(report2.SysInfo.CompName, 0);
			report2.TotalBadBlocks = 2236962;
			report2.VerifyPercent = 51;
			report2.WipeExInfo.FillPasses = 5;
			report2.WipeExInfo.Index = 4660;
			// These pointers are compared by the text they reference, so only the string content
			// has to match the native values.
			report2.WipeExInfo.pName = pExinfoName.AddrOfPinnedObject();
			report2.WipeExInfo.pDescription = pExinfoDescription.AddrOfPinnedObject();
      		report2.WipeExInfo.VerifyPasses = 3;
			report2.WipeInfo.GroupPasses = 4369;
			// Mask and PassCount are 4-byte arrays compared in full, so every element is part of
			// the expected value.
			report2.WipeInfo.Mask = new byte[(int) 4];
			report2.WipeInfo.Mask[0] = 0;
			report2.WipeInfo.Mask[1] = 1;
			report2.WipeInfo.Mask[2] = 2;
			report2.WipeInfo.Mask[3] = 3;
			report2.WipeInfo.PassCount = new byte[(int) 4];
			report2.WipeInfo.PassCount[0] = 1;
			report2.WipeInfo.PassCount[1] = 2;
			report2.WipeInfo.PassCount[2] = 3;
			report2.WipeInfo.PassCount[3] = 4;
			report2.WipeInfo.SetsInGroup = 2;
			report2.WipeObjSizeSectors = 291;
			report2.WipeObjStartSectors = 8738;
			report2.WipeType = WipeReportWipeType.TrimSsd;

 			// Compared while the handles are still allocated. Freeing them first would leave
 			// pSectorsDumps and the WipeExInfo pointers aimed at unpinned memory.
 			bool retVal = WipeReportEquals(ref report1, ref report2);

			pSectorDump.Free();
			pExinfoName.Free();
			pExinfoDescription.Free();


			// On a mismatch, prints the failure and returns -1; otherwise the success message and
			// 0 follow.
			if (!retVal)
			{
				System.Console.WriteLine("Incorrect WipeReport marshaling");
				return -1;
			}

			System.Console.WriteLine("WipeReport marshaling Ok");

            return 0;
        }

        /// <summary>
        /// Same pattern as TestWipeReport, but the expected value sets no pointers or byte buffers.
        /// Nothing is pinned, and the comparison uses FixFsReport's own Equals instead of a helper
        /// in this class.
        /// </summary>
        public static int TestFixReport()
        {
            System.Console.WriteLine("Check fill FixFsReport");
			FixFsReport report1;
            Hdmnative.TestFixReport(out report1);

           	// Make FixFsReport structure to compare with filled in the code above
			FixFsReport report2 = new FixFsReport();

			// Expected constants that the native fill must reproduce exactly; nothing is derived
			// from them here.
			report2.BadClusters = 4803839602528529;
			report2.BytesPerCluster = 9607679205057058;
			report2.BytesPerDirs = 14411518807585587;
			report2.BytesPerLogFile = 19215358410114116;
			report2.BytesPerMetaFiles = 24019198012642645;
			report2.BytesPerUserData = 28823037615171174;
			report2.ExitStatus = FixFsExitStatusType.Success;
			report2.FragmentsPerBad = 33626877217699703;
			report2.FreeClusters = 38430716820228232;
			report2.FsType = PartitionFsType.Ntfs;
			report2.Ntfs.BadFiles = 4803839602528529;
			report2.Ntfs.bDirty = true;
			report2.Ntfs.FilesWithEa = 9607679205057058;
			report2.Ntfs.MajorVersion = 18;
			report2.Ntfs.MinorVersion = 52;
			report2.Ntfs.UsedMftRecords = 14411518807585587;
			report2.Refs.MajorVersion = 67;
			report2.Refs.MinorVersion = 153;
			report2.TotalClusters = 43234556422756761;
			report2.TotalDirs = 4803839602528529;
			report2.TotalFiles = 9607679205057058;
			report2.UserFiles = 14411518807585587;

			// The match is decided by the Equals method of FixFsReport, so every field it covers
			// must be set above exactly as the native side fills it.
			if (!report1.Equals(report2))
			{
				System.Console.WriteLine("Incorrect FixFsReport marshaling");
				return -1;
			}

			System.Console.WriteLine("FixFsReport marshaling Ok");

            return 0;
        }

        /// <summary>
        /// Builds an expected DiskInfo with no partitions and no pinned memory. DiskInfoEquals
        /// checks it against the native fill, and the result maps to 0 or -1.
        /// </summary>
        public static int TestDiskInfo()
        {
            System.Console.WriteLine("Check fill DiskInfo");

			DiskInfo info1;
        	Hdmnative.TestDiskInfo(out info1);

        	// Make DiskInfo structure to compare with filled in the code above
			DiskInfo info2 = new DiskInfo();

			// Flag fields are set from raw numbers cast to the enum types, so the comparison
			// checks the exact bit pattern rather than named values.
			info2.ActFlags = (DiskActFlags) 34;
			info2.BytesPerPhysicalSector = 4096;
			info2.BytesPerSector = 512;
			info2.CylinderSizeBytes = 17895697;
			info2.CylindersPerDisk = 146601550370;
			info2.BusType = DiskBusType.Sata;
			info2.DiskMbrID = 53687091;
			info2.DiskMinSizeBytes = 293203100740;
			info2.DiskNumber =	1365;
			info2.DiskPhysicalSizeBytes = 439804651110;
			info2.DiskSizeBytes = 513105426295;
			info2.DisplayName = new byte[512];
			Hdmnative.ByteUtf8FromString("Display name disk").CopyTo(info2.DisplayName, 0);
 			info2.DynamicLdmInfo.bRetained = true;
			info2.DynamicLdmInfo.DiskId = testGuid1;
 			info2.DynamicLvmInfo.DiskUuid = new byte[40];
			Hdmnative.ByteUtf8FromString(testGuid2.ToString()).CopyTo(info2.DynamicLvmInfo.DiskUuid, 0);
			// A zero count and a null pointer mean EnumPartitionInfoEquals succeeds once the
			// native count is also zero, without expanding any partition array.
			info2.enumPartitionsInfo.partitionsCount = (IntPtr) 0;
			info2.enumPartitionsInfo.ppPartitionsInfo = (IntPtr) 0;
			info2.Flags = (DiskFlags) 129;
			info2.freeblocksNumber = 17895697;
			info2.GptInfo.bRetained = true;
			info2.GptInfo.DiskId = testGuid1;
			info2.VdInfo.Attributes = DiskVdAttributes.Fixed;
			info2.VdInfo.Path = new byte[1024];
			Hdmnative.ByteUtf8FromString("C:\\vdimages\\vd1.vhd").CopyTo(info2.VdInfo.Path, 0);
			info2.VdInfo.VdVendor = VdVendorType.Vhd;
			info2.ModelNumber = new byte[40];
			// These buffers are filled with ByteUtf8FromStringNoZeroEnd rather than
			// ByteUtf8FromString. Bytes beyond the copied text remain zero from the allocation.
			Hdmnative.ByteUtf8FromStringNoZeroEnd("Model number").CopyTo(info2.ModelNumber, 0);
			info2.ModelNumberEx = new byte[40];
			Hdmnative.ByteUtf8FromStringNoZeroEnd("Model number Ex").CopyTo(info2.ModelNumberEx, 0);
			info2.partitionsNumber = 35791394;
			info2.SectorsPerTrack = 53687091;
			info2.SerialNumber = new byte[20];
			// "Serial number 123456" has 20 characters, so its encoded text fills the 20-byte
			// buffer exactly, with no zero byte left after it.
			Hdmnative.ByteUtf8FromStringNoZeroEnd("Serial number 123456").CopyTo(info2.SerialNumber, 0);
			info2.FirmwareRev = new byte[8];
			Hdmnative.ByteUtf8FromStringNoZeroEnd("1.0").CopyTo(info2.FirmwareRev, 0);
			info2.SystemPartitionLetter = 67;
			info2.TracksPerCylinder = 71582788;

 			if (!DiskInfoEquals(ref info1, ref info2))
 			{
 				System.Console.WriteLine("Incorrect DiskInfo marshaling");
 				return -1;
 			}

 			System.Console.WriteLine("DiskInfo marshalling Ok");
 			return 0;
        }

        /// <summary>
        /// Same flow as TestWipeReport, with a single pinned string for WindowsInfo.pDescription
        /// that is freed after PartitionInfoEquals.
        /// </summary>
        public static int TestPartitionInfo()
        {
            System.Console.WriteLine("Check fill PartitionInfo");

			PartitionInfo info1;
        	Hdmnative.TestPartitionInfo(out info1);

        	// Make PartitionInfo structure to compare with filled in the code above
			PartitionInfo info2 = new PartitionInfo();
			const string windowsDescriptionString = "System partiotion description";
			ASCIIEncoding encoding= new ASCIIEncoding();
        	// Pinned and zero-terminated so pDescription can be decoded as a C string during the
        	// comparison. The text must equal the native description exactly, spelling included,
        	// because StringMemoryEqual compares ordinally.
        	GCHandle pWindowsDescriptionString = GCHandle.Alloc(encoding.GetBytes(windowsDescriptionString + "\0"),
        		GCHandleType.Pinned);

			info2.ActFlags = (PartitionActFlags) 24576;
			info2.ClusterSizeSectors = 17895697;
			info2.DiskNumber = 35791394;
			info2.DisplayName = new byte[512];
			Hdmnative.ByteUtf8FromString("Display name partition").CopyTo(info2.DisplayName, 0);
 			info2.DynamicLdmInfo.DiskId = testGuid1;
			info2.DynamicLdmInfo.DynamicType = PartitionDynamicLdmDynamicType.Simple;
			info2.DynamicLdmInfo.DynamicTypeDescription = new byte[260];
			Hdmnative.ByteUtf8FromString("Dynamic type description").CopyTo(info2.DynamicLdmInfo.DynamicTypeDescription, 0);
			info2.DynamicLdmInfo.GroupId = testGuid1;
			info2.DynamicLdmInfo.GroupName = new byte[32];
			Hdmnative.ByteUtf8FromString("Group name").CopyTo(info2.DynamicLdmInfo.GroupName, 0);
			info2.DynamicLdmInfo.GroupState = PartitionDynamicLdmGroupState.Duplicate;
			info2.DynamicLdmInfo.VolumeId = testGuid1;
			info2.DynamicLdmInfo.VolumeName = new byte[32];
			Hdmnative.ByteUtf8FromString("Volume name").CopyTo(info2.DynamicLdmInfo.VolumeName, 0);
			info2.DynamicLvmInfo.DiskUuid = new byte[40];
			Hdmnative.ByteUtf8FromString(testGuid2.ToString()).CopyTo(info2.DynamicLvmInfo.DiskUuid, 0);
			info2.DynamicLvmInfo.DynamicType = PartitionDynamicLvmDynamicType.Snapshot;
			info2.DynamicLvmInfo.DynamicTypeDescription = new byte[260];
			Hdmnative.ByteUtf8FromString("Dynamic type description").CopyTo(info2.DynamicLvmInfo.DynamicTypeDescription, 0);
			info2.DynamicLvmInfo.GroupName = new byte[32];
			Hdmnative.ByteUtf8FromString("Group name").CopyTo(info2.DynamicLvmInfo.GroupName, 0);
			info2.DynamicLvmInfo.GroupUuid = new byte[40];
			Hdmnative.ByteUtf8FromString(testGuid2.ToString()).CopyTo(info2.DynamicLvmInfo.GroupUuid, 0);
			info2.DynamicLvmInfo.PartName = new byte[32];
			Hdmnative.ByteUtf8FromString("Part name").CopyTo(info2.DynamicLvmInfo.PartName, 0);
			info2.DynamicLvmInfo.PartUuid = new byte[40];
			Hdmnative.ByteUtf8FromString(testGuid2.ToString()).CopyTo(info2.DynamicLvmInfo.PartUuid, 0);
			info2.EndBytes = 73300775185;
			info2.Flags = (PartitionFlags) 1040;
			info2.FsSizeBytes = 146601550370;
			info2.FsType = PartitionFsType.Ntfs;
			info2.FsTypeMaskConvert = PartitionFsTypeMask.Fat32;
			info2.FsTypeMaskFormat = PartitionFsTypeMask.Ntfs;
			info2.FsVersionMajor = 51;
			info2.FsVersionMinor = 17;
			info2.GptInfo.Attributes = PartitionGptAttributes.Hidden;
			info2.GptInfo.DiskId = testGuid1;
			info2.GptInfo.PartId = testGuid1;
			info2.GptInfo.PartType = testGuid1;
			info2.GptInfo.PartTypeDescription = new byte[260];
			Hdmnative.ByteUtf8FromString("Part type descryption").CopyTo(info2.GptInfo.PartTypeDescription, 0);
			info2.GptInfo.SlotNumber = 33;
			info2.Label = new byte[259];
			Hdmnative.ByteUtf8FromString("Label").CopyTo(info2.Label, 0);
			// LabelBytes and SerialNumberBytes are IntPtr fields, so the expected counts are cast
			// to IntPtr to be compared with the native values.
			info2.LabelBytes = (IntPtr) 16;
			info2.Letter = 68;
       		info2.MaskClusterSizeSectors = 2236962;
			info2.MaxClusterSizeSectors = 64;
			info2.MaxEndBytes = 366503875925;
			info2.MaxFsSizeBytes = 439804651110;
			info2.MaxSizeBytes = 513105426295;
			info2.MaxStartBytes = 586406201480;
			info2.MbrType =3;
			info2.MbrTypeEx = 4;
			info2.MinClusterSizeSectors = 1;
			info2.MinEndBytes = 1118481;
			info2.MinFsSizeBytes = 2236962;
			info2.MinSizeBytes = 3355443;
			info2.MinStartBytes = 1365;
			info2.MountPath = new byte[1024];
			Hdmnative.ByteUtf8FromString("Mount path").CopyTo(info2.MountPath, 0);
			info2.PartitionNumber = 1092;
			info2.SerialNumber =	new byte[16];
			Hdmnative.ByteUtf8FromString("Serial number").CopyTo(info2.SerialNumber, 0);
			info2.SerialNumberBytes = (IntPtr) 13;
			info2.SizeBytes = 586406201480;
			info2.StartBytes = 1118481;
			info2.UsedSizeBytes = 219902325555;
			info2.VolumeFsSizeBytes = 18325193796;
			info2.VolumeSizeBytes = 5592405;
			info2.VolumeUsedSizeBytes = 2236962;
			info2.DependenceType = PartitionDependenceType.GptWre;
			info2.WindowsInfo.b64Bit = true;
			info2.WindowsInfo.bServer = false;
			info2.WindowsInfo.BuildNumber = 69905;
			info2.WindowsInfo.pDescription = pWindowsDescriptionString.AddrOfPinnedObject();
			info2.WindowsInfo.Type = WindowsType.Windows10;
			info2.WindowsInfo.Version = WindowsVersion.Windows10_1803;
			info2.WindowsInfo.VersionServer = WindowsVersionServer.WindowsServer_2019;

			// Run before the handle is freed, since pDescription points into the pinned buffer.
			bool retVal = PartitionInfoEquals(ref info1, ref info2);

			pWindowsDescriptionString.Free();

 			if (!retVal)
 			{
 				System.Console.WriteLine("Incorrect PartitionInfo marshaling");
 				return -1;
 			}

 			System.Console.WriteLine("PartitionInfo marshalling Ok");

			return 0;
        }

        /// <summary>
        /// Same pattern for RestartOperationInfo: one pinned description string for
        /// pOperationBrokenCodeDescription, the nested parts compared by their own Equals, and the
        /// handle freed once the comparison is done.
        /// </summary>
        public static int TestRestartOperationInfo()
        {
            System.Console.WriteLine("Check fill RestartOperationInfo");
			RestartOperationInfo info1;
        	Hdmnative.TestRestartOperationInfo(out info1);

        	// Make RestartOperationInfo structure to compare with filled in the code above
			RestartOperationInfo info2 = new RestartOperationInfo();
			const string broknCodeRestoreDescriptionString = "Restart operation broken code move resize";
        	ASCIIEncoding encoding = new ASCIIEncoding();
        	GCHandle pBrokenCodeRestoreDescriptionString = GCHandle.Alloc(encoding.GetBytes(broknCodeRestoreDescriptionString + "\0"),
        		GCHandleType.Pinned);

			info2.operationStatus = RestartOperationStatus.FoundCannotResume;
			info2.operationBrokenCode = RestartBrokenOperationCode.PartitionMoveResize;
			info2.pOperationBrokenCodeDescription = pBrokenCodeRestoreDescriptionString.AddrOfPinnedObject();
			// A literal above long.MaxValue, such as 9756277979052589857, has type ulong in C#, so
			// these size and start fields must accept a ulong.
			info2.movePartitionInfo.NewSizeBytes = 1311768465173141112;
			info2.movePartitionInfo.NewStartBytes = 9756277979052589857;
			info2.objectInfo.DiskNumber = 1;
			info2.objectInfo.Letter = 68;
			info2.objectInfo.MbrType = 18;
			info2.objectInfo.SizeBytes = 1311768465173141112;
			info2.objectInfo.StartBytes = 9756277979052589857;
			// Only NewSizeBytes of resizePartitionInfo is set; any other fields keep their default
			// values.
			info2.resizePartitionInfo.NewSizeBytes = 9756277979321025313;

			bool retVal = RestartOperationInfoEquals(ref info1, ref info2);

			pBrokenCodeRestoreDescriptionString.Free();

			if (!retVal)
			{
				System.Console.WriteLine("Incorrect RestartOperationInfo marshaling");
				return -1;
			}

			System.Console.WriteLine("RestartOperationInfo marshalling Ok");

            return 0;
        }

        /// <summary>
        /// Checks Hdmnative.GetByteArrayFromStringsArray on three inputs. A null array and an empty
        /// array must both give null, and a mixed array must give a specific packed layout.
        /// </summary>
        public static int TestStringsArrayToByteArray()
        {
            System.Console.WriteLine("Test strings array to byte array");

			String[] strings = null;
			byte[] byteArray = Hdmnative.GetByteArrayFromStringsArray(strings);

			if (byteArray != null)
			{
				System.Console.WriteLine("Incorrect byte array from null strings");
				return -1;
			}

			strings = new String[0];
			byteArray = Hdmnative.GetByteArrayFromStringsArray(strings);

			if (byteArray != null)
			{
				System.Console.WriteLine("Incorrect byte array from 0 strings, not null");
				return -1;
			}

			// The null and empty entries check that such entries are skipped: the expected result
			// holds only "first", "second" and "third".
			strings = new String[5];
			strings[0] = "first";
			strings[1] = null;
			strings[2] = "second";
			strings[3] = "";
			strings[4] = "third";
			byteArray = Hdmnative.GetByteArrayFromStringsArray(strings);

			// The expected layout is each kept string followed by a zero byte, then one extra zero
			// at the end: 5+1 + 6+1 + 5+1 + 1 = 20 bytes. String.Length stands in for the UTF-8
			// byte count, which holds for these ASCII strings.
			byte[] goodArray = new byte[strings[0].Length + 1 + strings[2].Length + 1 + strings[4].Length + 1 + 1];
			Hdmnative.ByteUtf8FromString(strings[0]).CopyTo(goodArray, 0);
			// The offsets follow that layout: "second" starts at 6 and "third" at 5+1+6+1 = 13.
			// Bytes not written stay zero, so the separators are zero whether or not the copied
			// bytes include their own terminator.
			Hdmnative.ByteUtf8FromString(strings[2]).CopyTo(goodArray, strings[0].Length + 1);
			Hdmnative.ByteUtf8FromString(strings[4]).CopyTo(goodArray, strings[0].Length + 1 + strings[2].Length + 1);
			// The final zero ends the list. The array already holds zero there, so this only makes
			// the terminator explicit.
			goodArray[goodArray.Length - 1] = 0;

			// The length is checked first, so the loop below can index both arrays up to
			// byteArray.Length.
			if (byteArray.Length != goodArray.Length)
			{
				System.Console.WriteLine("Incorrect byte array from strings");
				return -1;
			}

			// Any differing byte fails the test with the same message as a length mismatch.
			for (int i = 0; i < byteArray.Length; ++i)
			{
				if (byteArray[i] != goodArray[i])
				{
					System.Console.WriteLine("Incorrect byte array from strings");
					return -1;
				}
			}

			System.Console.WriteLine("Byte array from strings array Ok");

            return 0;
        }
    }
}
