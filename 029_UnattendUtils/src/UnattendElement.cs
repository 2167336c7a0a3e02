/*
 * Input model for UnattendApi.CreateAnswerFile. A null LocalAccountList, OobeBehavior or either
 * AutoLogon skips that section, while the three command lists start empty so their loops run zero
 * times. Rejected locales fall back to LanguageInfo.enUS. Without an existing ImageCatalogFile the
 * template opens alone, and TemplateUnattendFile is edited in place.
 */
using System.Collections.Generic;
using UnattendUtils.Components;

namespace UnattendUtils
{
    public class UnattendElement
    {
        public List<LocalAccount> LocalAccountList { get; set; }

        public OobeBehavior OobeBehavior { get; set; }
        
        public AutoLogon AutoLogon_AuditSystem { get; set; }

        public AutoLogon AutoLogon_OOBESystem { get; set; }

        public List<SynchronousCommand> FirstLogonCommands { get; set; } = new List<SynchronousCommand>();

        public List<AsynchronousCommand> LogonCommands { get; set; } = new List<AsynchronousCommand>();

        public List<RunSynchronousCommand> RunSynchronousCommandList { get; set; } = new List<RunSynchronousCommand>();

        public string SystemLocale { get; set; }

        public string UILanguage { get; set; }

        public string UserLocale { get; set; }

        public string InputLocale { get; set; }

        public Reseal Reseal { get; set; }

        public string ImageCatalogFile { get; set; }

        public string TemplateUnattendFile { get; set; }
    }
}
