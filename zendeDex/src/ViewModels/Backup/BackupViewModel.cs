/*
 * Drives the Create Backup screen for one company. The scope and inclusion checkboxes become a
 * BackupCreateOptions that is passed to the local backup service, and every real checkbox change
 * recomputes an estimated size from files on disk. The constructor starts InitializeAsync without
 * awaiting it. That method reads the cloud opt-in from settings, which gates the upload option,
 * the cloud history and cloud download, and then loads history and the first size estimate. Until
 * it finishes, _optInCloudBackup is false, so cloud features stay off. Cloud download asks for a
 * passphrase, stores it in settings, downloads the archive and restores it through the local
 * backup service.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services;
using zendeDex.Services.Backup;

namespace zendeDex.ViewModels.Backup;

public sealed class BackupViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly ILocalBackupService _localBackupService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyService _companyService;
    private readonly Action _close;
    private bool _includeSettings;
    private bool _isFullEnvironmentScope;
    private bool _alsoUploadToCloud;
    private BackupMetadata? _selectedCloudBackup;
    /// <summary>
    /// Written only in InitializeAsync, so a settings change made after this view model exists is
    /// not seen by it.
    /// </summary>
    private bool _optInCloudBackup;
    private string _notes = string.Empty;
    private string _passcode = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _includeAppDatabase = true;
    private bool _includeCompanyDatabase = true;
    private bool _includeCompanyDocuments = true;
    private bool _includeYearEndDocuments = true;
    private bool _includeTaxFormExports = true;
    /// <summary>
    /// Held as text for binding. ParseRetentionCount turns it into a number and resets invalid text
    /// to "10".
    /// </summary>
    private string _companyCloudRetentionCount = "10";
    private string _estimatedBackupSizeDisplay = string.Empty;

    public BackupViewModel(
        Guid companyId,
        Company company,
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        ISettingsService settingsService,
        ICompanyService companyService,
        Action close)
    {
        _companyId = companyId;
        _company = company;
        _localBackupService = localBackupService;
        _cloudBackupService = cloudBackupService;
        _settingsService = settingsService;
        _companyService = companyService;
        _close = close;
        // Shows the "calculating" text until the first estimate from InitializeAsync replaces it.
        _estimatedBackupSizeDisplay = Resources.Strings.AppResources.BackupRestore_EstimatedSizeCalculating;

        LocalHistory = [];
        CloudHistory = [];

        CreateBackupCommand = new AsyncRelayCommand(CreateBackupAsync);
        RefreshCommand = new AsyncRelayCommand(LoadHistoryAsync);
        DownloadCloudBackupCommand = new AsyncRelayCommand(
            DownloadCloudBackupAsync,
            _ => _optInCloudBackup && SelectedCloudBackup != null);
        ApplyPresetCommand = new RelayCommand(p => ApplyPreset(p?.ToString()));
        CloseCommand = new RelayCommand(close);

        // Fire-and-forget. InitializeAsync catches its own exceptions and shows them in
        // StatusMessage.
        _ = InitializeAsync();
    }

    public string CompanyName => _company.Name;

    /// <summary>
    /// Passcode protection counts as enabled only when the flag is set and both the hash and the
    /// salt are non-blank.
    /// </summary>
    public bool IsCompanyPasscodeEnabled =>
        _company.RequirePasscodeOnOpen
        && !string.IsNullOrWhiteSpace(_company.PasscodeHash)
        && !string.IsNullOrWhiteSpace(_company.PasscodeSalt);

    public string BackupPasscodeHelpText =>
        IsCompanyPasscodeEnabled
            ? Resources.Strings.AppResources.BackupRestore_BackupPasscodeHelpEnabled
            : Resources.Strings.AppResources.BackupRestore_BackupPasscodeHelpDisabled;

    public string SettingsBackupWarningText => Resources.Strings.AppResources.BackupRestore_SettingsBackupWarningText;

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IncludeAppDatabase
    {
        get => _includeAppDatabase;
        set
        {
            // A refresh starts only when SetProperty reports a real change. Refreshes are not
            // awaited, so several can overlap, and whichever finishes last sets the displayed
            // estimate.
            if (SetProperty(ref _includeAppDatabase, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IncludeCompanyDatabase
    {
        get => _includeCompanyDatabase;
        set
        {
            if (SetProperty(ref _includeCompanyDatabase, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IncludeCompanyDocuments
    {
        get => _includeCompanyDocuments;
        set
        {
            if (SetProperty(ref _includeCompanyDocuments, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IncludeYearEndDocuments
    {
        get => _includeYearEndDocuments;
        set
        {
            if (SetProperty(ref _includeYearEndDocuments, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IncludeTaxFormExports
    {
        get => _includeTaxFormExports;
        set
        {
            if (SetProperty(ref _includeTaxFormExports, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IncludeSettings
    {
        get => _includeSettings;
        set
        {
            if (SetProperty(ref _includeSettings, value))
            {
                _ = RefreshEstimatedBackupSizeAsync();
            }
        }
    }

    public bool IsFullEnvironmentScope
    {
        get => _isFullEnvironmentScope;
        set
        {
            if (!SetProperty(ref _isFullEnvironmentScope, value))
            {
                return;
            }

            // IsCompanyOnlyScope is computed from the same field, so its change has to be raised
            // by hand.
            OnPropertyChanged(nameof(IsCompanyOnlyScope));
            // Full scope forces both databases on. Each of these assignments can start its own
            // refresh before the final one below. Switching back to company scope leaves both
            // flags as they are.
            if (value)
            {
                IncludeAppDatabase = true;
                IncludeCompanyDatabase = true;
            }

            _ = RefreshEstimatedBackupSizeAsync();
        }
    }

    /// <summary>Selected when backup covers only the current company (single-company data + documents).</summary>
    public bool IsCompanyOnlyScope
    {
        get => !_isFullEnvironmentScope;
        set
        {
            // Setting false is ignored, so unchecking the company-only option never switches to
            // full scope. Only a true value changes anything.
            if (!value)
            {
                return;
            }

            IsFullEnvironmentScope = false;
        }
    }

    public bool AlsoUploadToCloud
    {
        get => _alsoUploadToCloud;
        set
        {
            if (!SetProperty(ref _alsoUploadToCloud, value))
            {
                return;
            }

            // The retention field's visibility depends on this flag, so its change is raised here.
            OnPropertyChanged(nameof(ShowCloudRetentionForUpload));
        }
    }

    public bool ShowCloudUploadOption => _optInCloudBackup;

    /// <summary>True when the cloud-backup opt-in toggle is enabled in Settings.</summary>
    public bool IsCloudBackupOptInEnabled => _optInCloudBackup;

    /// <summary>
    /// Column span for the Local Backup History card; widens when cloud backup is off.
    /// </summary>
    public int LocalBackupHistoryGridColumnSpan => _optInCloudBackup ? 1 : 2;

    public bool ShowCloudRetentionForUpload => _optInCloudBackup && _alsoUploadToCloud;

    public string CompanyCloudRetentionCount
    {
        get => _companyCloudRetentionCount;
        set => SetProperty(ref _companyCloudRetentionCount, value);
    }

    public string EstimatedBackupSizeDisplay
    {
        get => _estimatedBackupSizeDisplay;
        private set => SetProperty(ref _estimatedBackupSizeDisplay, value);
    }

    public ObservableCollection<BackupMetadata> LocalHistory { get; }

    public ObservableCollection<BackupMetadata> CloudHistory { get; }

    public BackupMetadata? SelectedCloudBackup
    {
        get => _selectedCloudBackup;
        set
        {
            if (SetProperty(ref _selectedCloudBackup, value))
            {
                // Asks the command system to re-query CanExecute, which the download command's
                // predicate depends on.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand CreateBackupCommand { get; }

    public ICommand RefreshCommand { get; }

    public ICommand DownloadCloudBackupCommand { get; }

    public ICommand ApplyPresetCommand { get; }

    public ICommand CloseCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            // The derived cloud properties read this field directly, so each one needs an explicit
            // change notification.
            _optInCloudBackup = settings.OptInCloudBackup;
            OnPropertyChanged(nameof(ShowCloudUploadOption));
            OnPropertyChanged(nameof(IsCloudBackupOptInEnabled));
            OnPropertyChanged(nameof(LocalBackupHistoryGridColumnSpan));
            OnPropertyChanged(nameof(ShowCloudRetentionForUpload));

            // Keeps the upload checkbox cleared when cloud backup is turned off in settings.
            if (!_optInCloudBackup)
            {
                AlsoUploadToCloud = false;
            }

            // History loads before the size estimate. A failure in either one ends up in the catch
            // below, and the remaining step is skipped.
            await LoadHistoryAsync();
            await RefreshEstimatedBackupSizeAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Resources.Strings.AppResources.BackupRestore_StatusHistoryLoadFailedFormat, ex.Message);
        }
    }

    private async Task CreateBackupAsync()
    {
        // Full environment backups are refused while the company has passcode protection.
        if (IsCompanyPasscodeEnabled && IsFullEnvironmentScope)
        {
            StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusFullBackupNotAllowedPasscode;
            return;
        }

        // Company scope needs at least one piece of company content, because the app database and
        // settings alone do not satisfy this check. Full scope always passes it.
        if (!IsFullEnvironmentScope && !IncludeCompanyDatabase && !IncludeCompanyDocuments
            && !IncludeYearEndDocuments && !IncludeTaxFormExports)
        {
            StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusCompanyScopeRequired;
            return;
        }

        StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusCreating;

        var result = await _localBackupService.CreateBackupAsync(new BackupCreateOptions
        {
            CompanyId = _companyId,
            Notes = Notes,
            Passcode = string.IsNullOrWhiteSpace(Passcode) ? null : Passcode,
            RetentionCount = ApplicationConstants.BackupDefaultRetentionCount,
            CompanyCloudRetentionCount = ParseRetentionCount(),
            IncludeAppDatabase = IsFullEnvironmentScope ? IncludeAppDatabase : false,
            IncludeCompanyDatabase = IncludeCompanyDatabase,
            IncludeCompanyDocuments = IncludeCompanyDocuments,
            IncludeYearEndDocuments = IncludeYearEndDocuments,
            IncludeTaxFormExports = IncludeTaxFormExports,
            IncludeSettings = IncludeSettings,
            UploadToCloud = _optInCloudBackup && AlsoUploadToCloud
        }, CancellationToken.None);

        // Notes and passcode are cleared whether the backup succeeded or failed.
        Notes = string.Empty;
        Passcode = string.Empty;
        // On success, the saved path is shown with one of four suffixes: uploaded, failed with no
        // detail, failed with CloudMessage, or skipped when no upload was attempted. On failure,
        // CloudMessage is used as the detail text.
        StatusMessage = result.Success
            ? string.Format(
                Resources.Strings.AppResources.BackupRestore_StatusSavedFormat,
                result.BackupFilePath,
                result.CloudAttempted
                    ? result.CloudUploaded
                        ? Resources.Strings.AppResources.BackupRestore_CloudUploadSuccessSuffix
                        : string.IsNullOrWhiteSpace(result.CloudMessage)
                            ? Resources.Strings.AppResources.BackupRestore_CloudUploadAttemptedFailedSuffix
                            : string.Format(Resources.Strings.AppResources.BackupRestore_CloudUploadFailedSuffixFormat, result.CloudMessage)
                    : Resources.Strings.AppResources.BackupRestore_CloudUploadSkippedSuffix)
            : string.Format(Resources.Strings.AppResources.BackupRestore_StatusFailedFormat, result.CloudMessage);

        // Reloads the history so the new backup appears.
        await LoadHistoryAsync();
    }

    private async Task LoadHistoryAsync()
    {
        // Exceptions from the local history call are not caught here, and they reach the caller.
        LocalHistory.Clear();
        foreach (var item in await _localBackupService.GetHistoryAsync(_companyId))
        {
            LocalHistory.Add(item);
        }

        // The cloud list is cleared even when cloud is off, so it stays empty in that case.
        CloudHistory.Clear();
        if (!_optInCloudBackup)
        {
            return;
        }

        // If listing fails partway, items added before the failure stay in CloudHistory.
        try
        {
            foreach (var item in await _cloudBackupService.ListAsync(_companyId))
            {
                CloudHistory.Add(item);
            }
        }
        catch
        {
            // Cloud is optional; local history remains available.
        }
    }

    private async Task DownloadCloudBackupAsync()
    {
        if (!_optInCloudBackup)
        {
            StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusCloudDisabled;
            return;
        }

        if (SelectedCloudBackup == null)
        {
            return;
        }

        // Cancel returns null, and an empty or blank entry also aborts the download.
        var passphrase = await App.Current.MainPage!.DisplayPromptAsync(
            Resources.Strings.AppResources.BackupRestore_PromptPassphraseTitle,
            Resources.Strings.AppResources.BackupRestore_PromptPassphraseMessage,
            Resources.Strings.AppResources.BackupRestore_PromptPassphraseAccept,
            Resources.Strings.AppResources.BackupRestore_PromptPassphraseCancel);

        if (string.IsNullOrWhiteSpace(passphrase))
        {
            return;
        }

        // The passphrase is written into settings before the download starts, so it stays stored
        // even if the download or restore fails. It replaces any earlier value.
        await SavePassphraseAsync(passphrase);
        StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusDownloading;

        try
        {
            // Downloads into Documents/zendeDex/Backups/<company id without
            // hyphens>/CloudDownloads. The returned file path is then used as the archive to
            // restore.
            var download = await _cloudBackupService.DownloadAsync(
                _companyId,
                SelectedCloudBackup.BackupId,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Backups", _companyId.ToString("N"), "CloudDownloads"));
            // The restore skips the ownership precheck for downloaded archives and targets the
            // current company.
            var result = await _localBackupService.RestoreFromArchiveAsync(new BackupRestoreContext
            {
                BackupFilePath = download,
                CompanyId = _companyId,
                SkipOwnershipPrecheck = true
            });

            StatusMessage = result.Success
                ? string.Format(Resources.Strings.AppResources.BackupRestore_StatusCloudSucceededFormat, result.Message)
                : string.Format(Resources.Strings.AppResources.BackupRestore_StatusCloudFailedFormat, result.Message);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Resources.Strings.AppResources.BackupRestore_StatusCloudFailedFormat, ex.Message);
        }
    }

    private async Task SavePassphraseAsync(string passphrase)
    {
        // Load, modify and save: the whole settings object is read, one field is changed, and it
        // is saved back.
        var settings = await _settingsService.LoadAsync();
        settings.BackupEncryptionPassphrase = passphrase;
        await _settingsService.SaveAsync(settings);
    }

    private void ApplyPreset(string? presetKey)
    {
        // Each assignment can start its own refresh through its setter. An unknown or null key
        // changes nothing but still starts a refresh below.
        switch (presetKey)
        {
            case "full":
                IncludeAppDatabase = true;
                IncludeCompanyDatabase = true;
                IncludeCompanyDocuments = true;
                IncludeYearEndDocuments = true;
                IncludeTaxFormExports = true;
                IncludeSettings = true;
                StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusPresetFull;
                break;
            case "fast":
                IncludeAppDatabase = false;
                IncludeCompanyDatabase = true;
                IncludeCompanyDocuments = false;
                IncludeYearEndDocuments = false;
                IncludeTaxFormExports = true;
                IncludeSettings = false;
                StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusPresetFast;
                break;
            case "forms":
                IncludeAppDatabase = false;
                IncludeCompanyDatabase = true;
                IncludeCompanyDocuments = false;
                IncludeYearEndDocuments = true;
                IncludeTaxFormExports = true;
                IncludeSettings = false;
                StatusMessage = Resources.Strings.AppResources.BackupRestore_StatusPresetForms;
                break;
        }

        _ = RefreshEstimatedBackupSizeAsync();
    }

    private int ParseRetentionCount()
    {
        // "5" gives 5. "abc", "0" or "-3" give 10, and the text is reset to "10" so the screen
        // shows the value that was actually used.
        if (!int.TryParse(CompanyCloudRetentionCount, out var count) || count < 1)
        {
            count = 10;
            CompanyCloudRetentionCount = "10";
        }

        return count;
    }

    /// <summary>
    /// Adds the on-disk sizes of what the current options would include. It covers the current
    /// company, or in full scope every active company, falling back to the current one if there are
    /// none. Any exception, for example from GetAllAsync, shows the "unavailable" text instead.
    /// </summary>
    private async Task RefreshEstimatedBackupSizeAsync()
    {
        try
        {
            long totalBytes = 0;

            var companyIds = new[] { _companyId };
            if (IsFullEnvironmentScope && _companyService != null)
            {
                companyIds = (await _companyService.GetAllAsync())
                    .Where(c => c.IsActive)
                    .Select(c => c.Id)
                    .ToArray();

                if (companyIds.Length == 0)
                {
                    companyIds = new[] { _companyId };
                }
            }

            if (IncludeAppDatabase)
            {
                // The app database is counted once, whatever the number of companies.
                totalBytes += SafeFileSize(zendeDex.Database.DatabasePathHelper.GetDatabaseFilePath());
            }

            if (IncludeCompanyDatabase)
            {
                foreach (var companyId in companyIds)
                {
                    totalBytes += SafeFileSize(zendeDex.Database.DatabasePathHelper.GetCompanyDatabaseFilePath(companyId));
                }
            }

            // The documents folder uses the hyphenated company id, while the year-end folder uses
            // the "N" form without hyphens.
            foreach (var companyId in companyIds)
            {
                var companyDocuments = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "zendeDex",
                    "Documents",
                    "Companies",
                    companyId.ToString());

                var yearEndDocuments = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "zendeDex",
                    "YearEnd",
                    companyId.ToString("N"));

                // When a whole folder is not included, only the files that look like tax form
                // exports in it are counted. This way tax exports are never counted twice.
                if (IncludeCompanyDocuments)
                {
                    totalBytes += SafeDirectorySize(companyDocuments);
                }
                else if (IncludeTaxFormExports)
                {
                    totalBytes += SafeTaxExportSize(companyDocuments);
                }

                if (IncludeYearEndDocuments)
                {
                    totalBytes += SafeDirectorySize(yearEndDocuments);
                }
                else if (IncludeTaxFormExports)
                {
                    totalBytes += SafeTaxExportSize(yearEndDocuments);
                }
            }

            if (IncludeSettings)
            {
                var settingsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "zendeDex",
                    "settings.json");

                totalBytes += SafeFileSize(settingsPath);
            }

            EstimatedBackupSizeDisplay = string.Format(
                Resources.Strings.AppResources.BackupRestore_EstimatedSizeFormat,
                FormatBytes(totalBytes));
        }
        catch
        {
            EstimatedBackupSizeDisplay = Resources.Strings.AppResources.BackupRestore_EstimatedSizeUnavailable;
        }
    }

    private static long SafeFileSize(string path)
    {
        // A missing file counts as 0. Other IO errors from FileInfo are not caught here but by the
        // estimate's catch.
        if (!File.Exists(path))
        {
            return 0;
        }

        return new FileInfo(path).Length;
    }

    private static long SafeDirectorySize(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return 0;
        }

        try
        {
            // Any error during enumeration, such as denied access to a subfolder, makes the whole
            // directory count as 0 rather than a partial sum.
            return Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                .Select(path => new FileInfo(path).Length)
                .Sum();
        }
        catch
        {
            return 0;
        }
    }

    private static long SafeTaxExportSize(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return 0;
        }

        try
        {
            // Same walk as SafeDirectorySize, but only file names that pass LooksLikeTaxFormExport
            // are summed.
            return Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                .Where(path => LooksLikeTaxFormExport(Path.GetFileName(path)))
                .Select(path => new FileInfo(path).Length)
                .Sum();
        }
        catch
        {
            return 0;
        }
    }

    private static bool LooksLikeTaxFormExport(string fileName)
    {
        // Case-insensitive substring match anywhere in the file name. "Form941_Q1.pdf" and
        // "W-2_2023.PDF" match, and so does any other name that contains one of these fragments.
        var lower = fileName.ToLowerInvariant();
        return lower.Contains("941")
            || lower.Contains("940")
            || lower.Contains("nc-5")
            || lower.Contains("nc5")
            || lower.Contains("nc-3")
            || lower.Contains("nc3")
            || lower.Contains("w2")
            || lower.Contains("w-2")
            || lower.Contains("w3")
            || lower.Contains("w-3")
            || lower.Contains("1099");
    }

    private static string FormatBytes(long bytes)
    {
        string[] suffix = ["B", "KB", "MB", "GB", "TB"];
        // Repeatedly divides by 1024 and stops at TB. For example, 1536 gives "1.5 KB", 5,000,000
        // gives "4.77 MB", and a negative value is clamped to "0 B".
        double number = Math.Max(0, bytes);
        var index = 0;
        while (number >= 1024 && index < suffix.Length - 1)
        {
            number /= 1024.0;
            index++;
        }

        return $"{number:0.##} {suffix[index]}";
    }
}
