/*
 * Code-behind for a XAML module view whose constructor only loads its markup.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class PortalManagementModuleView : Ui.MacSafeContentView
{
    public PortalManagementModuleView()
    {
        // Elements named in the XAML stay null until this call returns.
        InitializeComponent();
    }
}
