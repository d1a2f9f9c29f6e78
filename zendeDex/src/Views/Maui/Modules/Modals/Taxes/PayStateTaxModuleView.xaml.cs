using System.Diagnostics;
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.ViewModels.Taxes;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

/// <summary>
/// State withholding payment dialog: payment details on the first tab, the state's payment portal
/// in a web view on the second (the view model asks for it after starting a payment).
/// </summary>
public partial class PayStateTaxModuleView : MacSafeContentView
{
    private PayStateTaxViewModel? _vm;

    /// <summary>
    /// Index 0 is the payment details tab and 1 is the state portal tab.
    /// </summary>
    public static readonly BindableProperty SelectedTabIndexProperty =
        BindableProperty.Create(nameof(SelectedTabIndex), typeof(int), typeof(PayStateTaxModuleView), 0);

    public int SelectedTabIndex
    {
        get => (int)GetValue(SelectedTabIndexProperty);
        set => SetValue(SelectedTabIndexProperty, value);
    }

    public PayStateTaxModuleView()
    {
        InitializeComponent();
        // Loaded also covers a context that was assigned before the view joined the tree.
        // HookViewModel detaches first, so calling it twice never leaves two subscriptions.
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        if (_vm != null)
        {
            _vm.NavigateToStatePortalTabRequested -= SelectPortalTab;
        }

        _vm = BindingContext as PayStateTaxViewModel;
        if (_vm == null)
        {
            return;
        }

        _vm.NavigateToStatePortalTabRequested += SelectPortalTab;
        // When the dialog opens on the portal tab, auto-pay preparation also starts. The task is
        // discarded, so its failures are not seen here.
        if (_vm.OpenPortalTabOnLoad)
        {
            SelectPortalTab();
            _ = _vm.PrepareGuidedAutoPayAsync();
        }
    }

    private void OnPaymentDetailsTabClicked(object? sender, EventArgs e) => SelectedTabIndex = 0;

    private void OnStatePortalTabClicked(object? sender, EventArgs e) => SelectPortalTab();

    private void SelectPortalTab()
    {
        SelectedTabIndex = 1;
        LoadPortal();
    }

    private void OnRefreshPortalClicked(object? sender, EventArgs e) => LoadPortal();

    private void LoadPortal()
    {
        try
        {
            // Nothing happens with no view model or a blank URL. Any exception becomes a status
            // message instead of propagating.
            if (_vm != null && !string.IsNullOrWhiteSpace(_vm.PortalUrl))
            {
                StatePortalWebView.Source = new UrlWebViewSource { Url = _vm.PortalUrl };
                _vm.SetStatusMessage(AppResources.PayStateTax_PortalInAppReady);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex.ToString());
            _vm?.SetStatusMessage(AppResources.PayStateTax_PortalInAppInitFailed + ": " + ex.Message);
        }
    }

    private async void OnOpenPortalExternalClicked(object? sender, EventArgs e)
    {
        try
        {
            if (_vm != null && !string.IsNullOrWhiteSpace(_vm.PortalUrl))
            {
                // A malformed URL throws in the Uri constructor and is reported in the catch
                // below.
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(_vm.PortalUrl));
            }
        }
        catch (Exception ex)
        {
            _vm?.SetStatusMessage(AppResources.PayStateTax_OpenPortalFailed + ": " + ex.Message);
        }
    }
}
