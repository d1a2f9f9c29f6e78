/*
 * Builds the markup-defined module view and lets its owner decide what closing it does.
 */
using zendeDex.Resources.Strings;

namespace zendeDex.Views.Maui.Modules;

public partial class PayrollChangeChartModuleView : ContentView
{
    public PayrollChangeChartModuleView()
    {
        InitializeComponent();
    }

    public void SetCloseHandler(Action close)
    {
        // Each call replaces the button's previous command, so only the latest action runs.
        CloseButton.Command = new Command(close);
    }
}
