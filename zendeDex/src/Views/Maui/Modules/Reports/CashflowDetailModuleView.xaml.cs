namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>
/// Hosts the cashflow-detail module view.
/// </summary>
public partial class CashflowDetailModuleView : zendeDex.Ui.MacSafeContentView
{
    public CashflowDetailModuleView()
    {
        // Builds the XAML layout; its bindings use whatever BindingContext this view receives.
        InitializeComponent();
    }
}
