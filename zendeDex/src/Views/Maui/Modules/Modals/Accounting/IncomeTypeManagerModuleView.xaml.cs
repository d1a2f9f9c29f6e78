/*
 * Code-behind for a XAML view; its constructor only builds the markup-declared controls.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class IncomeTypeManagerModuleView : Ui.MacSafeContentView
{
    public IncomeTypeManagerModuleView()
    {
        InitializeComponent();
    }
}
