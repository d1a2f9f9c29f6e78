/*
 * Drives a settings screen that installs withholding tax tables for the federal level and
 * supported states, keyed by jurisdiction and year. Tables arrive by three routes: syncing a file
 * bundled with the app, downloading and staging a managed feed (optionally auto-applying changed
 * files), or a manual JSON import that must be validated, diffed and approved before it is
 * written. SelectedState and SelectedYear are the shared key; changing either clears any validated
 * import and reloads metadata through ITaxSyncService. Each long operation sets IsBusy, clears the
 * status, does its work, refreshes the lists and reports through SetStatus. The two routes that
 * write JSON directly take a settings snapshot first and append an audit entry afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Security;
using zendeDex.Models.Tax;
using zendeDex.Models.Security;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Settings;

/// <summary>
/// Exposes bindable state and commands for the view. InitializeAsync is started from the
/// constructor without being awaited, so the view first shows defaults (FEDERAL, no year) until
/// settings and years arrive.
/// </summary>
public class TaxSyncViewModel : ViewModelBase
{
    /// <summary>
    /// Selects which of IsStatusSuccess, IsStatusError and IsStatusInfo is true; None leaves all
    /// three false and is used while an operation runs with an empty message.
    /// </summary>
    private enum SyncStatusKind
    {
        None,
        Success,
        Error,
        Info
    }

    private readonly ITaxSyncService _taxSync;
    private readonly ISettingsService _settingsService;
    private readonly ITaxBundleService _taxBundleService;
    private readonly IManagedTaxTableDownloadService _managedDownloadService;
    private readonly TaxTableImportAuditService _auditService;
    private readonly AppAuthorizationService _authorizationService = new();
    /// <summary>
    /// Hosts that CanOpenOfficialSource accepts. Matching is an exact, case-insensitive comparison
    /// against Uri.Host, so a URL qualifies only if its host appears here literally; the www and
    /// bare forms are listed separately for that reason.
    /// </summary>
    private static readonly HashSet<string> TrustedSourceHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "irs.gov",
        "www.irs.gov",
        "ncdor.gov",
        "www.ncdor.gov",
        "dor.sc.gov",
        "www.dor.sc.gov",
        "tax.virginia.gov",
        "www.tax.virginia.gov",
        "google.com",
        "www.google.com"
    };

    private string _selectedState = "FEDERAL";
    private string _defaultTaxTableState = "NC";
    private string _currentUserRole = "Unknown";
    /// <summary>
    /// Zero means no year is selected, which is the case when the state has no available years;
    /// several methods test for zero and skip their lookups.
    /// </summary>
    private int _selectedYear;
    private string _taxTableJsonPreview = string.Empty;
    private DateTime? _lastUpdated;
    private string _statusMessage = string.Empty;
    private bool _isBusy;
    private bool _downloadSelectedStateOnly = true;
    private string _bundledFileHint = string.Empty;
    private string _managedDownloadSummary = string.Empty;
    private string _autoApplySummary = string.Empty;
    private string _managedFeedUrl = "Unavailable";
    private string _lastManagedBundleVersion = "—";
    private DateTime? _lastManagedDownloadAtUtc;
    private string _importFilePath = string.Empty;
    private string _importValidationSummary = string.Empty;
    private string _importDiffPreview = string.Empty;
    private string _importJsonPreview = string.Empty;
    private bool _requireDualApprovalForImport;
    private string _preparedBy = Environment.UserName;
    private string _reviewedBy = string.Empty;
    private bool _reviewerApproved;
    /// <summary>
    /// True only after ValidateImportAsync passes for the current file, state and year; a change to
    /// any of those three resets it.
    /// </summary>
    private bool _isImportValidated;
    /// <summary>
    /// Computed once from settings in LoadDefaultStateSettingAsync; it gates both auto-apply and
    /// applying a validated import through the commands' CanExecute.
    /// </summary>
    private bool _isCurrentRoleAllowedToApplyImport;
    private SyncStatusKind _statusKind;
    /// <summary>
    /// The exact indented JSON text that ApplyValidatedImportAsync writes, hashes and tags.
    /// Validation produces it, and the state, year and file setters clear it together with
    /// IsImportValidated, so text validated for one selection is not applied to another.
    /// </summary>
    private string _validatedImportJson = string.Empty;
    private StateTaxSourceRow? _selectedStateSource;
    private bool _showMissingStateSourcesOnly;

    /// <summary>
    /// The managed download service and the audit service are built here from the bundle service
    /// passed in rather than injected, so both fields are fixed for the view model's lifetime.
    /// </summary>
    public TaxSyncViewModel(ITaxSyncService taxSync, ISettingsService settingsService, ITaxBundleService taxBundleService)
    {
        _taxSync = taxSync;
        _settingsService = settingsService;
        _taxBundleService = taxBundleService;
        _managedDownloadService = new ManagedTaxTableDownloadService(taxBundleService);
        _auditService = new TaxTableImportAuditService();
        try
        {
            // Any failure loading the CDN config or building the URL leaves the display at
            // "Unavailable" instead of aborting construction; the value is shown and also quoted
            // in the download-failure summary.
            ManagedFeedUrl = _taxBundleService.BuildBundleUrl(_taxBundleService.LoadCdnConfig());
        }
        catch
        {
            ManagedFeedUrl = "Unavailable";
        }

        // FEDERAL is listed first, followed by the catalog's supported codes in catalog order.
        AvailableStates = new ObservableCollection<string>(
            new[] { "FEDERAL" }.Concat(StateComplianceCatalog.SupportedStateCodes));
        AvailableYears = new ObservableCollection<int>();
        VersionRows = new ObservableCollection<TaxTableVersionRow>();
        AuditRows = new ObservableCollection<TaxTableAuditRow>();
        StateSourceRows = new ObservableCollection<StateTaxSourceRow>();
        // The filter lives on the default view over StateSourceRows; ShowMissingStateSourcesOnly
        // and RefreshStateSourceRows call Refresh on it so the filter re-runs after the flag or
        // the rows change.
        StateSourceRowsView = CollectionViewSource.GetDefaultView(StateSourceRows);
        StateSourceRowsView.Filter = FilterStateSourceRows;

        // WPF re-queries these CanExecute predicates only when
        // CommandManager.InvalidateRequerySuggested runs, which is why the setters of IsBusy, the
        // role flag and the approval properties call it.
        SyncSelectedCommand = new AsyncRelayCommand(SyncSelectedAsync, _ => !IsBusy);
        DownloadAndStageUpdatesCommand = new AsyncRelayCommand(DownloadAndStageUpdatesAsync, _ => !IsBusy && SelectedYear > 0);
        // Auto-apply requires the role permission up front, while its dual-approval rule is
        // checked inside the method so a failure can be reported in the status line.
        AutoApplyManagedUpdatesCommand = new AsyncRelayCommand(AutoApplyManagedUpdatesAsync, _ => !IsBusy && SelectedYear > 0 && IsCurrentRoleAllowedToApplyImport);
        LoadDetailsCommand = new AsyncRelayCommand(LoadDetailsAsync, _ => !IsBusy);
        BrowseImportFileCommand = new RelayCommand(_ => BrowseImportFile());
        ValidateImportCommand = new AsyncRelayCommand(ValidateImportAsync, _ => !IsBusy && !string.IsNullOrWhiteSpace(ImportFilePath));
        // CanApplyValidatedImport combines validation, dual approval and role;
        // ApplyValidatedImportAsync repeats the validation and dual-approval checks itself before
        // writing.
        ApplyValidatedImportCommand = new AsyncRelayCommand(ApplyValidatedImportAsync, _ => !IsBusy && CanApplyValidatedImport());
        // Disabled for states without a pre-wired URL, because OfficialSourceUrl is then empty and
        // CanOpenOfficialSource returns false.
        OpenOfficialSourceCommand = new RelayCommand(_ => OpenOfficialSource(), _ => CanOpenOfficialSource);
        OpenTaxDataFolderCommand = new RelayCommand(_ => OpenTaxDataFolder());
        RefreshAuditLogCommand = new AsyncRelayCommand(RefreshAuditRowsAsync, _ => !IsBusy);
        OpenSelectedStateSourceCommand = new RelayCommand(_ => OpenSelectedStateSource(), _ => SelectedStateSource is not null);

        // Fire-and-forget: the constructor returns at once and nothing observes the task, so
        // InitializeAsync reports its own failures through SetStatus.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> AvailableStates { get; }

    public ObservableCollection<int> AvailableYears { get; }

    public ObservableCollection<TaxTableVersionRow> VersionRows { get; }

    public ObservableCollection<TaxTableAuditRow> AuditRows { get; }

    public ObservableCollection<StateTaxSourceRow> StateSourceRows { get; }
    public ICollectionView StateSourceRowsView { get; }

    public string SelectedState
    {
        get => _selectedState;
        set
        {
            // SetProperty returns false when the value is unchanged, so reselecting the same state
            // neither discards a validated import nor reloads data.
            if (!SetProperty(ref _selectedState, value))
            {
                return;
            }

            OnPropertyChanged(nameof(SelectionSummary));
            OnPropertyChanged(nameof(ExpectedFileName));
            OnPropertyChanged(nameof(ExpectedFilePath));
            OnPropertyChanged(nameof(OfficialSourceUrl));
            OnPropertyChanged(nameof(OfficialSourceHint));
            OnPropertyChanged(nameof(CanOpenOfficialSource));
            // The validated JSON was checked against the previous state's required fields, so it
            // is dropped and the next apply needs a fresh validation.
            IsImportValidated = false;
            _validatedImportJson = string.Empty;
            CommandManager.InvalidateRequerySuggested();
            // Started without awaiting; OnStateChangedAsync catches its own exceptions and shows
            // them in the status line.
            _ = OnStateChangedAsync();
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (!SetProperty(ref _selectedYear, value))
            {
                return;
            }

            OnPropertyChanged(nameof(SelectionSummary));
            OnPropertyChanged(nameof(ExpectedFileName));
            OnPropertyChanged(nameof(ExpectedFilePath));
            IsImportValidated = false;
            _validatedImportJson = string.Empty;
            // Also started without awaiting. Unlike a state change, it reloads only LastUpdated
            // and the bundled-file hint, not the years, version rows or source rows.
            _ = RefreshSelectionMetadataAsync();
        }
    }

    public string TaxTableJsonPreview
    {
        get => _taxTableJsonPreview;
        set => SetProperty(ref _taxTableJsonPreview, value);
    }

    public DateTime? LastUpdated
    {
        get => _lastUpdated;
        set
        {
            if (SetProperty(ref _lastUpdated, value))
            {
                OnPropertyChanged(nameof(LastUpdatedDisplay));
            }
        }
    }

    /// <summary>
    /// ToLocalTime converts the stored timestamp for display; a value whose Kind is Unspecified is
    /// treated as UTC by that call.
    /// </summary>
    public string LastUpdatedDisplay =>
        LastUpdated is null
            ? "Last updated: —"
            : $"Last updated: {LastUpdated.Value.ToLocalTime():g}";

    public string DefaultTaxTableState
    {
        get => _defaultTaxTableState;
        private set
        {
            // The value is normalized before the comparison, so assigning any form that normalizes
            // to the current code raises no notifications.
            if (!SetProperty(ref _defaultTaxTableState, StateComplianceCatalog.NormalizeOrDefault(value)))
            {
                return;
            }

            OnPropertyChanged(nameof(DefaultTaxTableStateDisplay));
            OnPropertyChanged(nameof(DefaultTaxTableCapabilityHint));
        }
    }

    /// <summary>
    /// Falls back to the raw code when the catalog has no matching option.
    /// </summary>
    public string DefaultTaxTableStateDisplay =>
        StateComplianceCatalog.FindOption(DefaultTaxTableState)?.Display ?? DefaultTaxTableState;

    public string DefaultTaxTableCapabilityHint =>
        StateComplianceCatalog.FindOption(DefaultTaxTableState)?.CapabilitySummary ?? string.Empty;

    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            if (SetProperty(ref _statusMessage, value))
            {
                OnPropertyChanged(nameof(HasStatusMessage));
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public bool IsStatusSuccess => _statusKind == SyncStatusKind.Success;

    public bool IsStatusError => _statusKind == SyncStatusKind.Error;

    public bool IsStatusInfo => _statusKind == SyncStatusKind.Info;

    /// <summary>
    /// For example, NC with year 2025 yields "NC • 2025", while year 0 shows just "NC".
    /// </summary>
    public string SelectionSummary => SelectedYear <= 0
        ? SelectedState
        : $"{SelectedState} • {SelectedYear}";

    public string SyncSourceDisplay => "Source: Tax Bundle CDN (local packaged cache)";
    public string SetupStepsGuide =>
        "Step 1: Select default tax-table state.  Step 2: Select jurisdiction and year.  Step 3: (Optional) Download + stage managed updates.  Step 4: Sync selected tax table.  Step 5: Review version/timestamps below.";
    /// <summary>
    /// Reflects the permission computed in LoadDefaultStateSettingAsync; it is re-announced only
    /// when IsCurrentRoleAllowedToApplyImport changes.
    /// </summary>
    public string RoleGuardHint =>
        IsCurrentRoleAllowedToApplyImport
            ? $"Role access: {CurrentUserRole} can approve/apply tax-table import."
            : $"Role access: {CurrentUserRole} is read-only for tax-table apply. Use Owner/Admin/Manager/Accountant.";
    public string StateSourceGuide =>
        "State website + downloadability catalog: use this to open the official source (or official-search link), then import JSON through the validator wizard.";

    public bool DownloadSelectedStateOnly
    {
        get => _downloadSelectedStateOnly;
        set => SetProperty(ref _downloadSelectedStateOnly, value);
    }

    public string ManagedDownloadSummary
    {
        get => _managedDownloadSummary;
        set => SetProperty(ref _managedDownloadSummary, value);
    }

    public string AutoApplySummary
    {
        get => _autoApplySummary;
        set => SetProperty(ref _autoApplySummary, value);
    }

    public string ManagedFeedUrl
    {
        get => _managedFeedUrl;
        set => SetProperty(ref _managedFeedUrl, value);
    }

    public string LastManagedBundleVersion
    {
        get => _lastManagedBundleVersion;
        set => SetProperty(ref _lastManagedBundleVersion, value);
    }

    public DateTime? LastManagedDownloadAtUtc
    {
        get => _lastManagedDownloadAtUtc;
        set
        {
            if (SetProperty(ref _lastManagedDownloadAtUtc, value))
            {
                OnPropertyChanged(nameof(LastManagedDownloadAtDisplay));
            }
        }
    }

    public string LastManagedDownloadAtDisplay =>
        LastManagedDownloadAtUtc is null
            ? "—"
            : LastManagedDownloadAtUtc.Value.ToLocalTime().ToString("g");

    public bool ShowMissingStateSourcesOnly
    {
        get => _showMissingStateSourcesOnly;
        set
        {
            if (!SetProperty(ref _showMissingStateSourcesOnly, value))
            {
                return;
            }

            StateSourceRowsView.Refresh();
        }
    }

    /// <summary>
    /// Uses the naming that TryResolveStateYearFromFile parses back: FEDERAL with 2025 gives
    /// "Federal_2025.json", NC with 2025 gives "NC_2025.json", and with no year selected the name
    /// ends in "_0.json".
    /// </summary>
    public string ExpectedFileName => $"{(SelectedState == "FEDERAL" ? "Federal" : SelectedState)}_{SelectedYear}.json";

    public string ExpectedFilePath =>
        Path.Combine(TaxSyncService.GetManagedTaxDataDirectory(), ExpectedFileName);

    /// <summary>
    /// Only FEDERAL, NC, SC and VA have a direct page; every other state yields an empty string,
    /// which disables OpenOfficialSourceCommand. The same URLs are repeated in
    /// RefreshStateSourceRows and need to be kept in step there.
    /// </summary>
    public string OfficialSourceUrl =>
        SelectedState == "FEDERAL"
            ? "https://www.irs.gov/publications/p15t/"
            : SelectedState switch
            {
                "NC" => "https://www.ncdor.gov/income-tax-withholding-tables-and-instructions-employers",
                "SC" => "https://dor.sc.gov/tax/withholding",
                "VA" => "https://www.tax.virginia.gov/forms/search?title=withholding+tables",
                _ => string.Empty
            };

    public string OfficialSourceHint =>
        SelectedState == "FEDERAL"
            ? "Federal source: IRS Publication 15-T (official withholding methods/tables)."
            : SelectedState switch
            {
                "NC" => "North Carolina source: NCDOR NC-30 withholding tables and instructions.",
                "SC" => "South Carolina source: SCDOR withholding page (WH-1603 tables + formula + SC W-4).",
                "VA" => "Virginia source: Virginia Tax employer withholding tables/forms.",
                _ => $"For {SelectedState}, use the official state Department of Revenue/Tax withholding tables page and annual employer withholding guide. Direct link is not pre-wired for this state."
            };

    /// <summary>
    /// Example: for SC the URL parses with host "dor.sc.gov", which is in TrustedSourceHosts, so
    /// the command is enabled. An empty URL stops at the first test, and a relative one fails
    /// TryCreate before the host check.
    /// </summary>
    public bool CanOpenOfficialSource =>
        !string.IsNullOrWhiteSpace(OfficialSourceUrl) &&
        Uri.TryCreate(OfficialSourceUrl, UriKind.Absolute, out var uri) &&
        TrustedSourceHosts.Contains(uri.Host);

    public StateTaxSourceRow? SelectedStateSource
    {
        get => _selectedStateSource;
        set
        {
            if (SetProperty(ref _selectedStateSource, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string BundledFileHint
    {
        get => _bundledFileHint;
        private set => SetProperty(ref _bundledFileHint, value);
    }

    public string ImportFilePath
    {
        get => _importFilePath;
        set
        {
            if (!SetProperty(ref _importFilePath, value))
            {
                return;
            }

            // Choosing another file invalidates every product of the previous validation: the
            // flag, the summary, both previews and the stored JSON.
            IsImportValidated = false;
            ImportValidationSummary = string.Empty;
            ImportDiffPreview = string.Empty;
            ImportJsonPreview = string.Empty;
            _validatedImportJson = string.Empty;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string ImportValidationSummary
    {
        get => _importValidationSummary;
        set => SetProperty(ref _importValidationSummary, value);
    }

    public string ImportDiffPreview
    {
        get => _importDiffPreview;
        set => SetProperty(ref _importDiffPreview, value);
    }

    public string ImportJsonPreview
    {
        get => _importJsonPreview;
        set => SetProperty(ref _importJsonPreview, value);
    }

    public bool RequireDualApprovalForImport
    {
        get => _requireDualApprovalForImport;
        set
        {
            if (SetProperty(ref _requireDualApprovalForImport, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string PreparedBy
    {
        get => _preparedBy;
        set
        {
            if (SetProperty(ref _preparedBy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string ReviewedBy
    {
        get => _reviewedBy;
        set
        {
            if (SetProperty(ref _reviewedBy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool ReviewerApproved
    {
        get => _reviewerApproved;
        set
        {
            if (SetProperty(ref _reviewerApproved, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// Its setter re-queries commands because CanApplyValidatedImport depends on this flag.
    /// </summary>
    public bool IsImportValidated
    {
        get => _isImportValidated;
        set
        {
            if (SetProperty(ref _isImportValidated, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string CurrentUserRole
    {
        get => _currentUserRole;
        set => SetProperty(ref _currentUserRole, value);
    }

    public bool IsCurrentRoleAllowedToApplyImport
    {
        get => _isCurrentRoleAllowedToApplyImport;
        set
        {
            if (SetProperty(ref _isCurrentRoleAllowedToApplyImport, value))
            {
                // Raised here because RoleGuardHint's wording switches on this flag.
                OnPropertyChanged(nameof(RoleGuardHint));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand SyncSelectedCommand { get; }
    public ICommand DownloadAndStageUpdatesCommand { get; }
    public ICommand AutoApplyManagedUpdatesCommand { get; }
    public ICommand LoadDetailsCommand { get; }
    public ICommand BrowseImportFileCommand { get; }
    public ICommand ValidateImportCommand { get; }
    public ICommand ApplyValidatedImportCommand { get; }
    public ICommand OpenOfficialSourceCommand { get; }
    public ICommand OpenTaxDataFolderCommand { get; }
    public ICommand RefreshAuditLogCommand { get; }
    public ICommand OpenSelectedStateSourceCommand { get; }

    /// <summary>
    /// Order matters: settings load first because they supply the default state and role, years
    /// load before a year is chosen, and metadata, version rows and source rows all read the chosen
    /// state and year.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            await LoadDefaultStateSettingAsync().ConfigureAwait(true);
            // Setting the property rather than the field raises its notifications and, when the
            // default differs from FEDERAL, also starts OnStateChangedAsync in the background;
            // initialization continues with its own refreshes regardless.
            SelectedState = DefaultTaxTableState;
            await RefreshYearsAsync().ConfigureAwait(true);
            if (AvailableYears.Count > 0)
            {
                // Written to the field directly to skip the setter's background metadata reload,
                // since RefreshSelectionMetadataAsync is awaited just below. The first item
                // returned by the service is chosen, in whatever order the service lists them.
                _selectedYear = AvailableYears[0];
                OnPropertyChanged(nameof(SelectedYear));
            }

            await RefreshSelectionMetadataAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            await RefreshAuditRowsAsync().ConfigureAwait(true);
            await RefreshManagedDownloadStatusAsync().ConfigureAwait(true);
            RefreshStateSourceRows();
        }
        catch (Exception ex)
        {
            SetStatus($"Could not initialize tax sync view: {ex.Message}", SyncStatusKind.Error);
        }
    }

    private async Task LoadDefaultStateSettingAsync()
    {
        var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
        DefaultTaxTableState = StateComplianceCatalog.NormalizeOrDefault(settings.DefaultState);
        RequireDualApprovalForImport = settings.RequireDualApprovalForTaxTableImport;
        // A blank role is shown as "Unknown". The role is set before the permission below, so
        // RoleGuardHint, which is raised when the permission changes, reads the new role.
        CurrentUserRole = string.IsNullOrWhiteSpace(settings.ClientConsoleRole) ? "Unknown" : settings.ClientConsoleRole;
        // Permission to apply tax tables is the ManagementOperations capability of the role
        // resolved from the settings role name.
        var role = _authorizationService.ResolveRole(CurrentUserRole);
        IsCurrentRoleAllowedToApplyImport = _authorizationService.CanAccess(AppCapability.ManagementOperations, role);
    }

    private async Task OnStateChangedAsync()
    {
        try
        {
            await RefreshYearsAsync().ConfigureAwait(true);
            // Keeps the current year when the new state also has it; otherwise moves to the first
            // available year, bypassing the setter so its background reload is not started as
            // well. If the state has no years, SelectedYear keeps its old value.
            if (AvailableYears.Count > 0 && !AvailableYears.Contains(SelectedYear))
            {
                _selectedYear = AvailableYears[0];
                OnPropertyChanged(nameof(SelectedYear));
            }

            await RefreshSelectionMetadataAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            // The preview belonged to the previous state, so it is cleared rather than left
            // showing that state's JSON; LoadDetailsCommand reloads it on demand.
            TaxTableJsonPreview = string.Empty;
            RefreshStateSourceRows();
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, SyncStatusKind.Error);
        }
    }

    private async Task RefreshYearsAsync()
    {
        // Replaces the contents in place, so bindings to AvailableYears keep the same collection
        // instance.
        var years = await _taxSync.GetAvailableYearsAsync(SelectedState).ConfigureAwait(true);
        AvailableYears.Clear();
        foreach (var y in years)
        {
            AvailableYears.Add(y);
        }
    }

    private async Task RefreshSelectionMetadataAsync()
    {
        // Zero leaves nothing to look up; the hint is still updated so it clears.
        if (SelectedYear == 0)
        {
            LastUpdated = null;
            UpdateBundledFileHint();
            return;
        }

        var row = await _taxSync.GetAsync(SelectedState, SelectedYear).ConfigureAwait(true);
        LastUpdated = row?.UpdatedAt;
        UpdateBundledFileHint();
    }

    private void UpdateBundledFileHint()
    {
        if (SelectedYear == 0)
        {
            BundledFileHint = string.Empty;
            return;
        }

        // Example: NC and 2025 with a bundled file produce the "is included" text; without one,
        // the text names the expected file NC_2025.json under Resources/TaxData.
        var bundled = _taxSync.HasBundledTaxDataFile(SelectedState, SelectedYear);
        BundledFileHint = bundled
            ? "Bundled file for " + SelectedState + " / " + SelectedYear + " is included with the app. Use “Sync Selected Tax Table” to copy it into the database (required before payroll can use that year)."
            : "No bundled tax JSON for " + SelectedState + " / " + SelectedYear + " in this install (look for " + (SelectedState == "FEDERAL" ? "Federal" : SelectedState) + "_" + SelectedYear + ".json under Resources/TaxData). Sync will fail until that file is added or you choose another year.";
    }

    private async Task SyncSelectedAsync()
    {
        IsBusy = true;
        // Clearing first means a message repeated after the operation still raises a change
        // notification, because StatusMessage only notifies when its value differs.
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            // FEDERAL goes through its own service call; the comparison ignores case.
            if (string.Equals(SelectedState, "FEDERAL", StringComparison.OrdinalIgnoreCase))
            {
                await _taxSync.SyncFederalAsync(SelectedYear).ConfigureAwait(true);
            }
            else
            {
                await _taxSync.SyncStateAsync(SelectedState, SelectedYear).ConfigureAwait(true);
            }

            SetStatus($"Synced {SelectedState} for {SelectedYear}.", SyncStatusKind.Success);
            // Years, preview, version rows and source rows are reloaded so every view reflects the
            // stored result of the sync.
            await RefreshYearsAsync().ConfigureAwait(true);
            await ApplyDetailsFromRowAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            RefreshStateSourceRows();
        }
        catch (FileNotFoundException ex)
        {
            // A missing bundled file is reported with the service's own message, without the "Sync
            // failed:" prefix used for other errors.
            SetStatus(ex.Message, SyncStatusKind.Error);
        }
        catch (Exception ex)
        {
            SetStatus($"Sync failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task DownloadAndStageUpdatesAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            // Null asks the managed service for every state plus federal; the same null is what
            // scopeLabel turns into the "all available states + federal" wording.
            var requestedState = DownloadSelectedStateOnly ? SelectedState : null;
            var result = await _managedDownloadService.DownloadAndStageAsync(SelectedYear, requestedState).ConfigureAwait(true);
            var scopeLabel = requestedState is null ? "all available states + federal" : requestedState;
            // Three outcomes are reported: the requested state is absent from the feed, the feed
            // has no file for the selected year, or files were staged. Only the last counts as
            // success, and staging alone installs nothing, so the user still has to run a sync.
            if (!result.RequestedStateFound && !string.IsNullOrWhiteSpace(result.RequestedState))
            {
                var available = result.AvailableStateCodes.Length == 0
                    ? "none"
                    : string.Join(", ", result.AvailableStateCodes);
                ManagedDownloadSummary =
                    $"Managed bundle v{result.BundleVersion} is valid, but state {result.RequestedState} is not in current feed yet. " +
                    $"Available states in feed: {available}.";
                SetStatus(
                    $"Managed download completed, but selected state is not yet available in feed. Use JSON Import Wizard for this state/year.",
                    SyncStatusKind.Info);
            }
            else if (result.StagedFiles.Count == 0)
            {
                // Lists the years the feed does offer for this scope, sorted ascending, for
                // example "2024, 2025".
                var years = result.AvailableYearsForRequested.Length == 0
                    ? "none"
                    : string.Join(", ", result.AvailableYearsForRequested.OrderBy(y => y));
                ManagedDownloadSummary =
                    $"Managed bundle v{result.BundleVersion} downloaded and verified, but no files matched year {SelectedYear} for {scopeLabel}. " +
                    $"Years available in feed for this scope: {years}.";
                SetStatus("Managed download completed, but selected year is not available in feed for this scope.", SyncStatusKind.Info);
            }
            else
            {
                ManagedDownloadSummary =
                    $"Managed bundle v{result.BundleVersion} downloaded and verified. Staged {result.StagedFiles.Count} file(s) for year {SelectedYear} in {result.OutputDirectory}.";
                SetStatus(
                    $"Managed download and staging completed. Click Sync Selected Tax Table to install into database.",
                    SyncStatusKind.Success);
            }

            // The refreshes run after each of the three outcomes but are skipped when the download
            // throws.
            await RefreshManagedDownloadStatusAsync().ConfigureAwait(true);
            await RefreshYearsAsync().ConfigureAwait(true);
            await RefreshSelectionMetadataAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            RefreshStateSourceRows();
        }
        catch (Exception ex)
        {
            ManagedDownloadSummary =
                $"Managed download failed from {ManagedFeedUrl}. Error: {ex.Message}. " +
                $"Staging folder: {TaxSyncService.GetManagedTaxDataDirectory()}";
            SetStatus($"Managed download failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task AutoApplyManagedUpdatesAsync()
    {
        // Checked before IsBusy is set, so a rejected request changes nothing but the status
        // message.
        if (!IsDualApprovalSatisfied())
        {
            SetStatus("Dual approval is required. Provide preparer/reviewer and reviewer confirmation.", SyncStatusKind.Error);
            return;
        }

        IsBusy = true;
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            // The snapshot service is a static on App; when it is missing the method throws into
            // its own catch, so no download or write takes place.
            if (App.SnapshotService is null)
            {
                throw new InvalidOperationException("Snapshot service is unavailable. Auto-apply is blocked for safety.");
            }

            // Download and staging work as in DownloadAndStageUpdatesAsync; the early returns
            // below still pass through finally, which clears IsBusy.
            var requestedState = DownloadSelectedStateOnly ? SelectedState : null;
            var result = await _managedDownloadService.DownloadAndStageAsync(SelectedYear, requestedState).ConfigureAwait(true);

            if (!result.RequestedStateFound && !string.IsNullOrWhiteSpace(result.RequestedState))
            {
                var available = result.AvailableStateCodes.Length == 0
                    ? "none"
                    : string.Join(", ", result.AvailableStateCodes);
                AutoApplySummary = $"Selected state {result.RequestedState} not found in current feed. Available: {available}.";
                SetStatus("Auto-apply skipped: selected state is not in feed.", SyncStatusKind.Info);
                return;
            }

            // Returning here also skips the snapshot, so a snapshot is taken only when at least
            // one staged file exists to consider.
            if (result.StagedFiles.Count == 0)
            {
                AutoApplySummary = $"No staged files for {SelectedYear}. Nothing to compare/apply.";
                SetStatus("Auto-apply skipped: no files matched selected year/scope.", SyncStatusKind.Info);
                return;
            }

            // Taken once before the loop, so it precedes every write in this run. Guid.Empty is
            // passed as the company id and the Windows user name as creator.
            await App.SnapshotService.CreateSettingsSnapshotAsync(
                companyId: Guid.Empty,
                description: $"Mandatory snapshot before auto tax-table apply {SelectedYear}.",
                versionTag: "Pre-TaxTableAutoApply",
                createdByUserId: Environment.UserName).ConfigureAwait(true);

            var compared = 0;
            var updated = 0;
            var unchanged = 0;
            var skipped = 0;
            // Files whose name does not parse as STATE_YEAR, or whose year differs from the
            // selection, are counted as skipped and never read.
            foreach (var stagedFile in result.StagedFiles)
            {
                var parsed = TryResolveStateYearFromFile(stagedFile);
                if (parsed is null || parsed.Value.Year != SelectedYear)
                {
                    skipped++;
                    continue;
                }

                compared++;
                var stateKey = parsed.Value.State;
                var year = parsed.Value.Year;
                // Malformed JSON in a staged file throws and ends the whole run in the catch;
                // files already applied in earlier iterations stay applied and the refreshes below
                // do not run.
                var importedJson = await File.ReadAllTextAsync(stagedFile).ConfigureAwait(true);
                using var importedDoc = JsonDocument.Parse(importedJson);
                // The compact form is used only for the comparison, while the indented form is
                // what gets stored, hashed and tagged.
                var importedCanonical = JsonSerializer.Serialize(importedDoc.RootElement);
                var importedPretty = JsonSerializer.Serialize(importedDoc.RootElement, new JsonSerializerOptions { WriteIndented = true });

                var existing = await _taxSync.GetAsync(stateKey, year).ConfigureAwait(true);
                // Comparison is on re-serialized text, so whitespace-only differences count as
                // unchanged; a table stored indented by an earlier run normalizes to the same
                // compact text as the staged file. A missing row normalizes to an empty string,
                // which never equals serialized JSON, so it is always applied.
                var existingCanonical = NormalizeJson(existing?.JsonData);
                if (string.Equals(existingCanonical, importedCanonical, StringComparison.Ordinal))
                {
                    unchanged++;
                    continue;
                }

                // The table is written before the audit entry; if the audit write throws, the
                // table stays updated and the loop stops.
                await _taxSync.ImportValidatedJsonAsync(stateKey, year, importedPretty).ConfigureAwait(true);
                updated++;

                var diff = existing is null
                    ? $"Auto-apply created new row from managed feed for {stateKey} {year}."
                    : $"Auto-apply updated existing row from managed feed for {stateKey} {year}.";
                // The audit records the hash and version tag of the indented text, not of the
                // staged file's bytes. PreparedBy is fixed to "ManagedAutoApply", and ReviewedBy
                // is the entered reviewer when dual approval is on and the current Windows user
                // otherwise.
                await _auditService.WriteAsync(new TaxTableImportAuditEntry
                {
                    OccurredAtUtc = DateTime.UtcNow,
                    StateCode = stateKey,
                    Year = year,
                    SourceFilePath = stagedFile,
                    SourceFileSha256 = ComputeSha256(importedPretty),
                    ImportedJsonVersionTag = BuildVersionTag(importedPretty, year),
                    ImportedBy = Environment.UserName,
                    MachineName = Environment.MachineName,
                    DiffSummary = diff,
                    DualApprovalRequired = RequireDualApprovalForImport,
                    PreparedBy = "ManagedAutoApply",
                    ReviewedBy = RequireDualApprovalForImport ? ReviewedBy : Environment.UserName
                }).ConfigureAwait(true);
            }

            await RefreshManagedDownloadStatusAsync().ConfigureAwait(true);
            await RefreshYearsAsync().ConfigureAwait(true);
            await RefreshSelectionMetadataAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            await RefreshAuditRowsAsync().ConfigureAwait(true);
            await ApplyDetailsFromRowAsync().ConfigureAwait(true);
            RefreshStateSourceRows();

            // Compared equals updated plus unchanged, and compared plus skipped equals the staged
            // count; for example, 4 files with one wrong year, two identical and one different
            // give compared 3, updated 1, unchanged 2, skipped 1.
            AutoApplySummary = $"Compared {compared} file(s): updated {updated}, unchanged {unchanged}, skipped {skipped}.";
            SetStatus(
                updated > 0
                    ? $"Auto-apply finished: {updated} tax table(s) updated."
                    : "Auto-apply finished: no changes detected; existing tax tables remain unchanged.",
                updated > 0 ? SyncStatusKind.Success : SyncStatusKind.Info);
        }
        catch (Exception ex)
        {
            SetStatus($"Auto-apply failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void BrowseImportFile()
    {
        // Only sets ImportFilePath; its setter resets any prior validation, and validating is a
        // separate command.
        var dialog = new OpenFileDialog
        {
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false,
            Title = "Select tax table JSON file to validate"
        };

        if (dialog.ShowDialog() == true)
        {
            ImportFilePath = dialog.FileName;
        }
    }

    private async Task ValidateImportAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            // The file is read at validation time; later edits on disk are not picked up, because
            // apply uses the stored _validatedImportJson.
            var json = await File.ReadAllTextAsync(ImportFilePath).ConfigureAwait(true);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("Root JSON must be an object.");
            }

            // Checks run in order (object root, numeric year, year equal to the selection, then
            // jurisdiction fields), and the first failure throws an InvalidDataException whose
            // message becomes the summary. GetInt32 also throws for a number that is not a 32-bit
            // integer, such as 2025.5, which lands in the same catch.
            if (!root.TryGetProperty("year", out var yearNode) || yearNode.ValueKind != JsonValueKind.Number)
            {
                throw new InvalidDataException("Required field missing: year (number).");
            }

            var year = yearNode.GetInt32();
            if (year != SelectedYear)
            {
                throw new InvalidDataException($"Selected year is {SelectedYear}, but imported JSON year is {year}.");
            }

            // ValidateRequiredFields collects every missing field before anything throws, so the
            // message lists them all, one per line.
            var errors = ValidateRequiredFields(root, SelectedState);
            if (errors.Count > 0)
            {
                throw new InvalidDataException(string.Join(Environment.NewLine, errors));
            }

            // The stored form is re-serialized with indentation, so the text applied later differs
            // in layout from the file but carries the same content.
            var canonicalImportJson = JsonSerializer.Serialize(root, new JsonSerializerOptions { WriteIndented = true });
            _validatedImportJson = canonicalImportJson;
            ImportJsonPreview = canonicalImportJson;

            // The JSON is stored before the diff is built; if the diff throws, for instance on an
            // installed row with malformed JSON, the catch marks validation failed and apply stays
            // disabled.
            var diffPreview = await BuildDiffPreviewAsync(root).ConfigureAwait(true);
            ImportDiffPreview = diffPreview;
            ImportValidationSummary = $"Validation passed for {SelectedState} {SelectedYear}. Schema and required fields are valid.";
            IsImportValidated = true;
            SetStatus("Import JSON validated successfully. Review diff, then click Apply Validated Import.", SyncStatusKind.Success);
        }
        catch (Exception ex)
        {
            // _validatedImportJson is not cleared here, but IsImportValidated being false is
            // enough to block ApplyValidatedImportAsync.
            IsImportValidated = false;
            ImportValidationSummary = $"Validation failed: {ex.Message}";
            SetStatus($"Validation failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ApplyValidatedImportAsync()
    {
        // Guards direct calls as well as the command's CanExecute, and returns without setting any
        // status.
        if (!IsImportValidated || string.IsNullOrWhiteSpace(_validatedImportJson))
        {
            return;
        }

        if (!IsDualApprovalSatisfied())
        {
            SetStatus("Dual approval is required. Provide preparer/reviewer and reviewer confirmation.", SyncStatusKind.Error);
            return;
        }

        IsBusy = true;
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            // Throwing inside the try routes the refusal through the catch, so the status reads
            // "Apply import failed" with the reason and finally clears IsBusy.
            if (App.SnapshotService is null)
            {
                throw new InvalidOperationException("Snapshot service is unavailable. Import is blocked for safety.");
            }

            await App.SnapshotService.CreateSettingsSnapshotAsync(
                companyId: Guid.Empty,
                description: $"Mandatory snapshot before tax-table import {SelectedState} {SelectedYear}.",
                versionTag: "Pre-TaxTableImport",
                createdByUserId: Environment.UserName).ConfigureAwait(true);

            // Hash and version tag are computed from the same indented text that is imported, so
            // the audit entry matches what was stored.
            var sourceSha = ComputeSha256(_validatedImportJson);
            var versionTag = BuildVersionTag(_validatedImportJson, SelectedYear);
            // The table is written before the audit; a failing audit write leaves the import
            // applied while the status reports failure.
            await _taxSync.ImportValidatedJsonAsync(SelectedState, SelectedYear, _validatedImportJson).ConfigureAwait(true);
            await _auditService.WriteAsync(new TaxTableImportAuditEntry
            {
                OccurredAtUtc = DateTime.UtcNow,
                StateCode = SelectedState,
                Year = SelectedYear,
                SourceFilePath = ImportFilePath,
                SourceFileSha256 = sourceSha,
                ImportedJsonVersionTag = versionTag,
                ImportedBy = Environment.UserName,
                MachineName = Environment.MachineName,
                DiffSummary = string.IsNullOrWhiteSpace(ImportDiffPreview) ? "No diff summary." : ImportDiffPreview,
                DualApprovalRequired = RequireDualApprovalForImport,
                PreparedBy = PreparedBy,
                ReviewedBy = ReviewedBy
            }).ConfigureAwait(true);

            await RefreshSelectionMetadataAsync().ConfigureAwait(true);
            await RefreshVersionRowsAsync().ConfigureAwait(true);
            await RefreshAuditRowsAsync().ConfigureAwait(true);
            await ApplyDetailsFromRowAsync().ConfigureAwait(true);
            RefreshStateSourceRows();
            SetStatus($"Validated import applied for {SelectedState} {SelectedYear}.", SyncStatusKind.Success);
        }
        catch (Exception ex)
        {
            SetStatus($"Apply import failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadDetailsAsync()
    {
        IsBusy = true;
        SetStatus(string.Empty, SyncStatusKind.None);
        try
        {
            await ApplyDetailsFromRowAsync().ConfigureAwait(true);
            // ApplyDetailsFromRowAsync marks a missing row with a placeholder that begins with
            // '(', so that prefix, or an empty preview when no year is selected, is read as "no
            // stored table"; a JSON object would start with '{'.
            SetStatus(string.IsNullOrWhiteSpace(TaxTableJsonPreview) || TaxTableJsonPreview.StartsWith('(')
                ? "No stored table for this selection."
                : "Details loaded.", SyncStatusKind.Info);
        }
        catch (Exception ex)
        {
            SetStatus($"Load failed: {ex.Message}", SyncStatusKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Shared by load, sync, auto-apply and import to show the installed JSON; it queries the
    /// service on each call instead of reusing earlier results.
    /// </summary>
    private async Task ApplyDetailsFromRowAsync()
    {
        if (SelectedYear == 0)
        {
            TaxTableJsonPreview = string.Empty;
            LastUpdated = null;
            return;
        }

        var row = await _taxSync.GetAsync(SelectedState, SelectedYear).ConfigureAwait(true);
        LastUpdated = row?.UpdatedAt;

        // A row with blank JSON is treated the same as no row.
        if (row is null || string.IsNullOrWhiteSpace(row.JsonData))
        {
            TaxTableJsonPreview = "(No row for this jurisdiction and year. Use Sync Selected Tax Table.)";
            return;
        }

        // Valid JSON is shown indented, and text that fails to parse is shown as stored so that it
        // stays visible.
        try
        {
            using var doc = JsonDocument.Parse(row.JsonData);
            TaxTableJsonPreview = JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        catch (JsonException)
        {
            TaxTableJsonPreview = row.JsonData;
        }
    }

    /// <summary>
    /// Builds one row per available year, newest first, combining the installed row, bundle
    /// presence and a version tag.
    /// </summary>
    private async Task RefreshVersionRowsAsync()
    {
        var rows = await _taxSync.GetByStateAsync(SelectedState).ConfigureAwait(true);
        // Expects at most one stored row per year; ToDictionary throws on a duplicate year, and
        // the exception reaches the caller's catch.
        var byYear = rows.ToDictionary(r => r.Year, r => r);

        VersionRows.Clear();
        // Only years in AvailableYears appear; a stored row for a year outside that list is not
        // shown.
        foreach (var year in AvailableYears.OrderByDescending(y => y))
        {
            byYear.TryGetValue(year, out var row);
            var bundled = _taxSync.HasBundledTaxDataFile(SelectedState, year);
            // The tag is derived from the stored JSON text, so any textual change, including
            // formatting, yields a new tag.
            var versionTag = row is null ? "—" : BuildVersionTag(row.JsonData, year);
            VersionRows.Add(new TaxTableVersionRow
            {
                Year = year,
                VersionTag = versionTag,
                LastSyncedDisplay = row is null ? "—" : row.UpdatedAt.ToLocalTime().ToString("g"),
                BundledStatus = bundled ? "Bundled available" : "Bundled missing",
                InstallStatus = row is null ? "Not installed" : "Installed"
            });
        }
    }

    /// <summary>
    /// Rebuilt from scratch on each call: one FEDERAL row followed by one row per supported state,
    /// each with its bundle status for the currently selected year.
    /// </summary>
    private void RefreshStateSourceRows()
    {
        StateSourceRows.Clear();
        StateSourceRows.Add(new StateTaxSourceRow
        {
            StateCode = "FEDERAL",
            SourceUrl = "https://www.irs.gov/publications/p15t/",
            DownloadPathHint = "IRS Publication 15-T page/PDF",
            BundleStatus = _taxSync.HasBundledTaxDataFile("FEDERAL", SelectedYear) ? "Bundled available" : "Bundle missing"
        });

        foreach (var code in StateComplianceCatalog.SupportedStateCodes)
        {
            // Only NC, SC and VA have direct pages; other codes get a web search URL whose query
            // is escaped by Uri.EscapeDataString, so spaces become %20.
            var url = code switch
            {
                "NC" => "https://www.ncdor.gov/income-tax-withholding-tables-and-instructions-employers",
                "SC" => "https://dor.sc.gov/tax/withholding",
                "VA" => "https://www.tax.virginia.gov/forms/search?title=withholding+tables",
                _ => $"https://www.google.com/search?q={Uri.EscapeDataString($"{code} department of revenue withholding tax tables official")}"
            };
            StateSourceRows.Add(new StateTaxSourceRow
            {
                StateCode = code,
                SourceUrl = url,
                DownloadPathHint = code is "NC" or "SC" or "VA"
                    ? "Official state withholding tables/forms page"
                    : "Open official-search link, then download from state DOR/Tax site",
                BundleStatus = _taxSync.HasBundledTaxDataFile(code, SelectedYear) ? "Bundled available" : "Bundle missing"
            });
        }

        StateSourceRowsView.Refresh();
    }

    /// <summary>
    /// Items that are not state source rows are hidden; when the flag is off, every row passes.
    /// </summary>
    private bool FilterStateSourceRows(object obj)
    {
        if (obj is not StateTaxSourceRow row)
        {
            return false;
        }

        // Matches the exact "Bundle missing" label written by RefreshStateSourceRows, so changing
        // that label means changing this test too. The version grid uses a different "Bundled
        // missing" label, which this filter never sees.
        return !ShowMissingStateSourcesOnly
               || string.Equals(row.BundleStatus, "Bundle missing", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Hashes the UTF-8 text with SHA-256 and keeps the first 8 uppercase hex characters, giving
    /// "v2025-" followed by those 8 characters. Because the hash covers the exact text, identical
    /// content with different whitespace gets a different tag.
    /// </summary>
    private static string BuildVersionTag(string jsonData, int year)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(jsonData)));
        return $"v{year}-{hash[..8]}";
    }

    /// <summary>
    /// Passes at once when dual approval is off. Otherwise it needs the reviewer confirmation and
    /// two non-blank names that still differ after trimming and ignoring case; for example "ops1"
    /// and " OPS1 " count as the same person and fail.
    /// </summary>
    private bool IsDualApprovalSatisfied()
    {
        if (!RequireDualApprovalForImport)
        {
            return true;
        }

        if (!ReviewerApproved)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(PreparedBy) || string.IsNullOrWhiteSpace(ReviewedBy))
        {
            return false;
        }

        return !string.Equals(PreparedBy.Trim(), ReviewedBy.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// All three conditions are re-evaluated each time commands are re-queried.
    /// </summary>
    private bool CanApplyValidatedImport()
    {
        return IsImportValidated && IsDualApprovalSatisfied() && IsCurrentRoleAllowedToApplyImport;
    }

    /// <summary>
    /// Returns the 64-character uppercase hex SHA-256 digest of the UTF-8 bytes, which the audit
    /// entry records.
    /// </summary>
    private static string ComputeSha256(string payload)
    {
        var bytes = Encoding.UTF8.GetBytes(payload);
        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    /// <summary>
    /// Federal tables need four numeric top-level fields and a non-empty brackets array, and only
    /// the first bracket is checked for numeric min, max and rate. Every other jurisdiction needs
    /// flat_rate, and NC also needs both standard deductions. Only presence and number type are
    /// checked, not value ranges.
    /// </summary>
    private static List<string> ValidateRequiredFields(JsonElement root, string selectedState)
    {
        var errors = new List<string>();

        if (string.Equals(selectedState, "FEDERAL", StringComparison.OrdinalIgnoreCase))
        {
            RequireNumeric(root, "standard_deduction", errors);
            RequireNumeric(root, "supplemental_rate", errors);
            RequireNumeric(root, "social_security_wage_base", errors);
            RequireNumeric(root, "medicare_additional_threshold", errors);
            // A missing, non-array or empty brackets value produces a single error.
            if (!root.TryGetProperty("brackets", out var bracketsNode) || bracketsNode.ValueKind != JsonValueKind.Array || bracketsNode.GetArrayLength() == 0)
            {
                errors.Add("Required field missing: brackets (non-empty array).");
            }
            else
            {
                var firstBracket = bracketsNode[0];
                if (firstBracket.ValueKind != JsonValueKind.Object)
                {
                    errors.Add("brackets entries must be objects with min/max/rate.");
                }
                else
                {
                    RequireNumeric(firstBracket, "min", errors, "brackets[0].min");
                    RequireNumeric(firstBracket, "max", errors, "brackets[0].max");
                    RequireNumeric(firstBracket, "rate", errors, "brackets[0].rate");
                }
            }

            return errors;
        }

        // State rules check top-level fields only; codes other than NC get no extra required
        // fields.
        RequireNumeric(root, "flat_rate", errors);
        if (string.Equals(selectedState, "NC", StringComparison.OrdinalIgnoreCase))
        {
            RequireNumeric(root, "standard_deduction_single", errors);
            RequireNumeric(root, "standard_deduction_married", errors);
        }

        return errors;
    }

    /// <summary>
    /// displayName lets nested fields report a path such as "brackets[0].min" instead of the bare
    /// name. A numeric value written as a quoted string fails, because only the JSON number kind
    /// passes.
    /// </summary>
    private static void RequireNumeric(JsonElement root, string propertyName, List<string> errors, string? displayName = null)
    {
        if (!root.TryGetProperty(propertyName, out var node) || node.ValueKind != JsonValueKind.Number)
        {
            errors.Add($"Required field missing: {(displayName ?? propertyName)} (number).");
        }
    }

    /// <summary>
    /// Compares top-level keys only: a change anywhere inside a nested value, such as one rate
    /// inside brackets, lists the whole "brackets" key as changed. Key membership ignores case.
    /// </summary>
    private async Task<string> BuildDiffPreviewAsync(JsonElement importedRoot)
    {
        var row = await _taxSync.GetAsync(SelectedState, SelectedYear).ConfigureAwait(true);
        if (row is null || string.IsNullOrWhiteSpace(row.JsonData))
        {
            return "No existing installed table for this state/year. Import will create a new version entry.";
        }

        // Installed JSON that does not parse throws here, which fails the validation in
        // ValidateImportAsync.
        using var existingDoc = JsonDocument.Parse(row.JsonData);
        if (existingDoc.RootElement.ValueKind != JsonValueKind.Object ||
            importedRoot.ValueKind != JsonValueKind.Object)
        {
            return "Diff preview unavailable (non-object JSON).";
        }

        var existingProps = existingDoc.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value);
        var importedProps = importedRoot.EnumerateObject().ToDictionary(p => p.Name, p => p.Value);

        var addedKeys = importedProps.Keys.Except(existingProps.Keys, StringComparer.OrdinalIgnoreCase).OrderBy(x => x).ToList();
        var removedKeys = existingProps.Keys.Except(importedProps.Keys, StringComparer.OrdinalIgnoreCase).OrderBy(x => x).ToList();
        var overlapKeys = importedProps.Keys.Intersect(existingProps.Keys, StringComparer.OrdinalIgnoreCase).ToList();
        // Values are compared by their compact serialized text using ordinal comparison.
        var changedKeys = overlapKeys
            .Where(k => !string.Equals(
                JsonSerializer.Serialize(existingProps[k]),
                JsonSerializer.Serialize(importedProps[k]),
                StringComparison.Ordinal))
            .OrderBy(x => x)
            .ToList();

        var sb = new StringBuilder();
        sb.AppendLine($"Compared against installed {SelectedState} {SelectedYear}:");
        sb.AppendLine($"- Added keys ({addedKeys.Count}): {(addedKeys.Count == 0 ? "none" : string.Join(", ", addedKeys))}");
        sb.AppendLine($"- Removed keys ({removedKeys.Count}): {(removedKeys.Count == 0 ? "none" : string.Join(", ", removedKeys))}");
        sb.AppendLine($"- Changed keys ({changedKeys.Count}): {(changedKeys.Count == 0 ? "none" : string.Join(", ", changedKeys))}");
        return sb.ToString();
    }

    /// <summary>
    /// Requests 200 recent entries and verifies each envelope one at a time, awaiting every check
    /// before adding its row.
    /// </summary>
    private async Task RefreshAuditRowsAsync()
    {
        var entries = await _auditService.ReadRecentAsync(200).ConfigureAwait(true);
        AuditRows.Clear();
        foreach (var item in entries)
        {
            var signatureValid = await _auditService.VerifyEnvelopeAsync(item).ConfigureAwait(true);
            // Signatures longer than 12 characters are cut to the first 12 plus "...", and the
            // verification result is shown as "Verified" or "Invalid".
            AuditRows.Add(new TaxTableAuditRow
            {
                OccurredAt = item.Entry.OccurredAtUtc.ToLocalTime().ToString("g"),
                StateYear = $"{item.Entry.StateCode} {item.Entry.Year}",
                VersionTag = item.Entry.ImportedJsonVersionTag,
                ImportedBy = item.Entry.ImportedBy,
                PreparedReviewedBy = item.Entry.PreparedBy + " / " + item.Entry.ReviewedBy,
                DualApproval = item.Entry.DualApprovalRequired ? "Required" : "Not required",
                Signature = item.Signature.Length > 12 ? item.Signature[..12] + "..." : item.Signature,
                SignatureStatus = signatureValid ? "Verified" : "Invalid"
            });
        }
    }

    /// <summary>
    /// With no saved status, both displays reset to their placeholders; a blank stored version also
    /// shows "—".
    /// </summary>
    private async Task RefreshManagedDownloadStatusAsync()
    {
        var status = await _managedDownloadService.ReadLastStatusAsync().ConfigureAwait(true);
        if (status is null)
        {
            LastManagedBundleVersion = "—";
            LastManagedDownloadAtUtc = null;
            return;
        }

        LastManagedBundleVersion = string.IsNullOrWhiteSpace(status.LastBundleVersion) ? "—" : status.LastBundleVersion;
        LastManagedDownloadAtUtc = status.LastDownloadedAtUtc;
    }

    /// <summary>
    /// UseShellExecute passes the URL to the shell, which opens it with the registered handler;
    /// failures become an error status instead of escaping the command.
    /// </summary>
    private void OpenOfficialSource()
    {
        try
        {
            Process.Start(new ProcessStartInfo(OfficialSourceUrl)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetStatus($"Could not open source link: {ex.Message}", SyncStatusKind.Error);
        }
    }

    private void OpenTaxDataFolder()
    {
        var folder = TaxSyncService.GetManagedTaxDataDirectory();
        // Creating the folder first means Explorer is not asked to open a missing path;
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(folder);
        try
        {
            Process.Start(new ProcessStartInfo("explorer.exe", folder)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetStatus($"Could not open tax data folder: {ex.Message}", SyncStatusKind.Error);
        }
    }

    /// <summary>
    /// Opens the URL carried by the selected row, and does nothing when no row or an empty URL is
    /// selected.
    /// </summary>
    private void OpenSelectedStateSource()
    {
        if (SelectedStateSource is null || string.IsNullOrWhiteSpace(SelectedStateSource.SourceUrl))
        {
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(SelectedStateSource.SourceUrl)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetStatus($"Could not open selected state source: {ex.Message}", SyncStatusKind.Error);
        }
    }

    /// <summary>
    /// Parses names of the form STATE_YEAR: "Federal_2025.json" gives ("FEDERAL", 2025) and
    /// "nc_2025.json" gives ("NC", 2025).
    /// </summary>
    private static (string State, int Year)? TryResolveStateYearFromFile(string filePath)
    {
        var stem = Path.GetFileNameWithoutExtension(filePath);
        if (string.IsNullOrWhiteSpace(stem))
        {
            return null;
        }

        // Exactly one underscore is required: "NC_2025_v2" splits into three parts and returns
        // null, as does a year that is not an integer.
        var parts = stem.Split('_');
        if (parts.Length != 2 || !int.TryParse(parts[1], out var year))
        {
            return null;
        }

        var state = parts[0].Trim().ToUpperInvariant();
        return state is "FEDERAL" ? ("FEDERAL", year) : (state, year);
    }

    /// <summary>
    /// Produces a compact form for equality checks. Blank input becomes an empty string, and text
    /// that is not valid JSON is compared trimmed as it is.
    /// </summary>
    private static string NormalizeJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return string.Empty;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(doc.RootElement);
        }
        catch
        {
            return json.Trim();
        }
    }

    /// <summary>
    /// The kind is updated and its three flags announced before the message, so a bound style is
    /// already correct when the new text appears.
    /// </summary>
    private void SetStatus(string message, SyncStatusKind kind)
    {
        _statusKind = kind;
        OnPropertyChanged(nameof(IsStatusSuccess));
        OnPropertyChanged(nameof(IsStatusError));
        OnPropertyChanged(nameof(IsStatusInfo));
        StatusMessage = message;
    }
}
