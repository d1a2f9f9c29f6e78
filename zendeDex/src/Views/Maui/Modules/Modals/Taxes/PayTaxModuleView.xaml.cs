/*
 * A two-tab modal view whose selected tab lives in a bindable property: 0 shows payment details
 * and 1 shows EFTPS help. Whenever the binding context changes or the view loads, it re-attaches
 * to the current PayTaxViewModel's navigation event. If that view model asks to open EFTPS on
 * load, it switches tabs and starts guided auto-pay preparation. Opening the EFTPS tab loads
 * locally prepared help files into a web view.
 */
using System;
using System.Diagnostics;
using Microsoft.Maui.Controls;
using zendeDex.Ui;
using zendeDex.ViewModels.Taxes;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class PayTaxModuleView : MacSafeContentView
{
    private const string EftpsHomeUrl = "https://www.eftps.gov/eftps/";

    /// <summary>
    /// Remembers the subscribed view model so HookViewModel can detach from it before attaching to
    /// a new context.
    /// </summary>
    private PayTaxViewModel? _vm;

    /// <summary>
    /// The default of 0 means a new view starts on the payment details tab.
    /// </summary>
    public static readonly Microsoft.Maui.Controls.BindableProperty SelectedTabIndexProperty =
        Microsoft.Maui.Controls.BindableProperty.Create(
            nameof(SelectedTabIndex),
            typeof(int),
            typeof(PayTaxModuleView),
            0);

    public int SelectedTabIndex
    {
        get => (int)GetValue(SelectedTabIndexProperty);
        set => SetValue(SelectedTabIndexProperty, value);
    }

    public PayTaxModuleView()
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
        // Unsubscribing first means that a second call with the same view model, once from Loaded
        // and once from the context change, still leaves a single handler.
        if (_vm != null)
        {
            _vm.NavigateToEftpsTabRequested -= SelectEftpsTab;
        }

        _vm = BindingContext as PayTaxViewModel;
        if (_vm == null)
        {
            return;
        }

        _vm.NavigateToEftpsTabRequested += SelectEftpsTab;
        if (_vm.OpenEftpsTabOnLoad)
        {
            SelectEftpsTab();
            // This is started without awaiting, so hooking returns at once.
            _ = _vm.PrepareGuidedAutoPayAsync();
        }
    }

    private void OnPaymentDetailsTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 0;
    }

    private void OnEftpsHelpTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 1;
        EnsureEftpsWebView();
    }

    private void SelectEftpsTab()
    {
        SelectedTabIndex = 1;
        EnsureEftpsWebView();
    }

    private void EnsureEftpsWebView()
    {
        // This runs without awaiting; LoadEftpsWebViewAsync catches and logs its own exceptions.
        _ = LoadEftpsWebViewAsync();
    }

    private async System.Threading.Tasks.Task LoadEftpsWebViewAsync()
    {
        try
        {
            var path = await EftpsHelpContentService.EnsureLocalFilesAsync();

            // An empty path or a missing web view leaves the current source unchanged.
            if (EftpsWebView != null && !string.IsNullOrEmpty(path))
            {
                var uri = new Uri(path);
                // A file path yields a file URI plus "?bust=" and the current ticks, so every
                // refresh sets a URL that differs from the previous one.
                var cacheBuster = $"{uri.AbsoluteUri}?bust={DateTime.Now.Ticks}";
                EftpsWebView.Source = new UrlWebViewSource { Url = cacheBuster };
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex.ToString());
        }
    }

    private void OnRefreshEftpsClicked(object? sender, EventArgs e)
    {
        EnsureEftpsWebView();
    }

    /// <summary>
    /// If the launcher fails, the empty catch swallows the error and the click does nothing.
    /// </summary>
    private async void OnOpenEftpsExternalClicked(object? sender, EventArgs e)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(EftpsHomeUrl));
        }
        catch
        {
        }
    }
}
