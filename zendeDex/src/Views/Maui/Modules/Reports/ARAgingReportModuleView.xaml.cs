using zendeDex.ViewModels.Reports;

namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>
/// <para>Purpose: View/page partial implementation for <c>ARAgingReportModuleView</c>.</para>
/// <para>Responsibilities: Loads the accounts receivable aging layout and hosts the report's detail overlay.</para>
/// <para>Internal Navigation: Included in module view.</para>
/// </summary>
public partial class ARAgingReportModuleView
{
    /// <summary>
    /// <para>Purpose: Creates the view and wires the detail overlay.</para>
    /// <para>Responsibilities: Calls Initialize Component and attaches the overlay behavior to the detail host.</para>
    /// </summary>
    public ARAgingReportModuleView()
    {
        InitializeComponent();

        // The behavior instance is not stored; the selector returns the overlay view model only
        // while HasDetailOverlay is true, so any other binding context or a closed overlay yields
        // null.
        new ReportDetailOverlayBehavior(DetailHost, this, viewModel => viewModel is ARAgingReportViewModel report && report.HasDetailOverlay
            ? report.DetailOverlayViewModel
            : null);
    }
}
