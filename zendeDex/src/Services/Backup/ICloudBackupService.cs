/*
 * Contract for cloud backup storage addressed in two ways, by company id and by store id.
 * UploadAsync sends one backup file with its metadata and a retention count. Listing returns
 * metadata, and downloading a backup id into a destination directory returns a string.
 */
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public interface ICloudBackupService
{
    Task UploadAsync(
        Guid companyId,
        string filePath,
        BackupMetadata metadata,
        int retentionCount,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<BackupMetadata>> ListAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<string> DownloadAsync(Guid companyId, Guid backupId, string destinationDirectory,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<BackupMetadata>> ListByStoreAsync(string storeId,
        CancellationToken cancellationToken = default);
    Task<string> DownloadByStoreAsync(string storeId, Guid backupId, string destinationDirectory,
        CancellationToken cancellationToken = default);
}
