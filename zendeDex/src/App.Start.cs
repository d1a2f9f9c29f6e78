using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Database;
using zendeDex.Services.Diagnostics;

namespace zendeDex;

public partial class App
{
    protected override void OnStart()
    {
        base.OnStart();
        _ = StartAsync();
    }

    /// <summary>
    /// The UI locator is wired before anything can show a dialog; the schema migrations run after
    /// the database is created and before the services (and the tax-table load) touch it; the
    /// shell starts once App.Services and the statics are set.
    /// </summary>
    private async Task StartAsync()
    {
        try
        {
            ServiceRegistrationExtensions.WireUiServiceLocator(_services);
            _loadingPage?.SetStatus("Preparing the database…");
            await Task.Run(() => AppDatabaseBootstrap.RunSchemaMigrations(
                _services.GetRequiredService<AppDbContextFactory>()));
            _loadingPage?.SetStatus("Loading services…");
            await ServiceRegistrationExtensions.InitializeAppServicesAsync(_services);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                NavigationServiceRegistration.StartApplicationShell(_services);
                if (_window is not null)
                    _window.Page = _services.GetRequiredService<ShellHostPage>();
            });
        }
        catch (Exception ex)
        {
            CrashLog.Write("App.Start", ex);
            await MainThread.InvokeOnMainThreadAsync(() => _loadingPage?.ShowError($"Start failed: {ex.Message}"));
        }
    }
}
