/*
 * Hosts the reports and payroll tools screen for one company, holding the services each tool needs
 * and handing them to the view model it builds on request. The constructor wires every public
 * command to a handler. Each handler either sets CurrentReport, which shows a panel inside this
 * screen, or passes ModalModuleHost.ShowDialogAsync a title and a factory that builds the dialog's
 * view model. Several features are reached through static members on App rather than through the
 * constructor, and some handlers check those members for null first. Panels get callbacks that
 * assign CurrentReport, so the e-file dashboard, outbox, analytics and report center can switch
 * between each other without reaching back into this class.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.EFile.Models;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Accounting;
using zendeDex.Services.Analytics;
using zendeDex.Services.Backup;
using zendeDex.Services.Benefits;
using zendeDex.Services.Calendar;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Payroll;
using zendeDex.Services.StateFiling;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.Ui;
using zendeDex.Resources.Strings;
using zendeDex.Services.EFile;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Recovery;
using zendeDex.ViewModels.Accounting;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Benefits;
using zendeDex.ViewModels.Calendar;
using zendeDex.ViewModels.Dashboard;
using zendeDex.ViewModels.EFile;
using zendeDex.ViewModels.Garnishments;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.Settings;
using zendeDex.ViewModels.StateFiling;
using zendeDex.ViewModels.Taxes;
using zendeDex.ViewModels.TimeTracking;
using zendeDex.ViewModels.Versioning;
using zendeDex.ViewModels.Timeline;
using zendeDex.ViewModels.Provider;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Payments;
using zendeDex.ViewModels.Recovery;
using zendeDex.Services.Payments;

namespace zendeDex.ViewModels.Reports;

/// <summary>
/// Root view model of the reports screen; it has no state beyond the injected services and the one
/// open panel in CurrentReport.
/// </summary>
public class ReportsHomeViewModel : ViewModelBase
{
    /// <summary>
    /// Company key passed as the first or near-first argument to almost every child view model, so
    /// every tool opened from here is scoped to the same company.
    /// </summary>
    private readonly Guid _companyId;
    private readonly ICompanyService _companyService;
    private readonly IReportService _reportService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IFormOverlayService _formOverlayService;
    private readonly IEFileService _eFileService;
    private readonly ITransmissionService _transmissionService;
    private readonly ISubmissionSimulatorService _submissionSimulatorService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly IStateFilingManagerService _stateFilingManagerService;
    private readonly IComplianceCalendarBuilder _complianceCalendarBuilder;
    private readonly ICalendarExportService _calendarExportService;
    private readonly IEmployeeService _employeeService;
    private readonly IPaycheckService _paycheckService;
    private readonly ITimeTrackingService _timeTrackingService;
    private readonly ITimesheetService _timesheetService;
    private readonly IAccountMappingService _accountMappingService;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly IPayrollJournalBuilder _payrollJournalBuilder;
    private readonly IPayrollJournalExportService _payrollJournalExportService;
    private readonly IGarnishmentCalculationService _garnishmentCalculationService;
    private readonly IBenefitCalculationService _benefitCalculationService;
    private readonly IWorkersCompService _workersCompService;
    private readonly ILaborCostAnalyticsService _laborCostAnalyticsService;
    private readonly ILocalBackupService _localBackupService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRestoreService _restoreService;
    private readonly ISettingsService _settingsService;
    private readonly IIntegrityChecker _integrityChecker;
    private readonly IAutoRepairService _autoRepairService;
    private readonly IRecoveryLogService _recoveryLogService;

    /// <summary>
    /// Only stores its arguments and creates commands; no service is called here, so building this
    /// view model does no database or network work.
    /// </summary>
    public ReportsHomeViewModel(
        Guid companyId,
        ICompanyService companyService,
        IReportService reportService,
        IPdfExportService pdfExportService,
        IFormOverlayService formOverlayService,
        IEFileService eFileService,
        ITransmissionService transmissionService,
        ISubmissionSimulatorService submissionSimulatorService,
        ITaxPaymentService taxPaymentService,
        IPayrollLiabilityService payrollLiabilityService,
        IStateFilingManagerService stateFilingManagerService,
        IComplianceCalendarBuilder complianceCalendarBuilder,
        ICalendarExportService calendarExportService,
        IEmployeeService employeeService,
        IPaycheckService paycheckService,
        ITimeTrackingService timeTrackingService,
        ITimesheetService timesheetService,
        IAccountMappingService accountMappingService,
        IPayrollBatchService payrollBatchService,
        IPayrollJournalBuilder payrollJournalBuilder,
        IPayrollJournalExportService payrollJournalExportService,
        IGarnishmentCalculationService garnishmentCalculationService,
        IBenefitCalculationService benefitCalculationService,
        IWorkersCompService workersCompService,
        ILaborCostAnalyticsService laborCostAnalyticsService,
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        IRestoreService restoreService,
        ISettingsService settingsService,
        IIntegrityChecker integrityChecker,
        IAutoRepairService autoRepairService,
        IRecoveryLogService recoveryLogService,
        Company company)
    {
        _companyId = companyId;
        _companyService = companyService;
        _reportService = reportService;
        _pdfExportService = pdfExportService;
        _formOverlayService = formOverlayService;
        _eFileService = eFileService;
        _transmissionService = transmissionService;
        _submissionSimulatorService = submissionSimulatorService;
        _taxPaymentService = taxPaymentService;
        _payrollLiabilityService = payrollLiabilityService;
        _stateFilingManagerService = stateFilingManagerService;
        _complianceCalendarBuilder = complianceCalendarBuilder;
        _calendarExportService = calendarExportService;
        _employeeService = employeeService;
        _paycheckService = paycheckService;
        _timeTrackingService = timeTrackingService;
        _timesheetService = timesheetService;
        _accountMappingService = accountMappingService;
        _payrollBatchService = payrollBatchService;
        _payrollJournalBuilder = payrollJournalBuilder;
        _payrollJournalExportService = payrollJournalExportService;
        _garnishmentCalculationService = garnishmentCalculationService;
        _benefitCalculationService = benefitCalculationService;
        _workersCompService = workersCompService;
        _laborCostAnalyticsService = laborCostAnalyticsService;
        _localBackupService = localBackupService;
        _cloudBackupService = cloudBackupService;
        _restoreService = restoreService;
        _settingsService = settingsService;
        _integrityChecker = integrityChecker;
        _autoRepairService = autoRepairService;
        _recoveryLogService = recoveryLogService;
        // Kept as a get-only property; the constructor lambdas below capture the company
        // parameter, which is the same reference, while the handler methods read Company.
        Company = company;

        // Each of these four commands builds a fresh form view model on every run, so reopening a
        // form replaces the old instance in CurrentReport rather than reusing it.
        ShowForm941Command = new RelayCommand(() => CurrentReport = new Form941ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, company));
        ShowForm940Command = new RelayCommand(() => CurrentReport = new Form940ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, company));
        ShowNc5Command = new RelayCommand(() => CurrentReport = new Nc5ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, company));
        ShowNc3Command = new RelayCommand(() => CurrentReport = new Nc3ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, company));
        // These four commands share OpenEFileGenerator and differ only in the PayrollEFileFormType
        // they pass, which decides which form the generator panel prepares.
        ShowGenerate941XmlCommand = new RelayCommand(() => OpenEFileGenerator(PayrollEFileFormType.Form941));
        ShowGenerate940XmlCommand = new RelayCommand(() => OpenEFileGenerator(PayrollEFileFormType.Form940));
        ShowGenerateNc5XmlCommand = new RelayCommand(() => OpenEFileGenerator(PayrollEFileFormType.Nc5));
        ShowGenerateNc3XmlCommand = new RelayCommand(() => OpenEFileGenerator(PayrollEFileFormType.Nc3));
        ShowEFileOutboxCommand = new RelayCommand(OpenEFileOutbox);
        // A lambda is needed here because OpenEFileDashboard has an optional parameter, so its
        // method group does not convert to a parameterless delegate the way OpenEFileOutbox does.
        ShowEFileDashboardCommand = new RelayCommand(() => OpenEFileDashboard());
        ShowEFileAnalyticsCommand = new RelayCommand(OpenEFileAnalytics);
        ShowProductionEFileCenterCommand = new RelayCommand(OpenProductionEFileCenter);
        ShowProviderAdminCenterCommand = new RelayCommand(OpenProviderAdminCenter);
        ShowComplianceCenterCommand = new RelayCommand(OpenComplianceCenter);
        ShowTaxPaymentCenterCommand = new RelayCommand(OpenTaxPaymentCenter);
        ShowReportCenterCommand = new RelayCommand(OpenReportCenter);
        ShowPayrollBulkReprintCommand = new RelayCommand(OpenPayrollBulkReprint);
        // Built inline like the form commands, so the submission history panel opens inside this
        // screen rather than in a dialog.
        ShowSubmissionHistoryCommand = new RelayCommand(() => CurrentReport = new SubmissionHistoryViewModel(_companyId, company, _submissionSimulatorService, _eFileService));
        // From here on, most commands open modal dialogs through private handlers; the few that
        // set CurrentReport instead are ShowTimesheetView and ShowLaborCostAnalytics.
        OpenPayTaxWindowCommand = new RelayCommand(OpenPayTaxWindow);
        OpenPayStateTaxWindowCommand = new RelayCommand(OpenPayStateTaxWindow);
        OpenPaymentHistoryWindowCommand = new RelayCommand(OpenPaymentHistoryWindow);
        OpenSubmitStateFilingWindowCommand = new RelayCommand(OpenSubmitStateFilingWindow);
        OpenStateFilingHistoryWindowCommand = new RelayCommand(OpenStateFilingHistoryWindow);
        OpenExportCalendarWindowCommand = new RelayCommand(OpenExportCalendarWindow);
        OpenClockInOutWindowCommand = new RelayCommand(OpenClockInOutWindow);
        OpenTimesheetApprovalWindowCommand = new RelayCommand(OpenTimesheetApprovalWindow);
        ShowTimesheetViewCommand = new RelayCommand(ShowTimesheetView);
        OpenAccountMappingWindowCommand = new RelayCommand(OpenAccountMappingWindow);
        OpenPayrollExportWindowCommand = new RelayCommand(OpenPayrollExportWindow);
        OpenGarnishmentSetupWindowCommand = new RelayCommand(OpenGarnishmentSetupWindow);
        OpenGarnishmentRemittanceWindowCommand = new RelayCommand(OpenGarnishmentRemittanceWindow);
        OpenBenefitPlanSetupWindowCommand = new RelayCommand(OpenBenefitPlanSetupWindow);
        OpenEmployeeBenefitsWindowCommand = new RelayCommand(OpenEmployeeBenefitsWindow);
        OpenWorkersCompSetupWindowCommand = new RelayCommand(OpenWorkersCompSetupWindow);
        ShowLaborCostAnalyticsCommand = new RelayCommand(ShowLaborCostAnalytics);
        OpenBackupWindowCommand = new RelayCommand(OpenBackupWindow);
        OpenRestoreWindowCommand = new RelayCommand(OpenRestoreWindow);
        OpenSafeModeWindowCommand = new RelayCommand(OpenSafeModeWindow);
        OpenDisasterRecoveryWizardCommand = new RelayCommand(OpenDisasterRecoveryWizard);
        // These two use AsyncRelayCommand because their handlers await a notice or the dialog; the
        // synchronous handlers above return without awaiting what ShowDialogAsync returns.
        OpenSnapshotBrowserWindowCommand = new AsyncRelayCommand(OpenSnapshotBrowserWindowAsync);
        OpenTimelineWindowCommand = new AsyncRelayCommand(OpenTimelineWindowAsync);
    }

    public Company Company { get; }
    /// <summary>
    /// Both header strings come from the localized resources and never change for the life of this
    /// view model.
    /// </summary>
    public string HeaderTitle => AppResources.ReportsHome_HeaderCombinedTitle;
    public string HeaderSubtitle => AppResources.ReportsHome_HeaderCombinedSubtitle;
    /// <summary>
    /// Holds whichever panel view model is shown inline; null means no panel is open.
    /// </summary>
    private object? _currentReport;
    public object? CurrentReport
    {
        get => _currentReport;
        set
        {
            // HasOpenReport is computed from this field, so it needs its own change notification,
            // raised only when SetProperty returns true.
            if (SetProperty(ref _currentReport, value))
            {
                OnPropertyChanged(nameof(HasOpenReport));
            }
        }
    }
    /// <summary>
    /// Lets the view show or hide the panel area; it turns false when a callback such as the report
    /// center's close action sets CurrentReport to null.
    /// </summary>
    public bool HasOpenReport => CurrentReport != null;
    public ICommand ShowForm941Command { get; }
    public ICommand ShowForm940Command { get; }
    public ICommand ShowNc5Command { get; }
    public ICommand ShowNc3Command { get; }
    public ICommand ShowGenerate941XmlCommand { get; }
    public ICommand ShowGenerate940XmlCommand { get; }
    public ICommand ShowGenerateNc5XmlCommand { get; }
    public ICommand ShowGenerateNc3XmlCommand { get; }
    public ICommand ShowEFileOutboxCommand { get; }
    public ICommand ShowEFileDashboardCommand { get; }
    public ICommand ShowEFileAnalyticsCommand { get; }
    public ICommand ShowProductionEFileCenterCommand { get; }
    public ICommand ShowProviderAdminCenterCommand { get; }
    public ICommand ShowComplianceCenterCommand { get; }
    public ICommand ShowTaxPaymentCenterCommand { get; }
    public ICommand ShowReportCenterCommand { get; }
    public ICommand ShowPayrollBulkReprintCommand { get; }
    public ICommand ShowSubmissionHistoryCommand { get; }
    public ICommand OpenPayTaxWindowCommand { get; }
    public ICommand OpenPayStateTaxWindowCommand { get; }
    public ICommand OpenPaymentHistoryWindowCommand { get; }
    public ICommand OpenSubmitStateFilingWindowCommand { get; }
    public ICommand OpenStateFilingHistoryWindowCommand { get; }
    public ICommand OpenExportCalendarWindowCommand { get; }
    public ICommand OpenClockInOutWindowCommand { get; }
    public ICommand OpenTimesheetApprovalWindowCommand { get; }
    public ICommand ShowTimesheetViewCommand { get; }
    public ICommand OpenAccountMappingWindowCommand { get; }
    public ICommand OpenPayrollExportWindowCommand { get; }
    public ICommand OpenGarnishmentSetupWindowCommand { get; }
    public ICommand OpenGarnishmentRemittanceWindowCommand { get; }
    public ICommand OpenBenefitPlanSetupWindowCommand { get; }
    public ICommand OpenEmployeeBenefitsWindowCommand { get; }
    public ICommand OpenWorkersCompSetupWindowCommand { get; }
    public ICommand ShowLaborCostAnalyticsCommand { get; }
    public ICommand OpenBackupWindowCommand { get; }
    public ICommand OpenRestoreWindowCommand { get; }
    public ICommand OpenSafeModeWindowCommand { get; }
    public ICommand OpenDisasterRecoveryWizardCommand { get; }
    public ICommand OpenSnapshotBrowserWindowCommand { get; }
    public ICommand OpenTimelineWindowCommand { get; }

    /// <summary>
    /// Dialog pattern used by all Open...Window handlers: a title and a factory that takes the
    /// close delegate from the host and passes it as the dialog view model's last argument.
    /// </summary>
    private void OpenPayTaxWindow()
    {
        // Unlike most handlers, this one and the state tax dialog use a literal title instead of a
        // resource string.
        ModalModuleHost.ShowDialogAsync(
            "Pay Federal Payroll Tax (EFTPS)",
            close => new PayTaxViewModel(_companyId, Company, _reportService, _taxPaymentService, close));
    }

    private void OpenPaymentHistoryWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_PaymentHistory,
            close => new PaymentHistoryViewModel(_companyId, _taxPaymentService, close));
    }

    private void OpenPayStateTaxWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            "Pay State Tax",
            close => new PayStateTaxViewModel(_companyId, Company, _reportService, _taxPaymentService, close));
    }

    private void OpenSubmitStateFilingWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_SubmitStateFiling,
            close => new SubmitStateFilingViewModel(_companyId, Company, _payrollLiabilityService, _stateFilingManagerService, close));
    }

    private void OpenStateFilingHistoryWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.StateFilingHistoryWindow_Title,
            close => new StateFilingHistoryViewModel(_companyId, _stateFilingManagerService, close));
    }

    /// <summary>
    /// Only the company name is passed here, read from Company at the time the factory runs.
    /// </summary>
    private void OpenExportCalendarWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_ExportCalendar,
            close => new ExportCalendarViewModel(_companyId, Company.Name, _complianceCalendarBuilder, _calendarExportService, close));
    }

    private void OpenClockInOutWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_ClockInOut,
            close => new ClockInOutViewModel(_companyId, _employeeService, _timeTrackingService, close));
    }

    private void OpenTimesheetApprovalWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_TimesheetApproval,
            close => new TimesheetApprovalViewModel(_companyId, _timeTrackingService, _employeeService, close));
    }

    /// <summary>
    /// Shown inline through CurrentReport instead of a dialog, so it replaces any open panel and
    /// takes no close delegate.
    /// </summary>
    private void ShowTimesheetView()
    {
        CurrentReport = new TimesheetViewModel(_companyId, _employeeService, _timesheetService, _timeTrackingService);
    }

    private void OpenAccountMappingWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_AccountMapping,
            close => new AccountMappingViewModel(_companyId, _accountMappingService, close));
    }

    private void OpenPayrollExportWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_PayrollExport,
            close => new PayrollExportViewModel(_companyId, _payrollBatchService, _paycheckService, _payrollJournalBuilder, _payrollJournalExportService, close));
    }

    private void OpenGarnishmentSetupWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_GarnishmentSetup,
            close => new GarnishmentSetupViewModel(_companyId, _employeeService, _garnishmentCalculationService, close));
    }

    private void OpenGarnishmentRemittanceWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_GarnishmentRemittance,
            close => new GarnishmentRemittanceViewModel(_companyId, _garnishmentCalculationService, _pdfExportService, close));
    }

    private void OpenBenefitPlanSetupWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_BenefitPlans,
            close => new BenefitPlanSetupViewModel(_companyId, _benefitCalculationService, close));
    }

    private void OpenEmployeeBenefitsWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_EmployeeBenefits,
            close => new EmployeeBenefitsViewModel(_companyId, _employeeService, _benefitCalculationService, close));
    }

    private void OpenWorkersCompSetupWindow()
    {
        ModalModuleHost.ShowDialogAsync(
            AppResources.WorkersCompSetup_WindowTitle,
            close => new WorkersCompSetupViewModel(_companyId, _workersCompService, close));
    }

    /// <summary>
    /// Inline panel as well; it gets both the company key and the Company object alongside the
    /// employee and analytics services.
    /// </summary>
    private void ShowLaborCostAnalytics()
    {
        CurrentReport = new LaborCostAnalyticsDashboardViewModel(_companyId, Company, _employeeService, _laborCostAnalyticsService);
    }

    private void OpenBackupWindow()
    {
        // The data maintenance service comes from the static App member, not from this class's
        // constructor arguments.
        ModalModuleHost.ShowDialogAsync(
            AppResources.DataCenter_WindowTitle,
            close => new DataMaintenanceViewModel(
                _companyService,
                _settingsService,
                App.DataMaintenanceService,
                _localBackupService,
                _cloudBackupService,
                _restoreService,
                _companyId,
                close));
    }

    private void OpenRestoreWindow()
    {
        // Named arguments tell the hub it is running inside a modal dialog and give it the company
        // key and object, which it takes after the close delegate.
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
                companyId: _companyId,
                company: Company));
    }

    private void OpenSafeModeWindow()
    {
        // Gets the restore, repair, recovery log and cloud backup services together, so this one
        // dialog can reach each of those services.
        ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_SafeMode,
            close => new SafeModeViewModel(
                _companyId,
                Company,
                _employeeService,
                _paycheckService,
                _settingsService,
                _restoreService,
                _autoRepairService,
                _recoveryLogService,
                _cloudBackupService,
                close));
    }

    private void OpenDisasterRecoveryWizard()
    {
        // Passes the widest set of recovery services of any handler here, including the integrity
        // checker that no other handler here uses.
        ModalModuleHost.ShowDialogAsync(
            "Disaster Recovery Wizard",
            close => new DisasterRecoveryWizardViewModel(
                _companyId,
                Company,
                _integrityChecker,
                _autoRepairService,
                _restoreService,
                _cloudBackupService,
                _recoveryLogService,
                _settingsService,
                _localBackupService,
                _companyService,
                close));
    }

    /// <summary>
    /// Snapshot and rollback services are static App members that may still be null; if either is
    /// missing, an info notice is awaited and no dialog opens.
    /// </summary>
    private async Task OpenSnapshotBrowserWindowAsync()
    {
        if (App.SnapshotService == null || App.RollbackService == null)
        {
            await UiDialogHelper.ShowInfoAsync("Versioning", "Snapshot service is not initialized.");
            return;
        }

        // Both services were checked just above, so the dialog view model receives non-null
        // references taken from App at this moment.
        await ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_Snapshots,
            close => new SnapshotBrowserViewModel(_companyId, App.SnapshotService, App.RollbackService, close));
    }

    private async Task OpenTimelineWindowAsync()
    {
        // The timeline dialog needs three App services; any one being null stops it with a notice
        // instead of opening the dialog.
        if (App.TimelineService == null || App.SnapshotService == null || App.RollbackService == null)
        {
            await UiDialogHelper.ShowInfoAsync("Timeline", "Timeline services are not initialized.");
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_Timeline,
            close => new TimelineViewModel(_companyId, App.TimelineService, App.SnapshotService, App.RollbackService, close));
    }

    /// <summary>
    /// Opens the e-file XML generator panel for one form type, building a new mapper over the
    /// report service and a new XML generator on every call.
    /// </summary>
    private void OpenEFileGenerator(PayrollEFileFormType formType)
    {
        // The packaging service is the App member checked before the panel is built; without it
        // the method returns and CurrentReport keeps its current value.
        if (App.EFilePackagingService == null)
        {
            // The notice is started but not awaited, since this method is synchronous and returns
            // right after.
            UiDialogHelper.ShowInfoAsync(
                AppResources.EFileGeneration_Title,
                "E-file packaging service is not initialized. Restart the app and try again.");
            return;
        }

        // OpenEFileOutbox is passed as a callback so the generator panel can switch this screen to
        // the outbox by replacing CurrentReport.
        CurrentReport = new EFileGenerationViewModel(
            _companyId,
            Company,
            new PayrollToEFileMapper(_reportService),
            new EFileXmlGenerator(),
            _eFileService,
            App.EFilePackagingService,
            OpenEFileOutbox,
            formType);
    }

    /// <summary>
    /// Outbox panel built entirely from App services; its callback opens the dashboard with no
    /// submission selected.
    /// </summary>
    private void OpenEFileOutbox()
    {
        CurrentReport = new EFileOutboxViewModel(
            App.EFileTransmissionRepository,
            App.EFilePackagingService!,
            App.EFileSubmissionService,
            App.EFileAcknowledgmentService,
            () => OpenEFileDashboard());
    }

    /// <summary>
    /// When initialSubmissionId is given, the dashboard receives that submission's key; the
    /// analytics panel passes one, the outbox and the command pass none.
    /// </summary>
    private void OpenEFileDashboard(Guid? initialSubmissionId = null)
    {
        // The last three callbacks let the dashboard open analytics, route a correction target
        // through OpenGuidedCorrectionTarget, or put any panel it builds into CurrentReport.
        CurrentReport = new EFileDashboardViewModel(
            _companyId,
            Company,
            App.EFileSubmissionRepository,
            App.EFileSubmissionService,
            App.EFileAcknowledgmentService,
            App.EFilePackagingService!,
            App.EFileErrorInterpreter,
            OpenEFileAnalytics,
            initialSubmissionId,
            OpenGuidedCorrectionTarget,
            panel => CurrentReport = panel);
    }

    /// <summary>
    /// Choosing a submission in analytics reopens the dashboard with that submission's Id, so
    /// analytics and dashboard can switch back and forth through CurrentReport.
    /// </summary>
    private void OpenEFileAnalytics()
    {
        CurrentReport = new EFileAnalyticsDashboardViewModel(
            App.EFileAnalyticsService!,
            submission => OpenEFileDashboard(submission.Id));
    }

    /// <summary>
    /// Groups the production submission services for the federal, social security and state
    /// channels with the reconciliation gate, all read from App at the moment the panel is built.
    /// </summary>
    private void OpenProductionEFileCenter()
    {
        CurrentReport = new ProductionEFileCenterViewModel(
            _companyId,
            _companyService,
            App.EFileTransmissionRepository,
            App.EFileSubmissionRepository,
            App.EFilePackagingService!,
            App.MeFProductionSubmissionService,
            App.SsaProductionSubmissionService,
            App.NcDorProductionSubmissionService,
            _settingsService,
            App.FilingReconciliationGateService,
            OpenGuidedCorrectionTarget,
            App.EFileErrorInterpreter);
    }

    /// <summary>
    /// Needs both the provider platform and the credential vault; if either App member is null, a
    /// notice is started unawaited and the panel is not shown.
    /// </summary>
    private void OpenProviderAdminCenter()
    {
        if (App.ProviderPlatform == null || App.CredentialVaultService == null)
        {
            UiDialogHelper.ShowInfoAsync(AppResources.ReportsHome_ProviderAdminCenter, "Provider platform is not initialized.");
            return;
        }

        CurrentReport = new ProviderAdminCenterViewModel(
            _companyId,
            App.ProviderPlatform,
            App.CredentialVaultService,
            _settingsService);
    }

    /// <summary>
    /// Reads both App services without a null check, so the panel receives whatever values they
    /// hold at this point.
    /// </summary>
    private void OpenComplianceCenter()
    {
        CurrentReport = new ComplianceCenterViewModel(
            App.ComplianceAggregationService,
            App.EFilePackagingService);
    }

    /// <summary>
    /// Builds the payment services on each open instead of taking them from the constructor, so
    /// each dialog gets its own set.
    /// </summary>
    private void OpenTaxPaymentCenter()
    {
        // Creates a context factory over the SQLite database whose connection string comes from
        // DatabasePathHelper; the federal, state and scheduler services below all share this one
        // factory.
        var factory = new AppDbContextFactory(new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
            .Options);
        var eftps = new EftpsPaymentService(factory, _taxPaymentService, _companyService);
        var ncSvc = new NcDorPaymentService(factory, _taxPaymentService, _companyService);
        // The scheduler receives both payment services built just above, together with the
        // liability service.
        var scheduler = new PaymentSchedulerService(factory, _companyService, _payrollLiabilityService, eftps, ncSvc);
        // The dialog view model receives the scheduler and both payment services, so all three
        // live as long as that view model holds them.
        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_TaxPaymentCenter,
            close => new TaxPaymentCenterViewModel(_companyId, _companyService, _taxPaymentService, scheduler, eftps, ncSvc, _reportService, close));
    }

    /// <summary>
    /// Opens bulk reprint inline while remembering the panel it replaces, so leaving reprint
    /// restores the earlier view.
    /// </summary>
    private void OpenPayrollBulkReprint()
    {
        // Captured before the assignment below; for example, if the report center was open, the
        // back callback puts that same instance back, and if nothing was open it sets
        // CurrentReport to null.
        var previous = CurrentReport;
        var vm = new PayrollBulkReprintViewModel(
            _companyId,
            _paycheckService,
            _companyService,
            _employeeService,
            _pdfExportService,
            () => CurrentReport = previous,
            false,
            _settingsService,
            _payrollBatchService);
        CurrentReport = vm;
    }

    /// <summary>
    /// Starts the async setup and discards the task so this can serve as a synchronous command
    /// handler.
    /// </summary>
    private void OpenReportCenter()
    {
        _ = OpenReportCenterAsync();
    }

    private async Task OpenReportCenterAsync()
    {
        // Yielding first lets the command handler return before the factories and services are
        // built, so the rest runs as a later continuation.
        await Task.Yield();
        // Same SQLite context factory setup as the tax payment center, built anew on each open.
        var factory = new AppDbContextFactory(new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
            .Options);
        // The report data service gets both a company context factory and the shared application
        // factory, and the engine is built on top of it.
        var dataService = new Services.Reports.ReportDataService(
            new CompanyDbContextFactory(),
            factory,
            _companyService);
        var engine = new Services.Reports.ReportEngine(dataService);
        var exportService = new Services.Reports.ExportService();
        // The first callback lets the center swap its own sub-panels into CurrentReport; the final
        // callback clears CurrentReport, which closes the panel and sets HasOpenReport to false.
        CurrentReport = new ReportCenterViewModel(
            _companyId, dataService, engine, exportService,
            vm => CurrentReport = vm,
            OpenGuidedCorrectionTarget,
            _paycheckService,
            _companyService,
            _employeeService,
            _pdfExportService,
            _settingsService,
            _payrollBatchService,
            () => CurrentReport = null);
    }

    /// <summary>
    /// Maps a correction target from the e-file panels to the screen where that data is edited,
    /// always building a new view model in CurrentReport.
    /// </summary>
    private void OpenGuidedCorrectionTarget(EFileCorrectionTarget target)
    {
        switch (target)
        {
            // Employer, company and signature targets all open a new Form 941 panel.
            case EFileCorrectionTarget.EmployerInfo:
            case EFileCorrectionTarget.CompanyInfo:
            case EFileCorrectionTarget.SignatureSettings:
                CurrentReport = new Form941ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, Company);
                break;
            // Payroll totals go to a new Form 940 panel instead.
            case EFileCorrectionTarget.PayrollTotals:
                CurrentReport = new Form940ViewModel(_companyId, _reportService, _pdfExportService, _formOverlayService, _eFileService, _transmissionService, _submissionSimulatorService, _settingsService, Company);
                break;
            // Filing period and any other target, including values added to the enum later, open
            // the e-file generator for Form 941, which still goes through the packaging-service
            // null check.
            case EFileCorrectionTarget.FilingPeriod:
                OpenEFileGenerator(PayrollEFileFormType.Form941);
                break;
            default:
                OpenEFileGenerator(PayrollEFileFormType.Form941);
                break;
        }
    }
}
