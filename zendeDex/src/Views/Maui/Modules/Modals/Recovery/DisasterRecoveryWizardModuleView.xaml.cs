/*
 * Code-behind for a view whose only logic is building its layout from XAML.
 */
using zendeDex.Models.Recovery;
using zendeDex.ViewModels;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class DisasterRecoveryWizardModuleView : MacSafeContentView
{
    public DisasterRecoveryWizardModuleView()
    {
        // Loads the paired XAML markup; without this call the view has no content.
        InitializeComponent();
    }
}
