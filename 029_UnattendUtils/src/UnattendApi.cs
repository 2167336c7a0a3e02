/*
 * Builds a Windows unattend answer file from an UnattendElement through the Cpi component platform
 * interface and saves it to a target path. CreateAnswerFile first strips the oobeSystem ProductKey
 * from the template on disk. It then opens the template, bound to an image catalog when that file
 * exists, and calls one private helper per section; each helper adds setting overrides to the
 * shared answerFile field. The shared image field decides both which component identity the
 * helpers use and whether they write Password/PlainText themselves. After saving,
 * ChangeEncryptFlag reopens the output with LINQ to XML and rewrites the PlainText flag of each
 * Password element to match whether its value is blank.
 */
using DorviNor;
using Microsoft.ComponentStudio.ComponentPlatformInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using UnattendUtils.Components;
using System.Xml;
using UnattendUtils.Helper;

namespace UnattendUtils
{
    public class UnattendApi
    {
        /// <summary>
        /// Returns true once the answer file has been saved and post-processed. Any exception from
        /// opening, validating, adding overrides or saving is logged, its message is copied into
        /// errorMessage, and false is returned; errorMessage is left untouched on success.
        /// </summary>
        public bool CreateAnswerFile(UnattendElement unattendElement, string resultUnattendPath, ref string errorMessage)
        {
            try
            {
                LogWrapper.Logger.Info("unattendElement.ImageCatalogFile:" + unattendElement.ImageCatalogFile);
                LogWrapper.Logger.Info("unattendElement.TemplateUnattendFile:" + unattendElement.TemplateUnattendFile);

                // This edits the template file in place before Cpi opens it, so the removed
                // ProductKey does not reach the answer file. RemoveNode reports failure only
                // through its log and its return value, which is ignored here, so a failed removal
                // does not stop creation.
                RemoveNode(unattendElement.TemplateUnattendFile, @"//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/ProductKey");

                // Without a catalog file the template is opened on its own and image is not
                // assigned here. The helpers then fall back to the hard-coded identities and also
                // write Password/PlainText.
                if (File.Exists(unattendElement.ImageCatalogFile))
                {
                    image = this.cpiInstance.OpenImageCatalog(unattendElement.ImageCatalogFile);
                    this.answerFile = this.cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile, unattendElement.ImageCatalogFile);
                }
                else
                {
                    this.answerFile = this.cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile);
                }

                // Validating right after opening makes a broken template fail before any override
                // is added. The overwrite handler is attached before any override is added or the
                // file is saved.
                this.answerFile.Validate();
                this.answerFile.ConfirmOverwriteXml += new EventHandler<MergeXmlEventArgs>(this.answerFile_ConfirmOverwriteXml);

                // A null list and an empty list both skip account creation. Each account becomes
                // its own LocalAccount entry in the auditSystem pass.
                if (unattendElement.LocalAccountList?.Count > 0)
                {
                    foreach (LocalAccount localAccount in unattendElement.LocalAccountList)
                    {
                        LocalAccount(localAccount, ConfigurationPass.auditSystem);
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There is no user account need to create.");
                }

                // Audit and OOBE auto-logon are handled separately, and only the oobeSystem call
                // asks for an explicit empty password when none is given.
                if (unattendElement.AutoLogon_AuditSystem != null)
                {
                    AutoLogon(unattendElement, ConfigurationPass.auditSystem);
                }

                if (unattendElement.AutoLogon_OOBESystem != null)
                {
                    AutoLogon(unattendElement, ConfigurationPass.oobeSystem, true);
                }

                if (unattendElement.OobeBehavior != null)
                {
                    OobeTag(unattendElement.OobeBehavior, ConfigurationPass.oobeSystem);
                }

               // These three lists start empty in UnattendElement, so without commands the loops
               // run zero times. A list set to null throws here and ends in the catch.
               foreach (SynchronousCommand synchronousCommand in unattendElement.FirstLogonCommands)
               {
                   FirstLogonCommands(synchronousCommand, ConfigurationPass.oobeSystem);
               }

                foreach (AsynchronousCommand asynchronousCommand in unattendElement.LogonCommands)
                {
                    LogonCommands(asynchronousCommand, ConfigurationPass.oobeSystem);
                }

                // Locales are written for oobeSystem on every run; rejected values are replaced
                // with LanguageInfo.enUS inside ApplyAnswerFileSetting.
                InternationalCore(unattendElement, ConfigurationPass.oobeSystem);

                // RunSynchronousCommandList entries go to the auditUser pass, unlike the logon
                // commands above, which go to oobeSystem.
                foreach (RunSynchronousCommand runSynchronousCommand in unattendElement.RunSynchronousCommandList)
                {
                   RunSyncCommand(runSynchronousCommand, ConfigurationPass.auditUser);
                }

                // The second validation covers the added overrides. ChangeEncryptFlag edits the
                // file written by SaveAs, so it must run after it; its own failures are only
                // logged, so true can still be returned.
                this.answerFile.Validate();
                this.answerFile.SaveAs(resultUnattendPath, SensitiveDataOption.ReEncrypt);
                ChangeEncryptFlag(resultUnattendPath);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("CreateAnswerFile failed. Error Message:" + e.ToString());
                errorMessage = e.Message;
                return false;
            }

