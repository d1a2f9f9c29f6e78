/*
 * Drives a tax bundle update dialog that checks a remote CDN bundle against the local one,
 * downloads and validates it, applies it, or rolls back, all through ITaxBundleService. Each
 * command sets IsBusy while it runs, which turns off every command except Close through the
 * can-execute checks, and each reports its outcome through SetStatus. A validated download is held
 * in _downloadedBundle until Apply consumes it, so Apply is enabled only between a successful
 * download and a successful apply. The constructor starts a version load and update check without
 * awaiting them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Resources.Strings;
using zendeDex.Services;

namespace zendeDex.ViewModels.Settings;

public sealed class TaxUpdateViewModel : ViewModelBase
{
    /// <summary>
    /// Selects which of IsStatusSuccess, IsStatusError or IsStatusInfo is true; None leaves all
    /// three false.
    /// </summary>
    private enum UpdateStatusKind
    {
        None,
        Success,
        Error,
        Info
    }

    private readonly ITaxBundleService _taxBundleService;
    /// <summary>
    /// The dash placeholder shows until RefreshCurrentVersionAsync replaces it with the local
    /// version or "none".
    /// </summary>
    private string _currentVersion = "—";
    private string _cdnVersion = "—";
    private string _statusMessage = string.Empty;
    private bool _isBusy;
    private UpdateStatusKind _statusKind = UpdateStatusKind.None;
    /// <summary>
    /// The validated remote bundle waiting to be applied; null means nothing is ready, which also
    /// disables ApplyUpdateCommand and makes IsUpdateReady false.
    /// </summary>
    private zendeDex.Models.Tax.TaxBundle? _downloadedBundle;

    public TaxUpdateViewModel(ITaxBundleService taxBundleService, Action closeWindow)
    {
        _taxBundleService = taxBundleService;

        CheckForUpdatesCommand = new AsyncRelayCommand(CheckForUpdatesAsync, _ => !IsBusy);
        DownloadUpdateCommand = new AsyncRelayCommand(DownloadUpdateAsync, _ => !IsBusy);
        // Apply also needs a held bundle, so each path that changes _downloadedBundle calls
        // InvalidateRequerySuggested to make the button re-evaluate.
        ApplyUpdateCommand = new AsyncRelayCommand(ApplyUpdateAsync, _ => !IsBusy && _downloadedBundle != null);
        RollbackCommand = new AsyncRelayCommand(RollbackAsync, _ => !IsBusy);
        CloseCommand = new RelayCommand(closeWindow);

        // The task is discarded. InitializeAsync catches its own exceptions, so none are left
        // unobserved.
        _ = InitializeAsync();
    }

    public string CurrentVersion
    {
        get => _currentVersion;
        private set => SetProperty(ref _currentVersion, value);
    }

    public string CdnVersion
    {
        get => _cdnVersion;
        private set => SetProperty(ref _cdnVersion, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set
        {
            if (SetProperty(ref _statusMessage, value))
                OnPropertyChanged(nameof(HasStatusMessage));
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // CommandManager re-queries CanExecute only on its own triggers, so toggling busy
            // forces every command button to refresh its enabled state.
            if (SetProperty(ref _isBusy, value))
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);
    public bool IsStatusSuccess => _statusKind == UpdateStatusKind.Success;
    public bool IsStatusError => _statusKind == UpdateStatusKind.Error;
    public bool IsStatusInfo => _statusKind == UpdateStatusKind.Info;
    public bool IsUpdateReady => _downloadedBundle != null;

    public ICommand CheckForUpdatesCommand { get; }
    public ICommand DownloadUpdateCommand { get; }
    public ICommand ApplyUpdateCommand { get; }
    public ICommand RollbackCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // The two calls run in sequence. Both callees catch their own failures, so the empty
            // catch is a last resort.
            await RefreshCurrentVersionAsync();
            await CheckForUpdatesAsync();
        }
        catch
        {
        }
    }

    private async Task RefreshCurrentVersionAsync()
    {
        try
        {
            var local = await _taxBundleService.LoadLocalBundleAsync();
            CurrentVersion = local.Version;
        }
        catch
        {
            // Any failure to read the local bundle shows "none" instead of surfacing an error.
            CurrentVersion = "none";
        }
    }

    /// <summary>
    /// Only reports whether an update is available: the remote bundle is downloaded and validated
    /// here but not kept, so DownloadUpdateAsync fetches it again before Apply can run.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, UpdateStatusKind.None);

        try
        {
            var cfg = _taxBundleService.LoadCdnConfig();
            var url = _taxBundleService.BuildBundleUrl(cfg);
            var remote = await _taxBundleService.DownloadBundleAsync(url);
            // CdnVersion is set before the newer check, so the dialog shows the remote version
            // even when no update is needed.
            CdnVersion = remote.Version;

            var newer = await _taxBundleService.IsNewerVersionAsync(remote);
            if (!newer)
            {
                SetStatus("You are already on the latest tax bundle version.", UpdateStatusKind.Info);
                return;
            }

            // Validation runs only for newer bundles; a bundle that is not newer has already
            // returned with Info status.
            var valid = await _taxBundleService.ValidateBundleAsync(remote);
            if (!valid)
            {
                SetStatus("CDN bundle failed validation (hash/schema).", UpdateStatusKind.Error);
                return;
            }

            SetStatus("A newer tax bundle is available. Download it, then Apply Update.", UpdateStatusKind.Info);
        }
        catch (Exception ex)
        {
            SetStatus($"Could not check CDN now. Working offline from cache. ({ex.Message})", UpdateStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task DownloadUpdateAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, UpdateStatusKind.None);

        try
        {
            var cfg = _taxBundleService.LoadCdnConfig();
            var url = _taxBundleService.BuildBundleUrl(cfg);
            var remote = await _taxBundleService.DownloadBundleAsync(url);

            var newer = await _taxBundleService.IsNewerVersionAsync(remote);
            if (!newer)
            {
                // The held bundle is cleared on every unsuccessful path, so Apply cannot act on a
                // stale download from an earlier attempt.
                _downloadedBundle = null;
                SetStatus("No newer bundle to apply.", UpdateStatusKind.Info);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged(nameof(IsUpdateReady));
                return;
            }

            var valid = await _taxBundleService.ValidateBundleAsync(remote);
            if (!valid)
            {
                _downloadedBundle = null;
                SetStatus("Download rejected: bundle validation failed.", UpdateStatusKind.Error);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged(nameof(IsUpdateReady));
                return;
            }

            _downloadedBundle = remote;
            CdnVersion = remote.Version;
            SetStatus("Update downloaded and validated. Click Apply Update.", UpdateStatusKind.Success);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(IsUpdateReady));
        }
        catch (Exception ex)
        {
            _downloadedBundle = null;
            SetStatus($"Download failed. Local cached data remains active. ({ex.Message})", UpdateStatusKind.Error);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(IsUpdateReady));
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ApplyUpdateAsync()
    {
        // Guards against a call made while nothing is held, since CanExecute only governs the
        // bound control.
        if (_downloadedBundle == null)
            return;

        IsBusy = true;
        SetStatus(string.Empty, UpdateStatusKind.None);

        try
        {
            await _taxBundleService.ApplyBundleAsync(_downloadedBundle);
            // CurrentVersion is taken from the applied bundle rather than reloaded from the
            // service.
            CurrentVersion = _downloadedBundle.Version;
            SetStatus($"Applied bundle v{_downloadedBundle.Version}.", UpdateStatusKind.Success);
            // The bundle is released only after a successful apply. On failure it stays held and
            // Apply stays enabled for a retry.
            _downloadedBundle = null;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(IsUpdateReady));
        }
        catch (Exception ex)
        {
            SetStatus($"Apply failed. Previous data remains. ({ex.Message})", UpdateStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RollbackAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, UpdateStatusKind.None);

        try
        {
            var rolled = await _taxBundleService.RollbackToPreviousVersionAsync();
            if (!rolled)
            {
                SetStatus("No previous bundle found to roll back.", UpdateStatusKind.Info);
                return;
            }

            // After a rollback the version is re-read from the local bundle, because the service
            // call returns only a success flag.
            await RefreshCurrentVersionAsync();
            SetStatus($"Rollback complete. Current version: {CurrentVersion}.", UpdateStatusKind.Success);
        }
        catch (Exception ex)
        {
            SetStatus($"Rollback failed: {ex.Message}", UpdateStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void SetStatus(string message, UpdateStatusKind kind)
    {
        // The kind is set and its three flags are announced before the message changes, so the
        // flags already match when StatusMessage's notice fires.
        _statusKind = kind;
        OnPropertyChanged(nameof(IsStatusSuccess));
        OnPropertyChanged(nameof(IsStatusError));
        OnPropertyChanged(nameof(IsStatusInfo));
        StatusMessage = message;
    }
}
