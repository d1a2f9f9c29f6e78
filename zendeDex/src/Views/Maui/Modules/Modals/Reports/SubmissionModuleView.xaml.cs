/*
 * Code-behind for a XAML view whose constructor only builds its markup-defined layout.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class SubmissionModuleView : Ui.MacSafeContentView
{
    public SubmissionModuleView()
    {
        InitializeComponent();
    }
}
