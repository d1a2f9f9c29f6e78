/*
 * A view whose paired XAML is loaded at runtime, because XAML compilation is skipped.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class SafeModeModuleView : MacSafeContentView
{
    public SafeModeModuleView()
    {
        // Builds the controls from the paired XAML; without this call the view shows nothing.
        InitializeComponent();
    }
}
