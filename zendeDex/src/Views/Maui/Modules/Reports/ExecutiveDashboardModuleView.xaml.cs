/*
 * Sets up the dashboard view and passes DetailHost, itself and an overlay selector to a
 * ReportDetailOverlayBehavior.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Executive;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class ExecutiveDashboardModuleView : MacSafeContentView
{
    public ExecutiveDashboardModuleView()
    {
        InitializeComponent();
        _ = new ReportDetailOverlayBehavior(
            DetailHost,
            this,
            context =>
            {
                // Null unless the context is an ExecutiveDashboardViewModel whose HasDetailOverlay
                // is true.
                return context is ExecutiveDashboardViewModel viewModel && viewModel.HasDetailOverlay
                    ? viewModel.DetailOverlayViewModel
                    : null;
            });
    }
}
