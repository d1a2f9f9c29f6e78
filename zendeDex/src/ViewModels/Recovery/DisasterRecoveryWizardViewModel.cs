/*
 * Drives a numbered recovery wizard for one company. Detection runs the integrity checker and
 * keeps the result. Auto-repair reuses that result, running detection first if there is none. A
 * failed local restore falls through to a cloud restore. Every action updates Step and
 * StatusMessage for the view and writes an entry through the recovery log service. Cloud
 * availability is read from settings in the background after construction, and the cloud command's
 * CanExecute reads the field that load sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Models.Recovery;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Recovery;
using zendeDex.Services.Ui;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.Recovery;

public sealed partial class DisasterRecoveryWizardViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IIntegrityChecker _integrityChecker;
    private readonly IAutoRepairService _autoRepairService;
    private readonly IRestoreService _restoreService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRecoveryLogService _recoveryLogService;
    private readonly ISettingsService _settingsService;
    private readonly ILocalBackupService? _localBackupService;
    private readonly ICompanyService _companyService;
    private readonly Action _close;
    /// <summary>
    /// Stays false until LoadCloudRestoreAvailabilityAsync finishes, so until settings are read the
    /// cloud command is disabled and RestoreCloudAsync reports cloud backup as disabled.
    /// </summary>
    private bool _isCloudRestoreAvailable;
    /// <summary>
    /// Holds the result of the latest DetectIssuesAsync, so repair always acts on the issues the
    /// user last saw.
    /// </summary>
    private IntegrityCheckResult? _lastCheck;
    private string _statusMessage;
    private string _localBackupPath = string.Empty;
    private string _passcode = string.Empty;
    /// <summary>
    /// Wizard position. The code here sets it to 1, 2, 3, 4, 5, 7 or 8.
    /// </summary>
    private int _step = 1;

    public DisasterRecoveryWizardViewModel(
        Guid companyId,
        Company company,
        IIntegrityChecker integrityChecker,
        IAutoRepairService autoRepairService,
        IRestoreService restoreService,
        ICloudBackupService cloudBackupService,
        IRecoveryLogService recoveryLogService,
        ISettingsService settingsService,
        ILocalBackupService localBackupService,
        ICompanyService companyService,
        Action close)
    {
        _companyId = companyId;
        _company = company;
        _integrityChecker = integrityChecker;
        _autoRepairService = autoRepairService;
        _restoreService = restoreService;
        _cloudBackupService = cloudBackupService;
        _recoveryLogService = recoveryLogService;
        _settingsService = settingsService;
        _localBackupService = localBackupService;
        _companyService = companyService;
        _close = close;
        // The initial message matches the initial Step value of 1.
        _statusMessage = AppResources.Recovery_StatusStep1;

        Issues = new ObservableCollection<IntegrityIssue>();
        DetectIssuesCommand = new AsyncRelayCommand(DetectIssuesAsync);
        AutoRepairCommand = new AsyncRelayCommand(AutoRepairAsync);
        BrowseLocalBackupCommand = new RelayCommand(BrowseLocalBackup);
        RestoreLocalCommand = new AsyncRelayCommand(RestoreLocalAsync);
        // CanExecute reads the field directly, so it changes only when WPF re-queries commands,
        // which LoadCloudRestoreAvailabilityAsync forces once the load completes.
        RestoreCloudCommand = new AsyncRelayCommand(RestoreCloudAsync, _ => _isCloudRestoreAvailable);
        OpenBackupRestoreHubCommand = new RelayCommand(OpenBackupRestoreHub);
        RestartAppCommand = new RelayCommand(RestartApp);
        CloseCommand = new RelayCommand(close);
        // The task is discarded, so the constructor returns before cloud availability is known.
        _ = LoadCloudRestoreAvailabilityAsync();
    }

    public string CompanyName => _company.Name;

    public string CompanyLine => string.Format(AppResources.Recovery_CompanyLineFormat, _company.Name);

    public ObservableCollection<IntegrityIssue> Issues { get; }

    public int Step
    {
        get => _step;
        private set
        {
            // StepText is derived from Step, so its change is raised only when Step actually
            // changes.
            if (SetProperty(ref _step, value))
            {
                OnPropertyChanged(nameof(StepText));
            }
        }
    }

    public string StepText => string.Format(AppResources.Recovery_StepFormat, Step);

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public string LocalBackupPath
    {
        get => _localBackupPath;
        set => SetProperty(ref _localBackupPath, value);
    }

    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public ICommand DetectIssuesCommand { get; }
    public ICommand AutoRepairCommand { get; }
    public ICommand BrowseLocalBackupCommand { get; }
    public ICommand RestoreLocalCommand { get; }
    public ICommand RestoreCloudCommand { get; }
    public ICommand OpenBackupRestoreHubCommand { get; }
    public ICommand RestartAppCommand { get; }
    public ICommand CloseCommand { get; }
    public bool IsCloudRestoreAvailable => _isCloudRestoreAvailable;

    private async Task LoadCloudRestoreAvailabilityAsync()
    {
        var settings = await _settingsService.LoadAsync();
        _isCloudRestoreAvailable = settings.OptInCloudBackupEnabled;
        // IsCloudRestoreAvailable has no setter that raises change notification, so it is raised
        // here by hand.
        OnPropertyChanged(nameof(IsCloudRestoreAvailable));
        CommandManager.InvalidateRequerySuggested();
    }

    private async Task DetectIssuesAsync()
    {
        // The wizard moves to step 2 only after the check and the log write complete. If
        // CheckAsync throws, Step stays 1 and _lastCheck keeps its earlier value.
        Step = 1;
        StatusMessage = AppResources.Recovery_StatusDetectingCorruption;
        var result = await _integrityChecker.CheckAsync(_companyId);
        _lastCheck = result;
        // The bound collection is refilled in place, so the view keeps the same instance.
        SyncIssues(result.Issues);
        StatusMessage = result.HasCritical
            ? AppResources.Recovery_StatusCriticalFound
            : AppResources.Recovery_StatusNoCriticalFound;
        // Logs at Critical if any critical issue was found and at Info otherwise, using the status
        // text just shown.
        await _recoveryLogService.WriteAsync(
            "RecoveryDetect",
            result.HasCritical ? RecoverySeverity.Critical : RecoverySeverity.Info,
            StatusMessage);
        Step = 2;
    }

    private async Task AutoRepairAsync()
    {
        // Runs detection on demand so repair never starts without a check result.
        if (_lastCheck is null)
        {
            await DetectIssuesAsync();
        }

        if (_lastCheck is null)
        {
            return;
        }

        Step = 2;
        StatusMessage = AppResources.Recovery_StatusAttemptingAutoRepair;
        var repair = await _autoRepairService.RepairAsync(_companyId, _lastCheck);
        // The repair actions are joined for display. For example, ["Rebuilt index", "Removed
        // orphan"] becomes "Rebuilt index | Removed orphan", and an empty list gives an empty
        // string.
        var actions = string.Join(" | ", repair.Actions);
        StatusMessage = repair.Success
            ? string.Format(AppResources.Recovery_StatusAutoRepairCompletedFormat, actions)
            : string.Format(AppResources.Recovery_StatusAutoRepairFailedFormat, actions);
        // A successful repair is logged at Warning and a failed one at Critical. The final
        // argument passes the outcome.
        await _recoveryLogService.WriteAsync(
            "RecoveryAutoRepair",
            repair.Success ? RecoverySeverity.Warning : RecoverySeverity.Critical,
            StatusMessage,
            repair.Success);
        // On success the wizard jumps to step 8; on failure it goes to step 3.
        Step = repair.Success ? 8 : 3;
    }

    private void BrowseLocalBackup()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = AppResources.BackupRestore_FileFilter,
            Multiselect = false
        };

        // ShowDialog returns bool?, so cancel and null both leave LocalBackupPath unchanged.
        if (dialog.ShowDialog() == true)
        {
            LocalBackupPath = dialog.FileName;
        }
    }

    private async Task RestoreLocalAsync()
    {
        // Step is set to 4 before validation. RestoreCloudAsync tests Step == 4 to decide whether
        // to keep this method's message as a prefix.
        Step = 4;
        if (string.IsNullOrWhiteSpace(LocalBackupPath))
        {
            StatusMessage = AppResources.Recovery_StatusChooseBackupFileFirst;
            return;
        }

        StatusMessage = AppResources.Recovery_StatusValidatingLocalRestore;
        // RestartAfterRestore is false, so the restore itself does not restart the app; restarting
        // stays with RestartAppCommand.
        var restore = await _restoreService.RestoreAsync(new BackupRestoreRequest
        {
            CompanyId = _companyId,
            BackupFilePath = LocalBackupPath,
            CompanyPasscode = Passcode,
            RestartAfterRestore = false
        });

        // Logs at Warning on success and at Critical on failure, with the service's own message.
        await _recoveryLogService.WriteAsync(
            "RecoveryRestoreLocal",
            restore.Success ? RecoverySeverity.Warning : RecoverySeverity.Critical,
            restore.Message,
            restore.Success,
            true);

        StatusMessage = restore.Message;
        if (!restore.Success)
        {
            // This combined text is set before the fallback runs. RestoreCloudAsync then sees Step
            // still at 4 and prefixes the whole text to each of its own messages.
            StatusMessage = $"{restore.Message}\n\n{AppResources.Recovery_TryUnifiedHubHint}\n{AppResources.Recovery_TryingCloudFallback}";
            // The method returns right after the fallback, so the local success path to step 7 is
            // not taken.
            await RestoreCloudAsync();
            return;
        }

        Step = 7;
        // On success the status shows the service message followed by the rebuild suffix.
        StatusMessage = restore.Message + " " + AppResources.Recovery_StatusLocalRestoreRebuildSuffix;
    }

    /// <summary>
    /// Step 5: restores the newest cloud backup of the company with the typed passcode, then moves
    /// to step 7 like a local restore. Coming from a failed local restore, its message stays on top.
    /// </summary>
    private async Task RestoreCloudAsync()
    {
        // The prefix is captured before Step changes to 5. When this runs as the fallback from
        // RestoreLocalAsync, a status of "Bad passcode\n\nhint\nfallback" becomes the prefix and
        // the cloud outcome follows after a newline. When started from the command, Step is
        // normally not 4, so the prefix is empty.
        var prefix = Step == 4 ? StatusMessage + "\n" : string.Empty;
        Step = 5;
        // Checked again here because the fallback call from RestoreLocalAsync bypasses the
        // command's CanExecute.
        if (!_isCloudRestoreAvailable)
        {
            StatusMessage = prefix + AppResources.Recovery_StatusCloudBackupDisabled;
            return;
        }

        try
        {
            // Picks the backup with the latest CreatedAt. An empty list yields null.
            var latest = (await _cloudBackupService.ListAsync(_companyId)).OrderByDescending(x => x.CreatedAt).FirstOrDefault();
            if (latest is null)
            {
                StatusMessage = prefix + AppResources.Recovery_StatusNoCloudBackup;
                return;
            }

            // Shows the backup time converted to local time in the current culture's short date
            // and time ("g").
            StatusMessage = prefix + string.Format(AppResources.Recovery_StatusDownloadingCloudFormat, latest.CreatedAt.ToLocalTime().ToString("g"));
            // Downloads into a per-company folder under the temp path, keyed by the company id in
            // N format (32 hex digits, no hyphens). The returned value is used as the restore file
            // path.
            var downloaded = await _cloudBackupService.DownloadAsync(_companyId, latest.BackupId, Path.Combine(Path.GetTempPath(), "iqp_cloud_recovery", _companyId.ToString("N")));
            var restore = await _restoreService.RestoreAsync(new BackupRestoreRequest
            {
                CompanyId = _companyId,
                BackupFilePath = downloaded,
                CompanyPasscode = Passcode,
                RestartAfterRestore = false
            });
            await _recoveryLogService.WriteAsync(
                "RecoveryRestoreCloud",
                restore.Success ? RecoverySeverity.Warning : RecoverySeverity.Critical,
                restore.Message,
                restore.Success,
                true);
            if (!restore.Success)
            {
                // On failure Step stays at 5 and the message keeps the prefix.
                StatusMessage = prefix + string.Format(AppResources.Recovery_StatusCloudFallbackFailedFormat, restore.Message);
                return;
            }

            Step = 7;
            // On success the prefix is dropped and the wizard moves to step 7, as a local restore
            // does.
            StatusMessage = restore.Message + " " + AppResources.Recovery_StatusLocalRestoreRebuildSuffix;
        }
        catch (Exception ex)
        {
            // An exception from listing, downloading, restoring or logging is shown with the
            // prefix and leaves Step at 5.
            StatusMessage = prefix + string.Format(AppResources.Recovery_StatusCloudFallbackFailedFormat, ex.Message);
        }
    }

    private void OpenBackupRestoreHub()
    {
        // The dialog task is discarded, so this returns as soon as the dialog is opened.
        _ = ModalModuleHost.ShowDialogAsync(
            "Backup & restore",
            close => new zendeDex.ViewModels.Backup.BackupRestoreHubViewModel(
                _localBackupService,
                _cloudBackupService,
                _companyService,
                _settingsService,
                _restoreService,
                close,
                openedInModalDialog: _localBackupService != null,
                companyId: _companyId,
                company: _company,
                initialTabIndex: 1,
                initialRestoreBackupFilePath: string.IsNullOrWhiteSpace(LocalBackupPath) ? null : LocalBackupPath.Trim(),
                initialPasscode: string.IsNullOrWhiteSpace(Passcode) ? null : Passcode));
    }

    private void RestartApp()
    {
        var exePath = Environment.ProcessPath;
        // When the process path is unavailable, nothing happens and the app keeps running.
        if (string.IsNullOrWhiteSpace(exePath))
        {
            return;
        }

        // The new instance is started before the current application shuts down.
        Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
        WpfApplication.Current.Shutdown();
    }

    private void SyncIssues(IEnumerable<IntegrityIssue> issues)
    {
        Issues.Clear();
        foreach (var issue in issues)
        {
            Issues.Add(issue);
        }
    }
}
