/*
 * Code-behind whose constructor does nothing but load the view's XAML markup.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class PayrollLiabilityDashboardModuleView : Ui.MacSafeContentView
{
    public PayrollLiabilityDashboardModuleView()
    {
        // Builds the XAML-defined element tree; otherwise the view stays empty.
        InitializeComponent();
    }

}
