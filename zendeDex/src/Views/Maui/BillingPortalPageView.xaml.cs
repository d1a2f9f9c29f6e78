/*
 * Keeps the embedded web view showing the view model's portal address. On load or binding-context
 * change it re-subscribes to the current view model and navigates, then navigates again whenever
 * the address property changes.
 */
using System.ComponentModel;
using zendeDex.ViewModels.Billing;

namespace zendeDex.Views.Maui;

public partial class BillingPortalPageView : zendeDex.Ui.MacSafeContentView
{
    private BillingPortalViewModel? _vm;

    public BillingPortalPageView()
    {
        InitializeComponent();
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        // Unsubscribing first matters because this runs on both load and binding changes;
        // otherwise the same view model would get the handler twice.
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _vm = BindingContext as BillingPortalViewModel;
        if (_vm is null)
        {
            return;
        }

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        NavigatePortal();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BillingPortalViewModel.PortalUrl))
        {
            NavigatePortal();
        }
    }

    private void NavigatePortal()
    {
        if (_vm is null)
        {
            return;
        }

        var raw = _vm.PortalUrl?.Trim();
        // A null, empty or blank address clears the web view rather than leaving the previous page
        // on screen.
        if (string.IsNullOrWhiteSpace(raw))
        {
            PortalWebView.Source = null;
            return;
        }

        PortalWebView.Source = raw;
    }
}
