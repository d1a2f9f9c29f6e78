using zendeDex.Database;

namespace zendeDex.Services.Portal;

/// <summary>Where the employee/vendor portal lives: its SQLite file next to app.db and its web address.</summary>
public static class PortalPathHelper
{
    public static string GetPortalDatabaseFilePath()
        => Path.Combine(Path.GetDirectoryName(DatabasePathHelper.GetDatabaseFilePath())!, "portal.db");

    /// <summary>The Payroll Portal base URL from settings (no trailing slash); empty when not set.</summary>
    public static string GetPortalBaseUrl()
    {
        var settings = new SettingsService().LoadAsync().GetAwaiter().GetResult();
        return (settings.PortalBackupApiBaseUrl ?? string.Empty).Trim().TrimEnd('/');
    }
}
