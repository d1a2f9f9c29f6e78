/*
 * Code-behind for a content view whose XAML is parsed at runtime rather than precompiled.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class TaxPaymentCenterModuleView : MacSafeContentView
{
    public TaxPaymentCenterModuleView()
    {
        InitializeComponent();
    }
}
