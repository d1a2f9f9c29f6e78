/*
 * Shows the accounts-payable aging report and attaches an overlay behavior that supplies the
 * detail view model whenever one is active.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Reports;
namespace zendeDex.Views.Maui.Modules.Reports;
public partial class APAgingReportModuleView : MacSafeContentView
{
    public APAgingReportModuleView()
    {
        InitializeComponent();
        // The selector yields null unless the binding context is an APAgingReportViewModel whose
        // HasDetailOverlay is true.
        new ReportDetailOverlayBehavior(
            DetailHost,
            this,
            context => (context as APAgingReportViewModel) is { HasDetailOverlay: true } vm ? vm.DetailOverlayViewModel : null);
    }
}
