/*
 * Backs the accountant's multi-company console. It loads a snapshot of client companies and alerts
 * from the aggregation service, exposes summary counts and formatted access and year-end lines for
 * binding, and runs bulk actions on chosen companies through the dispatcher. The current role
 * drives every permission: it is read from settings at startup, changed through the role filter
 * list, saved back to settings, and mapped to an app role that the authorization service checks
 * per capability. Most displayed values are computed, so each change to role, company list or
 * selection raises notifications for its dependents and asks CommandManager to requery command
 * availability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Accountant;
using zendeDex.Models.Compliance;
using zendeDex.Models.Security;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Accountant;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.CompanyProfiles;

namespace zendeDex.ViewModels.Accountant;

public sealed class ClientConsoleViewModel : ViewModelBase
{
    private readonly IClientConsoleAggregationService _aggregationService;
    private readonly IClientConsoleBulkActionDispatcher _bulkActionDispatcher;
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyService _companyService;
    /// <summary>
    /// Created here rather than injected; it answers every capability check below through
    /// ResolveCurrentAppRole.
    /// </summary>
    private readonly AppAuthorizationService _authorizationService = new();
    private bool _isBusy;
    private string _statusMessage = string.Empty;
    private ClientConsoleCompanyItem? _selectedCompany;
    /// <summary>
    /// Role in effect until settings load, and kept when the stored value does not parse.
    /// </summary>
    private ClientConsoleRole _currentRole = ClientConsoleRole.Accountant;
    private ComplianceFilterListItem? _selectedRoleFilter;
    /// <summary>
    /// Set only while RebuildRoleFilterOptions selects the entry matching _currentRole, so that
    /// programmatic selection is not treated as a user change and persisted.
    /// </summary>
    private bool _suppressRoleSelectionSync;

    /// <summary>
    /// Collections and role options are built with the default role first, so bindings see
    /// populated objects at once; the settings load then starts unawaited and rebuilds the options
    /// once the stored role is known.
    /// </summary>
    public ClientConsoleViewModel(
        IClientConsoleAggregationService aggregationService,
        IClientConsoleBulkActionDispatcher bulkActionDispatcher,
        INavigationService navigationService,
        ISettingsService settingsService,
        ICompanyService companyService)
    {
        _aggregationService = aggregationService;
        _bulkActionDispatcher = bulkActionDispatcher;
        _navigationService = navigationService;
        _settingsService = settingsService;
        _companyService = companyService;

        Companies = new ObservableCollection<ClientConsoleCompanyItem>();
        Alerts = new ObservableCollection<ClientConsoleAlertItem>();
        BulkActionHistory = new ObservableCollection<ClientConsoleBulkActionItem>();
        RoleFilterOptions = new ObservableCollection<ComplianceFilterListItem>();
        RebuildRoleFilterOptions();

        // Refresh is disabled for the whole of LoadAsync, which holds IsBusy true until its
        // finally block.
        RefreshCommand = new AsyncRelayCommand(LoadAsync, _ => !IsBusy);
        // The parameter is the clicked card; when it is absent or not a company item, the selected
        // company is used instead, matching the fallback in OpenCompanyAsync.
        OpenCompanyCommand = new RelayCommand(
            p => _ = OpenCompanyAsync(p as ClientConsoleCompanyItem),
            p => CanSwitchCompany && (p as ClientConsoleCompanyItem ?? SelectedCompany) is not null);
        // All six bulk commands share one rule: the role must allow bulk actions and at least one
        // company must be loaded. Whether anything is actually selected is checked later in
        // RunBulkActionAsync, which reports it in the status line.
        RunPayrollForSelectedCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.RunPayroll),
            _ => CanRunBulkActions && Companies.Count > 0);
        File941ForSelectedCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.File941),
            _ => CanRunBulkActions && Companies.Count > 0);
        FileW2W3ForSelectedCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.FileW2W3),
            _ => CanRunBulkActions && Companies.Count > 0);
        File1099ForSelectedCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.File1099),
            _ => CanRunBulkActions && Companies.Count > 0);
        SendRemindersCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.SendReminders),
            _ => CanRunBulkActions && Companies.Count > 0);
        ApprovePaymentsCommand = new AsyncRelayCommand(
            () => RunBulkActionAsync(ClientConsoleBulkActionType.ApprovePayments),
            _ => CanRunBulkActions && Companies.Count > 0);

        _ = InitializeAndLoadAsync();
    }

    public ObservableCollection<ClientConsoleCompanyItem> Companies { get; }

    public ObservableCollection<ClientConsoleAlertItem> Alerts { get; }

    public ObservableCollection<ClientConsoleBulkActionItem> BulkActionHistory { get; }

    public ObservableCollection<ComplianceFilterListItem> RoleFilterOptions { get; }

    public ComplianceFilterListItem? SelectedRoleFilter
    {
        get => _selectedRoleFilter;
        set
        {
            // The new value is stored first in every case; the checks below only decide whether
            // the role changes.
            if (!SetProperty(ref _selectedRoleFilter, value))
                return;
            if (_suppressRoleSelectionSync || value is null)
                return;
            // Id holds the enum name as built by RebuildRoleFilterOptions; an Id that does not
            // parse, or that names the role already in effect, changes nothing.
            if (!Enum.TryParse(value.Id, ignoreCase: true, out ClientConsoleRole role) || role == _currentRole)
                return;

            // Every permission property reads _currentRole on each access, so after the change all
            // of them are re-announced and commands requeried before the choice is saved in the
            // background.
            _currentRole = role;
            OnPropertyChanged(nameof(CurrentRole));
            OnPropertyChanged(nameof(CurrentRoleDisplay));
            NotifyAccessLines();
            OnPropertyChanged(nameof(CanRunBulkActions));
            OnPropertyChanged(nameof(CanSwitchCompany));
            OnPropertyChanged(nameof(IsReadOnlyRole));
            CommandManager.InvalidateRequerySuggested();
            _ = PersistRoleAsync();
        }
    }

    public ClientConsoleCompanyItem? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            if (!SetProperty(ref _selectedCompany, value))
                return;
            // The year-end lines read from the selected company, so they are refreshed on every
            // selection change; HasSelection also depends on it.
            NotifyYearEndLines();
            OnPropertyChanged(nameof(HasSelection));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ClientConsoleRole CurrentRole => _currentRole;

    public string CurrentRoleDisplay => LocalizeRole(_currentRole);

    public string AccessCurrentRoleLine =>
        string.Format(AppResources.ClientConsole_AccessCurrentRoleFormat, CurrentRoleDisplay);

    public string AccessBulkActionsLine =>
        string.Format(AppResources.ClientConsole_AccessBulkActionsFormat, Yn(CanRunBulkActions));

    public string AccessSwitchLine =>
        string.Format(AppResources.ClientConsole_AccessSwitchFormat, Yn(CanSwitchCompany));

    public string AccessReadOnlyLine =>
        string.Format(AppResources.ClientConsole_AccessReadOnlyFormat, Yn(IsReadOnlyRole));

    public string YearEndCompanyLine =>
        SelectedCompany is null
            ? null
            : string.Format(AppResources.ClientConsole_YearEndCompanyFormat, SelectedCompany.CompanyName);

    /// <summary>
    /// Booleans go through Yn to show localized yes or no; the count lines below format the numbers
    /// directly. Each falls back to an empty string when nothing is selected.
    /// </summary>
    public string YearEndW2Line =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndW2Format, Yn(SelectedCompany.YearEndReadiness.IsW2Ready));

    public string YearEnd1099Line =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEnd1099Format, Yn(SelectedCompany.YearEndReadiness.Is1099Ready));

    public string YearEndMissingSsnLine =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndMissingSsnFormat, SelectedCompany.YearEndReadiness.MissingEmployeeSsnCount);

    public string YearEndMissingTinLine =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndMissingTinFormat, SelectedCompany.YearEndReadiness.MissingVendorTinCount);

    public string YearEndMissingAddressLine =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndMissingAddressFormat, SelectedCompany.YearEndReadiness.MissingEmployeeAddressCount);

    public string YearEndMissingWageLine =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndMissingWageFormat, SelectedCompany.YearEndReadiness.MissingWageDataCount);

    public string YearEndMissingSignatureLine =>
        SelectedCompany is null
            ? string.Empty
            : string.Format(AppResources.ClientConsole_YearEndMissingSignatureFormat, Yn(SelectedCompany.YearEndReadiness.MissingCompanySignature));

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (!SetProperty(ref _isBusy, value))
                return;
            // Requery so RefreshCommand's IsBusy condition is re-evaluated as soon as loading
            // starts or ends.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public int TotalCompanies => Companies.Count;

    /// <summary>
    /// A company counts only with a score of at least 90 and no alerts; a score of 95 with one
    /// alert is left out here but counted in CompaniesWithAlerts.
    /// </summary>
    public int CompaniesFullyCompliant => Companies.Count(c => c.ComplianceScore >= 90 && c.AlertCount == 0);

    public int CompaniesWithAlerts => Companies.Count(c => c.AlertCount > 0);

    /// <summary>
    /// Sums per-company counts, so three companies with 2, 0 and 1 pending filings give 3.
    /// </summary>
    public int FilingsPending => Companies.Sum(c => c.FilingPendingCount);

    public int PaymentsDue => Companies.Sum(c => c.PaymentDueCount);

    /// <summary>
    /// True when any card is checked or a company is selected; because LoadAsync selects the first
    /// company, this is true after any load that returns companies unless the selection is later
    /// cleared.
    /// </summary>
    public bool HasSelection => Companies.Any(c => c.IsSelected) || SelectedCompany is not null;

    public bool IsEmpty => Companies.Count == 0;

    public bool HasCards => Companies.Count > 0;

    /// <summary>
    /// Each of these three asks about one capability for the app role mapped from _currentRole;
    /// nothing is cached, so a role change shows once the properties are re-announced.
    /// </summary>
    public bool CanRunBulkActions => _authorizationService.CanAccess(AppCapability.ClientConsoleBulkActions, ResolveCurrentAppRole());

    public bool CanSwitchCompany => _authorizationService.CanAccess(AppCapability.CompanySwitch, ResolveCurrentAppRole());

    public bool IsReadOnlyRole => _authorizationService.CanAccess(AppCapability.ReadOnlyWorkspace, ResolveCurrentAppRole());

    public ICommand RefreshCommand { get; }
    public ICommand OpenCompanyCommand { get; }
    public ICommand RunPayrollForSelectedCommand { get; }
    public ICommand File941ForSelectedCommand { get; }
    public ICommand FileW2W3ForSelectedCommand { get; }
    public ICommand File1099ForSelectedCommand { get; }
    public ICommand SendRemindersCommand { get; }
    public ICommand ApprovePaymentsCommand { get; }

    /// <summary>
    /// The stored role replaces the default only if it parses as a ClientConsoleRole, ignoring
    /// case. An exception from the settings load ends here with the error in the status line and
    /// skips LoadAsync, which handles its own errors.
    /// </summary>
    private async Task InitializeAndLoadAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            if (Enum.TryParse(settings.ClientConsoleRole, ignoreCase: true, out ClientConsoleRole parsed))
                _currentRole = parsed;

            // Rebuilt so the selected option matches the loaded role without triggering the
            // setter's persistence.
            RebuildRoleFilterOptions();
            OnPropertyChanged(nameof(CurrentRole));
            OnPropertyChanged(nameof(CurrentRoleDisplay));
            NotifyAccessLines();
            OnPropertyChanged(nameof(CanRunBulkActions));
            OnPropertyChanged(nameof(CanSwitchCompany));
            OnPropertyChanged(nameof(IsReadOnlyRole));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.ClientConsole_StatusErrorFormat, ex.Message);
        }
    }

    /// <summary>
    /// Adds one option per enum value, with the enum name as Id and the localized name for display,
    /// then selects the option matching _currentRole by name, ignoring case.
    /// </summary>
    private void RebuildRoleFilterOptions()
    {
        RoleFilterOptions.Clear();
        foreach (ClientConsoleRole role in Enum.GetValues<ClientConsoleRole>())
            RoleFilterOptions.Add(new ComplianceFilterListItem(role.ToString(), LocalizeRole(role)));

        _suppressRoleSelectionSync = true;
        SelectedRoleFilter = RoleFilterOptions.FirstOrDefault(o => o.Id.Equals(_currentRole.ToString(), StringComparison.OrdinalIgnoreCase));
        _suppressRoleSelectionSync = false;
    }

    /// <summary>
    /// Values without a resource entry fall back to the enum name.
    /// </summary>
    private static string LocalizeRole(ClientConsoleRole r) => r switch
    {
        ClientConsoleRole.Owner => AppResources.ClientConsole_RoleOwner,
        ClientConsoleRole.Admin => AppResources.ClientConsole_RoleAdmin,
        ClientConsoleRole.Manager => AppResources.ClientConsole_RoleManager,
        ClientConsoleRole.Accountant => AppResources.ClientConsole_RoleAccountant,
        ClientConsoleRole.Staff => AppResources.ClientConsole_RoleStaff,
        ClientConsoleRole.Reviewer => AppResources.ClientConsole_RoleReviewer,
        ClientConsoleRole.Client => AppResources.ClientConsole_RoleClient,
        _ => r.ToString()
    };

    /// <summary>
    /// Shared yes/no text taken from the compliance overview resources.
    /// </summary>
    private static string Yn(bool v) => v ? AppResources.ComplianceOverview_Yes : AppResources.ComplianceOverview_No;

    /// <summary>
    /// Grouped so role changes and loads refresh all four access lines together.
    /// </summary>
    private void NotifyAccessLines()
    {
        OnPropertyChanged(nameof(AccessCurrentRoleLine));
        OnPropertyChanged(nameof(AccessBulkActionsLine));
        OnPropertyChanged(nameof(AccessSwitchLine));
        OnPropertyChanged(nameof(AccessReadOnlyLine));
    }

    private void NotifyYearEndLines()
    {
        OnPropertyChanged(nameof(YearEndCompanyLine));
        OnPropertyChanged(nameof(YearEndW2Line));
        OnPropertyChanged(nameof(YearEnd1099Line));
        OnPropertyChanged(nameof(YearEndMissingSsnLine));
        OnPropertyChanged(nameof(YearEndMissingTinLine));
        OnPropertyChanged(nameof(YearEndMissingAddressLine));
        OnPropertyChanged(nameof(YearEndMissingWageLine));
        OnPropertyChanged(nameof(YearEndMissingSignatureLine));
    }

    /// <summary>
    /// Reloads settings before saving so that only the role field changes and the other settings
    /// are written back as loaded; called unawaited from the role setter.
    /// </summary>
    private async Task PersistRoleAsync()
    {
        var settings = await _settingsService.LoadAsync();
        settings.ClientConsoleRole = _currentRole.ToString();
        await _settingsService.SaveAsync(settings);
    }

    /// <summary>
    /// Replaces the company and alert lists with a fresh snapshot and selects the first company. It
    /// then re-announces every summary property, since those are derived from Companies and raise
    /// no notifications themselves.
    /// </summary>
    private async Task LoadAsync()
    {
        IsBusy = true;
        StatusMessage = AppResources.ClientConsole_StatusLoading;

        try
        {
            var snapshot = await _aggregationService.GetSnapshotAsync();

            Companies.Clear();
            foreach (var item in snapshot.Companies)
            {
                // Each item is watched so checking or unchecking a card updates HasSelection and
                // command availability.
                item.PropertyChanged += OnCompanyItemPropertyChanged;
                Companies.Add(item);
            }

            Alerts.Clear();
            foreach (var alert in snapshot.Alerts)
                Alerts.Add(alert);

            // Null when the snapshot has no companies, which leaves the year-end lines empty.
            SelectedCompany = Companies.FirstOrDefault();

            OnPropertyChanged(nameof(TotalCompanies));
            OnPropertyChanged(nameof(CompaniesFullyCompliant));
            OnPropertyChanged(nameof(CompaniesWithAlerts));
            OnPropertyChanged(nameof(FilingsPending));
            OnPropertyChanged(nameof(PaymentsDue));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(HasCards));
            NotifyAccessLines();
            NotifyYearEndLines();
            StatusMessage = string.Format(AppResources.ClientConsole_StatusLoadedFormat, Companies.Count);
        }
        catch (Exception ex)
        {
            // On failure the lists keep whatever they held when the exception occurred, and the
            // error text goes to the status line.
            StatusMessage = string.Format(AppResources.ClientConsole_StatusErrorFormat, ex.Message);
        }
        finally
        {
            // Cleared in every case so Refresh becomes available again, even after an error.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Only IsSelected matters here; other item changes are ignored.
    /// </summary>
    private void OnCompanyItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ClientConsoleCompanyItem.IsSelected))
        {
            OnPropertyChanged(nameof(HasSelection));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// The role is checked again at execution, and a denial is reported in the status line. A
    /// company the service cannot find ends the call without a message.
    /// </summary>
    private async Task OpenCompanyAsync(ClientConsoleCompanyItem? company)
    {
        company ??= SelectedCompany;
        if (company is null)
            return;

        if (!CanSwitchCompany)
        {
            StatusMessage = AppResources.ClientConsole_StatusCannotSwitchRole;
            return;
        }

        var model = await _companyService.GetByIdAsync(company.CompanyId);
        if (model is null)
            return;

        // ConfigureAwait(true) resumes on the captured context, so navigation happens on the UI
        // thread.
        if (!await EnsureUnlockedAsync(model).ConfigureAwait(true))
            return;

        _navigationService.GoToCompany(company.CompanyId);
    }

    /// <summary>
    /// Companies without the passcode flag pass at once. Otherwise the unlock dialog is shown and
    /// awaited, and its callback records the outcome and closes it, so the result stays false
    /// unless the callback reports success.
    /// </summary>
    private async Task<bool> EnsureUnlockedAsync(Company company)
    {
        if (!company.RequirePasscodeOnOpen)
            return true;

        var unlocked = false;

        await ModalModuleHost.ShowDialogAsync(
            AppResources.CompanyUnlock_Title,
            close => new CompanyUnlockViewModel(_companyService, company.Id, ok =>
            {
                unlocked = ok;
                close();
            }));

        return unlocked;
    }

    private async Task RunBulkActionAsync(ClientConsoleBulkActionType actionType)
    {
        if (!CanRunBulkActions)
        {
            StatusMessage = AppResources.ClientConsole_StatusBulkRoleRequired;
            return;
        }

        // Checked cards take priority; only when none are checked does the single selected company
        // become the target.
        var selected = Companies.Where(c => c.IsSelected).ToList();
        if (selected.Count == 0 && SelectedCompany is not null)
            selected = new List<ClientConsoleCompanyItem> { SelectedCompany };

        if (selected.Count == 0)
        {
            StatusMessage = AppResources.ClientConsole_StatusSelectCompanyFirst;
            return;
        }

        var executed = await _bulkActionDispatcher.DispatchAsync(
            actionType,
            selected,
            _currentRole);

        // Inserting each result at index 0 keeps the newest entries on top but reverses a batch:
        // results A then B end up as B above A.
        foreach (var result in executed)
            BulkActionHistory.Insert(0, result);

        var name = LocalizeBulkAction(actionType);
        // The count is taken from the results the dispatcher returned, not from the number of
        // companies sent.
        StatusMessage = string.Format(AppResources.ClientConsole_StatusBulkStubFormat, name, executed.Count);
    }

    /// <summary>
    /// Falls back to the enum name in the same way as LocalizeRole.
    /// </summary>
    private static string LocalizeBulkAction(ClientConsoleBulkActionType t) => t switch
    {
        ClientConsoleBulkActionType.RunPayroll => AppResources.ClientConsole_BulkRunPayroll,
        ClientConsoleBulkActionType.File941 => AppResources.ClientConsole_BulkFile941,
        ClientConsoleBulkActionType.FileW2W3 => AppResources.ClientConsole_BulkFileW2W3,
        ClientConsoleBulkActionType.File1099 => AppResources.ClientConsole_BulkFile1099,
        ClientConsoleBulkActionType.SendReminders => AppResources.ClientConsole_BulkSendReminders,
        ClientConsoleBulkActionType.ApprovePayments => AppResources.ClientConsole_BulkApprovePayments,
        _ => t.ToString()
    };

    /// <summary>
    /// Maps the console role to an app role by its enum name; the mapping itself is done by the
    /// authorization service.
    /// </summary>
    private AppUserRole ResolveCurrentAppRole() => _authorizationService.ResolveRole(_currentRole.ToString());
}
