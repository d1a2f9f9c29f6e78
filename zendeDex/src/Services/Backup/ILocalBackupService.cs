/*
 * Contract for local backups: create from a request, list a company's backup history, create from
 * options, and restore from an archive. LocalBackupService implements it.
 */
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public interface ILocalBackupService
{
    Task<BackupCreateResult> CreateLocalBackupAsync(BackupCreateRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<BackupMetadata>> GetHistoryAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<BackupCreateResult> CreateBackupAsync(BackupCreateOptions options, CancellationToken cancellationToken = default);
    Task<BackupRestoreResult> RestoreFromArchiveAsync(BackupRestoreContext context, CancellationToken cancellationToken = default);
}
