/*
 * Builds a XAML-defined view, loading its markup when the constructor runs.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class TaxUpdateModuleView : MacSafeContentView
{
    public TaxUpdateModuleView()
    {
        InitializeComponent();
    }
}
