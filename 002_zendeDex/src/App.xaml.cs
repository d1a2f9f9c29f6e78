using zendeDex.Services;
using zendeDex.Services.Subscription;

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
    public static WorkspaceSubscriptionAccess? WorkspaceSubscription { get; set; }

    public static IEftpsCredentialStore? EftpsCredentialStore { get; set; }
    public static IAddressAutocompleteService? AddressAutocompleteService { get; set; }
    public static ITaxTableReader? TaxTableReader { get; set; }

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
