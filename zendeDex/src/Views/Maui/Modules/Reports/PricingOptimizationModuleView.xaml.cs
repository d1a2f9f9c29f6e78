/*
 * Builds the pricing optimization report view and attaches a detail overlay fed by the view
 * model's overlay whenever HasOverlay is true.
 */
using Microsoft.Maui.Controls.Xaml;
namespace zendeDex.Views.Maui.Modules.Reports;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PricingOptimizationModuleView : Ui.MacSafeContentView
{
    public PricingOptimizationModuleView()
    {
        // Must run first so that the XAML-defined DetailHost exists before it is passed to the
        // overlay behavior.
        InitializeComponent();
        _ = new ReportDetailOverlayBehavior(
            DetailHost, this,
            ctx => ctx is zendeDex.ViewModels.AI.PricingOptimizationViewModel vm && vm.HasOverlay
                ? vm.OverlayViewModel
                : null);
    }
}
