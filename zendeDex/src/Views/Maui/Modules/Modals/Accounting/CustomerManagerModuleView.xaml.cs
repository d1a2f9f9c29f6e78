/*
 * Code-behind for a MAUI view whose XAML markup is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CustomerManagerModuleView
{
    public CustomerManagerModuleView()
    {
        // Builds the XAML-defined controls, so any later setup must follow this call.
        InitializeComponent();
    }
}
