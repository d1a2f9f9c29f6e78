/*
 * Builds the bill tracker view and attaches an overlay behavior that takes its overlay view model
 * from the given context.
 */
using zendeDex.Ui;
using zendeDex.Views.Maui.Modules.Reports;
using zendeDex.ViewModels.Bills;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class BillTrackerModuleView : MacSafeContentView
{
    public BillTrackerModuleView()
    {
        InitializeComponent();
        // Runs after InitializeComponent so OverlayHost is set; the selector yields null unless
        // the context is a BillTrackerViewModel with HasOverlay true.
        new ReportDetailOverlayBehavior(
            OverlayHost,
            this,
            ctx => ctx is BillTrackerViewModel bt && bt.HasOverlay ? bt.OverlayViewModel : null);
    }
}
