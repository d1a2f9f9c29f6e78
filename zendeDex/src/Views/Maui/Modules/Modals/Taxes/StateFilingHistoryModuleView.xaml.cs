/*
 * Code-behind view whose constructor only builds its XAML-declared content.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class StateFilingHistoryModuleView : Ui.MacSafeContentView
{
    public StateFilingHistoryModuleView()
    {
        InitializeComponent();
    }
}
