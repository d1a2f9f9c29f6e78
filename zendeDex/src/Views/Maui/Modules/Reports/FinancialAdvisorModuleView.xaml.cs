/*
 * Attaches a report detail overlay behavior to DetailHost, which takes its overlay view model from
 * the view's context.
 */
using zendeDex.ViewModels.AI;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class FinancialAdvisorModuleView
{
    public FinancialAdvisorModuleView()
    {
        InitializeComponent();
        _ = new ReportDetailOverlayBehavior(DetailHost, this, ctx =>
        {
            // A context of any other type, or HasDetailOverlay being false, yields null instead of
            // an overlay view model.
            if (ctx is not FinancialAdvisorViewModel vm || !vm.HasDetailOverlay)
            {
                return null;
            }

            return vm.DetailOverlayViewModel;
        });
    }
}
