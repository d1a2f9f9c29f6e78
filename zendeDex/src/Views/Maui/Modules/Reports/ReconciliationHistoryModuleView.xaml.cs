using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class ReconciliationHistoryModuleView : MacSafeContentView
{
    /// <summary>
    /// Layout and bindings come from the XAML; the host assigns the ReconciliationHistoryViewModel.
    /// </summary>
    public ReconciliationHistoryModuleView()
    {
        InitializeComponent();
    }
}
