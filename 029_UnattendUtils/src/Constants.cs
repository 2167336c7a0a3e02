/*
 * Holds the fixed strings, XPath expressions and command-description lists that the rest of the
 * library uses to find and build elements of an unattend answer file. The XPath strings here have
 * no namespace prefixes. XDocBase.Find adds its defaultNS prefix to them whenever the loaded
 * document has a default namespace. The static lists group RunSynchronous command descriptions
 * into overlapping sets, so one description can belong to several sets. Unattend_Path and
 * Unattend_FileName are the only values that depend on the machine, because they are derived from
 * the system drive.
 */
using System.Collections.Generic;
using System.IO;

namespace UnattendUtils
{
    public class Constants
    {
        /// <summary>
        /// Upper bound for the length of a RunSynchronous command description; nothing in this
        /// class enforces it.
        /// </summary>
        public const int RunSynchronousCommand_Desc_Maximum_Length = 259;
        /// <summary>
        /// Namespace URI of unattend documents. It is separate from XDocBase.DefaultNS, which reads
        /// the namespace from whatever document was loaded.
        /// </summary>
        public const string DefaultNS = @"urn:schemas-microsoft-com:unattend";
        /// <summary>
        /// Each Suffix constant holds the namespace URI bound to the Prefix constant with the same
        /// tag (XSI or WCM).
        /// </summary>
        public const string Prefix_XSI = @"xsi";
        public const string Prefix_WCM = @"wcm";
        public const string Suffix_XSI = @"http://www.w3.org/2001/XMLSchema-instance";
        public const string Suffix_WCM = @"http://schemas.microsoft.com/WMIConfig/2002/State";

        /// <summary>
        /// Element names; XPath and LINQ to XML match them case-sensitively, so the exact casing
        /// matters.
        /// </summary>
        public const string Unattend_Node_Name = "unattend";
        public const string Settings_Node_Name = "settings";
        public const string Component_Node_Name = "component";

        public const string Settings_Pass_Pro_Name = "pass";

        /// <summary>
        /// Component attribute names. Each of the first four has a _Value constant below with the
        /// same tag, while name takes one of the three component names.
        /// </summary>
        public const string Component_ProArc_Pro_Name = "processorArchitecture";
        public const string Component_PubKeyToken_Pro_Name = "publicKeyToken";
        public const string Component_VerScope_Pro_Name = "versionScope";
        public const string Component_Language_Pro_Name = "language";
        public const string Component_Name_Pro_Name = "name";

        /// <summary>
        /// DeployerComponetName and ShellSetupComponetName are the same strings hard-coded inside
        /// XPath_RunSynchronous and the two oobeSystem XPaths, so a change here must be made there
        /// too.
        /// </summary>
        public const string DeployerComponetName = "Microsoft-Windows-Deployment";
        public const string InternalCoreComponetName = "Microsoft-Windows-International-Core";
        public const string ShellSetupComponetName = "Microsoft-Windows-Shell-Setup";

        public const string Component_ProArc_Pro_Value = "amd64";
        public const string Component_PubKeyToken_Pro_Value = "31bf3856ad364e35";
        public const string Component_VerScope_Pro_Value = "nonSxS";
        public const string Component_Language_Pro_Value = "neutral";

        /// <summary>
        /// The lists at the end of the class group commands by these exact strings, so spelling and
        /// case must match the descriptions in the answer file.
        /// </summary>
        public const string RunSynCommand_Desc_Value_LaunchAudit = "LaunchAudit";
        public const string RunSynCommand_Desc_Value_OOBE = "OOBE";
        public const string RunSynCommand_Desc_Value_IgnoreUI = "Ignore UI";
        public const string RunSynCommand_Desc_Value_ClearInstallationFolder = "Clear Installation Folder";
        public const string RunSynCommand_Desc_Value_LogSystemTime = "Log System Time";
        public const string RunSynCommand_Desc_Value_SupportAssistPatch = "SupportAssist Patch";
        public const string RunSynCommand_Desc_Value_SystemConfiguration = "System Configuration";

        public const string RunSynCommand_Desc_Value_RestoreUSMT = "Restore USMT";
        public const string RunSynCommand_Desc_Value_RestorePrinterDriver = "Restore Printer Driver";
        public const string RunSynCommand_Desc_Value_CleanUpUSMT = "Clean Up USMT";

        public const string RunSynCommand_Desc_Value_BINDMSA = "Bind MSA";
        public const string RunSynCommand_Desc_Value_RESETLOGONCOUNT = "Reset Logon Count";
        public const string RunSynCommand_Desc_Value_RESTOREAVATAR = "Restore Avatar";
        public const string RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS = "Restore Privacy Settings";
        public const string RunSynCommand_Desc_Value_PostEvent = "Post Event";

        public const string RunSynCommand_Desc_Value_RESTOREWIFISETTINGS = "Restore WIFI Settings";
        public const string RunSynCommand_Desc_Value_RESTOREWALLPAPER = "Restore Wallpaper";

        public const string RunSynCommand_Desc_Value_RESTORELOCKSCREEN = "Restore Lock Screen";
        public const string RunSynCommand_Desc_Value_DeleteRegKey = "Delete Reg Key";
        public const string RunSynCommand_Desc_Value_SeamlessExperienceSetting = "Seamless Experience Settings";


