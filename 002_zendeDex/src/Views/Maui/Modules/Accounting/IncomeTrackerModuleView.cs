namespace zendeDex.Views.Maui.Modules.Accounting
{
    public partial class IncomeTrackerModuleView
    {
        public IncomeTrackerModuleView()
        {
            InitializeComponent();
            // Discarded result; the behavior is built with the view and overlay host and selects a
            // panel only when the context is an IncomeTrackerViewModel.
            _ = new Reports.ReportDetailOverlayBehavior(
                OverlayHost,
                this,
                ctx => ctx is ViewModels.Income.IncomeTrackerViewModel vm && vm.HasOverlayPanel
                    ? vm.OverlayPanelViewModel
                    : null);
        }
    }
}
