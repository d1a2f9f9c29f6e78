/*
 * Partial content view whose constructor loads its element tree from the paired XAML markup.
 */
#nullable disable
namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class AddExpenseModuleView : Ui.MacSafeContentView
{
    public AddExpenseModuleView()
    {
        InitializeComponent();
    }
}
