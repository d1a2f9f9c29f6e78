/*
 * Builds the profit-and-loss report view from its markup and links it to a
 * ReportDetailOverlayBehavior.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Reports;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class ProfitAndLossReportModuleView : MacSafeContentView
{
    public ProfitAndLossReportModuleView()
    {
        InitializeComponent();
        // The selector yields the detail overlay view model only when the context is a
        // ProfitAndLossReportViewModel with HasDetailOverlay set, and null otherwise. DetailHost
        // is assigned by InitializeComponent, so this must come after it.
        _ = new ReportDetailOverlayBehavior(
            DetailHost,
            this,
            context => context is ProfitAndLossReportViewModel viewModel && viewModel.HasDetailOverlay
                ? viewModel.DetailOverlayViewModel
                : null);
    }
}
