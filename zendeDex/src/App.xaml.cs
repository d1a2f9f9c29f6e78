using zendeDex.Modules;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFW2;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFile.Nc;
using zendeDex.Services.EFile.Ssa;
using zendeDex.Services.EFile;
using zendeDex.Services.Forms1099.Fire;
using zendeDex.Services.Forms1099.Iris;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Reminders;
using zendeDex.Services.Security;
using zendeDex.Services.Subscription;
using zendeDex.Services.Sync;
using zendeDex.Services.Timeline;
using zendeDex.Services.Versioning;
using zendeDex.Services;

namespace zendeDex;

/// <summary>
/// The application: its resources, the services the code reads without DI, and the start that
/// opens the shell window.
/// </summary>
public partial class App : Application
{
    private readonly IServiceProvider _services;
    private Window? _window;
    private StartupLoadingPage? _loadingPage;

    public App(IServiceProvider services)
    {
        _services = services;
        // Loads the resources declared in App.xaml before any page is created.
        InitializeComponent();
    }

    /// <summary>
    /// Services, FeatureGate and PayrollSupportOpsService are typed non-null but hold null until
    /// assigned, so a read before that fails only on member access, with no compiler warning.
    /// </summary>
    public static IServiceProvider Services { get; set; } = null!;
    /// <summary>
    /// The nullable statics may stay null; readers have to check before use.
    /// </summary>
    public static INavigationService? Navigation { get; set; }
    public static FeatureGateService FeatureGate { get; set; } = null!;
    public static WorkspaceSubscriptionAccess? WorkspaceSubscription { get; set; }

    public static ITaxPaymentService? TaxPaymentService { get; set; }
    public static IEftpsCredentialStore? EftpsCredentialStore { get; set; }
    public static IPayrollSupportOpsService PayrollSupportOpsService { get; set; } = null!;
    public static IAddressAutocompleteService? AddressAutocompleteService { get; set; }
    public static ILiabilityReminderDispatcher? LiabilityReminderDispatcher { get; set; }
    public static IOfficialFormPdfPrefillService? OfficialFormPdfPrefillService { get; set; }

    public static IPdfExportService? PdfExportService { get; set; }
    public static ITaxTableReader? TaxTableReader { get; set; }
    public static IFormFieldMapService? FormFieldMapService { get; set; }

    public static IEFileTransmissionRepository? EFileTransmissionRepository { get; set; }
    public static IEFileSubmissionRepository? EFileSubmissionRepository { get; set; }
    public static ISnapshotService? SnapshotService { get; set; }

    public static ITimelineService? TimelineService { get; set; }
    public static IRollbackService? RollbackService { get; set; }
    public static SsaProductionSubmissionService? SsaProductionSubmissionService { get; set; }
    public static NcDorProductionService? NcDorProductionService { get; set; }
    public static SsaProductionService? SsaProductionService { get; set; }
    public static IrisSubmissionService? IrisSubmissionService { get; set; }
    public static IrisXmlGenerator? IrisXmlGenerator { get; set; }
    public static FireSubmissionService? FireSubmissionService { get; set; }
    public static FireFileGenerator? FireFileGenerator { get; set; }
    public static Forms1099DataMapper? Forms1099DataMapper { get; set; }
    public static W3SummaryService? W3SummaryService { get; set; }
    public static Efw2GeneratorService? Efw2GeneratorService { get; set; }
    public static EFileSubmissionService? EFileSubmissionService { get; set; }
    public static EFileErrorInterpreter? EFileErrorInterpreter { get; set; }
    public static MeFSecurityEnvelopeBuilder? MeFSecurityEnvelopeBuilder { get; set; }
    public static EFileComplianceLogger? EFileComplianceLogger { get; set; }
    public static EFilePackagingService? EFilePackagingService { get; set; }
    public static ISubmissionSimulatorService? SubmissionSimulatorService { get; set; }
    public static ITransmissionService? TransmissionService { get; set; }
    public static IEFileService? EFileService { get; set; }
    public static LockExpirationService? LockExpirationService { get; set; }
    public static ILockService? LockService { get; set; }
    public static IOfficialGovernmentFormPdfService? OfficialGovernmentFormPdfService { get; set; }
    public static IDataMaintenanceService? DataMaintenanceService { get; set; }

    public static CredentialVaultService? CredentialVaultService { get; set; }
    public static FilingReconciliationGateService? FilingReconciliationGateService { get; set; }

    public static DeviceHeartbeatService? DeviceHeartbeat { get; set; }

    public static MeFProductionSubmissionService? MeFProductionSubmissionService { get; set; }
    public static NcDorProductionSubmissionService? NcDorProductionSubmissionService { get; set; }

    public static ProviderPlatformServices? ProviderPlatform { get; set; }
    public static EFileAcknowledgmentService? EFileAcknowledgmentService { get; set; }
    public static ComplianceAggregationService? ComplianceAggregationService { get; set; }
    public static EFileAnalyticsService? EFileAnalyticsService { get; set; }

    /// <summary>
    /// The window first shows the loading page; the start (App.Start.cs) replaces it with the
    /// shell once the services are up.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
        // Kept in a field so StartAsync can report progress on it and show a start failure.
        _loadingPage = new StartupLoadingPage();
        // Kept so the start can replace the window's page with the shell host.
        _window = new Window(_loadingPage) { Title = "zendeDex" };
        return _window;
    }
}
