namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>The report center's cards and shortcuts; XAML wires all bindings.</summary>
public partial class ReportCenterModuleView : zendeDex.Ui.MacSafeContentView
{
    public ReportCenterModuleView()
    {
        InitializeComponent();
    }
}
