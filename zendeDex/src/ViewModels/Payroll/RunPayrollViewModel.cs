/*
 * Backs the screen that builds and posts one payroll run for a company. It holds the pay period
 * and pay date, the per-employee rows in Employees, the batch totals, deferred-tax balances,
 * readiness and approval state, and the commands the view binds to. The constructor stores the
 * injected services, builds the bound collections and commands, subscribes to record-lock changes
 * and then starts initialization without awaiting it, so all data arrives after construction.
 * Property setters raise change notifications for every value derived from them and call
 * CommandManager.InvalidateRequerySuggested, which makes the commands re-read their can-execute
 * predicates, most of which test IsEditEnabled.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Security;
using zendeDex.Services.Subscription;
using zendeDex.Services.Copilot;
using Microsoft.Maui.Storage;
using zendeDex.Models.Sync;
using zendeDex.Services.Backup;
using zendeDex.Services.Benefits;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Payroll.SalonManagement;
using zendeDex.Services.TimeTracking;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>Tax columns shown when the company has not chosen its own.</summary>
    private static readonly string[] DefaultEnabledTaxFieldKeys =
    [
        "federal_withholding", "state_withholding", "local_withholding", "social_security", "medicare",
        "other_deductions", "benefit_pre_tax", "benefit_post_tax", "benefit_employer", "garnishment"
    ];

    /// <summary>Pay columns shown when the company has not chosen its own.</summary>
    private static readonly string[] DefaultEnabledPayrollFieldKeys =
    [
        "overtime", "pto", "sick", "holiday", "piece_work", "bonus", "commission", "tip_cash", "tip_check"
    ];

    /// <summary>Row inputs whose edit recalculates the row's pay and taxes.</summary>
    private static readonly HashSet<string> AutoRecalcInputFields = new(StringComparer.Ordinal)
    {
        nameof(PayrollRunEmployeeRow.RegularHours),
        nameof(PayrollRunEmployeeRow.OvertimeHours),
        nameof(PayrollRunEmployeeRow.PtoHours),
        nameof(PayrollRunEmployeeRow.SickHours),
        nameof(PayrollRunEmployeeRow.HolidayHours),
        nameof(PayrollRunEmployeeRow.Bonus),
        nameof(PayrollRunEmployeeRow.Commission),
        nameof(PayrollRunEmployeeRow.PieceWork),
        nameof(PayrollRunEmployeeRow.TipCash),
        nameof(PayrollRunEmployeeRow.TipCheck),
        nameof(PayrollRunEmployeeRow.AdditionalDeductions),
        nameof(PayrollRunEmployeeRow.IsDirectDeposit)
    };

    /// <summary>
    /// Fixed at construction, so one instance never switches to another company.
    /// </summary>
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly ICompanyService _companyService;
    private readonly IPaycheckService _paycheckService;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly IPayrollCalculator _calculator;
    private readonly ITimesheetService _timesheetService;
    private readonly ISalonManagementPayrollImportService _salonImportService;
    private readonly IBenefitCalculationService _benefitCalculationService;
    private readonly IGarnishmentCalculationService _garnishmentCalculationService;
    private readonly IWorkersCompService _workersCompService;
    private readonly IPayrollReadinessService _payrollReadinessService;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly IReportService _reportService;
    private readonly INachaFileGenerator _nachaFileGenerator;
    private readonly IPdfExportService _pdfExportService;
    private readonly IYtdCalculator _ytdCalculator;
    private readonly IYtdAdjustmentService _ytdAdjustmentService;
    private readonly IPayrollCorrectionService _payrollCorrectionService;
    private readonly IPayrollReversalService _payrollReversalService;
    private readonly IRetroPayService _retroPayService;
    private readonly IAutoBackupScheduler _autoBackupScheduler;
    /// <summary>
    /// Unlike every other service this one may be null, because the constructor accepts null for
    /// it. Code that uses it has to allow for a missing settings service.
    /// </summary>
    private readonly ISettingsService? _settingsService;
    /// <summary>
    /// OpenSetupGuideCommand calls OpenSetupGuide on this navigation object directly, with no
    /// can-execute check.
    /// </summary>
    private readonly ICompanyShellNavigation _shell;

    // Single-employee and selected-employees runs, and dates handed in by the calendar.
    private readonly Employee? _seedEmployee;
    /// <summary>
    /// Copy of the constructor's id list, or null when no list was given. More than one id makes
    /// IsMultiEmployeeMode true.
    /// </summary>
    private readonly HashSet<Guid>? _includedEmployeeIds;
    /// <summary>
    /// These hint dates come from the caller and are trimmed to their date part in the constructor.
    /// Each is null when not supplied.
    /// </summary>
    private readonly DateTime? _preferredPayPeriodStart;
    private readonly DateTime? _preferredPayPeriodEnd;
    private readonly DateTime? _preferredPayDate;

    /// <summary>
    /// A semaphore with one slot, so only one caller at a time can hold it.
    /// </summary>
    private readonly SemaphoreSlim _employeesLoadLock = new(1, 1);
    /// <summary>
    /// Values are nullable, so an employee with no prior paycheck can still have an entry in the
    /// map.
    /// </summary>
    private readonly Dictionary<Guid, Paycheck?> _latestPriorPaycheckByEmployee = new();

    /// <summary>
    /// The constructor sets these three dates to today by writing the fields directly, so the
    /// setters' auto-fill, reload and override logic does not run.
    /// </summary>
    private DateTime _payPeriodStart;
    private DateTime _payPeriodEnd;
    private DateTime _payDate;
    private PayrollRunEmployeeRow? _selectedRow;
    /// <summary>
    /// Null means no saved batch. AdvancedWorkflowStatusLine shows that state as "Draft (not
    /// saved)", and the approval, lock and finalized flags all read false.
    /// </summary>
    private PayrollBatch? _currentBatch;
    /// <summary>
    /// Run totals. Each change refreshes SimplePayrollSummaryLine.
    /// </summary>
    private decimal _batchGross;
    private decimal _batchNet;
    private decimal _batchTaxes;
    /// <summary>
    /// Starting balances. The Projected* properties adjust them by the current rows' accruals and
    /// catch-ups.
    /// </summary>
    private decimal _deferredFederalOutstanding;
    private decimal _deferredStateOutstanding;
    private decimal _deferredSocialSecurityOutstanding;
    private decimal _deferredMedicareOutstanding;
    private decimal _outstandingFederalCarryforwardTotal;
    /// <summary>
    /// The default layout matches the first entry added to CheckLayouts.
    /// </summary>
    private string _checkLayout = "StandardThreeCheckClassic";
    /// <summary>
    /// Default first check number. The StartingCheckNumber setter keeps later values between 1 and
    /// 9,999,999.
    /// </summary>
    private int _startingCheckNumber = 1001;
    private string _statusMessage = string.Empty;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;
    private RecordLock? _activeLock;
    private string _preflightSummary = string.Empty;
    private string _approvalStatusSummary = string.Empty;
    private string _copilotPrompt = string.Empty;
    private string _copilotSummary = string.Empty;
    private string _copilotRecommendationSummary = string.Empty;
    private PayrollCopilotPlaybookOption? _selectedCopilotPlaybook;
    private string _finalizationReadinessStatus = string.Empty;
    private string _finalizationReadinessScoreDisplay = string.Empty;
    private string _finalizationReadinessSummary = string.Empty;
    private string _finalizationReadinessLastEvaluatedDisplay = string.Empty;
    private string _quarterlyChangeSummary = string.Empty;
    private string _quarterlyChangeWindowTitle = string.Empty;
    /// <summary>
    /// The quarterly-change chart opens on gross pay for the selected employee.
    /// </summary>
    private QuarterlyChangeMetric _selectedQuarterlyChangeMetric = QuarterlyChangeMetric.Gross;
    private QuarterlyChangeScope _quarterlyChangeScope = QuarterlyChangeScope.SelectedEmployee;
    private bool _isCardEntryMode;
    /// <summary>
    /// Simple mode is the default layout, and its wizard starts at the Period step.
    /// </summary>
    private bool _isSimpleMode = true;
    private RunPayrollSimpleWizardStep _simpleWizardStep = RunPayrollSimpleWizardStep.Period;
    private bool _hasSavedDraftForPeriod;
    /// <summary>
    /// True while payroll is being posted. RunPayrollCommand and row editing are off while it is
    /// set.
    /// </summary>
    private bool _isPayrollProcessing;
    private bool _isLoadingEmployees;
    private bool _hasEmployeesLoadFailed;
    private bool _employeesInitialLoadComplete;
    private string _lastCompliancePackPath = string.Empty;

    // Company settings read when employees load.
    private CompanyPaySchedule _companyPaySchedule;
    /// <summary>
    /// Decides the scheduled-payroll badge text and whether NextScheduledRunDisplay computes a date
    /// at all.
    /// </summary>
    private bool _isPayrollScheduled;
    private DateTime _firstPayrollDate = DateTime.Today;
    private DateTime? _lastPayrollRunDate;
    private decimal _companySutaRateNormalized;
    /// <summary>
    /// These defaults stay in place unless company settings replace them: a carryforward spread of
    /// 4 pays, a 20 percent anomaly threshold (shown in PayrollDeltaAnomalyLegend) and approval
    /// required before finalizing.
    /// </summary>
    private int _federalCarryforwardSpreadPays = 4;
    private decimal _payrollDeltaAnomalyThresholdPercent = 20m;
    private bool _requirePayrollApprovalBeforeFinalize = true;
    /// <summary>
    /// Both sets start from the default key lists. Their comparer ignores case, so "Overtime" and
    /// "overtime" count as the same key.
    /// </summary>
    private HashSet<string> _enabledTaxFieldKeys = new(DefaultEnabledTaxFieldKeys, StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _enabledPayrollFieldKeys = new(DefaultEnabledPayrollFieldKeys, StringComparer.OrdinalIgnoreCase);

    // Re-entrancy guards for dates, row edits and drafts.
    private bool _isAutoFillingPayrollDates;
    /// <summary>
    /// The PayPeriodEnd and PayDate setters check these two guards. While either is true, a change
    /// to those dates does not start a pay-period reload.
    /// </summary>
    private bool _isApplyingPayPeriodDates;
    private bool _suppressRowAutoRecalc;
    private bool _suppressDraftAutoSave;
    private bool _suppressDraftPrompt;
    private bool _payrollDraftRestored;
    /// <summary>
    /// Period and pay date for which the draft prompt was last answered. The tuple is nullable, so
    /// "never answered" is represented as null.
    /// </summary>
    private (DateTime Start, DateTime End, DateTime PayDate)? _draftPromptAnsweredForPeriod;
    private CancellationTokenSource? _draftAutoSaveDebounce;
    private int _draftAutoSaveGeneration;
    private CancellationTokenSource? _simplePreflightRefreshDebounce;

    // Duplicate-period checks and the company passcode bypass.
    private int _duplicateOverlapCoreCount;
    /// <summary>
    /// When true, HasHardSimplePeriodStepBlockers is true even if the only period-step blockers are
    /// duplicate-period alerts.
    /// </summary>
    private bool _duplicatePeriodBlocksWizard;
    /// <summary>
    /// Empty means no banner. HasDuplicatePeriodBanner tests it with IsNullOrWhiteSpace, so a
    /// whitespace-only message also hides the banner.
    /// </summary>
    private string _duplicatePeriodBannerMessage = string.Empty;
    private bool _duplicateOverlapPasscodeOverrideActive;
    private DateTime _duplicateOverridePeriodStart;
    private DateTime _duplicateOverridePeriodEnd;
    private DateTime _duplicateOverridePayDate;

    /// <summary>
    /// Every dependency is required except settingsService. The trailing optional arguments set the
    /// run's scope (one seed employee, a chosen set of ids, or the whole company) and its suggested
    /// dates.
    /// </summary>
    public RunPayrollViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        ICompanyService companyService,
        IPaycheckService paycheckService,
        IPayrollBatchService payrollBatchService,
        IPayrollCalculator calculator,
        ITimesheetService timesheetService,
        ISalonManagementPayrollImportService salonImportService,
        IBenefitCalculationService benefitCalculationService,
        IGarnishmentCalculationService garnishmentCalculationService,
        IWorkersCompService workersCompService,
        IPayrollReadinessService payrollReadinessService,
        IPayrollLiabilityService payrollLiabilityService,
        ITaxPaymentService taxPaymentService,
        IReportService reportService,
        INachaFileGenerator nachaFileGenerator,
        IPdfExportService pdfExportService,
        IYtdCalculator ytdCalculator,
        IYtdAdjustmentService ytdAdjustmentService,
        IPayrollCorrectionService payrollCorrectionService,
        IPayrollReversalService payrollReversalService,
        IRetroPayService retroPayService,
        IAutoBackupScheduler autoBackupScheduler,
        ISettingsService? settingsService,
        ICompanyShellNavigation shell,
        Employee? seedEmployee = null,
        IReadOnlyCollection<Guid>? includedEmployeeIds = null,
        DateTime? payPeriodStart = null,
        DateTime? payPeriodEnd = null,
        DateTime? payDate = null)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _companyService = companyService;
        _paycheckService = paycheckService;
        _payrollBatchService = payrollBatchService;
        _calculator = calculator;
        _timesheetService = timesheetService;
        _salonImportService = salonImportService;
        _benefitCalculationService = benefitCalculationService;
        _garnishmentCalculationService = garnishmentCalculationService;
        _workersCompService = workersCompService;
        _payrollReadinessService = payrollReadinessService;
        _payrollLiabilityService = payrollLiabilityService;
        _taxPaymentService = taxPaymentService;
        _reportService = reportService;
        _nachaFileGenerator = nachaFileGenerator;
        _pdfExportService = pdfExportService;
        _ytdCalculator = ytdCalculator;
        _ytdAdjustmentService = ytdAdjustmentService;
        _payrollCorrectionService = payrollCorrectionService;
        _payrollReversalService = payrollReversalService;
        _retroPayService = retroPayService;
        _autoBackupScheduler = autoBackupScheduler;
        _settingsService = settingsService;
        _shell = shell;
        _seedEmployee = seedEmployee;
        // Copied into a new set, so later changes to the caller's collection do not reach this run
        // and duplicate ids collapse. For example, [a, a] gives one id, which does not count as
        // multi-employee mode.
        _includedEmployeeIds = includedEmployeeIds is null ? null : new HashSet<Guid>(includedEmployeeIds);
        // .Date drops the time of day, so a hint of 3:30 PM on a given day is stored as midnight
        // of that day.
        _preferredPayPeriodStart = payPeriodStart?.Date;
        _preferredPayPeriodEnd = payPeriodEnd?.Date;
        _preferredPayDate = payDate?.Date;
        // The fields are written rather than the properties, so no auto-fill, reload or override
        // check runs while the object is still being built.
        _payPeriodStart = DateTime.Today;
        _payPeriodEnd = DateTime.Today;
        _payDate = DateTime.Today;

        Employees = new ObservableCollection<PayrollRunEmployeeRow>();
        // The handler is subscribed before any rows arrive. Every add, remove or reset then
        // refreshes counts, paging text and the selection check.
        Employees.CollectionChanged += OnPayrollEmployeesCollectionChanged;
        CheckLayouts = new ObservableCollection<string> { "StandardThreeCheckClassic", "StandardThreeCheckPreprint" };
        PreflightIssues = new ObservableCollection<PayrollPreflightIssue>();
        FinalizationReadinessBlockers = new ObservableCollection<string>();
        FinalizationReadinessRecommendations = new ObservableCollection<string>();
        CopilotInsights = new ObservableCollection<PayrollCopilotInsight>();
        CopilotScenarios = new ObservableCollection<PayrollCopilotScenarioRow>();
        // A fixed list of playbook choices. ApplyCopilotPlaybookCommand is enabled only while one
        // of them is selected.
        CopilotPlaybooks = new ObservableCollection<PayrollCopilotPlaybookOption>
        {
            new("Restaurant", "Fill hourly staff from recent history, include tips and overtime."),
            new("Retail", "Fill hourly staff from recent history, include overtime."),
            new("Office", "Fill salary staff from recent history."),
            new("Mixed Workforce", "Fill all employees from recent history, include tips.")
        };
        QuarterlyPayrollChangeBars = new ObservableCollection<QuarterlyPayrollChangeBar>();
        TopQuarterlyChanges = new ObservableCollection<PayrollTopChangeItem>();
        // One option per metric. SelectedQuarterlyChangeMetricOption finds the current metric by
        // looking up its value in this list.
        QuarterlyChangeMetricOptions = new ObservableCollection<QuarterlyChangeMetricOption>
        {
            new(QuarterlyChangeMetric.Gross, "Gross pay"),
            new(QuarterlyChangeMetric.Net, "Net pay"),
            new(QuarterlyChangeMetric.Hours, "Hours")
        };

        // Edits, imports and payroll posting follow the record lock and the subscription gate.
        ImportTimesheetsCommand = new AsyncRelayCommand(ImportTimesheetsAsync, _ => IsEditEnabled);
        // Gated on IsEditEnabled, so both read-only lock mode and a read-only subscription disable
        // it.
        ImportSalonManagementCommand = new AsyncRelayCommand(ImportSalonManagementAsync, _ => IsEditEnabled);
        RecalculateCommand = new AsyncRelayCommand(RecalculateBatchAsync, _ => IsEditEnabled);
        // Check printing, like marking reviewed, also needs at least one row.
        OpenCheckPrintingCommand = new AsyncRelayCommand(OpenCheckPrintingAsync, _ => IsEditEnabled && Employees.Count > 0);
        GenerateNachaFileCommand = new AsyncRelayCommand(GenerateNachaAsync, _ => IsEditEnabled);
        // Not gated on edit rights. The only condition is that the current batch carries a
        // non-blank NACHA file path.
        OpenNachaUploadCommand = new AsyncRelayCommand(OpenNachaUploadAsync, _ => !string.IsNullOrWhiteSpace(CurrentBatch?.NachaFilePath));
        OpenSupplementalPayrollCommand = new AsyncRelayCommand(OpenSupplementalPayrollAsync, _ => IsEditEnabled);
        OpenPayrollCorrectionsCommand = new AsyncRelayCommand(OpenPayrollCorrectionsAsync, _ => IsEditEnabled);
        MarkReviewedCommand = new AsyncRelayCommand(MarkReviewedAsync, _ => IsEditEnabled && Employees.Count > 0);
        // Approval requires the batch to be Reviewed or already Approved; see IsBatchReviewed.
        ApproveBatchCommand = new AsyncRelayCommand(ApproveBatchAsync, _ => IsEditEnabled && IsBatchReviewed);
        // Locking needs a saved batch whose period is not locked yet.
        LockPeriodCommand = new AsyncRelayCommand(LockPeriodAsync, _ => IsEditEnabled && CurrentBatch is not null && !IsPeriodLocked);
        // Also off while IsPayrollProcessing is true, so the command cannot be started again while
        // a post is running.
        RunPayrollCommand = new AsyncRelayCommand(FinalizePayrollAsync, _ => IsEditEnabled && !IsPayrollProcessing);
        SaveForLaterCommand = new AsyncRelayCommand(SaveForLaterAsync, _ => IsEditEnabled);
        RunCopilotCommand = new AsyncRelayCommand(RunCopilotAsync, _ => IsEditEnabled);
        QuickGeneratePayrollCommand = new AsyncRelayCommand(QuickGeneratePayrollAsync, _ => IsEditEnabled);
        ApplyCopilotPlaybookCommand = new RelayCommand(ApplyCopilotPlaybook, () => SelectedCopilotPlaybook is not null);
        // The recommendation, preflight, readiness and export commands have no can-execute check,
        // so they stay available in read-only mode.
        RefreshCopilotRecommendationCommand = new AsyncRelayCommand(RecommendCopilotPlaybookAsync);
        RunPreflightCommand = new AsyncRelayCommand(EvaluatePreflightAsync);
        // Uses the same handler as RunPreflightCommand, so two bindings lead to the same
        // evaluation.
        RunReadinessGateCommand = new AsyncRelayCommand(EvaluatePreflightAsync);
        // Enabled only while CanRequestDuplicatePayrollPasscodeBypass is true.
        RequestDuplicatePayrollPasscodeBypassCommand = new AsyncRelayCommand(RequestDuplicatePayrollPasscodeBypassAsync, _ => CanRequestDuplicatePayrollPasscodeBypass);
        ExportReadinessCertificateCommand = new AsyncRelayCommand(ExportCompliancePackAsync);
        OpenCompliancePackViewerCommand = new RelayCommand(OpenCompliancePackViewer);
        BackCommand = new AsyncRelayCommand(ReleaseAndBackAsync);
        OpenSetupGuideCommand = new RelayCommand(() => _shell.OpenSetupGuide());
        RequestLockCommand = new AsyncRelayCommand(RequestLockAsync);
        ShowListEntryModeCommand = new RelayCommand(() => IsCardEntryMode = false);
        ShowCardEntryModeCommand = new RelayCommand(() => IsCardEntryMode = true);
        PrevEmployeeCommand = new RelayCommand(MoveToPreviousEmployee, () => CanMoveToPreviousEmployee);
        NextEmployeeCommand = new RelayCommand(MoveToNextEmployee, () => CanMoveToNextEmployee);
        // Wraps the async opener in a plain RelayCommand. The command parameter is passed through,
        // and the task is started but not awaited.
        OpenQuarterlyChangeWindowCommand = new RelayCommand(p => _ = OpenQuarterlyChangeWindowAsync(p));
        JumpToEmployeeFromTopChangeCommand = new RelayCommand(JumpToEmployeeFromTopChange);
        // Disabled during a load. The IsLoadingEmployees setter invalidates command state, so the
        // command re-enables when loading ends.
        ReloadEmployeesCommand = new AsyncRelayCommand(ReloadEmployeesAsync, _ => !IsLoadingEmployees);
        InitializeInclusionCommands();
        InitializeSimpleWizardCommands();

        // Subscribes only when the app-wide lock service exists. Without it, this view model never
        // sees lock changes.
        if (App.LockService is not null)
            App.LockService.LockChanged += OnLockChanged;

        // Started without awaiting, so the constructor returns before employees and settings are
        // loaded. The view reads IsLoadingEmployees, HasEmployeesLoadFailed and
        // EmployeesLoadStatusLine to show load state.
        _ = InitializePayrollRunAsync();
    }

    /// <summary>
    /// The single row collection for this run. Its CollectionChanged handler keeps counts, paging
    /// text and the selection in step with it.
    /// </summary>
    public ObservableCollection<PayrollRunEmployeeRow> Employees { get; }

    public bool IsPayrollProcessing
    {
        get => _isPayrollProcessing;
        private set
        {
            if (SetProperty(ref _isPayrollProcessing, value))
            {
                // Both editability flags read the processing state. The requery that follows makes
                // RunPayrollCommand's predicate be read again.
                OnPropertyChanged(nameof(IsPayrollDraftEditable));
                OnPropertyChanged(nameof(IsSimplePayrollGridReadOnly));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsLoadingEmployees
    {
        get => _isLoadingEmployees;
        private set
        {
            // A change in loading state alters the status line and IsPayrollEmployeesReady, so the
            // whole employee summary is raised again.
            if (SetProperty(ref _isLoadingEmployees, value))
                NotifyPayrollEmployeeSummaryChanged();
        }
    }

    public bool HasEmployeesLoadFailed
    {
        get => _hasEmployeesLoadFailed;
        private set
        {
            // A load failure hides IsPayrollEmployeesReady and changes the status line, so the
            // summary is raised the same way.
            if (SetProperty(ref _hasEmployeesLoadFailed, value))
                NotifyPayrollEmployeeSummaryChanged();
        }
    }

    public string StateWithholdingRunNotice { get; private set; } = string.Empty;

    public int PayrollEmployeeCount => Employees.Count;

    /// <summary>True once the rows of this run are loaded and at least one employee is on it.</summary>
    public bool IsPayrollEmployeesReady => !IsLoadingEmployees && !HasEmployeesLoadFailed && Employees.Count > 0;

    /// <summary>
    /// Loading is checked before failure, so if both flags were true the text would read "Loading
    /// employees...".
    /// </summary>
    public string EmployeesLoadStatusLine =>
        IsLoadingEmployees ? "Loading employees..."
        : HasEmployeesLoadFailed ? "Employees could not be loaded."
        : $"Employees loaded for run: {Employees.Count}";

    /// <summary>
    /// RetroTriggered counts as finalized as well, so a batch in that state also makes the draft
    /// non-editable.
    /// </summary>
    public bool IsPayrollFinalized => CurrentBatch?.Status is PayrollBatchStatus.Finalized or PayrollBatchStatus.RetroTriggered;

    /// <summary>Rows take input while the run is editable, not finalized and not posting.</summary>
    public bool IsPayrollDraftEditable => IsEditEnabled && !IsPayrollFinalized && !IsPayrollProcessing;

    // The advanced sidebar's panels.
    public bool ShowAdvancedWorkflowPanel => IsAdvancedMode && Employees.Count > 0;

    /// <summary>
    /// The advanced sidebar panels show only in advanced mode, and each also needs its own data:
    /// preflight issues, a batch, edit rights with rows, an editable draft, or a finalized batch.
    /// </summary>
    public bool ShowAdvancedComplianceExpander => IsAdvancedMode && PreflightIssues.Count > 0;

    public bool ShowAdvancedApprovalSection => IsAdvancedMode && CurrentBatch is not null;

    public bool ShowAdvancedCopilotExpander => IsAdvancedMode && IsEditEnabled && Employees.Count > 0;

    public bool ShowAdvancedDraftToolsExpander => IsAdvancedMode && IsPayrollDraftEditable;

    public bool ShowAdvancedPostPayrollExpander => IsAdvancedMode && IsPayrollFinalized;

    /// <summary>Where the run stands: draft, reviewed, approved, locked or finalized.</summary>
    public string AdvancedWorkflowStatusLine =>
        CurrentBatch is null ? $"Draft (not saved) | {PreflightSummary}"
        : IsPayrollFinalized ? $"Finalized {CurrentBatch.PayDate:d}"
        : $"{CurrentBatch.ApprovalStatus}{(IsPeriodLocked ? ", period locked" : string.Empty)} | {PreflightSummary}";

    /// <summary>
    /// Raises every advanced-layout flag and every finalization-derived value again. It is called
    /// when the batch, the lock mode or the employee list changes, because each of these feeds
    /// those getters.
    /// </summary>
    private void NotifyAdvancedLayoutChanged()
    {
        OnPropertyChanged(nameof(ShowAdvancedWorkflowPanel));
        OnPropertyChanged(nameof(ShowAdvancedComplianceExpander));
        OnPropertyChanged(nameof(ShowAdvancedApprovalSection));
        OnPropertyChanged(nameof(ShowAdvancedCopilotExpander));
        OnPropertyChanged(nameof(ShowAdvancedDraftToolsExpander));
        OnPropertyChanged(nameof(ShowAdvancedPostPayrollExpander));
        OnPropertyChanged(nameof(AdvancedWorkflowStatusLine));
        OnPropertyChanged(nameof(IsPayrollFinalized));
        OnPropertyChanged(nameof(IsPayrollDraftEditable));
        OnPropertyChanged(nameof(IsSimplePayrollGridReadOnly));
        OnPropertyChanged(nameof(IsSimplePayrollFinalized));
    }

    public bool HasSavedDraftForPeriod
    {
        get => _hasSavedDraftForPeriod;
        private set => SetProperty(ref _hasSavedDraftForPeriod, value);
    }

    /// <summary>
    /// Three conditions joined by &amp;&amp;: status is not Inactive or Terminated; status is
    /// Active or OnLeave; and either the status is OnLeave or IsActive is set. So an OnLeave
    /// employee is always included, an Active one only when IsActive is true, and every other
    /// status is left out.
    /// </summary>
    public static bool IncludesEmployeeOnCompanyPayroll(Employee x) =>
        x.Status is not (EmployeeStatus.Inactive or EmployeeStatus.Terminated)
                     && x.Status is EmployeeStatus.Active or EmployeeStatus.OnLeave
                                    && (x.Status == EmployeeStatus.OnLeave || x.IsActive);

    public ObservableCollection<string> CheckLayouts { get; }
    public ObservableCollection<PayrollPreflightIssue> PreflightIssues { get; }
    public ObservableCollection<SimplePreflightAlertItem> SimplePeriodStepBlockers { get; } = new();
    public ObservableCollection<SimplePreflightAlertItem> SimpleReviewStepBlockers { get; } = new();
    public ObservableCollection<SimplePreflightAlertItem> SimpleFooterWarnings { get; } = new();
    public bool HasSimplePeriodStepBlockers => SimplePeriodStepBlockers.Count > 0;

    /// <summary>
    /// Duplicate-period alerts alone do not count as hard blockers unless
    /// _duplicatePeriodBlocksWizard is set. Any other period-step blocker always counts.
    /// </summary>
    public bool HasHardSimplePeriodStepBlockers =>
        _duplicatePeriodBlocksWizard ||
        SimplePeriodStepBlockers.Any(x => !IsDuplicatePeriodAlertMessage(x.Message));

    public bool HasDuplicatePeriodBanner => !string.IsNullOrWhiteSpace(_duplicatePeriodBannerMessage);

    public string DuplicatePeriodBannerMessage => _duplicatePeriodBannerMessage;
    public bool HasSimpleReviewStepBlockers => SimpleReviewStepBlockers.Count > 0;
    public bool HasSimpleFooterWarnings => SimpleFooterWarnings.Count > 0;

    /// <summary>
    /// Footer warnings show only in simple mode on the Period or Review step. Advanced mode shows
    /// the same list through ShowAdvancedPeriodWarnings.
    /// </summary>
    public bool ShowSimpleFooterWarnings =>
        IsSimpleMode && (IsSimplePeriodStep || IsSimpleReviewStep) && HasSimpleFooterWarnings;

    public bool ShowAdvancedPeriodWarnings =>
        IsAdvancedMode && HasSimpleFooterWarnings;
    public ObservableCollection<string> FinalizationReadinessBlockers { get; }
    public ObservableCollection<string> FinalizationReadinessRecommendations { get; }
    public ObservableCollection<PayrollCopilotInsight> CopilotInsights { get; }
    public ObservableCollection<PayrollCopilotScenarioRow> CopilotScenarios { get; }
    public ObservableCollection<PayrollCopilotPlaybookOption> CopilotPlaybooks { get; }
    public ObservableCollection<QuarterlyPayrollChangeBar> QuarterlyPayrollChangeBars { get; }
    public ObservableCollection<PayrollTopChangeItem> TopQuarterlyChanges { get; }
    public ObservableCollection<QuarterlyChangeMetricOption> QuarterlyChangeMetricOptions { get; }
    /// <summary>
    /// Single-employee mode takes priority over multi-employee mode in the title and subtitle
    /// checks.
    /// </summary>
    public bool IsSingleEmployeeMode => _seedEmployee is not null;
    /// <summary>
    /// Needs more than one id. A single included id with no seed employee falls back to the
    /// company-payroll title and subtitle.
    /// </summary>
    public bool IsMultiEmployeeMode => _includedEmployeeIds is { Count: > 1 };

    public string PayrollModeTitle =>
        IsSingleEmployeeMode ? "Single Employee Payroll" :
        IsMultiEmployeeMode ? "Selected Employees Payroll" : "Company Payroll";

    public string PayrollModeSubtitle =>
        IsSingleEmployeeMode
            ? $"Focused on: {_seedEmployee?.FullName}"
            : IsMultiEmployeeMode
                ? $"Processing {_includedEmployeeIds?.Count ?? 0} selected employees."
                : "Processing active and on-leave employees only (inactive/terminated are excluded).";

    /// <summary>
    /// Any schedule not listed here, including an unset one, gets the default hint.
    /// </summary>
    public string PayrollDateAutoFillHint =>
        _companyPaySchedule switch
        {
            CompanyPaySchedule.Weekly => AppResources.RunPayroll_AutoFillHintWeekly,
            CompanyPaySchedule.Biweekly => AppResources.RunPayroll_AutoFillHintBiweekly,
            CompanyPaySchedule.SemiMonthly => AppResources.RunPayroll_AutoFillHintSemiMonthly,
            CompanyPaySchedule.Monthly => AppResources.RunPayroll_AutoFillHintMonthly,
            _ => AppResources.RunPayroll_AutoFillHintDefault,
        };

    /// <summary>
    /// When no last run date is stored, the no-prior-run text is shown.
    /// </summary>
    public string LastPayrollRunDisplay =>
        _lastPayrollRunDate.HasValue
            ? $"Your last payroll was on: {_lastPayrollRunDate.Value:d}"
            : "Your last payroll was on: No prior payroll run yet";

    public string PayrollScheduleBadgeText =>
        _isPayrollScheduled ? "Scheduled Payroll: ON" : "Scheduled Payroll: OFF";

    public bool IsPayrollScheduled => _isPayrollScheduled;

    /// <summary>
    /// The next date is computed from the schedule and the first payroll date relative to today,
    /// each time this property is read.
    /// </summary>
    public string NextScheduledRunDisplay =>
        _isPayrollScheduled
            ? $"Next scheduled run: {CalculateNextRunDate(_companyPaySchedule, _firstPayrollDate, DateTime.Today):d}"
            : "Next scheduled run: Not scheduled";

    public DateTime PayPeriodStart
    {
        get => _payPeriodStart;
        set
        {
            // Stored as a date only. A new value on the same day with a different time counts as
            // no change, so auto-fill and the reload are skipped.
            if (SetProperty(ref _payPeriodStart, value.Date))
            {
                // Auto-fill runs first, so any dates it writes are already in place when the
                // reload below starts.
                AutoFillPayrollDatesFromStart();
                OnPropertyChanged(nameof(SimplePeriodSummaryLine));
                // Unlike the end and pay-date setters, this one starts the reload without checking
                // the date guards.
                _ = HandlePayPeriodChangedAsync();
            }

            // Placed outside the if, so it runs on every assignment, whether the date changed or
            // not.
            ClearDuplicatePasscodeOverrideIfStale();
        }
    }

    public DateTime PayPeriodEnd
    {
        get => _payPeriodEnd;
        set
        {
            if (SetProperty(ref _payPeriodEnd, value.Date))
            {
                OnPropertyChanged(nameof(SimplePeriodSummaryLine));
                // Skipped while either guard is set, so several date writes made under a guard do
                // not each start a reload.
                if (!_isAutoFillingPayrollDates && !_isApplyingPayPeriodDates)
                    _ = HandlePayPeriodChangedAsync();
            }

            // Runs on every assignment, including when the value is unchanged.
            ClearDuplicatePasscodeOverrideIfStale();
        }
    }

    public DateTime PayDate
    {
        get => _payDate;
        set
        {
            if (SetProperty(ref _payDate, value.Date))
            {
                OnPropertyChanged(nameof(SimplePeriodSummaryLine));
                // Follows the same guard rule as PayPeriodEnd.
                if (!_isAutoFillingPayrollDates && !_isApplyingPayPeriodDates)
                    _ = HandlePayPeriodChangedAsync();
            }

            ClearDuplicatePasscodeOverrideIfStale();
        }
    }

    public PayrollRunEmployeeRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            // A new selection changes the paging text and the prev/next availability, so both are
            // refreshed along with command state.
            if (SetProperty(ref _selectedRow, value))
            {
                OnPropertyChanged(nameof(HasSelectedRow));
                OnPropertyChanged(nameof(SelectedEmployeePagingText));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public PayrollBatch? CurrentBatch
    {
        get => _currentBatch;
        private set
        {
            if (SetProperty(ref _currentBatch, value))
            {
                // The summary is rebuilt from the new batch, and BuildApprovalSummary receives
                // null when the batch is cleared.
                ApprovalStatusSummary = BuildApprovalSummary(value);
                OnPropertyChanged(nameof(IsBatchApproved));
                OnPropertyChanged(nameof(IsBatchReviewed));
                OnPropertyChanged(nameof(IsPeriodLocked));
                OnPropertyChanged(nameof(ReviewedBadgeText));
                OnPropertyChanged(nameof(ApprovedBadgeText));
                OnPropertyChanged(nameof(PeriodLockBadgeText));
                // Finalized state, the approval section and the status line all read the batch, so
                // the layout flags are raised again.
                NotifyAdvancedLayoutChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public decimal BatchGross
    {
        get => _batchGross;
        private set
        {
            if (SetProperty(ref _batchGross, value))
                OnPropertyChanged(nameof(SimplePayrollSummaryLine));
        }
    }

    public decimal BatchNet
    {
        get => _batchNet;
        private set
        {
            if (SetProperty(ref _batchNet, value))
                OnPropertyChanged(nameof(SimplePayrollSummaryLine));
        }
    }

    public decimal BatchTaxes
    {
        get => _batchTaxes;
        private set
        {
            if (SetProperty(ref _batchTaxes, value))
                OnPropertyChanged(nameof(SimplePayrollSummaryLine));
        }
    }

    public decimal DeferredFederalOutstanding
    {
        get => _deferredFederalOutstanding;
        private set => SetProperty(ref _deferredFederalOutstanding, value);
    }

    public decimal DeferredStateOutstanding
    {
        get => _deferredStateOutstanding;
        private set => SetProperty(ref _deferredStateOutstanding, value);
    }

    public decimal DeferredSocialSecurityOutstanding
    {
        get => _deferredSocialSecurityOutstanding;
        private set => SetProperty(ref _deferredSocialSecurityOutstanding, value);
    }

    public decimal DeferredMedicareOutstanding
    {
        get => _deferredMedicareOutstanding;
        private set => SetProperty(ref _deferredMedicareOutstanding, value);
    }

    public decimal OutstandingFederalCarryforwardTotal
    {
        get => _outstandingFederalCarryforwardTotal;
        private set => SetProperty(ref _outstandingFederalCarryforwardTotal, value);
    }

    /// <summary>
    /// Federal outstanding plus this run's net accrual (deferred accrued minus catch-up applied,
    /// summed over the rows), floored at zero. For example, 100 outstanding with 30 accrued and 50
    /// applied gives 100 + (30 − 50) = 80. With 0 outstanding, nothing accrued and 10 applied, the
    /// result is 0, not −10.
    /// </summary>
    public decimal ProjectedDeferredFederalOutstanding =>
        Math.Max(0m, DeferredFederalOutstanding + Employees.Sum(x => x.DeferredFederalWithholdingAccrued - x.CatchUpFederalWithholdingApplied));

    /// <summary>
    /// Same rule as the federal projection, using the rows' state accrual and catch-up amounts.
    /// </summary>
    public decimal ProjectedDeferredStateOutstanding =>
        Math.Max(0m, DeferredStateOutstanding + Employees.Sum(x => x.DeferredStateWithholdingAccrued - x.CatchUpStateWithholdingApplied));

    /// <summary>
    /// Social Security and Medicare can only go down here: catch-ups are subtracted and nothing is
    /// added. For example, 40 outstanding with 60 applied gives max(0, −20) = 0.
    /// </summary>
    public decimal ProjectedDeferredSocialSecurityOutstanding =>
        Math.Max(0m, DeferredSocialSecurityOutstanding - Employees.Sum(x => x.CatchUpSocialSecurityApplied));

    public decimal ProjectedDeferredMedicareOutstanding =>
        Math.Max(0m, DeferredMedicareOutstanding - Employees.Sum(x => x.CatchUpMedicareApplied));

    public bool ShowStateWithholdingRunNotice { get; private set; }

    public string CheckLayout
    {
        get => _checkLayout;
        set => SetProperty(ref _checkLayout, value);
    }
    public int StartingCheckNumber
    {
        get => _startingCheckNumber;
        // Out-of-range values are clamped, not rejected: 0 becomes 1, and 12,000,000 becomes
        // 9,999,999. SetProperty compares the clamped value.
        set => SetProperty(ref _startingCheckNumber, Math.Clamp(value, 1, 9_999_999));
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IsReadOnlyLockMode
    {
        get => _isReadOnlyLockMode;
        private set
        {
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                // Lock mode feeds IsEditEnabled, so every edit-gated command and panel is
                // refreshed along with the lock indicator.
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
                NotifyAdvancedLayoutChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>When the subscription does not allow payroll changes, payroll screens are view-only.</summary>
    public bool IsSubscriptionReadOnly => !SubscriptionUiGate.AllowsPayrollMutation;

    /// <summary>
    /// Both gates must be open. Only the lock side raises a change notification; the subscription
    /// side is read fresh each time the getter runs.
    /// </summary>
    public bool IsEditEnabled => !IsReadOnlyLockMode && !IsSubscriptionReadOnly;

    public string LockBannerMessage
    {
        get => _lockBannerMessage;
        private set => SetProperty(ref _lockBannerMessage, value);
    }

    public string LockIndicatorText => IsReadOnlyLockMode ? "LOCKED" : "FREE";

    public string PreflightSummary
    {
        get => _preflightSummary;
        private set => SetProperty(ref _preflightSummary, value);
    }

    public string ApprovalStatusSummary
    {
        get => _approvalStatusSummary;
        private set => SetProperty(ref _approvalStatusSummary, value);
    }

    public string CopilotPrompt
    {
        get => _copilotPrompt;
        set => SetProperty(ref _copilotPrompt, value);
    }

    public string CopilotSummary
    {
        get => _copilotSummary;
        private set => SetProperty(ref _copilotSummary, value);
    }

    public string CopilotRecommendationSummary
    {
        get => _copilotRecommendationSummary;
        private set => SetProperty(ref _copilotRecommendationSummary, value);
    }

    public string FinalizationReadinessStatus
    {
        get => _finalizationReadinessStatus;
        private set
        {
            // The badge colours are derived from this status, so they are raised again only when
            // it actually changes.
            if (!SetProperty(ref _finalizationReadinessStatus, value)) return;
            OnPropertyChanged(nameof(FinalizationReadinessBadgeBackground));
            OnPropertyChanged(nameof(FinalizationReadinessBadgeForeground));
        }
    }

    public string FinalizationReadinessScoreDisplay
    {
        get => _finalizationReadinessScoreDisplay;
        private set => SetProperty(ref _finalizationReadinessScoreDisplay, value);
    }

    public string FinalizationReadinessSummary
    {
        get => _finalizationReadinessSummary;
        private set => SetProperty(ref _finalizationReadinessSummary, value);
    }

    public string FinalizationReadinessLastEvaluatedDisplay
    {
        get => _finalizationReadinessLastEvaluatedDisplay;
        private set => SetProperty(ref _finalizationReadinessLastEvaluatedDisplay, value);
    }

    /// <summary>
    /// Only the three exact status strings have their own colour pair. Any other value, including
    /// empty, gets the neutral pair; the foreground switch below follows the same rule.
    /// </summary>
    public string FinalizationReadinessBadgeBackground =>
        FinalizationReadinessStatus switch
        {
            "Ready" => "#E8F5E9",
            "Needs Review" => "#FFF8E1",
            "Blocked" => "#FDECEC",
            _ => "#EEF2F6"
        };

    public string FinalizationReadinessBadgeForeground =>
        FinalizationReadinessStatus switch
        {
            "Ready" => "#14532D",
            "Needs Review" => "#92400E",
            "Blocked" => "#991B1B",
            _ => "#334155"
        };

    public PayrollCopilotPlaybookOption? SelectedCopilotPlaybook
    {
        get => _selectedCopilotPlaybook;
        set
        {
            // Requery updates ApplyCopilotPlaybookCommand, which is enabled only while a playbook
            // is selected.
            if (!SetProperty(ref _selectedCopilotPlaybook, value)) return;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool IsBatchApproved => CurrentBatch?.ApprovalStatus == PayrollBatchApprovalStatus.Approved;
    /// <summary>
    /// Approved also counts as reviewed, so an approved batch still passes this check. With no
    /// batch, all three flags are false.
    /// </summary>
    public bool IsBatchReviewed => CurrentBatch?.ApprovalStatus is PayrollBatchApprovalStatus.Reviewed or PayrollBatchApprovalStatus.Approved;
    public bool IsPeriodLocked => CurrentBatch?.IsPeriodLocked ?? false;

    /// <summary>
    /// The badges test whether the timestamp is set, then show who performed the step.
    /// </summary>
    public string ReviewedBadgeText =>
        CurrentBatch?.ReviewedAt is null ? "Reviewed: No" : $"Reviewed by {CurrentBatch.ReviewedBy}";

    public string ApprovedBadgeText =>
        CurrentBatch?.ApprovedAt is null ? "Approved: No" : $"Approved by {CurrentBatch.ApprovedBy}";

    public string PeriodLockBadgeText =>
        (CurrentBatch?.IsPeriodLocked ?? false) ? $"Locked by {CurrentBatch.PeriodLockedBy}" : "Period: Unlocked";

    /// <summary>
    /// Only Blocker severity counts; issues of lower severity leave this false.
    /// </summary>
    public bool HasBlockingPreflightIssues => PreflightIssues.Any(x => x.Severity == PayrollPreflightSeverity.Blocker);
    public bool HasReadinessBlockers => FinalizationReadinessBlockers.Count > 0;
    public bool HasReadinessRecommendations => FinalizationReadinessRecommendations.Count > 0;
    public bool HasCopilotInsights => CopilotInsights.Count > 0;

    /// <summary>
    /// Each column flag tests its key in the enabled set, so a key missing from the set hides that
    /// column.
    /// </summary>
    public bool ShowOvertimeColumn => IsPayrollFieldEnabled("overtime");
    public bool ShowPtoColumn => IsPayrollFieldEnabled("pto");
    public bool ShowSickColumn => IsPayrollFieldEnabled("sick");
    public bool ShowHolidayColumn => IsPayrollFieldEnabled("holiday");
    public bool ShowPieceWorkColumn => IsPayrollFieldEnabled("piece_work");
    public bool ShowBonusColumn => IsPayrollFieldEnabled("bonus");
    public bool ShowCommissionColumn => IsPayrollFieldEnabled("commission");
    public bool ShowTipCashColumn => IsPayrollFieldEnabled("tip_cash");
    public bool ShowTipCheckColumn => IsPayrollFieldEnabled("tip_check");
    /// <summary>
    /// The tip total shows when either tip column shows.
    /// </summary>
    public bool ShowTipTotalColumn => ShowTipCashColumn || ShowTipCheckColumn;
    public bool ShowOtherDeductionsColumn => IsTaxFieldEnabled("other_deductions");
    /// <summary>
    /// Puts the threshold, 20 by default, into a localized format string.
    /// </summary>
    public string PayrollDeltaAnomalyLegend => string.Format(AppResources.RunPayroll_DeltaAnomalyLegendFormat, _payrollDeltaAnomalyThresholdPercent);
    public bool HasQuarterlyChangeBars => QuarterlyPayrollChangeBars.Count > 0;
    public bool HasTopQuarterlyChanges => TopQuarterlyChanges.Count > 0;

    public string QuarterlyChangeSummary
    {
        get => _quarterlyChangeSummary;
        private set => SetProperty(ref _quarterlyChangeSummary, value);
    }

    public string QuarterlyChangeWindowTitle
    {
        get => _quarterlyChangeWindowTitle;
        private set => SetProperty(ref _quarterlyChangeWindowTitle, value);
    }

    public QuarterlyChangeMetricOption? SelectedQuarterlyChangeMetricOption
    {
        // Finds the option whose value matches the stored metric, or returns null if the list has
        // no option for it.
        get => QuarterlyChangeMetricOptions.FirstOrDefault(x => x.Value == _selectedQuarterlyChangeMetric);
        set
        {
            // Null, or a re-selection of the current metric, is ignored, so neither persistence
            // nor a chart refresh runs.
            if (value == null || value.Value == _selectedQuarterlyChangeMetric) return;
            _selectedQuarterlyChangeMetric = value.Value;
            OnPropertyChanged(nameof(SelectedQuarterlyChangeMetricOption));
            // Both calls start without awaiting. The new metric is already stored in the field
            // before either begins.
            _ = PersistPreferredQuarterlyMetricAsync();
            _ = RefreshQuarterlyPayrollChangeBarsAsync();
        }
    }
    public bool ShowBenefitPreTaxColumn => IsTaxFieldEnabled("benefit_pre_tax");
    public bool ShowBenefitPostTaxColumn => IsTaxFieldEnabled("benefit_post_tax");
    /// <summary>
    /// The employer benefit column also appears when either employee benefit column is enabled.
    /// </summary>
    public bool ShowBenefitEmployerColumn => IsTaxFieldEnabled("benefit_employer") || ShowBenefitPreTaxColumn || ShowBenefitPostTaxColumn;
    /// <summary>
    /// Always shown; no field key controls this column.
    /// </summary>
    public bool ShowWorkersCompColumn => true;
    public bool ShowGarnishmentColumn => IsTaxFieldEnabled("garnishment");
    public bool ShowFederalTaxColumn => IsTaxFieldEnabled("federal_withholding");
    public bool ShowStateTaxColumn => IsTaxFieldEnabled("state_withholding");
    public bool ShowLocalTaxColumn => IsTaxFieldEnabled("local_withholding");
    public bool ShowSocialSecurityColumn => IsTaxFieldEnabled("social_security");
    public bool ShowMedicareColumn => IsTaxFieldEnabled("medicare");

    public bool IsCardEntryMode
    {
        get => _isCardEntryMode;
        set
        {
            if (SetProperty(ref _isCardEntryMode, value))
            {
                OnPropertyChanged(nameof(IsListEntryMode));
                // Requery lets command predicates that read the entry mode be re-evaluated.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsListEntryMode => !IsCardEntryMode;
    public bool HasSelectedRow => SelectedRow is not null;
    public string SelectedEmployeePagingText
    {
        get
        {
            // With no rows or no selection, the text reads "Employee 0 of 0".
            if (Employees.Count == 0 || SelectedRow is null)
                return "Employee 0 of 0";

            var i = Employees.IndexOf(SelectedRow);
            // A selection that is not found in Employees reads as "1 of N" instead of failing.
            return i >= 0
                ? $"Employee {i + 1} of {Employees.Count}"
                : $"Employee 1 of {Employees.Count}";
        }
    }

    /// <summary>
    /// Needs a selection at index 1 or later. A selection missing from the list (index −1) disables
    /// it.
    /// </summary>
    public bool CanMoveToPreviousEmployee => SelectedRow is not null && Employees.IndexOf(SelectedRow) > 0;
    /// <summary>
    /// Needs the selection inside the list and before its last row. With 3 rows, a selection at
    /// index 2 disables it.
    /// </summary>
    public bool CanMoveToNextEmployee
        => SelectedRow is not null
           && Employees.IndexOf(SelectedRow) >= 0
           && Employees.IndexOf(SelectedRow) < Employees.Count - 1;

    public ICommand ImportTimesheetsCommand { get; }
    public ICommand ImportSalonManagementCommand { get; }
    public ICommand RecalculateCommand { get; }
    public ICommand OpenCheckPrintingCommand { get; }
    public ICommand GenerateNachaFileCommand { get; }
    public ICommand OpenNachaUploadCommand { get; }
    public ICommand OpenSupplementalPayrollCommand { get; }
    public ICommand OpenPayrollCorrectionsCommand { get; }
    public ICommand MarkReviewedCommand { get; }
    public ICommand ApproveBatchCommand { get; }
    public ICommand LockPeriodCommand { get; }
    public ICommand RunPayrollCommand { get; }
    public ICommand SaveForLaterCommand { get; }
    public ICommand RunCopilotCommand { get; }
    public ICommand QuickGeneratePayrollCommand { get; }
    public ICommand ApplyCopilotPlaybookCommand { get; }
    public ICommand RefreshCopilotRecommendationCommand { get; }
    public ICommand RunPreflightCommand { get; }
    public ICommand RunReadinessGateCommand { get; }
    public ICommand RequestDuplicatePayrollPasscodeBypassCommand { get; }
    public ICommand ExportReadinessCertificateCommand { get; }
    public ICommand OpenCompliancePackViewerCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand OpenSetupGuideCommand { get; }
    public ICommand RequestLockCommand { get; }
    public ICommand ShowListEntryModeCommand { get; }
    public ICommand ShowCardEntryModeCommand { get; }
    public ICommand PrevEmployeeCommand { get; }
    public ICommand NextEmployeeCommand { get; }
    public ICommand OpenQuarterlyChangeWindowCommand { get; }
    public ICommand JumpToEmployeeFromTopChangeCommand { get; }
    public ICommand ReloadEmployeesCommand { get; }

    private void OnPayrollEmployeesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Every add, remove, move or reset refreshes the summaries first, then checks the
        // selection against the new contents.
        NotifyPayrollEmployeeSummaryChanged();
        EnsurePayrollSelectionCoherent();
    }

    /// <summary>
    /// Pay period &quot;Employees loaded for run&quot; and similar summaries must track
    /// <see cref="Employees"/> after any async reload.
    /// </summary>
    private void NotifyPayrollEmployeeSummaryChanged()
    {
        // Raises each value that reads Employees.Count or the loading flags, then the layout flags
        // and command state, so bindings and buttons follow any reload.
        OnPropertyChanged(nameof(PayrollEmployeeCount));
        OnPropertyChanged(nameof(SimplePayrollSummaryLine));
        OnPropertyChanged(nameof(EmployeesLoadStatusLine));
        OnPropertyChanged(nameof(IsPayrollEmployeesReady));
        OnPropertyChanged(nameof(SelectedEmployeePagingText));
        OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
        NotifyAdvancedLayoutChanged();
        CommandManager.InvalidateRequerySuggested();
    }
}
