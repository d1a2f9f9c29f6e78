namespace zendeDex.Views.Maui.Modules.Modals.Other;

/// <summary>The first-company prompt the company list opens while the account has no company.</summary>
public partial class FirstCompanySetupModuleView : zendeDex.Ui.MacSafeContentView
{
    public FirstCompanySetupModuleView()
    {
        InitializeComponent();
    }
}
