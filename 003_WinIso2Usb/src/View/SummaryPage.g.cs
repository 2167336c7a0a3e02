#pragma warning disable 1591

namespace WinIso2Usb.View {
    
    
    /// <summary>
    /// SummaryPage
    /// </summary>
    public partial class SummaryPage : WinIso2Usb.View.OSRIStepBasePage, System.Windows.Markup.IComponentConnector {
        
        public SummaryPage() {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.SummaryViewModel)?.LoadedCommand.Execute(null);
            utilities.UIHelper.UpdateLayoutFlowDirection(_SummaryPage);
            Instruct_QR_Feature.Inlines.Add(new System.Windows.Documents.Run(WinIso2Usb.Resx.Resources.STR_INSTRUCT_QR_FEATURE));
            Instruct_QR_Feature.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("Restore_Instructions.rtf")));
            Instruct_QR_Feature.Inlines.Add(new System.Windows.Documents.Run(WinIso2Usb.Resx.Resources.STR_INSTRUCT_QR_FILE));
        }
    }
}

#pragma warning restore 1591
