using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Settings;

namespace zendeDex.ViewModels;

/// <summary>
/// The workspace of one open company: the grouped module menu on the left and the module view
/// model shown beside it (CompanyModuleHostView builds its view). Modules are built from the
/// container on first open and kept while the workspace lives. It is the company shell the
/// modules navigate through (employee roster and card, payroll screens).
/// </summary>
public class CompanyDetailViewModel : ViewModelBase, ICompanyShellNavigation
{
    private readonly IServiceProvider _services;
    private readonly INavigationService _navigation;
    private readonly ICompanyService _companyService;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly Guid _companyId;
    /// <summary>
    /// Keys ignore case, so "home" and "Home" share one cached module.
    /// </summary>
    private readonly Dictionary<string, object> _modules = new(StringComparer.OrdinalIgnoreCase);

    private Company? _selectedCompany;
    private object? _currentCompanyModuleViewModel;
    private string? _selectedModuleKey;
    private string _subscriptionStatusDetail = AppResources.CompanyDetail_SubscriptionChecking;
    private bool _isCompanyMenuCollapsed;
    private bool _isWorkspaceGroupExpanded = true;
    private bool _isAccountingGroupExpanded = true;
    private bool _isComplianceGroupExpanded = true;
    private bool _isOperationsGroupExpanded = true;

    public CompanyDetailViewModel(
        IServiceProvider services,
        INavigationService navigation,
        ICompanyService companyService,
        OnboardingStateService onboardingStateService,
        Guid companyId)
        : this(services, navigation, companyService, onboardingStateService,
            new CompanyComplianceNavigationTarget { CompanyId = companyId })
    {
    }

    public CompanyDetailViewModel(
        IServiceProvider services,
        INavigationService navigation,
        ICompanyService companyService,
        OnboardingStateService onboardingStateService,
        CompanyComplianceNavigationTarget target)
    {
        _services = services;
        _navigation = navigation;
        _companyService = companyService;
        _onboardingStateService = onboardingStateService;
        _companyId = target.CompanyId;

        ExitCompanyCommand = new RelayCommand(ExitCompany);
        ToggleCompanyMenuCommand = new RelayCommand(() => IsCompanyMenuCollapsed = !IsCompanyMenuCollapsed);
        ShowHomeCommand = new RelayCommand(ShowHome);
        ShowEmployeeCommand = new RelayCommand(ShowEmployeeList);
        ShowVendorsCommand = ModuleCommand("Vendors");
        ShowReportCommand = ModuleCommand("Report");
        ShowIncomeTrackerCommand = AccountingModuleCommand("Income");
        ShowExpenseTrackerCommand = AccountingModuleCommand("Expense");
        ShowBillsCommand = AccountingModuleCommand("Bills");
        ShowNetIncomeDashboardCommand = AccountingModuleCommand("Finance");
        ShowArDashboardCommand = AccountingModuleCommand("AR");
        ShowEFileSetupCommand = ModuleCommand("EFileSetup");
        ShowPayrollCalendarCommand = ModuleCommand("PayrollCalendar");
        ShowPayrollLiabilitiesCommand = ModuleCommand("PayrollLiabilities");
        ShowAlertsCommand = ModuleCommand("Alerts");
        ShowComplianceReportCommand = ModuleCommand("Compliance");
        ShowYearEndFormsCommand = ModuleCommand("YearEnd");
        ShowPortalManagementCommand = ModuleCommand("PortalManagement");
        ShowUserManagementCommand = ModuleCommand("Users");
        OpenAskAiAssistantCommand = new AsyncRelayCommand(OpenAskAiAssistantAsync);

        // Fire-and-forget, so the constructor returns before the company loads. Until it does,
        // ShowModule does nothing. A blank start key opens Home.
        _ = InitializeAsync(string.IsNullOrWhiteSpace(target.StartModuleKey) ? "Home" : target.StartModuleKey);
    }

    public Guid CompanyId => _companyId;

    public Company? SelectedCompany
    {
        get => _selectedCompany;
        private set => SetProperty(ref _selectedCompany, value);
    }

    /// <summary>The module shown beside the menu; the page hosts its view.</summary>
    public object? CurrentCompanyModuleViewModel
    {
        get => _currentCompanyModuleViewModel;
        private set => SetProperty(ref _currentCompanyModuleViewModel, value);
    }

