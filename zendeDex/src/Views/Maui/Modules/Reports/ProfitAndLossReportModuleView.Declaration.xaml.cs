namespace zendeDex.Views.Maui.Modules.Reports;
using zendeDex.Services.Reports;
using zendeDex.Ui;

public partial class ProfitAndLossReportModuleView : MacSafeContentView
{
}
