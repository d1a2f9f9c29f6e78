using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class ClockInOutModuleView : MacSafeContentView
{
    public ClockInOutModuleView()
    {
        // The modal host sets the ClockInOutViewModel as BindingContext.
        InitializeComponent();
    }
}
