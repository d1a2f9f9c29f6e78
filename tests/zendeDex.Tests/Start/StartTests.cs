using System.Diagnostics;
using Microsoft.Data.Sqlite;
using zendeDex.Services;
using zendeDex.Services.Onboarding;

namespace zendeDex.Tests.Start;

/// <summary>Starts the program through its host stand-in, as the README does, with a fresh HOME.</summary>
[Collection("Home")]
public class StartTests : IDisposable
{
    private readonly string? _previousHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zendeDex-start-" + Guid.NewGuid().ToString("N"))).FullName;

    public StartTests()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        // The saved identity goes where the app reads it, under Documents, which a real home has.
        Directory.CreateDirectory(Path.Combine(_home, "Documents"));
    }

    [Theory]
    [InlineData(false, "zendeDex.ViewModels.Landing.LandingPageViewModel")]
    [InlineData(true, "zendeDex.ViewModels.Onboarding.LoginViewModel")]
    public async Task First_screen_is_landing_for_a_new_user_and_login_for_a_known_account(bool knownAccount, string viewModel)
    {
        if (knownAccount)
        {
            var states = new OnboardingStateService(new SettingsService());
            var state = await states.LoadAsync();
            state.AccountFullName = "Ann Lee";
            state.StoreId = "HQ";
            state.AccountRegisteredOnServer = true;
            await states.SaveAsync(state);
        }

        var output = RunHost();

        Assert.Contains("Window page: zendeDex.ShellHostPage", output);
        Assert.Contains($"View model: {viewModel}", output);
        // The start created app.db with its tables and loaded the bundled tax tables into it.
        using var db = new SqliteConnection($"Data Source={Path.Combine(_home, "Documents", "zendeDex", "app.db")}");
        db.Open();
        using var count = db.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM TaxTables";
        Assert.True((long)count.ExecuteScalar()! > 0);
    }

    private string RunHost()
    {
        // The host is built beside the tests (a project reference) and runs from its own output
        // folder: tests/zendeDex.Tests/bin/<config>/<tfm> -> stubs/zendeDex.Host/bin/<config>/<tfm>.
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var host = Path.Combine(output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "zendeDex.Host", "bin", output.Parent.Name, output.Name, "zendeDex.Host.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{host}\" --seconds 3") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["HOME"] = _home;
        using var process = Process.Start(start)!;
        var errors = process.StandardError.ReadToEndAsync();
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text + errors.Result;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _previousHome);
        try { Directory.Delete(_home, recursive: true); } catch (IOException) { }
    }
}