    public string? SelectedModuleKey
    {
        get => _selectedModuleKey;
        private set => SetProperty(ref _selectedModuleKey, value);
    }

    public string SubscriptionStatusDetail
    {
        get => _subscriptionStatusDetail;
        private set => SetProperty(ref _subscriptionStatusDetail, value);
    }

    public bool IsCompanyMenuCollapsed
    {
        get => _isCompanyMenuCollapsed;
        set
        {
            // IsCompanyMenuExpanded is its inverse, so it is raised only when the collapsed flag
            // actually changes.
            if (SetProperty(ref _isCompanyMenuCollapsed, value))
                OnPropertyChanged(nameof(IsCompanyMenuExpanded));
        }
    }

    public bool IsCompanyMenuExpanded => !IsCompanyMenuCollapsed;

    public bool IsWorkspaceGroupExpanded
    {
        get => _isWorkspaceGroupExpanded;
        set => SetProperty(ref _isWorkspaceGroupExpanded, value);
    }

    public bool IsAccountingGroupExpanded
    {
        get => _isAccountingGroupExpanded;
        set => SetProperty(ref _isAccountingGroupExpanded, value);
    }

    public bool IsComplianceGroupExpanded
    {
        get => _isComplianceGroupExpanded;
        set => SetProperty(ref _isComplianceGroupExpanded, value);
    }

    public bool IsOperationsGroupExpanded
    {
        get => _isOperationsGroupExpanded;
        set => SetProperty(ref _isOperationsGroupExpanded, value);
    }

    public string ExitCompanyLabel => AppResources.CompanyDetail_ExitCompany;
    public string GroupWorkspaceLabel => AppResources.CompanyDetail_GroupWorkspace;
    public string GroupAccountingLabel => AppResources.CompanyDetail_GroupAccounting;
    public string GroupPayrollComplianceLabel => AppResources.CompanyDetail_GroupPayrollCompliance;
    public string GroupOperationsLabel => AppResources.CompanyDetail_GroupOperations;
    public string HomeLabel => AppResources.CompanyDetail_Home;
    public string EmployeeLabel => AppResources.CompanyDetail_Employee;
    public string VendorsLabel => AppResources.CompanyDetail_VendorsContractors;
    public string ReportCenterLabel => AppResources.CompanyDetail_ReportCenter;
    public string IncomeTrackerLabel => AppResources.CompanyDetail_IncomeTracker;
    public string ExpenseTrackerLabel => AppResources.CompanyDetail_ExpenseTracker;
    public string BillsLabel => AppResources.CompanyDetail_Bills;
    public string NetIncomeDashboardLabel => AppResources.CompanyDetail_NetIncomeDashboard;
    public string AccountsReceivableLabel => AppResources.CompanyDetail_AccountsReceivable;
    public string EFileSetupLabel => AppResources.CompanyDetail_EFileSetup;
    public string PayrollCalendarLabel => AppResources.CompanyDetail_PayrollCalendar;
    public string PayrollLiabilitiesLabel => AppResources.CompanyDetail_PayrollLiabilities;
    public string AlertsLabel => AppResources.CompanyDetail_Alerts;
    public string ComplianceReportLabel => AppResources.CompanyDetail_ComplianceReport;
    public string YearEndFormsLabel => AppResources.CompanyDetail_YearEndForms;
    public string PortalManagementLabel => AppResources.CompanyDetail_PortalManagement;
    public string UserManagementLabel => AppResources.CompanyDetail_UserManagement;
    public string AskAiLabel => AppResources.CompanyDetail_AskAI;

