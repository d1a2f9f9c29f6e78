/*
 * Code-behind whose constructor only loads the view's XAML-declared layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class PostPayrollLiabilityModuleView : MacSafeContentView
{
    public PostPayrollLiabilityModuleView()
    {
        // Named XAML elements stay unset until this call builds them.
        InitializeComponent();
    }
}
