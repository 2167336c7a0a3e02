using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Dism;
using Microsoft.Wim;
using utilities;
using SoltaDor;
using DorviNor;
using EraseWrapper;
using EraseWrapperUtils;
using System.Text.RegularExpressions;
using DdmErase.Exceptions;
using System.Linq;
using SOSCore;
using DdmErase.DTO;
using Microsoft.ComponentStudio.ComponentPlatformInterface;
using USMT = USMTUtils;

namespace OSRIUtils
{
    public class CloudOSRIWrapper
    {
        private const string SOS_GUID = "{09c405cc-9ec4-11e5-9b46-5ce0c5654d7a}";
        private bool m_isReady;
        private CloudOSRIPar m_par;
        public delegate void ProgressWithDescriptionCallback(CloudOSRIMsgTag msgTag, int value);
        private ProgressWithDescriptionCallback m_callback = null;
        private string m_sysCultureName = string.Empty;
        public volatile bool IsInplaceBackup = false;
        public readonly string SYSTEM_IMAGE_FILE_NAME = "system_image.png";
        public readonly string OSRI_PATH = @"OSRI\";
        public readonly string POST_OSRI_PATH = @"POSTOSRI\";
        public readonly string LABEL_OS = "OS";
        public readonly string LABEL_WRE = "WINRETOOLS";
        public readonly string FS_NTFS = "NTFS";
        private string m_productKeyBase64 = null;

        public void SetOSImagePath(Tuple<string, int> imageInfo)
        {
            if (null != imageInfo)
            {
                m_par.csImageFile = imageInfo.Item1;
                m_par.csImageIndex = imageInfo.Item2;
            }
        }

        public string SystemCultureName
        {
            get { return m_sysCultureName; }
            set
            {
                LogWrapper.Logger.Debug("CultureName: " + value);
                m_sysCultureName = value;

                if (USMT.DataMigration.Instance.IsUSMT)
                {
                    string supportCultName = GetImageSupportLanguage(value);

                    //Set default language when set to user-default language in USMT case
                    if (string.IsNullOrWhiteSpace(supportCultName))
                    {
                        m_sysCultureName = LanguageInfo.enUS;
                    }
                    else
                    {
                        m_sysCultureName = supportCultName;
                    }
                }
                LogWrapper.Logger.Debug("SetSystemCultureName: " + m_sysCultureName);
            }
        }

        public void SetSystemCultureName(string cultureName)
        {
            m_sysCultureName = cultureName;
        }

        public string ProductKeyBase64
        {
            get { return m_productKeyBase64; }
            set { m_productKeyBase64 = value; }
        }

        private static volatile CloudOSRIWrapper instance;
        private static object syncObj = new object();

