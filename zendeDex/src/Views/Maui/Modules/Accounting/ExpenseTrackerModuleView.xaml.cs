/*
 * Hosts the expense tracker UI and attaches a report detail overlay whose panel view model comes
 * from the tracker's binding context.
 */
using Microsoft.Maui.Controls;
using zendeDex.Views;
using zendeDex.ViewModels.Expenses;
using zendeDex.Views.Maui.Modules.Reports;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class ExpenseTrackerModuleView : Ui.MacSafeContentView
{
    public ExpenseTrackerModuleView()
    {
        InitializeComponent();

        // OverlayHost is set only by InitializeComponent; the selector returns null unless the
        // context is an ExpenseTrackerViewModel with HasOverlayPanel true.
        new ReportDetailOverlayBehavior(
            OverlayHost,
            this,
            ctx => (ctx as ExpenseTrackerViewModel) is { HasOverlayPanel: true } vm ? vm.OverlayPanelViewModel : null);
    }

}
