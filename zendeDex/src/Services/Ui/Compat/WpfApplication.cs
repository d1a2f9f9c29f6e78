namespace zendeDex.Services.Ui.Compat;

/// <summary>
/// Compatibility shim so WPF shutdown callers map to MAUI app lifecycle.
/// </summary>
public sealed class WpfApplication
{
    /// <summary>
    /// A single shared instance, so WPF-style Current calls keep working.
    /// </summary>
    public static WpfApplication Current { get; } = new();

    private static readonly System.Windows.Window MainWindowStub = new();

    public System.Windows.Window MainWindow => MainWindowStub;

    /// <summary>
    /// Returns a new snapshot on each access; it is empty when there is no MAUI application.
    /// </summary>
    public IReadOnlyList<object> Windows =>
        Application.Current?.Windows.Cast<object>().ToList() ?? [];

    public System.Windows.Threading.Dispatcher? Dispatcher => System.Windows.Threading.Dispatcher.CurrentDispatcher;

    public void Shutdown()
    {
        // A no-op when no lifecycle service is set.
        UiServiceLocator.Lifecycle?.ShutdownApplication();
    }
}
