/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class PaycheckHistoryModuleView : Ui.MacSafeContentView
{
    public PaycheckHistoryModuleView()
    {
        InitializeComponent();
    }
}
