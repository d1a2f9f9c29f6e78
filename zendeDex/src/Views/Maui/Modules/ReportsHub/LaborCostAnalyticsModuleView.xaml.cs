using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// Labor cost analytics panel shown inline in the reports hub.
/// </summary>
public partial class LaborCostAnalyticsModuleView : MacSafeContentView
{
    public LaborCostAnalyticsModuleView()
    {
        InitializeComponent();
    }
}
