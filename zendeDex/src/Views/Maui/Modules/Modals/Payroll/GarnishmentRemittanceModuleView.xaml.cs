/*
 * Code-behind for a XAML-defined view; its only work is building that markup when constructed.
 */
using P = zendeDex.Resources.Strings.AppResources;
using zendeDex.Ui;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class GarnishmentRemittanceModuleView : MacSafeContentView
{
    public GarnishmentRemittanceModuleView()
    {
        // Loads the XAML layout; named elements from the markup stay unset until this runs.
        InitializeComponent();
    }
}
