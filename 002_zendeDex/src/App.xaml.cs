using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.Reminders;
using zendeDex.Services.Subscription;
using zendeDex.Services.Versioning;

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
        InitializeComponent();
    }

    public static IServiceProvider Services { get; set; } = null!;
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

    /// <summary>
    /// The window first shows the loading page; the start (App.Start.cs) replaces it with the
    /// shell once the services are up.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
        _loadingPage = new StartupLoadingPage();
        _window = new Window(_loadingPage) { Title = "zendeDex" };
        return _window;
    }
}
