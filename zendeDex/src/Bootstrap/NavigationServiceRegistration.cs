/*
 * Registers the payroll, compliance, backup, recovery, filing and navigation services in a
 * Microsoft dependency-injection container, then starts the application shell and picks the first
 * screen. Almost every registration is a singleton factory lambda that takes some dependencies
 * from the provider and builds others inline, often a fresh CompanyDbContextFactory for each
 * service. StartApplicationShell runs at most once at a time, guarded by an interlocked flag. It
 * attaches the main view model to the navigation service, publishes the navigation service on App,
 * and hands control to the startup update gate. NavigateInitialExperienceAsync loads onboarding
 * state and routes to landing or login on the main thread. Two private builders supply the
 * per-state tax payment and filing services.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Accountant;
using zendeDex.Services.Analytics;
using zendeDex.Services.Accounting;
using zendeDex.Services.Accounting.Exports;
using zendeDex.Services.AppUpdates;
using zendeDex.Services.Backup;
using zendeDex.Services.Benefits;
using zendeDex.Services.Calendar;
using zendeDex.Services.Compliance;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.EFW2;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Legal;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Payroll;
using zendeDex.Services.Portal;
using zendeDex.Services.Recovery;
using zendeDex.Services.Reminders;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;
using zendeDex.Services.Subscription;
using zendeDex.Services.Sync;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.YearEnd;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Onboarding;
using Microsoft.Extensions.DependencyInjection;

namespace zendeDex.Bootstrap;

public static class NavigationServiceRegistration
{
    /// <summary>
    /// Set to 1 while the shell is started and 0 otherwise; it is an int because
    /// Interlocked.CompareExchange and Exchange work on it atomically.
    /// </summary>
    private static int _shellStarted;

    /// <summary>
    /// Factory lambdas run only when a service is first resolved, so a registration may depend on
    /// one registered further down, as PayrollSupportOpsService does with ITaxPaymentService. Each
    /// singleton is then built once and shared by every service that resolves it.
    /// </summary>
    public static IServiceCollection AddPayrollNavigationServices(this IServiceCollection services)
    {
        services.AddSingleton<AccountSessionService>();
        services.AddSingleton<IAppUpdateCheckService, AppUpdateCheckService>();
        services.AddSingleton<ILocalCompanyDiscoveryService, LocalCompanyDiscoveryService>();
        // Maps the interface onto the container's registration for the concrete
        // SubscriptionService, so both resolve to that same registration.
        services.AddSingleton<ISubscriptionService>(sp => sp.GetRequiredService<SubscriptionService>());

        services.AddSingleton<zendeDex.Services.Backup.IRestoreService>(sp =>
            new RestoreService(sp.GetRequiredService<ICompanyService>()));
        services.AddSingleton<zendeDex.Services.Backup.ICloudBackupService>(sp =>
            new CloudBackupService(sp.GetRequiredService<ISettingsService>()));
        services.AddSingleton<zendeDex.Services.Backup.ILocalBackupService>(sp =>
            new LocalBackupService(sp.GetRequiredService<AppDbContextFactory>(), sp.GetRequiredService<ICompanyService>()));
        // DataMaintenanceService gets its own CompanyDbContextFactory rather than one from the
        // container.
        services.AddSingleton<zendeDex.Services.Maintenance.IDataMaintenanceService>(_ =>
            new DataMaintenanceService(new CompanyDbContextFactory()));
        services.AddSingleton<zendeDex.Services.Recovery.IRecoveryLogService>(sp =>
            new RecoveryLogService(sp.GetRequiredService<AppDbContextFactory>()));
        services.AddSingleton<zendeDex.Services.Recovery.IIntegrityChecker>(sp =>
            new IntegrityChecker(sp.GetRequiredService<AppDbContextFactory>()));
        // The container's IRecoveryLogService is passed in beside an IncrementalRecoveryLogService
        // that is built here and belongs only to this repair service.
        services.AddSingleton<zendeDex.Services.Recovery.IAutoRepairService>(sp =>
            new AutoRepairService(
                sp.GetRequiredService<AppDbContextFactory>(),
                new CompanyDbContextFactory(),
                sp.GetRequiredService<ICompanyService>(),
                sp.GetRequiredService<zendeDex.Services.Recovery.IRecoveryLogService>(),
                new zendeDex.Services.Recovery.IncrementalRecoveryLogService(),
                sp.GetRequiredService<zendeDex.Services.Backup.ICloudBackupService>(),
                sp.GetRequiredService<zendeDex.Services.Backup.IRestoreService>(),
                sp.GetRequiredService<ISettingsService>()));
        // The scheduler works through the shared ILocalBackupService singleton registered above.
        services.AddSingleton<zendeDex.Services.Backup.IAutoBackupScheduler>(sp =>
            new AutoBackupScheduler(
                sp.GetRequiredService<ISettingsService>(),
                sp.GetRequiredService<zendeDex.Services.Backup.ILocalBackupService>()));
        services.AddSingleton<IReportService>(sp => new ReportService(
            new CompanyDbContextFactory(), sp.GetRequiredService<ITaxTableReader>()));
        services.AddSingleton<IEFileService, EFileService>();
        // The DigitalSignatureService is created inline and used only by this transmission
        // service.
        services.AddSingleton<ITransmissionService>(_ => new TransmissionService(new DigitalSignatureService()));
        services.AddSingleton<ISubmissionSimulatorService>(sp => new SubmissionSimulatorService(
            new AckBuilderService(), sp.GetRequiredService<AppDbContextFactory>()));
        services.AddSingleton<IYearEndSummaryService>(sp => new YearEndSummaryService(
            new CompanyDbContextFactory(), sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<ITaxTableReader>()));
        services.AddSingleton<IVendor1099DataService>(_ => new Vendor1099DataService(new CompanyDbContextFactory()));
        services.AddSingleton<IYearEnd1099SummaryService>(sp => new YearEnd1099SummaryService(
            new CompanyDbContextFactory(), sp.GetRequiredService<ICompanyService>()));
        // The FIRE and IRIS generators both receive the same IYearEnd1099SummaryService singleton,
        // so they read one shared summary service.
        services.AddSingleton<IFIREGeneratorService>(sp => new FIREGeneratorService(
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<IYearEnd1099SummaryService>()));
        services.AddSingleton<IIRISGeneratorService>(sp => new IRISGeneratorService(
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<IYearEnd1099SummaryService>()));
        services.AddSingleton<IEftpsCredentialStore, EftpsCredentialStore>();
        // Settings wipes the e-file credentials through the vault the statics bootstrap made.
        services.AddSingleton(_ => App.CredentialVaultService!);
        services.AddSingleton<IAddressAutocompleteService, AddressAutocompleteService>();
        // The lock service logs through the same recovery log singleton that AutoRepairService
        // uses.
        services.AddSingleton<zendeDex.Services.Sync.ILockService>(sp =>
            new LockService(sp.GetRequiredService<ISettingsService>(),
                             sp.GetRequiredService<zendeDex.Services.Recovery.IRecoveryLogService>()));
        // Registered only under its concrete type, so callers must ask for LockExpirationService
        // itself; it wraps the shared ILockService.
        services.AddSingleton<LockExpirationService>(sp =>
            new LockExpirationService(sp.GetRequiredService<zendeDex.Services.Sync.ILockService>()));
        services.AddSingleton<IOfficialGovernmentFormPdfService, OfficialGovernmentFormPdfService>();
        services.AddSingleton<IOfficialFormPdfPrefillService>(sp => new OfficialFormPdfPrefillService(
            sp.GetRequiredService<IFormFieldMapService>()));
        // Unlike most registrations here, this one takes ICompanyDbContextFactory from the
        // container instead of building a new CompanyDbContextFactory.
        services.AddSingleton<IPayrollSupportOpsService>(sp => new PayrollSupportOpsService(
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<ICompanyDbContextFactory>(),
            sp.GetRequiredService<ITaxPaymentService>(),
            sp.GetRequiredService<IPayrollLiabilityService>(),
            sp.GetRequiredService<IRecoveryLogService>()));
        // Reaches onboarding state through OnboardingStateService, the same service
        // NavigateInitialExperienceAsync reads at startup.
        services.AddSingleton<ILiabilityReminderDispatcher>(sp => new LiabilityReminderDispatcher(
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<IReminderEngineService>(),
            sp.GetRequiredService<OnboardingStateService>(),
            sp.GetRequiredService<IOnboardingApiService>()));
        // The EFTPS automation and the state portal credential store are built inline for this
        // service. The per-state payment array is built once, when this singleton is first
        // resolved.
        services.AddSingleton<ITaxPaymentService>(sp => new TaxPaymentService(
            sp.GetRequiredService<AppDbContextFactory>(), new EftpsAutomationService(),
            sp.GetRequiredService<IEftpsCredentialStore>(), new StatePortalCredentialStore(),
            BuildStateTaxPaymentServices()));
        // One CompanyDbContextFactory instance feeds both the DepositFrequencyEngine and the
        // reminder engine itself.
        services.AddSingleton<IReminderEngineService>(sp =>
        {
            var companyDb = new CompanyDbContextFactory();
            var frequencyEngine = new DepositFrequencyEngine(companyDb, sp.GetRequiredService<ICompanyService>());
            return new ReminderEngineService(
                sp.GetRequiredService<IPayrollLiabilityService>(),
                frequencyEngine,
                sp.GetRequiredService<AppDbContextFactory>(),
                companyDb);
        });
        // Gets its own StatePortalCredentialStore instance, separate from the one given to
        // TaxPaymentService, plus a state filing array built at first resolution.
        services.AddSingleton<IStateFilingManagerService>(sp => new StateFilingManagerService(
            sp.GetRequiredService<AppDbContextFactory>(),
            new StatePortalCredentialStore(),
            BuildStateFilingServices(),
            sp.GetRequiredService<IReminderEngineService>()));
        // The liability service, the reminder engine, compliance scoring and the calendar builder
        // each build a private DepositFrequencyEngine. No engine instance is shared between them.
        services.AddSingleton<IPayrollLiabilityService>(sp =>
        {
            var companyDb = new CompanyDbContextFactory();
            var companyService = sp.GetRequiredService<ICompanyService>();
            var frequencyEngine = new DepositFrequencyEngine(companyDb, companyService);
            // The account mapping singleton resolved here is the same one the journal builder
            // uses.
            var mappingService = sp.GetRequiredService<IAccountMappingService>();
            return new PayrollLiabilityService(
                sp.GetRequiredService<IReportService>(),
                sp.GetRequiredService<AppDbContextFactory>(),
                companyDb,
                companyService,
                frequencyEngine,
                mappingService);
        });
        // Scores compliance from the shared liability and reminder singletons, combined with its
        // own frequency engine.
        services.AddSingleton<IComplianceScoringService>(sp =>
        {
            var companyDb = new CompanyDbContextFactory();
            var frequencyEngine = new DepositFrequencyEngine(companyDb, sp.GetRequiredService<ICompanyService>());
            return new ComplianceScoringService(
                sp.GetRequiredService<IPayrollLiabilityService>(),
                frequencyEngine,
                sp.GetRequiredService<IReminderEngineService>(),
                sp.GetRequiredService<AppDbContextFactory>());
        });
        // Composes the single-company singletons, so its results rest on the same instances the
        // per-company screens use.
        services.AddSingleton<IMultiCompanyComplianceService>(sp => new MultiCompanyComplianceService(
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<IComplianceScoringService>(),
            sp.GetRequiredService<IPayrollLiabilityService>(),
            sp.GetRequiredService<IReminderEngineService>()));
        // The calendar builder is itself a singleton that the year-end automation below receives.
        services.AddSingleton<IComplianceCalendarBuilder>(sp =>
        {
            var companyDb = new CompanyDbContextFactory();
            var frequencyEngine = new DepositFrequencyEngine(companyDb, sp.GetRequiredService<ICompanyService>());
            return new ComplianceCalendarBuilder(
                sp.GetRequiredService<IPayrollLiabilityService>(),
                sp.GetRequiredService<IReminderEngineService>(),
                frequencyEngine,
                sp.GetRequiredService<ICompanyService>());
        });
        services.AddSingleton<ICalendarExportService, CalendarExportService>();
        services.AddSingleton<IPortalManagementService>(_ => new PortalManagementService(new CompanyDbContextFactory()));
        // Several dependencies here come from the container, while YearEndPackageBuilder and
        // Efw2GeneratorService are built inline and owned by this service alone.
        services.AddSingleton<IYearEndAutomationService>(sp =>
        {
            // This one CompanyDbContextFactory is handed to YearEndAutomationService, while the
            // frequency engine built below gets the same instance.
            var companyDb = new CompanyDbContextFactory();
            var pdfExport = sp.GetRequiredService<IPdfExportService>();
            _ = sp.GetRequiredService<IFormFieldMapService>();
            var overlay = sp.GetRequiredService<IFormOverlayService>();
            // The package builder and the automation service share the same IPdfExportService
            // instance.
            var packageBuilder = new YearEndPackageBuilder(pdfExport);
            _ = new DepositFrequencyEngine(companyDb, sp.GetRequiredService<ICompanyService>());
            var calendarBuilder = sp.GetRequiredService<IComplianceCalendarBuilder>();
            // Efw2GeneratorService and its Efw2PayrollMapper are created here. The mapper reads
            // the shared company and year-end summary singletons.
            return new YearEndAutomationService(
                sp.GetRequiredService<AppDbContextFactory>(),
                companyDb,
                sp.GetRequiredService<ICompanyService>(),
                sp.GetRequiredService<IEmployeeService>(),
                sp.GetRequiredService<IVendor1099DataService>(),
                sp.GetRequiredService<IYearEndSummaryService>(),
                sp.GetRequiredService<IYearEnd1099SummaryService>(),
                sp.GetRequiredService<IFIREGeneratorService>(),
                sp.GetRequiredService<IIRISGeneratorService>(),
                new Efw2GeneratorService(new Efw2PayrollMapper(
                    sp.GetRequiredService<ICompanyService>(),
                    sp.GetRequiredService<IYearEndSummaryService>())),
                overlay,
                pdfExport,
                sp.GetRequiredService<IPortalManagementService>(),
                sp.GetRequiredService<IComplianceScoringService>(),
                sp.GetRequiredService<IReminderEngineService>(),
                calendarBuilder,
                sp.GetRequiredService<ICalendarExportService>(),
                packageBuilder);
        });
        // The payroll batch, prenote, correction and reversal services each get their own
        // CompanyDbContextFactory together with the shared IEmployeeService.
        services.AddSingleton<IPayrollBatchService>(sp => new PayrollBatchService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IEmployeeService>(),
            sp.GetRequiredService<ITaxTableReader>(),
            sp.GetRequiredService<ICompanyService>()));
        services.AddSingleton<IPrenoteService>(sp => new PrenoteService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IEmployeeService>()));
        // The NACHA generator gets a NachaBatchBuilder built inline, together with the prenote
        // singleton registered just above.
        services.AddSingleton<INachaFileGenerator>(sp => new NachaFileGenerator(
            sp.GetRequiredService<ICompanyService>(),
            new CompanyDbContextFactory(),
            new NachaBatchBuilder(),
            sp.GetRequiredService<IPrenoteService>(),
            sp.GetRequiredService<IEmployeeService>()));
        services.AddSingleton<IPayrollCorrectionService>(sp => new PayrollCorrectionService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IEmployeeService>()));
        // RetroPayService is built only from ITimesheetService and IPayrollCalculator, with no
        // database factory of its own.
        services.AddSingleton<IRetroPayService>(sp => new RetroPayService(
            sp.GetRequiredService<ITimesheetService>(),
            sp.GetRequiredService<IPayrollCalculator>()));
        services.AddSingleton<IPayrollReversalService>(sp => new PayrollReversalService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IEmployeeService>()));
        services.AddSingleton<IYtdAdjustmentService>(sp => new YtdAdjustmentService(
            sp.GetRequiredService<IYtdCalculator>(),
            sp.GetRequiredService<IEmployeeService>()));
        services.AddSingleton<IAccountMappingService>(sp => new AccountMappingService(
            sp.GetRequiredService<AppDbContextFactory>(),
            sp.GetRequiredService<ICompanyService>()));
        services.AddSingleton<IPayrollJournalBuilder>(sp => new PayrollJournalBuilder(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IAccountMappingService>(),
            sp.GetRequiredService<ICompanyService>()));
        // The five journal exporters are built once and fixed in this array for the life of the
        // singleton.
        services.AddSingleton<IPayrollJournalExportService>(sp => new PayrollJournalExportService(
            sp.GetRequiredService<IPayrollJournalBuilder>(),
            sp.GetRequiredService<AppDbContextFactory>(),
            sp.GetRequiredService<ICompanyService>(),
            new IPayrollJournalExporter[]
            {
                new DesktopIifJournalExporter(),
                new OnlineCsvJournalExporter(),
                new XeroExporter(),
                new WaveExporter(),
                new GenericCsvExporter()
            }));
        services.AddSingleton<IBenefitCalculationService>(sp => new BenefitCalculationService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<ICompanyService>(),
            sp.GetRequiredService<IEmployeeService>()));
        services.AddSingleton<IGarnishmentCalculationService>(sp => new GarnishmentCalculationService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<IEmployeeService>()));
        services.AddSingleton<IWorkersCompService>(_ => new WorkersCompService(new CompanyDbContextFactory()));
        services.AddSingleton<ILaborCostAnalyticsService>(sp => new LaborCostAnalyticsService(
            new CompanyDbContextFactory(),
            sp.GetRequiredService<AppDbContextFactory>()));
        // ClientHealthScoreService is built inline and owned only by the aggregation service.
        services.AddSingleton<IClientConsoleAggregationService>(sp =>
        {
            var companyDb = new CompanyDbContextFactory();
            return new ClientConsoleAggregationService(
                sp.GetRequiredService<ICompanyService>(),
                companyDb,
                sp.GetRequiredService<AppDbContextFactory>(),
                sp.GetRequiredService<IPayrollLiabilityService>(),
                new ClientHealthScoreService());
        });
        services.AddSingleton<IClientConsoleBulkActionDispatcher, ClientConsoleBulkActionDispatcher>();

        // Registered under its concrete type first so that StartApplicationShell can call
        // AttachMain.
        services.AddSingleton<NavigationService>();
        // Forwarding to the concrete registration makes INavigationService and NavigationService
        // resolve to one instance.
        services.AddSingleton<INavigationService>(sp => sp.GetRequiredService<NavigationService>());

        // One main window view model exists for the app, while each request for ShellHostPage
        // below yields a new page.
        services.AddSingleton<MainWindowViewModel>();
        services.AddTransient<ShellHostPage>();

        return services;
    }

    /// <summary>
    /// Repeated or concurrent calls return without doing anything once a start has succeeded. A
    /// failed start clears the guard so that a later call can try again.
    /// </summary>
    public static void StartApplicationShell(IServiceProvider services)
    {
        // CompareExchange writes 1 only when the flag holds 0 and returns the old value. The first
        // call sees 0 and goes on, while any other call sees 1 and returns.
        if (Interlocked.CompareExchange(ref _shellStarted, 1, 0) != 0)
            return;

        try
        {
            // The main view model is attached and App.Navigation is set before the first
            // NavigateTo call. Code run by that navigation can therefore rely on both being in
            // place.
            var navigation = services.GetRequiredService<NavigationService>();
            var shell = services.GetRequiredService<MainWindowViewModel>();
            navigation.AttachMain(shell);
            App.Navigation = navigation;

            // The update gate checks the sideload manifest, then routes to landing or login itself.
            navigation.NavigateTo<StartupUpdateGateViewModel>();
        }
        catch
        {
            // Resetting to 0 lets a later StartApplicationShell call retry. The bare throw
            // rethrows the original exception with its stack trace intact.
            Interlocked.Exchange(ref _shellStarted, 0);
            throw;
        }
    }

    /// <summary>
    /// Callers may invoke this from any thread, since both navigation calls are marshalled to the
    /// main thread.
    /// </summary>
    internal static async Task NavigateInitialExperienceAsync(NavigationService navigation, OnboardingStateService onboardingStateService)
    {
        try
        {
            // With ConfigureAwait(false), the rest of the method may run off the UI thread. This
            // is why each NavigateTo below goes through InvokeOnMainThreadAsync.
            OnboardingState state = await onboardingStateService.LoadAsync().ConfigureAwait(false);

            // A user goes to landing only when onboarding is incomplete and no account identity is
            // known. For example, a user with a known identity but half-finished onboarding goes
            // to login.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Check if onboarding is complete - if not, go to landing page for new users
                if (!OnboardingProgress.IsFullyOnboarded(state) && !OnboardingProgress.HasKnownAccountIdentity(state))
                {
                    // First-time or incomplete onboarding - show landing page
                    navigation.NavigateTo<LandingPageViewModel>();
                }
                else
                {
                    // Onboarding complete or has identity - show login
                    navigation.NavigateTo<LoginViewModel>();
                }
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any failure in loading state or in the first navigation is logged under this tag
            // before the landing fallback runs. If the fallback itself throws, that exception
            // reaches the caller.
            CrashLog.Write("StartupNavigation", ex);
            // If startup navigation fails, go to landing page (first-time user)
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                navigation.NavigateTo<LandingPageViewModel>();
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Starts with the three dedicated NC, SC and VA services, then adds one generic service per
    /// remaining catalog code. Except matches the codes without regard to case and also drops
    /// repeats. For example, a catalog of NC, TX, GA and tx yields five services: the three
    /// dedicated ones plus generic TX and GA. The dedicated three are included whether or not the
    /// catalog lists them.
    /// </summary>
    private static IStateTaxPaymentService[] BuildStateTaxPaymentServices() =>
        new IStateTaxPaymentService[]
        {
            new NcDorPaymentService(),
            new ScDorPaymentService(),
            new VaTaxPaymentService()
        }
        .Concat(StateComplianceCatalog.SupportedStateCodes
            .Except(new[] { "NC", "SC", "VA" }, StringComparer.OrdinalIgnoreCase)
            .Select(code => (IStateTaxPaymentService)new GenericStateTaxPaymentService(code)))
        .ToArray();

    /// <summary>
    /// Follows the same pattern for filing. The three dedicated filers come first, then one generic
    /// filer per other distinct supported code, compared without regard to case.
    /// </summary>
    private static IStateFilingService[] BuildStateFilingServices() =>
        new IStateFilingService[]
        {
            new NcDorFilingService(),
            new ScDorFilingService(),
            new VaTaxFilingService()
        }
        .Concat(StateComplianceCatalog.SupportedStateCodes
            .Except(new[] { "NC", "SC", "VA" }, StringComparer.OrdinalIgnoreCase)
            .Select(code => (IStateFilingService)new GenericStateFilingService(code)))
        .ToArray();
}
