namespace zendeDex.Tests.Company;

/// <summary>Points HOME at a fresh folder for one test class; settings, secrets and databases land there.</summary>
public abstract class TempHome : IDisposable
{
    private readonly string? _previousHome = Environment.GetEnvironmentVariable("HOME");

    protected TempHome()
    {
        Home = Path.Combine(Path.GetTempPath(), "zendeDex-tests-" + Guid.NewGuid().ToString("N"));
        // The folders a desktop has; without them the special-folder paths are empty.
        foreach (var folder in new[] { "Documents", ".config", ".local/share" })
            Directory.CreateDirectory(Path.Combine(Home, folder));
        Environment.SetEnvironmentVariable("HOME", Home);
    }

    protected string Home { get; }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _previousHome);
        try { Directory.Delete(Home, recursive: true); } catch (IOException) { }
    }
}