        /// <summary>
        /// Get the single instance 
        /// </summary>
        public static CloudOSRIWrapper Instance
        {
            get
            {
                if (null == instance)
                {
                    lock (syncObj)
                    {
                        if (null == instance)
                        {
                            instance = new CloudOSRIWrapper();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// delegate to update progress percentage
        /// </summary>
        public Action<CloudOSRIProgressArgument> CloudRestoreUpdateProgressCallback { get; set; }

        /// <summary>
        /// delegate to update erase remaining time
        /// </summary>
        public Action<double> CloudRestoreEraseRemainTimeCallback { get; set; }

        /// <summary>
        /// Initialization check.
        /// This function should be called before other fucntions (with Pre prefix) of restoreing process.
        /// </summary>
        public void PreCloudOSRI()
        {
            m_isReady = false;

            m_productKeyBase64 = string.Empty;
            m_par.csImageIndex = 1;

            m_isReady = true;
        }

        private string ExtractProductKeyFromBase64()
        {
            string productKeyWithDash = string.Empty;
            if (!string.IsNullOrEmpty(m_productKeyBase64))
            {
                try
                {
                    byte[] productKey = Convert.FromBase64String(m_productKeyBase64);
                    productKeyWithDash = Encoding.UTF8.GetString(productKey);
                }
                catch (Exception)
                {
                    LogWrapper.Logger.Error("Fail to Extract Product Key from Base64 Encode");
                }
            }

            return productKeyWithDash;
        }

        public bool CheckUSBStick(ProgressWithDescriptionCallback callback, ref CloudOSRIMsgTag errMsgTag)
        {
            m_callback = callback;

            try
            {
                int PartitionNumber = -1;
                OSRIPartitionWrapper PartWrapper = new OSRIPartitionWrapper();
                string SystemDrive = string.Empty;
                SystemDrive = PartitionInfoMng.GetSourceDrive();
                LogWrapper.Logger.Info("strUsbDriveLetter:" + SystemDrive);

                m_par.csUSBDrive = PartWrapper.GetNTFSVolumeLetterInUSB(SystemDrive, out PartitionNumber);
                m_callback?.Invoke(CloudOSRIMsgTag.CheckUSBStick, 20);
                if (string.IsNullOrEmpty(m_par.csUSBDrive) && PartitionNumber >= 0)
                {
                    LogWrapper.Logger.Info("No NTFS partition, try to create a NTFS partition");
                    UInt64 SizeRemaining = 0;
                    Microsoft.WMI.Storage.MSFT_DISK hostDiskInfo = PartWrapper.getUnallocatedSize(PartitionNumber, out SizeRemaining);
                    if (SizeRemaining > 0)
                    {
                        m_callback?.Invoke(CloudOSRIMsgTag.CheckUSBStick, 50);
                        if (OSRIConstants.RESULT_SUCCESS != PartWrapper.CreateNTFSPartiton(hostDiskInfo))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        m_callback?.Invoke(CloudOSRIMsgTag.CheckUSBStick, 50);
                        if (OSRIConstants.RESULT_SUCCESS != PartWrapper.ShrinkAndCreatePartition(SystemDrive, hostDiskInfo))
                        {
                            return false;
                        }
                    }
                }
                m_callback?.Invoke(CloudOSRIMsgTag.CheckUSBStick, 100);

                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("CheckUSBStick error: " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Cloud OSRI using the image on the USB stick.
        /// Invoker should invoke PreCloudOSRI first for preparation.
        /// </summary>
        /// <param name="errMsgTag">if this fucntion fails, the error message will be passed to invoker.</param>
        /// <returns>whether the operation succeeds.</returns>
        public bool CloudOSRI(ref CloudOSRIMsgTag errMsgTag)
        {
            LogWrapper.Logger.Info("CloudOSRI function Start.");
            if (!m_isReady)
            {
                LogWrapper.Logger.Error("Cloud OSRI RestoreImage: preparation check is not done by PreCheck.");
                errMsgTag = CloudOSRIMsgTag.PreImageRestoreFailed;
                return false;
            }
            Utils.BackupEspBios();
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_BACKUP_ESP_BIOS, 100d);

            string csOsPartition = string.Empty;
            string csEspPartition = string.Empty;
            string csDsPartition = string.Empty;
            bool dsAvailable = false;
            bool wimsAvailable = false;

            try
            {
                OSRIPartitionWrapper par = new OSRIPartitionWrapper();
                par.OnRecreating += new OSRIPartitioningEventHandler(ObjOSRIPartitionWrapper_OnRecreating);
                csOsPartition = par[PartitionType.OS];

                csEspPartition = par[PartitionType.ESP];

                dsAvailable = OSRIPartitionWrapper.HasPartition(PartitionType.TorritixSupport);
                wimsAvailable = OSRIPartitionWrapper.HasPartition(PartitionType.Image);

                if (dsAvailable)
                {
                    csDsPartition = par[PartitionType.TorritixSupport];
                }
            }
            catch (Exception ex)
            {
                errMsgTag = CloudOSRIMsgTag.PartitionRecreatingError;
                LogWrapper.Logger.Error("Partition recreation failed. Error: " + ex.Message);
                return false;
            }

            if (string.IsNullOrWhiteSpace(csOsPartition))
            {
                return false;
            }

            int PartitionNumber = -1;
            OSRIPartitionWrapper PartWrapper = new OSRIPartitionWrapper();
            string SystemDrive = string.Empty;
            SystemDrive = PartitionInfoMng.GetSourceDrive();
            m_par.csUSBDrive = PartWrapper.GetNTFSVolumeLetterInUSB(SystemDrive, out PartitionNumber);
            m_par.csUSBBootDrive = SystemDrive;

            if (string.IsNullOrEmpty(m_par.csImageFile))
            {
                m_par.csImageFile = GetOSImage();
            }
            else
            {
                if (!File.Exists(m_par.csImageFile))
                {
                    m_par.csImageFile = GetOSImage();
                }
            }

            m_par.csOsPartition = csOsPartition;
            m_par.csEspPartition = csEspPartition;
            m_par.csDsPartition = csDsPartition;

            if (ApplyOSImage())
            {
                InjetDrivers(m_par.csOsPartition, m_par.csUSBDrive);

                // write in the Product key
                string strProductKey = ExtractProductKeyFromBase64();
                if (!string.IsNullOrEmpty(strProductKey))
                {
                    if (DismUtils.Instance.ApplyProductKey(m_par.csOsPartition, strProductKey))
                    {
                        LogWrapper.Logger.Info("Apply Product Key successfully!");
                    }
                    else
                    {
                        LogWrapper.Logger.Error("Apply Product Key failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There's no Product Key available.");
                }

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.CREATE_SOS_GEN_BCD, 10);
                bool genBcdResult = Singleton<BCDGenerator>.Instance.GenerateBCD(m_par.csOsPartition, m_par.csEspPartition);
                LogWrapper.Logger.Info(string.Format("GenerateBCD: osDrive{0} ESPDrive{1} result={2}", m_par.csOsPartition, m_par.csEspPartition, genBcdResult));

                if (genBcdResult == false)
                {
                    LogWrapper.Logger.Error("Generate BCD failed!");
                    return false;
                }
                else
                {
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_GEN_BCD, 100);
                }



                genBcdResult = SetupSOSBCD(m_par.csEspPartition, m_par.csUSBBootDrive, m_par.csOsPartition);
                if (genBcdResult == false)
                {
                    LogWrapper.Logger.Error("Copy SOS bootLoader failed!");
                    return false;
                }

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 10);
                string sosBcdGuid = string.Empty;
                string sosEntryPath = System.IO.Path.Combine(m_par.csEspPartition, @"EFI\Torritix\SOS\BCD");
                genBcdResult = Singleton<BCDGenerator>.Instance.CreateSOSEntry(SOS_GUID,
                    sosEntryPath, m_par.csOsPartition, m_par.csEspPartition, out sosBcdGuid);
                LogWrapper.Logger.Info(string.Format("CreateSOSEntry: sosGuid{0} sosEntryPath{1} osPartion={2} result={3}",
                    SOS_GUID, sosEntryPath, m_par.csOsPartition, genBcdResult));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 90);

                Utils.RecoveryEspBios(m_par.csEspPartition);
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 100);

                string userName = null;
                AuditUtils.SetupAuditMode(m_par.csOsPartition, m_par.csUSBDrive, userName, m_sysCultureName);

                // First shrink the OS partition
                var winreBuilder = new WinreBuilder(m_par, false);
                string winrePartition = winreBuilder.ShrinkOSPartitionForRE(OSRIDiskDetector.CurrentDiskNumber());
                if (!string.IsNullOrEmpty(winrePartition))
                {
                    m_par.csWinrePartition = winrePartition;
                    // Build the WINRE partition
                    if (!winreBuilder.Build())
                    {
                        LogWrapper.Logger.Error("Build winretools Partition failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Error("Create winretools Partition failed!");
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_BUILD_WINRE, 100);

                if (dsAvailable)
                {
                    CopyFileFromDownloadPlaceToLocal();
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_WIM, 10);

                    if (!CreateLocalTorritixSupportContent())
                    {
                        LogWrapper.Logger.Error("Create local Torritix Support Partition failed!");
                        return false;
                    }
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_LOG, 100);

                    OSUtilities.CreateSOSBootEntry(Path.Combine(m_par.csEspPartition, @"EFI\Microsoft\Boot\BCD"));
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 70);
                }

                string localBootFont = Path.Combine(m_par.csEspPartition, @"EFI\Microsoft\Boot\Fonts\wgl4_boot.ttf");
                string usbBootFont = Path.Combine(m_par.csUSBBootDrive, @"EFI\Microsoft\Boot\Fonts\wgl4_boot.ttf");
                if (File.Exists(usbBootFont))
                {
                    if (File.Exists(localBootFont))
                    {
                        genBcdResult = FileUtils.DeleteFileQuietly(localBootFont);
                        LogWrapper.Logger.Info(string.Format("delete wgl4_boot font from {0}, result={1}", localBootFont, genBcdResult));
                    }

                    genBcdResult = FileUtils.CopyFile(usbBootFont, localBootFont, true, true);
                    LogWrapper.Logger.Info(string.Format("copy wgl4_boot font from {0} to {1}", usbBootFont, localBootFont));
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 85);

                if (SetUEFIBootMode() != 0)
                {
                    LogWrapper.Logger.Error("Error to change the boot mode to UEFI!");
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 100);
            }
            else
            {
                errMsgTag = CloudOSRIMsgTag.ApplyImage;
                return false;
            }

            int PartitionNumber22 = 0;
            string SystemDrive22 = string.Empty;
            SystemDrive22 = PartitionInfoMng.GetSourceDrive();
            String systemBootDrive = PartWrapper.GetNTFSVolumeLetterInUSB(SystemDrive22, out PartitionNumber22);

            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_CONTENT_TO_IMAGE, 10);
            if (wimsAvailable)
            {
                string imagePartition = PartWrapper[PartitionType.Image];
                CopyDownloadContents(systemBootDrive, imagePartition);
            }
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_CONTENT_TO_IMAGE, 90);
            if (dsAvailable)
            {
                CopyLocalManifestContents(m_par.csUSBBootDrive, PartWrapper[PartitionType.TorritixSupport]);
            }
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_CONTENT_TO_IMAGE, 100);

            LogWrapper.Logger.Info("CloudOSRI function end and return true for result.");
            return true;
        }

        public bool CloudOSRIForBiosConnect(ref CloudOSRIMsgTag errMsgTag)
        {
            LogWrapper.Logger.Info("CloudOSRIForBiosConnect Start.");
            if (!m_isReady)
            {
                LogWrapper.Logger.Error("Cloud OSRI RestoreImage: preparation check is not done by PreCheck.");
                errMsgTag = CloudOSRIMsgTag.PreImageRestoreFailed;
                return false;
            }
            OSRIPartitionWrapper.RestartPartitionRecreatingProcess();

            string csOsPartition = string.Empty;
            string csEspPartition = string.Empty;
            string csDsPartition = string.Empty;
            string csImageDrive = string.Empty;
            string csWinrePartition = string.Empty;

            try
            {
                OSRIPartitionWrapper par = new OSRIPartitionWrapper();
                par.OnRecreating += new OSRIPartitioningEventHandler(ObjOSRIPartitionWrapper_OnRecreating);

                csOsPartition = par[PartitionType.OS];
                csEspPartition = par[PartitionType.ESP];
                csDsPartition = par[PartitionType.TorritixSupport];

                csImageDrive = par[PartitionType.Image];

                if (OSRIPartitionWrapper.HasPartition(PartitionType.WinreTools))
                {
                    csWinrePartition = par[PartitionType.WinreTools];
                }

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_CREATING, 100);
            }
            catch (Exception ex)
            {
                errMsgTag = CloudOSRIMsgTag.PartitionRecreatingError;
                LogWrapper.Logger.Error("Partition recreation failed. Error: " + ex.Message);
            }
            if (string.IsNullOrEmpty(csOsPartition))
            {
                return false;
            }

