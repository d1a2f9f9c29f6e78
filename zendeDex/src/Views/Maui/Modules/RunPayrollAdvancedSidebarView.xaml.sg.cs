/*
 * Defines a MAUI content view whose XAML-compiled layout the constructor builds.
 */
namespace zendeDex.Views.Maui.Modules;
[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class RunPayrollAdvancedSidebarView : global::Microsoft.Maui.Controls.ContentView
{
    public RunPayrollAdvancedSidebarView()
    {
        // Creates the elements declared in the view's XAML; named children are unset until this
        // returns.
        InitializeComponent();
    }
}
