/*
 * Code-behind whose constructor loads the view's XAML-defined layout.
 */
namespace zendeDex.Views.Maui.Modules.Reports;

public partial class CollectionsAutomationModuleView : zendeDex.Ui.MacSafeContentView
{
    public CollectionsAutomationModuleView()
    {
        // Builds the XAML-declared controls; they don't exist until this runs.
        InitializeComponent();
    }
}
