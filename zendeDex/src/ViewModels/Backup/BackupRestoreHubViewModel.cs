/*
 * Builds a two-tab backup and restore hub. A BackupViewModel for the Create Backup tab is made
 * only when the hub is opened modally with a company id, a company and both backup services. A
 * UnifiedRestoreViewModel is always made. An optional backup file path and passcode are pushed
 * into the restore view model after it is built. The starting tab is clamped so that a
 * restore-only hub always starts on tab 0.
 */
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;

namespace zendeDex.ViewModels.Backup;

/// <summary>
/// Tabbed hub for backup and restore. Each tab delegates to an existing view model which remains the
/// single source of truth for its operations.
/// </summary>
public sealed class BackupRestoreHubViewModel : ViewModelBase
{
    private int _selectedTabIndex;

    public BackupRestoreHubViewModel(
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        ICompanyService companyService,
        ISettingsService settingsService,
        IRestoreService restoreService,
        Action close,
        bool openedInModalDialog = false,
        Guid? companyId = null,
        Company? company = null,
        int initialTabIndex = 0,
        string? initialRestoreBackupFilePath = null,
        string? initialPasscode = null)
    {
        CloseCommand = new RelayCommand(close);

        ShowBackupTab = openedInModalDialog
            && companyId.HasValue
            && company != null
            && localBackupService != null
            && cloudBackupService != null;

        if (ShowBackupTab)
        {
            // The backup view model gets a no-op close action, so its own CloseCommand does
            // nothing and closing goes through the hub's CloseCommand.
            Backup = new BackupViewModel(
                companyId!.Value,
                company!,
                localBackupService,
                cloudBackupService,
                settingsService,
                companyService,
                () => { });
        }

        // The restore view model runs standalone whenever no company id is supplied, even if a
        // company object was passed.
        Restore = new UnifiedRestoreViewModel(
            restoreService,
            cloudBackupService,
            settingsService,
            close,
            isStandalone: !companyId.HasValue,
            companyId,
            company);

        // Null or whitespace-only values are ignored, which leaves the restore view model's own
        // defaults in place.
        if (!string.IsNullOrWhiteSpace(initialRestoreBackupFilePath))
        {
            Restore.BackupFilePath = initialRestoreBackupFilePath;
        }

        if (!string.IsNullOrWhiteSpace(initialPasscode))
        {
            Restore.Passcode = initialPasscode;
        }

        // With the Backup tab, an initialTabIndex of 5 becomes 1 and -2 becomes 0. Without it, any
        // index becomes 0 because restore is then the only tab.
        _selectedTabIndex = ShowBackupTab
            ? Math.Clamp(initialTabIndex, 0, 1)
            : 0;
    }

    /// <summary>False when only Restore is shown (Load Backup menu) without the Create Backup tab.</summary>
    public bool ShowBackupTab { get; }

    /// <summary>True when the hub is restore-only (no Create Backup tab).</summary>
    public bool ShowStandaloneRestoreOnly => !ShowBackupTab;

    public BackupViewModel? Backup { get; }

    public UnifiedRestoreViewModel Restore { get; }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public string WindowTitle => AppResources.BackupRestore_WindowTitle;

    public string Subtitle => AppResources.BackupRestore_Subtitle;

    public ICommand CloseCommand { get; }
}
