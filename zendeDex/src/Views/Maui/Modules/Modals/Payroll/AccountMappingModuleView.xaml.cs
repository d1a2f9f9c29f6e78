/*
 * XAML-backed content view whose constructor only loads its markup layout.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class AccountMappingModuleView : global::zendeDex.Ui.MacSafeContentView
{
    public AccountMappingModuleView()
    {
        // Builds the markup's controls; named elements stay null until this runs.
        InitializeComponent();
    }
}
