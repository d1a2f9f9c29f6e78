namespace zendeDex.Views.Maui.Modules.Modals.Other;

/// <summary>The scan for company databases on this machine that the company list's scan button opens.</summary>
public partial class DiscoverLocalCompaniesModuleView : zendeDex.Ui.MacSafeContentView
{
    public DiscoverLocalCompaniesModuleView()
    {
        InitializeComponent();
    }
}
