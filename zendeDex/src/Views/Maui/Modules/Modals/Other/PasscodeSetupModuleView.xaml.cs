namespace zendeDex.Views.Maui.Modules.Modals.Other;

/// <summary>The account passcode dialog the company list's passcode banner opens.</summary>
public partial class PasscodeSetupModuleView : zendeDex.Ui.MacSafeContentView
{
    public PasscodeSetupModuleView()
    {
        InitializeComponent();
    }
}
