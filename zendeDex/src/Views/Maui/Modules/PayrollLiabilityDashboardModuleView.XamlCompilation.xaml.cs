using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PayrollLiabilityDashboardModuleView : MacSafeContentView
{
}