    public ICommand ExitCompanyCommand { get; }
    public ICommand ToggleCompanyMenuCommand { get; }
    public ICommand ShowHomeCommand { get; }
    public ICommand ShowEmployeeCommand { get; }
    public ICommand ShowVendorsCommand { get; }
    public ICommand ShowReportCommand { get; }
    public ICommand ShowIncomeTrackerCommand { get; }
    public ICommand ShowExpenseTrackerCommand { get; }
    public ICommand ShowBillsCommand { get; }
    public ICommand ShowNetIncomeDashboardCommand { get; }
    public ICommand ShowArDashboardCommand { get; }
    public ICommand ShowEFileSetupCommand { get; }
    public ICommand ShowPayrollCalendarCommand { get; }
    public ICommand ShowPayrollLiabilitiesCommand { get; }
    public ICommand ShowAlertsCommand { get; }
    public ICommand ShowComplianceReportCommand { get; }
    public ICommand ShowYearEndFormsCommand { get; }
    public ICommand ShowPortalManagementCommand { get; }
    public ICommand ShowUserManagementCommand { get; }
    public ICommand OpenAskAiAssistantCommand { get; }

    /// <summary>
    /// The page reports the menu width it settled on after an animation or a layout pass; the
    /// flags follow it without starting another animation.
    /// </summary>
    public void SyncCompanyMenuVisualState(double width)
    {
        // Widths up to half a pixel count as collapsed, so a width of 0.3 left by layout rounding
        // still reads as closed.
        var collapsed = width <= 0.5;
        if (_isCompanyMenuCollapsed == collapsed)
            return;

        _isCompanyMenuCollapsed = collapsed;
        OnPropertyChanged(nameof(IsCompanyMenuCollapsed));
        OnPropertyChanged(nameof(IsCompanyMenuExpanded));
    }

    /// <summary>Redraws the subscription line under the company name from the saved state.</summary>
    public async Task RefreshSubscriptionStatusIndicatorAsync()
    {
        try
        {
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            var subscription = state.Subscription;
            // The first matching case wins. An incomplete onboarding hides every other state, and
            // denied payroll access shows before trial or sync details.
            if (!state.Completed)
                SubscriptionStatusDetail = AppResources.CompanyDetail_SubscriptionOnboardingIncomplete;
            else if (string.IsNullOrWhiteSpace(subscription.Status) && subscription.TrialEndsAtUtc == default)
                SubscriptionStatusDetail = AppResources.CompanyDetail_SubscriptionSetup;
            else if (!SubscriptionAccessEvaluator.CanAccessPayroll(subscription))
                SubscriptionStatusDetail = AppResources.CompanyDetail_SubscriptionActionNeededDetail;
            else if (SubscriptionPayloadMapper.IsTrialPhase(subscription))
                SubscriptionStatusDetail = string.Format(AppResources.CompanyDetail_SubscriptionTrialDetailFormat,
                    subscription.TrialEndsAtUtc.ToLocalTime().ToString("d"));
            else if (SubscriptionSyncPolicy.IsSyncStale(subscription.LastSyncUtc, DateTime.UtcNow))
                SubscriptionStatusDetail = string.Format(AppResources.CompanyDetail_SubscriptionOfflineDetailFormat,
                    subscription.LastSyncUtc?.ToLocalTime().ToString("g") ?? "—");
            else
                SubscriptionStatusDetail = string.Format(AppResources.CompanyDetail_SubscriptionActiveDetailFormat,
                    SubscriptionPayloadMapper.GetDisplayPlanLabel(subscription));
        }
        catch
        {
            // Any failure while loading or evaluating the state shows the unavailable text instead
            // of propagating.
            SubscriptionStatusDetail = AppResources.CompanyDetail_SubscriptionUnavailable;
        }
    }

    public void ShowHome() => ShowModule("Home");

    /// <summary>The roster; coming back to it from a card reloads it.</summary>
    public void ShowEmployeeList()
    {
        // Checked before ShowModule, which would create the entry. Only a list that was already
        // cached is reloaded; a list built by this call is not reloaded here.
        var existed = _modules.ContainsKey("Employee");
        ShowModule("Employee");
        if (existed && CurrentCompanyModuleViewModel is EmployeeScreens.EmployeeListViewModel list)
            _ = list.LoadAsync();
    }

    /// <summary>The employee card: a new employee for no id, else that employee. Each open is a fresh card.</summary>
    public void ShowAddEmployee(Guid? employeeId)
    {
        if (SelectedCompany is null)
            return;

        // The card keeps the Employee menu item selected. It is not stored in _modules, so
        // ShowEmployeeList afterwards returns the cached roster.
        SelectedModuleKey = "Employee";
        CurrentCompanyModuleViewModel = new Employees.EmployeeCardViewModel(_companyId, employeeId,
            Get<IEmployeeService>(), Get<Services.DirectDeposit.IPrenoteService>(), Get<Services.Portal.IPortalManagementService>(),
            _companyService, Get<IYtdCalculator>(), Get<Services.Payroll.IWorkersCompService>(), UiServiceLocator.FilePicker, this);
    }

