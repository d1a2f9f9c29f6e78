/*
 * Code-behind for a MAUI view whose XAML layout is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ExpenseVendorManagerModuleView : zendeDex.Ui.MacSafeContentView
{
    public ExpenseVendorManagerModuleView()
    {
        // Builds the XAML-declared controls; named elements are null until this runs.
        InitializeComponent();
    }
}
