/*
 * Code-behind whose constructor only loads the controls declared in the paired XAML file.
 */
namespace zendeDex.Views.Maui;

public partial class SubscriptionSelectionPageView : zendeDex.Ui.MacSafeContentView
{
    public SubscriptionSelectionPageView()
    {
        InitializeComponent();
    }
}
