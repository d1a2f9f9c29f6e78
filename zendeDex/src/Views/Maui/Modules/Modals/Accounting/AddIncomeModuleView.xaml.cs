/*
 * Code-behind for a XAML view whose constructor only builds the markup-defined layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class AddIncomeModuleView : MacSafeContentView
{
    public AddIncomeModuleView()
    {
        InitializeComponent();
    }
}
