/*
 * Collects facts about the local machine and applies Windows images. Local accounts come either
 * from the user-account instances or from the SAM registry hive. Hardware and BIOS data come from
 * WMI queries, and OS version data comes from the live registry or from the SOFTWARE hive of
 * another partition. WimgUtils opens a WIM or split SWM file, attaches any extra parts, applies
 * one image to a target folder and can report progress through a callback, while WimVersionUtils
 * writes the OS and image versions into a text file. The classes share no instance state, and
 * HardwareInfo caches the BIOS version once in its static constructor.
 */
using DorviNor;
using Microsoft.Dism;
using Microsoft.Wim;
using NativeWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace utilities
{
    /// <summary>
    /// Plain data holder for an application's name, location and version. When DistinctNameComparer
    /// is used, two items count as the same if their names match.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WinApp
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Makes two WinApp items equal when their Name strings match exactly, using ordinal,
    /// case-sensitive string equality. LINQ Distinct with this comparer therefore keeps the first
    /// item of each name.
    /// </summary>
    internal class DistinctNameComparer : IEqualityComparer<WinApp>
    {
        public bool Equals(WinApp x, WinApp y)
        {
            return x.Name == y.Name;
        }
        /// <summary>
        /// Must stay consistent with Equals: because it hashes only Name, items with the same name
        /// land in the same bucket. A null Name throws here.
        /// </summary>
        public int GetHashCode(WinApp obj)
        {
            return obj.Name.GetHashCode();
        }
    }


    /// <summary>
    /// Reads local account data in two ways. One is a light list built from the user-account
    /// instances. The other is a fuller list read from the registry SAM hive, with groups and
    /// avatar pictures matched to it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserAccountHelper
    {

        /// <summary>
        /// Lookup from a numeric identifier to a built-in local group name. It has sixteen entries,
        /// and identifiers that are not listed have no name here.
        /// </summary>
        public static Dictionary<int, string> LocalAccountGroupMap = new Dictionary<int, string> {
            {544 , "Administrators"},
            {545, "Users"},
            {546,"Guests"},
            {547,"PowerUsers"},
            {548,"AccountOperators"},
            {549,"SystemOperators"},
            {550,"PrintOperators"},
            {551,"BackupOperators"},
            {552,"Replicator"},
            {555,"RemoteDesktopUsers"},
            {556,"NetworkConfigurationOperators"},
            {558,"PerfMonitoringUsers"},
            {559,"PerfLoggingUsers"},
            {562,"DCOMUsers"},
            {568,"IUsers"},
            {569,"CryptoOperators"}
        };

        /// <summary>
        /// Returns only local accounts that are not disabled. The group, MSA email and provider
        /// fields are filled with empty strings. If the query throws, the message goes to the
        /// console and the users gathered so far are returned, so callers get a possibly partial
        /// list but never null.
        /// </summary>
        public static List<LocalUser> GetLocalUsers()
        {
            List<LocalUser> userList = new List<LocalUser>();
            try
            {
                ROOT.CIMV2.Win32.UserAccount[] Users = ROOT.CIMV2.Win32.UserAccount.GetInstances();
                foreach (ROOT.CIMV2.Win32.UserAccount user in Users)
                {
                    // Accounts not flagged as local are skipped, and so are disabled local
                    // accounts.
                    if (user.LocalAccount == true && !user.Disabled)
                    {
                        userList.Add(new LocalUser(user.SID, user.Name, string.Empty, user.FullName, user.Description, string.Empty, string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception:" + ex.Message);
            }
            return userList;
        }

        /// <summary>
        /// Builds the full user list in a fixed order: enumerate users from the SAM users key, read
        /// the builtin alias groups, then pass the same list to the group and avatar matching steps
        /// and return it. The result is null when either read yields nothing or anything throws, so
        /// callers must check for null and not only for an empty list.
        /// </summary>
        public static List<UserInfo> SetUsersInfo()
        {
            try
            {
                // Path.Combine yields "SAM\\SAM\\Domains\\Account\\Users", which is read relative
                // to HKEY_LOCAL_MACHINE.
                List<UserInfo> allUsersInfo = SamHiveUtils.EnumerateUsers(Microsoft.Win32.Registry.LocalMachine,
                    Path.Combine("SAM", "SAM\\Domains\\Account\\Users"));
                if (allUsersInfo == null || allUsersInfo.Count < 1)
                {
                    return null;
                }

                // Groups come from the Builtin Aliases key. Finding no groups discards the whole
                // result, even when users were found.
                List<UserGroup> usersGroup = SamHiveUtils.ExtractGroups(Microsoft.Win32.Registry.LocalMachine,
                    Path.Combine("SAM", "SAM\\Domains\\Builtin\\Aliases"));
                if (usersGroup == null || usersGroup.Count < 1)
                {
                    return null;
                }

                SamHiveUtils.MatchingGroup(allUsersInfo, usersGroup);
                // Avatar pictures are matched from a "pictures" folder inside
                // OSProfilePathInfo.UsmtAppDataFolder. This step runs after group matching, on the
                // same list.
                SamHiveUtils.MatchingAvatar(allUsersInfo, Path.Combine(OSProfilePathInfo.UsmtAppDataFolder, "pictures"));
                return allUsersInfo;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception:" + ex.Message);
                return null;
            }
        }

    }

    /// <summary>
    /// Account record built by GetLocalUsers. The constructor fixes the identity fields, while
    /// LastLogonTime, Avatar and the MSA fields can still be set after construction.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LocalUser
    {
        public string UserID { get; private set; }
        public string Name { get; private set; }
        public string Group { get; private set; }
        public string FullName { get; private set; }
        public string Description { get; private set; }
        public double LastLogonTime { get; set; }
        public string Avatar { get; set; }

        public string MSAEmail { get; set; }
        public string MSAProviderGuid { get; set; }

        public LocalUser(string userID, string name, string group, string fullName, string description, string msaEmail, string msaProviderGuid)
        {
            this.UserID = userID;
            this.Name = name;
            this.Group = group;
            this.FullName = fullName;
            this.Description = description;
            this.MSAEmail = msaEmail;
            this.MSAProviderGuid = msaProviderGuid;
        }
    }

    /// <summary>
    /// Account record produced by SamHiveUtils.EnumerateUsers and returned by SetUsersInfo. Display
    /// and login names are fixed when the object is built. Avatar, groups, login time, ID and MSA
    /// fields can be replaced afterwards.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserInfo
    {
        public string UserDisplayName { get; private set; }
        public string UserLoginName { get; private set; }
        public string UserAvatar { get; set; }
        public List<string> UserGroups { get; set; }
        public string LastLoginTime { get; set; }
        public string UserID { get; set; }
        public string MSAEMail { set; get; }
        public string MSAProviderGUID { set; get; }

        public UserInfo(string userDisplayName, string userLoginName, string userAvatar, List<string> userGroups, string lastLoginTime, string userID, string msaEmail, string msaProviderGUID)
        {
            this.UserDisplayName = userDisplayName;
            this.UserLoginName = userLoginName;
            this.UserAvatar = userAvatar;
            this.UserGroups = userGroups;
            this.LastLoginTime = lastLoginTime;
            this.UserID = userID;
            this.MSAEMail = msaEmail;
            this.MSAProviderGUID = msaProviderGUID;
        }
    }

    /// <summary>
    /// Applies one image from a WIM or split SWM file to a folder through the WimgApi wrapper.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class WimgUtils
    {
        /// <summary>
        /// This method is used to apply the system image after OS copy
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public static bool ApplyImage(string imgPath, string targetPath, WimMessageCallback callback, int imgIndex = 1)
        {
            //This part is for handling 'buffer overrun' error issue here since it is not set the temporary file path
            string tempPath = Path.Combine(Path.GetPathRoot(targetPath), Path.GetRandomFileName());
            // The temp folder sits at the root of the target's drive under a random name; for
            // example, target D:\Apply gives something like D:\x3k2f1ab.q0z. The outer finally
            // deletes it whether the apply succeeds, fails or throws.
            try
            {
                //Sanity check
                if (string.IsNullOrWhiteSpace(imgPath) || string.IsNullOrWhiteSpace(targetPath))
                {
                    // Blank inputs are rejected before any native call. The outer finally still
                    // runs, but the temp folder has not been created yet.
                    LogWrapper.Logger.Error("Image path and target path can not be null.");
                    return false;
                }
                // Opens the image read-only and asks the API to verify it. The handle is released
                // when the using block ends, which is after the inner finally has unregistered the
                // callback.
                using (WimHandle wimFile = WimgApi.CreateFile(imgPath, WimFileAccess.Read, WimCreationDisposition.OpenExisting, WimCreateFileOptions.Verify, WimCompressionType.None))
                {
                    //set temp path
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    // The temporary path is set on the handle before attributes are read or an
                    // image is loaded from it.
                    WimgApi.SetTemporaryPath(wimFile, tempPath);
                    //According to the encountered issue, swm maybe the split part of a whole install.swm image. It should load the other parts of the image to load "install" image successfully.
                    //Get Attribute would return an 'InvalidParameter' exception if the parts are not set.
                    Microsoft.Wim.WimInfo wimInfo = WimgApi.GetAttributes(wimFile);
                    // A split image reports more than one part. The remaining parts must be
                    // attached as references before an image can be loaded from it.
                    if (wimInfo.TotalParts>1)
                    {
                        string parentPath = Directory.GetParent(imgPath).ToString();
                        string fileExt = Path.GetExtension(imgPath);
                        string fileName = Path.GetFileNameWithoutExtension(imgPath);
                        int totalPartsNum = wimInfo.TotalParts;
                        LogWrapper.Logger.Debug($"ApplyImage, total parts of swm file:{totalPartsNum}");
                        //part numbers of a wim file is from 1
                        for (int idx=2;idx<=totalPartsNum;idx++)
                        {
                            // Part names are the base name plus the index plus the extension, in
                            // the same folder. For example, D:\src\install.swm with 3 parts
                            // attaches install2.swm and install3.swm; part 1 is the file already
                            // opened.
                            string setPartFileName = Path.Combine(parentPath, fileName + idx.ToString() + fileExt);
                            LogWrapper.Logger.Debug("ApplyImage, SetReferenceFile:" + setPartFileName);
                            // Append mode adds each part to the reference list, so earlier parts
                            // stay attached.
                            WimgApi.SetReferenceFile(wimFile, setPartFileName,WimSetReferenceMode.Append, WimSetReferenceOptions.None);                         
                        }
                    }
                    //Register callback to get progress of applying
                    if (callback != null)
                    {
                        // The callback is registered before loading, so progress messages during
                        // ApplyImage reach the caller. The inner finally unregisters it on every
                        // path out.
                        WimgApi.RegisterMessageCallback(callback);
                    }
                    try
                    {
                        // imgIndex is 1-based and defaults to the first image. A load or apply
                        // that throws is reported as false by the inner catch.
                        using (WimHandle imgHandle = WimgApi.LoadImage(wimFile, imgIndex))
                        {
                            WimgApi.ApplyImage(imgHandle, targetPath, WimApplyImageOptions.None);
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Errors while loading or applying are logged with their stack trace and
                        // turned into false, so the caller sees only the bool.
                        LogWrapper.Logger.Error("Exception on apply image :" + ex.Message + "\r\n" + ex.StackTrace);
                        return false;
                    }
                    finally
                    {
                        //Unregister callback if callback has been set
                        if (callback != null)
                        {
                            WimgApi.UnregisterMessageCallback(callback);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while opening the file, setting the temp path, reading attributes or
                // attaching parts are caught here.
                LogWrapper.Logger.Error("Exception on initializing apply image :" + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                // The recursive delete also removes anything the API left inside the temp folder.
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
        }

    }

    /// <summary>
    /// Writes a two-line text file holding the OS version and the version string that DismUtils
    /// reads from a given image.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WimVersionUtils
    {
        /// <summary>
        /// collect wim version
        /// </summary>
        /// <param name="versionFile"></param>
        /// <param name="sourcewimfile"></param>
        public void Collectwimversion(string versionFile, string sourcewimfile)
        {
            // Any existing file is deleted and rewritten, so the output holds only the latest pair
            // of lines, for example "The OS version:<os>" followed by "The wim Version:<wim>".
            // Failures are logged and swallowed, and the caller is not told.
            try
            {
                LogWrapper.Logger.Debug("Enter Collectwimversion()");
                //get wim version string
                string wimversion = DismUtils.Instance.GetWimVersionString(sourcewimfile);
                //delete file if it exists
                if (System.IO.File.Exists(versionFile))
                {
                    System.IO.File.Delete(versionFile);
                }
                //create file
                System.IO.FileStream myFileStream = new System.IO.FileStream(versionFile, System.IO.FileMode.OpenOrCreate);
                //create writer
                System.IO.StreamWriter myStreamWriter = new System.IO.StreamWriter(myFileStream);
                //write
                myStreamWriter.WriteLine("The OS version:" + SystemInfo.GetOsVer());
                // Write is used here rather than WriteLine, so the file ends without a trailing
                // line break.
                myStreamWriter.Write("The wim Version:" + wimversion);
                // Flushes before closing. Closing the StreamWriter also closes the FileStream
                // underneath it.
                myStreamWriter.Flush();
                //close file
                myStreamWriter.Close();
                myFileStream.Close();

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Collectwimversion() failed" + ex);
            }
        }

        /// <summary>
        /// collect wim version
        /// </summary>
        /// <param name="versionFile"></param>
        /// <param name="sourcewimfile"></param>
        public void Collectwimversion(string versionFile, string sourcewimfile,string osVersion)
        {
            // Works like the overload above, except that the OS version comes from the caller and
            // not from SystemInfo.GetOsVer. This lets a version gathered elsewhere be recorded
            // next to the image version.
            try
            {
                LogWrapper.Logger.Debug("Enter Collectwimversion()");
                //get wim version string
                string wimversion = DismUtils.Instance.GetWimVersionString(sourcewimfile);
                //delete file if it exists
                if (System.IO.File.Exists(versionFile))
                {
                    System.IO.File.Delete(versionFile);
                }
                //create file
                System.IO.FileStream myFileStream = new System.IO.FileStream(versionFile, System.IO.FileMode.OpenOrCreate);
                //create writer
                System.IO.StreamWriter myStreamWriter = new System.IO.StreamWriter(myFileStream);
                //write
                myStreamWriter.WriteLine("The OS version:" + osVersion);
                myStreamWriter.Write("The wim Version:" + wimversion);
                myStreamWriter.Flush();
                //close file
                myStreamWriter.Close();
                myFileStream.Close();

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Collectwimversion() failed" + ex);
            }
        }
    }

    /// <summary>
    /// 설치된 하드웨어 정보를 갖는 클래스
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DevInfo
    {
        #region Constructor
        /// <summary>
        /// Copies each value as given. GetAllDeviceInfo passes null for any property a device does
        /// not report, and always passes an empty string for the install date.
        /// </summary>
        public DevInfo(string description, string deviceID, string hardwareID, string installDate, string manufacturer, string name, string service, string status, string systemName)
        {
            this.Description = description;
            this.DeviceID = deviceID;
            this.HardwareID = hardwareID;
            this.InstallDate = installDate;
            this.Manufacturer = manufacturer;
            this.Name = name;
            this.Service = service;
            this.Status = status;
            this.SystemName = systemName;
        }
        #endregion

        #region Field
        /// <summary>
        /// Public fields rather than properties. HardwareID holds every hardware ID, each in
        /// brackets and separated by spaces.
        /// </summary>
        public string Description;
        public string DeviceID;
        public string HardwareID;
        public string InstallDate;
        public string Manufacturer;
        public string Name;
        public string Service;
        public string Status;
        public string SystemName;
        #endregion
    }
        
    /// <summary>
    /// 시스템 하드웨어 정보를 얻기 위한 클래스
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HardwareInfo
    {
        #region Field
        /// <summary>
        /// Filled only by the static constructor. It stays null if the BIOS query returns no rows.
        /// </summary>
        private static string BIOSVersion;      // BIOS 버전
        #endregion

        #region Method
        // 생성자 초기화 (1회 실행)
        static HardwareInfo()
        {
            #region Setting BIOSVersion
            // The field has no initializer, so it is null when the static constructor runs. If
            // several BIOS rows come back, the last one wins.
            if (HardwareInfo.BIOSVersion == null)
            {
                using (var BiosSearcher = new ManagementObjectSearcher("Select * from Win32_BIOS"))
                {
                    foreach (ManagementObject ManagementObjectItem in BiosSearcher.Get())
                    {
                        // An exception thrown here, including one from a missing property value,
                        // surfaces as a TypeInitializationException on the first use of any
                        // HardwareInfo member.
                        HardwareInfo.BIOSVersion = ManagementObjectItem.GetPropertyValue("SMBIOSBIOSVersion").ToString();
                    }
                }
            }
            #endregion
        }

        // 설치된 드라이버 정보를 리턴하는 메소드
        public static List<DevInfo> GetAllDeviceInfo()
        {
            // Builds one DevInfo per Plug and Play entity returned by WMI, in query order. Nothing
            // is caught here, so a query failure reaches the caller.
            List<DevInfo> List = new List<DevInfo>();
            // PropValue is reused for every property read. Each read overwrites it, so every null
            // check applies to the value just read.
            object PropValue = null;

            using (var Searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity"))
            {
                // 모든 드라이버에 대한 정보를 가져온다.
                foreach (ManagementObject ManageObject in Searcher.Get())
                {
                    // 각 속성에 대한 값 얻기 시작
                    string Name = null;
                    PropValue = ManageObject.GetPropertyValue("Name");
                    if (PropValue != null) Name = PropValue.ToString();

                    string Status = null;
                    PropValue = ManageObject.GetPropertyValue("Status");
                    if (PropValue != null) Status = PropValue.ToString();

                    string Description = null;
                    PropValue = ManageObject.GetPropertyValue("Description");
                    if (PropValue != null) Description = PropValue.ToString();

                    string DeviceID = null;
                    PropValue = ManageObject.GetPropertyValue("DeviceID");
                    if (PropValue != null) DeviceID = PropValue.ToString();

                    // HardwareID는 배열로 나오니 "[HardwareID] [HardwareID] [HardwareID]"
                    string HardwareID = null;
                    PropValue = ManageObject.GetPropertyValue("HardwareID");
                    if (PropValue != null)
                    {
                        // HardwareID arrives as a string array, and each ID is appended as "[id]
                        // ". For example, two IDs A and B give "[A] [B] " with a trailing space.
                        // An empty array leaves HardwareID null.
                        foreach (var ID in (string[])PropValue)
                        {
                            HardwareID = HardwareID + "[" + ID + "] ";
                        }
                    }

                    string Manufacturer = null;
                    PropValue = ManageObject.GetPropertyValue("Manufacturer");
                    if (PropValue != null) Manufacturer = PropValue.ToString();

                    string Service = null;
                    PropValue = ManageObject.GetPropertyValue("Service");
                    if (PropValue != null) Service = PropValue.ToString();

                    string SystemName = null;
                    PropValue = ManageObject.GetPropertyValue("SystemName");
                    if (PropValue != null) SystemName = PropValue.ToString();

                    // DevInfo 객체에 모든 정보 셋팅
                    DevInfo Item = new DevInfo(Description, DeviceID, HardwareID, "", Manufacturer, Name, Service, Status, SystemName);
                    List.Add(Item);            // 리스트에 추가
                }
            }
            return List;
        }

        // BIOS 버전 정보를 리턴하는 메소드
        public static string GetBIOSVersion()
        {
            // Returns the value cached by the static constructor without a new query, so the value
            // is the one read once per process.
            return BIOSVersion;
        }

        /// <summary>
        /// Version fields read from the registry, all kept as strings; numeric registry values are
        /// stored as their text. Empty is one shared instance with public writable fields, so
        /// changing it would change it for every caller that receives it.
        /// </summary>
        public class SystemVersion
        {
            public string ProductName;
            public string CurrentVersion;
            public string CurrentBuildNumber;
            public string CurrentMajorVersionNumber;
            public string CurrentMinorVersionNumber;
            public string EditionID;
            public string PathName;
            public string SystemRoot;
            public string UBR;

            public static readonly SystemVersion Empty = new SystemVersion { ProductName = "", CurrentVersion = "", CurrentBuildNumber = "", CurrentMajorVersionNumber = "", CurrentMinorVersionNumber = "", EditionID = "", PathName = "", SystemRoot = "" };
        }

        /// <summary>
        /// Collect current OS version.
        /// </summary>
        /// <returns></returns>
        public static SystemVersion GetCurrentOSVersion()
        {
            // Reads the running system's CurrentVersion key. A missing value becomes the text "0",
            // while a missing key gives empty strings for every field, so callers can tell the two
            // cases apart. After logging a fatal entry, any exception is rethrown.
            try
            {
                SystemVersion osVer = new SystemVersion();
                // OpenSubKey without a writable flag opens the key read-only, and it returns null
                // when the key does not exist.
                Microsoft.Win32.RegistryKey registryKey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                if (registryKey2 != null)
                {
                    object val = null;

                    val = registryKey2.GetValue("ProductName");
                    string productName = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("CurrentVersion");
                    string currentVersion = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("CurrentBuildNumber");
                    string currentBuildNumber = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("CurrentMajorVersionNumber");
                    // A numeric registry value becomes its decimal text through ToString; for
                    // example, a DWORD of 10 becomes "10".
                    string currentMajorVersionNumber = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("CurrentMinorVersionNumber");
                    string currentMinorVersionNumber = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("EditionID");
                    string editionID = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("PathName");
                    string pathName = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("SystemRoot");
                    string systemRoot = val != null ? val.ToString() : "0";
                    val = registryKey2.GetValue("UBR");
                    string ubr = val != null ? val.ToString() : "0";

                    osVer.ProductName = productName;
                    osVer.CurrentVersion = currentVersion;
                    osVer.CurrentBuildNumber = currentBuildNumber;
                    osVer.CurrentMajorVersionNumber = currentMajorVersionNumber;
                    osVer.CurrentMinorVersionNumber = currentMinorVersionNumber;
                    osVer.EditionID = editionID;
                    osVer.PathName = pathName;
                    osVer.SystemRoot = systemRoot;
                    osVer.UBR = ubr;
                }
                else
                {
                    osVer.ProductName = "";
                    osVer.CurrentVersion = "";
                    osVer.CurrentBuildNumber = "";
                    osVer.CurrentMajorVersionNumber = "";
                    osVer.CurrentMinorVersionNumber = "";
                    osVer.EditionID = "";
                    osVer.PathName = "";
                    osVer.SystemRoot = "";
                    osVer.UBR = "";
                }
                return osVer;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Fatal("collectSysInfoUnchanged fatal: " + ex.ToString());
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Colllect OS version (During System do OOBE, e.g. cmd 3)
        /// </summary>
        /// <returns></returns>
        public static SystemVersion GetMainOSVersion(string driveLetter = null)
        {
            // Reads version values from an offline SOFTWARE hive rather than from the running
            // registry; for example, drive D:\ gives D:\Windows\System32\Config\SOFTWARE. With no
            // drive letter, the main OS partition from OSUtilities is used. Values are stored as
            // Registry_Utilities returns them.
            SystemVersion osVer = new SystemVersion();
            string osPartition = driveLetter;
            if (driveLetter == null)
            {
                osPartition = OSUtilities.GetMainOSPartitionLetter();
            }
            Registry_Utilities regUtilities = new Registry_Utilities(Path.Combine(osPartition, "Windows\\System32\\Config\\SOFTWARE"));
            // Values are read only when LoadHive returns true; any other result gives empty
            // strings for every field.
            if (regUtilities?.LoadHive() == true)
            {
                string productName = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "ProductName");
                string currentVersion = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion");
                string currentBuildNumber = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "CurrentBuildNumber");
                string currentMajorVersionNumber = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber");
                string currentMinorVersionNumber = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber");
                string editionID = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "EditionID");
                string pathName = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "PathName");
                string systemRoot = regUtilities.GetKeyValue("Microsoft\\Windows NT\\CurrentVersion", "SystemRoot");

                osVer.ProductName = productName;
                osVer.CurrentVersion = currentVersion;
                osVer.CurrentBuildNumber = currentBuildNumber;
                osVer.CurrentMajorVersionNumber = currentMajorVersionNumber;
                osVer.CurrentMinorVersionNumber = currentMinorVersionNumber;
                osVer.EditionID = editionID;
                osVer.PathName = pathName;
                osVer.SystemRoot = systemRoot;
            }
            else
            {
                osVer.ProductName = "";
                osVer.CurrentVersion = "";
                osVer.CurrentBuildNumber = "";
                osVer.CurrentMajorVersionNumber = "";
                osVer.CurrentMinorVersionNumber = "";
                osVer.EditionID = "";
                osVer.PathName = "";
                osVer.SystemRoot = "";
            }

            return osVer;
        }

        /// <summary>
        /// Colllect OS version (During System do OOBE, e.g. cmd 3)
        /// </summary>
        /// <returns></returns>
        public static SystemVersion GetMainOSVersionQuickly(string driveLetter = null)
        {
            // Fetches all eight values with one RegistryHelper call instead of one call per value.
            // A missing or blank entry becomes an empty string, and a null or empty result returns
            // the shared SystemVersion.Empty.
            SystemVersion osVer = new SystemVersion();
            string osPartition = driveLetter;
            if (driveLetter == null)
            {
                osPartition = OSUtilities.GetMainOSPartitionLetter();
            }

            System.Collections.Specialized.StringDictionary keyValueList = RegistryHelper.QueryItemsValuesFromOfflineRegistrySafely(osPartition, "Microsoft\\Windows NT\\CurrentVersion",
                new string[] { "ProductName", "CurrentVersion", "CurrentBuildNumber", "CurrentMajorVersionNumber", "CurrentMinorVersionNumber", "EditionID", "PathName", "SystemRoot" });

            // Reads keyValueList from the enclosing method, so it is only called after the null
            // check below. StringDictionary keys are case-insensitive, so these names need not
            // match the hive's casing.
            string GetValue(string keyName)
            {
                if (keyValueList.ContainsKey(keyName) && !string.IsNullOrWhiteSpace(keyValueList[keyName]))
                {
                    return keyValueList[keyName];
                }
                return string.Empty;
            }

            if (keyValueList != null && keyValueList.Count > 0)
            {
                osVer.ProductName = GetValue("ProductName");
                osVer.CurrentVersion = GetValue("CurrentVersion");
                osVer.CurrentBuildNumber = GetValue("CurrentBuildNumber");
                osVer.CurrentMajorVersionNumber = GetValue("CurrentMajorVersionNumber");
                osVer.CurrentMinorVersionNumber = GetValue("CurrentMinorVersionNumber");
                osVer.EditionID = GetValue("EditionID");
                osVer.PathName = GetValue("PathName");
                osVer.SystemRoot = GetValue("SystemRoot");
            }
            else
            {
                // This is the shared instance, not a fresh one, so callers must not modify it.
                osVer = SystemVersion.Empty;
            }

            return osVer;
        }

        /// <summary>
        /// Get all monitor display resolution(if use two monitors, there are two resolutions)
        /// </summary>
        /// <returns></returns>
        public static List<Rectangle> GetScreenResolution()
        {
            // Returns one rectangle per screen, in Screen.AllScreens order. Bounds includes each
            // screen's position; for example, a second monitor placed to the right of a 1920-wide
            // primary has X = 1920.
            var rect = new List<Rectangle>();
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle screenrect = screen.Bounds;
                rect.Add(screenrect);
            }
            return rect;
        }

        /// <summary>
        /// Registry key under HKLM whose subkey names identify SCSI ports. Those names drive
        /// GetSystemRaidModeValues.
        /// </summary>
        const string RAID_SCSI_CHECK_PATH = @"HARDWARE\DEVICEMAP\Scsi";

        /// <summary>
        /// Method used to get system raid mode
        /// If SubKeyCount value is 0, we can conclude the system is RAID mode
        /// Otherwise, it is AHCI mode.
        /// By now, the default suggested return value is SubKey count of RAID_SCSI_CHECK_PATH
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<int> GetSystemRaidModeValues()
        {
            // Returns one value per SCSI port subkey whose name parses to a number, each taken
            // from CommonNativeAPI.GetRaidMode. An exception appends -1 after any values already
            // collected, and an empty list means no usable ports were found.
            var ret = new List<int>();
            try
            {
                var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RAID_SCSI_CHECK_PATH, false);
                // A missing key yields null, and the ?. makes the comparison false. The loop is
                // then skipped and the empty result is logged as a warning.
                if (regKey?.SubKeyCount > 0)
                {
                    foreach (var subKeyName in regKey.GetSubKeyNames())
                    {
                        if (!string.IsNullOrEmpty(subKeyName))
                        {
                            // A subkey named "Scsi Port 2" becomes "2", which parses to port 2.
                            // Names in any other form fail TryParse and are skipped; the replace
                            // is case-sensitive.
                            var port_x = subKeyName.Trim().Replace("Scsi Port ", string.Empty);
                            var rgv = -1;
                            if (int.TryParse(port_x, out rgv))
                            {
                                // The initial -1 is overwritten by TryParse, and only successfully
                                // parsed port numbers reach this call.
                                ret.Add(NativeWrapper.CommonNativeAPI.GetRaidMode(rgv));
                            }
                        }
                    }
                }
                if (ret.Count > 0)
                {
                    LogWrapper.Logger.Info($"Get system raid mode values: {string.Join(", ", ret)}");
                }
                else
                {
                    LogWrapper.Logger.Warn("Cannot get any system raid mode Values");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Get exception {ex.Message} in HardwareInfo.GetSystemRaidMode() method. The detail is {ex}.");
                ret.Add(-1);
            }

            return ret;
        }

        #endregion
    }
}
