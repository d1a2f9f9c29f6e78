/*
 * Builds the cash flow statement view and attaches a detail overlay behavior that takes its
 * content from the binding context.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Reports;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class CashflowStatementModuleView : MacSafeContentView
{
    public CashflowStatementModuleView()
    {
        InitializeComponent();
        // Yields the detail view model only when HasDetailOverlay is true on a
        // CashflowStatementViewModel context, else null.
        _ = new ReportDetailOverlayBehavior(DetailHost, this, context => (context as CashflowStatementViewModel)?.DetailOverlayViewModel is { } detail && (context as CashflowStatementViewModel)!.HasDetailOverlay ? detail : null);
    }
}
