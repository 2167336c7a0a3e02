/*
 * Builds and registers a customised Windows Recovery Environment image on the target disk, and
 * declares the XML disk-layout schema, partition parameter and status types used around it. A
 * caller fills a CloudOSRIPar with drive roots and hands it to WinreBuilder, which may first call
 * ShrinkOSPartitionForRE to carve or grow the WINRETOOLS partition out of the OS partition and
 * then Build to copy winre.wim and boot.sdi there, optionally inject the redirection utility, and
 * register the image with reagentc. CustomizeWinREImage can prepare a driver-injected copy of
 * winre.wim whose file path is then passed to the other two methods as customWinREPath. Progress
 * is reported through one callback on a shared scale: shrinking ends at 50, Build runs from 55 to
 * 90, and driver injection reports 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using DorviNor;
using SoltaDor;
using utilities;
using SOSCore;
using diskmgmt;
using Microsoft.Dism;
using log = LogWrapper;

namespace OSRIUtils
{
    /// <summary>
    /// One partition entry of a disk layout. Every attribute is read as a string, so sizes, weights
    /// and indexes reach callers unparsed and must be converted there.
    /// </summary>
    [XmlRoot("partition")]
    public class PartitionSchema
    {
        [XmlAttribute("size")]
        public string Size { get; set; }

        /// <summary>
        /// XmlSerializer matches attribute names exactly, so the XML must spell "Index" and "GUID"
        /// with these capitals while the other attributes are lower case or mixed as written.
        /// </summary>
        [XmlAttribute("Index")]
        public string Index { get; set; }

        [XmlAttribute("weight")]
        public string Weight { get; set; }

        [XmlAttribute("kind")]
        public string Kind { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("GUID")]
        public string GUID { get; set; }

        [XmlAttribute("FSType")]
        public string FSType { get; set; }
    }

    /// <summary>
    /// A single layout option holding its partitions in document order, plus the attributes that
    /// decide when the layout applies.
    /// </summary>
    [XmlRoot("disklayout")]
    public class Disklayout
    {
        /// <summary>
        /// Each repeated partition child element becomes one list item; with no partition children
        /// the serializer leaves the list empty or null depending on how it was created, so callers
        /// should check both.
        /// </summary>
        [XmlElement("partition")]
        public List<PartitionSchema> PartionList { get; set; }

        [XmlAttribute("condition")]
        public string Condition { get; set; }

        [XmlAttribute("mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Parsed as an XML boolean, so the attribute must be "true", "false", "1" or "0"; any
        /// other text makes deserialization fail.
        /// </summary>
        [XmlAttribute("default")]
        public bool IsDefault { get; set; }

        [XmlAttribute("minversion")]
        public string MinVersion { get; set; }
    }

    /// <summary>
    /// Root of the layout file; each disklayout child element becomes one entry of DisklayoutList.
    /// </summary>
    [XmlRoot("disklayouts")]
    public class Disklayouts
    {
        [XmlElement("disklayout")]
        public List<Disklayout> DisklayoutList { get; set; }
    }

    /// <summary>
    /// Immutable pair of a partition label and a size, set once by the constructor and exposed
    /// read-only.
    /// </summary>
    public class PartitionSetting
    {
        #region private members

        private string m_partitionLabel;
        private long m_totalSize;

        #endregion

        #region constructors

        public PartitionSetting(string argPartitionLabel, long argTotalSize)
        {
            m_partitionLabel = argPartitionLabel;
            m_totalSize = argTotalSize;
        }

        #endregion

        #region properties

        public string PartitionLabel { get { return m_partitionLabel; } }
        public long TotalSize { get { return m_totalSize; } }
        #endregion
    }

    /// <summary>
    /// Build winretools customized Windows RE environment on the disk.
    /// </summary>
    public class WinreBuilder
    {
        /// <summary>
        /// Drive roots used by every step; being a struct, it is a private copy, so a letter
        /// assigned in ShrinkOSPartitionForRE updates this copy (and later Build calls on the same
        /// builder) but not the caller's value.
        /// </summary>
        private CloudOSRIPar _partitions;
        /// <summary>
        /// When true, Build takes boot.sdi from csImageFile and the utility zip from csDsPartition
        /// instead of the running boot media and system drive.
        /// </summary>
        private bool _selfUpdate;
        /// <summary>
        /// Collects lines from OutputDataHandler.
        /// </summary>
        private StringBuilder _processOutput;
        /// <summary>
        /// Optional progress callback; every call site uses ?.Invoke, so null simply disables
        /// reporting.
        /// </summary>
        private System.Action<double> _progressUpdate;
        /// <summary>
        /// Decided once in the constructor; when true, Build skips mounting winre.wim, the utility
        /// injection and the boot menu entry, and tolerates a missing winre_util.zip.
        /// </summary>
        private bool _isRedirectionUtilExcluded;

        #region local functions

        /// <summary>
        /// Returns true only when the OSRI apps exclusion setting lists the WinRE utility name,
        /// compared case-insensitively; an empty or blank setting, or one that splits into no
        /// entries, yields false.
        /// </summary>
        private bool IsWinReUtilityExcluded()
        {
            //Read excluded WinreUtility (WinRE Redirection Utility) from the OSRI apps exclusion setting.
            string excaliburAppExcludedList = CloudSystemSetting.GetInstace().GetValue(SysSettingsConstants.FEATURE_OSRI_APPS_EXCLUEDED, string.Empty).Trim();
            log.Logger.Debug($"[WinRE_Builder]: =======excaliburAppExcludedList='{excaliburAppExcludedList}'");
            // Trim above turns an all-whitespace setting into an empty string, which is treated as
            // "nothing excluded".
            if (string.IsNullOrWhiteSpace(excaliburAppExcludedList))
            {
                return false;
            }
            //use Enumerable.ToList to avoid <string> AreNotEqual Assert in Microsoft.VisualStudio.TestTools.UnitTesting.Assert.AreEqual<List<string>>(List<string> expected, List<string> actual) after separation
            var appList = excaliburAppExcludedList.Split(SysSettingsConstants.FEATURE_OSRI_APPS_EXCLUEDED_VARIABLE_SEPARATORs, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (null == appList || 0 >= appList.Count)
            {
                return false;
            }

            foreach (var app in appList)
            {
                // For example a setting split into a list that holds the WinreUtility name in any
                // letter case returns true at the first match; other entries are ignored.
                if (string.Equals(app, ExcaliburAppType.WinreUtility, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region public functions

        /// <summary>
        /// The exclusion decision is made here, so a settings change after construction has no
        /// effect on this builder.
        /// </summary>
        public WinreBuilder(CloudOSRIPar par, bool selfUpdate = false, Action<double> progressUpdate = null)
        {
            _partitions = par;
            _selfUpdate = selfUpdate;
            _processOutput = new StringBuilder();
            _progressUpdate = progressUpdate;
            // The setting is only consulted when the support partition exists; without that
            // partition the utility is always treated as excluded.
            if (OSRIPartitionWrapper.HasPartition(PartitionType.TorritixSupport))
            {
                _isRedirectionUtilExcluded = IsWinReUtilityExcluded();
            }
            else
            {
                _isRedirectionUtilExcluded = true;
            }

            if (_isRedirectionUtilExcluded)
            {
                log.Logger.Info("[WinRE_Builder]: WinRE redireciton utility will NOT be added into Win RE image file.");
            }
        }

        /// <summary>
        /// Matches the Process.OutputDataReceived handler signature; each non-empty line is
        /// appended after a newline, so the buffer starts with a line break.
        /// </summary>
        private void OutputDataHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (String.IsNullOrEmpty(outLine.Data) == false)
            {
                _processOutput.Append(Environment.NewLine + outLine.Data);
            }
        }

        /// <summary>
        /// Get BCD redirection from bootmgr entry to winload entry
        /// </summary>
        /// <returns>winload entry ID</returns>
        private string GetDefaultOSLoaderID(string BCDPath)
        {
            // An empty string is the failure result; callers check it with IsNullOrWhiteSpace.
            string osLoaderID = String.Empty;
            // A missing store is only logged; execution still goes on to open it through WMI, so
            // any failure from that surfaces as an exception to the caller.
            if (!File.Exists(BCDPath))
            {
                log.Logger.Error("Fail to locate BCD store file");
            }

            var bcdStoreWmi = new WmiBcdstore(BCDPath);

            // Only boot manager application objects are enumerated, then the one with the fixed ID
            // below is picked.
            BCDObject[] entries = bcdStoreWmi.EnumerateObjects(BCDObjectType.BCDAPPLICATION_BOOTMGR);

            BCDObject bootmgrObject = null;

            foreach (BCDObject entry in entries)
            {
                // Case-insensitive comparison, so lower- or upper-case GUID text in the store both
                // match.
                if (String.Compare(entry.Id, "{9DEA862C-5CDD-4E70-ACC1-F32B344D4795}", true) == 0)
                {
                    bootmgrObject = entry;
                    break;
                }
            }

            if (bootmgrObject == null)
            {
                log.Logger.Error("Can't find Windows Boot Manager");
                return osLoaderID;
            }

            // The Id of the object referenced by this element becomes the loader ID used later for
            // reagentc /enable /osguid; a null element leaves the result empty.
            var bcdEntry = bootmgrObject.GetElement(0x23000003u);

            if (bcdEntry != null )
            {
                osLoaderID = bcdEntry.Id;
            }
            return osLoaderID;
        }

        /// <summary>
        /// Returns false on any missing input, failed copy, mount or unmount, missing loader ID, or
        /// exception; steps already done before a failure are not undone except for the temporary
        /// folder.
        /// </summary>
        public bool Build(string customWinREPath = null)
        {
            log.Logger.Info("[WinRE_Builder]: Build begins.");
            string dsPath = string.Empty;
            // The boot media type picks where boot.sdi is read from; if none of the three flags is
            // set dsPath stays empty and the check below fails the build.
            if (SOSSession.IsBootDriveExternal)
            {
                dsPath = _partitions.csUSBBootDrive;
            }
            else if (SOSSession.IsBootDriveLocal)
            {
                dsPath = _partitions.csDsPartition;
            }
            else if (SOSSession.IsBootDriveRamDisk)
            {
                //WinPE Ramdisk.
                dsPath = PartitionUtils.GetDrivePath("\\device\\SOSRamDisk");
                if (string.IsNullOrEmpty(dsPath))
                {
                    log.Logger.Error("Failed to find the Ramdisk drive");
                    return false;
                }
                log.Logger.Debug("Ramdisk Path is " + dsPath);
            }

            // Self-update overrides whatever the boot drive check chose.
            if (_selfUpdate)
            {
                dsPath = _partitions.csImageFile;
            }

            // All four roots are needed: the OS partition for winre.wim and reagentc, dsPath for
            // boot.sdi, ESP for the BCD store, and the WinRE partition as the copy target.
            if (string.IsNullOrEmpty(_partitions.csOsPartition)
                || string.IsNullOrEmpty(dsPath)
                || string.IsNullOrEmpty(_partitions.csEspPartition)
                || string.IsNullOrEmpty(_partitions.csWinrePartition))
            {
                log.Logger.Error("WINRETOOLS cannot be built.");
                return false;
            }

            _progressUpdate?.Invoke(55);

            try
            {
                // Locate the WinRE redirection utility package on folder: %systemdrive%\apps\bin\osri\winre
                string dataShareDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                // During self-update the zip is looked up on the data share partition rather than
                // on the drive that holds the running system folder.
                if (_selfUpdate)
                {
                    dataShareDrive = _partitions.csDsPartition;
                }
                string apps = Path.Combine(dataShareDrive, @"apps\bin\osri\winre\winre_util.zip");
                // A missing zip is fatal only when the utility is meant to be injected; otherwise
                // the build continues without it.
                if (!File.Exists(apps))
                {
                    log.Logger.Error("Could not find WinRE redirection utility package: winre_util.zip");
                    if (!_isRedirectionUtilExcluded)
                    {
                        return false;
                    }
                }
                else
                {
                    log.Logger.Info("[WinRE_Builder]: Found WinRE redirection utility package '" + apps + "'.");
                }

                //copying the main OS WinRE image to the WinRE partition
                string strWimFileName = "winre.wim";
                string MainOS_WINRE_FullPath = string.Empty;
				
				// A null customWinREPath uses the image shipped in the OS's Recovery folder; any
				// other value is taken as the full path to a .wim file.
				if (customWinREPath == null)
				{
					MainOS_WINRE_FullPath = Path.Combine(_partitions.csOsPartition, @"Windows\System32\Recovery", strWimFileName);
				} 
				else
				{
					MainOS_WINRE_FullPath = customWinREPath;
				}
				
                string winreFolderPathOnWinrePartition = @"recovery\windowsre";
                // For example with csWinrePartition "R:\" the target becomes
                // R:\recovery\windowsre\winre.wim.
                string dest_WINRE__FullPath = Path.Combine(_partitions.csWinrePartition, winreFolderPathOnWinrePartition, strWimFileName);
                
                // A missing source image ends the build with false before anything on the WinRE
                // partition is touched.
                if (File.Exists(MainOS_WINRE_FullPath))
                {
                    //target file exists
                    if (File.Exists(dest_WINRE__FullPath))
                    {
                        //bypass R/O bit
                        FileAttributes atts = File.GetAttributes(dest_WINRE__FullPath);
                        // The existing copy may carry read-only, system or hidden flags that would
                        // block overwriting, so they are cleared first and the saved attributes
                        // are put back after a successful copy.
                        FileInfo file = new FileInfo(dest_WINRE__FullPath);
                        file.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Hidden | FileAttributes.NotContentIndexed);
                        log.Logger.Info("Set winre.wim file atttributes:" + dest_WINRE__FullPath + " -h -s - r -i");

                        // On copy failure the cleared attributes are not restored before
                        // returning.
                        if (!FileUtils.CopyFileQuietly(MainOS_WINRE_FullPath, dest_WINRE__FullPath))
                        {
                            log.Logger.Error("Copy winre.wim file failed.");
                            return false;
                        }
                        File.SetAttributes(dest_WINRE__FullPath, atts);
                        log.Logger.Info("Set winre.wim file atttributes:" + dest_WINRE__FullPath);
                    }
                    else if (!FileUtils.CopyFileQuietly(MainOS_WINRE_FullPath, dest_WINRE__FullPath))
                    {
                        log.Logger.Error("Copy winre.wim file failed.");
                        return false;
                    }
                }
                else
                {
                    log.Logger.Error("Cannot find the winreOSFullPath on " + MainOS_WINRE_FullPath);
                    return false;
                }

                string strImputedWinPEWimName = "boot.sdi"; 
                // boot.sdi comes from the sources folder of the boot media, or of csImageFile
                // during self-update.
                string source_wimFile = Path.Combine(dsPath, @"sources", strImputedWinPEWimName);
                string dest_wimFile = Path.Combine(_partitions.csWinrePartition, winreFolderPathOnWinrePartition, strImputedWinPEWimName);

                if (File.Exists(dest_wimFile))
                {
                    //bypass R/O bit
                    FileAttributes atts = File.GetAttributes(dest_wimFile);
                    FileInfo file = new FileInfo(dest_wimFile);
                    file.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Hidden | FileAttributes.NotContentIndexed);
                    log.Logger.Info("Set boot.sdi file atttributes:" + dest_wimFile + " -h -s - r -i");
                    // Unlike winre.wim, a failed boot.sdi copy is not checked and does not stop
                    // the build.
                    FileUtils.CopyFileQuietly(source_wimFile, dest_wimFile);
                    File.SetAttributes(dest_wimFile, atts);
                    log.Logger.Info("Set boot.sdi file atttributes:" + dest_wimFile);
                }
                else
                {
                    FileUtils.CopyFileQuietly(source_wimFile, dest_wimFile);
                }

                _progressUpdate?.Invoke(65);

                // Both stay null when the utility is excluded; the boot menu block that reads
                // winreUtilPath runs only in the same non-excluded case.
                string companionBaseFullPath = null;
                string winreUtilPath = null;

                if (!_isRedirectionUtilExcluded)
                {
                    //Create a temp destination folder to upzip the winre_util in C:\SOS\Recovery\OSRecovery\osri********\winre_util
                    companionBaseFullPath = Path.Combine(_partitions.csOsPartition,
                     MainOSContents.ExcaliburDataFolder.Substring(3), @"osri" + DateTime.Now.ToString("yyyyMMddhhmmss"));

                    //mount the main OS WinRE
                    string wimMountPath = Path.Combine(companionBaseFullPath, @"winre");
                    // The temporary folder lives on the OS partition, with a timestamp suffix
                    // separating runs.
                    if (!FileUtils.CreateDirQuietly(wimMountPath, true))
                    {
                        log.Logger.Error("Failed to create winre mount folder.");
                        return false;
                    }
                    // The image mounted is the copy just placed on the WinRE partition, so the
                    // changes land in that copy and not in the OS's own winre.wim.
                    if (!DismUtils.Instance.MountImage(dest_WINRE__FullPath, wimMountPath))
                    {
                        // Each failure after the folder exists deletes the whole temporary tree;
                        // after a successful mount, the copy failure path also unmounts without
                        // saving first.
                        FileUtils.DeleteDirQuietly(companionBaseFullPath, true);
                        return false;
                    }

                    _progressUpdate?.Invoke(70);

                    winreUtilPath = Path.Combine(companionBaseFullPath, @"winre_util");
                    // Extracted files stay in winreUtilPath after unmounting because the boot menu
                    // step later reads bootmenu.xml from there.
                    if (!FileUtils.CreateDirQuietly(winreUtilPath, false))
                    {
                        log.Logger.Error("Failed to create folder for winre util.");
                        FileUtils.DeleteDirQuietly(companionBaseFullPath, true);
                        return false;
                    }

                    // The extraction result is not checked; an empty or failed extract shows up as
                    // a copy failure or an incomplete image.
                    ZipCompress zip = new ZipCompress();
                    zip.ExtractZipFile(apps, winreUtilPath);

                    //Copy the winre util content into the mounted image
                    if (!FileUtils.CopyDirectory(winreUtilPath, wimMountPath))
                    {
                        log.Logger.Error("Failed to copy winre stuffs.");
                        DismUtils.Instance.UnmountImage(wimMountPath, false);
                        FileUtils.DeleteDirQuietly(companionBaseFullPath, true);
                        return false;
                    }

                    _progressUpdate?.Invoke(75);

                    //Unmount and save image
                    if (!DismUtils.Instance.UnmountImage(wimMountPath, true))
                    {
                        // Unmounting with save set to true commits the injected files into
                        // winre.wim; failure aborts the build.
                        FileUtils.DeleteDirQuietly(companionBaseFullPath, true);
                        return false;
                    }

                    log.Logger.Info("[WinRE_Builder]: WinRE redirection utility has been added into Win RE image file mount point '" + wimMountPath + "'.");
                    _progressUpdate?.Invoke(80);
                }
                else
                {
                    log.Logger.Info("[WinRE_Builder]: WinRE redireciton utility is excluded and not added into WinRE image file.");
                }

                //the reagentc /setreimage command does not support to set up the BCD redirection, we need to parse the BCD store to find out the 
                //winload.efi entry
                string sExefindWinloadEntry = String.Empty;
                // Looked up from the BCD store on the ESP; an empty result is only logged here so
                // reagentc /setreimage still runs, and the build returns false later, before
                // /enable.
                sExefindWinloadEntry = GetDefaultOSLoaderID(Path.Combine(_partitions.csEspPartition,
                    @"EFI\Microsoft\Boot\BCD"));

                if (!String.IsNullOrWhiteSpace(sExefindWinloadEntry))
                {
                    log.Logger.Info("Succeed in finding the osguid by WMI BCD: " + sExefindWinloadEntry);
                }
                else
                {
                    log.Logger.Error("Fail to find the osguid by WMI BCD");
                }

                // Plain concatenation, so csOsPartition must end with a separator, e.g. "C:\"
                // gives C:\Windows\System32\reagentc.exe.
                string reagentExe = _partitions.csOsPartition + @"Windows\System32\reagentc.exe";
                string sExeSetreimage = Path.Combine(reagentExe);
                // For example OS "C:\" and WinRE "R:\" give "/setreimage /path
                // R:\recovery\WindowsRE /target C:\Windows".
                string sArgsSetreimage = "/setreimage /path " + Path.Combine(_partitions.csWinrePartition, @"recovery\WindowsRE")
                        + " /target " + Path.Combine(_partitions.csOsPartition, @"Windows");
                // The reagentc result is not checked; the build goes on regardless of its exit
                // code.
                ProcessHelper.LaunchApp(sExeSetreimage, sArgsSetreimage, 0, null, ".", ProcessWindowStyle.Hidden, true);

                _progressUpdate?.Invoke(85);

                //bootmenu
                if (!_isRedirectionUtilExcluded)
                {
                    // bootmenu.xml is copied from the extracted utility only when the OEM folder
                    // lacks one, so an existing file is kept unchanged.
                    string oemFolder = Path.Combine(_partitions.csOsPartition, @"Recovery\OEM");
                    string bootmenuFullPath = Path.Combine(_partitions.csOsPartition, @"Recovery\OEM\bootmenu.xml");

                    if (!Directory.Exists(oemFolder))
                    {
                        log.Logger.Info("The Recovery\\OEM folder does not exist, so we create it!");
                        if (!FileUtils.CreateDirQuietly(oemFolder, false))
                        {
                            log.Logger.Error("Fail to Create the Recovery\\OEM folder");
                        }
                    }

                    if (!File.Exists(bootmenuFullPath))
                    {
                        log.Logger.Info("There's no bootmenu.xml in the target folder, we need to copy to create it");
                        log.Logger.Debug("winreUtilPath is set to " + winreUtilPath);
                        log.Logger.Debug("BootMenuFullPath is set to " + bootmenuFullPath);
                        // copy bootmenu.xml to C:\Recovery\OEM
                        if (!FileUtils.CopyFileQuietly(Path.Combine(winreUtilPath, @"bootmenu\bootmenu.xml"), bootmenuFullPath))
                        {
                            log.Logger.Error("Fail to Create the Recovery\\OEM folder");
                        }
                    }

                    // The shell link is registered from the extracted copy in the temporary
                    // folder, which is why that folder is deleted only afterwards.
                    sArgsSetreimage = "/setbootshelllink /configfile " + Path.Combine(winreUtilPath, @"bootmenu\bootmenu.xml") +
                            " /target " + Path.Combine(_partitions.csOsPartition, @"Windows");
                    ProcessHelper.LaunchApp(sExeSetreimage, sArgsSetreimage, 0, null, ".", ProcessWindowStyle.Hidden, true);
                    // On the success path this is where the temporary mount and extract folder is
                    // removed.
                    FileUtils.DeleteDirQuietly(companionBaseFullPath, true);
                    log.Logger.Info("[WinRE_Builder]: WinRE redireciton utility related entry has been added into WinRE Reset and Restore page in the boot menu.");
                }
                else
                {
                    log.Logger.Info("[WinRE_Builder]: WinRE redireciton utility related entry is not added to WinRE Reset and Restore page in the boot menu.");
                }

                // Returning here leaves the image path set by /setreimage but the recovery
                // environment not enabled.
                if (String.IsNullOrWhiteSpace(sExefindWinloadEntry))
                {
                    return false;
                }
                // Enables WinRE bound to the loader entry found in the BCD store.
                sArgsSetreimage = "/enable /osguid " + sExefindWinloadEntry;
                ProcessHelper.LaunchApp(sExeSetreimage, sArgsSetreimage, 0, null, ".", ProcessWindowStyle.Hidden, true);

                _progressUpdate?.Invoke(90);
            }
            catch (Exception e)
            {
                // Any exception fails the build; a mounted image or temporary folder left behind
                // at that moment is not cleaned up here.
                log.Logger.Info("Build winre exception: " + e);
                return false;
            }

            log.Logger.Info("[WinRE_Builder]: Build end.");
            return true;
        }

        /// <summary>
        /// Shrink partition WINRETOOLS space from the OS partition when it's not existed or its size is small than expected.
        /// </summary>
        /// <param name="targetDiskNumber">The new created partition source disk.</param>
        /// <param name="customWinREPath">Replacement winre.wim path when its not null.</param>
        /// <returns>The WinRE partition the drive letter.</returns>
        public string ShrinkOSPartitionForRE(int? targetDiskNumber, string customWinREPath = null)
        {
            log.Logger.Info("[WinRE_Builder]: Start try to shrink WinRE partition from OS partition.");
            // Starts as the current WinRE drive root and is the value returned on every early
            // failure, so callers receive the unchanged drive rather than an error.
            string reDrive = _partitions.csWinrePartition;
            // A null or negative disk number or an unknown OS partition stops the method before
            // any disk change.
            if (!targetDiskNumber.HasValue || targetDiskNumber.Value < 0 || string.IsNullOrEmpty(_partitions.csOsPartition))
            {
                log.Logger.Error("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as no target disk selected or no os partition found.");
                return reDrive;
            }

            try
            {
                // Reads the disk size only as a check that the disk can be queried; the value is
                // not used in the sizing below.
                ulong diskTotalSize = DiskUtils.GetDiskTotalSizeInBytes((uint)targetDiskNumber.Value);
                if (diskTotalSize < 1)
                {
                    log.Logger.Error("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot get target disk size.");
                    return reDrive;
                }

                _progressUpdate?.Invoke(10);
                // Define and prepare operation parameters.
                long winrePartitionSize = 0;
                string strWimFileName = "winre.wim";
                string MainOS_WINRE_FullPath = string.Empty;
				
				if (customWinREPath == null)
				{
					MainOS_WINRE_FullPath = Path.Combine(_partitions.csOsPartition, @"Windows\System32\Recovery", strWimFileName);
				} 
				else
				{
					MainOS_WINRE_FullPath = customWinREPath;
				}
				log.Logger.Debug("WinRE Path set for Shrink OS partition is "+ MainOS_WINRE_FullPath);
                if (!File.Exists(MainOS_WINRE_FullPath))
                {
                    log.Logger.Error("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as the file "
                        + MainOS_WINRE_FullPath + " is not existed.");
                    return reDrive;
                }

                FileInfo fileInfo = new FileInfo(MainOS_WINRE_FullPath);
                log.Logger.Info(String.Format("[WinRE_Builder]: Get the winre.wim file size is {0}.", fileInfo.Length));
                long alignWimFileSize = 0;
                // Rounds the image size down to a whole MiB; e.g. 400.5 MiB becomes 400 MiB while
                // exactly 400 MiB stays as is.
                if ((fileInfo.Length % ((long)1024 * (long)1024)) == 0)
                {
                    alignWimFileSize = fileInfo.Length;
                }
                else
                {
                    alignWimFileSize = (fileInfo.Length / ((long)1024 * (long)1024)) * ((long)1024 * (long)1024);
                }

                // The rounded size must exceed 1 MiB, so any image smaller than 2 MiB is rejected.
                if (alignWimFileSize > ((long)1024 * (long)1024))
                {
                    log.Logger.Info(String.Format("[WinRE_Builder]: Fix the winre.wim file size to {0} for partition shrink size alignment.",
                        alignWimFileSize));
                }
                else
                {
                    log.Logger.Error(String.Format("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as the winre file fix size {0} is less than 1MB.", alignWimFileSize));
                    return reDrive;
                }

                // The partition is the fixed 990 MiB (0.966796875 GiB) unless image plus 250 MiB
                // of headroom exceeds it; e.g. a 500 MiB image gives 990 MiB, an 800.3 MiB image
                // gives 800 + 250 = 1050 MiB.
                if (fileInfo.Length + (long)250 * (long)1024 * (long)1024 > (long)(0.966796875d * 1024 * 1024 * 1024))
                {
                    winrePartitionSize = alignWimFileSize + (long)250 * (long)1024 * (long)1024;
                }
                else
                {
                    winrePartitionSize = (long)(0.966796875d * 1024 * 1024 * 1024);
                }

                log.Logger.Info(String.Format("[WinRE_Builder]: winre partition size should be {0}.", winrePartitionSize));
                if (winrePartitionSize < 1)
                {
                    log.Logger.Error("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot make sure winretools partition size.");
                    return reDrive;
                }

                _progressUpdate?.Invoke(15);

                // Partitions are read once here; the later lookups of OS and WINRETOOLS use this
                // snapshot.
                OSRIPartitionCollection targetDiskPartitions = new OSRIPartitionCollection((uint)targetDiskNumber.Value);
                if (!targetDiskPartitions.ContainsPartition(ReservedPartitionNames.OS))
                {
                    log.Logger.Error(string.Format("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot find the os parition on disk {0}.", targetDiskNumber.Value));
                    return reDrive;
                }

                // By default the whole target size is taken from the OS partition, which also
                // holds when WINRETOOLS exists but no WinRE drive root is known.
                long sizeOfNeedShrink = winrePartitionSize;
                if (!string.IsNullOrEmpty(reDrive)
                    && targetDiskPartitions.ContainsPartition(ReservedPartitionNames.WINRETOOLS))
                {
                    //If winretools partition exists
                    if (targetDiskPartitions[ReservedPartitionNames.WINRETOOLS].Size >= winrePartitionSize)
                    {
                        // An existing partition at least as large as the target is reused as is,
                        // with no shrink.
                        sizeOfNeedShrink = 0;
                        log.Logger.Info(string.Format("[WinRE_Builder]: no need to shrink space for winre partition as it is existed and big enough."));
                    }
                    else
                    {
                        // Shortfall rounded down to a MiB plus one extra MiB; e.g. target 990 MiB
                        // and existing 500 MiB gives 490 + 1 = 491 MiB to shrink.
                        sizeOfNeedShrink = (winrePartitionSize
                         - targetDiskPartitions[ReservedPartitionNames.WINRETOOLS].Size) / (1024 * 1024) * (1024 * 1024) + 1024 * 1024; // Shrink space alignment
                        log.Logger.Info(String.Format("[WinRE_Builder]: need to shrink {0} bytes for existed winre partition as it is not big enough.",
                        sizeOfNeedShrink));
                    }
                }
                // ShrinkPartition runs only when space is needed, and failure returns before any
                // partition is deleted or created.
                if (sizeOfNeedShrink>0
                    && !PartitionUtils.ShrinkPartition(targetDiskNumber.Value, targetDiskPartitions[ReservedPartitionNames.OS].PartitionIndex, (ulong)sizeOfNeedShrink))
                {
                    log.Logger.Error(String.Format("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot shrink the size {0} for winretools.", sizeOfNeedShrink));
                    return reDrive;
                }

                _progressUpdate?.Invoke(20);

                Partition winrePartition = null;
                // An existing partition that needs more space is deleted and recreated rather than
                // extended; otherwise it is reused without change.
                if (targetDiskPartitions.ContainsPartition(ReservedPartitionNames.WINRETOOLS))
                {
                    winrePartition = targetDiskPartitions[ReservedPartitionNames.WINRETOOLS];
                    if (sizeOfNeedShrink > 0)
                    {
                        // Old size plus freed space, rounded down to a MiB; in the example above
                        // 500 + 491 gives 991 MiB.
                        long existedPartitionNewSize = (winrePartition.Size
                         + sizeOfNeedShrink) / (1024 * 1024) * (1024 * 1024);
                        log.Logger.Info(string.Format("[WinRE_Builder]: need delete the existed winretools {0} to recreate it with new size {1}.",
                            winrePartition.DriveLetter,
                            existedPartitionNewSize));
                        // If sizeOfNeedShrink > 0, the partition need be recreated from the OS partition.
                        if (winrePartition.Delete())
                        {
                            // Clearing reDrive makes the code below assign a fresh drive letter to
                            // the recreated partition.
                            reDrive = string.Empty;
                            // If this creation fails, winrePartition becomes null and the method
                            // returns the now-empty reDrive.
                            winrePartition = PartitionUtils.CreateRecoveryPartition((uint)targetDiskNumber.Value, (ulong)existedPartitionNewSize, true);
                        }
                        else
                        {
                            log.Logger.Error(string.Format("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot delete the winretools to recreate it with new size {0}",
                                existedPartitionNewSize));
                            return string.Empty;
                        }
                    }
                }
                else
                {
                    // With no WINRETOOLS partition, a new one is created at the computed target
                    // size from the space freed by shrinking.
                    winrePartition = PartitionUtils.CreateRecoveryPartition((uint)targetDiskNumber.Value, (ulong)winrePartitionSize, true);
                }
                // On a reused partition this is never null; it catches creation failures in either
                // branch.
                if (winrePartition == null)
                {
                    log.Logger.Error("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot create winretools partition.");
                    return reDrive;
                }

                _progressUpdate?.Invoke(30);

                // Every path that reaches here formats the partition, including a reused existing
                // one, so its previous content is lost.
                winrePartition.Format(FileSystem.NTFS, ReservedPartitionNames.WINRETOOLS, true);
                // A letter is assigned only to a new or recreated partition; a reused partition
                // keeps the known drive root.
                if (string.IsNullOrEmpty(reDrive))
                {
                    string driveLetter = PartitionUtils.GetNextAvailableDriveLetter();
                    if (!string.IsNullOrEmpty(driveLetter))
                    {
                        winrePartition.AssignLetter(driveLetter);
                        // Updates this builder's copy of the partition roots so a later Build call
                        // writes to the new letter, e.g. "R" becomes "R:\".
                        _partitions.csWinrePartition = driveLetter + @":\";
                        reDrive = _partitions.csWinrePartition;
                    }
                    else
                    {
                        log.Logger.Warn("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() as cannot find a free letter for the new created partition.");
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are swallowed; the method falls through and returns whatever reDrive
                // held when the exception occurred.
                log.Logger.Error(string.Format("[WinRE_Builder]: failed in ShrinkWinREPartitionFromOS() with exception {0}.", exp));
            }

            log.Logger.Info("[WinRE_Builder]: Shrink WinRE partition from OS partition end.");
            // Reported after the exception path too, but not after early returns.
            _progressUpdate?.Invoke(50);
            return reDrive;
        }

        /// <summary>
        /// Copies pathBaseWinRE to pathTargetWim\winre.wim, mounts it in a timestamped folder under
        /// pathTargetWim, adds drivers from pathDrivers, then unmounts through UnmountAndClean; the
        /// resulting file path can be passed as customWinREPath to Build or ShrinkOSPartitionForRE.
        /// </summary>
        public bool CustomizeWinREImage(string pathTargetWim, string pathBaseWinRE, string pathDrivers)
        {
            log.Logger.Info("Begin: inject drivers to the winre.wim");
            bool finalresult = false;

            string strWimFileName = "winre.wim";
            string MainOS_WINRE_FullPath = Path.Combine(pathTargetWim, strWimFileName);
            // A failed copy, whether the source is missing or the write fails, returns false
            // without mounting anything.
            bool copyResult = FileUtils.CopyFileQuietly(pathBaseWinRE, MainOS_WINRE_FullPath);

            if (copyResult)
            {
                log.Logger.Info("winre.wim file got copied from " + pathBaseWinRE + " to " +
                    pathTargetWim);

                // A missing driver folder returns false even though the base image was already
                // copied to the target.
                if (Directory.Exists(pathDrivers))
                {
                    log.Logger.Info("Driver injection started on winre.wim present in " + pathTargetWim);
                    string strFormat = "yyyyMMddhhmmss";
                    // The timestamp suffix places the mount folder beside winre.wim, so deleting
                    // pathTargetWim afterwards removes both.
                    string wimTargetMountFolder = Path.Combine(pathTargetWim, "MountFolder_" + DateTime.Now.ToString(strFormat));
                    bool mountResult = DismUtils.Instance.MountImage(MainOS_WINRE_FullPath, wimTargetMountFolder);
                    log.Logger.Info($"Mounted wim file: {MainOS_WINRE_FullPath} on folder {wimTargetMountFolder}:: Result:{mountResult}");
                    if (mountResult)
                    {
                        // A null session skips driver injection but the image is still unmounted
                        // and the method still returns true.
                        DismSession session = DismUtils.Instance.OpenSessionForWimImage(wimTargetMountFolder);
                        if (session != null)
                        {
                            log.Logger.Info("Begin: add drivers to the winre.wim");
                            DismUtils.Instance.AddDriver(session, pathDrivers, true);
                            DismUtils.Instance.CloseSessionForWimImage(session);
                            log.Logger.Info("End: add drivers to the winre.wim");
                        }

                        DismUtils.Instance.UnmountAndClean(wimTargetMountFolder);
                        // True means the mount succeeded; the AddDriver and UnmountAndClean
                        // results are not checked.
                        finalresult = true;
                    }
                    else
                    {
                        log.Logger.Info("Failed to mount the winre.wim");
                        finalresult = false;
                    }
                }
                else
                {
                    log.Logger.Warn("Driver path " + pathDrivers + " doesn't exist when injecting drivers to winre wim.");

                    finalresult = false;
                }
            }
            else
            {
                log.Logger.Error("Cannot find the winreOSFullPath on " + pathBaseWinRE);
                finalresult = false;
            }

            log.Logger.Info("End: inject drivers to the winre.wim");
            // Progress 5 is reported on every path, including failures.
            _progressUpdate?.Invoke(5);
            return finalresult;
        }

        /// <summary>
        /// Deletes the given directory; it should run only after Build and ShrinkOSPartitionForRE
        /// have finished reading any image stored inside it.
        /// </summary>
        public void CleanCustomizeWinREPath(string customWinREPath)
        {
            FileUtils.DeleteDirQuietly(customWinREPath, true);
            log.Logger.Debug("Deleted the temp processing directory for winre operations " + customWinREPath);
        }

        #endregion
    }

    /// <summary>
    /// Holds 19 mode codes from "0" to "18" as strings, so they must be compared or passed as text,
    /// not as numbers.
    /// </summary>
    public struct AuditInstallerModeNames
    {
        public const string INSTALLATION = "0";
        public const string CLEAN_UP = "1";
        public const string LOG_CSUP = "2";
        public const string ADD_REGKEY = "3";
        public const string CLEAN_UP_USMT = "4";
        public const string USMT_RESTORE_FROM_LOCAL = "5";
        public const string USMT_RESTORE_FROM_USB = "6";
        public const string BIND_MSA = "7";
        public const string BIND_MSA_AFTER_LOGON = "8";
        public const string RESET_LOGON_COUNT = "9";
        public const string ADD_RUNONCE = "10";
        public const string RESTORE_AVATAR = "11";
        public const string RESTORE_PRIVACY_SETTINGS = "12";
        public const string RESTORE_WIFI_SETTINGS = "13";
        public const string RESTORE_WALLPAPER = "14";
        public const string CLEAN_UP_SECURE_ERASE = "15";
        public const string RESTORE_LOCKSCREEN = "16";
        public const string Delete_REGKEY = "17";
        public const string Delete_HELPTOOL_RUNONCE = "18";
    }

    /// <summary>
    /// Drive roots are expected with a trailing separator such as "C:\", since some paths are built
    /// by concatenation; csImageFile replaces the boot media path during self-update.
    /// </summary>
    public struct CloudOSRIPar
    {
        public string csUSBBootDrive;
        public string csUSBDrive;
        public string csImageDrive;
        public string csImageFile;
        public int csImageIndex;
        public string csOsPartition;
        public string csEspPartition;
        public string csWinrePartition;
        public string csDsPartition;
    }

    /// <summary>
    /// Failed has value 0, so an uninitialised or default status reads as Failed, not Unstarted.
    /// </summary>
    public enum AuditInstllationStatus
    {
        Failed,
        Succeed,
        Unstarted
    }

    /// <summary>
    /// Values are explicit: 0 to 10 cover general recovery steps and 50 to 65 cover image download
    /// outcomes, with 11 to 49 unused, so new members must not reuse existing numbers.
    /// </summary>
    public enum CloudOSRIMsgTag
    {
        EmptyMessage = 0,
        FormatDisk = 1,
        PartitionRecreatingError = 2,
        ApplyImage = 3,
        InjectDrivers = 4,
        CreateLocalSOS = 5,
        PreImageRestoreFailed = 6,
        CheckUSBStick = 7,
        SOSIncompatible = 8,
        UnknownException = 9,
        FileCopyError = 10,
        DownloadImageCanceled = 50,
        DownloadImageLocaleExcluded = 51,
        DownloadImageTimeOut = 52,
        DownloadImageNeedRetart = 53,
        DownloadImageNoConnectionToServer = 54,
        DownloadImageInsufficientDiskSpace = 55,
        DownloadImageContentCorrupted = 56,
        DownloadImageSecureTokenExpired = 57,
        DownloadImageFileNotFind = 58,
        DownloadImageManifestFailed = 59,
        DownloadImageFileAuthFailed = 60,
        DownloadImageNoUSBLaunch = 61,
        DownloadNotSupportExcalibur = 62,
        DownloadParseURLFailed = 63,
        DownloadParseDataFailed = 64,
        DownloadImageUnknownError = 65
    }
}
