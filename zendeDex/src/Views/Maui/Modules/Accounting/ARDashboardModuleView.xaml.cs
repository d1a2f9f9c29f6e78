/*
 * Builds the AR dashboard layout, then attaches a report-detail overlay that draws its panel from
 * the view model.
 */
using zendeDex.Resources.Strings;
using zendeDex.Services.AR;
using zendeDex.ViewModels.AR;
using zendeDex.Views.Maui.Modules.Reports;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class ARDashboardModuleView : Ui.MacSafeContentView
{
    public ARDashboardModuleView()
    {
        InitializeComponent();

        // The selector returns the overlay panel view model only for an ARDashboardViewModel whose
        // HasOverlayPanel is true, and null for any other binding context.
        _ = new ReportDetailOverlayBehavior(
            OverlayHost,
            this,
            bindingContext => bindingContext is ARDashboardViewModel viewModel && viewModel.HasOverlayPanel ? viewModel.OverlayPanelViewModel : null);
    }
}