           return true;
        }

        /// <summary>
        /// These are fallback identities, used when no catalog is open or the catalog does not
        /// report the component. All three share every constructor argument except the component
        /// name.
        /// </summary>
        private Identity id_Microsoft_Windows_Shell_Setup = new Identity("Microsoft-Windows-Shell-Setup", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");

        private Identity id_Microsoft_Windows_International_Core = new Identity("Microsoft-Windows-International-Core", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");

        private Identity id_Microsoft_Windows_Deployment = new Identity("Microsoft-Windows-Deployment", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");

        /// <summary>
        /// Assigned only when the catalog file exists. The helpers treat null as "no catalog",
        /// which means choosing fallback identities and writing PlainText explicitly.
        /// </summary>
        private OfflineImage image;

        /// <summary>
        /// Opened by CreateAnswerFile and shared by the section helpers, so those helpers may only
        /// run after it has been set.
        /// </summary>
        private AnswerFile answerFile;

        private Cpi cpiInstance = Cpi.Instance;

        /// <summary>
        /// Adds one LocalAccount item in the given pass; Action Add appends a new entry instead of
        /// replacing an existing one. For example, password "abc" with no catalog writes Value abc
        /// plus PlainText from the account's flag, while with a catalog only Value is written. A
        /// null or empty password writes an empty Value with PlainText "true".
        /// </summary>
        private void LocalAccount(LocalAccount localAccount, ConfigurationPass cfPass)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "UserAccounts/LocalAccounts/LocalAccount", cfPass, CreateOptions.None);
            answerFileSettingOverride.Action = SettingOverride.ActionType.Add;
            if (!string.IsNullOrEmpty(localAccount.Password?.Value))
            {
                answerFileSettingOverride.SettingOverrides.Create("Password/Value", CreateOptions.CreateIfNotExist).Value = localAccount.Password?.Value;
                if (image == null)
                {
                    answerFileSettingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.CreateIfNotExist).Value = localAccount.Password?.PlainText.ToString();
                }
            }
            else
            {
                answerFileSettingOverride.SettingOverrides.Create("Password/Value", CreateOptions.CreateIfNotExist).Value = string.Empty;
                answerFileSettingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.CreateIfNotExist).Value = "true";
            }

