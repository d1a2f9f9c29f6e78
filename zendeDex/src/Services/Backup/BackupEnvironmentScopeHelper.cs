using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

/// <summary>
/// Reads and writes AppSettings.AutoBackupEnvironmentScope ("CompanyOnly" or "AllEnvironments");
/// anything unrecognised reads as CompanyOnly.
/// </summary>
public static class BackupEnvironmentScopeHelper
{
    /// <summary>
    /// Trims and ignores case, and accepts both the persisted "AllEnvironments" and the enum name
    /// "FullEnvironment"; null, blank or any other text gives CompanyOnly.
    /// </summary>
    public static BackupEnvironmentScope Parse(string? value)
    {
        var text = value?.Trim();
        return string.Equals(text, "AllEnvironments", StringComparison.OrdinalIgnoreCase)
               || string.Equals(text, nameof(BackupEnvironmentScope.FullEnvironment), StringComparison.OrdinalIgnoreCase)
            ? BackupEnvironmentScope.FullEnvironment
            : BackupEnvironmentScope.CompanyOnly;
    }

    /// <summary>
    /// Writes only the two strings Parse recognises, so every value survives a round trip.
    /// </summary>
    public static string ToPersistedString(BackupEnvironmentScope scope)
        => scope == BackupEnvironmentScope.FullEnvironment ? "AllEnvironments" : "CompanyOnly";
}
