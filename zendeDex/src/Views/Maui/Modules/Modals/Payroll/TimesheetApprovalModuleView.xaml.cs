/*
 * Code-behind for a MAUI view whose constructor only loads its XAML layout.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class TimesheetApprovalModuleView : MacSafeContentView
{
    public TimesheetApprovalModuleView()
    {
        InitializeComponent();
    }
}
