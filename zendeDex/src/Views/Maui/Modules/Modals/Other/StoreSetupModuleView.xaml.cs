/*
 * Code-behind whose constructor loads this view's XAML-defined layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Other;

public partial class StoreSetupModuleView : MacSafeContentView
{
    public StoreSetupModuleView()
    {
        InitializeComponent();
    }
}