    public void ShowPayrollSchedule() => ShowModule("PayrollSchedule");

    public void ShowPayrollCalendar() => ShowModule("PayrollCalendar");

    public void ShowPayrollLiabilities() => ShowModule("PayrollLiabilities");

    public void ShowRunPayroll() => ShowRunPayrollModule();

    public void ShowRunPayroll(DateTime payPeriodStart, DateTime payPeriodEnd, DateTime payDate) =>
        ShowRunPayrollModule((DateTime?)payPeriodStart, (DateTime?)payPeriodEnd, (DateTime?)payDate);

    public void ShowRunPayroll(IReadOnlyCollection<Guid> employeeIds) => ShowRunPayrollModule(employeeIds);

    public void ShowRunPayroll(Employee employee) => ShowRunPayrollModule(employee);

    /// <summary>Each payroll run starts fresh, seeded with what its caller chose.</summary>
    private void ShowRunPayrollModule(params object[] seed)
    {
        if (SelectedCompany is null)
            return;

        SelectedModuleKey = "RunPayroll";
        // The company id, this shell and a new readiness service come first, followed by the
        // caller's seed values. ActivatorUtilities matches the supplied values to constructor
        // parameters by type, and the container fills the rest.
        CurrentCompanyModuleViewModel = Create<Payroll.RunPayrollViewModel>(
            new object[] { _companyId, this, new Services.Payroll.PayrollReadinessService() }.Concat(seed).ToArray());
    }

    public void ShowPaycheckHistory(Guid employeeId) => _ = ShowPaycheckHistoryAsync(employeeId);

    private async Task ShowPaycheckHistoryAsync(Guid employeeId)
    {
        // A missing employee leaves the history titled with an empty name.
        var employee = await Get<IEmployeeService>().GetByIdAsync(_companyId, employeeId).ConfigureAwait(true);
        SelectedModuleKey = "Employee";
        CurrentCompanyModuleViewModel = Create<Payroll.PaycheckHistoryViewModel>(
            _companyId, employeeId, employee?.FullName ?? string.Empty, this);
    }

    /// <summary>Opens the payroll setup guide, which comes back to this workspace.</summary>
    public void OpenSetupGuide() =>
        _navigation.NavigateTo<EFilePayrollGuideViewModel>(EFilePayrollGuideContext.ForCompanyWorkspace(_companyId));

    public void OpenCompanyCard() =>
        _navigation.NavigateTo<CompanyProfiles.CompanyCardViewModel>(_companyId);

    private async Task InitializeAsync(string startModuleKey)
    {
        // If the company is not found, SelectedCompany stays null and every later ShowModule call
        // does nothing.
        SelectedCompany = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
        // An opened company gets its daily or weekly automatic backup once that schedule is due.
        if (SelectedCompany is not null)
            _ = _services.GetService<Services.Backup.IAutoBackupScheduler>()?.RunScheduledIfDueAsync(_companyId, SelectedCompany.Name, string.Empty);
        // The subscription line is filled before the start module is shown.
        await RefreshSubscriptionStatusIndicatorAsync().ConfigureAwait(true);
        ShowModule(startModuleKey);
    }

    private ICommand ModuleCommand(string key) => new RelayCommand(() => ShowModule(key));

    /// <summary>Accounting modules open only while the plan allows accounting.</summary>
    private ICommand AccountingModuleCommand(string key) => new AsyncRelayCommand(async () =>
    {
        // The gate is asked on every click, so a plan change takes effect on the next open without
        // rebuilding the commands.
        if (!await App.FeatureGate.CanAccessAccountingAsync().ConfigureAwait(true))
        {
            await ShowAccessRestrictedAsync().ConfigureAwait(true);
            return;
        }

        ShowModule(key);
    });

