/*
 * Runs a restore dialog. It takes a backup file from disk, from the safety snapshot folder or from
 * a cloud listing, reads the file's manifest, lets the user choose what to bring back, and sends a
 * restore request to the restore service. Picking a new file clears the cached manifest. A preview
 * (PreviewAsync, or PreviewSafetySnapshotAsync for snapshot files) then refills the manifest, the
 * three "includes" flags and the company list, and applies scope and option defaults. RestoreAsync
 * builds its request from that state and runs a preview itself when none is loaded. The two
 * summary texts are computed on every read, so each option setter and each company item's
 * IsSelected change raises their change notifications. Standalone mode lists and downloads cloud
 * backups by store id, and workspace mode does so by the workspace company id.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Backup;

public sealed partial class UnifiedRestoreViewModel : ViewModelBase
{
    /// <summary>
    /// Open-file filter for the safety snapshot picker, in display-text|pattern pairs separated by
    /// bars. Several patterns for one entry are joined by semicolons, so the first entry matches
    /// both extensions.
    /// </summary>
    private const string SafetyBackupFileFilter =
        "Backup files|*.iqpbackup;*.zip|zendeDex backup|*.iqpbackup|Safety snapshots|*.zip|All files|*.*";

    private readonly IRestoreService _restoreService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly ISettingsService _settingsService;
    private readonly Action _close;
    private readonly bool _isStandalone;
    /// <summary>
    /// Workspace company id. In workspace mode a null value stops both cloud listing and
    /// InitializeAsync early. When set, it becomes the restore request's company id and decides
    /// which company is pre-ticked after a preview.
    /// </summary>
    private readonly Guid? _workspaceCompanyId;
    private readonly Company? _workspaceCompany;
    /// <summary>
    /// Filled once from settings in InitializeAsync and false until then, so cloud commands stay
    /// disabled while settings load.
    /// </summary>
    private bool _cloudRestoreOptedIn;
    /// <summary>
    /// Store id used for cloud listing and download in standalone mode. It is taken from
    /// PortalBackupStoreId, or from the onboarding store id when that is blank.
    /// </summary>
    private string _standaloneStoreId = string.Empty;
    private string _backupFilePath = string.Empty;
    /// <summary>
    /// Passcode for regular backups. Safety snapshots are previewed and verified without it.
    /// </summary>
    private string _passcode = string.Empty;
    private string _statusMessage = string.Empty;
    private string _metadataPreview = string.Empty;
    /// <summary>
    /// Starts false, and every successful preview sets it back to false. Only
    /// ApplyRecommendedRestoreDefaults or the user turn it on.
    /// </summary>
    private bool _restoreSettingsFromBackup;
    /// <summary>
    /// Starts true, and a preview keeps it true unless the manifest says documents are absent.
    /// </summary>
    private bool _restoreDocumentsFromBackup = true;
    private bool _restartAfterRestore;
    private bool _createSafetyBackupBeforeRestore = true;
    /// <summary>
    /// The only condition RestoreCommand checks before it can run.
    /// </summary>
    private bool _confirmOverwriteAcknowledged;
    private string _backupContentsSummary = string.Empty;
    /// <summary>
    /// Starts true, but ApplyDefaultRestoreScope overwrites it after each preview according to the
    /// mode and the number of companies.
    /// </summary>
    private bool _restoreAllCompanies = true;
    private bool _isVerifyRunning;
    private string _targetCompanyDisplay = string.Empty;
    private BackupMetadata? _selectedCloudBackup;
    /// <summary>
    /// Manifest of the currently selected file. It is null until a preview succeeds and after any
    /// file change or failed preview, and most computed properties and defaults check it first.
    /// </summary>
    private BackupManifest? _manifest;
    /// <summary>
    /// The three flags are tri-state. Null means unknown (no manifest loaded), which the display
    /// helpers show as an unknown value rather than as yes or no.
    /// </summary>
    private bool? _backupIncludesSettings;
    private bool? _backupIncludesDocuments;
    private bool? _backupIncludesAppDatabase;

    /// <summary>
    /// Can-execute predicates read live properties, so each place that changes their inputs calls
    /// CommandManager.InvalidateRequerySuggested to have buttons re-evaluated.
    /// </summary>
    public UnifiedRestoreViewModel(
        IRestoreService restoreService,
        ICloudBackupService cloudBackupService,
        ISettingsService settingsService,
        Action close,
        bool isStandalone,
        Guid? workspaceCompanyId,
        Company workspaceCompany)
    {
        _restoreService = restoreService;
        _cloudBackupService = cloudBackupService;
        _settingsService = settingsService;
        _close = close;
        _isStandalone = isStandalone;
        _workspaceCompanyId = workspaceCompanyId;
        _workspaceCompany = workspaceCompany;
        CloudBackups = new ObservableCollection<BackupMetadata>();
        AvailableCompanies = new ObservableCollection<RestoreCompanySelectionItem>();
        _targetCompanyDisplay = AppResources.BackupRestore_TargetUnknown;

        BrowseFileCommand = new RelayCommand(BrowseFile);
        PreviewCommand = new AsyncRelayCommand(PreviewAsync);
        VerifyCommand = new AsyncRelayCommand(VerifyAsync);
        // Restore needs only the acknowledgement tick and no loaded manifest, because RestoreAsync
        // previews on its own when the manifest is missing.
        RestoreCommand = new AsyncRelayCommand(RestoreAsync, _ => ConfirmOverwriteAcknowledged);
        ApplyRecommendedRestoreDefaultsCommand = new RelayCommand(_ => ApplyRecommendedRestoreDefaults(), _ => _manifest is not null);
        RefreshCloudBackupsCommand = new AsyncRelayCommand(LoadCloudBackupsAsync, _ => IsCloudRestoreAvailable);
        UseSelectedCloudBackupCommand = new AsyncRelayCommand(UseSelectedCloudBackupAsync, _ => IsCloudRestoreAvailable && SelectedCloudBackup is not null);
        OpenSafetyBackupFolderCommand = new RelayCommand(_ => BrowseSafetyBackupFile());
        CloseCommand = new RelayCommand(close);

        // Started without awaiting. InitializeAsync catches its own exceptions and reports them
        // through StatusMessage, so the constructor returns before settings load.
        _ = InitializeAsync();
    }

    public bool IsStandalone => _isStandalone;

    /// <summary>Cloud restore needs the cloud opt-in, and in standalone mode a store id to list by.</summary>
    public bool IsCloudRestoreAvailable => _cloudRestoreOptedIn && (!_isStandalone || !string.IsNullOrWhiteSpace(_standaloneStoreId));

    /// <summary>
    /// Standalone mode lists backups by store account rather than by workspace company, so it uses
    /// a different header and shows the account hint.
    /// </summary>
    public string CloudGroupHeader => _isStandalone
        ? AppResources.BackupRestore_CloudGroup_Account
        : AppResources.BackupRestore_CloudGroup;

    public string CloudGroupHint => AppResources.BackupRestore_CloudGroup_AccountHint;

    public bool ShowCloudGroupHint => _isStandalone;

    /// <summary>
    /// Drives visibility of the contents summary. The BackupContentsSummary setter raises this
    /// whenever the text changes.
    /// </summary>
    public bool HasBackupContentsSummary => !string.IsNullOrWhiteSpace(_backupContentsSummary);

    public string BackupContentsSummary
    {
        get => _backupContentsSummary;
        private set
        {
            if (SetProperty(ref _backupContentsSummary, value))
                OnPropertyChanged(nameof(HasBackupContentsSummary));
        }
    }

    /// <summary>
    /// Recomputed on every read from the manifest. For example, IncludedCompanyIds [A, A, B]
    /// resolve to two distinct ids, so the section shows, while [A] or no manifest hides it.
    /// </summary>
    public bool ShowCompanyScopeSection => _manifest is not null && ResolveCompanyIds(_manifest).Count > 1;

    /// <summary>
    /// In workspace mode the intro text names the workspace company. A preview raises a change for
    /// this property even though it reads no manifest data.
    /// </summary>
    public string RestoreIntroText => _isStandalone
        ? AppResources.BackupRestore_RestoreIntroStandalone
        : string.Format(AppResources.BackupRestore_RestoreIntroWorkspace, _workspaceCompany?.Name ?? string.Empty);

    public string TargetCompanyDisplay
    {
        get => _targetCompanyDisplay;
        private set => SetProperty(ref _targetCompanyDisplay, value);
    }

    public string BackupFilePath
    {
        get => _backupFilePath;
        set => SetProperty(ref _backupFilePath, value);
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

    /// <summary>True while archive verification runs.</summary>
    public bool IsVerifyRunning
    {
        get => _isVerifyRunning;
        private set => SetProperty(ref _isVerifyRunning, value);
    }

    public string MetadataPreview
    {
        get => _metadataPreview;
        set => SetProperty(ref _metadataPreview, value);
    }

    public bool RestartAfterRestore
    {
        get => _restartAfterRestore;
        set => SetProperty(ref _restartAfterRestore, value);
    }

    public bool ConfirmOverwriteAcknowledged
    {
        get => _confirmOverwriteAcknowledged;
        set
        {
            // When the value is unchanged, the requery is skipped. Otherwise the RestoreCommand
            // button re-checks its can-execute predicate.
            if (!SetProperty(ref _confirmOverwriteAcknowledged, value))
                return;

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool CreateSafetyBackupBeforeRestore
    {
        get => _createSafetyBackupBeforeRestore;
        set
        {
            // The execution summary lists the safety-backup state, so it must be refreshed when
            // this flag flips.
            if (SetProperty(ref _createSafetyBackupBeforeRestore, value))
                OnPropertyChanged(nameof(RestoreExecutionSummary));
        }
    }

    public bool RestoreAllCompanies
    {
        get => _restoreAllCompanies;
        set
        {
            if (!SetProperty(ref _restoreAllCompanies, value))
                return;

            // IsSelectedCompaniesMode and both summaries depend on the scope mode, so they are
            // refreshed together.
            OnPropertyChanged(nameof(IsSelectedCompaniesMode));
            OnPropertyChanged(nameof(RestoreImpactSummary));
            OnPropertyChanged(nameof(RestoreExecutionSummary));
        }
    }

    /// <summary>
    /// True only when the scope section is visible and the user is not restoring every company. A
    /// single-company backup therefore never enters selected mode, even when RestoreAllCompanies is
    /// false.
    /// </summary>
    public bool IsSelectedCompaniesMode => ShowCompanyScopeSection && !RestoreAllCompanies;

    public ObservableCollection<RestoreCompanySelectionItem> AvailableCompanies { get; }

    public bool RestoreSettingsFromBackup
    {
        get => _restoreSettingsFromBackup;
        set
        {
            if (SetProperty(ref _restoreSettingsFromBackup, value))
            {
                OnPropertyChanged(nameof(RestoreImpactSummary));
                OnPropertyChanged(nameof(RestoreExecutionSummary));
            }
        }
    }

    public bool RestoreDocumentsFromBackup
    {
        get => _restoreDocumentsFromBackup;
        set
        {
            if (SetProperty(ref _restoreDocumentsFromBackup, value))
            {
                OnPropertyChanged(nameof(RestoreImpactSummary));
                OnPropertyChanged(nameof(RestoreExecutionSummary));
            }
        }
    }

    public string RestoreOptionsHint => AppResources.BackupRestore_SettingsHint;

    /// <summary>
    /// Builds five lines: the scope, a fixed database line, documents, settings and a tip. Each of
    /// the documents and settings lines pairs what the user chose (restore or skip, settings on or
    /// off) with whether the backup holds that data. For example, documents ticked with
    /// _backupIncludesDocuments null gives the restore action with an unknown availability.
    /// </summary>
    public string RestoreImpactSummary
    {
        get
        {
            var docsState = ToAvailability(_backupIncludesDocuments);
            var settingsState = ToAvailability(_backupIncludesSettings);
            var docsAction = RestoreDocumentsFromBackup
                ? AppResources.BackupRestore_ActionRestore
                : AppResources.BackupRestore_ActionSkip;
            var settingsAction = RestoreSettingsFromBackup
                ? AppResources.BackupRestore_ActionSettingsOn
                : AppResources.BackupRestore_ActionSettingsOff;
            // Scope text depends on the manifest and the company selection. DescribeScopeForImpact
            // checks those cases in order.
            var scopeText = DescribeScopeForImpact();

            var line1 = string.Format(AppResources.BackupRestore_ImpactLine1, scopeText);
            var line2 = AppResources.BackupRestore_ImpactLineDb;
            var line3 = string.Format(AppResources.BackupRestore_ImpactLineDocs, docsAction, docsState);
            var line4 = string.Format(AppResources.BackupRestore_ImpactLineSettings, settingsAction, settingsState);
            var line5 = AppResources.BackupRestore_ImpactLineTip;
            return $"{line1}\n{line2}\n{line3}\n{line4}\n{line5}";
        }
    }

    /// <summary>
    /// Builds four lines: the target, the selected companies, whether the backup holds the app
    /// database, and the safety-backup choice.
    /// </summary>
    public string RestoreExecutionSummary
    {
        get
        {
            var safetyStatus = CreateSafetyBackupBeforeRestore
                ? AppResources.BackupRestore_SafetyOn
                : AppResources.BackupRestore_SafetyOff;
            var appDbState = ToYesNoUnknown(_backupIncludesAppDatabase);
            // Standalone restores into the backup's own company, so the target is the manifest's
            // company name. Workspace mode names the open workspace company instead.
            var targetScope = _isStandalone
                ? _manifest?.CompanyName ?? AppResources.BackupRestore_TargetUnknown
                : _workspaceCompany?.Name ?? AppResources.BackupRestore_TargetUnknown;
            var selectedCompanyNames = AvailableCompanies.Where(x => x.IsSelected).ToList();
            // At most four names are listed. For example, six ticked companies show the first four
            // joined by commas followed by an ellipsis, and none ticked shows a dash.
            var selectedCompanies = selectedCompanyNames.Count == 0
                ? "—"
                : string.Join(", ", selectedCompanyNames.Take(4).Select(x => x.CompanyName))
                  + (selectedCompanyNames.Count > 4 ? "…" : string.Empty);
            var line1 = string.Format(AppResources.BackupRestore_ExecLineTargetFormat, targetScope);
            var line2 = string.Format(AppResources.BackupRestore_ExecLineSelectedFormat, selectedCompanies);
            var line3 = string.Format(AppResources.BackupRestore_ExecLineAppDb, appDbState);
            var line4 = string.Format(AppResources.BackupRestore_ExecLineSafety, safetyStatus);
            return $"{line1}\n{line2}\n{line3}\n{line4}";
        }
    }

    public ObservableCollection<BackupMetadata> CloudBackups { get; }

    public BackupMetadata? SelectedCloudBackup
    {
        get => _selectedCloudBackup;
        set
        {
            // UseSelectedCloudBackupCommand depends on a selection existing, so a changed
            // selection triggers a requery.
            if (!SetProperty(ref _selectedCloudBackup, value))
                return;

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand BrowseFileCommand { get; }
    public ICommand PreviewCommand { get; }
    public ICommand VerifyCommand { get; }
    public ICommand RestoreCommand { get; }
    public ICommand ApplyRecommendedRestoreDefaultsCommand { get; }
    public ICommand RefreshCloudBackupsCommand { get; }
    public ICommand UseSelectedCloudBackupCommand { get; }
    public ICommand OpenSafetyBackupFolderCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Checks, in order: no manifest gives unknown, a single company gives a company name,
    /// all-companies mode gives the "all" text, and otherwise the count of ticked companies is
    /// formatted into the text.
    /// </summary>
    private string DescribeScopeForImpact()
    {
        if (_manifest is null)
            return AppResources.BackupRestore_AvailUnknown;

        // With one company there is no scope choice. The workspace company's name is preferred
        // when one is held, otherwise the manifest's company name.
        if (!ShowCompanyScopeSection)
            return _workspaceCompany?.Name ?? _manifest.CompanyName;

        if (RestoreAllCompanies)
            return AppResources.BackupRestore_ScopeAll;

        var selectedCount = AvailableCompanies.Count(x => x.IsSelected);
        return string.Format(AppResources.BackupRestore_ScopeSelectedFormat, selectedCount);
    }

    /// <summary>
    /// Loads settings once to decide whether cloud restore is offered, then fills the cloud list
    /// when it is.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            // Without the services, or in workspace mode without a company id, cloud restore stays
            // unavailable because the opt-in flag stays false.
            if (_cloudBackupService is null || _settingsService is null)
                return;
            if (!_isStandalone && _workspaceCompanyId is null)
                return;

            var settings = await _settingsService.LoadAsync();
            _cloudRestoreOptedIn = settings.OptInCloudBackupEnabled;
            // In standalone mode the store id falls back from the portal value to the onboarding
            // value, and then to an empty string that keeps cloud restore unavailable.
            if (_isStandalone)
                _standaloneStoreId = !string.IsNullOrWhiteSpace(settings.PortalBackupStoreId)
                    ? settings.PortalBackupStoreId
                    : settings.Onboarding.StoreId ?? string.Empty;
            // IsCloudRestoreAvailable is computed from fields with no setter, so its change must
            // be raised here by hand along with a command requery.
            OnPropertyChanged(nameof(IsCloudRestoreAvailable));
            CommandManager.InvalidateRequerySuggested();
            if (IsCloudRestoreAvailable)
                await LoadCloudBackupsAsync();
        }
        catch (Exception ex)
        {
            // Failures in loading settings or the first listing end up here as a cloud-list
            // failure message.
            StatusMessage = string.Format(AppResources.BackupRestore_StatusCloudListFailedFormat, ex.Message);
        }
    }

    /// <summary>
    /// Accepts a single file. A cancelled dialog leaves the current path and preview as they were.
    /// </summary>
    private void BrowseFile()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = AppResources.BackupRestore_FileFilter,
            Multiselect = false
        };

        if (dialog.ShowDialog() == true)
        {
            BackupFilePath = dialog.FileName;
            // The old manifest describes the previous file, so it is dropped before anything can
            // be restored from the new path.
            ClearPreviewState();
        }
    }

    /// <summary>
    /// Opens in the folder where safety backups are kept, but the filter still allows any file.
    /// </summary>
    private void BrowseSafetyBackupFile()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = AppResources.BackupRestore_OpenSafetyFolder,
            Filter = SafetyBackupFileFilter,
            Multiselect = false,
            InitialDirectory = DatabasePathHelper.GetRestoreSafetyBackupsFolder()
        };

        if (dialog.ShowDialog() != true)
            return;

        BackupFilePath = dialog.FileName;
        ClearPreviewState();
        // The status only announces the choice when the restore service recognises the file as a
        // safety snapshot, and clears otherwise.
        StatusMessage = _restoreService.IsSafetySnapshotBackup(dialog.FileName)
            ? AppResources.BackupRestore_StatusSafetySnapshotSelected
            : string.Empty;
    }

    /// <summary>
    /// Drops the manifest, the includes flags, the previews and the company list. It leaves the
    /// option flags and RestoreAllCompanies as they are and raises no notifications for the
    /// computed summaries itself.
    /// </summary>
    private void ClearPreviewState()
    {
        _manifest = null;
        _backupIncludesSettings = null;
        _backupIncludesDocuments = null;
        _backupIncludesAppDatabase = null;
        MetadataPreview = string.Empty;
        BackupContentsSummary = string.Empty;
        TargetCompanyDisplay = AppResources.BackupRestore_TargetUnknown;
        AvailableCompanies.Clear();
    }

    /// <summary>
    /// Checks in order: a path must be set, snapshots branch off without needing a passcode, and
    /// regular backups need a passcode before the service reads the manifest.
    /// </summary>
    private async Task PreviewAsync()
    {
        if (string.IsNullOrWhiteSpace(BackupFilePath))
        {
            StatusMessage = AppResources.BackupRestore_StatusSelectFilePasscode;
            return;
        }

        if (_restoreService.IsSafetySnapshotBackup(BackupFilePath))
        {
            await PreviewSafetySnapshotAsync();
            return;
        }

        if (string.IsNullOrWhiteSpace(Passcode))
        {
            StatusMessage = AppResources.BackupRestore_StatusSelectFilePasscode;
            return;
        }

        try
        {
            // Reading the manifest needs the passcode, so a wrong passcode or an unreadable file
            // lands in the catch below.
            var manifest = await _restoreService.ReadMetadataAsync(BackupFilePath, Passcode);
            _manifest = manifest;
            _backupIncludesSettings = _manifest.IncludesSettings;
            _backupIncludesDocuments = _manifest.IncludesDocuments;
            _backupIncludesAppDatabase = _manifest.IncludesAppDatabase;
            // Order matters. Companies must be listed before ApplyDefaultRestoreScope ticks the
            // workspace company among them, and the option defaults read the includes flags set
            // just above.
            PopulateAvailableCompanies(_manifest);
            ApplyDefaultRestoreScope();
            ApplyPreviewRestoreOptionDefaults();
            TargetCompanyDisplay = BuildTargetCompanyDisplay(_manifest);
            MetadataPreview = BuildMetadataPreview(_manifest, BackupFilePath);
            BackupContentsSummary = BuildBackupContentsSummary(_manifest);
            StatusMessage = AppResources.BackupRestore_StatusMetadataLoaded;
            // Several displayed properties are computed and have no setter, so each one affected
            // by the new manifest is raised here.
            OnPropertyChanged(nameof(ShowCompanyScopeSection));
            OnPropertyChanged(nameof(IsSelectedCompaniesMode));
            OnPropertyChanged(nameof(RestoreIntroText));
            OnPropertyChanged(nameof(RestoreImpactSummary));
            OnPropertyChanged(nameof(RestoreExecutionSummary));
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            // Same reset as ClearPreviewState, followed by notifications so the hidden scope
            // section and the summaries reflect the cleared state.
            _manifest = null;
            _backupIncludesSettings = null;
            _backupIncludesDocuments = null;
            _backupIncludesAppDatabase = null;
            TargetCompanyDisplay = AppResources.BackupRestore_TargetUnknown;
            MetadataPreview = string.Empty;
            BackupContentsSummary = string.Empty;
            AvailableCompanies.Clear();
            StatusMessage = string.Format(AppResources.BackupRestore_StatusPreviewFailedFormat, ex.Message);
            OnPropertyChanged(nameof(ShowCompanyScopeSection));
            OnPropertyChanged(nameof(IsSelectedCompaniesMode));
            OnPropertyChanged(nameof(RestoreImpactSummary));
            OnPropertyChanged(nameof(RestoreExecutionSummary));
        }
    }

    /// <summary>
    /// Mirrors the regular preview for safety snapshots, which are read without a passcode.
    /// </summary>
    private async Task PreviewSafetySnapshotAsync()
    {
        try
        {
            var manifest = await _restoreService.ReadSafetySnapshotAsync(BackupFilePath);
            _manifest = manifest;
            _backupIncludesSettings = _manifest.IncludesSettings;
            // Snapshots are treated as holding no documents. The document option therefore
            // defaults to off and the summaries report documents as missing.
            _backupIncludesDocuments = false;
            _backupIncludesAppDatabase = _manifest.IncludesAppDatabase;
            PopulateAvailableCompanies(_manifest);
            ApplyDefaultRestoreScope();
            ApplyPreviewRestoreOptionDefaults();
            TargetCompanyDisplay = BuildTargetCompanyDisplay(_manifest);
            MetadataPreview = BuildMetadataPreview(_manifest, BackupFilePath);
            BackupContentsSummary = BuildBackupContentsSummary(_manifest);
            StatusMessage = AppResources.BackupRestore_StatusSafetySnapshotReady;
            OnPropertyChanged(nameof(ShowCompanyScopeSection));
            OnPropertyChanged(nameof(IsSelectedCompaniesMode));
            OnPropertyChanged(nameof(RestoreIntroText));
            OnPropertyChanged(nameof(RestoreImpactSummary));
            OnPropertyChanged(nameof(RestoreExecutionSummary));
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            // After clearing, the computed properties are raised here because ClearPreviewState
            // does not raise them.
            ClearPreviewState();
            StatusMessage = string.Format(AppResources.BackupRestore_StatusPreviewFailedFormat, ex.Message);
            OnPropertyChanged(nameof(ShowCompanyScopeSection));
            OnPropertyChanged(nameof(IsSelectedCompaniesMode));
            OnPropertyChanged(nameof(RestoreImpactSummary));
            OnPropertyChanged(nameof(RestoreExecutionSummary));
        }
    }

    /// <summary>
    /// Runs the same path and passcode checks as the preview. Snapshots are checked by reading
    /// their manifest, and regular backups through the service's verify call.
    /// </summary>
    private async Task VerifyAsync()
    {
        if (string.IsNullOrWhiteSpace(BackupFilePath))
        {
            StatusMessage = AppResources.BackupRestore_StatusSelectFilePasscode;
            return;
        }

        var isSafetySnapshot = _restoreService.IsSafetySnapshotBackup(BackupFilePath);
        if (!isSafetySnapshot && string.IsNullOrWhiteSpace(Passcode))
        {
            StatusMessage = AppResources.BackupRestore_StatusSelectFilePasscode;
            return;
        }

        // The awaits below use ConfigureAwait(false), so later code may run off the UI thread.
        // Every bound property is therefore set through RunOnUiAsync.
        await RunOnUiAsync(() =>
        {
            IsVerifyRunning = true;
            StatusMessage = AppResources.BackupRestore_Verify_Running;
        });
        try
        {
            if (isSafetySnapshot)
            {
                var manifest = await _restoreService.ReadSafetySnapshotAsync(BackupFilePath).ConfigureAwait(false);
                await RunOnUiAsync(() =>
                    StatusMessage = string.Format(
                        AppResources.BackupRestore_Verify_SafetyOkFormat,
                        manifest.CompanyName,
                        manifest.IncludedCompanyIds.Count));
                // Returning here still runs the finally block, which clears the running flag.
                return;
            }

            // A verify result that reports failure is shown with its own message. Thrown
            // exceptions are shown by the catch below with the same failure format.
            var result = await _restoreService.VerifyAsync(BackupFilePath, Passcode).ConfigureAwait(false);
            await RunOnUiAsync(() => StatusMessage = result.Success
                ? string.Format(
                    AppResources.BackupRestore_Verify_OkFormat,
                    result.Manifest?.CompanyName ?? AppResources.BackupRestore_ValueUnknown,
                    result.EntryCount,
                    result.TotalUncompressedBytes)
                : string.Format(AppResources.BackupRestore_Verify_FailedFormat, result.Message));
        }
        catch (Exception ex)
        {
            await RunOnUiAsync(() =>
                StatusMessage = string.Format(AppResources.BackupRestore_Verify_FailedFormat, ex.Message));
        }
        finally
        {
            await RunOnUiAsync(() => IsVerifyRunning = false);
        }
    }

    /// <summary>
    /// Marshals property updates to the UI thread through MacUiThread.
    /// </summary>
    private static Task RunOnUiAsync(Action action) => MacUiThread.RunAsync(action);

    /// <summary>
    /// Standalone mode always restores every company. A single-company workspace backup turns
    /// all-companies off, which has no visible effect because the section is hidden. A
    /// multi-company workspace backup switches to selected mode with only the workspace company
    /// ticked, so a backup with A, B and C opened from workspace B starts with just B ticked.
    /// </summary>
    private void ApplyDefaultRestoreScope()
    {
        if (_manifest is null)
            return;

        if (_isStandalone)
        {
            RestoreAllCompanies = true;
            return;
        }

        if (!ShowCompanyScopeSection)
        {
            RestoreAllCompanies = false;
            return;
        }

        RestoreAllCompanies = false;
        if (_workspaceCompanyId is not null)
        {
            // Overrides each item's initial selection. A backup that lacks the workspace company
            // ends up with nothing ticked, and RestoreAsync then refuses to run until the user
            // picks at least one.
            foreach (var item in AvailableCompanies)
                item.IsSelected = item.CompanyId == _workspaceCompanyId.Value;
        }
    }

    private void ApplyPreviewRestoreOptionDefaults()
    {
        if (_manifest is null)
            return;

        // Default to restoring documents unless the backup is known to lack them.
        RestoreDocumentsFromBackup = _backupIncludesDocuments != false;
        // Settings are never restored by default after a preview, even when the backup holds them.
        // ApplyRecommendedRestoreDefaults is the step that turns them on.
        RestoreSettingsFromBackup = false;
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Documents are on unless the backup is known to lack them, and settings are on only when the
    /// backup is known to include them. For example, IncludesSettings null leaves settings off.
    /// </summary>
    private void ApplyRecommendedRestoreDefaults()
    {
        if (_manifest is null)
            return;

        RestoreDocumentsFromBackup = _backupIncludesDocuments == true || _backupIncludesDocuments is null;
        RestoreSettingsFromBackup = _backupIncludesSettings == true;
        // The setters only raise notifications when a value changes, so the summaries are raised
        // again here to refresh even when nothing changed.
        OnPropertyChanged(nameof(RestoreImpactSummary));
        OnPropertyChanged(nameof(RestoreExecutionSummary));
        StatusMessage = AppResources.BackupRestore_StatusRecommendedApplied;
        CommandManager.InvalidateRequerySuggested();
    }

    private static string BuildBackupContentsSummary(BackupManifest manifest)
    {
        var companyCount = ResolveCompanyIds(manifest).Count;
        // Zero or one resolved company gives the single-company line with the manifest name. Two
        // or more give the count, for example 3.
        var scopeLine = companyCount <= 1
            ? string.Format(AppResources.BackupRestore_ContentsSingleCompanyFormat, manifest.CompanyName)
            : string.Format(AppResources.BackupRestore_ContentsMultiCompanyFormat, companyCount);
        var db = ToShortYesNoUnknown(manifest.IncludesAppDatabase);
        var company = ToShortYesNoUnknown(manifest.IncludesCompanyDatabase);
        var documents = ToShortYesNoUnknown(manifest.IncludesDocuments);
        var settings = ToShortYesNoUnknown(manifest.IncludesSettings);
        return string.Format(AppResources.BackupRestore_BackupContentsSummaryFormat, scopeLine, db, company, documents, settings);
    }

    private static string ToShortYesNoUnknown(bool? value)
    {
        return value switch
        {
            true => AppResources.BackupRestore_ValueYes,
            false => AppResources.BackupRestore_ValueNo,
            _ => AppResources.BackupRestore_ValueUnknown
        };
    }

    /// <summary>
    /// The restore flow: ensure a manifest is loaded, check the company selection, ask for
    /// confirmation, build the request, pick the snapshot or regular restore, and report the
    /// result.
    /// </summary>
    private async Task RestoreAsync()
    {
        // If the preview fails or no passcode is entered, _manifest stays null. The method then
        // returns, leaving the status message the preview set.
        if (_manifest is null)
            await PreviewAsync();

        if (_manifest is null)
            return;

        var selectedCompanyIds = AvailableCompanies
            .Where(x => x.IsSelected)
            .Select(x => x.CompanyId)
            .Distinct()
            .ToList();
        // In selected mode at least one company must be ticked, otherwise nothing is sent to the
        // service.
        if (ShowCompanyScopeSection && !RestoreAllCompanies && selectedCompanyIds.Count == 0)
        {
            StatusMessage = AppResources.BackupRestore_SelectCompaniesWarning;
            return;
        }

        var body = _isStandalone ? AppResources.BackupRestore_ConfirmStandaloneBody : AppResources.BackupRestore_ConfirmWorkspaceBody;

        // ConfigureAwait(true) keeps the rest of the method on the UI context, because it sets
        // bound properties and shows a further dialog.
        var confirm = await UiServiceLocator.Dialog.ShowConfirmAsync(
            AppResources.BackupRestore_ConfirmTitle,
            body,
            accept: "Yes",
            cancel: "No").ConfigureAwait(true);

        if (!confirm)
            return;

        var requestCompanyId = ResolveRequestCompanyId();

        // RestoreAllCompanies is sent as true only when the scope section is visible. For a
        // single-company standalone backup, RestoreAllCompanies stays true locally but the request
        // carries false and an empty id list. SelectedCompanyIds is filled only in selected mode.
        var request = new BackupRestoreRequest
        {
            BackupFilePath = BackupFilePath,
            CompanyId = requestCompanyId,
            CompanyPasscode = Passcode,
            RestoreSettings = RestoreSettingsFromBackup,
            RestoreDocuments = RestoreDocumentsFromBackup,
            RestartAfterRestore = RestartAfterRestore,
            CreateSafetyBackupBeforeRestore = CreateSafetyBackupBeforeRestore,
            RestoreAllCompanies = ShowCompanyScopeSection && RestoreAllCompanies,
            SelectedCompanyIds = ShowCompanyScopeSection && !RestoreAllCompanies
                ? selectedCompanyIds
                : new List<Guid>()
        };

        // The snapshot check is made again on the current path to choose the service's snapshot or
        // regular restore.
        var result = _restoreService.IsSafetySnapshotBackup(BackupFilePath)
            ? await _restoreService.RestoreSafetySnapshotAsync(request)
            : await _restoreService.RestoreAsync(request);
        StatusMessage = result.Message;
        await UiServiceLocator.Dialog.ShowAlertAsync(
            AppResources.BackupRestore_ResultTitle,
            result.Message,
            "OK").ConfigureAwait(true);

        // The dialog closes only on success when no restart was requested. Failed restores keep it
        // open with the message shown.
        if (result.Success && !RestartAfterRestore)
            _close();
    }

    /// <summary>
    /// Chooses the company id placed on the request. Guid.Empty is returned only without a
    /// manifest, which RestoreAsync has already ruled out by the time it calls this.
    /// </summary>
    private Guid ResolveRequestCompanyId()
    {
        if (_manifest is null)
            return Guid.Empty;

        // Standalone mode restores exact manifest company identity.
        if (_isStandalone)
            return _manifest.CompanyId;

        // Workspace mode keeps the currently selected workspace company as active target.
        return _workspaceCompanyId ?? _manifest.CompanyId;
    }

    /// <summary>
    /// Repeats the availability guards except the opt-in check, which the command's can-execute and
    /// InitializeAsync already apply.
    /// </summary>
    private async Task LoadCloudBackupsAsync()
    {
        if (_cloudBackupService is null)
            return;
        if (!_isStandalone && _workspaceCompanyId is null)
            return;
        if (_isStandalone && string.IsNullOrWhiteSpace(_standaloneStoreId))
            return;

        try
        {
            // The list is cleared before the request, so a failed listing leaves it empty instead
            // of showing stale entries.
            CloudBackups.Clear();
            var items = _isStandalone
                ? await _cloudBackupService.ListByStoreAsync(_standaloneStoreId)
                : await _cloudBackupService.ListAsync(_workspaceCompanyId!.Value);
            foreach (var item in items)
                CloudBackups.Add(item);
        }
        catch (Exception ex)
        {
            // The error is passed through MapCloudErrorMessage so HTTP and timeout failures show
            // short localised text rather than raw exception messages.
            StatusMessage = string.Format(AppResources.BackupRestore_StatusCloudListFailedFormat, MapCloudErrorMessage(ex));
        }
    }

    /// <summary>
    /// Downloads the selected cloud backup into a local folder, makes it the current file, and
    /// previews it when a passcode is already entered.
    /// </summary>
    private async Task UseSelectedCloudBackupAsync()
    {
        if (_cloudBackupService is null || SelectedCloudBackup is null)
            return;
        if (!_isStandalone && _workspaceCompanyId is null)
            return;
        if (_isStandalone && string.IsNullOrWhiteSpace(_standaloneStoreId))
            return;

        try
        {
            string downloadedPath;
            if (_isStandalone)
            {
                // Standalone downloads share one folder under the user's Documents. Workspace
                // downloads go to a folder per company, named by the id in "N" format (32 hex
                // digits without hyphens).
                var outputDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "zendeDex",
                    "Backups",
                    "_StoreCloudDownloads");
                downloadedPath = await _cloudBackupService.DownloadByStoreAsync(
                    _standaloneStoreId,
                    SelectedCloudBackup.BackupId,
                    outputDir);
            }
            else
            {
                var outputDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "zendeDex",
                    "Backups",
                    _workspaceCompanyId!.Value.ToString("N"),
                    "CloudDownloads");
                downloadedPath = await _cloudBackupService.DownloadAsync(
                    _workspaceCompanyId.Value,
                    SelectedCloudBackup.BackupId,
                    outputDir);
            }
            // Any earlier preview belongs to another file and is cleared at this point.
            BackupFilePath = downloadedPath;
            ClearPreviewState();
            StatusMessage = string.Format(AppResources.BackupRestore_StatusCloudLoadedFormat, Path.GetFileName(downloadedPath));
            // Without a passcode the file is only selected, and the user previews it after typing
            // one.
            if (!string.IsNullOrWhiteSpace(Passcode))
                await PreviewAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.BackupRestore_StatusCloudDownloadFailedFormat, MapCloudErrorMessage(ex));
        }
    }

    /// <summary>
    /// Maps 401 and 403 to the forbidden text, 400 and 404 to the not-found text, and 408, 504 or a
    /// missing status code (no response received) to the network text. Every other status becomes
    /// the server text with its number, so 503 formats with 503. Non-HTTP cancellations and
    /// timeouts also map to the network text, and any other exception passes its own message
    /// through.
    /// </summary>
    private static string MapCloudErrorMessage(Exception ex)
    {
        if (ex is HttpRequestException http)
        {
            return http.StatusCode switch
            {
                System.Net.HttpStatusCode.NotImplemented => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
                System.Net.HttpStatusCode.PaymentRequired => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
                System.Net.HttpStatusCode.MethodNotAllowed => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
                System.Net.HttpStatusCode.NotAcceptable => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
                System.Net.HttpStatusCode.ProxyAuthenticationRequired => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
                System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.Unauthorized =>
                    AppResources.BackupRestore_Cloud_Error_Forbidden,
                System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.BadRequest =>
                    AppResources.BackupRestore_Cloud_Error_NotFound,
                System.Net.HttpStatusCode.ServiceUnavailable => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)System.Net.HttpStatusCode.ServiceUnavailable),
                System.Net.HttpStatusCode.InternalServerError => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)System.Net.HttpStatusCode.InternalServerError),
                System.Net.HttpStatusCode.BadGateway => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)System.Net.HttpStatusCode.BadGateway),
                System.Net.HttpStatusCode.GatewayTimeout => AppResources.BackupRestore_Cloud_Error_Network,
                System.Net.HttpStatusCode.RequestTimeout => AppResources.BackupRestore_Cloud_Error_Network,
                null => AppResources.BackupRestore_Cloud_Error_Network,
                _ => string.Format(
                    AppResources.BackupRestore_Cloud_Error_ServerFormat,
                    (int)http.StatusCode!.Value),
            };
        }

        // HttpClient reports request timeouts as TaskCanceledException, so this is treated as a
        // network problem too.
        if (ex is TaskCanceledException or TimeoutException)
            return AppResources.BackupRestore_Cloud_Error_Network;

        return ex.Message;
    }
    /// <summary>
    /// Uses the manifest's IncludedCompanies when it has any. Otherwise it builds entries from the
    /// resolved ids, naming each unknown company by its GUID text and only the manifest's main
    /// company by its name.
    /// </summary>
    private void PopulateAvailableCompanies(BackupManifest manifest)
    {
        AvailableCompanies.Clear();
        var companies = manifest.IncludedCompanies.Count > 0
            ? manifest.IncludedCompanies
            : ResolveCompanyIds(manifest)
                .Select(x => new BackupManifestCompany
                {
                    CompanyId = x,
                    CompanyName = x == manifest.CompanyId ? manifest.CompanyName : x.ToString()
                })
                .ToList();

        // Entries with Guid.Empty are skipped, so the list matches what ResolveCompanyIds counts.
        foreach (var company in companies.Where(c => c.CompanyId != Guid.Empty))
        {
            // Initial selection is every company in standalone mode and only the workspace company
            // in workspace mode.
            var isCurrentCompany = !_isStandalone
                                   && _workspaceCompanyId is { } workspaceCompanyId
                                   && workspaceCompanyId == company.CompanyId;
            var item = new RestoreCompanySelectionItem(
                company.CompanyId,
                company.CompanyName,
                _isStandalone || isCurrentCompany);
            // Ticking or unticking a company changes the scope count and the selected-name list,
            // so both summaries are refreshed.
            item.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(RestoreCompanySelectionItem.IsSelected))
                {
                    OnPropertyChanged(nameof(RestoreImpactSummary));
                    OnPropertyChanged(nameof(RestoreExecutionSummary));
                }
            };
            AvailableCompanies.Add(item);
        }

        // Raised once after filling, since adding items raises no change on the execution summary.
        OnPropertyChanged(nameof(RestoreExecutionSummary));
    }

    /// <summary>
    /// A single company shows its name and id, for example the company label, "Main (id)". Several
    /// companies show the same selected-count text used for scope, filled with the total company
    /// count.
    /// </summary>
    private static string BuildTargetCompanyDisplay(BackupManifest manifest)
    {
        var companyCount = ResolveCompanyIds(manifest).Count;
        if (companyCount <= 1)
            return $"{AppResources.BackupRestore_Meta_Company}: {manifest.CompanyName} ({manifest.CompanyId})";
        return string.Format(AppResources.BackupRestore_ScopeSelectedFormat, companyCount);
    }

    /// <summary>
    /// Sources are tried in order: IncludedCompanyIds, then the ids of IncludedCompanies, then the
    /// single CompanyId. Empty ids are dropped and duplicates removed, so [A, Empty, A] gives [A],
    /// and a manifest whose only id is Guid.Empty gives an empty list.
    /// </summary>
    private static List<Guid> ResolveCompanyIds(BackupManifest manifest)
    {
        if (manifest.IncludedCompanyIds.Count > 0)
            return manifest.IncludedCompanyIds.Where(x => x != Guid.Empty).Distinct().ToList();

        if (manifest.IncludedCompanies.Count > 0)
            return manifest.IncludedCompanies.Select(x => x.CompanyId).Where(x => x != Guid.Empty).Distinct().ToList();

        return manifest.CompanyId == Guid.Empty ? [] : [manifest.CompanyId];
    }

    /// <summary>
    /// FileInfo.Length throws when the file no longer exists. Because this runs inside the preview
    /// try blocks, that shows up as a preview failure.
    /// </summary>
    private string BuildMetadataPreview(BackupManifest manifest, string backupFilePath)
    {
        var file = new FileInfo(backupFilePath);
        var storeList = manifest.IncludedStores.Count == 0
            ? AppResources.BackupRestore_ValueUnknown
            : string.Join(", ", manifest.IncludedStores);
        var docCount = manifest.CompanyDocumentFileCount?.ToString() ?? AppResources.BackupRestore_ValueUnknown;
        var yearEndDocCount = manifest.YearEndDocumentFileCount?.ToString() ?? AppResources.BackupRestore_ValueUnknown;
        var companyCountNumber = ResolveCompanyIds(manifest).Count;
        // Encrypted backups show the algorithm name, or unknown when the manifest leaves it null.
        var securityLine = manifest.IsEncrypted
            ? string.Format(
                AppResources.BackupRestore_Meta_SecurityEncryptedFormat,
                manifest.EncryptionAlgorithm ?? AppResources.BackupRestore_ValueUnknown)
            : AppResources.BackupRestore_Meta_SecurityPlain;

        // The creation time is printed twice: with the "u" universal sortable format, and
        // converted to local time with the short "g" format.
        return
            $"{AppResources.BackupRestore_Meta_BackupId}: {manifest.BackupId}\n" +
            $"{AppResources.BackupRestore_Meta_Company}: {manifest.CompanyName}\n" +
            $"{AppResources.BackupRestore_Meta_CompanyId}: {manifest.CompanyId}\n" +
            $"{AppResources.BackupRestore_Meta_CompaniesCount}: {companyCountNumber}\n" +
            $"{AppResources.BackupRestore_Meta_CreatedUtc}: {manifest.CreatedAt:u}\n" +
            $"{AppResources.BackupRestore_Meta_CreatedLocal}: {manifest.CreatedAt.ToLocalTime():g}\n" +
            $"{AppResources.BackupRestore_Meta_CreatedBy}: {manifest.CreatedBy}\n" +
            $"{AppResources.BackupRestore_Meta_Version}: {manifest.Version}\n" +
            $"{AppResources.BackupRestore_Meta_Security}: {securityLine}\n" +
            $"{AppResources.BackupRestore_Meta_CompanyPasscodeProtected}: {ToYesNoUnknown(manifest.CompanyPasscodeProtected)}\n" +
            $"{AppResources.BackupRestore_Meta_IncludesAppDb}: {ToYesNoUnknown(manifest.IncludesAppDatabase)}\n" +
            $"{AppResources.BackupRestore_Meta_IncludesCompanyDb}: {ToYesNoUnknown(manifest.IncludesCompanyDatabase)}\n" +
            $"{AppResources.BackupRestore_Meta_IncludesDocuments}: {ToYesNoUnknown(manifest.IncludesDocuments)}\n" +
            $"{AppResources.BackupRestore_Meta_IncludesTaxForms}: {ToYesNoUnknown(manifest.IncludesTaxFormExports)}\n" +
            $"{AppResources.BackupRestore_Meta_IncludesSettings}: {ToYesNoUnknown(manifest.IncludesSettings)}\n" +
            $"{AppResources.BackupRestore_Meta_CompanyDocFiles}: {docCount}\n" +
            $"{AppResources.BackupRestore_Meta_YearEndDocFiles}: {yearEndDocCount}\n" +
            $"{AppResources.BackupRestore_Meta_SourceMachine}: {manifest.SourceMachineName ?? AppResources.BackupRestore_ValueUnknown}\n" +
            $"{AppResources.BackupRestore_Meta_Stores}: {storeList}\n" +
            $"{AppResources.BackupRestore_Meta_FileName}: {file.Name}\n" +
            $"{AppResources.BackupRestore_Meta_FileSize}: {file.Length:N0}\n" +
            $"{AppResources.BackupRestore_Meta_Notes}: {manifest.Notes}";
    }

    /// <summary>
    /// Maps a tri-state flag to yes, no or unknown text for the metadata preview and the execution
    /// summary.
    /// </summary>
    private string ToYesNoUnknown(bool? value)
    {
        return value switch
        {
            true => AppResources.BackupRestore_ValueYes,
            false => AppResources.BackupRestore_ValueNo,
            _ => AppResources.BackupRestore_ValueUnknown
        };
    }

    /// <summary>
    /// Describes whether the backup holds a kind of data (included, missing or unknown) for the
    /// impact summary lines.
    /// </summary>
    private string ToAvailability(bool? value)
    {
        return value switch
        {
            true => AppResources.BackupRestore_AvailIncluded,
            false => AppResources.BackupRestore_AvailMissing,
            _ => AppResources.BackupRestore_AvailUnknown
        };
    }
}
