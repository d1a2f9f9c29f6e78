/*
 * A view whose constructor only builds its markup-declared layout.
 */
namespace zendeDex.Views.Maui.Modules;
public partial class PayrollLiabilityDetailModuleView : Ui.MacSafeContentView
{
    public PayrollLiabilityDetailModuleView()
    {
        // Must run first so the layout's named elements exist.
        InitializeComponent();
    }
}
