/*
 * Code-behind for a payroll setup view whose controls come from its XAML, parsed at runtime
 * because XAML compilation is skipped.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class BenefitPlanSetupModuleView : MacSafeContentView
{
    public BenefitPlanSetupModuleView()
    {
        // Builds the controls declared in the paired XAML; without this call the view shows
        // nothing.
        InitializeComponent();
    }
}