        /// <summary>
        /// EntireXPath is absolute from the root, while the // forms match at any depth.
        /// ComponentBaseNodeXPath matches only component elements whose parent is a settings
        /// element.
        /// </summary>
        public const string EntireXPath = "/unattend/settings/component";
        public const string SettingsRootXPath = "//settings";
        public const string ComponentRootXPath = "//component";
        public const string ComponentBaseNodeXPath = "//settings/component";

        /// <summary>
        /// Selects the RunSynchronous element of the Deployment component in the auditUser pass;
        /// Find returns only the first match.
        /// </summary>
        public const string XPath_RunSynchronous =
            "//settings[@pass='auditUser']/component[@name='Microsoft-Windows-Deployment']/RunSynchronous";

        /// <summary>
        /// This path and XPath_ProductKey both target the Shell-Setup component of the oobeSystem
        /// pass and differ only in their last step.
        /// </summary>
        public const string XPath_UserAccounts = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/UserAccounts";

        public const string XPath_ProductKey = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/ProductKey";

        public const int Count_Steps_Before_APPs_Inatallation = 1;
        public const int USMT_Data_Transfer_Index = 0;
        public const string USMT_Data_Transfer = "Data transfer";

        /// <summary>
        /// Resolves to Windows\panther on the drive that holds the system directory. For example, a
        /// system directory of C:\Windows\system32 gives root C:\ and then C:\Windows\panther. The
        /// field is writable.
        /// </summary>
        public static string Unattend_Path = Path.Combine(Path.GetPathRoot(System.Environment.SystemDirectory), @"Windows\panther");
        public static string Unattend_FileName = Path.Combine(Unattend_Path, @"unattend.xml");

        public static readonly List<string> RootXPaths = new List<string>() { SettingsRootXPath, ComponentRootXPath };
        /// <summary>
        /// Deployment, InternationalCore and ShellSetup all map to component, so an element name
        /// cannot be used to recover a single NodeType.
        /// </summary>
        public static readonly Dictionary<NodeType, string> NodeDicts = new Dictionary<NodeType, string>
        {
            {NodeType.Unattend, Unattend_Node_Name},
            {NodeType.Settings, Settings_Node_Name},
            {NodeType.Deployment, Component_Node_Name},
            {NodeType.Reseal, "reseal"},
            {NodeType.RunSynchronous, "runsynchronous"},
            {NodeType.InternationalCore, Component_Node_Name},
            {NodeType.ShellSetup, Component_Node_Name},
            {NodeType.UserAccounts, "useraccounts"},
            {NodeType.OOBE, "oobe"},
            {NodeType.AutoLogon, "autologon"}
        };

        /// <summary>
        /// Eighteen descriptions; SystemConfiguration and DeleteRegKey are not among them.
        /// </summary>
        public static readonly List<string> FilterRunSynCommands = new List<string> { RunSynCommand_Desc_Value_LaunchAudit, RunSynCommand_Desc_Value_OOBE, RunSynCommand_Desc_Value_IgnoreUI,
            RunSynCommand_Desc_Value_ClearInstallationFolder, RunSynCommand_Desc_Value_LogSystemTime, RunSynCommand_Desc_Value_SupportAssistPatch,
            RunSynCommand_Desc_Value_RestoreUSMT, RunSynCommand_Desc_Value_RestorePrinterDriver, RunSynCommand_Desc_Value_CleanUpUSMT,
            RunSynCommand_Desc_Value_BINDMSA, RunSynCommand_Desc_Value_RESETLOGONCOUNT, RunSynCommand_Desc_Value_RESTOREAVATAR,
            RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS,RunSynCommand_Desc_Value_RESTOREWIFISETTINGS,RunSynCommand_Desc_Value_RESTOREWALLPAPER,
            RunSynCommand_Desc_Value_PostEvent,RunSynCommand_Desc_Value_RESTORELOCKSCREEN,
            RunSynCommand_Desc_Value_SeamlessExperienceSetting
        };

        /// <summary>
        /// Nine descriptions, each also in FilterRunSynCommands. CleanUpUSMT is in the filter list
        /// but not in this one.
        /// </summary>
        public static readonly List<string> USMTRunSynCommands = new List<string> { RunSynCommand_Desc_Value_RestoreUSMT, RunSynCommand_Desc_Value_RestorePrinterDriver,
            RunSynCommand_Desc_Value_BINDMSA, RunSynCommand_Desc_Value_RESETLOGONCOUNT, RunSynCommand_Desc_Value_RESTOREAVATAR,
            RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS,RunSynCommand_Desc_Value_RESTOREWIFISETTINGS,RunSynCommand_Desc_Value_RESTOREWALLPAPER,
            RunSynCommand_Desc_Value_RESTORELOCKSCREEN
        };

        /// <summary>
        /// Holds only SystemConfiguration, which FilterRunSynCommands leaves out.
        /// </summary>
        public static readonly List<string> OtherNeededShowOnAuditSynCommands = new List<string> { RunSynCommand_Desc_Value_SystemConfiguration };

        /// <summary>
        /// Three descriptions, each also present in USMTRunSynCommands.
        /// </summary>
        public static readonly List<string> USMTRunonceSynCommands = new List<string> { RunSynCommand_Desc_Value_BINDMSA,
            RunSynCommand_Desc_Value_RESETLOGONCOUNT,RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS
        };

    }
}
