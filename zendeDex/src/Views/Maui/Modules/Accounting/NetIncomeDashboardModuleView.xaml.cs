/*
 * Builds the net income dashboard view and attaches a report detail overlay to OverlayHost, fed by
 * the dashboard view model's overlay view model.
 */
using zendeDex.ViewModels.Finance;
using zendeDex.Views.Maui.Modules.Reports;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class NetIncomeDashboardModuleView : Ui.MacSafeContentView
{
    public NetIncomeDashboardModuleView()
    {
        // Runs first so OverlayHost is created before the overlay behavior uses it.
        InitializeComponent();
        // The selector returns null unless the binding context is a NetIncomeDashboardViewModel
        // whose HasOverlay is true.
        _ = new ReportDetailOverlayBehavior(
            OverlayHost,
            this,
            context => context is NetIncomeDashboardViewModel viewModel && viewModel.HasOverlay
                ? viewModel.OverlayViewModel
                : null);
    }
}
