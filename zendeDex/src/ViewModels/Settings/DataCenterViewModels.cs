/*
 * Backs a data-maintenance screen where the user picks a company, previews and runs a
 * retention-based cleanup of old records, and creates manual backups. The constructor fills the
 * fixed mode and scope lists and wires the commands, most of which are enabled only while a
 * company is selected. It then starts loading saved settings and companies without waiting for
 * them. Preview and cleanup each build a retention policy from the current day values and pass it
 * to the maintenance service. Backups take one of two paths depending on the selected mode, and
 * both record the produced file in LastBackupPath.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services;
using zendeDex.Resources.Strings;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Backup;

namespace zendeDex.ViewModels.Settings;

public sealed class DataMaintenanceViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly ISettingsService _settingsService;
    private readonly IDataMaintenanceService _dataMaintenanceService;
    private readonly ILocalBackupService _localBackupService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRestoreService _restoreService;
    /// <summary>
    /// Callback supplied by the host; only CloseCommand invokes it.
    /// </summary>
    private readonly Action _close;
    /// <summary>
    /// Company to preselect once companies load; when null or absent from the loaded list, the
    /// first company is chosen instead.
    /// </summary>
    private readonly Guid? _initialCompanyId;
    private CompanySelectionOption? _selectedCompany;
    private ManualBackupModeOption? _selectedManualBackupMode;
    private ManualBackupScopeOption? _selectedManualBackupScope;
    private string _statusMessage = string.Empty;
    private string _lastBackupPath = string.Empty;
    /// <summary>
    /// These defaults show until InitializeAsync replaces them with saved values; each property
    /// setter keeps them at 1 or more.
    /// </summary>
    private int _auditTrailRetentionDays = 1095;
    private int _employeeAuditRetentionDays = 1095;
    private int _printedHistoryRetentionDays = 1095;
    private int _taxSnapshotRetentionDays = 365;
    private int _taxRulesetRetentionDays = 730;
    private bool _vacuumAfterCleanup = true;
    private string _manualBackupFolderPath = string.Empty;
    private bool _includeAppDatabaseInManualBackup = true;
    private bool _includeSettingsInManualBackup = true;
    private bool _createBackupBeforeCleanup = true;
    /// <summary>
    /// Bound to the shared backup passphrase setting; loaded from it on start and written back on
    /// save when not blank.
    /// </summary>
    private string _manualBackupPasscode = string.Empty;

    public DataMaintenanceViewModel(
        ICompanyService companyService,
        ISettingsService settingsService,
        IDataMaintenanceService dataMaintenanceService,
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        IRestoreService restoreService,
        Guid? initialCompanyId,
        Action close)
    {
        _companyService = companyService;
        _settingsService = settingsService;
        _dataMaintenanceService = dataMaintenanceService;
        _localBackupService = localBackupService;
        _cloudBackupService = cloudBackupService;
        _restoreService = restoreService;
        _initialCompanyId = initialCompanyId;
        _close = close;
        // Both lists start empty: InitializeAsync fills Companies and RefreshPreviewAsync fills
        // PreviewRows.
        Companies = [];
        PreviewRows = [];
        // The keys "FastZip" and "Encrypted" are what IsEncryptedManualBackupMode compares
        // against; only the labels come from resources.
        ManualBackupModes =
        [
            new ManualBackupModeOption("FastZip", AppResources.DataCenter_ModeFastZip),
            new ManualBackupModeOption("Encrypted", AppResources.DataCenter_ModeEncrypted)
        ];
        // The keys here are what IsFullEnvironmentBackupScope compares against.
        ManualBackupScopes =
        [
            new ManualBackupScopeOption("CurrentCompany", AppResources.BackupRestore_Scope_ThisCompany),
            new ManualBackupScopeOption("FullEnvironment", AppResources.BackupRestore_Scope_FullEnvironment)
        ];
        // Selecting the first entries means a new screen starts in FastZip mode with
        // current-company scope.
        SelectedManualBackupMode = ManualBackupModes[0];
        SelectedManualBackupScope = ManualBackupScopes[0];

        // The company-bound commands are re-evaluated when the SelectedCompany setter calls
        // CommandManager.InvalidateRequerySuggested.
        RefreshPreviewCommand = new AsyncRelayCommand(RefreshPreviewAsync, _ => SelectedCompany is not null);
        RunCleanupCommand = new AsyncRelayCommand(RunCleanupAsync, _ => SelectedCompany is not null);
        CreateManualBackupCommand = new AsyncRelayCommand(CreateManualBackupAsync, _ => SelectedCompany is not null);
        // Opening the folder and saving settings need no company, so these commands have no
        // condition.
        OpenBackupFolderCommand = new RelayCommand(_ => OpenBackupFolder());
        SaveRetentionSettingsCommand = new AsyncRelayCommand(SaveRetentionSettingsAsync);
        OpenBackupRestoreHubCommand = new AsyncRelayCommand(OpenBackupRestoreHubAsync, _ => SelectedCompany is not null);
        // Enabled only after a backup has recorded a path; the LastBackupPath setter triggers the
        // re-query.
        OpenLastBackupPathCommand = new RelayCommand(_ => OpenLastBackupPath(), _ => !string.IsNullOrWhiteSpace(LastBackupPath));
        CloseCommand = new RelayCommand(_ => _close());
        // Loading starts without being awaited, so the screen shows the field defaults until
        // settings and companies arrive; a failure inside InitializeAsync is shown in the status.
        _ = InitializeAsync();
    }

    public ObservableCollection<CompanySelectionOption> Companies { get; }
    public ObservableCollection<DataMaintenancePreviewItem> PreviewRows { get; }
    public ObservableCollection<ManualBackupModeOption> ManualBackupModes { get; }
    public ObservableCollection<ManualBackupScopeOption> ManualBackupScopes { get; }

    public CompanySelectionOption? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            // SetProperty returns false for an unchanged value, so the rows are cleared and
            // notifications raised only on a real change.
            if (!SetProperty(ref _selectedCompany, value))
                return;

            // The old rows counted another company's data, so they are dropped and a new preview
            // must be built for this one.
            PreviewRows.Clear();
            OnPropertyChanged(nameof(SelectedCompanyLabel));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Empty when no company is selected; otherwise the name is placed into a resource format
    /// string.
    /// </summary>
    public string SelectedCompanyLabel => SelectedCompany is null
        ? string.Empty
        : string.Format(AppResources.DataCenter_CompanyFormat, SelectedCompany.CompanyName);

    public int AuditTrailRetentionDays
    {
        get => _auditTrailRetentionDays;
        // Clamps the value, so entering 0 or -5 stores 1 and a policy never gets a zero or
        // negative window.
        set => SetProperty(ref _auditTrailRetentionDays, Math.Max(1, value));
    }

    public int EmployeeAuditRetentionDays
    {
        get => _employeeAuditRetentionDays;
        set => SetProperty(ref _employeeAuditRetentionDays, Math.Max(1, value));
    }

    public int PrintedHistoryRetentionDays
    {
        get => _printedHistoryRetentionDays;
        set => SetProperty(ref _printedHistoryRetentionDays, Math.Max(1, value));
    }

    public int TaxSnapshotRetentionDays
    {
        get => _taxSnapshotRetentionDays;
        set => SetProperty(ref _taxSnapshotRetentionDays, Math.Max(1, value));
    }

    public int TaxRulesetRetentionDays
    {
        get => _taxRulesetRetentionDays;
        set => SetProperty(ref _taxRulesetRetentionDays, Math.Max(1, value));
    }

    public bool VacuumAfterCleanup
    {
        get => _vacuumAfterCleanup;
        set => SetProperty(ref _vacuumAfterCleanup, value);
    }

    public string ManualBackupFolderPath
    {
        get => _manualBackupFolderPath;
        set => SetProperty(ref _manualBackupFolderPath, value);
    }

    public bool IncludeAppDatabaseInManualBackup
    {
        get => _includeAppDatabaseInManualBackup;
        set => SetProperty(ref _includeAppDatabaseInManualBackup, value);
    }

    public bool IncludeSettingsInManualBackup
    {
        get => _includeSettingsInManualBackup;
        set => SetProperty(ref _includeSettingsInManualBackup, value);
    }

    public bool CreateBackupBeforeCleanup
    {
        get => _createBackupBeforeCleanup;
        set => SetProperty(ref _createBackupBeforeCleanup, value);
    }

    public ManualBackupModeOption? SelectedManualBackupMode
    {
        get => _selectedManualBackupMode;
        set
        {
            if (!SetProperty(ref _selectedManualBackupMode, value))
                return;

            // IsEncryptedManualBackupMode is derived from the mode, so bindings on it are notified
            // here.
            OnPropertyChanged(nameof(IsEncryptedManualBackupMode));
        }
    }

    /// <summary>
    /// Case-insensitive compare on the key; a null mode yields false, which sends backups down the
    /// non-encrypted path.
    /// </summary>
    public bool IsEncryptedManualBackupMode => string.Equals(
        SelectedManualBackupMode?.Key,
        "Encrypted",
        StringComparison.OrdinalIgnoreCase);

    public ManualBackupScopeOption? SelectedManualBackupScope
    {
        get => _selectedManualBackupScope;
        set
        {
            if (!SetProperty(ref _selectedManualBackupScope, value))
                return;

            OnPropertyChanged(nameof(IsFullEnvironmentBackupScope));
        }
    }

    /// <summary>
    /// False means the backup covers only the selected company; true sets the all-company-databases
    /// option.
    /// </summary>
    public bool IsFullEnvironmentBackupScope => string.Equals(
        SelectedManualBackupScope?.Key,
        "FullEnvironment",
        StringComparison.OrdinalIgnoreCase);

    public string ManualBackupPasscode
    {
        get => _manualBackupPasscode;
        set => SetProperty(ref _manualBackupPasscode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public string LastBackupPath
    {
        get => _lastBackupPath;
        // Private, so only backup creation sets it.
        private set
        {
            if (!SetProperty(ref _lastBackupPath, value))
                return;

            // HasLastBackupPath and the can-execute of OpenLastBackupPathCommand both depend on
            // this value.
            OnPropertyChanged(nameof(HasLastBackupPath));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool HasLastBackupPath => !string.IsNullOrWhiteSpace(LastBackupPath);
    /// <summary>
    /// Summed from the rows on every read, e.g. rows of 120, 0 and 35 give 155; RefreshPreviewAsync
    /// raises the change after refilling.
    /// </summary>
    public string TotalRowsToDeleteLabel => string.Format(AppResources.DataCenter_TotalRowsToDeleteFormat, PreviewRows.Sum(x => x.RowsToDelete));

    public ICommand RefreshPreviewCommand { get; }
    public ICommand RunCleanupCommand { get; }
    public ICommand CreateManualBackupCommand { get; }
    public ICommand OpenBackupFolderCommand { get; }
    public ICommand SaveRetentionSettingsCommand { get; }
    public ICommand OpenBackupRestoreHubCommand { get; }
    public ICommand OpenLastBackupPathCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Settings load first, then companies. An exception at any step skips the rest, so a failed
    /// settings load also leaves the company list empty.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            // Stored values below 1 come back as 1.
            AuditTrailRetentionDays = Math.Max(1, settings.DataMaintenanceAuditTrailRetentionDays);
            EmployeeAuditRetentionDays = Math.Max(1, settings.DataMaintenanceEmployeeAuditRetentionDays);
            PrintedHistoryRetentionDays = Math.Max(1, settings.DataMaintenancePrintedHistoryRetentionDays);
            TaxSnapshotRetentionDays = Math.Max(1, settings.DataMaintenanceTaxSnapshotRetentionDays);
            TaxRulesetRetentionDays = Math.Max(1, settings.DataMaintenanceTaxRulesetRetentionDays);
            VacuumAfterCleanup = settings.DataMaintenanceVacuumAfterCleanup;
            // A blank stored folder falls back to Documents\zendeDex\MaintenanceBackups, the same
            // default ResolveBackupFolder uses.
            ManualBackupFolderPath = string.IsNullOrWhiteSpace(settings.DataMaintenanceManualBackupFolderPath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "MaintenanceBackups")
                : settings.DataMaintenanceManualBackupFolderPath;
            // A missing passphrase becomes an empty string, which encrypted mode rejects when a
            // backup is attempted.
            ManualBackupPasscode = settings.BackupEncryptionPassphrase ?? string.Empty;

            var companies = await _companyService.GetAllAsync();
            // Cleared before adding so the list holds exactly the companies just loaded.
            Companies.Clear();
            foreach (var company in companies)
                Companies.Add(new CompanySelectionOption(company.Id, company.Name));

            // Assigning through the property runs its setter, which enables the company-bound
            // commands.
            SelectedCompany = _initialCompanyId is Guid companyId
                ? Companies.FirstOrDefault(x => x.CompanyId == companyId) ?? Companies.FirstOrDefault()
                : Companies.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.DataCenter_StatusLoadFailedFormat, ex.Message);
        }
    }

    /// <summary>
    /// Exceptions are not caught here; when called from RunCleanupAsync they reach that method's
    /// catch block.
    /// </summary>
    private async Task RefreshPreviewAsync()
    {
        if (SelectedCompany is null)
            return;

        var preview = await _dataMaintenanceService.BuildPreviewAsync(SelectedCompany.CompanyId, BuildRetentionPolicy());
        // The rows are replaced wholesale with the service's items.
        PreviewRows.Clear();
        foreach (var item in preview.Items)
            PreviewRows.Add(item);
        // The label is computed from the rows, while the status message shows the total reported
        // by the service.
        OnPropertyChanged(nameof(TotalRowsToDeleteLabel));
        StatusMessage = string.Format(AppResources.DataCenter_StatusPreviewReadyFormat, preview.TotalRowsToDelete);
    }

    private async Task RunCleanupAsync()
    {
        if (SelectedCompany is null)
            return;

        try
        {
            // The preview is rebuilt from the current day values, so the count confirmed below is
            // the one the cleanup deletes even when a day value changed after an earlier preview.
            await RefreshPreviewAsync();

            // The count in the confirmation comes from the freshly rebuilt rows.
            var totalRows = PreviewRows.Sum(x => x.RowsToDelete);
            // Declining returns before any backup or deletion happens.
            if (!await UiDialogHelper.ShowYesNoAsync(
                    AppResources.DataCenter_WindowTitle,
                    string.Format(AppResources.DataCenter_MessageCleanupConfirmFormat, totalRows, SelectedCompany.CompanyName, VacuumAfterCleanup ? AppResources.DataCenter_VacuumActionRun : AppResources.DataCenter_VacuumActionSkip),
                    "Yes",
                    "No"))
                return;

            // The backup runs before deletion. If it throws, for example because encrypted mode
            // has no passcode, the catch reports it and the cleanup never runs.
            if (CreateBackupBeforeCleanup)
                await CreateBackupInternalAsync(SelectedCompany, triggeredByCleanup: true);

            // The policy is rebuilt here from the same current day values the preview above was
            // built from.
            var result = await _dataMaintenanceService.RunCleanupAsync(
                SelectedCompany.CompanyId,
                BuildRetentionPolicy(),
                VacuumAfterCleanup);

            // The preview is rebuilt after deletion so the rows show what the current policy would
            // still remove.
            await RefreshPreviewAsync();
            // Sizes pass through FormatBytes, so a database shrinking from 5,242,880 to 1,536
            // bytes reads as 5.0 MB and 1.5 KB.
            StatusMessage = string.Format(
                AppResources.DataCenter_StatusCleanupCompleteFormat,
                result.TotalRowsDeleted,
                FormatBytes(result.DatabaseBytesBefore),
                FormatBytes(result.DatabaseBytesAfter));
        }
        catch (Exception ex)
        {
            // The same text goes to the status line and to a dialog.
            StatusMessage = string.Format(AppResources.DataCenter_StatusCleanupFailedFormat, ex.Message);
            await UiDialogHelper.ShowInfoAsync(AppResources.DataCenter_WindowTitle, StatusMessage);
        }
    }

    /// <summary>
    /// Shares CreateBackupInternalAsync with the pre-cleanup backup, marking it as manual so the
    /// encrypted path uses the manual note.
    /// </summary>
    private async Task CreateManualBackupAsync()
    {
        if (SelectedCompany is null)
            return;

        try
        {
            await CreateBackupInternalAsync(SelectedCompany, triggeredByCleanup: false);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.DataCenter_StatusManualBackupFailedFormat, ex.Message);
            await UiDialogHelper.ShowInfoAsync(AppResources.DataCenter_WindowTitle, StatusMessage);
        }
    }

    /// <summary>
    /// Loads the current settings and overwrites only these fields, so other settings keep their
    /// stored values.
    /// </summary>
    private async Task SaveRetentionSettingsAsync()
    {
        var settings = await _settingsService.LoadAsync();
        settings.DataMaintenanceAuditTrailRetentionDays = Math.Max(1, AuditTrailRetentionDays);
        settings.DataMaintenanceEmployeeAuditRetentionDays = Math.Max(1, EmployeeAuditRetentionDays);
        settings.DataMaintenancePrintedHistoryRetentionDays = Math.Max(1, PrintedHistoryRetentionDays);
        settings.DataMaintenanceTaxSnapshotRetentionDays = Math.Max(1, TaxSnapshotRetentionDays);
        settings.DataMaintenanceTaxRulesetRetentionDays = Math.Max(1, TaxRulesetRetentionDays);
        settings.DataMaintenanceVacuumAfterCleanup = VacuumAfterCleanup;
        // ResolveBackupFolder also creates the folder and writes the trimmed or default path back
        // to the field.
        settings.DataMaintenanceManualBackupFolderPath = ResolveBackupFolder();
        // A blank passcode leaves the stored passphrase as it was.
        if (!string.IsNullOrWhiteSpace(ManualBackupPasscode))
            settings.BackupEncryptionPassphrase = ManualBackupPasscode;
        await _settingsService.SaveAsync(settings);
        StatusMessage = AppResources.DataCenter_StatusSettingsSaved;
    }

    private void OpenBackupFolder()
    {
        var folder = ResolveBackupFolder();
        // The folder is created so the shell has an existing path to open.
        Directory.CreateDirectory(folder);
        Process.Start(new ProcessStartInfo
        {
            FileName = folder,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// A file is shown in Explorer with the /select switch highlighting it, a directory is opened
    /// directly, and anything else does nothing.
    /// </summary>
    private void OpenLastBackupPath()
    {
        if (string.IsNullOrWhiteSpace(LastBackupPath))
            return;

        if (File.Exists(LastBackupPath))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{LastBackupPath}\"",
                UseShellExecute = true
            });
            return;
        }

        if (Directory.Exists(LastBackupPath))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = LastBackupPath,
                UseShellExecute = true
            });
        }
    }

    /// <summary>
    /// Trims the entered path or uses the default when it is blank, creates the folder, and stores
    /// the result so the screen shows the path actually used. For example, "  C:\Backups " becomes
    /// "C:\Backups".
    /// </summary>
    private string ResolveBackupFolder()
    {
        var folder = string.IsNullOrWhiteSpace(ManualBackupFolderPath)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "MaintenanceBackups")
            : ManualBackupFolderPath.Trim();
        Directory.CreateDirectory(folder);
        // Ordinal compare, so the field is written and notified only when trimming or the default
        // changed it.
        if (!string.Equals(folder, ManualBackupFolderPath, StringComparison.Ordinal))
            _ = SetProperty(ref _manualBackupFolderPath, folder, nameof(ManualBackupFolderPath));

        return folder;
    }

    /// <summary>
    /// A new policy is built on each call, so preview and cleanup read the day values as they are
    /// at that moment.
    /// </summary>
    private DataMaintenanceRetentionPolicy BuildRetentionPolicy()
        => new()
        {
            AuditTrailRetentionDays = Math.Max(1, AuditTrailRetentionDays),
            EmployeeAuditRetentionDays = Math.Max(1, EmployeeAuditRetentionDays),
            PrintedHistoryRetentionDays = Math.Max(1, PrintedHistoryRetentionDays),
            TaxSnapshotRetentionDays = Math.Max(1, TaxSnapshotRetentionDays),
            TaxRulesetRetentionDays = Math.Max(1, TaxRulesetRetentionDays)
        };

    /// <summary>
    /// Used by both the manual backup command and the cleanup. It throws rather than reporting,
    /// leaving each caller to show the error.
    /// </summary>
    private async Task CreateBackupInternalAsync(
        CompanySelectionOption selectedCompany,
        bool triggeredByCleanup)
    {
        var outputDirectory = ResolveBackupFolder();

        // The passcode is checked before any request is built, so encrypted mode never starts a
        // backup without one.
        if (IsEncryptedManualBackupMode)
        {
            if (string.IsNullOrWhiteSpace(ManualBackupPasscode))
                throw new InvalidOperationException(AppResources.DataCenter_MessagePasscodeRequired);

            // The company database is always included and every document option is off; the
            // app-database and settings flags and the full-environment scope come from the screen.
            var request = new BackupCreateRequest
            {
                CompanyId = selectedCompany.CompanyId,
                CompanyName = selectedCompany.CompanyName,
                CreatedBy = Environment.UserName,
                EncryptionPasscode = ManualBackupPasscode,
                OutputDirectory = outputDirectory,
                Notes = triggeredByCleanup ? AppResources.DataCenter_EncryptedBackupNotePreCleanup : AppResources.DataCenter_EncryptedBackupNoteManual,
                IncludeAppDatabase = IncludeAppDatabaseInManualBackup,
                IncludeCompanyDatabase = true,
                IncludeCompanyDocuments = false,
                IncludeYearEndDocuments = false,
                IncludeTaxFormExports = false,
                IncludeSettings = IncludeSettingsInManualBackup,
                IncludeDocuments = false,
                IncludeAllCompanyDatabases = IsFullEnvironmentBackupScope
            };
            var result = await _localBackupService.CreateLocalBackupAsync(request);
            // The status here shows only the file name, while the non-encrypted path shows the
            // full path.
            LastBackupPath = result.BackupFilePath;
            StatusMessage = string.Format(AppResources.DataCenter_StatusEncryptedBackupCreatedFormat, Path.GetFileName(result.BackupFilePath));
            return;
        }

        // Non-encrypted mode goes through the maintenance service with the same include flags and
        // scope.
        var backup = await _dataMaintenanceService.CreateManualBackupAsync(
            selectedCompany.CompanyId,
            outputDirectory,
            IncludeAppDatabaseInManualBackup,
            IncludeSettingsInManualBackup,
            IsFullEnvironmentBackupScope);

        LastBackupPath = backup.BackupFilePath;
        StatusMessage = string.Format(AppResources.DataCenter_StatusManualBackupCreatedFormat, backup.BackupFilePath);
    }

    private async Task OpenBackupRestoreHubAsync()
    {
        if (SelectedCompany is null)
            return;

        // The company is re-read by id, because the selection holds only an id and a name loaded
        // earlier.
        var company = await _companyService.GetByIdAsync(SelectedCompany.CompanyId);
        // A company that no longer exists is reported in the status instead of opening the hub.
        if (company is null)
        {
            StatusMessage = AppResources.DataCenter_StatusSelectedCompanyMissing;
            return;
        }

        // The hub gets this screen's services and a close callback from the modal host, and is
        // opened on the re-read company.
        ModalModuleHost.ShowDialogAsync(
            AppResources.BackupRestore_WindowTitle,
            close => new BackupRestoreHubViewModel(
                _localBackupService,
                _cloudBackupService,
                _companyService,
                _settingsService,
                _restoreService,
                close,
                openedInModalDialog: true,
                companyId: company.Id,
                company: company));
    }

    /// <summary>
    /// Steps by 1024: 1023 gives "1023 B", 1536 gives "1.5 KB", 5,242,880 gives "5.0 MB", and
    /// gigabytes show two decimals; N formats use the current culture's separators.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes < 1024)
            return $"{bytes} B";
        var kb = bytes / 1024d;
        if (kb < 1024)
            return $"{kb:N1} KB";
        var mb = kb / 1024d;
        if (mb < 1024)
            return $"{mb:N1} MB";
        var gb = mb / 1024d;
        return $"{gb:N2} GB";
    }
}

/// <summary>
/// The id is used for service calls, while the name appears in the label, the confirmation and
/// backup requests.
/// </summary>
public sealed class CompanySelectionOption
{
    public CompanySelectionOption(Guid companyId, string companyName)
    {
        CompanyId = companyId;
        CompanyName = companyName;
    }

    public Guid CompanyId { get; }
    public string CompanyName { get; }
}

/// <summary>
/// Key is matched case-insensitively by IsEncryptedManualBackupMode; Label is the text shown for
/// the choice.
/// </summary>
public sealed class ManualBackupModeOption
{
    public ManualBackupModeOption(string key, string label)
    {
        Key = key;
        Label = label;
    }

    public string Key { get; }
    public string Label { get; }
}

/// <summary>
/// Key is matched case-insensitively by IsFullEnvironmentBackupScope; Label is the text shown for
/// the choice.
/// </summary>
public sealed class ManualBackupScopeOption
{
    public ManualBackupScopeOption(string key, string label)
    {
        Key = key;
        Label = label;
    }

    public string Key { get; }
    public string Label { get; }
}
