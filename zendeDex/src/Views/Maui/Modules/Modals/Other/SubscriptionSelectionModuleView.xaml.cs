using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Subscription;

namespace zendeDex.Views.Maui.Modules.Modals.Other;

// Captures subscription plan selection before billing starts.
public partial class SubscriptionSelectionModuleView : Ui.MacSafeContentView
{
    // Initializes the view.
    public SubscriptionSelectionModuleView()
    {
        // Builds the XAML tree; bindings stay unresolved until a BindingContext is assigned, since
        // none is set here.
        InitializeComponent();
    }
}
