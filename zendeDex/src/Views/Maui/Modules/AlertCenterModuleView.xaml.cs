/*
 * Code-behind whose constructor loads the view's XAML-declared layout via InitializeComponent.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class AlertCenterModuleView : zendeDex.Ui.MacSafeContentView
{
    public AlertCenterModuleView()
    {
        InitializeComponent();
    }
}
