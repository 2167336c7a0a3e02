using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DorviNor;
using SoltaDor;
using LogWrapper;
using Microsoft.WMI.Storage;
using OSRIUtils;
using SOSCore;
using USMTUtils;
using utilities;
using UnattendUtils;
using UnattendUtils.Components;
using CryptoUtilities;

namespace OSRIUtils
{
    /// <summary>
    /// Fills an UnattendElement for the recovery flow: locales, local accounts, auto logon, OOBE
    /// flags, and the ordered list of synchronous commands that call AuditInstaller.exe. As side
    /// effects it copies installers onto the target volume, extracts zips and writes appx batch
    /// files there.
    /// </summary>
    public class OSRIAppInstallationWrapper
    {
        #region member variables
        //Dictionary: Key--Excalibur application type, e.g. Agent; Value application information EG. {Name and RelativePath}.
        private Dictionary<string, AuditInstallerConsts.AppInfo> m_excludedExcaliburApps;

        /// <summary>
        /// Every command line written into the unattend file is rooted at this drive, while files
        /// are copied and checked through the drive the caller passes in. Paths found on the
        /// mounted volume are rebased by cutting their root and combining the rest with this value,
        /// e.g. "D:\torritix\apps\sa\a.msi" becomes "c:\torritix\apps\sa\a.msi".
        /// </summary>
        private string m_mainOSDriveName;
        /// <summary>
        /// Stays null unless a USMT migration is active; PrepareOobeSystemAutoLogon and the USMT
        /// branch of BuildAppInstallerList both fail when it or its UserInfo is null.
        /// </summary>
        private  LocalUserWithPassword m_autoLogonUser = default;

        #endregion


