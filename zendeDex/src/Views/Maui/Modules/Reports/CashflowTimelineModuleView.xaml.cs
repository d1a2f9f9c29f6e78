/*
 * Builds the cashflow timeline report view and attaches a detail overlay driven by its binding
 * context.
 */
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Reports;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class CashflowTimelineModuleView : Ui.MacSafeContentView
{
    public CashflowTimelineModuleView()
    {
        // Runs first so DetailHost exists before the behavior uses it.
        InitializeComponent();
        // The selector gives null unless the context is a CashflowTimelineViewModel with
        // HasDetailOverlay set.
        _ = new ReportDetailOverlayBehavior(
            DetailHost,
            this,
            context => context is CashflowTimelineViewModel viewModel && viewModel.HasDetailOverlay
                ? viewModel.DetailOverlayViewModel
                : null);
    }
}
