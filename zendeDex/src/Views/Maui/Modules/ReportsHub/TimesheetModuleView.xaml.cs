using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// Administration view for reviewing and approving an employee's weekly time entries.
/// </summary>
public partial class TimesheetModuleView : MacSafeContentView
{
    public TimesheetModuleView()
    {
        // Loads the XAML layout; its bindings stay empty until a BindingContext is assigned.
        InitializeComponent();
    }
}