            answerFileSettingOverride.SettingOverrides.Create("Description", CreateOptions.CreateIfNotExist).Value = localAccount.Description;
            answerFileSettingOverride.SettingOverrides.Create("DisplayName", CreateOptions.CreateIfNotExist).Value = localAccount.DisplayName;
            answerFileSettingOverride.SettingOverrides.Create("Group", CreateOptions.CreateIfNotExist).Value = localAccount.Group;
            answerFileSettingOverride.SettingOverrides.Create("Name", CreateOptions.CreateIfNotExist).Value = localAccount.Name;
        }

        private void AutoLogon(UnattendElement unattendElement, ConfigurationPass cfPass, bool shouldAddEmptyPw = false)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "AutoLogon", cfPass, CreateOptions.None);

            AutoLogon setting = unattendElement.AutoLogon_AuditSystem;
            // The source is chosen by comparing the pass name with "oobeSystem", so any other pass
            // reads AutoLogon_AuditSystem. Enabled is written lowercased, so True becomes "true".
            if (string.Equals(cfPass.ToString(), "oobeSystem", StringComparison.InvariantCultureIgnoreCase))
            {
                setting = unattendElement.AutoLogon_OOBESystem;
            }
            answerFileSettingOverride.SettingOverrides.Create("Enabled", CreateOptions.CreateIfNotExist).Value = setting.Enabled.ToString().ToLower();
            answerFileSettingOverride.SettingOverrides.Create("LogonCount", CreateOptions.CreateIfNotExist).Value = setting.LogonCount.ToString();
            answerFileSettingOverride.SettingOverrides.Create("Username", CreateOptions.CreateIfNotExist).Value = setting.Username;
            // With no password, the auditSystem call (shouldAddEmptyPw false) writes no Password
            // element at all, while the oobeSystem call writes an empty Value with PlainText
            // "true".
            if (!string.IsNullOrEmpty(setting.Password?.Value))
            {
                answerFileSettingOverride.SettingOverrides.Create("Password/Value", CreateOptions.CreateIfNotExist).Value = setting.Password?.Value;
                if (image == null)
                {
                    answerFileSettingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.CreateIfNotExist).Value = setting.Password?.PlainText.ToString();
                }
            }
            else if (shouldAddEmptyPw)
            {
                answerFileSettingOverride.SettingOverrides.Create("Password/Value", CreateOptions.CreateIfNotExist).Value = string.Empty;
                answerFileSettingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.CreateIfNotExist).Value = "true";
            }
        }

        /// <summary>
        /// Writes the OOBE screen flags as lowercase "true" or "false" strings. A null argument
        /// returns before any OOBE override is created.
        /// </summary>
        private void OobeTag(OobeBehavior unattendElement, ConfigurationPass cfPass)
        {
            if (unattendElement == null)
            {
                return;
            }

            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "OOBE", cfPass, CreateOptions.None);

            answerFileSettingOverride.SettingOverrides.Create("HideEULAPage", CreateOptions.CreateIfNotExist).Value = unattendElement.HideEULAPage.ToString().ToLower();
            answerFileSettingOverride.SettingOverrides.Create("HideLocalAccountScreen", CreateOptions.CreateIfNotExist).Value = unattendElement.HideLocalAccountScreen.ToString().ToLower();
            answerFileSettingOverride.SettingOverrides.Create("HideOEMRegistrationScreen", CreateOptions.CreateIfNotExist).Value = unattendElement.HideOEMRegistrationScreen.ToString().ToLower();
            answerFileSettingOverride.SettingOverrides.Create("HideOnlineAccountScreens", CreateOptions.CreateIfNotExist).Value = unattendElement.HideOnlineAccountScreens.ToString().ToLower();
            answerFileSettingOverride.SettingOverrides.Create("HideWirelessSetupInOOBE", CreateOptions.CreateIfNotExist).Value = unattendElement.HideWirelessSetupInOOBE.ToString().ToLower();
            // ProtectYourPC is written only when its value is a defined ExpressSettings member, so
            // an out-of-range value leaves the setting out of the file.
            if (Enum.IsDefined(typeof(ExpressSettings), unattendElement.ProtectYourPC))
            {
                answerFileSettingOverride.SettingOverrides.Create("ProtectYourPC", CreateOptions.CreateIfNotExist).Value = unattendElement.ProtectYourPC.ToString().ToLower();
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one creates a component-level setting and writes the four
        /// locale fields directly on it. Each field goes through ApplyAnswerFileSetting, so a
        /// rejected value falls back to LanguageInfo.enUS instead of aborting CreateAnswerFile.
        /// </summary>
        private void InternationalCore(UnattendElement unattendElement, ConfigurationPass cfPass)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-International-Core");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_International_Core;
            }
            AnswerFileComponentSetting answerFileSetting = this.answerFile.ComponentSettings.Create(identity, cfPass, CreateOptions.None);

            LogWrapper.Logger.Info($"unattendElement.InputLocale = {unattendElement.InputLocale}");
            LogWrapper.Logger.Info($"unattendElement.SystemLocale = {unattendElement.SystemLocale}");
            LogWrapper.Logger.Info($"unattendElement.UserLocale = {unattendElement.UserLocale}");
            LogWrapper.Logger.Info($"unattendElement.UILanguage = {unattendElement.UILanguage}");

            ApplyAnswerFileSetting(answerFileSetting, "InputLocale", CreateOptions.CreateIfNotExist, unattendElement.InputLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(answerFileSetting, "SystemLocale", CreateOptions.CreateIfNotExist, unattendElement.SystemLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(answerFileSetting, "UserLocale", CreateOptions.CreateIfNotExist, unattendElement.UserLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(answerFileSetting, "UILanguage", CreateOptions.CreateIfNotExist, unattendElement.UILanguage, LanguageInfo.enUS);
        }

        /// <summary>
        /// Tries the given value first. If Create or the assignment throws, it logs the failure and
        /// retries once with defaultValue when that is non-empty. The retry is outside any try
        /// block, so a second failure propagates to CreateAnswerFile's catch; with no default, the
        /// setting is simply skipped. Example: a UILanguage value that throws ends up as
        /// LanguageInfo.enUS.
        /// </summary>
        private void ApplyAnswerFileSetting(AnswerFileComponentSetting answerFile, string name, CreateOptions option, string value, string defaultValue = null)
        {
            try
            {
                answerFile.SettingOverrides.Create(name, option).Value = value;
            }
            catch (Exception e)
            {
                if (string.IsNullOrEmpty(value))
                {
                    LogWrapper.Logger.Error($"Failed to create answer file setting {name} with an empty value.");
                }
                else
                {
                    LogWrapper.Logger.Error($"Failed to create answer file setting {name} with the value of {value}");
                }

                if (!string.IsNullOrEmpty(defaultValue))
                {
                    answerFile.SettingOverrides.Create(name, option).Value = defaultValue;
                }

                LogWrapper.Logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Appends one RunSynchronousCommand entry under the Deployment component. Order and
        /// WillReboot are written with plain ToString, without lowercasing.
        /// </summary>
        private void RunSyncCommand(RunSynchronousCommand rsc, ConfigurationPass cfPass)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Deployment");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Deployment;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "RunSynchronous/RunSynchronousCommand", cfPass, CreateOptions.None);
            answerFileSettingOverride.Action = SettingOverride.ActionType.Add;
            answerFileSettingOverride.SettingOverrides.Create("Description", CreateOptions.CreateIfNotExist).Value = rsc.Description;
            answerFileSettingOverride.SettingOverrides.Create("Order", CreateOptions.CreateIfNotExist).Value = rsc.Order.ToString();
            answerFileSettingOverride.SettingOverrides.Create("Path", CreateOptions.CreateIfNotExist).Value = rsc.Path;
            answerFileSettingOverride.SettingOverrides.Create("WillReboot", CreateOptions.CreateIfNotExist).Value = rsc.WillReboot.ToString();
        }

        /// <summary>
        /// Appends one SynchronousCommand entry to FirstLogonCommands, with Order written as its
        /// ToString text.
        /// </summary>
        private void FirstLogonCommands(SynchronousCommand sc, ConfigurationPass cfPass)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "FirstLogonCommands/SynchronousCommand", cfPass, CreateOptions.None);
            answerFileSettingOverride.Action = SettingOverride.ActionType.Add;
            answerFileSettingOverride.SettingOverrides.Create("CommandLine", CreateOptions.CreateIfNotExist).Value = sc.CommandLine;
            answerFileSettingOverride.SettingOverrides.Create("Description", CreateOptions.CreateIfNotExist).Value = sc.Description;
            answerFileSettingOverride.SettingOverrides.Create("Order", CreateOptions.CreateIfNotExist).Value = sc.Order.ToString();
        }

        /// <summary>
        /// Has the same shape as FirstLogonCommands but targets LogonCommands/AsynchronousCommand.
        /// </summary>
        private void LogonCommands(AsynchronousCommand asc, ConfigurationPass cfPass)
        {
            Identity identity;
            identity = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (identity == null)
            {
                identity = this.id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride answerFileSettingOverride = this.answerFile.SettingOverrides.Create(identity, "LogonCommands/AsynchronousCommand", cfPass, CreateOptions.None);
            answerFileSettingOverride.Action = SettingOverride.ActionType.Add;
            answerFileSettingOverride.SettingOverrides.Create("CommandLine", CreateOptions.CreateIfNotExist).Value = asc.CommandLine;
            answerFileSettingOverride.SettingOverrides.Create("Description", CreateOptions.CreateIfNotExist).Value = asc.Description;
            answerFileSettingOverride.SettingOverrides.Create("Order", CreateOptions.CreateIfNotExist).Value = asc.Order.ToString();
        }

        /// <summary>
        /// Answers each overwrite confirmation raised by answerFile with NoToAll.
        /// </summary>
        private void answerFile_ConfirmOverwriteXml(object sender, MergeXmlEventArgs e)
        {
            e.ConfirmationResult = ConfirmOverwriteResult.NoToAll;
        }

        /// <summary>
        /// Deletes the first element matching NodeXpath and saves the file back even when nothing
        /// matched. The XPath and the prefix name defaultNS are passed to
        /// XPathHelper.ParseToXElement, and its result is queried with a manager that maps
        /// defaultNS. Returns false after logging any load, query or save exception, and true
        /// otherwise.
        /// </summary>
        private bool RemoveNode(string UnattendFile, string NodeXpath)
        {
            try
            {
                XDocument doc = XDocument.Load(UnattendFile);
                string ns = doc?.Root?.GetDefaultNamespace()?.ToString();
                XmlNamespaceManager nsmanager = new XmlNamespaceManager(doc?.CreateNavigator()?.NameTable);
                nsmanager.AddNamespace("defaultNS", 
                    string.IsNullOrEmpty(ns) ? ns : "urn:schemas-microsoft-com:unattend");

                XElement nodexml = doc?.XPathSelectElement(XPathHelper.ParseToXElement(NodeXpath, "defaultNS"), nsmanager);
                if (nodexml != null)
                    nodexml.Remove();
                doc?.Save(UnattendFile);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("RemoveNode: {0}, Error Message: {1}", NodeXpath, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static post-pass over a saved answer file. For each Password element in the root's
        /// default namespace, PlainText becomes "true" when Value is blank or whitespace and
        /// "false" otherwise; for example, Value "" gives "true". Password elements without
        /// PlainText are left unchanged, a null or empty path does nothing, and exceptions are
        /// logged and swallowed.
        /// </summary>
        public static void ChangeEncryptFlag(string UnattendFile)
        {
            if(!string.IsNullOrEmpty(UnattendFile))
            {
                try
                {
                    XDocument myxDoc = XDocument.Load(UnattendFile);
                    XElement root = myxDoc.Root;
                    XNamespace ns = root.GetDefaultNamespace();
                    foreach (XElement bb in root.Descendants(ns + "Password"))
                    {
                        XElement passvalue = bb.Element(ns + "Value");
                        XElement passplain = bb.Element(ns + "PlainText");
                        if (string.IsNullOrWhiteSpace(passvalue.Value))
                        {
                            passplain?.SetValue("true");
                        }
                        else
                        {
                            passplain?.SetValue("false");
                        }
                    }
                    myxDoc.Save(UnattendFile);
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error(string.Format("Error Message: {0}", e.Message));
                }
            }
        }
    }
}
