namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>The generic report table opened from the report center; XAML wires all bindings.</summary>
public partial class ReportViewerModuleView : zendeDex.Ui.MacSafeContentView
{
    public ReportViewerModuleView()
    {
        InitializeComponent();
    }
}