        /// <summary>
        /// Initialize Excalibur applications that need to excluded based on "FeatureExcludeExcaliburApp" variable.
        /// </summary>
        /// <returns></returns>
        private void InitializeExcludedExcaliburApps()
        {
            // Created before any early return, so the dictionary is never null after construction;
            // an empty dictionary means nothing is excluded. Keys compare ignoring case, and
            // NeedToExclude relies on that.
            m_excludedExcaliburApps = new Dictionary<string, AuditInstallerConsts.AppInfo>(StringComparer.OrdinalIgnoreCase);

            var excaliburAppExcludedList = ((SysSettingsParser) CloudSystemSetting.GetInstace()).GetValue(SysSettingsConstants.FEATURE_OSRI_APPS_EXCLUEDED, string.Empty).Trim();
            Logger.Debug($"[OSRI_APP_INSTALLATION]: =======excaliburAppExcludedList='{excaliburAppExcludedList}'");
            
            string noExcludeApp = "[OSRI_APP_INSTALLATION]: There are no excluded Excalibur applicaitons.";
            if (string.IsNullOrWhiteSpace(excaliburAppExcludedList))
            {
                Logger.Info(noExcludeApp);
                return;
            }

            // Entries are compared exactly as split, without trimming, so a space beside a
            // separator becomes part of the type name and fails the lookup below.
            List<string> excaliburApps = excaliburAppExcludedList.Split(SysSettingsConstants.FEATURE_OSRI_APPS_EXCLUEDED_VARIABLE_SEPARATORs, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (excaliburApps == null || 0 >= excaliburApps.Count)
            {
                Logger.Info(noExcludeApp);
                return;
            }

            excaliburApps.ForEach(app =>
            {
                var appTypeList = AuditInstallerConsts.ExcludedExcaliburAppDict.Keys;
                if (appTypeList.Contains(app))
                {
                    // Add throws when the same type appears twice in the setting; nothing here
                    // catches it, so the exception leaves the constructor.
                    m_excludedExcaliburApps.Add(app, AuditInstallerConsts.ExcludedExcaliburAppDict[app]);
                }
                else
                {
                    Logger.Warn($"[OSRI Application Installation]: Invalid Excalibur application type '{app}', expected values are '{string.Join(",", appTypeList.ToList())}'");
                }
            });
            if (0 < m_excludedExcaliburApps.Count)
            {
                string excludedApp = string.Join(",", m_excludedExcaliburApps.Keys.ToList());
                Logger.Info($"[OSRI Application Installation]: Excluded Excalibur applicaitons are '{excludedApp}'.");
            }
            else
            {
                Logger.Info(noExcludeApp);
            }
        }

        #region Construction
        /// <summary>
        /// Constructor to initialize an instance of AppInstallationWrapper
        /// </summary>
        public OSRIAppInstallationWrapper()
        {
            //Possible value as examples:{"F:\","C:\"}
            m_mainOSDriveName = "c:\\";

            // Exclusions must be loaded before any copy, because CopyInstallerApps consults
            // m_excludedExcaliburApps for every file.
            InitializeExcludedExcaliburApps();

            if (USMTUtils.DataMigration.Instance.IsUSMT)
            {
                m_autoLogonUser = USMTUtils.DataMigration.Instance.GetAutoLogonUser();
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Prepare unattende elements
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <param name="InstallerSourceDir">the D:\Torritix\AppsToBeInstalled under Windows PE</param>
        /// <param name="OSDriveName">the drive name of main OS used to save the installer folders and stream of unattendXml</param>
        /// <param name="UnattendXMLSource">the final path of unattendXml</param>
        /// <param name="language">the language to set</param>
        /// <param name="ErrorMessage">the detail message when resturn fail, refer to <string></param>
        /// <returns></returns>
        public Boolean PrepareUnattendElementData(UnattendElement unattendEle, String InstallerSourceDir, String OSDriveName, String UnattendXMLSource, String language, out String ErrorMessage)
        {
            // ErrorMessage carries the only failure signal; this method returns true in every
            // path, even when PrepareAuditInstallation fails.
            ErrorMessage = String.Empty;

            PrepareLaguageOOBE(unattendEle, language);
            // The account, auto-logon and OOBE behavior steps only run for a USMT migration with
            // at least one admin user. Otherwise unattendEle.OobeBehavior keeps whatever value it
            // had, and BuildAppInstallerList still reads it when USMT is active.
            if (DataMigration.Instance.IsUSMT && DataMigration.Instance.GetAdminUsers().Count > 0)
            {
				// A fresh instance is needed because PrepareOobeBehavior does nothing when
				// OobeBehavior is null.
				unattendEle.OobeBehavior = new UnattendUtils.Components.OobeBehavior();
				PrepareOobeBehavior(unattendEle);
				PrepareUserAccountOOBE(unattendEle);
                PrepareAuditSystemAutoLogon(unattendEle);
                // OOBE-system auto logon is only configured when both account screens are hidden,
                // so PrepareOobeBehavior must have set these flags before this check.
                if (unattendEle.OobeBehavior.HideLocalAccountScreen && unattendEle.OobeBehavior.HideOnlineAccountScreens)
                {
					PrepareOobeSystemAutoLogon(unattendEle);
				}
            }

            PrepareAuditInstallation(unattendEle, InstallerSourceDir, OSDriveName, UnattendXMLSource, out ErrorMessage);

            return true;
        }

        /// <summary>
        /// Prepare parameters for audit installation based on <RunSynchronousCommand>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <param name="argInstallerSourceDir">the D:\Torritix\AppsToBeInstalled under Windows PE</param>
        /// <param name="argOSDriveName">the drive name of main OS used to save the installer folders and stream of unattendXml</param>
        /// <param name="argUnattendXMLSource">the final path of unattendXml</param>
        /// <param name="argErrorMessage">the detail message when resturn fail, refer to <string></param>
        /// <returns></returns>
        public Boolean PrepareAuditInstallation(UnattendElement unattendEle, String argInstallerSourceDir, String argOSDriveName, String argUnattendXMLSource, out String argErrorMessage)
        {
            // argErrorMessage is overwritten by each copy call and then by BuildAppInstallerList,
            // so only the last step's message reaches the caller. Copy failures are only logged
            // and do not stop the build.
            argErrorMessage = String.Empty;

            //B.copy the installers from D:\Torritix\AppsToBeInstalled\apps folder to the folder C:\torritix\apps
            //If C:\torritix\apps folder not exists, then create it
            string strTargetPath = Path.Combine(argOSDriveName, "torritix\\apps");
            if (!Directory.Exists(strTargetPath))
            {
                Directory.CreateDirectory(strTargetPath);
            }
            //Copy the exe/msi installers from App source folder to the folder C:\torritix\apps 
            int installers = 0;
            string newInstallerDupTargetPath = Path.Combine(argOSDriveName, "torritix\\apps\\dup");
            // CopyInstallerApps searches the source tree recursively and flattens every match into
            // this one target folder.
            if (CopyInstallerApps(argInstallerSourceDir, newInstallerDupTargetPath, new[] { ".exe", ".msi" }, out argErrorMessage, out installers))
            {
                if (installers == 0)
                {
                    Logger.Warn("No exe/msi app installers found in folder : " + argInstallerSourceDir);
                }
            }
            else
            {
                Logger.Warn("Copy exe/msi app installers failed.");
            }

            //Copy the zip installers from App source folder to the folder C:\torritix\apps
            string newInstallerSATargetPath = Path.Combine(argOSDriveName, @"torritix\apps\sa");
            string strAppxTargetDir = Path.Combine(argOSDriveName, @"torritix\apps\appx");
            if (CopyInstallerApps(argInstallerSourceDir, newInstallerSATargetPath, new[] { ".zip" }, out argErrorMessage, out installers))
            {
                if (installers == 0)
                {
                    Logger.Warn("No SA zip installers found in folder : " + argInstallerSourceDir);
                }
                else
                {
                    // Extraction has to come before UpdateDescriptionOfMSI, because that method
                    // searches the subfolders the extraction creates under the sa folder. Zips are
                    // only extracted when at least one was copied in this call.
                    ExtractAllFromZip(newInstallerSATargetPath, strAppxTargetDir);
                    UpdateDescriptionOfMSI(newInstallerSATargetPath);
                }
            }
            else
            {
                Logger.Warn("Copy zip app installers failed.");
            }


            // strTargetPath is scanned only for its top-level files by BuildOtherAppInstallerList;
            // the dup and sa folders are handled by their own steps in the command list.
            return BuildAppInstallerList(unattendEle, argOSDriveName, strTargetPath, newInstallerDupTargetPath, newInstallerSATargetPath, strAppxTargetDir, argUnattendXMLSource, out argErrorMessage);
        }

        /// <summary>
        /// Prepare parameters for OOBE in <OOBE>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <param name="language">the language to set</param>
        /// <returns></returns>
        public Boolean PrepareLaguageOOBE(UnattendElement unattendEle, String language)
        {
            Logger.Info("PrepareLaguageOOBE: " + language);

            // An empty language leaves every locale untouched, including the USMT locales below.
            if (string.IsNullOrEmpty(language))
            {
                return true;
            }
            try
            {
                unattendEle.SystemLocale = language;
                unattendEle.UILanguage = language;
                unattendEle.UserLocale = language;
                unattendEle.InputLocale = language;

                // Under USMT the migrated system, user and input locales replace the requested
                // language, while UILanguage keeps the requested value. Example: UserLocale
                // "en-US" with SecondInputLocale "fr-FR" gives InputLocale "en-US;fr-FR".
                if (DataMigration.Instance.IsUSMT)
                {
                    unattendEle.SystemLocale = DataMigration.Instance.CurrentMigrationConfig.SystemLocale;
                    unattendEle.UserLocale = DataMigration.Instance.CurrentMigrationConfig.UserLocale;
                    if (!String.IsNullOrWhiteSpace(DataMigration.Instance.CurrentMigrationConfig.SecondInputLocale))
                    {
                        unattendEle.InputLocale = DataMigration.Instance.CurrentMigrationConfig.UserLocale + ";" + DataMigration.Instance.CurrentMigrationConfig.SecondInputLocale;
                    }
                    else
                    {
                        unattendEle.InputLocale = DataMigration.Instance.CurrentMigrationConfig.UserLocale;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareLaguageOOBE error" + ex);
                return false;
            }
        }

        /// <summary>
        /// Prepare parameters for creating local user account in <LocalAccounts>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <returns></returns>
        public Boolean PrepareUserAccountOOBE(UnattendElement unattendEle)
        {
            try
            {
                List<LocalAccount> objLocalAccounts = new List<LocalAccount>();
                // Only users marked IsSelected become local accounts; a null MigUserInfo is
                // treated like an empty selection.
                var authorizedUserAcconts = USMTUtils.DataMigration.Instance.MigUserInfo?.Where(user => user.IsSelected)?.ToList();
                if (authorizedUserAcconts == null || authorizedUserAcconts.Count < 1)
                {
                    // Thrown only to reach the catch below, so an empty selection ends as a logged
                    // false result and LocalAccountList is left unchanged.
                    throw new ArgumentNullException("No user account was selected to create!");
                }

                foreach (var authorizedUserAcconut in authorizedUserAcconts)
                {
                    AccountPassword objPassword = new AccountPassword();
                    // An empty or null password yields a null Value, because EncryptSensitiveData
                    // returns null for empty input.
                    objPassword.Value = EncryptSensitiveData(CryptoUtils.SecureStringToString(authorizedUserAcconut.SecurePassword), "Password");
                    
                    LocalAccount localAccount = new LocalAccount();
                    localAccount.Action = "add";
                    // Description, DisplayName and Group are only set when non-empty, so empty
                    // source values leave those elements unset. Name is copied as is and can be
                    // null when UserInfo is null.
                    if (!string.IsNullOrEmpty(authorizedUserAcconut.UserInfo?.Description))
                    {
                        localAccount.Description = authorizedUserAcconut.UserInfo?.Description;
                    }
                    if (!string.IsNullOrEmpty(authorizedUserAcconut.UserInfo?.FullName))
                    {
                        localAccount.DisplayName = authorizedUserAcconut.UserInfo?.FullName;
                    }
                    if (!string.IsNullOrEmpty(authorizedUserAcconut.UserInfo?.Group))
                    {
                        localAccount.Group = authorizedUserAcconut.UserInfo?.Group;
                    }
                    localAccount.Name = authorizedUserAcconut.UserInfo?.Name;
                    localAccount.Password = objPassword;
                    objLocalAccounts.Add(localAccount);
                }

                // The list replaces any accounts already on unattendEle, and it is only assigned
                // after every account has been built.
                unattendEle.LocalAccountList = objLocalAccounts;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareUserAccountOOBE error" + ex);
                return false;
            }
        }

        /// <summary>
        /// Prepare parameters for auto logon user in <AutoLogon>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <returns></returns>
        public Boolean PrepareAuditSystemAutoLogon(UnattendUtils.UnattendElement unattendEle, AutoLogon objAutoLogon = null)
        {
            Logger.Info("PrepareAuditSystemAutoLogon start");

            try
            {
                //if objAutoLogon is null, then using current administator to auto logon on audit mode
                if (objAutoLogon == null)
                {
                    // The default audit logon uses the built-in Administrator name and sets no
                    // password.
                    objAutoLogon = new AutoLogon();
                    objAutoLogon.Username = "Administrator";
                }

                unattendEle.AutoLogon_AuditSystem = objAutoLogon;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareAuditSystemAutoLogon error" + ex);
                return false;
            }
        }

        /// <summary>
        /// Prepare parameters for auto logon user in <AutoLogon>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <param name="objAutoLogon">the auto logon settings; when null, the auto logon user of the data migration is used</param>
        /// <returns></returns>
        public Boolean PrepareOobeSystemAutoLogon(UnattendUtils.UnattendElement unattendEle, AutoLogon objAutoLogon = null)
        {
            Logger.Info("PrepareOobeSystemAutoLogon start");

            try
            {
                //if objAutoLogon is null, then using the auto logon user of the data migration
                if (objAutoLogon == null)
                {
                    objAutoLogon = new AutoLogon();

                    // Without a migration auto-logon user there is no account to log on with. This
                    // path therefore ends as a logged false, and AutoLogon_OOBESystem is left
                    // unchanged.
                    if (m_autoLogonUser == null || m_autoLogonUser.UserInfo == null) 
                    {
                        throw new ArgumentNullException("can't get valid admin user!");
                    }

                    objAutoLogon.Username = m_autoLogonUser.UserInfo.Name;

                    AccountPassword objPassword = new AccountPassword();
                    objPassword.Value = EncryptSensitiveData(CryptoUtils.SecureStringToString(m_autoLogonUser.SecurePassword), "Password");
                    objAutoLogon.Password = objPassword;
                }

                unattendEle.AutoLogon_OOBESystem = objAutoLogon;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareOobeSystemAutoLogon error" + ex);
                return false;
            }
        }

        /// <summary>
        /// Prepare parameters for OOBE status logon commands in <FirstLogonCommands>
        /// </summary>
        /// <param name="unattendEle">unattend element refer to <Unattend></param>
        /// <returns></returns>
        public Boolean PrepareOobeSystemLogonCommands(UnattendUtils.UnattendElement unattendEle)
        {
            Logger.Info("PrepareOobeSystemLogonCommands start");

            try
            {
                // Order values start at 1. Only one first-logon command is produced, and the list
                // replaces any existing LogonCommands.
                UInt32 internalIndex = 1;
                List<AsynchronousCommand> firstLogonCommandList = new List<AsynchronousCommand>();
                AsynchronousCommand objSetWallpaperCmd = new AsynchronousCommand();
                objSetWallpaperCmd.Action = "add";
                objSetWallpaperCmd.Description = "Set Wallpaper";
                objSetWallpaperCmd.Order = internalIndex++;
                objSetWallpaperCmd.CommandLine = Path.Combine(m_mainOSDriveName, "torritix\\usmt\\SetWallpaper.exe");
                firstLogonCommandList.Add(objSetWallpaperCmd);

                unattendEle.LogonCommands = firstLogonCommandList;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("PrepareOobeSystemLogonCommands error" + ex);
                return false;
            }
        }

        /// <summary>
        /// Prepare parameters for OOBE behavior in <OobeBehavior>
        /// </summary>
        /// <param name="unattendEle"></param>
        private void PrepareOobeBehavior(UnattendUtils.UnattendElement unattendEle)
        {
            // Does nothing when unattendEle or its OobeBehavior is null, so the caller must create
            // OobeBehavior first.
            if (unattendEle?.OobeBehavior != null)
            {
                // Each flag is true only when its setting text equals "true" ignoring case; any
                // other text, including "1" or "yes", gives false.
                unattendEle.OobeBehavior.HideEULAPage = ((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.HideEULAPage").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                unattendEle.OobeBehavior.HideLocalAccountScreen = ((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.HideLocalAccountScreen").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                unattendEle.OobeBehavior.HideOEMRegistrationScreen = ((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.HideOEMRegistrationScreen").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                unattendEle.OobeBehavior.HideOnlineAccountScreens = ((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.HideOnlineAccountScreens").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                unattendEle.OobeBehavior.HideWirelessSetupInOOBE = ((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.HideWirelessSetupInOOBE").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                // A non-numeric setting leaves ProtectYourPC at its previous value.
                if (int.TryParse(((SysSettingsParser) SysSosSettingsParser.GetInstace()).GetValue("oobe.ProtectYourPC"), out int val))
                {
                    unattendEle.OobeBehavior.ProtectYourPC = val;
                }

                // When privacy settings are not migrated, this overrides whatever the setting
                // supplied.
                if (!DataMigration.Instance.IncludePrivacySettings)
                {
                    unattendEle.OobeBehavior.ProtectYourPC = -1;
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Build audit installer list at the order of specific rule, then save these informations IN <RunSynchronousCommand>
        /// Below as the order:
        /// 1. Launch Audit
        /// 2. [Optional, USMT], Restore USMT, Reset Logon Count, Restore Privacy Settings, Bind MSA,
        ///    Restore Lock Screen, Restore Avatar, Restore Wallpaper, Restore WIFI Settings
        /// 3. Registry key for the UI (Ignore UI)
        /// 4. AfterImage and the appx applications
        /// 5. OOBE
        /// 6. Other exe/msi applications, Seamless Experience Settings, SupportAssist plugin
        /// 7. System Configuration, SupportAssist Patch, DUP installation
        /// 8. Clean Up USMT, Clear Installation Folder, Log System Time, Delete Reg Key
        /// </summary>
        /// <param name="unattendEle"></param>
        /// <param name="argOSDriveName"></param>
        /// <param name="argIntallerDir"></param>
        /// <param name="argDUPIntallertDir"></param>
        /// <param name="argSAIntallertDir"></param>
        /// <param name="strAppxTargetDir"></param>
        /// <param name="argUnattendXmlTargetPath"></param>
        /// <param name="argErrorMessage"></param>
        /// <returns></returns>
        private Boolean BuildAppInstallerList(UnattendUtils.UnattendElement unattendEle, String argOSDriveName, String argIntallerDir, String argDUPIntallertDir, String argSAIntallertDir, String strAppxTargetDir, String argUnattendXmlTargetPath, out String argErrorMessage)
        {
            // Returns false with argErrorMessage set when anything throws. In that case the
            // RunSynchronousCommandList on unattendEle is left unchanged, since it is only
            // assigned after the whole list is built.
            Boolean bFlag = false;
            argErrorMessage = String.Empty;

            try
            {
                string unattendXmlDisk = new FileInfo(argUnattendXmlTargetPath).Directory.Root.Name;
                //Used to set the order number in the unattendXml
                UInt32 internalIndex = 1;
                // internalIndex is the Order of the next command and must rise by exactly one per
                // command actually added. Each step increments it only together with its Add, so
                // skipped steps leave no gaps. Example: without USMT and with all tools valid,
                // Launch Audit gets 1, Ignore UI 2 and AfterImage 3.
                List<UnattendUtils.Components.RunSynchronousCommand> runSyncCommads = new List<UnattendUtils.Components.RunSynchronousCommand>();

                #region First: Launch Audit, USMT restore, user settings restore, registry key
                //Install Launch Audit
                string strLaunchAuditPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
                strLaunchAuditPath = Path.Combine(strLaunchAuditPath, "LaunchAudit.exe");
                String LaunchAuditFullName = Path.Combine(unattendXmlDisk, "torritix\\audit", "LaunchAudit.exe");
                String CustomAppFullName = Path.Combine(unattendXmlDisk, "torritix\\audit", "CustomAudit.exe");
                // Launch Audit is only added when both LaunchAudit.exe and CustomAudit.exe on the
                // unattend drive pass the signature check; no other step is gated this way.
                if(CustomLauncher.IsCustomApplicationValid(LaunchAuditFullName)
                && CustomLauncher.IsCustomApplicationValid(CustomAppFullName))
                {
                    FileInfo objPlug = new FileInfo(strLaunchAuditPath);
                    UnattendUtils.Components.RunSynchronousCommand objLaunchAudit = new UnattendUtils.Components.RunSynchronousCommand();
                    objLaunchAudit.Description = GetInstallerDescription(objPlug);
                    objLaunchAudit.Order = internalIndex++;
                    if (Utils.IsSecureErase)
                    {
                        // Switches are appended after the path in a fixed order: secure erase
                        // first, then EULA.
                        strLaunchAuditPath = strLaunchAuditPath + " " + MainOSContents.SecureEraseArgumentSwitch;
                    }
                    if (Utils.IsEulaAccepted)
                    {
                        strLaunchAuditPath = strLaunchAuditPath + " " + MainOSContents.IsEulaAcceptedArgumentSwitch;
                    }
                    objLaunchAudit.Path = strLaunchAuditPath;
                    objLaunchAudit.WillReboot = UnattendUtils.Components.WillReboot.Never;
                    runSyncCommads.Add(objLaunchAudit);
                }

                // Almost every later step depends on this one check, because those steps call
                // AuditInstaller.exe. Only Launch Audit, OOBE, System Configuration and the
                // description renaming run without it.
                Boolean IsExcaliburValid = CustomLauncher.IsCustomApplicationValid(Path.Combine(unattendXmlDisk, "torritix\\audit", "AuditInstaller.exe"));
                if (IsExcaliburValid)
                {
                    //Install USMT restore
                    if (DataMigration.Instance.IsUSMT)
                    {
                        UnattendUtils.Components.RunSynchronousCommand objUsmtRestore = new UnattendUtils.Components.RunSynchronousCommand();
                        objUsmtRestore.Description = "Restore USMT";
                        objUsmtRestore.Order = internalIndex++;
                        // A restore from an external device passes the device's unique ID;
                        // otherwise the local migration store path is rebased onto
                        // m_mainOSDriveName.
                        if (DataMigration.Instance.IsExternalDeviceUsed)
                        {
                            objUsmtRestore.Path = BuildInstallerUSMTRestoreFromUSBPath(DataMigration.Instance.ExternalDriveUniqueID);
                        }
                        else
                        {
                            objUsmtRestore.Path = BuildInstallerUSMTRestoreFromLocalPath();
                        }
                        objUsmtRestore.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objUsmtRestore);
                    }

                    //Reset logon count
                    if (DataMigration.Instance.IsUSMT)
                    {
                        UnattendUtils.Components.RunSynchronousCommand objResetLogonCnt = new UnattendUtils.Components.RunSynchronousCommand();
                        objResetLogonCnt.Description = "Reset Logon Count";
                        objResetLogonCnt.Order = internalIndex++;
                        objResetLogonCnt.Path = BuildInstallerResetLogonCountPath();
                        objResetLogonCnt.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objResetLogonCnt);
                    }

                    //Restore privacy settings
                    if (DataMigration.Instance.IsUSMT && DataMigration.Instance.IncludePrivacySettings)
                    {
                        UnattendUtils.Components.RunSynchronousCommand objRestorePrivacySettings = new UnattendUtils.Components.RunSynchronousCommand();
                        objRestorePrivacySettings.Description = "Restore Privacy Settings";
                        objRestorePrivacySettings.Order = internalIndex++;
                        objRestorePrivacySettings.Path = BuildInstallerRestorePrivacySettingsPath();
                        objRestorePrivacySettings.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objRestorePrivacySettings);
                    }

                    //Support user accounts with multiple MSAs
                    if (DataMigration.Instance.IsUSMT)
                    {
                        // Under USMT, a missing auto-logon user aborts the whole command list,
                        // even when no MSA users are selected; the catch at the end of this method
                        // handles it.
                        if(m_autoLogonUser == null || m_autoLogonUser.UserInfo == null)
                        {
                            throw new ArgumentNullException("can't get valid admin user!");
                        }
                        List<LocalUserWithPassword> selectedMSAUsers = DataMigration.Instance.GetMSAUsers();
                        if (selectedMSAUsers != null && selectedMSAUsers.Count > 0)
                        {
                            UnattendUtils.Components.RunSynchronousCommand rsCmd = new UnattendUtils.Components.RunSynchronousCommand();
                            rsCmd.Description = "Bind MSA";
                            rsCmd.Order = internalIndex++;
                            // When OOBE hides both account screens and the auto-logon admin is an
                            // MSA user, binding runs as operation 8 wrapped in operation 10
                            // instead of operation 7. unattendEle.OobeBehavior must be non-null
                            // here.
                            var isHideUserSettingsScreenForAutoLoggedAdmin = unattendEle.OobeBehavior.HideLocalAccountScreen && unattendEle.OobeBehavior.HideOnlineAccountScreens
                                                                && DataMigration.IsMSAUser(m_autoLogonUser);
                            rsCmd.Path = BuildInstallerUSMTBindMsaPath(selectedMSAUsers, isHideUserSettingsScreenForAutoLoggedAdmin);
                            rsCmd.WillReboot = UnattendUtils.Components.WillReboot.Never;
                            runSyncCommads.Add(rsCmd);
                        }


                        //Restore Lock Screen settings
                        if (DataMigration.Instance.IncludeLockScreen)
                        {
                            UnattendUtils.Components.RunSynchronousCommand objRestoreLockScreen = new UnattendUtils.Components.RunSynchronousCommand();
                            objRestoreLockScreen.Description = "Restore Lock Screen";
                            objRestoreLockScreen.Order = internalIndex++;
                            objRestoreLockScreen.Path = BuildInstallerRestoreLockScreenPath();
                            objRestoreLockScreen.WillReboot = UnattendUtils.Components.WillReboot.Never;
                            runSyncCommads.Add(objRestoreLockScreen);
                        }

                        //Restore Avatar picture
                        if (DataMigration.Instance.IncludeAvatar)
                        {
                            UnattendUtils.Components.RunSynchronousCommand objRestoreAvatar = new UnattendUtils.Components.RunSynchronousCommand();
                            objRestoreAvatar.Description = "Restore Avatar";
                            objRestoreAvatar.Order = internalIndex++;
                            objRestoreAvatar.Path = BuildInstallerRestoreAvatarPath();
                            objRestoreAvatar.WillReboot = UnattendUtils.Components.WillReboot.Never;
                            runSyncCommads.Add(objRestoreAvatar);
                        }
                        //Restore user wallpaper
                        if (DataMigration.Instance.IncludeWallPaper)
                        {
                            UnattendUtils.Components.RunSynchronousCommand objRestoreWallpapr = new UnattendUtils.Components.RunSynchronousCommand();
                            objRestoreWallpapr.Description = "Restore Wallpaper";
                            objRestoreWallpapr.Order = internalIndex++;
                            objRestoreWallpapr.Path = BuildInstallerRestoreWallpaperPath();
                            objRestoreWallpapr.WillReboot = UnattendUtils.Components.WillReboot.Never;
                            runSyncCommads.Add(objRestoreWallpapr);
                        }

                        //Restore wifi settings
                        if (DataMigration.Instance.CurrentMigrationConfig.IncludeWifi)
                        {
                            //Build protobuffer data file for wifi settings
                            string newWifiProfileDataPath = Path.Combine(argOSDriveName, @"torritix\audit\wifisettingsprofile.data");
                            // The restore step is only added when the data file exists afterwards,
                            // so a failed generation drops the Wi-Fi restore with no error.
                            WifiSettingsMigration.GenerateWifiProtoBufferFile(newWifiProfileDataPath);

                            if (File.Exists(newWifiProfileDataPath))
                            {
                                UnattendUtils.Components.RunSynchronousCommand objResetLogonCnt = new UnattendUtils.Components.RunSynchronousCommand();
                                objResetLogonCnt.Description = "Restore WIFI Settings";
                                objResetLogonCnt.Order = internalIndex++;
                                objResetLogonCnt.Path = BuildInstallerRestoreWifiSettingsPath();
                                objResetLogonCnt.WillReboot = UnattendUtils.Components.WillReboot.Never;
                                runSyncCommads.Add(objResetLogonCnt);
                            }
                        }
                    }

                    //Add Registry Key for USMT + Secure Erase Backups
                    {
                        // Added whenever AuditInstaller.exe is valid, with or without USMT; the
                        // switches tell it which of USMT, secure erase and traditional backup
                        // apply.
                        string addRegKēyForTorritixExBackups = BuildInstallerAddRegKeyPath(DataMigration.Instance.IsUSMT, Utils.IsSecureErase, Utils.IsTraditionalBackup);

                        RunSynchronousCommand rsCmd = new RunSynchronousCommand();
                        rsCmd.Description = "Ignore UI";
                        rsCmd.Order = internalIndex++;
                        //Cent#29055, [FT800]: OSRecovery: Add regkey for USMT Backup before launching Audit Installer at first time
                        rsCmd.Path = addRegKēyForTorritixExBackups;
                        rsCmd.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(rsCmd);
                    }
                }
                #endregion

                #region Second: AfterImage, Appx apps, OOBE, other apps, SupportAssist plugin
                // Installer index passed as the third argument to AuditInstaller.exe. It starts at
                // 0 and is counted separately from Order. AfterImage is always built with index 0,
                // so counting it here makes the next installer 1.
                uint uintInternalIndex = 0;//Add this value to control the number in command line
                string strSrcDir = System.IO.Path.Combine(argOSDriveName, "torritix\\audit");

                if (IsExcaliburValid)
                {
                    // The command takes the current Order; internalIndex only advances once the
                    // command is known to exist.
                    UnattendUtils.Components.RunSynchronousCommand objAfterimage = getRunSynchronousCommand(strSrcDir, "AfterImage.exe", internalIndex);
                    if (objAfterimage != null)
                    {
                        runSyncCommads.Add(objAfterimage);
                        internalIndex++;
                        uintInternalIndex++;
                    }
                }

                if (IsExcaliburValid)
                {
                    // The ref arguments are passed as (installer index, Order);
                    // BuildAppxAppInstallerList names them intIndex and intAppIndex in that order.
                    BuildAppxAppInstallerList(strAppxTargetDir, ref uintInternalIndex, ref internalIndex, ref runSyncCommads);
                }

                //Launch OOBE
                {
                    UnattendUtils.Components.RunSynchronousCommand objOobe = new UnattendUtils.Components.RunSynchronousCommand();
                    objOobe.Description = "OOBE";
                    objOobe.Order = internalIndex++;
                    // sysprep with /oobe /quit returns without rebooting, so the commands after
                    // this one still run in the same pass.
                    string strSysprepPath = Path.Combine(m_mainOSDriveName, "windows\\system32\\sysprep\\sysprep.exe");
                    strSysprepPath += " /oobe /quit";
                    objOobe.Path = "cmd /c " + strSysprepPath;
                    objOobe.WillReboot = UnattendUtils.Components.WillReboot.Never;
                    runSyncCommads.Add(objOobe);
                }

                if (IsExcaliburValid)
                {
                    // With isDup false, unsigned .exe files are skipped, but unsigned .msi files
                    // are still added.
                    BuildOtherAppInstallerList(argIntallerDir, ref uintInternalIndex, ref internalIndex, ref runSyncCommads, false);

                    string strCleanUpCustomizedHelpFilesPath = BuildInstallerDeleteHelpToolRunOncePath();

                    UnattendUtils.Components.RunSynchronousCommand objCleanUpCustomizedHelpFiles = new UnattendUtils.Components.RunSynchronousCommand();
                    objCleanUpCustomizedHelpFiles.Description = "Seamless Experience Settings";
                    objCleanUpCustomizedHelpFiles.Order = internalIndex++;
                    objCleanUpCustomizedHelpFiles.Path = strCleanUpCustomizedHelpFilesPath;
                    objCleanUpCustomizedHelpFiles.WillReboot = UnattendUtils.Components.WillReboot.Never;
                    runSyncCommads.Add(objCleanUpCustomizedHelpFiles);
                }

                if (IsExcaliburValid)
                {
                    // uintInternalIndex is post-incremented as an argument, so it advances even
                    // when no plugin command is returned.
                    UnattendUtils.Components.RunSynchronousCommand objSAPlugin = getSARunSynchronousCommand(argSAIntallertDir, internalIndex, uintInternalIndex++);
                    if (objSAPlugin != null)
                    {
                        runSyncCommads.Add(objSAPlugin);
                        internalIndex++;
                    }
                }
                #endregion

                #region Third: System Configuration
                {
                    //Install System Configuration with Order--
                    {
                        UnattendUtils.Components.RunSynchronousCommand objSystemConfiguration = new UnattendUtils.Components.RunSynchronousCommand();
                        objSystemConfiguration.Description = "System Configuration";
                        objSystemConfiguration.Order = internalIndex++;
                        // A command that returns at once; it only places a "System Configuration"
                        // entry at this point of the sequence.
                        objSystemConfiguration.Path = "cmd /c timeout /t 0";
                        objSystemConfiguration.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objSystemConfiguration);
                    }

                    //Install WinServie SupportAssist Plugin Patch with Order--
                    if (IsExcaliburValid && Directory.Exists(argSAIntallertDir))
                    {
                        // Only the first .msp found under the SA folder becomes a patch command.
                        string strWinServiceSAPatch = BuildSAPatchInstallerPath(argSAIntallertDir);
                        if (!String.IsNullOrWhiteSpace(strWinServiceSAPatch))
                        {
                            UnattendUtils.Components.RunSynchronousCommand objWinServicePatch = new UnattendUtils.Components.RunSynchronousCommand();
                            objWinServicePatch.Description = "SupportAssist Patch";
                            objWinServicePatch.Order = internalIndex++;
                            objWinServicePatch.Path = strWinServiceSAPatch;
                            objWinServicePatch.WillReboot = UnattendUtils.Components.WillReboot.Never;
                            runSyncCommads.Add(objWinServicePatch);
                        }
                    }

                    //Install all DUPs after the actual OOBE occurs
                    if (IsExcaliburValid)
                    {
                        // isDup true skips the signature check and uses the dup switches.
                        BuildOtherAppInstallerList(argDUPIntallertDir, ref uintInternalIndex, ref internalIndex, ref runSyncCommads, true);
                    }

                    //Clean up USMT with Order--
                    if (IsExcaliburValid)
                    {
                        // Added even without USMT; the work path is passed unchanged rather than
                        // rebased onto m_mainOSDriveName.
                        string strCleanUpUSMTPath = BuildInstallerDirCleanUpUSMTPath();

                        UnattendUtils.Components.RunSynchronousCommand objCleanUpUSMT = new UnattendUtils.Components.RunSynchronousCommand();
                        objCleanUpUSMT.Description = "Clean Up USMT";
                        objCleanUpUSMT.Order = internalIndex++;
                        objCleanUpUSMT.Path = strCleanUpUSMTPath;
                        objCleanUpUSMT.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objCleanUpUSMT);
                    }

                    //Clean up Installation with Order--
                    //Note: leave this step after the step of USMT claen-up
                    if (IsExcaliburValid)
                    {
                        string strCleanUpInstallationPath = BuildInstallerDirCleanUpPath();
                        UnattendUtils.Components.RunSynchronousCommand objCleanUpInstallation = new UnattendUtils.Components.RunSynchronousCommand();
                        objCleanUpInstallation.Description = "Clear Installation Folder";
                        objCleanUpInstallation.Order = internalIndex++;
                        objCleanUpInstallation.Path = strCleanUpInstallationPath;
                        objCleanUpInstallation.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objCleanUpInstallation);
                    }

                    if (IsExcaliburValid)
                    {
                        string strLogSystemTime = BuildInstallerLogSysTimePath();
                        UnattendUtils.Components.RunSynchronousCommand objLogSystemTime = new UnattendUtils.Components.RunSynchronousCommand();
                        objLogSystemTime.Description = "Log System Time";
                        objLogSystemTime.Order = internalIndex++;
                        objLogSystemTime.Path = strLogSystemTime;
                        objLogSystemTime.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objLogSystemTime);
                    }

                    if (IsExcaliburValid) 
                    {
                        string delRegKeyPath = BuildInstallerDeleteRegKeyPath();
                        UnattendUtils.Components.RunSynchronousCommand objDelRegKey = new UnattendUtils.Components.RunSynchronousCommand();
                        objDelRegKey.Description = "Delete Reg Key";
                        objDelRegKey.Order = internalIndex++;
                        objDelRegKey.Path = delRegKeyPath;
                        objDelRegKey.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runSyncCommads.Add(objDelRegKey);
                    }
                    

                    //Support Openmanager installation on Alienware machine
                    if (Utils.IsCyberel())
                    {
                        // Must stay after every Add, because it rewrites the descriptions of all
                        // commands built so far. The match ignores case, and "Torritix " holds no
                        // regex metacharacters, so it is replaced literally.
                        foreach (UnattendUtils.Components.RunSynchronousCommand runCmd in runSyncCommads)
                        {
                            string strTemp = runCmd.Description;
                            if (strTemp.IndexOf("Torritix ", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                runCmd.Description = Regex.Replace(strTemp, "Torritix ", "Alienware ", RegexOptions.IgnoreCase);
                            }
                        }
                    }

                }
                #endregion
                // Assigned only on success, and it replaces any list already on unattendEle.
                unattendEle.RunSynchronousCommandList = runSyncCommads;
                bFlag = true;
            }
            catch (Exception ex)
            {
                argErrorMessage = ex.Message;
            }


            return bFlag;
        }

        /// <summary>
        /// Build the string of installers
        /// Format:
        /// Part1: the path and name of installer, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of installer, reserved to 0
        /// Part3: the consecutive index of installer
        /// Part4: the path and name of installer file
        /// Part5: additional arguments for special installer, e.g. notepad for exe and argument for msi
        /// As an Example:
        /// c:\torritix\audit\AuditInstaller.exe 0 1 c:\torritix\apps\Launch_Audit_1.0.19.4.exe
        /// </summary>
        /// <param name="argInstallerFile"></param>
        /// <param name="argInstallerIndex"></param>
        /// <param name="isDup"></param>
        /// <returns></returns>
        private String BuildInstallerPathInUnattendXml(FileInfo argInstallerFile, UInt32 argInstallerIndex, Boolean isDup = false)
        {
            string strDriveName = m_mainOSDriveName;
            string strMainOSAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("0");
            objBuilder.Append(" ");
            objBuilder.Append(argInstallerIndex);

            //Use the installer on main OS
            string strInstallerTarget = argInstallerFile.FullName.Replace(argInstallerFile.Directory.Root.Name, strDriveName);

            if (argInstallerFile.Extension.ToLower() == ".msi")
            {
                string strInstallerLogPath = BuildInstallerLogPath(strDriveName, argInstallerFile.Name);
                objBuilder.Append(" ");
                objBuilder.Append("msiexec.exe");
                objBuilder.Append(" ");
                objBuilder.Append(String.Format("/i {0} /QN /Le {1}", strInstallerTarget, strInstallerLogPath));
            }
            else
            {
                objBuilder.Append(" ");
                objBuilder.Append(strInstallerTarget);

                //EXE args for the installers
                if (isDup)
                {
                    objBuilder.Append(" /factoryinstall /s");
                }
                else
                {
                    objBuilder.Append(" /quiet /s /norestart /install");
                }
            }
            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that add a registry key for launching Excalibur UI Launcher after BMR successfully.
        /// Format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. C:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 3 for reigstry operation
        /// Part3: the arguments that will be added to registry key, and it will be consumed when the relatve help tool is launching
        /// As an Example:
        /// Add the registr key in Saving-M3E-System scenario:
        /// C:\torritix\audit\AuditInstaller.exe 3 EXTERNAL_BOOTABLE_DEVICE USBTrue
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe 3</returns>
        private String BuildInstallerAddRegKeyPath(Boolean isUsmtBackupSucceeded = false, Boolean isSecureErase = false, Boolean isTraditionalBackupLaunched = false)
        {
            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("3");
            objBuilder.Append(" ");
            // An external boot drive takes precedence over a RAM disk, and the local mode is used
            // when neither applies. Example with USMT only: "c:\torritix\audit\AuditInstaller.exe
            // 3 LocalSOS", followed by the USMT switch.
            string strCurrentBootMode = SOSSession.IsBootDriveExternal ? SOSBootMode.ExternalSOS.ToString() : SOSSession.IsBootDriveRamDisk ? SOSBootMode.CloudSOS.ToString() : SOSBootMode.LocalSOS.ToString();
            objBuilder.Append(strCurrentBootMode);
            
            // Switches are appended in a fixed order: USMT, secure erase, traditional backup.
            if (isUsmtBackupSucceeded)
            {
                objBuilder.Append(" " + MainOSContents.USMTArgumentSwitch);
                Logger.Debug("USMT backup has been done and USMT switch '" + objBuilder.ToString() + "' will be attached to the value of registry key that will be added by command in unattend file to launch Excalibur Help tool.");
            }
            
            if(isSecureErase)
            {
                objBuilder.Append(" " + MainOSContents.SecureEraseArgumentSwitch);
                Logger.Debug("Secure Erase has been done and Secure Erase switch '" + objBuilder.ToString() + "' will be attached to the value of registry key that will be added by command in unattend file to launch Excalibur Help tool.");
            }

            if (isTraditionalBackupLaunched)
            {
                objBuilder.Append(" " + MainOSContents.TraditionalBackupArgumentSwitch);
                Logger.Debug("Traditional Backup has been done and TraditionalBackup switch '" + objBuilder.ToString() + "' will be attached to the value of registry key that will be added by command in unattend file to launch Excalibur Help tool.");
            }

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that delete the registry key for launching Launch Excalibur Help after OOBE.
        /// Format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. C:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 17 for reigstry operation
        /// As an Example:
        /// C:\torritix\audit\AuditInstaller.exe 17 
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe 17</returns>
        private String BuildInstallerDeleteRegKeyPath()
        {
            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("17");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Builds "c:\torritix\audit\AuditInstaller.exe 18", which is used for the "Seamless
        /// Experience Settings" step.
        /// </summary>
        private String BuildInstallerDeleteHelpToolRunOncePath()
        {
            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("18");

            return objBuilder.ToString();
        }
        /// <summary>
        /// Build the path that cleaning up all the file of main OS installers from '\dell\apps' folder.
        /// Format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 1 for deleting operation (15 after secure erase)
        /// As an Example:
        /// c:\torritix\audit\AuditInstaller.exe 1
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe 1</returns>
        private String BuildInstallerDirCleanUpPath()
        {
            StringBuilder objBuilder = new StringBuilder();

            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            // After a secure erase, operation 15 replaces 1.
            if (!Utils.IsSecureErase)
            {
                objBuilder.Append("1");
            }
            else
            {
                objBuilder.Append("15");
            }

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that USMT restore from Disk (e.g. UKSA,Manual) or DiskByCloud with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 5 for USMT restore
        /// Part3: the path and name of loadstate.exe, e.g. c:\torritix\usmt_tool\loadstate.exe
        /// Part4: the path and name of migration store, e.g. c:\torritix\miststore\231414123.mig
        /// As an Example:
        /// c:\torritix\audit\AuditInstaller.exe 5 d:\torritix\usmt_tool\loadstate.exe d:\torritix\miststore\231414123.mig
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerUSMTRestoreFromLocalPath()
        {
            string strDriveName = m_mainOSDriveName;
            string strAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit", "AuditInstaller.exe");
            string str18nPath = Path.Combine(strDriveName, "torritix\\usmt_tool", @"loadstate.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("5");
            objBuilder.Append(" ");
            objBuilder.Append(str18nPath);
            objBuilder.Append(" ");
            // The store path is rebased by cutting its root, e.g. "D:\torritix\miststore\x.mig"
            // becomes "c:\torritix\miststore\x.mig". A path without a root is combined as is.
            objBuilder.Append(Path.Combine(strDriveName, DataMigration.Instance.MigrationStorePath.Substring(Path.GetPathRoot(DataMigration.Instance.MigrationStorePath).Length)));

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that USMT restore from ExternalDrive with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 6 for USMT restore from external device
        /// Part3: the path and name of loadstate.exe, e.g. c:\torritix\usmt_tool\loadstate.exe
        /// Part4: the unique ID of external drive, e.g. usb_{7212A647-F850-4242-B91F-264D5F01A1EE}
        /// As an Example:
        /// c:\torritix\audit\AuditInstaller.exe 6 d:\torritix\usmt_tool\loadstate.exe usb_{7212A647-F850-4242-B91F-264D5F01A1EE}
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerUSMTRestoreFromUSBPath(String uniqueID)
        {
            string strDriveName = m_mainOSDriveName;
            string strAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit", "AuditInstaller.exe");
            string strUSMTExePath = Path.Combine(strDriveName, "torritix\\usmt_tool", @"loadstate.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("6");
            objBuilder.Append(" ");
            objBuilder.Append(strUSMTExePath);
            objBuilder.Append(" ");
            objBuilder.Append(uniqueID);

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that USMT bind MS account with below format:
        /// Part1: the path of PSTools from main OS, e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// Part2: the operation type of AuditInstaller.exe, 7 for bind ms account (8 after logon)
        /// Part3-5: the user name, ms account email, ms db agent id of each user
        /// e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// -accepteula -s c:\torritix\audit\AuditInstaller.exe 7 [user name] [email] [agent id]
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerUSMTBindMsaPath(List<LocalUserWithPassword> selectedMsaUsers, Boolean isAfterLogon = false)
        {
            string strDriveName = m_mainOSDriveName;

            //e.g. c:\torritix\audit\AuditInstaller.exe cmd
            string strAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit", "AuditInstaller.exe");
            //e.g. c:\torritix\audit\PSTools\PsExec64.exe
            string strPSToolPath = Path.Combine(strDriveName, @"torritix\audit\PSTools", "PsExec64.exe");

            StringBuilder objBuilder = new StringBuilder();
            // With isAfterLogon, the PSTools command becomes the payload of operation 10 under the
            // name "BindMSA", and the inner operation becomes 8.
            if (isAfterLogon)
            {
                objBuilder.Append(strAppInstallerPath);
                objBuilder.Append(" ");
                objBuilder.Append("10");
                objBuilder.Append(" ");
                objBuilder.Append("Bind MSA".Replace(" ", ""));
                objBuilder.Append(" ");
            }
            objBuilder.Append(strPSToolPath);
            objBuilder.Append(" -accepteula -s ");
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            if (isAfterLogon)
            {
                objBuilder.Append("8");
            }
            else
            {
                objBuilder.Append("7");
            }

            // Each user adds exactly three space-separated fields in the order name, email,
            // provider GUID.
            foreach (var currentMSAUser in selectedMsaUsers)
            {
                objBuilder.Append(" ");
                objBuilder.Append(currentMSAUser.UserInfo.Name);
                objBuilder.Append(" ");
                objBuilder.Append(currentMSAUser.UserInfo.MSAEmail);
                objBuilder.Append(" ");
                objBuilder.Append(currentMSAUser.UserInfo.MSAProviderGuid);
            }

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that reset the entry of logoncount with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 10 for running an exe
        /// Part3: the name of the command and the path and name of Reset logon counter, e.g. "c:\torritix\audit\AuditInstaller.exe 9"
        /// e.g. c:\torritix\audit\AuditInstaller.exe 10 ResetLogonCount c:\torritix\audit\AuditInstaller.exe 9
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerResetLogonCountPath()
        {
            string strAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit", "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("10");
            objBuilder.Append(" ");
            // Yields "ResetLogonCount", the label given to operation 10.
            objBuilder.Append("Reset Logon Count".Replace(" ", ""));
            objBuilder.Append(" ");
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("9");

            return objBuilder.ToString();
        }


        /// <summary>
        /// Build the path that restore user UI settings with below format:
        /// Part1: the path of PSTools from main OS, e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// Part2: the operation type of AuditInstaller.exe, 16 for restore user lock screen
        /// e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// -accepteula -s c:\torritix\audit\AuditInstaller.exe 16
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerRestoreLockScreenPath()
        {
            string strDriveName = m_mainOSDriveName;

            //e.g. c:\torritix\audit\AuditInstaller.exe cmd
            string strAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit", "AuditInstaller.exe");
            //e.g. c:\torritix\audit\PSTools\PsExec64.exe
            string strPSToolPath = Path.Combine(strDriveName, @"torritix\audit\PSTools", "PsExec64.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strPSToolPath);
            objBuilder.Append(" -accepteula -s ");
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("16");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that restore user's avatar picture with below format:
        /// Part1: the path of PSTools from main OS, e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// Part2: the operation type of AuditInstaller.exe, 11 for restore user avatar 
        /// e.g. c:\torritix\audit\PSTools\PsExec64.exe
        /// -accepteula -s c:\torritix\audit\AuditInstaller.exe 11
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerRestoreAvatarPath()
        {
            string strDriveName = m_mainOSDriveName;

            //e.g. c:\torritix\audit\AuditInstaller.exe cmd
            string strAppInstallerPath = Path.Combine(strDriveName, "torritix\\audit", "AuditInstaller.exe");
            //e.g. c:\torritix\audit\PSTools\PsExec64.exe
            string strPSToolPath = Path.Combine(strDriveName, @"torritix\audit\PSTools", "PsExec64.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strPSToolPath);
            objBuilder.Append(" -accepteula -s ");
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("11");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path in the unattend.xml that restore privacy settings
        /// Format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 10 for running an exe
        /// Part3: the name of the command, i.e. 'RestorePrivacySettings'
        /// Part4: the path and name of restore privacy settings command'
        /// As an Example:
        /// c:\torritix\audit\AuditInstaller.exe 10 RestorePrivacySettings c:\torritix\audit\AuditInstaller.exe 12
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe</returns>
        private String BuildInstallerRestorePrivacySettingsPath()
        {
            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit", "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("10");
            objBuilder.Append(" ");
            objBuilder.Append("Restore Privacy Settings".Replace(" ", ""));
            objBuilder.Append(" ");
            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("12");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that restore wifi settings with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 13 for restore wifi settings
        /// As an Example:
        /// C:\torritix\audit\AuditInstaller.exe 13
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerRestoreWifiSettingsPath()
        {
            string strDriveName = m_mainOSDriveName;

            //e.g. c:\torritix\audit\AuditInstaller.exe cmd
            string strAppInstallerPath = Path.Combine(strDriveName, @"torritix\audit");
            strAppInstallerPath = Path.Combine(strAppInstallerPath, "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("13");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that restore wallpaper user settings with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 14 for restore user wallpaper
        /// e.g. c:\torritix\audit\AuditInstaller.exe 14
        /// </summary>
        /// <returns></returns>
        private String BuildInstallerRestoreWallpaperPath()
        {
            string strDriveName = m_mainOSDriveName;

            //e.g. c:\torritix\audit\AuditInstaller.exe
            string strAppInstallerPath = Path.Combine(strDriveName, @"torritix\audit", "AuditInstaller.exe");

            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(strAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("14");

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path that cleaning up USMT working directory which used to save the non-excalibur files after USMT backup successfully.
        /// Format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 4 for cleaning up USMT
        /// Part3: the USMT working directory
        /// The path as Example 
        /// c:\torritix\audit\AuditInstaller.exe 4 [USMT working directory]
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe 4</returns>
        private String BuildInstallerDirCleanUpUSMTPath()
        {
            StringBuilder objBuilder = new StringBuilder();

            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("4");
            objBuilder.Append(" ");
            // Passed as stored, without rebasing onto m_mainOSDriveName.
            objBuilder.Append(DataMigration.Instance.USMTWorkPath);

            return objBuilder.ToString();
        }

        /// <summary>
        /// Build the path to log the system time with below format:
        /// Part1: the path and name of AuditInstaller.exe, e.g. c:\torritix\audit\AuditInstaller.exe
        /// Part2: the operation type of AuditInstaller.exe, 2 for log the system time
        /// The path as Example 
        /// c:\torritix\audit\AuditInstaller.exe 2
        /// </summary>
        /// <returns>the cmd string of AuditInstaller.exe 2</returns>
        private String BuildInstallerLogSysTimePath()
        {
            StringBuilder objBuilder = new StringBuilder();

            string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
            strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

            objBuilder.Append(strMainOSAppInstallerPath);
            objBuilder.Append(" ");
            objBuilder.Append("2");

            return objBuilder.ToString();
        }

        #endregion

        #region Helper functions

        private String BuildInstallerLogPath(string argMainOSDriveName, string argInstallerName)
        {
            string strInstallerLogPath;
            string strInstallerFullName;

            strInstallerFullName = Path.Combine(argMainOSDriveName, "torritix\\apps\\logs");
            strInstallerLogPath = Path.Combine(strInstallerFullName, argInstallerName);
            // Example: "a.msi" on "c:\" gives "c:\torritix\apps\logs\a.msi.log". The extension is
            // kept, so an .msi and an .msp with the same base name get separate logs.
            strInstallerLogPath = strInstallerLogPath + ".log";

            return strInstallerLogPath;
        }

        private String GetInstallerDescription(FileInfo argInstallerFile)
        {
            String strTemp = String.Empty;
            int iPos = argInstallerFile.Name.LastIndexOf('.');

            // iPos > 0 keeps a name whose only dot is its first character whole, e.g. ".cfg" stays
            // ".cfg"; "a.b.exe" becomes "a.b".
            if (iPos > 0)//If not found, index return -1
            {
                strTemp = argInstallerFile.Name.Substring(0, iPos);//Remove "." and "extension" from file name for the installer's description
            }
            else
            {
                strTemp = argInstallerFile.Name;
            }
            //For some apps which's name should be changed for OSR. eg:Support Assist
            string[] installer_Description_List = AuditInstallerConsts.APPS_INSTALLER_Description_Dicts.Keys.ToArray();
            // Renames known installers by base name; UpdateDescriptionOfMSI adds keys to this
            // dictionary at runtime.
            if (installer_Description_List.Contains(strTemp))
            {
                strTemp = AuditInstallerConsts.APPS_INSTALLER_Description_Dicts[strTemp];
            }

            // An empty description makes BuildOtherAppInstallerList skip the file, so these two
            // installers are only listed when the WinreTools partition exists.
            if (!OSRIPartitionWrapper.HasPartition(PartitionType.WinreTools))
            {
                //Cent#30017, [FT800][Torritix Update Package (DUP)] - Torritix Update Package Description shows as installation command in the Audit Install Progress Screen after OSR launched with ERSC
                //Cent#30027, [FT800][SupportAssist] - SA Plugin Description shows as the installation command details in the Audit Install Progress Screen after OSR launched with ERSC
                if (MainOSContents.WinServiceAppName.CompareTo(strTemp) == 0 || MainOSContents.SAUpdatePluginName.CompareTo(strTemp) == 0)
                {
                    return string.Empty;
                }
            }

            //The "Description" can't be more than 75 chars in unattend.xml
            if (strTemp.Length > 75)
            {
                // The result can reach 78 characters with the ellipsis, e.g. an 80-character name
                // becomes its first 75 characters plus "...".
                return (strTemp.Substring(0, 75) + "...");
            }

            return strTemp;
        }


		/// <summary>
		/// True only when appType is configured, the file's directory ends with that type's
		/// RelativePath, and the file name equals the configured Name, with both comparisons
		/// ignoring case. An empty name or directory never excludes.
		/// </summary>
		private bool NeedToExclude(string fileName, string directoryName, string appType)
		{
			if(string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(directoryName))
			{
				return false;
            }

            // Keys.Contains uses the dictionary's own comparer, so the type match ignores case.
            if(m_excludedExcaliburApps == null || 0 >= m_excludedExcaliburApps.Count || !m_excludedExcaliburApps.Keys.Contains(appType) )
			{
				return false;
            }

            if(!directoryName.EndsWith(m_excludedExcaliburApps[appType].RelativePath, StringComparison.OrdinalIgnoreCase))
			{
				return false;
            }

            return string.Equals(fileName, m_excludedExcaliburApps[appType].Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks the three known types in turn; any match excludes the file.
        /// </summary>
        private bool NeedToExclude(FileInfo objFile)
        {
            if (m_excludedExcaliburApps == null || 0 >= m_excludedExcaliburApps.Count)
            {
                return false;
            }

            var name = objFile.Name;
			var path = objFile.DirectoryName;
            return NeedToExclude(name, path, ExcaliburAppType.Agent) ||
                                  NeedToExclude(name, path, ExcaliburAppType.Plugin) ||
                                  NeedToExclude(name, path, ExcaliburAppType.Helper);
        }

        /// <summary>
        /// Copy app installers from one folder to another with specific installer type
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinatePath"></param>
        /// <param name="extensions"></param>
        /// <param name="errorMessage"></param>
        /// <param name="installers"></param>
        /// <returns></returns>
        private bool CopyInstallerApps(string sourcePath, string destinatePath, string[] extensions, out string errorMessage, out int installers)
        {
            // Returns true with zero installers when the source is missing or no extensions are
            // given. The first failed copy stops the whole walk, including parent levels, and
            // returns false with that file's message.
            errorMessage = string.Empty;
            installers = 0;

            if (!Directory.Exists(sourcePath) || extensions.Length == 0)
            {
                return true;
            }

            string[] files = Directory.GetFiles(sourcePath);
            if (files != null)
            {
                for (var i = 0; i < files.Length; i++)
                {
                    var file = new FileInfo(files[i]);

					// Exclusion is checked before the extension, so an excluded file is never
					// copied, whatever its type.
					if (NeedToExclude(file))
					{
						Logger.Info($"[OSRI]: Excalibur application installer { file.Name } is excluded.");
						continue;
					}

                    foreach (var ext in extensions)
                    {
                        // Only the file side is lower-cased, so extensions must be given in lower
                        // case with the dot, e.g. ".msi".
                        if (ext == file.Extension.ToLower())
                        {
                            // Files from all subfolders land in the same flat folder, so two
                            // installers with the same name map to one target path.
                            var destFile = Path.Combine(destinatePath, file.Name);
                            if (FileUtils.CopyFileQuietly(file.FullName, destFile))
                            {
                                Logger.Info($"Installer {file.Name} was copied to {destinatePath}.");
                                installers++;
                            }
                            else
                            {
                                errorMessage = $"Failed to copy installer app {file.Name} to folder {destinatePath}.";
                                return false;
                            }
                        }
                    }
                }
            }

            string[] directories = Directory.GetDirectories(sourcePath);
            // The recursion passes the same destination, which flattens the tree; the installer
            // counts of the subfolders are added up.
            for (var i = 0; i < directories.Length; i++)
            {
                var results = 0;
                if (CopyInstallerApps(directories[i], destinatePath, extensions, out errorMessage, out results))
                {
                    installers += results;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Get drive name of audit installer partitions that ready to implement, like 'C: or D:'
        /// </summary>
        /// <param name="intTargetDiskNumber"></param>
        /// <param name="argMainOSDriveName"></param>
        /// <param name="argErrorMessage"></param>
        /// <returns></returns>
        private Boolean DetermineMainOSDriveName(Int32 intTargetDiskNumber, out string argMainOSDriveName, out string argErrorMessage)
        {
            Boolean bFlag = false;
            argErrorMessage = String.Empty;
            argMainOSDriveName = String.Empty;

            //Now the drive name should be mapped as: 'C: or D:'
            //Init ASCII code for OS drive name
            const Int32 initDriveNameIndex = 67;

            // Starts at 67, since (char)67 is 'C', and adds one per counted partition. Example:
            // one counted partition on disk 0 with target disk 1 gives 68, i.e. "D:\".
            Int32 currentDriveNameIndex = initDriveNameIndex;

            String strEFIPartitionType = "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7";

            //The target partition is a GPT partition
            strEFIPartitionType = "{" + strEFIPartitionType.ToUpper() + "}";

            try
            {
                List<MSFT_PARTITION> objPartitionList = MSFT_PARTITION.GetInstances();

                // MBR partitions count only when active, and GPT partitions only when their type
                // matches the braced upper-case GUID. In both cases the partition must be on a
                // disk numbered below the target.
                foreach (MSFT_PARTITION objPartition in objPartitionList)
                {
                    //Handle the MBR partition
                    if (String.IsNullOrEmpty(objPartition.GptType))
                    {
                        if (objPartition.IsActive)
                        {
                            if (objPartition.DiskNumber < intTargetDiskNumber)
                            {
                                currentDriveNameIndex += 1;
                            }
                        }
                    }
                    else//Handle the GPT partition
                    {
                        if (objPartition.DiskNumber < intTargetDiskNumber)
                        {
                            if (objPartition.GptType.ToUpper().Equals(strEFIPartitionType))
                            {
                                currentDriveNameIndex += 1;
                            }
                        }
                    }
                }
                argMainOSDriveName = ((char)currentDriveNameIndex).ToString() + ":\\";
                Logger.Info(string.Format("The drive name of main OS volume was determined as {0}.", argMainOSDriveName));
                bFlag = true;
            }
            catch (Exception ex)
            {
                argErrorMessage = ex.Message;
            }
            return bFlag;
        }

        /// <summary>
        /// Build the app installer list with search target file for *.exe/*.msi of src folder and add them as unattend.xml command
        /// </summary>
        /// <param name="argIntallerDir"></param>
        /// <param name="intIndex"></param>
        /// <param name="intAppIndex"></param>
        /// <param name="runsynccmds"></param>
        /// <param name="isDup"></param>
        private void BuildOtherAppInstallerList(String argIntallerDir, ref UInt32 intIndex, ref UInt32 intAppIndex, ref List<UnattendUtils.Components.RunSynchronousCommand> runsynccmds, Boolean isDup = false)
        {
            if (!Directory.Exists(argIntallerDir))
            {
                return;
            }
            // Only top-level files are read, and every extension is a candidate.
            string[] files = Directory.GetFiles(argIntallerDir);
            for (var i = 0; i < files.Length; i++)
            {
                var file = new FileInfo(files[i]);

                // A file is skipped when its description is empty, or when a command already built
                // has a path containing that description, so an installer whose name already
                // appears in an earlier command line is not added again.
                if (!String.IsNullOrEmpty(GetInstallerDescription(file)) &&
                     !runsynccmds.Exists(p => p.Path.Contains(GetInstallerDescription(file))))
                {
                    if (!isDup)
                    {
                        if (!CustomLauncher.IsCustomApplicationValid(file.FullName))
                        {
                            Logger.Info(string.Format("The file {0} does not pass the signature verification.", file.FullName));
                            if (String.Compare(".msi", Path.GetExtension(file.FullName), true) != 0)
                            {
                                Logger.Info(string.Format("Skip the file {0}, as it fails in the signature verification and it is not a *.msi installer.", file.FullName));
                                continue;
                            }
                        }
                    }
                   
                    var installSyntax = BuildInstallerPathInUnattendXml(file, intIndex, isDup);
                    UnattendUtils.Components.RunSynchronousCommand runCmd = new UnattendUtils.Components.RunSynchronousCommand();
                    runCmd.Description = GetInstallerDescription(file);
                    // intAppIndex is the Order and intIndex the installer index; both advance
                    // together, and only when a command is added.
                    runCmd.Order = intAppIndex;
                    runCmd.Path = installSyntax;
                    runCmd.WillReboot = UnattendUtils.Components.WillReboot.Never;
                    runsynccmds.Add(runCmd);
                    intAppIndex++;
                    intIndex++;
                }
            }
        }

        //Build support assist plugin patch installer path
        private string BuildSAPatchInstallerPath(string argIntallerDir)
        {
            string driveName = m_mainOSDriveName;
            // Searches the whole SA tree and stops at the first .msp in enumeration order; returns
            // empty when there is none.
            var files = Directory.GetFiles(argIntallerDir, @"*", SearchOption.AllDirectories);

            foreach (var fileName in files)
            {
                var fileInfo = new FileInfo(fileName);
                if (@".msp" == fileInfo.Extension.ToLower())
                {
                    var pathInfo = new StringBuilder();
                    var logPath = BuildInstallerLogPath(driveName, fileInfo.Name);
                    // The root is swapped for m_mainOSDriveName, as in
                    // BuildInstallerPathInUnattendXml.
                    var filePath = fileInfo.FullName.Replace(fileInfo.Directory.Root.Name, driveName);
                    pathInfo.Append(@"msiexec.exe");
                    pathInfo.Append(@" ");
                    pathInfo.Append(String.Format("/p {0} /QN /Le {1}", filePath, logPath));
                    return pathInfo.ToString();
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Build the app installer list with search target file according to provxml installation define file
        /// </summary>
        /// <param name="strAppxTargetDir"></param>
        /// <param name="intIndex"></param>
        /// <param name="intAppIndex"></param>
        /// <param name="runsynccmds"></param>
        private void BuildAppxAppInstallerList(string strAppxTargetDir, ref UInt32 intIndex, ref UInt32 intAppIndex, ref List<UnattendUtils.Components.RunSynchronousCommand> runsynccmds)
        {
            if (!Directory.Exists(strAppxTargetDir))
            {
                Logger.Warn("OSRIAppInstallationWrapper BuildAppxAppInstallerList, directory not exist.");
                return;
            }

            try
            {
                AppxProvxmlParameter apx = new AppxProvxmlParameter();
                DISMAppxParameter objDismParam = new DISMAppxParameter();

                DirectoryInfo objAppxSrcDirInfo = new DirectoryInfo(strAppxTargetDir);
                // provxml files are searched in all subfolders of the appx folder; each file that
                // deserializes can yield one install command.
                IEnumerable<FileInfo> enumExistProvxmlListOnMainOS = objAppxSrcDirInfo.EnumerateFiles("*" + apx.ProvxmlFileSuffix, SearchOption.AllDirectories);
                if (enumExistProvxmlListOnMainOS.Count() <= 0)
                {
                    Logger.Warn("OSRIAppInstallationWrapper BuildAppxAppInstallerList, can not find any .provxml files!");
                    return;
                }

                List<Wapprovisioningdoc> listDeserializedAppObject = DeserializeProvxmlFile(enumExistProvxmlListOnMainOS);
                if (listDeserializedAppObject == null || listDeserializedAppObject.Count() <= 0)
                {
                    Logger.Warn("OSRIAppInstallationWrapper BuildAppxAppInstallerList, can not find deserialized .provxml objects!");
                    return;
                }

                for (int i = 0; i < listDeserializedAppObject.Count(); ++i)
                {
                    string strInstlPackPathCmd = null;
                    string strLicensePathCmd = null;
                    string strDependencyPackagesPathCmd = null;
                    // A document without parameters is logged and skipped.
                    List<Parm> listInstallationParms = listDeserializedAppObject[i]?.Characteristic?.SubCharacteristic?.Parm;
                    if (listInstallationParms == null || listInstallationParms.Count() <= 0)
                    {
                        Logger.Warn(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, the parm collection of {0} is null or empty.", listDeserializedAppObject[i]));
                        continue;
                    }

                    // Folder of the provxml, used for the fallback searches for the package and
                    // the license.
                    DirectoryInfo objDirect = new DirectoryInfo(Path.GetDirectoryName(listDeserializedAppObject[i].ProvxmlFullName));

                    foreach (Parm itemParm in listInstallationParms)
                    {
                        // Parameters with a null or blank value are skipped one by one; the rest
                        // of the document is still read.
                        if (itemParm == null || string.IsNullOrWhiteSpace(itemParm.Value))
                        {
                            Logger.Warn(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, the {0} definition invalid!", listDeserializedAppObject[i].ProvxmlFullName));
                            continue;
                        }

                        if (itemParm.Name.Equals(apx.AppXPath_Parm, StringComparison.OrdinalIgnoreCase))
                        {
                            // Found by file name anywhere under the appx folder, with the first
                            // .appxbundle beside the provxml as fallback. When neither exists, the
                            // Substring call below throws and the outer catch ends the whole
                            // method, so the remaining provxml files are not processed.
                            string strAppxPathInMounted = (objAppxSrcDirInfo.EnumerateFiles(Path.GetFileName(itemParm.Value), SearchOption.AllDirectories)?.FirstOrDefault()?.FullName ??
                                                          objDirect.EnumerateFiles("*.appxbundle", SearchOption.TopDirectoryOnly)?.FirstOrDefault()?.FullName);
                            string strAppxPathInMainOS = Path.Combine(m_mainOSDriveName, strAppxPathInMounted.Substring(Path.GetPathRoot(strAppxPathInMounted).Length));
                            strInstlPackPathCmd = objDismParam.PackagePathCmd + strAppxPathInMainOS;
                            continue;
                        }

                        if (itemParm.Name.Equals(apx.LicensePath_Parm, StringComparison.OrdinalIgnoreCase))
                        {
                            // Without a license file, the command uses SkipLicenseCmd further
                            // down.
                            string strLicensePathInMounted = (objAppxSrcDirInfo.EnumerateFiles(Path.GetFileName(itemParm.Value), SearchOption.AllDirectories)?.FirstOrDefault()?.FullName ??
                                                              objDirect.EnumerateFiles("*.xml", SearchOption.TopDirectoryOnly)?.FirstOrDefault()?.FullName);
                            if (strLicensePathInMounted != null)
                            {
                                string strLicensePathInMainOS = Path.Combine(m_mainOSDriveName, strLicensePathInMounted.Substring(Path.GetPathRoot(strLicensePathInMounted).Length)); 
                                strLicensePathCmd = objDismParam.LicensePathCmd + strLicensePathInMainOS; 
                            }
                            continue;
                        }

                        if (itemParm.Name.Equals(apx.DependencyPackages_Parm, StringComparison.OrdinalIgnoreCase))
                        {
                            string[] strDependencyPathsInMounted = itemParm.Value.Split(apx.DependencyPackageSparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            if (strDependencyPathsInMounted.Length == 0)
                            {
                                Logger.Info(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, {0} does not exist dependency package definition!", listDeserializedAppObject[i].ProvxmlFullName));
                                // This is break, not continue: any parameters after this one in
                                // the same provxml are ignored.
                                break;
                            }
                            foreach (string itemAppName in strDependencyPathsInMounted)
                            {
                                // A dependency missing on disk makes FirstOrDefault return null,
                                // and the exception ends the whole method through the outer catch.
                                // Each dependency found adds one more DependencyPackagePath
                                // segment.
                                string fileNameInMounted = objAppxSrcDirInfo.EnumerateFiles(itemAppName + apx.AppxFileSuffix, SearchOption.AllDirectories).FirstOrDefault().FullName;
                                string strDependencyPathInMainOS = Path.Combine(m_mainOSDriveName, fileNameInMounted.Substring(Path.GetPathRoot(fileNameInMounted).Length));
                                strDependencyPackagesPathCmd = strDependencyPackagesPathCmd + objDismParam.DependencyPackagePath + strDependencyPathInMainOS;
                            }
                            continue;
                        }

                        Logger.Debug(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, Parm name:{0} this value is not handled.", itemParm.Name));
                    }

                    // A provxml without an AppXPath parameter yields no command.
                    if (!string.IsNullOrEmpty(strInstlPackPathCmd))
                    {
						if(string.IsNullOrEmpty(strLicensePathCmd))
						{
							strLicensePathCmd = objDismParam.SkipLicenseCmd;
                        }

                        string strAppxInstallCmd = objDismParam.InstallSyntaxHead + strInstlPackPathCmd + strDependencyPackagesPathCmd + strLicensePathCmd + objDismParam.InstallSyntaxTail;
                        Logger.Info(string.Format("Appx app installation command is:{0}", strAppxInstallCmd));

                        string strAppxFileName = GetAppxFileNameByProvxml(listDeserializedAppObject[i].ProvxmlFullName);

                        // The unattend entry runs this batch file rather than the DISM command
                        // itself.
                        string strBatchCommand = GetInstallAppxBatchCmd(strAppxTargetDir, strAppxFileName, strAppxInstallCmd);
                        if (string.IsNullOrWhiteSpace(strBatchCommand))
                        {
                            Logger.Warn(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, executable command of {0} generating failed.", listDeserializedAppObject[i]));
                            continue;
                        }

                        string strMainOSAppInstallerPath = Path.Combine(m_mainOSDriveName, "torritix\\audit");
                        strMainOSAppInstallerPath = Path.Combine(strMainOSAppInstallerPath, "AuditInstaller.exe");

                        var objBuilder = new StringBuilder();
                        objBuilder.Append(strMainOSAppInstallerPath);
                        objBuilder.Append(" ");
                        objBuilder.Append("0");
                        objBuilder.Append(" ");
                        objBuilder.Append(intIndex);
                        // The installer index advances before the length check, so a command
                        // skipped for length still consumes an index. Order (intAppIndex) only
                        // advances when a command is added.
                        intIndex++;
                        objBuilder.Append(" " + strBatchCommand);
                        Logger.Debug(string.Format("Appx app:{0} installation command in unattend.xml is:{1}", strAppxFileName, objBuilder.ToString()));

                        if (objBuilder.Length > 259)//LPWSTR type can not be more than 260 chars(count also containing '\0');
                        {
                            Logger.Warn(string.Format("The command line length of install appx app exceeds the maximum length(){0} of <Path> in unattend.xml, and this command is:{1}", 259, objBuilder.ToString()));
                            continue;
                        }

                        UnattendUtils.Components.RunSynchronousCommand objAppx = new UnattendUtils.Components.RunSynchronousCommand();
                        objAppx.Description = strAppxFileName;
                        // When the provxml's folder name is a key in
                        // APPS_INSTALLER_Description_Dicts, it overrides the AUMID-based
                        // description.
                        var name = new FileInfo(listDeserializedAppObject[i].ProvxmlFullName)?.Directory?.Name;
						if(AuditInstallerConsts.APPS_INSTALLER_Description_Dicts.Keys.Contains(name))
						{
							objAppx.Description = AuditInstallerConsts.APPS_INSTALLER_Description_Dicts[name];
						}
						objAppx.Order = intAppIndex;
                        objAppx.Path = objBuilder.ToString();
                        objAppx.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        runsynccmds.Add(objAppx);

                        intAppIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("OSRIAppInstallationWrapper BuildAppxAppInstallerList, exception detail is {0}", ex.ToString()));
                return;
            }
        }

        /// <summary>
        /// Obtain an available app package name from AUMIDs.ini
        /// </summary>
        /// <param name="provxmlPath">Installation configuration file</param>
        /// <returns></returns>
        private string GetAppxFileNameByProvxml(string provxmlPath)
        {
            // Falls back to UnknownPreInstalldApp when the file is missing, too long or
            // unreadable.
            AppxProvxmlParameter apx = new AppxProvxmlParameter();
            string strAppxFileName = apx.UnknownPreInstalldApp;
            string strAUMIDsIniPath = Path.Combine(Path.GetDirectoryName(provxmlPath), apx.AUMIDsFileName);
            if (!File.Exists(strAUMIDsIniPath))
            {
                Logger.Warn(string.Format("The AUMIDs file:{0} does not exist.", strAUMIDsIniPath));
                return strAppxFileName;
            }

            try
            {
                byte[] buffers = null;
                using (FileStream objFileStream = new FileStream(strAUMIDsIniPath, FileMode.Open))
                {
                    // Files over 259 bytes are not read at all. The text after the last '!' is
                    // kept, e.g. "Pkg_abc!MyApp" gives "MyApp"; text without '!' is used whole.
                    if(objFileStream.Length <= 259)//LPWSTR type can not be more than 260 chars(count also containing '\0');
                    {
                        buffers = new byte[objFileStream.Length];
                        objFileStream.Read(buffers, 0, buffers.Length);
                        strAppxFileName = Encoding.Default.GetString(buffers).Trim();
                        int iSpearator = strAppxFileName.LastIndexOf("!");
                        if (iSpearator != -1)
                        {
                            strAppxFileName = strAppxFileName.Substring(iSpearator + 1);
                        }
                    }
                    else
                    {
                        Logger.Warn("The appx file name in " + strAUMIDsIniPath + " exceeds maximum length.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("OSRIAppInstallationWrapper GetAppxFileNameByProvxml, failed to obtain file name by {0}, exception detail is {1}", strAUMIDsIniPath, ex.ToString()));
            }

            return strAppxFileName;
        }

        /// <summary>
        /// Generate command file to install appx app and store it under specified path 
        /// </summary>
        /// <param name="batSavedPath">The path where the batch files will be saved, the directory corresponds to the Torritix app folder</param>
        /// <param name="appxFileName">The appx app name to ensure the uniqueness of the generated file</param>
        /// <param name="batContent">Install appp command</param>
        /// <returns>Path of batch file on the main OS drive</returns>
        private string GetInstallAppxBatchCmd(string batSavedPath, string appxFileName, string batContent)
        {
            if (!Directory.Exists(batSavedPath))
            {
                Logger.Warn("OSRIAppInstallationWrapper GetInstallAppxBatchCmd, " + batSavedPath + " directory that will be saved batch file does not exist.");
                return null;
            }


            // A new GUID is used as the name when the appx name is empty or not a valid file name,
            // so the batch file can still be written.
            string strAppxFileName = Guid.NewGuid().ToString();
            if (string.IsNullOrWhiteSpace(appxFileName) || appxFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Logger.Warn("OSRIAppInstallationWrapper GetInstallAppxBatchCmd, The file name of " + appxFileName + " have invalid characters.");
            }
            else
            {
                strAppxFileName = appxFileName;
            }
            Logger.Debug("The appx app name is:" + strAppxFileName);

            DISMAppxParameter app = new DISMAppxParameter();
            string batchFilePath = Path.Combine(batSavedPath, strAppxFileName + app.BatchInstall_Suffix);
            try
            {
                Logger.Info("The content of batch file is:" + batContent);
                File.WriteAllText(batchFilePath, batContent);
                // The returned path is rebased onto m_mainOSDriveName; null means the folder is
                // missing or the write failed.
                return Path.Combine(m_mainOSDriveName, batchFilePath.Substring(Path.GetPathRoot(batchFilePath).Length));
            }
            catch (Exception ex)
            {
                Logger.Error("OSRIAppInstallationWrapper GetInstallAppxBatchCmd, generating batch file in " + batchFilePath + " failed, exception detail is " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Update Description identification of *.msi apps
        /// </summary>
        /// <param name="srcPath"></param>
        /// <returns></returns>
        private bool UpdateDescriptionOfMSI(string srcPath)
        {
            if (!Directory.Exists(srcPath))
            {
                Logger.Warn("Update the description of .msi apps, directory is not exist!");
                return false;
            }

            try
            {
                var directoryInfo = new DirectoryInfo(srcPath);
                // Only the first .msi of each top-level subfolder is handled; the break ends the
                // search in that subfolder.
                foreach (var subDirectory in directoryInfo.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                {
                    Logger.Info("The directory currently being searching:" + subDirectory.FullName + "...");
                    foreach (var fileInfo in subDirectory.EnumerateFiles(@"*.msi", SearchOption.AllDirectories))
                    {
                        Logger.Info("The description of " + fileInfo.FullName + " will be updated.");
                        if (AuditInstallerConsts.APPS_INSTALLER_Description_Dicts.Keys.Contains(subDirectory.Name))
                        {
                            string descp = AuditInstallerConsts.APPS_INSTALLER_Description_Dicts[subDirectory.Name];
                            // The static dictionary is changed in place: the entry keyed by the
                            // folder name moves to the msi base name, so GetInstallerDescription
                            // later finds it by file name. The change lasts for the process, and a
                            // later call finds nothing left under the folder name. If the base
                            // name is already a key, Add throws and the catch ends the update with
                            // false.
                            AuditInstallerConsts.APPS_INSTALLER_Description_Dicts.Remove(subDirectory.Name);
                            AuditInstallerConsts.APPS_INSTALLER_Description_Dicts.Add(Path.GetFileNameWithoutExtension(fileInfo.Name), descp);
                            break;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(@"Update the description of .msi apps, exception is:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Extract all contents from each * .zip file.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="appxDestPath"></param>
        /// <returns></returns>
        private bool ExtractAllFromZip(string sourcePath, string appxDestPath)
        {
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    Logger.Warn("AuditUtils ExtractAllFromZip, " + sourcePath + " directory does not exist!");
                    return false;
                }
                DirectoryInfo objZipSrcDirInfo = new DirectoryInfo(sourcePath);
                var fileInfos = objZipSrcDirInfo.EnumerateFiles(@"*.zip");
                foreach (FileInfo fileInfo in fileInfos)
                {
                    try
                    {
                        ZipCompress compress = new ZipCompress();
                        string destinateName = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                        // Each zip is extracted into a folder named after it next to the zip, e.g.
                        // "a.zip" into "a".
                        string tmpDestinateFolder = Path.Combine(sourcePath, destinateName);
                        compress.ExtractZipFile(fileInfo.FullName, tmpDestinateFolder, true);
                        var appx = new AppxProvxmlParameter();
                        // Only extracts that hold a provxml are copied to the appx folder and then
                        // removed. Other extracts stay under the sa folder, where the later .msi
                        // and .msp searches find them.
                        if (Directory.EnumerateFiles(tmpDestinateFolder, "*" + appx.ProvxmlFileSuffix, SearchOption.AllDirectories).Count() > 0)
                        {
                            string desintateFolder = Path.Combine(appxDestPath, Path.GetFileName(tmpDestinateFolder));
                            if (!FileUtils.CopyDirectory(tmpDestinateFolder, desintateFolder))
                            {
                                // A failed copy is only logged; the temporary folder is deleted
                                // anyway.
                                Logger.Warn("AuditUitls ExtractAllFromZip, failed copy " + tmpDestinateFolder + " to " + desintateFolder + "!");
                            }
                            FileUtils.DeleteDirQuietly(tmpDestinateFolder, true);
                        }
                    }
                    catch (Exception ex)
                    { 
                        // A bad zip is logged and skipped; the method still returns true.
                        Logger.Warn(string.Format("AuditUtils ExtractAllFromZip, encountered an error when extract file:{0}, exception detail is {1}", fileInfo.FullName, ex.ToString()));
                        continue;
                    }
                }
                Logger.Info("AuditUtils ExtractAllFromZip, extract zip file success!");
            }
            catch (Exception ex)
            {
                Logger.Error("AuditUtils ExtractAllFromZip, exception is " + ex.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Deserialize from given xml files to provxml object
        /// </summary>
        /// <param name="provxmlFiles"></param>
        /// <returns></returns>
        private List<Wapprovisioningdoc> DeserializeProvxmlFile(IEnumerable<FileInfo> provxmlFiles)
        {
            if (provxmlFiles == null || provxmlFiles.Count() <= 0)
            {
                Logger.Warn("AuditUtils DeserializeProvxmlFile, There is not exist .provxml files to deserialize!");
                return null;
            }

            List<Wapprovisioningdoc> listDeserializedObject = new List<Wapprovisioningdoc>();
            foreach (var itemInstallationConfigFile in provxmlFiles)
            {
                // Files that fail to deserialize are left out. ProvxmlFullName is set so later
                // steps can find the files beside each provxml.
                Wapprovisioningdoc objWapprovisioningdoc = XMLHelper.Deserialize<Wapprovisioningdoc>(itemInstallationConfigFile.FullName);
                if (objWapprovisioningdoc != null)
                {
                    listDeserializedObject.Add(objWapprovisioningdoc);
                    objWapprovisioningdoc.ProvxmlFullName = itemInstallationConfigFile.FullName;
                }
                else
                {
                    Logger.Warn(string.Format("AuditUtils DeserializeProvxmlFile, Failed to deserialize {0}!", itemInstallationConfigFile));
                }
            }

            return listDeserializedObject;
        }
        #endregion

        #region common methods

        /// <summary>
        /// Produces the form Windows Setup accepts for a hidden password: Base64 of the UTF-16LE
        /// text of the password followed by the element name. Example: "ab" with "Password" gives
        /// the 20 bytes of "abPassword" and a 28-character Base64 string. Empty or null input
        /// returns null.
        /// </summary>
        public static string EncryptSensitiveData(string pwd, string suffix = "Password")
        {
            if (string.IsNullOrEmpty(pwd))
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(pwd);
            byte[] encbuff = System.Text.Encoding.Unicode.GetBytes(sb.Append(suffix).ToString());

            sb.Clear();

            // Convert the bytes to a printable string
            return Convert.ToBase64String(encbuff);
        }

        /// <summary>
        /// Get run synchronous command by the specific app name, such as "AfterImage.exe"
        /// </summary>
        /// <param name="installDir"></param>
        /// <param name="appName"></param>
        /// <param name="index"></param>
        private UnattendUtils.Components.RunSynchronousCommand getRunSynchronousCommand(string installDir, string appName, UInt32 index)
        {
            // Takes the first match found in any subfolder; an unsigned file yields null, just
            // like a missing one. The installer index in the command line is always 0.
            if (!Directory.Exists(installDir))
            {
                Logger.Warn("OSRIAppInstallationWrapper getRunSynchronousCommand(string, string, unit), " + installDir + " was not found.");
                return null;
            }

            string strInstallerPath = string.Empty;

            try
            {
                string[] files = Directory.GetFiles(installDir, appName, SearchOption.AllDirectories);
                if (files == null || files.Length == 0)
                {
                    Logger.Warn(string.Format("OSRIAppInstallationWrapper getRunSynchronousCommand, [{0}] file doesn't exist in folder of [{1}]!", appName, installDir));
                    return null;
                }
                strInstallerPath = files[0];
                FileInfo fileinfo = new FileInfo(strInstallerPath);
                if (CustomLauncher.IsCustomApplicationValid(strInstallerPath))
                {
                    UnattendUtils.Components.RunSynchronousCommand realCmd = new UnattendUtils.Components.RunSynchronousCommand();
                    realCmd.Description = GetInstallerDescription(fileinfo);
                    realCmd.Order = index;
                    realCmd.Path = BuildInstallerPathInUnattendXml(fileinfo, 0);
                    realCmd.WillReboot = UnattendUtils.Components.WillReboot.Never;
                    return realCmd;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OSRIAppInstallationWrapper getRunSynchronousCommand error, message is " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get run command line for SA plugin from SA specified directory 
        /// </summary>
        /// <param name="installDir"></param>
        /// <param name="appIndex"></param>
        /// <param name="internalIndex"></param>
        /// <returns></returns>
        private UnattendUtils.Components.RunSynchronousCommand getSARunSynchronousCommand(string installDir, UInt32 appIndex, UInt32 internalIndex)
        {
            // appIndex is the Order and internalIndex the installer index; only the first .msi
            // found in the tree is used.
            if (!Directory.Exists(installDir))
            {
                Logger.Warn("OSRIAppInstallationWrapper getRunSynchronousCommand(string, unit, unit), " + installDir + " was not found.");
                return null;
            }

            try
            {
                string[] files = Directory.GetFiles(installDir, @"*", SearchOption.AllDirectories);
                if (files == null || files.Length == 0)
                {
                    Logger.Warn(string.Format("OSRIAppInstallationWrapper getRunSynchronousCommand, [{0}] file doesn't exist in folder of [{1}]!", "SupportAssist.msi", installDir));
                    return null;
                }
                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.Extension.ToLower() == @".msi")
                    {
                        UnattendUtils.Components.RunSynchronousCommand realCmd = new UnattendUtils.Components.RunSynchronousCommand();
                        realCmd.Description = GetInstallerDescription(fileInfo);
                        realCmd.Order = appIndex;
                        realCmd.Path = BuildInstallerPathInUnattendXml(fileInfo, internalIndex);
                        realCmd.WillReboot = UnattendUtils.Components.WillReboot.Never;
                        return realCmd;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OSRIAppInstallationWrapper getRunSynchronousCommand error, message is " + ex.Message);
            }
            return null;
        }
        #endregion

    }
}
