/*
 * Code-behind for a MAUI view whose only behavior is loading its XAML-defined layout on
 * construction.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class FinancialAdvisorDetailModuleView : MacSafeContentView
{
    public FinancialAdvisorDetailModuleView()
    {
        // Builds the controls declared in the paired XAML; skipping it leaves the view empty.
        InitializeComponent();
    }
}
