/*
 * Runs a startup gate that checks for an app update, shows the outcome in StatusLine and then
 * moves on to the landing or login page. The constructor starts RunStartupSequenceAsync without
 * awaiting it. That sequence loads settings, clamps the timeout, calls the update check, writes
 * the status on the main thread and then calls CompleteNavigationAsync. A timer running alongside
 * it enables skipping after six seconds if the gate is still busy, and the skip command calls the
 * same navigation method. An interlocked flag lets only the first caller navigate. Awaits use
 * ConfigureAwait(false), so bound properties are set through MainThread.
 */
using System;
using zendeDex.Models;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using zendeDex.Services;
using zendeDex.Services.AppUpdates;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.ViewModels.Landing;

/// <summary>
/// Sideload: optional manifest check. Store/receipt installs skip the network check.
/// </summary>
public sealed class StartupUpdateGateViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IAppUpdateCheckService _updateCheck;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly ISettingsService _settingsService;
    private readonly Localizer _localizer;

    /// <summary>
    /// _navigated is 0 until a caller claims navigation and 1 afterwards; it is an int so
    /// Interlocked can swap it.
    /// </summary>
    private bool _canSkip;
    private int _navigated;
    private string _statusLine = string.Empty;
    /// <summary>
    /// Starts true so the gate shows as busy from construction; the skip timer only enables
    /// skipping while this is still true.
    /// </summary>
    private bool _isBusy = true;

    public StartupUpdateGateViewModel(
        INavigationService navigation,
        IAppUpdateCheckService updateCheck,
        OnboardingStateService onboardingStateService,
        ISettingsService settingsService,
        Localizer localizer)
    {
        _navigation = navigation;
        _updateCheck = updateCheck;
        _onboardingStateService = onboardingStateService;
        _settingsService = settingsService;
        _localizer = localizer;
        // Set before the sequence starts, so the first render shows the checking text.
        _statusLine = L("StartupGate_Checking");

        SkipCommand = new RelayCommand(
            () => _ = SkipAndContinueAsync(),
            () => CanSkip);

        // Not awaited: the constructor returns while the check is still running.
        _ = RunStartupSequenceAsync();
    }

    public string Title => L("StartupGate_Title");

    public string Subtitle => L("StartupGate_Subtitle");

    public string SkipLabel => L("StartupGate_Skip");

    public string StatusLine
    {
        get => _statusLine;
        private set => SetProperty(ref _statusLine, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public bool CanSkip
    {
        get => _canSkip;
        private set
        {
            if (SetProperty(ref _canSkip, value))
            {
                // Only on a real change, command sources are asked to re-query SkipCommand's
                // CanExecute, which reads CanSkip.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand SkipCommand { get; }

    private async Task SkipAndContinueAsync()
    {
        // The update check keeps running after a skip, but its own CompleteNavigationAsync call
        // then returns at once because the flag is already set.
        IsBusy = false;
        CanSkip = false;
        await CompleteNavigationAsync().ConfigureAwait(false);
    }

    private async Task RunStartupSequenceAsync()
    {
        try
        {
            // Lets the navigation that built this gate show it first: with no manifest the whole
            // sequence can finish without a real wait and would be overwritten by the gate.
            await Task.Yield();

            // Not awaited, so the skip option can appear while a slow check is still pending.
            _ = StartSkipAvailabilityTimerAsync();

            string? sideloadProductId = null;
            var settings = await _settingsService.LoadAsync().ConfigureAwait(false);

            // Keeps the timeout between 3 and 30 seconds: a setting of 0 gives 3, 60 gives 30, and
            // 10 stays 10.
            var timeout = TimeSpan.FromSeconds(Math.Clamp(settings.StartupUpdateCheckTimeoutSeconds, 3, 30));
            var result = await _updateCheck
                .CheckForUpdatesAsync(
                    settings.SideloadUpdateManifestUrl,
                    sideloadProductId,
                    timeout)
                .ConfigureAwait(false);

            // Both branches prefer the service's DetailMessage and fall back to localized text
            // when it is blank.
            if (result.HasUpdate)
            {
                var body = string.IsNullOrWhiteSpace(result.DetailMessage)
                    ? L("StartupGate_UpdateFound")
                    : result.DetailMessage;

                // StatusLine raises change notifications for the UI, and after
                // ConfigureAwait(false) this code may be on a pool thread, so it is set on the
                // main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    StatusLine = body;
                }).ConfigureAwait(false);
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    StatusLine = string.IsNullOrWhiteSpace(result.DetailMessage)
                        ? L("StartupGate_UpToDate")
                        : result.DetailMessage;
                }).ConfigureAwait(false);
            }

            await CompleteNavigationAsync().ConfigureAwait(false);
        }
        catch
        {
            // A failure in loading settings or in the check is shown as up to date, and startup
            // still moves on.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                StatusLine = L("StartupGate_UpToDate");
            }).ConfigureAwait(false);

            await CompleteNavigationAsync().ConfigureAwait(false);
        }
        finally
        {
            // Runs on every path, so the gate stops showing busy. Because the timer checks IsBusy
            // on the main thread, it cannot enable skipping after this.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                IsBusy = false;
                CanSkip = false;
            }).ConfigureAwait(false);
        }
    }

    private async Task StartSkipAvailabilityTimerAsync()
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(6)).ConfigureAwait(false);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (IsBusy)
                {
                    CanSkip = true;
                }
            }).ConfigureAwait(false);
        }
        catch
        {
            // ignore
        }
    }

    private static void LaunchUpdate(AppUpdateCheckResult result)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(result.SideloadDownloadPageUrl) &&
                Uri.TryCreate(result.SideloadDownloadPageUrl, UriKind.Absolute, out var download))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = download.ToString(),
                    UseShellExecute = true,
                });
                return;
            }

            if (!string.IsNullOrWhiteSpace(result.StoreProductId))
            {
                var uri = $"ms-windows-store://pdp/?ProductId={Uri.EscapeDataString(result.StoreProductId)}";
                Process.Start(new ProcessStartInfo
                {
                    FileName = uri,
                    UseShellExecute = true,
                });
                return;
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = "ms-windows-store://downloadsandupdates",
                UseShellExecute = true,
            });
        }
        catch
        {
            // ignore
        }
    }

    private async Task CompleteNavigationAsync()
    {
        // Sets 1 only if the value was 0 and returns the previous value; non-zero means another
        // caller has already claimed navigation.
        if (Interlocked.CompareExchange(ref _navigated, 1, 0) != 0)
        {
            return;
        }

        try
        {
            // The onboarding state is loaded off the main thread; only the navigation itself is
            // marshalled.
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(false);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Users who are neither fully onboarded nor have a known account identity go to
                // the landing page; everyone else goes to login.
                if (!OnboardingProgress.IsFullyOnboarded(state) && !OnboardingProgress.HasKnownAccountIdentity(state))
                {
                    _navigation.NavigateTo<LandingPageViewModel>();
                    return;
                }

                _navigation.NavigateTo<LoginViewModel>();
            }).ConfigureAwait(false);
        }
        catch
        {
            // Clears the flag so a later caller can still navigate.
            Interlocked.Exchange(ref _navigated, 0);
            throw;
        }
    }

    private string L(string key) => _localizer[key];
}
