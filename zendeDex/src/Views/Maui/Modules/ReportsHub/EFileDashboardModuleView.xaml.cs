/*
 * A view whose content comes entirely from its paired XAML markup.
 */
namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class EFileDashboardModuleView : Ui.MacSafeContentView
{
    public EFileDashboardModuleView()
    {
        // Named XAML elements stay null until this call builds them.
        InitializeComponent();
    }
}
