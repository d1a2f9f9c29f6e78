/*
 * Declares company data upkeep: a cleanup preview and a cleanup run under one retention policy,
 * plus manual backups written to a directory the caller chooses.
 */
namespace zendeDex.Services.Maintenance;

public interface IDataMaintenanceService
{
    Task<DataMaintenancePreviewResult> BuildPreviewAsync(Guid companyId, DataMaintenanceRetentionPolicy policy, CancellationToken cancellationToken = default);
    Task<DataMaintenanceRunResult> RunCleanupAsync(Guid companyId, DataMaintenanceRetentionPolicy policy, bool vacuumAfterCleanup, CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers must always pass the app-database and settings-file flags; only the all-companies
    /// flag has a default, which is false.
    /// </summary>
    Task<ManualBackupResult> CreateManualBackupAsync(Guid companyId, string outputDirectory, bool includeAppDatabase, bool includeSettingsFile, bool includeAllCompanyDatabases = false, CancellationToken cancellationToken = default);
}
