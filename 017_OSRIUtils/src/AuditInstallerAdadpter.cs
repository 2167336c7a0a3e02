using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using utilities;

namespace OSRIUtils
{
    #region XML Entity

    [XmlRoot(ElementName = "wap-provisioningdoc")]
    public class Wapprovisioningdoc
    {

        [XmlElement(ElementName = "characteristic")]
        public Characteristic Characteristic { get; set; }

        [XmlIgnore]
        public string ProvxmlFullName { get; set; }
    }

    [XmlRoot(ElementName = "characteristic")]
    public class SubCharacteristic
    {

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlElement(ElementName = "parm")]
        public List<Parm> Parm { get; set; }
    }

    [XmlRoot(ElementName = "characteristic")]
    public class Characteristic
    {

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlElement(ElementName = "characteristic")]
        public SubCharacteristic SubCharacteristic { get; set; }
    }

    [XmlRoot(ElementName = "parm")]
    public class Parm
    {

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }
    #endregion XML Entity

    public class AppxProvxmlParameter
    {
        public readonly string ProductID_Parm = "ProductID";
        public readonly string AppXPath_Parm = "AppXPath";
        public readonly string LicensePath_Parm = "LicensePath";
        public readonly string DependencyPackages_Parm = "DependencyPackages";
        public readonly string InstanceID_Parm = "InstanceID";
        public readonly string OfferID_Parm = "OfferID";
        public readonly string PayloadID_Parm = "PayloadID";
        public readonly string UninstallDisabled_Parm = "UninstallDisabled";
        public readonly string FullyPreInstall_Parm = "FullyPreInstall";
        public readonly string ForceUpdate_Parm = "ForceUpdate";
        public readonly string DependencyPackageSparator = ";";
        public readonly string ProvxmlFileSuffix = ".provxml";
        public readonly string AppxFileSuffix = ".appx";
        public readonly string AUMIDsFileName = "AUMIDs.txt";
        public readonly string UnknownPreInstalldApp = "Unknown PreInstalled Appx App";
    }

    public class DISMAppxParameter
    {
        public readonly string InstallSyntaxHead = "Dism /Online /Add-ProvisionedAppxPackage";
        public readonly string InstallSyntaxTail = " /Region:\"all\"";
        public readonly string PackagePathCmd = " /PackagePath:";
        public readonly string LicensePathCmd = " /LicensePath:";
        public readonly string SkipLicenseCmd = " /SkipLicense";
        public readonly string DependencyPackagePath = " /DependencyPackagePath:";
        public readonly string BatchInstall_Suffix = ".bat";
    }

    public class AuditInstallerAdadpter
    {
        private const string AUDIT_STATUS_JSON_PATH = "torritix\\audit";
        private const string AUDIT_STATUS_JSON_NAME = "status.json";
        private const string FM_MUTEXT_TEXT_NAME = @"Global\{DMBFMMu-35C3408D-717A-4BFF-9BC6-FF5DDB803716-sU%$@*G11}";
        private const int TIMEOUT_FM_INIT_MS = 500;
        private static string s_statusDataPath;

        public bool UpdateInstallationStatus(int argCurrentInnerIndex, bool argInstallationSucceed, string cmdName, 
            out string errorMessage)
        {
            errorMessage = string.Empty;
            Mutex FM_mutext = null;
            try
            {
                FM_mutext = new Mutex(false, FM_MUTEXT_TEXT_NAME);
            }
            catch (AbandonedMutexException abandonMutextEx)
            {

            }
            try
            {
                if (FM_mutext != null)
                {
                    if (FM_mutext.WaitOne(TIMEOUT_FM_INIT_MS))
                    {
                        InitializeStatusDataPath();
                        AuditInstallerStatusDatum objStatusData = new AuditInstallerStatusDatum();
                        bool isUpdateSucceed = false;
                        if (GetStatusData(ref objStatusData, out errorMessage))
                        {
                            var installationResults = objStatusData.InstallationResults;
                            var installerIndex = objStatusData.CurrentInstallerIndex;

                            if (installationResults?.Count > installerIndex)
                            {
                                bool isKioskMode = true;
                                foreach (var installationResult in installationResults[installerIndex].Results)
                                {
                                    if (installationResult.InnerIndex >= 0)
                                    {
                                        if(installationResult.InnerIndex == argCurrentInnerIndex)
                                        {
                                            installationResult.Result = argInstallationSucceed;
                                        }
                                    }
                                    else
                                    {
                                        if (StringComparer.InvariantCultureIgnoreCase.Compare(cmdName, installationResult.Name) == 0)
                                        {
                                            installationResult.Result = argInstallationSucceed;
                                        }
                                    }
                                    if (!installationResult.Result.HasValue)
                                    {
                                        isKioskMode = false;
                                    }
                                }

                                if (isKioskMode)
                                {
                                    objStatusData.CurrentInstallerIndex = installerIndex + 1;
                                }
                                else
                                {
                                    objStatusData.CurrentInstallerIndex = installerIndex;
                                }

                                objStatusData.InstallationResults = installationResults;
                                isUpdateSucceed = SaveStatusData(objStatusData, out errorMessage);
                                return isUpdateSucceed;
                            }
                        }
                        return isUpdateSucceed;
                    }
                    else
                    {
                        errorMessage = "System was unable to update status file.";

                        return false;
                    }
                }
                else
                {
                    errorMessage = "System was unable to update status file.";
                    return false;
                }
            }
            catch
            {
                errorMessage = "System was unable to update status file.";
                return false;
            }
            finally
            {
                try
                {
                    FM_mutext?.ReleaseMutex();
                    FM_mutext?.Dispose();
                }
                catch (ApplicationException ae)
                {
                    errorMessage = "System was unable to update status file.";
                }
                catch(ObjectDisposedException ode)
                {
                    errorMessage = "System was unable to update status file.";
                }
            }
        }

        public static bool InitializeStatusData(List<InstallationResult> installationResults)
        {
            try
            {
                InitializeStatusDataPath();

                var strPastDirectory = Path.GetDirectoryName(s_statusDataPath);

                if (!Directory.Exists(strPastDirectory))
                {
                    Directory.CreateDirectory(strPastDirectory);
                }

                if (System.IO.File.Exists(s_statusDataPath))
                {
                    System.IO.File.Delete(s_statusDataPath);
                }

                AuditInstallerStatusDatum objStatusData = new AuditInstallerStatusDatum();
                objStatusData.CurrentInstallerIndex = 0;
                objStatusData.InstallationResults = installationResults;
                string errorMessage = string.Empty;
                return SaveStatusData(objStatusData, out errorMessage);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"System was unable to create status file: {ex.ToString()}");
                return false;
            }
        }

        public static AuditInstllationStatus GetCurrentStatus(out AuditInstallerStatusDatum objStatusData, out string errorMessage)
        {
            objStatusData = new AuditInstallerStatusDatum();
            errorMessage = string.Empty;
            Mutex FM_mutext = null;
            try
            {
                FM_mutext = new Mutex(false, FM_MUTEXT_TEXT_NAME);
            }
            catch (AbandonedMutexException abandonMutextEx)
            {

            }
            try
            {
                if (FM_mutext != null)
                {
                    if (FM_mutext.WaitOne(TIMEOUT_FM_INIT_MS))
                    {
                        InitializeStatusDataPath();
                        AuditInstllationStatus auditStatus = AuditInstllationStatus.Failed;
                        if (!System.IO.File.Exists(s_statusDataPath))
                            auditStatus = AuditInstllationStatus.Unstarted;
                        else if (GetStatusData(ref objStatusData, out errorMessage))
                        {
                            auditStatus = AuditInstllationStatus.Succeed;
                        }
                        else
                        {
                            auditStatus = AuditInstllationStatus.Failed;
                        }
                        return auditStatus;
                    }
                    else
                    {
                        errorMessage = "System was unable to access status file.";
                        return AuditInstllationStatus.Failed;
                    }
                }
                else
                {
                    errorMessage = "System was unable to access status file.";
                    return AuditInstllationStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "System was unable to access status file.";
                return AuditInstllationStatus.Failed;
            }
            finally
            {
                try
                {
                    FM_mutext?.ReleaseMutex();
                    FM_mutext?.Dispose();
                }
                catch (ApplicationException ae)
                {
                    errorMessage = "System was unable to access status file.";
                }
                catch (ObjectDisposedException ode)
                {
                    errorMessage = "System was unable to access status file.";
                }
            }
        }

        public static void RemoveStatusData()
        {
            try
            {
                using (Mutex fmMutext = new Mutex(false, FM_MUTEXT_TEXT_NAME))
                {
                    try
                    {
                        if(fmMutext != null)
                        {
                            if (fmMutext.WaitOne(TIMEOUT_FM_INIT_MS))
                            {
                                InitializeStatusDataPath();
                                if (!FileUtils.DeleteFileQuietly(s_statusDataPath))
                                {
                                    LogWrapper.Logger.Error($"System was unable to delete audit status file at {s_statusDataPath}.");
                                }
                            }
                            else
                            {
                                LogWrapper.Logger.Error($"System was unable to delete audit status file at {s_statusDataPath}.");
                            }
                        }
                        else
                        {
                            LogWrapper.Logger.Error($"System was unable to delete audit status file at {s_statusDataPath}.");
                        }
                    }
                    catch(Exception e)
                    {
                        LogWrapper.Logger.Error($"System was unable to delete audit status file at {s_statusDataPath}.");
                    }
                    finally
                    {
                        fmMutext?.ReleaseMutex();
                    }
                }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error($"RemoveStatusData Exception: {ex}");
            }
        }

        private static void InitializeStatusDataPath()
        {
            if (string.IsNullOrEmpty(s_statusDataPath))
            {
                DirectoryInfo sysDir = new DirectoryInfo(Environment.SystemDirectory);
                s_statusDataPath = Path.Combine(sysDir.Root.Name, AUDIT_STATUS_JSON_PATH);
                s_statusDataPath = Path.Combine(s_statusDataPath, AUDIT_STATUS_JSON_NAME);
            }
        }

        private static bool GetStatusData(ref AuditInstallerStatusDatum argStatusData, out string errorMessage)
        {
            if (!System.IO.File.Exists(s_statusDataPath))
            {
                errorMessage = "Installation has not been started yet.";
                return false;
            }

            StreamReader sReader = new StreamReader(s_statusDataPath, System.Text.Encoding.Default);
            string fileContent = string.Empty;
            errorMessage = string.Empty;
            bool isReadSucceed = false;
            try
            {
                fileContent = sReader.ReadToEnd();
                isReadSucceed = true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Error occured when read audit installer status data. Error: {ex.Message}";
            }
            finally
            {
                sReader.Close();
            }

            if (isReadSucceed)
            {
                if (string.IsNullOrEmpty(fileContent))
                {
                    LogWrapper.Logger.Error("Audit installer status data is null or empty");
                }
                else
                {
                    bool hasError;
                    argStatusData = DeserializeData<AuditInstallerStatusDatum>(fileContent, out hasError);
                    if (argStatusData == null || hasError)
                    {
                        isReadSucceed = false;
                        errorMessage = "Error occured when reading audit installer status data";
                    }
                }
            }
            return isReadSucceed;
        }
        private static T DeserializeData<T>(string unFormattedJson, out bool hasError)
        {
            hasError = false;
            try
            {
                return JsonConvert.DeserializeObject<T>(unFormattedJson, new JsonSerializerSettings { ContractResolver= new Newtonsoft.Json.Serialization.DefaultContractResolver()});
            }
            catch(Exception ex)
            {
                hasError = true;
            }
            return default(T);
        }

        private static string SerializeData<T>(T objData, out bool hasError)
        {
            string formattedString = null;
            hasError = false;
            try
            {
                formattedString = JsonConvert.SerializeObject(objData, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() });
            }
            catch(Exception ex)
            {
                hasError = true;
            }
            return formattedString;
        }

        private static bool SaveStatusData(AuditInstallerStatusDatum argStatusData, out string errorMessage)
        {
            errorMessage = string.Empty;
            bool isSaveSucceed = false;
            string jsonData = string.Empty;
            try
            {
                bool hasError ;
                jsonData = SerializeData<AuditInstallerStatusDatum>(argStatusData, out hasError);
                if (hasError)
                {
                    errorMessage = "Error occured when write audit installer status Json serializer.";
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Error occured when write audit installer status Json serializer. Error: {ex.Message}";
            }
            
            using (StreamWriter sWriter = new StreamWriter(s_statusDataPath, false, System.Text.Encoding.Default))
            {
                try
                {
                    sWriter.Write(jsonData);
                    isSaveSucceed = true;
                }
                catch (Exception ex)
                {
                    errorMessage = $"Error occured when write audit installer status data. Error: {ex.Message}";
                }
                finally
                {
                    sWriter.Close();
                }
            }
            return isSaveSucceed;
        }

    }

    [DataContract]
    public class AuditInstallerStatusDatum
    {
        [DataMember]
        public int CurrentInstallerIndex { get; set; }
        [DataMember]
        public List<InstallationResult> InstallationResults { get; set; }
    }

    [DataContract]
    public class InstallationInfo
    {
        public InstallationInfo(string name, int innerIndex = -1, bool? result = null)
        {
            this.Name = name;
            this.Result = result;
            this.InnerIndex = innerIndex;
        }

        [DataMember]
        public int InnerIndex { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool? Result { get; set; }
    }

    [DataContract]
    public class InstallationResult
    {
        public InstallationResult(int index, List<InstallationInfo> results)
        {
            Index = index;
            Results = results;
        }
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public List<InstallationInfo> Results { get; set; }
    }

    public class AuditUtils
    {
        private const string UNATTEND_FILE_NAME = "unattend.xml";
        private const string UNATTEND_SRC_PATH = "osri\\config";
        private const string UNATTEND_DST_PATH = "Windows\\panther";
        private const string APPS_PATH = "torritix\\apps";
        private const string AUDIT_UTIL_APP_SRC_PATH = "osri\\audit\\audit_util.zip";
        private const string AUDIT_APP_DST_PATH = "torritix\\audit";
        private const string USMT_TOOL_SRC_PATH = "osri\\audit\\usmt_tool.zip";
        private const string INSTALLERS_SRC_PATH = "osri\\mainos\\installers.zip";
        public const string AUDIT_WALLPAPER_TOOL_DST_PATH = "torritix\\usmt\\SetWallpaper.exe";
        const string RegDelayedDesktopSwitchTimeoutPath = @"Microsoft\Windows\CurrentVersion\Policies\System";
        const string RegOfflineLocalMachinePath = @"Windows\System32\config\SOFTWARE";
        private const string CATALOG_PROGRAMDATA_DIR = "programdata\\torritix\\saremediation\\usmt\\catalog";
        private const int delayedDesktopSwitchTimeoutValue = 15;
        public static bool SetupAuditMode(string osPar, string downloadRootPath, string catalogFile = null,
            string lang = null, Action<double> progressUpdate = null)
        {
            string ErrorMessage = string.Empty;
            bool isSetupSucceed = false;
            try
            {
                if (string.IsNullOrWhiteSpace(osPar) || string.IsNullOrWhiteSpace(downloadRootPath))
                {
                    ErrorMessage = "SetupAuditMode error: OS partition letter or download drive letter can not null.";

                }
                else
                {
                    UpadateDelayedDesktopSwitchTimeoutRegKey(osPar);
                    string unattendSrcFile = Path.Combine(downloadRootPath, UNATTEND_SRC_PATH, UNATTEND_FILE_NAME);
                    if (!File.Exists(unattendSrcFile))
                    {
                        ErrorMessage = $"Can not find unattend file in Download Drive:{unattendSrcFile}";
                    }
                    else
                    {
                        //Extract Audit Util from external to MainOS
                        string auditUtilSrcPath = Path.Combine(Utils.ApplicationCurrentFolder, AUDIT_UTIL_APP_SRC_PATH);
                        string auditAppDestPath = Path.Combine(osPar, AUDIT_APP_DST_PATH);
                        bool isSucceed = ExtractFromExtenalToMainOS(auditUtilSrcPath, auditAppDestPath);
                        progressUpdate?.Invoke(20);
                        //Extract USMT Tool from external to MainOS
                        if (USMTUtils.DataMigration.Instance.IsUSMT)
                        {
                            string USMTToolSrcPath = Path.Combine(Utils.ApplicationCurrentFolder, USMT_TOOL_SRC_PATH);
                            string USMTToolDestPath = Path.Combine(osPar, "torritix\\usmt_tool");
                            ExtractFromExtenalToMainOS(USMTToolSrcPath, USMTToolDestPath);
                            progressUpdate?.Invoke(30);

                            //Copy Printer Drivers to MainOS
                            string printerDriverSourcePath = DorviNor.SOSContents.PrinterDriverPathForUsmt;
                            string printerDriverDestPath = Path.Combine(osPar, DorviNor.MainOSContents.PrinterDriverRestorePath.Substring(3));
                            if (USMTUtils.DataMigration.Instance.TransferPrinterDrivertoTempPathComplete)
                            {
                                FileUtils.CopyFile(printerDriverSourcePath, printerDriverDestPath, true, true);
                            }

                            progressUpdate?.Invoke(40);
                            //Copy avatar profile file
                            if (USMTUtils.DataMigration.Instance.IncludeAvatar)
                            {
                                string oobeProfileSrcPath = Path.Combine(USMTUtils.DataMigration.Instance.MigrationStorePath, "oobeprofile.data");
                                string oobeProfileDestPath = Path.Combine(auditAppDestPath, "oobeprofile.data");
                                FileUtils.CopyFileQuietly(oobeProfileSrcPath, oobeProfileDestPath);
                                FileUtils.DeleteFileQuietly(oobeProfileSrcPath);
                            }

                            progressUpdate?.Invoke(45);

                            //Copy privacy setting profile files
                            if (USMTUtils.DataMigration.Instance.IncludePrivacySettings)
                            {
                                string privacySettingProfileSrcPath = Path.Combine(USMTUtils.DataMigration.Instance.MigrationStorePath, "privacysettingprofile.data");
                                string privacySettingProfileDestPath = Path.Combine(auditAppDestPath, "privacysettingprofile.data");
                                FileUtils.CopyFileQuietly(privacySettingProfileSrcPath, privacySettingProfileDestPath);
                                FileUtils.DeleteFileQuietly(privacySettingProfileSrcPath);
                            }

                            progressUpdate?.Invoke(50);
                        }

                        //Extract Installers from external to MainOS
                        string installersSrcPath = Path.Combine(Utils.ApplicationCurrentFolder, INSTALLERS_SRC_PATH);
                        string installersDestPath = Path.Combine(osPar, APPS_PATH);

                        ExtractFromExtenalToMainOS(installersSrcPath, installersDestPath);

                        progressUpdate?.Invoke(60);

                        //Copy unattend file to MainOS
                        string unattendDestPath = Path.Combine(osPar, UNATTEND_DST_PATH);
                        if (!Directory.Exists(unattendDestPath))
                        {
                            Directory.CreateDirectory(unattendDestPath);
                        }
                        string unattendDestFile = Path.Combine(unattendDestPath, UNATTEND_FILE_NAME);

                        if (isSucceed)
                        {
                            string strInstallerAppDir = Path.Combine(downloadRootPath, "osri\\apps");
                            

                            if (catalogFile == null)
                            {
                                string catalogFilePath = Path.Combine(osPar, CATALOG_PROGRAMDATA_DIR);
                                if (Directory.Exists(catalogFilePath))
                                {
                                    string[] catalogs = Directory.GetFiles(catalogFilePath, "*.clg", SearchOption.TopDirectoryOnly);
                                    if (catalogs != null && catalogs.Length != 0)
                                        catalogFile = catalogs[0];
                                }
                            }
                            isSetupSucceed = GenerateUnattendFile(osPar, downloadRootPath, strInstallerAppDir, lang, unattendSrcFile, unattendDestFile, catalogFile, out ErrorMessage);
                        }

                        progressUpdate?.Invoke(90);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "CloudOSRIWrapper.SetupAuditMode ocurr exception: " + "\r\n" + ex.Message + "\r\n" + ex.StackTrace;
            }
            if (!isSetupSucceed)
            {
                LogWrapper.Logger.Error(ErrorMessage);
            }

            progressUpdate?.Invoke(100);

            return isSetupSucceed;
        }

        /// <summary>
        /// Extract archive file from external to MainOS
        /// </summary>
        /// <param name="strSourcePath"></param>
        /// <param name="strDestPath"></param>
        /// <returns></returns>
        private static bool ExtractFromExtenalToMainOS(string strSourcePath, string strDestPath)
        {
            if (!File.Exists(strSourcePath))
            {
                LogWrapper.Logger.Error("strAuditUtilSourcePath error: strAuditUtilSourcePath (" + strSourcePath + ") not exist.");
                return false;
            }

            try
            {
                if (!Directory.Exists(strDestPath))
                {
                    Directory.CreateDirectory(strDestPath);
                }
                ZipCompress ZipCompress = new ZipCompress();
                ZipCompress.ExtractZipFile(strSourcePath, strDestPath, true);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Failed to extract from " + strSourcePath + "  to " + strDestPath +": " + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            return true;

        }

        private static void UpdateUnattendWithKioskAppPath(string kioskAppPath)
        {
        }

        /// <summary>
        /// Generate Unattend.xml
        /// </summary>
        /// <param name="osPar"></param>
        /// <param name="downloadRootPath"></param>
        /// <param name="strInstallerAppDir"></param>
        /// <param name="language"></param>
        /// <param name="destUnattendFile"></param>
        /// <returns></returns>
        public static bool GenerateUnattendFile(string osPar, string downloadRootPath, string strInstallerAppDir, string language, string srcUnattendFile, string destUnattendFile, 
            string catalogFile, out string ErrorMessage)
        {
            ErrorMessage = string.Empty;
            LogWrapper.Logger.Info("GenerateUnattendFile start");
            try
            {
                UnattendUtils.UnattendElement unattendEle = new UnattendUtils.UnattendElement();
                unattendEle.TemplateUnattendFile = srcUnattendFile;
                unattendEle.ImageCatalogFile = catalogFile;
                OSRIAppInstallationWrapper app = new OSRIAppInstallationWrapper();
                app.PrepareUnattendElementData(unattendEle, strInstallerAppDir, osPar, destUnattendFile, language, out ErrorMessage);

                UnattendUtils.UnattendApi unattendApi = new UnattendUtils.UnattendApi();
                return unattendApi.CreateAnswerFile(unattendEle, destUnattendFile, ref ErrorMessage);

            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("GenerateUnattendFile error"  + ex);
                return false;
            }
           
        }
        private static void UpadateDelayedDesktopSwitchTimeoutRegKey(string MainOS)
        {
            try
            {
                string offlineHivePath = System.IO.Path.Combine(MainOS, RegOfflineLocalMachinePath);
                if (RegistryHelper.LoadOfflineHive(offlineHivePath))
                {
                    RegistryKey regkey = Registry.Users.OpenSubKey(System.IO.Path.Combine("OfflineTempHiveRoot", RegDelayedDesktopSwitchTimeoutPath), true);
                    try
                    {
                        if (regkey.GetValue("DelayedDesktopSwitchTimeout") != null)
                        {
                            regkey.SetValue("DelayedDesktopSwitchTimeout", delayedDesktopSwitchTimeoutValue, RegistryValueKind.DWord);
                            LogWrapper.Logger.Info($"Updated RegKeyValue Successfully for DelayedDesktopSwitchTimeout to {regkey.GetValue("DelayedDesktopSwitchTimeout")}");
                        }
                        else
                        {
                            LogWrapper.Logger.Info($"Cannot find the value DelayedDesktopSwitchTimeout in {regkey.Name}");
                        }
                    }
                    catch (Exception e2)
                    {
                        LogWrapper.Logger.Error("Failed to update DelayedDesktopSwitchTimeout registry key due to error: " + e2);
                    }
                    finally
                    {
                        if (regkey != null) regkey.Close();
                        RegistryHelper.UnLoadOfflineHive();
                    }
                }
            }
            catch (Exception e1)
            {
                LogWrapper.Logger.Error("Exception while update DelayedDesktopSwitchTimeout registry key due to error: " + e1);
            }
        }
    }
}
