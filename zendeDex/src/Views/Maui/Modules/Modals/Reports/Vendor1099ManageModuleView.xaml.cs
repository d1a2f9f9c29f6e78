/*
 * Code-behind whose constructor loads the view's XAML-defined layout and controls.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class Vendor1099ManageModuleView : zendeDex.Ui.MacSafeContentView
{
    public Vendor1099ManageModuleView()
    {
        InitializeComponent();
    }
}
