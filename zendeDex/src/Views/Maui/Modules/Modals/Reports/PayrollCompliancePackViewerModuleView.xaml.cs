/*
 * Code-behind whose constructor builds this view's XAML-declared layout through
 * InitializeComponent.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class PayrollCompliancePackViewerModuleView : MacSafeContentView
{
    public PayrollCompliancePackViewerModuleView()
    {
        InitializeComponent();
    }
}
