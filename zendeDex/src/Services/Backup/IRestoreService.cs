/*
 * Contract for reading, verifying and restoring backup files. ReadMetadataAsync and VerifyAsync
 * take a backup path and a passcode. IsSafetySnapshotBackup tells safety snapshot files apart, and
 * those files have their own read method, which takes only a zip path, and their own restore
 * method.
 */
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public interface IRestoreService
{
    Task<BackupManifest> ReadMetadataAsync(string backupFilePath, string passcode, CancellationToken cancellationToken = default);
    Task<BackupRestoreResult> RestoreAsync(BackupRestoreRequest request, CancellationToken cancellationToken = default);
    Task<BackupVerifyResult> VerifyAsync(string backupFilePath, string passcode, CancellationToken cancellationToken = default);
    bool IsSafetySnapshotBackup(string backupFilePath);
    Task<BackupManifest> ReadSafetySnapshotAsync(string zipPath, CancellationToken cancellationToken = default);
    Task<BackupRestoreResult> RestoreSafetySnapshotAsync(BackupRestoreRequest request, CancellationToken cancellationToken = default);
}
