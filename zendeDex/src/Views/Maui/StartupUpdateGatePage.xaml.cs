/*
 * A MAUI content view whose layout is defined entirely in XAML.
 */
namespace zendeDex.Views.Maui;

public partial class StartupUpdateGatePage : ContentView
{
    public StartupUpdateGatePage()
    {
        // Builds the elements declared in the paired XAML markup.
        InitializeComponent();
    }
}
