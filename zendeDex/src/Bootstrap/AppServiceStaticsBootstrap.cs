/*
 * Copies services from the dependency-injection container into static properties on App, and
 * builds the e-filing, year-end, recovery and provider object graphs by hand, so code that reads
 * App directly gets shared instances. Wire runs in two phases. First it reassigns container-backed
 * properties on every call. Then it builds a graph once, skipping it whenever
 * App.EFileTransmissionRepository is already set. Objects such as the compliance logger,
 * credential vault, submission repository, packaging service and the EFW-2 and 1099 mappers are
 * built once and handed to many consumers, while snapshot, provider and reminder-event wiring each
 * carry their own once-only guard.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Modules;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.EFile;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFile.Nc;
using zendeDex.Services.EFile.Ssa;
using zendeDex.Services.EFW2;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Forms1099.Fire;
using zendeDex.Services.Forms1099.Iris;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Payments;
using zendeDex.Services.Payroll;
using zendeDex.Services.Recovery;
using zendeDex.Services.Reminders;
using zendeDex.Services.Security;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;
using NcDorPaymentService = zendeDex.Services.StateTax.NcDorPaymentService;
using zendeDex.Services.Timeline;
using zendeDex.Services.Ui;
using zendeDex.Services.Versioning;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.Bootstrap;

/// <summary>
/// Wires the static <see cref="App"/> singleton-style services (used many places without DI) from the dependency-injection container.
/// </summary>
public static class AppServiceStaticsBootstrap
{
    // One-time latch; guards against the dispatcher event being wired multiple times if Wire() is called repeatedly.
    private static bool _liabilityReminderEventsWired;

    /// <summary>
    /// Every GetRequiredService call throws if its type is not registered, so a missing
    /// registration stops wiring partway: properties assigned before that point stay set and later
    /// ones keep their previous values.
    /// </summary>
    public static void Wire(IServiceProvider services)
    {
        // Shared services run first, so the lock expiration start and the reminder event
        // subscription happen even on calls that return early below.
        WireSharedServices(services);
        App.PdfExportService = services.GetRequiredService<IPdfExportService>();
        App.TaxTableReader = services.GetRequiredService<ITaxTableReader>();
        App.FormFieldMapService = services.GetRequiredService<IFormFieldMapService>();
        App.EFileService = services.GetRequiredService<IEFileService>();
        App.TransmissionService = services.GetRequiredService<ITransmissionService>();
        App.SubmissionSimulatorService = services.GetRequiredService<ISubmissionSimulatorService>();

        // The transmission repository marks the hand-built graph as done. Once it is set, a
        // repeated call refreshes only the container-backed properties above and returns.
        if (App.EFileTransmissionRepository != null)
        {
            return;
        }

        IDbContextFactory<AppDbContext> appDbContextFactory = services.GetRequiredService<IDbContextFactory<AppDbContext>>();
        ISettingsService settingsService = services.GetRequiredService<ISettingsService>();
        ICompanyService companyService = services.GetRequiredService<ICompanyService>();
        IReportService reportService = services.GetRequiredService<IReportService>();
        ICompanyDbContextFactory companyDbContextFactory = services.GetRequiredService<ICompanyDbContextFactory>();
        IRecoveryLogService recoveryLogService = services.GetRequiredService<IRecoveryLogService>();
        var repository = new EFileTransmissionRepository(appDbContextFactory);
        App.EFileTransmissionRepository = repository;
        // The packaging service receives the same repository instance stored on
        // App.EFileTransmissionRepository, so both refer to one object.
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(reportService), new EFileXmlGenerator(), repository);
        App.EFilePackagingService = packaging;
        // This one submission repository backs analytics, submission, acknowledgment and all three
        // production submission services below.
        var submissionRepo = new EFileSubmissionRepository(appDbContextFactory);
        App.EFileSubmissionRepository = submissionRepo;
        App.EFileAnalyticsService = new EFileAnalyticsService(submissionRepo);
        App.ComplianceAggregationService = new ComplianceAggregationService(appDbContextFactory);
        var complianceLogger = new EFileComplianceLogger();
        App.EFileComplianceLogger = complianceLogger;
        // Log cleanup is started without awaiting and its task is discarded, so wiring continues
        // at once and any exception the task ends with is not observed here.
        _ = complianceLogger.CleanupOldLogsAsync();
        // This vault and the compliance logger above are passed to the SSA, NC DOR and MeF
        // production services, so they all share one instance of each.
        CredentialVaultService credentialVaultService = new CredentialVaultService(complianceLogger);
        App.CredentialVaultService = credentialVaultService;
        App.MeFSecurityEnvelopeBuilder = new MeFSecurityEnvelopeBuilder();
        // One error mapper is shared by the interpreter, acknowledgment handling and MeF
        // production submission, so they all read errors through the same mapping.
        var errorMapper = new EFileErrorMapper();
        App.EFileErrorInterpreter = new EFileErrorInterpreter(errorMapper);
        App.EFileSubmissionService = new EFileSubmissionService(submissionRepo, packaging);
        App.EFileAcknowledgmentService = new EFileAcknowledgmentService(submissionRepo, errorMapper);
        // The gate takes both the per-company and app-level context factories. It is given to MeF
        // and NC DOR production submission, but not to SSA production submission.
        var filingReconciliationGateService = new FilingReconciliationGateService(
            companyDbContextFactory,
            appDbContextFactory);
        App.FilingReconciliationGateService = filingReconciliationGateService;
        var efw2Mapper = new Efw2PayrollMapper(
            companyService,
            services.GetRequiredService<IYearEndSummaryService>());
        var efw2Generator = new Efw2GeneratorService(efw2Mapper);
        App.Efw2GeneratorService = efw2Generator;

        // W-3 summary built on the same EFW-2 wage mapper so totals always agree with the W-2/EFW2 files.
        App.W3SummaryService = new W3SummaryService(efw2Mapper);

        // One 1099 mapper feeds both the FIRE file generator and the IRIS XML generator, and the
        // IRIS pieces are later handed to the provider platform as its legacy IRIS services.
        var forms1099DataMapper = new Forms1099DataMapper(
            companyService,
            services.GetRequiredService<IYearEnd1099SummaryService>());
        App.Forms1099DataMapper = forms1099DataMapper;
        App.FireFileGenerator = new FireFileGenerator(forms1099DataMapper);
        App.FireSubmissionService = new FireSubmissionService();
        App.IrisXmlGenerator = new IrisXmlGenerator(forms1099DataMapper);
        App.IrisSubmissionService = new IrisSubmissionService();
        // SSA production reuses the EFW-2 generator built above and must exist before
        // SsaProductionSubmissionService, which takes it as a dependency.
        var ssaProductionService = new SsaProductionService(
            credentialVaultService,
            efw2Generator,
            settingsService,
            complianceLogger);
        App.SsaProductionService = ssaProductionService;
        var ncDorProductionService = new NcDorProductionService(
            credentialVaultService,
            settingsService,
            complianceLogger);
        App.NcDorProductionService = ncDorProductionService;
        // MeF production reads App.MeFSecurityEnvelopeBuilder, so the assignment of that builder
        // earlier in this method has to come first.
        App.MeFProductionSubmissionService = new MeFProductionSubmissionService(
            submissionRepo,
            packaging,
            settingsService,
            credentialVaultService,
            App.MeFSecurityEnvelopeBuilder,
            errorMapper,
            complianceLogger,
            filingReconciliationGateService);
        App.SsaProductionSubmissionService = new SsaProductionSubmissionService(
            submissionRepo,
            settingsService,
            credentialVaultService,
            ssaProductionService,
            complianceLogger);
        App.NcDorProductionSubmissionService = new NcDorProductionSubmissionService(
            submissionRepo,
            packaging,
            settingsService,
            ncDorProductionService,
            complianceLogger,
            filingReconciliationGateService);

        // Snapshot/rollback services are constructed here after EF factories exist, not via the generic container.
        if (App.SnapshotService == null)
        {
            // Rollback and timeline receive this same snapshot instance, so all three are created
            // together in this branch and are left unchanged once App.SnapshotService is set.
            var snapshotSvc = new SnapshotService(
                appDbContextFactory,
                companyDbContextFactory,
                settingsService,
                recoveryLogService,
                companyService);
            App.SnapshotService = snapshotSvc;
            App.RollbackService = new RollbackService(
                appDbContextFactory,
                companyDbContextFactory,
                settingsService,
                companyService,
                snapshotSvc,
                recoveryLogService);
            App.TimelineService = new TimelineService(
                appDbContextFactory,
                companyDbContextFactory,
                snapshotSvc);
        }

        if (App.ProviderPlatform == null)
        {
            // ProviderServices graph is composed here as one value object.
            ITaxPaymentService taxPaymentServiceForProviders = services.GetRequiredService<ITaxPaymentService>();
            // Settings are loaded by blocking on the task, which holds whatever thread called Wire
            // until the load completes. The loaded value is passed to the provider platform once,
            // at registration.
            AppSettings appSettingsSnapshot = settingsService.LoadAsync().GetAwaiter().GetResult();
            // The registration mixes container services, objects built above and fresh instances.
            // The same tax payment service is passed directly and also inside EftpsPaymentService.
            // The NC and SC payment services created here are separate from those in
            // BuildStateTaxPaymentServices.
            App.ProviderPlatform = ProviderPlatformHost.Register(new ProviderPlatformRegistration
            {
                CompanyDbFactory = companyDbContextFactory,
                CompanyService = companyService,
                EmployeeService = services.GetRequiredService<IEmployeeService>(),
                PrenoteService = services.GetRequiredService<IPrenoteService>(),
                SettingsService = settingsService,
                PayrollReadinessService = new PayrollReadinessService(),
                ReportService = reportService,
                TaxSyncService = services.GetRequiredService<ITaxSyncService>(),
                TaxPaymentService = taxPaymentServiceForProviders,
                EftpsPaymentService = new EftpsPaymentService(appDbContextFactory, taxPaymentServiceForProviders, companyService),
                Efw2GeneratorService = efw2Generator,
                W3SummaryService = App.W3SummaryService,
                LegacyIrisXmlGenerator = App.IrisXmlGenerator,
                LegacyIrisSubmissionService = App.IrisSubmissionService,
                MefProductionSubmissionService = App.MeFProductionSubmissionService,
                NcDorFilingService = new NcDorFilingService(),
                ScDorFilingService = new ScDorFilingService(),
                NcDorPaymentService = new NcDorPaymentService(),
                ScDorPaymentService = new ScDorPaymentService(),
                StateTaxPaymentServices = BuildStateTaxPaymentServices(),
                CredentialVaultService = credentialVaultService,
                AppSettings = appSettingsSnapshot
            });
        }
    }

    /// <summary>
    /// Runs on every Wire call, so these properties are reassigned from the container each time.
    /// With singleton registrations that yields the same objects again; with other lifetimes it may
    /// yield new ones.
    /// </summary>
    private static void WireSharedServices(IServiceProvider services)
    {
        App.DataMaintenanceService = services.GetRequiredService<IDataMaintenanceService>();
        App.TaxPaymentService = services.GetRequiredService<ITaxPaymentService>();
        App.EftpsCredentialStore = services.GetRequiredService<IEftpsCredentialStore>();
        App.PayrollSupportOpsService = services.GetRequiredService<IPayrollSupportOpsService>();
        App.AddressAutocompleteService = services.GetRequiredService<IAddressAutocompleteService>();
        App.LiabilityReminderDispatcher = services.GetRequiredService<ILiabilityReminderDispatcher>();
        App.OfficialGovernmentFormPdfService = services.GetRequiredService<IOfficialGovernmentFormPdfService>();
        App.OfficialFormPdfPrefillService = services.GetRequiredService<IOfficialFormPdfPrefillService>();
        App.LockService = services.GetRequiredService<Services.Sync.ILockService>();
        // Start is called only when no expiration service is stored yet, so repeated wiring does
        // not start another one; Start runs before the instance is published on App.
        if (App.LockExpirationService == null)
        {
            Services.Sync.LockExpirationService svc = services.GetRequiredService<Services.Sync.LockExpirationService>();
            svc.Start();
            App.LockExpirationService = svc;
        }

        // Event wiring comes last, after App.LiabilityReminderDispatcher is already assigned
        // above.
        WireLiabilityReminderEvents(services);
    }

    /// <summary>
    /// Subscribes a user prompt to the dispatcher's out-of-credit event at most once per process.
    /// </summary>
    private static void WireLiabilityReminderEvents(IServiceProvider services)
    {
        if (_liabilityReminderEventsWired)
        {
            return;
        }

        // Only the concrete dispatcher exposes the event. If the container returns another
        // implementation, the method exits without setting the latch, so a later call checks
        // again.
        if (services.GetRequiredService<ILiabilityReminderDispatcher>() is not LiabilityReminderDispatcher liabilityReminderDispatcher)
        {
            return;
        }

        // The latch is set before subscribing, so a repeated call cannot attach a second handler
        // and show duplicate prompts.
        _liabilityReminderEventsWired = true;
        liabilityReminderDispatcher.OutOfCreditDetected += (_, e) =>
        {
            // The dialog and launcher run on the main thread whichever thread raises the event.
            // BeginInvokeOnMainThread queues the work without waiting, so the event raiser is not
            // blocked by the dialog.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A blank or whitespace message shows the notice alone. For example, "Balance
                    // is 0" becomes "Balance is 0", a blank line, then the notice.
                    string body = string.IsNullOrWhiteSpace(e.Message)
                        ? zendeDex.Resources.Strings.AppResources.SmsCredits_OutOfCreditNotice
                        : e.Message + "\n\n" + zendeDex.Resources.Strings.AppResources.SmsCredits_OutOfCreditNotice;
                    bool yes = await UiDialogHelper.ShowYesNoAsync(
                        zendeDex.Resources.Strings.AppResources.SmsCredits_SectionTitle,
                        body,
                        "Yes",
                        "No");
                    // The browser opens only on Yes with a non-blank URL. A malformed URL makes
                    // the Uri constructor throw, which the catch below absorbs like a dialog
                    // failure.
                    if (yes && !string.IsNullOrWhiteSpace(e.PurchaseUrl))
                    {
                        await Launcher.Default.OpenAsync(new Uri(e.PurchaseUrl));
                    }
                }
                catch
                {
                    // Ignore dialog/launch failures to avoid disrupting the main flow.
                }
            });
        };
    }

    /// <summary>
    /// Dedicated NC, SC and VA services come first, even if those codes are not in the catalog,
    /// followed by one generic service per other supported code. Except compares case-insensitively
    /// and yields each code once, keeping its first spelling. For example, codes NC, ga, TX, GA
    /// produce NC, SC and VA services, then generic services for "ga" and "TX".
    /// </summary>
    private static IStateTaxPaymentService[] BuildStateTaxPaymentServices()
    {
        return
        [
            new NcDorPaymentService(),
            new ScDorPaymentService(),
            new VaTaxPaymentService(),
            .. StateComplianceCatalog.SupportedStateCodes
                .Except(["NC", "SC", "VA"], StringComparer.OrdinalIgnoreCase)
                .Select(code => (IStateTaxPaymentService)new GenericStateTaxPaymentService(code))
        ];
    }
}
