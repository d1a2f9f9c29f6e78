/*
 * Code-behind for a compiled-XAML view; its markup supplies the layout, and the constructor only
 * loads it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddPaymentModuleView : MacSafeContentView
{
    public AddPaymentModuleView()
    {
        // Builds the XAML-declared elements; without this call the view shows nothing.
        InitializeComponent();
    }
}