            m_par.csOsPartition = csOsPartition;
            m_par.csEspPartition = csEspPartition;
            m_par.csDsPartition = csDsPartition;
            m_par.csImageDrive = csImageDrive;
            m_par.csWinrePartition = csWinrePartition;

            if (ApplyOSImage())
            {
                InjetDrivers(m_par.csOsPartition, csImageDrive);

                // write in the Product key
                string strProductKey = ExtractProductKeyFromBase64();
                if (!string.IsNullOrEmpty(strProductKey))
                {
                    if (DismUtils.Instance.ApplyProductKey(m_par.csOsPartition, strProductKey))
                    {
                        LogWrapper.Logger.Info("Apply Product Key successfully!");
                    }
                    else
                    {
                        LogWrapper.Logger.Error("Apply Product Key failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There's no Product Key available.");
                }

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_GEN_BCD, 10);
                bool genBcdResult = Singleton<BCDGenerator>.Instance.GenerateBCD(m_par.csOsPartition, m_par.csEspPartition);
                LogWrapper.Logger.Info(string.Format("GenerateBCD: osDrive{0} ESPDrive{1} result={2}", m_par.csOsPartition,
                    m_par.csEspPartition, genBcdResult));
                if (genBcdResult == false)
                {
                    LogWrapper.Logger.Error("Generate BCD failed!");
                    return false;
                }
                else
                {
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_GEN_BCD, 100);
                }

                genBcdResult = SetupSOSBCD(m_par.csEspPartition, @"Z:\", m_par.csOsPartition);
                if (genBcdResult == false)
                {
                    LogWrapper.Logger.Error("Copy SOS bootLoader failed!");
                    return false;
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 20);

                string sosBcdGuid = string.Empty;
                string sosEntryPath = System.IO.Path.Combine(m_par.csEspPartition, @"EFI\Torritix\SOS\BCD");
                genBcdResult = Singleton<BCDGenerator>.Instance.CreateSOSEntry(SOS_GUID,
                    sosEntryPath, m_par.csOsPartition, m_par.csEspPartition, out sosBcdGuid);
                LogWrapper.Logger.Info(string.Format("CreateSOSEntry: sosGuid{0} sosEntryPath{1} osPartion={2} result={3}",
                    SOS_GUID, sosEntryPath, m_par.csOsPartition, genBcdResult));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 100);

                string userName = null;
                if (!AuditUtils.SetupAuditMode(m_par.csOsPartition, csImageDrive, userName, m_sysCultureName))
                {
                    LogWrapper.Logger.Error("Setup audit mode failed!");
                }

                // First shrink the OS partition
                var winreBuilder = new WinreBuilder(m_par, false);
                string winrePartition = winreBuilder.ShrinkOSPartitionForRE(OSRIDiskDetector.CurrentDiskNumber());
                if (!string.IsNullOrEmpty(winrePartition))
                {
                    m_par.csWinrePartition = winrePartition;
                    // Build the WINRE partition
                    if (!winreBuilder.Build())
                    {
                        LogWrapper.Logger.Error("Build winretools Partition failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Error("Create winretools Partition failed!");
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_BUILD_WINRE, 100);

                CopyFileFromDownloadPlaceToLocal();
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_WIM, 10);
                if (!CreateLocalTorritixSupportContent())
                {
                    LogWrapper.Logger.Error("Create local Torritix Support Partition failed!");
                    return false;
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_LOG, 100);

                OSUtilities.CreateSOSBootEntry(Path.Combine(m_par.csEspPartition, @"EFI\Microsoft\Boot\BCD"));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 70);

