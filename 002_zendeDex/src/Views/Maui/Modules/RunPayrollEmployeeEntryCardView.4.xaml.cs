using Microsoft.Maui.Controls.Shapes;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.Shared;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeEntryCardView : ContentView
{
}
