/*
 * Payroll benefits view whose constructor only builds its XAML-declared layout through
 * InitializeComponent.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class EmployeeBenefitsModuleView : zendeDex.Ui.MacSafeContentView
{
    public EmployeeBenefitsModuleView()
    {
        InitializeComponent();
    }
}