                if (SetUEFIBootMode() != 0)
                {
                    LogWrapper.Logger.Error("Error to change the boot mode to UEFI!");
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 100);
            }
            else
            {
                errMsgTag = CloudOSRIMsgTag.ApplyImage;
                return false;
            }

            LogWrapper.Logger.Info("CloudOSRIForBiosConnect end and return true for result.");
            return true;
        }

        private void CopyDownloadContents(string argUSBPath, string argImagePath)
        {
            string sourcePath = Path.Combine(argUSBPath, "osri");
            string dspPath = Path.Combine(argImagePath, "osri");
            FileUtils.CopyDirectory(sourcePath, dspPath);
        }

        private void CopyLocalManifestContents(string argUSBPath, string argDspPath)
        {
            try
            {
                string sourcePath = Singleton<OSRILocalManifestHelper>.Instance.GetCurrentWorkManifestFile(argUSBPath);
                string targetPath = Singleton<OSRILocalManifestHelper>.Instance.GetCurrentWorkManifestFile(argDspPath);
                bool CopyResult = FileUtils.CopyFileQuietly(sourcePath, targetPath);
                string folderPath = Path.GetDirectoryName(sourcePath);
                LogWrapper.Logger.Info(String.Format("CloudOSRIWrapper.CopyLocalManifestContents():sourcePath={0}, targetPath={1}, CopyResult={2}", sourcePath, targetPath, CopyResult));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("CopyLocalManifestContents Failed: " + ex.Message);
            }
        }


        /// <summary>
        /// Cloud OSRI using local image.
        /// Invoker should invoke PreCloudOSRI first for preparation.
        /// </summary>
        /// <param name="errMsgTag">if this fucntion fails, the error message will be passed to invoker.</param>
        /// <returns>whether the operation succeeds.</returns>
        public bool LocalCloudOSRI(ref CloudOSRIMsgTag errMsgTag)
        {
            LogWrapper.Logger.Info("Start to Local CloudOSRI");
            if (!m_isReady)
            {
                LogWrapper.Logger.Error("Cloud OSRI RestoreImage: preparation check is not done by PreCheck.");
                errMsgTag = CloudOSRIMsgTag.PreImageRestoreFailed;
                return false;
            }
            if (Utils.IsSecureErase)
            {
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_COPY_OSRI, 10);
                this.EraseDisk(this.EraseWrapper_ProgressChangeEvent);
            }
            OSRIPartitionWrapper.RestartPartitionRecreatingProcess();

            string drivePathOS = string.Empty;
            string drivePathImage = string.Empty;
            string drivePathEsp = string.Empty;
            string drivePathDs = string.Empty;
            string csWinrePartition = string.Empty;

            try
            {
                OSRIPartitionWrapper par = new OSRIPartitionWrapper();
            

                drivePathOS = par[PartitionType.OS];
                drivePathImage = par[PartitionType.Image];
                drivePathEsp = par[PartitionType.ESP];
                drivePathDs = par[PartitionType.TorritixSupport];

                if (OSRIPartitionWrapper.HasPartition(PartitionType.WinreTools))
                {
                    csWinrePartition = par[PartitionType.WinreTools];
                }
            }
            catch (Exception ex)
            {
                errMsgTag = CloudOSRIMsgTag.PartitionRecreatingError;
                LogWrapper.Logger.Error("Partition recreation failed. Error: " + ex.Message);
            }

            if (!Utils.IsSecureErase)
            {
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_COPY_OSRI, 10);
            }

            if (string.IsNullOrEmpty(drivePathOS))
            {
                LogWrapper.Logger.Error("There's no OS partition");
                return false;
            }
            if (string.IsNullOrEmpty(drivePathImage))
            {
                LogWrapper.Logger.Error("There's no Image partition");
                return false;
            }
            if (string.IsNullOrEmpty(drivePathEsp))
            {
                LogWrapper.Logger.Error("There's no ESP partition");
                return false;
            }

            m_par.csImageDrive = drivePathImage;
            if (string.IsNullOrEmpty(m_par.csImageFile))
            {
                m_par.csImageFile = GetOSImage();
            }
            else
            {
                if (!File.Exists(m_par.csImageFile))
                {
                    m_par.csImageFile = GetOSImage();
                }
            }

            m_par.csOsPartition = drivePathOS;
            m_par.csEspPartition = drivePathEsp;
            m_par.csDsPartition = drivePathDs;
            m_par.csWinrePartition = csWinrePartition;

            /*****************************************************************
             * In the restoring phase, OS can't be accessed in the SOS.
             * So move some tool apps into SOS drive in 
             * to make sure the anywhere-restore tool is work on the restore phase.
             *****************************************************************/
            string movingSourceApp = Path.Combine(drivePathDs, @"apps\bin\osri");
            string movingDestApp = Path.Combine(System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)),
                   @"apps\bin\osri");

            LogWrapper.Logger.Info("Onbox Cloud Restore copying from " + movingSourceApp + " to " + movingDestApp);
            FileUtils.CopyDirectory(movingSourceApp, movingDestApp);

            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_COPY_OSRI, 100);
            uint TargetDiskNumber = 0;

            int? diskNumber = OSRIDiskDetector.CurrentDiskNumber();

            if (diskNumber.HasValue)
            {
                TargetDiskNumber = (uint)diskNumber.Value;
            }

            LogWrapper.Logger.Info("IsInplaceBackup:" + IsInplaceBackup);
            LogWrapper.Logger.Info("Use USMT: " + USMT.DataMigration.Instance.IsUSMT + ", USMT contents on main OS: " + USMT.DataMigration.Instance.IsExternalDeviceUsed);

            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_FORMAT_OS, 20);
            if (this.IsInplaceBackup || (USMT.DataMigration.Instance.IsUSMT && !USMT.DataMigration.Instance.IsExternalDeviceUsed))
            {
                string osDriveRoot = OSUtilities.GetMainOSPartitionLetter();
                String doNotDeleteDir = Path.Combine(osDriveRoot, "Do_Not_Delete");

                LogWrapper.Logger.Info("osDriveRoot:" + osDriveRoot + " doNotDeleteDir:" + doNotDeleteDir);
                if (!FileUtils.DeleteDirByScript(osDriveRoot, doNotDeleteDir))
                {
                    LogWrapper.Logger.Error("Delete Dir Except {0} Failed", doNotDeleteDir);
                    errMsgTag = CloudOSRIMsgTag.FormatDisk;
                }
            }
            else
            {
                if (!diskmgmt.PartitionUtils.FormatVolume(TargetDiskNumber, LABEL_OS, diskmgmt.FileSystem.NTFS))
                {
                    LogWrapper.Logger.Error("Format OS partition failed");
                    errMsgTag = CloudOSRIMsgTag.FormatDisk;
                    return false;
                }
            }
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_FORMAT_OS, 100);

            if (ApplyOSImage())
            {
                InjetDrivers(m_par.csOsPartition, m_par.csImageDrive);

                // write in the Product key
                string strProductKey = ExtractProductKeyFromBase64();
                if (!string.IsNullOrEmpty(strProductKey))
                {
                    if (DismUtils.Instance.ApplyProductKey(m_par.csOsPartition, strProductKey))
                    {
                        LogWrapper.Logger.Info("Apply Product Key successfully!");
                    }
                    else
                    {
                        LogWrapper.Logger.Error("Apply Product Key failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There's no Product Key available.");
                }

                bool genBcdResult = Singleton<BCDGenerator>.Instance.GenerateBCD(m_par.csOsPartition, m_par.csEspPartition);

                LogWrapper.Logger.Info(string.Format("GenerateBCD: osDrive{0} ESPDrive{1} result={2}", m_par.csOsPartition,
                    m_par.csEspPartition, genBcdResult));
                if (genBcdResult == false)
                {
                    return false;
                }
                else
                {
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_GEN_BCD, 100);
                }

                string sosBcdGuid = string.Empty;
                string sosEntryPath = System.IO.Path.Combine(m_par.csEspPartition, @"EFI\Torritix\SOS\BCD");
                genBcdResult = Singleton<BCDGenerator>.Instance.CreateSOSEntry(SOS_GUID,
                    sosEntryPath, m_par.csOsPartition, m_par.csEspPartition, out sosBcdGuid);
                LogWrapper.Logger.Info(string.Format("CreateSOSEntry: sosGuid{0} sosEntryPath{1} osPartion={2} result={3}",
                    SOS_GUID, sosEntryPath, m_par.csOsPartition, genBcdResult));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_ENTRY, 100);

                OSUtilities.CreateSOSBootEntry(Path.Combine(m_par.csEspPartition, @"EFI\Microsoft\Boot\BCD"));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_CREATE_SOS_BOOT_ENTRY, 100);

                string userName = null;
                AuditUtils.SetupAuditMode(m_par.csOsPartition, m_par.csImageDrive, userName, m_sysCultureName);

                var winreBuilder = new WinreBuilder(m_par, false);
                string winrePartition = winreBuilder.ShrinkOSPartitionForRE(diskNumber);
                if (!string.IsNullOrEmpty(winrePartition))
                {
                    m_par.csWinrePartition = winrePartition;
                    // Build the WINRE partition
                    if (!winreBuilder.Build())
                    {
                        LogWrapper.Logger.Error("Build winretools Partition failed!");
                    }
                }
                else
                {
                    LogWrapper.Logger.Error("Create winretools Partition failed!");
                }

                CopyFileFromDownloadPlaceToLocal();

                if (SetUEFIBootMode() != 0)
                {
                    LogWrapper.Logger.Error("Error to change the boot mode to UEFI!");
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_BUILD_WINRE, 100);
            }
            else
            {
                errMsgTag = CloudOSRIMsgTag.ApplyImage;
                return false;
            }

            LogWrapper.Logger.Info("End invoke with Local CloudOSRI");
            return true;
        }

        public void EraseDisk(Action<double, double> eraseWrapperProgressChangeEventHandler)
        {
            LogWrapper.Logger.Info("RestoreImage: Start Secure Erase...");
            EraseWrapper.EraseWrapper eraseWrapper = new EraseWrapper.EraseWrapper();
            EraseLogger logger = new EraseLogger();
            bool multiDisk = false;

            try
            {
                eraseWrapper.ProgressChangeEvent +=
                    new EraseWrapper.EraseWrapper.ProgressChangeHandler((x, y) => eraseWrapperProgressChangeEventHandler(x, y));
                String csEraseTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EraseTemp");
                List<DiskDTO> disk = eraseWrapper.Init(logger, csEraseTempPath, false);

                int? diskNumber = OSRIDiskDetector.CurrentDiskNumber();

                uint TargetDiskNumber = 0;

                if(diskNumber.HasValue)
                {
                    TargetDiskNumber = (uint)diskNumber.Value;
                }

                disk.ForEach(d =>
                {
                    d.Partitions.ForEach(p => p.Erasable = false);
                    if (d.Index == TargetDiskNumber)
                    {
                        foreach (PartitionDTO p in d.Partitions)
                        {
                            if (!string.Equals(p.Type, "System", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(p.Type, "Recovery", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(p.Type, "Reserved", StringComparison.OrdinalIgnoreCase))
                            {
                                p.Erasable = true;
                            }
                        }
                    }
                    else
                    {
                        d.Partitions.ForEach(p => p.Erasable = true);
                        multiDisk = true;
                    }
                });

                eraseWrapper.Erase(disk).GetAwaiter().GetResult();
                if (multiDisk)
                {
                    /*
                     * Format the disks other than the current one
                     */
                    FileInfo file = new FileInfo("dpsecondary.scr");
                    String rcPath = file.FullName;

                    disk.ForEach(d =>
                   {
                       if (d.Index != TargetDiskNumber)
                       {
                           string csDiskPart = "sel disk " + d.Index + "\r\n" + "create partition primary" + "\r\n" +
                                 "format fs=ntfs quick";

                           if (Txt_Utils.WriteToFile(rcPath, csDiskPart))
                           {
                               LogWrapper.Logger.Info("FormatExterDiskForErase: csDiskPart  = " + csDiskPart);
                               int nRet = this.RunCommand(Path.Combine(Environment.SystemDirectory, "diskpart.exe"), "/s dpsecondary.scr");
                               string csMsg = "INFO: Return from format command: " + nRet + ".";
                               LogWrapper.Logger.Info("FormatExterDiskForErase: " + csMsg);
                               FileUtils.DeleteFileQuietly(rcPath);
                               if (nRet != 0)
                               {
                                   LogWrapper.Logger.Error("FormatExterDiskForErase: Format disk {0} failed.", d.Index);
                               }
                           }
                       }
                   });
                }
            }
            catch (EraseException e)
            {
                LogWrapper.Logger.Error("eraseWrapper.Erase EraseException ErrorCode" + e?.ToString());
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("eraseWrapper.Erase Exception" + e?.ToString());
            }

            eraseWrapper.Dispose();
            LogWrapper.Logger.Info("RestoreImage: End Secure Erase...");
        }

        private void EraseWrapper_ProgressChangeEvent(double progress, double timeRemaining)
        {
            if (timeRemaining == 0)
            {
                LogWrapper.Logger.Debug(string.Format("SecureErase Erase of disk is completed: {0}%", Math.Round(progress, 2)));
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_COPY_OSRI, 50);
                notifyCloudOSRIEraseTimeRemaining(0);
            }
            else
            {
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, CloudOSRIStepNames.FORMAT_DISK_COPY_OSRI, Math.Round(progress / 2, 2));
                notifyCloudOSRIEraseTimeRemaining(Math.Round(timeRemaining / 1000, 0));

            }

        }

        /// <summary>
        /// utility to run an application
        /// </summary>
        /// <param name="command"></param>
        /// <param name="par"></param>
        /// <returns></returns>
        internal int RunCommand(String command, String par = "")
        {
            int nRet = -1;
            Process p = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = command;
            startInfo.Arguments = par;
            startInfo.Verb = "runas";
            p.StartInfo = startInfo;
            try
            {
                LogWrapper.Logger.Info("Run command " + command + " with parameter: " + par);
                p.Start();
                p.WaitForExit();
                nRet = p.ExitCode;
                LogWrapper.Logger.Info("End");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(ex.Message);
            }
            return nRet;

        }

        /// <summary>
        /// notify progress percentage
        /// </summary>
        /// <param name="progressSection">current section</param>
        /// <param name="progressStep">current steps</param>
        /// <param name="progressValue">current step progress percentage</param>
        private void notifyCloudOSRIProgressChange(CloudOSRIMsgTag progressSection, CloudOSRIStepNames progressStep, double progressValue)
        {
            if (null != this.CloudRestoreUpdateProgressCallback)
            {
                this.CloudRestoreUpdateProgressCallback.BeginInvoke(
                    new CloudOSRIProgressArgument(progressSection, progressStep, progressValue),
                    new AsyncCallback(this.CloudRestoreUpdateProgressCallback.EndInvoke), null);
            }
        }

        /// <summary>
        /// notify the erase progress if erase feature is enabled
        /// </summary>
        /// <param name="timeRemaining">erasure time remain</param>
        private void notifyCloudOSRIEraseTimeRemaining(double timeRemaining)
        {
            if (null != this.CloudRestoreEraseRemainTimeCallback)
            {
                this.CloudRestoreEraseRemainTimeCallback.BeginInvoke(
                    timeRemaining,
                    new AsyncCallback(this.CloudRestoreEraseRemainTimeCallback.EndInvoke), null);
            }
        }

        private bool CreateLocalTorritixSupportContent()
        {
            string csSourcePath = string.Empty;

            if (SOSSession.IsBootDriveExternal)
            {
                csSourcePath = m_par.csUSBBootDrive;
            }
            else if (SOSSession.IsBootDriveLocal)
            {
                csSourcePath = m_par.csImageDrive;
            }
            else if(SOSSession.IsBootDriveRamDisk)
            {
                csSourcePath = diskmgmt.PartitionUtils.GetDrivePath(@"\device\SOSRamDisk");
                if (string.IsNullOrEmpty(csSourcePath))
                {
                    LogWrapper.Logger.Error("Failed to find the Ramdisk drive");
                    return false;
                }
                LogWrapper.Logger.Debug("Ramdisk Path is " + csSourcePath);
            }

            LogWrapper.Logger.Debug("Enter CreateLocalTorritixSupportContent and the source driver is " + csSourcePath);

            try
            {
                if (!string.IsNullOrEmpty(m_par.csDsPartition))
                {
                    string csFileSource = string.Empty;
                    string csFileTarget = string.Empty;
                    string csImageMnt = string.Empty;
                    DismProgressCallback callback = new DismProgressCallback(UnmountSosWimProgressCallBackHandler);

                    if (SOSSession.IsBootDriveExternal || SOSSession.IsBootDriveRamDisk)
                    {
                        csFileSource = System.IO.Path.Combine(csSourcePath, "sources");
                        csFileTarget = System.IO.Path.Combine(m_par.csOsPartition,
                            DorviNor.MainOSContents.ExcaliburDataFolder.Substring(3),
                            "WimSOS");

                        if (!FileUtils.CopyDirectory(csFileSource, csFileTarget, null))
                        {
                            LogWrapper.Logger.Error("Copy source folder from USB " + csFileSource + " to local " + csFileTarget + " failed.");
                            return false;
                        }
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_WIM, 100);


                        csImageMnt = System.IO.Path.Combine(m_par.csOsPartition,
                            DorviNor.MainOSContents.ExcaliburDataFolder.Substring(3),
                            "WimTemp");
                        csImageMnt = FileUtils.CreateTempDirectory(csImageMnt);
                        LogWrapper.Logger.Debug("Mount temp path:" + csImageMnt);
                        if (string.IsNullOrEmpty(csImageMnt))
                        {
                            LogWrapper.Logger.Error("Create mount temp folder failed");
                            return false;
                        }
                        string strSosWim = System.IO.Path.Combine(csFileTarget,
                        "sos.wim");
                        DismProgressCallback mountSosWimCallback = new DismProgressCallback(MountSosWimProgressCallBackHandler);
                        if (!DismUtils.Instance.MountImage(strSosWim, csImageMnt, false, 1, mountSosWimCallback, null))
                        {
                            LogWrapper.Logger.Error(String.Format("Failed to mount sos wim file:{0}", strSosWim));
                            FileUtils.DeleteDirQuietly(csImageMnt);
                            return false;
                        }
                    }
                    bool bError = false;
                    csFileSource = System.IO.Path.Combine(csImageMnt, "apps");
                    csFileTarget = System.IO.Path.Combine(m_par.csDsPartition, "apps");
                    if (!FileUtils.CopyDirectory(csFileSource, csFileTarget))
                    {
                        LogWrapper.Logger.Error("Copy apps folder to local failed");
                        bError = true;

                    }
                    else
                    {
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_DEL_APP_FOLDER, 20);
                        if (SOSSession.IsBootDriveExternal || SOSSession.IsBootDriveRamDisk)
                        {
                            if (!FileUtils.DeleteDirQuietly(csFileSource, true))
                            {
                                LogWrapper.Logger.Error("delete source apps folder failed");
                                bError = true;
                            }
                        }
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_DEL_APP_FOLDER, 100);
                    }
                    if (SOSSession.IsBootDriveExternal || SOSSession.IsBootDriveRamDisk)
                    {
                        if (!DismUtils.Instance.UnmountImage(csImageMnt, true, callback, null))
                        {
                            LogWrapper.Logger.Error(String.Format("Failed to unmount path:{0}", csImageMnt));
                            bError = true;
                        }
                        FileUtils.DeleteDirQuietly(csImageMnt);
                        csFileSource = System.IO.Path.Combine(m_par.csOsPartition,
                            DorviNor.MainOSContents.ExcaliburDataFolder.Substring(3),
                            "WimSOS");
                        string destSosWim = System.IO.Path.Combine(csFileSource, "sos.wim");
                        csFileTarget = System.IO.Path.Combine(m_par.csDsPartition, "sources");
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COMPRESS_WIM, 10);
                        if (!DismUtils.Instance.CompactWim(destSosWim))
                        {
                            LogWrapper.Logger.Error("Failed to compress sos.wim");
                            bError = true;
                        }
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COMPRESS_WIM, 100);
                        if (!FileUtils.CopyDirectoryQuietly(csFileSource, csFileTarget, false))
                        {
                            LogWrapper.Logger.Error("Failed to copy boot.sdi and sos.wim from " + csFileSource + " to " + csFileTarget + ".");
                            bError = true;
                        }
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_MOVE_WIM, 60);
                        FileUtils.DeleteDirQuietly(csFileSource);
                        notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_MOVE_WIM, 100);
                    }
                    if (bError)
                    {
                        return false;
                    }
                    csFileSource = Path.Combine(SOSUtils.GetWorkFolder(), "logs");
                    csFileTarget = Path.Combine(m_par.csDsPartition, "logs");
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_LOG, 10);
                    if (!FileUtils.CopyDirectory(csFileSource, csFileTarget))
                    {
                        LogWrapper.Logger.Error("Copy logs folder to local failed");
                    }
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_COPY_LOG, 90);

                }
                else
                {
                    LogWrapper.Logger.Error("Can't find TorritixSupport Partition for copying SOS contents");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Create Local TorritixSupport Content Failed: " + ex.Message);
                return false;
            }

            LogWrapper.Logger.Debug("Leave CreateLocalTorritixSupportContent");

            return true;
        }

        private void MountSosWimProgressCallBackHandler(DismProgress progress)
        {
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_MOUNT_WIM, progress.Current);
        }

        private void UnmountSosWimProgressCallBackHandler(DismProgress progress)
        {
            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.CreateLocalSOS, CloudOSRIStepNames.CREATE_SOS_UNMOUNT_WIM, progress.Current / 2d);
        }

        private bool CopyBackupHistoryFiles(string destFolder)
        {
            if (!string.IsNullOrEmpty(m_par.csOsPartition))
            {
                DirectoryInfo logFiles = new DirectoryInfo(System.IO.Path.Combine(SOSUtils.GetWorkFolder(), "logs"));
                Regex reg = new Regex(@"[0-9]-.*.xml");
                List<FileInfo> fiList2 = logFiles.GetFiles("*.xml", SearchOption.TopDirectoryOnly).Where(path => reg.IsMatch(path.Name)).ToList();
                LogWrapper.Logger.Info("csOsPartition found, ready to copy backup history files");
                
                foreach (FileInfo fi in fiList2)
                {
                    if (!FileUtils.CopyFile(fi.FullName, Path.Combine(destFolder, fi.Name), true, true))
                    {
                        LogWrapper.Logger.Error("Copy backup history File:" + fi.FullName + " to PostOSRI Folder:" + destFolder + " failed");
                        return false;
                    }
                }
            }
            else
            {
                LogWrapper.Logger.Error("Can't find OS Partition for copying bakcup history contents");
                return false;
            }

            return true;
        }

        public void DownloadSystemImage(string downloadPath)
        {
            try
            {
                string tempFileSavingPath = Path.Combine(m_par.csOsPartition, ProgramDataPOSTOSRIDirectory);
                if (!Directory.Exists(tempFileSavingPath))
                    Directory.CreateDirectory(tempFileSavingPath);

                string destinationFile = Path.Combine(tempFileSavingPath, SYSTEM_IMAGE_FILE_NAME);

                Uri uriResult;
                if (Uri.TryCreate(downloadPath, UriKind.Absolute, out uriResult))
                {
                    WebClient client = new WebClient();
                    client.DownloadFile(downloadPath, destinationFile);
                }
                else
                    LogWrapper.Logger.Error("downloadPath invalid");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Download System Image File Fail: " + ex?.ToString());
            }
        }
        public void SaveAppSessionFile()
        {
            string destPath = Path.Combine(m_par.csOsPartition, @"ProgramData\Torritix\SARemediation\POSTOSRI\");
            string currentSessionFileFullPath = Singleton<AppSessionManager>.Instance.CurrentSessionFileFullPath;
            Singleton<AppSessionManager>.Instance.CurrentSessionFileFullPath = destPath;
            Singleton<AppSessionManager>.Instance.SaveSessionData(true);
            Singleton<AppSessionManager>.Instance.CurrentSessionFileFullPath = currentSessionFileFullPath;
            CopyBackupHistoryFiles(destPath);
        }

        private void CopyFileFromDownloadPlaceToLocal()
        {
            try
            {
                string sourcePath = Path.Combine(SystemImageSourceDirectory, SYSTEM_IMAGE_FILE_NAME);
                LogWrapper.Logger.Info("CopyFileFromDownloadPlaceToLocal start and the source system image path is " + sourcePath + ".");
                if (!File.Exists(sourcePath))
                {
                    LogWrapper.Logger.Error("Can not find image file in USB: " + sourcePath);
                    return;
                }

                string destPath = Path.Combine(m_par.csOsPartition, ProgramDataOSRIDirectory);
                if (!Directory.Exists(destPath))
                    Directory.CreateDirectory(destPath);

                string destFile = Path.Combine(destPath, SYSTEM_IMAGE_FILE_NAME);
                FileUtils.CopyFile(sourcePath, destFile, true, true);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("CloudOSRIWrapper copy system image exception: " + ex.Message);
            }
            LogWrapper.Logger.Info("CopyFileFromDownloadPlaceToLocal end.");
        }

        public string SystemImageSourceDirectory
        {
            get
            {
                if (SOSSession.IsBootDriveExternal)
                {
                    return Path.Combine(m_par.csUSBBootDrive, OSRI_PATH);
                }
                else if (SOSSession.IsBootDriveRamDisk || SOSSession.IsBootDriveLocal)
                {
                    return Path.Combine(m_par.csImageDrive, OSRI_PATH);
                }
                return null;
            }
        }
        public string ProgramDataOSRIDirectory
        {
            get
            {
                return Path.Combine(@"ProgramData\Torritix\SARemediation", OSRI_PATH);
            }
        }
        public string ProgramDataPOSTOSRIDirectory
        {
            get
            {
                return Path.Combine(@"ProgramData\Torritix\SARemediation", POST_OSRI_PATH);
            }
        }

        /// <summary>
        /// OSRIPartitionWrapper events handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjOSRIPartitionWrapper_OnRecreating(object sender, OSRIPartitioningEventArgs e)
        {
            CloudOSRIStepNames step = CloudOSRIStepNames.FORMAT_DISK_CREATING;
            switch(e.Status)
            {
                case OSRIPartitioningStatus.Deleting:
                    step = CloudOSRIStepNames.FORMAT_DISK_DELETING;
                    break;
                case OSRIPartitioningStatus.Praparing:
                    step = CloudOSRIStepNames.FORMAT_DISK_PAREPARING;
                    break;
                case OSRIPartitioningStatus.Translating:
                    step = CloudOSRIStepNames.FORMAT_DISK_TRANSLATING;
                    break;
                case OSRIPartitioningStatus.Creating:
                    step = CloudOSRIStepNames.FORMAT_DISK_CREATING;
                    break;
            }

            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.FormatDisk, step, e.Percentage);
        }

        /// <summary>
        /// Apply OS image
        /// </summary>
        /// <returns></returns>
        public bool ApplyOSImage()
        {
            bool result = false;
            LogWrapper.Logger.Info(string.Format("CloudOSRIWrapper.ApplyOSImage entry, os image: {0}, apply to: {1}, wim index: {2}.", m_par.csImageFile, m_par.csOsPartition, m_par.csImageIndex));
            try
            {
                result = WimgUtils.ApplyImage(m_par.csImageFile, m_par.csOsPartition, new WimMessageCallback(this.ApplyImageMessageCallback), m_par.csImageIndex);
                if (!string.IsNullOrEmpty(m_sysCultureName))
                {
                    SetSetupUI(m_par.csOsPartition, m_sysCultureName);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("CloudOSRIWrapper.ApplyOSImage ocurr exception: \r\n" + e.Message +"\r\n" + e.StackTrace);
            }

            LogWrapper.Logger.Info("CloudOSRIWrapper.ApplyOSImage exit:"+result);

            notifyCloudOSRIProgressChange(CloudOSRIMsgTag.ApplyImage, CloudOSRIStepNames.APPLY_OS_IMAGE_SETUPUI, 100);
            return result;
        }

        private Microsoft.Wim.WimMessageResult ApplyImageMessageCallback(Microsoft.Wim.WimMessageType messageType, object message, object userData)
        {
            if (messageType == WimMessageType.Progress)
            {
                WimMessageProgress messageProgress = (WimMessageProgress)message;
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.ApplyImage, CloudOSRIStepNames.APPLY_OS_IMAGE_WORKING, messageProgress.PercentComplete);
            }
            return WimMessageResult.Success;
        }

        public void SetSetupUI(string diveLetter, string lanuage = "en-US")
        {
            if (lanuage == null || lanuage.Length == 0)
                return;
            try
            {
                LogWrapper.Logger.Info("SetSetupUI: " + diveLetter + ", language: " + lanuage);
                string dismPath = FileUtils.TranslatePathToSysDir("Dism.exe");
                StringBuilder cmdArg = new StringBuilder();

                cmdArg.AppendFormat("/Image:{0} ", diveLetter);
                cmdArg.AppendFormat("/Set-SKUIntlDefaults:{0} ", lanuage);

                ProcessHelper.LaunchApp(dismPath, cmdArg.ToString(), 0, null, ".", ProcessWindowStyle.Hidden, true);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("SetSetupUI description: " + e.Message);
            }
        }

        public String GetOSImage()
        {
            string rootPath = string.Empty;
            if (SOSSession.IsBootDriveExternal)//boot on external device
            {
                if (String.IsNullOrEmpty(m_par.csUSBDrive))
                {
                    return String.Empty;
                }
                rootPath = m_par.csUSBDrive;
            }
            else if (SOSSession.IsBootDriveLocal)
            {
                if (String.IsNullOrEmpty(m_par.csImageDrive))
                {
                    return String.Empty;
                }
                rootPath = m_par.csImageDrive;
            }
            else if(SOSSession.IsBootDriveRamDisk)
            {
                if(String.IsNullOrEmpty(m_par.csImageDrive))
                {
                    return String.Empty;
                }
                rootPath = m_par.csImageDrive;
            }
            else
            {
                return String.Empty;
            }
            string imagePath = Path.Combine(rootPath, "osri", "os");
            if (!Directory.Exists(imagePath))
            {
                return string.Empty;
            }

            string[] files = Directory.GetFiles(imagePath, "*.wim", SearchOption.AllDirectories);

            //Backward compatible with WIM
            if (files != null && files.Length > 0)
            {
                return files.FirstOrDefault();
            }

            //New, get SWM
            string[] swmFiles = Directory.GetFiles(imagePath, "*.swm", SearchOption.AllDirectories);
            if (swmFiles != null && swmFiles.Length > 0)
            {
                return swmFiles.FirstOrDefault(s => !char.IsDigit(s.Substring(s.Length - 5, 1), 0));
            }


            return string.Empty;
        }

        private void InjetDrivers(string osPar, string targetDiskPar)
        {
            if (string.IsNullOrWhiteSpace(osPar) || string.IsNullOrWhiteSpace(targetDiskPar))
            {
                LogWrapper.Logger.Error("Injet drivers error: OS parition or USB disk partition no exist!");
                return;
            }

            try
            {
                string srcDrvPath = Path.Combine(targetDiskPar, @"osri\drivers");
                string dstDrvPath = Path.Combine(osPar, @"torritix\drivers");
                if (!Directory.Exists(dstDrvPath))
                {
                    Directory.CreateDirectory(dstDrvPath);
                }
                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_CREATE_PATH, 100);

                ExtractAllDrivers(srcDrvPath, dstDrvPath);

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_INJECT_TO_IMAGE, 5);
                DismSession session = DismUtils.Instance.OpenSessionForWimImage(osPar);

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_INJECT_TO_IMAGE, 15);
                if (session != null)
                {
                    DismUtils.Instance.AddDriver(session, dstDrvPath, true, true);

                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_INJECT_TO_IMAGE, 65);
                    DismUtils.Instance.CloseSessionForWimImage(session);
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_INJECT_TO_IMAGE, 75);
                }

                notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_INJECT_TO_IMAGE, 100);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Inject drivers error: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void ExtractAllDrivers(string srcDrvPath, string dstDrvPath)
        {
            int zipCnt = 0;
            string[] drvFiles = Directory.GetFiles(srcDrvPath, "*.zip", SearchOption.AllDirectories);
            foreach (string filePath in drvFiles)
            {
                try
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    string dirPath = Path.Combine(dstDrvPath, fileName);
                    ZipCompress zip = new ZipCompress();
                    zip.ExtractZipFile(filePath, dirPath, true);

                    zipCnt++;

                    double drvProg = (zipCnt * 100d) / drvFiles.Count();
                    notifyCloudOSRIProgressChange(CloudOSRIMsgTag.InjectDrivers, CloudOSRIStepNames.INJECTDRIVERS_EXTRACT_PKG, drvProg);
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error("Extract driver(" + filePath + ") error: " + ex.Message);
                }
            }
        }

        public bool SetupSOSBCD(string efiDiskLetterPar, string targetDiskLetterPar, string osDiskLetterPar)
        {
            bool result = false;
            try
            {
                if (!Directory.Exists(efiDiskLetterPar) || !Directory.Exists(targetDiskLetterPar))
                {
                    LogWrapper.Logger.Warn(String.Format("Invalid ESP or USB key path information, efiDiskLetterPar={0},uDiskLetterPar={1}", efiDiskLetterPar, targetDiskLetterPar));
                    return false;
                }

                string srcEfiPath = Path.Combine(efiDiskLetterPar, @"EFI\");
                string srcUsbPath = Path.Combine(targetDiskLetterPar, @"EFI\");
                String[] filter = new string[] { @"Microsoft\Boot\BCD", @"Boot\BCD" };
                result = FileUtils.CopyDirectory(srcUsbPath, srcEfiPath, filter);
                LogWrapper.Logger.Info(String.Format("copy boot loader from {0} to {1}", srcUsbPath, srcEfiPath));
                if (!result)
                {
                    LogWrapper.Logger.Error("SetupSOSBCD copy boot loader failed");
                    return false;
                }

                srcEfiPath = Path.Combine(efiDiskLetterPar, @"EFI\Torritix\SOS\");
                srcUsbPath = Path.Combine(targetDiskLetterPar, @"EFI\Boot\");
                result = FileUtils.CopyDirectory(srcUsbPath, srcEfiPath, null);
                LogWrapper.Logger.Info(String.Format("copy torritix boot loader from {0} to {1}", srcUsbPath, srcEfiPath));
                if (!result)
                {
                    LogWrapper.Logger.Error("SetupSOSBCD copy torritix boot loader failed");
                    return false;
                }

                srcEfiPath = Path.Combine(efiDiskLetterPar, @"EFI\Torritix\SOS\bootmgfw.efi");
                srcUsbPath = Path.Combine(efiDiskLetterPar, @"EFI\Microsoft\boot\bootmgfw.efi");
                result = FileUtils.CopyFile(srcUsbPath, srcEfiPath, true, true);
                LogWrapper.Logger.Info(String.Format("copy system bootmgr.efi from {0} to {1}", srcUsbPath, srcEfiPath));

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                LogWrapper.Logger.Error("SetupSOSBCD fail,msg=" + ex.Message + ",stack=" + ex.StackTrace);
            }
            LogWrapper.Logger.Info("SetupSOSBCD result=" + result);
            return result;
        }

        public int SetUEFIBootMode()
        {
            bool setFailedFlag = false;
            int result = 0;

            if ((CloudSystemSetting.GetInstace() as SysSettingsParser).GetBoolValue("feature.osri.bootmodectl.disabled", false))
            {
                return result; 
            }

            string biosControlPath = SOSUtils.GetBaseFolder() + SharedConstantsWinRE.EXE_PATH_BiosUtil;

            if (BiosUtils.ConfigureBIOSSettings(biosControlPath, BiosUtils.ManipulationType.eSetBootMode) != 0)
            {
                LogWrapper.Logger.Error("Fail to set the boot mode to UEFI");
                setFailedFlag = true;
            }

            if (BiosUtils.ConfigureBIOSSettings(biosControlPath, BiosUtils.ManipulationType.eDisableLegacyRom) != 0)
            {
                LogWrapper.Logger.Error("Fail to disable the legacy rom");
                setFailedFlag = true;
            }

            if (BiosUtils.ConfigureBIOSSettings(biosControlPath, BiosUtils.ManipulationType.eEnableSecureBoot) != 0)
            {
                LogWrapper.Logger.Error("Fail to enable the secure boot");
                setFailedFlag = true;
            }

            result = setFailedFlag ? 1 : 0;//use 1 to indicate some operations are failed
            return result;
        }        
        public string CreateCatalog()
        {
            string catalogFilePath = null;

            try
            {
                if (!string.IsNullOrEmpty(m_par.csImageFile) && File.Exists(m_par.csImageFile))
                {
                    String csImageMnt = Path.Combine(m_par.csOsPartition, "Do_Not_Delete", "USMT", "WimTemp");
                    csImageMnt = FileUtils.CreateTempDirectory(csImageMnt);
                    if (string.IsNullOrEmpty(csImageMnt))
                    {
                        LogWrapper.Logger.Error("Create mount temp folder failed");
                        return catalogFilePath;
                    }

                    LogWrapper.Logger.Debug("Mount temp path:" + csImageMnt);
                    if (!DismUtils.Instance.MountImage(m_par.csImageFile, csImageMnt, false, 1, null, null))
                    {
                        LogWrapper.Logger.Error(String.Format("Failed to mount windows wim file:{0}", m_par.csImageFile));
                        FileUtils.DeleteDirQuietly(csImageMnt);
                        return catalogFilePath;
                    }

                    OfflineImageInfo imageInfo = Cpi.Instance.GetOfflineImageInfo(csImageMnt);
                    LogWrapper.Logger.Info("Creating catalog for: " + imageInfo.ImageName);
                    imageInfo.CreateCatalog();

                    catalogFilePath = imageInfo.CatalogPath;
                    LogWrapper.Logger.Info("catalog file:" + catalogFilePath);
                    //Call this method to release service stack to unmout WIM
                    Cpi.ReleasePathToServicingStack();
                    if (!DismUtils.Instance.UnmountImage(csImageMnt, false, null, null))
                    {
                        LogWrapper.Logger.Error(String.Format("Failed to unmount path:{0}", csImageMnt));
                    }
                    FileUtils.DeleteDirQuietly(csImageMnt);
                }
                else
                {
                    LogWrapper.Logger.Error("Can't find image file:" + m_par.csOsPartition);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Create catalog file Failed: " + ex?.ToString());
                return catalogFilePath;
            }

            LogWrapper.Logger.Debug("Leave CreateCatalog");

            return catalogFilePath;
        }

        private string GetImageSupportLanguage(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                return null;
            }

            try
            {
                List<CultureInfo> cultures = DismUtils.Instance.GetWimLanguages(m_par.csImageFile);

                if (null != cultures?.Find(l => string.Equals(l.Name, m_sysCultureName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return cultureName;
                }

                if (null != cultures?.Find(l => string.Equals(l.Name, LanguageInfo.enUS, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return LanguageInfo.enUS;
                }

                return DismUtils.Instance.GetWimDefaultLanguage(m_par.csImageFile)?.Name;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("GetImageSupportLanguage failed: " + e);
            }

            return null;
        }

        public string GetImageSupportLanguage(string cultureName, string winWimPath)
        {
            if (!System.IO.File.Exists(winWimPath))
            {
                return null;
            }

            try
            {
                List<CultureInfo> cultures = DismUtils.Instance.GetWimLanguages(winWimPath);

                LogWrapper.Logger.Debug("GetImageSupportLanguage: " + string.Join(",", cultures?.Select(x => x.Name) ?? new List<string>()));

                if (!string.IsNullOrWhiteSpace(cultureName))
                {
                    if (null != cultures?.Find(l => string.Equals(l.Name, cultureName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return cultureName;
                    }
                }

                if (null != cultures?.Find(l => string.Equals(l.Name, LanguageInfo.enUS, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return LanguageInfo.enUS;
                }

                string defaultLanguageName = DismUtils.Instance.GetWimDefaultLanguage(winWimPath)?.Name;
                LogWrapper.Logger.Debug("GetWimDefaultLanguage: " + defaultLanguageName);

                return defaultLanguageName;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("GetImageSupportLanguage failed: " + e);
            }

            return null;
        }
    }
}
