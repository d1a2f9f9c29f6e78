/*
 * Code-behind for a .NET MAUI view whose layout is declared in its XAML file.
 */
namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class ExpenseDetailModuleView : zendeDex.Ui.MacSafeContentView
{
    public ExpenseDetailModuleView()
    {
        // Builds the XAML-declared layout, so it must run before any named element is used.
        InitializeComponent();
    }
}
