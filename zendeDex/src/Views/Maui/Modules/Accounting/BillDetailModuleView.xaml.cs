/*
 * Content view laid out by its XAML, compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Accounting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BillDetailModuleView : zendeDex.Ui.MacSafeContentView
{
    public BillDetailModuleView()
    {
        // Builds the XAML elements; named elements are null before this runs.
        InitializeComponent();
    }
}
