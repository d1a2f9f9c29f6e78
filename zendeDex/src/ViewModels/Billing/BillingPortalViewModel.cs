/*
 * Drives a billing portal page: it exposes a URL for the view's browser, using a default unless a
 * non-blank URL is passed in, which is trimmed, plus commands to reload it, open it in the
 * system's default handler, or return to the company list.
 */
using System;
using System.Windows.Input;
using zendeDex.Services;

namespace zendeDex.ViewModels.Billing;

public sealed class BillingPortalViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;

    private string _portalUrl = "https://billing-portal.example";
    private bool _isBrowserVisible = true;
    private string _statusMessage = string.Empty;

    public BillingPortalViewModel(INavigationService navigation, string? initialPortalUrl = null)
    {
        _navigation = navigation;
        if (!string.IsNullOrWhiteSpace(initialPortalUrl))
        {
            _portalUrl = initialPortalUrl.Trim();
        }

        RefreshCommand = new RelayCommand(() =>
        {
            // Force browser reload by reassigning source.
            var current = PortalUrl;
            // Clearing and then restoring the same URL produces a new source assignment on the
            // bound browser, which a single same-value assignment would not.
            PortalUrl = string.Empty;
            PortalUrl = current;
            StatusMessage = "Reloaded billing portal.";
        });

        OpenExternalCommand = new RelayCommand(() =>
        {
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler;
                // any failure to start it is reported in StatusMessage instead of propagating.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = PortalUrl,
                    UseShellExecute = true
                });
                StatusMessage = "Opened billing portal in external browser.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Could not open browser: " + ex.Message;
            }
        });

        // Navigates to the company list with a null parameter.
        BackToDashboardCommand = new RelayCommand(() =>
            _navigation.NavigateTo<CompanyListViewModel>(null));
    }

    public string PortalUrl
    {
        get => _portalUrl;
        set => SetProperty(ref _portalUrl, value);
    }

    public bool IsBrowserVisible
    {
        get => _isBrowserVisible;
        set => SetProperty(ref _isBrowserVisible, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand OpenExternalCommand { get; }
    public ICommand BackToDashboardCommand { get; }
}
