using zendeDex.Bootstrap;
using zendeDex.Services.Diagnostics;

namespace zendeDex.Tests.Company;

/// <summary>app.db under the test's HOME, created and upgraded by the program's own bootstrap.</summary>
internal static class TestDatabases
{
    public static AppDbContextFactory CreateAppFactory()
    {
        var factory = AppDatabaseBootstrap.Initialize(out _);
        AppDatabaseBootstrap.RunSchemaMigrations(factory);
        return factory;
    }
}
