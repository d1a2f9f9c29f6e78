/*
 * Code-behind that builds this view's controls from its paired XAML markup on construction.
 */
namespace zendeDex.Views.Maui;

public partial class StoreSetupPageView : zendeDex.Ui.MacSafeContentView
{
    public StoreSetupPageView()
    {
        InitializeComponent();
    }
}