    private async Task OpenAskAiAssistantAsync()
    {
        if (!await App.FeatureGate.CanAccessAiAsync().ConfigureAwait(true))
        {
            await ShowAccessRestrictedAsync().ConfigureAwait(true);
            return;
        }

        ShowModule("AskAI");
    }

    private async Task ShowAccessRestrictedAsync()
    {
        var message = await App.FeatureGate.BuildUpgradeMessageAsync().ConfigureAwait(true);
        // A null upgrade message is shown as an empty alert body.
        await UiServiceLocator.Dialog.ShowAlertAsync(AppResources.CompanyDetail_AccessRestrictedTitle, message ?? string.Empty).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows the module of the menu key, building it on first use. Before the company has loaded,
    /// or for a key with no module, the current module stays.
    /// </summary>
    private void ShowModule(string key)
    {
        if (SelectedCompany is null)
            return;

        // A cached module comes back as the same instance, keeping whatever state it had when it
        // was left.
        if (!_modules.TryGetValue(key, out var module))
        {
            module = CreateModule(key, SelectedCompany);
            // A key with no module is not cached, so each later request tries CreateModule again.
            if (module is null)
                return;
            _modules[key] = module;
        }

        SelectedModuleKey = key;
        CurrentCompanyModuleViewModel = module;
    }

    /// <summary>
    /// Keys here must match the keys the menu commands pass; any other key yields null.
    /// </summary>
    private object? CreateModule(string key, Company company) => key switch
    {
        "Home" => new CompanyHomeViewModel(company, _services.GetRequiredService<IComplianceScoringService>(),
            OpenCompanyCard, OpenSetupGuide, () => ShowModule("Compliance")),
        "Employee" => Create<EmployeeScreens.EmployeeListViewModel>(_companyId, this),
        "PayrollSchedule" => Create<Payroll.PayrollScheduleViewModel>(_companyId, this),
        "PayrollCalendar" => Create<Payroll.PayrollCalendarViewModel>(_companyId, this),
        "PayrollLiabilities" => Create<Dashboard.PayrollLiabilityDashboardViewModel>(_companyId, company),
        "Vendors" => Create<Vendors.CompanyVendorsHomeViewModel>(_companyId, () => ShowModule("YearEnd")),
        "Income" => new Income.IncomeTrackerViewModel(company),
        "Expense" => new Expenses.ExpenseTrackerViewModel(company),
        "Bills" => new Bills.BillTrackerViewModel(company),
        "Finance" => new Finance.NetIncomeDashboardViewModel(company),
        "AR" => new AR.ARDashboardViewModel(company),
        "EFileSetup" => new EFile.CredentialManagerViewModel(_companyService, _services.GetRequiredService<ISettingsService>(),
            App.CredentialVaultService!, App.SsaProductionService!, App.NcDorProductionService!, App.EFileComplianceLogger!,
            _companyId, company.Name, company.FederalEIN ?? company.EIN),
        "Compliance" => Create<ComplianceReportViewModel>(_companyId),
        "PortalManagement" => Create<Portal.PortalManagementViewModel>(_companyId),
        "Report" => Create<Reports.ReportsHomeViewModel>(_companyId, company),
        "Alerts" => Create<Alerts.AlertCenterViewModel>(_companyId, company, (Action)OnAlertsChanged),
        "YearEnd" => Create<YearEnd.YearEndHomeViewModel>(_companyId, company),
        "Users" => Create<UserManagementViewModel>(_companyId, company),
        "AskAI" => new AI.AskAiChatViewModel(company.Name,
            new Services.AI.OpenAiChatAssistantService(Get<ISettingsService>()), ShowHome, ShowHome),
        _ => null
    };

    /// <summary>A dismissed alert can change the compliance picture the home page shows.</summary>
    private void OnAlertsChanged() => _modules.Remove("Home");

    /// <summary>
    /// Supplied arguments are matched to constructor parameters by type, and the rest are resolved
    /// from the container.
    /// </summary>
    private T Create<T>(params object[] arguments) => ActivatorUtilities.CreateInstance<T>(_services, arguments);

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    private void ExitCompany()
    {
        // Leaving navigates away; the cached modules stay with this view model instance.
        _navigation.NavigateTo<CompanyListViewModel>();
    }
}
