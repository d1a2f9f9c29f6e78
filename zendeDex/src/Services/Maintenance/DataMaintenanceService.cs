/*
 * Works out per-company data retention: it counts or deletes rows older than a per-table cutoff,
 * can compact the SQLite file afterwards, and packs company and app database files, settings and a
 * manifest into a zip backup. The preview and the cleanup use the same table, date column and
 * cutoff formula, so a preview shows what a cleanup run at about the same time would remove. Both
 * send each table's query through a helper that turns a thrown exception into a zero-row item with
 * a note, so one failing table does not stop the others. The service keeps no state between calls
 * except the context factory, and each public method opens and disposes its own context.
 */
using System.IO.Compression;
using System.Data.Common;
using System.IO;
using zendeDex.Database;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Maintenance;

public sealed class DataMaintenanceService : IDataMaintenanceService
{
    /// <summary>
    /// Gives a new context for the given company id; the public methods dispose the context they
    /// create.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public DataMaintenanceService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    public async Task<DataMaintenancePreviewResult> BuildPreviewAsync(Guid companyId, DataMaintenanceRetentionPolicy policy, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var items = new List<DataMaintenancePreviewItem>();

        // Math.Max(1, days) keeps a retention of zero or below from giving a cutoff of "now", so
        // at least the last day is kept. For example, 90 means rows strictly older than UtcNow
        // minus 90 days. The item still reports the raw policy value as RetentionDays.
        var auditCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.AuditTrailRetentionDays));
        var employeeAuditCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.EmployeeAuditRetentionDays));
        var printedCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.PrintedHistoryRetentionDays));
        var snapshotCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.TaxSnapshotRetentionDays));
        var rulesetCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.TaxRulesetRetentionDays));

        // Counts run one after another because a single DbContext cannot run operations at the
        // same time. The lambda puts off the query until the helper's try block runs, so an error
        // such as a missing table is caught there.
        items.Add(await BuildCountItemAsync("AuditTrailEntries", policy.AuditTrailRetentionDays, auditCutoff,
            () => db.AuditTrailEntries.CountAsync(x => x.TimestampUtc < auditCutoff, cancellationToken)));

        items.Add(await BuildCountItemAsync("EmployeeAuditLogs", policy.EmployeeAuditRetentionDays, employeeAuditCutoff,
            () => db.EmployeeAuditLogs.CountAsync(x => x.Timestamp < employeeAuditCutoff, cancellationToken)));

        // Printed check and pay stub histories share one retention setting and one cutoff.
        items.Add(await BuildCountItemAsync("PrintedCheckHistories", policy.PrintedHistoryRetentionDays, printedCutoff,
            () => db.PrintedCheckHistories.CountAsync(x => x.PrintedAt < printedCutoff, cancellationToken)));

        items.Add(await BuildCountItemAsync("PrintedPayStubHistories", policy.PrintedHistoryRetentionDays, printedCutoff,
            () => db.PrintedPayStubHistories.CountAsync(x => x.PrintedAt < printedCutoff, cancellationToken)));

        items.Add(await BuildCountItemAsync("PayrollTaxComputationSnapshots", policy.TaxSnapshotRetentionDays, snapshotCutoff,
            () => db.PayrollTaxComputationSnapshots.CountAsync(x => x.CapturedAtUtc < snapshotCutoff, cancellationToken)));

        items.Add(await BuildCountItemAsync("PayrollTaxRulesetVersions", policy.TaxRulesetRetentionDays, rulesetCutoff,
            () => db.PayrollTaxRulesetVersions.CountAsync(x => x.CapturedAtUtc < rulesetCutoff, cancellationToken)));

        // Skipped tables add 0 to the total.
        return new DataMaintenancePreviewResult
        {
            Items = items,
            TotalRowsToDelete = items.Sum(x => x.RowsToDelete)
        };
    }

    public async Task<DataMaintenanceRunResult> RunCleanupAsync(Guid companyId, DataMaintenanceRetentionPolicy policy, bool vacuumAfterCleanup, CancellationToken cancellationToken = default)
    {
        var dbPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
        // A missing database file is reported as zero bytes before cleanup.
        var beforeBytes = File.Exists(dbPath) ? new FileInfo(dbPath).Length : 0L;

        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var deleted = new List<DataMaintenancePreviewItem>();
        // Cutoffs are computed again from the current time, so rows right at the edge can differ
        // from an earlier preview.
        var auditCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.AuditTrailRetentionDays));
        var employeeAuditCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.EmployeeAuditRetentionDays));
        var printedCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.PrintedHistoryRetentionDays));
        var snapshotCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.TaxSnapshotRetentionDays));
        var rulesetCutoff = DateTime.UtcNow.AddDays(-Math.Max(1, policy.TaxRulesetRetentionDays));

        // ExecuteDeleteAsync sends one set-based DELETE per table, without loading entities or
        // using the change tracker. No transaction wraps the six calls here, so if a later table
        // fails, deletes already done on earlier tables remain.
        deleted.Add(await ExecuteDeleteItemAsync("AuditTrailEntries", policy.AuditTrailRetentionDays, auditCutoff,
            () => db.AuditTrailEntries.Where(x => x.TimestampUtc < auditCutoff).ExecuteDeleteAsync(cancellationToken)));

        deleted.Add(await ExecuteDeleteItemAsync("EmployeeAuditLogs", policy.EmployeeAuditRetentionDays, employeeAuditCutoff,
            () => db.EmployeeAuditLogs.Where(x => x.Timestamp < employeeAuditCutoff).ExecuteDeleteAsync(cancellationToken)));

        deleted.Add(await ExecuteDeleteItemAsync("PrintedCheckHistories", policy.PrintedHistoryRetentionDays, printedCutoff,
            () => db.PrintedCheckHistories.Where(x => x.PrintedAt < printedCutoff).ExecuteDeleteAsync(cancellationToken)));

        deleted.Add(await ExecuteDeleteItemAsync("PrintedPayStubHistories", policy.PrintedHistoryRetentionDays, printedCutoff,
            () => db.PrintedPayStubHistories.Where(x => x.PrintedAt < printedCutoff).ExecuteDeleteAsync(cancellationToken)));

        deleted.Add(await ExecuteDeleteItemAsync("PayrollTaxComputationSnapshots", policy.TaxSnapshotRetentionDays, snapshotCutoff,
            () => db.PayrollTaxComputationSnapshots.Where(x => x.CapturedAtUtc < snapshotCutoff).ExecuteDeleteAsync(cancellationToken)));

        deleted.Add(await ExecuteDeleteItemAsync("PayrollTaxRulesetVersions", policy.TaxRulesetRetentionDays, rulesetCutoff,
            () => db.PayrollTaxRulesetVersions.Where(x => x.CapturedAtUtc < rulesetCutoff).ExecuteDeleteAsync(cancellationToken)));

        var vacuumApplied = false;
        if (vacuumAfterCleanup)
        {
            // The TRUNCATE checkpoint writes WAL pages into the main file and empties the WAL,
            // then VACUUM rebuilds the main file to free unused pages. Unlike the deletes, an
            // exception here is not caught and goes to the caller.
            await db.Database.ExecuteSqlRawAsync("PRAGMA wal_checkpoint(TRUNCATE);", cancellationToken);
            await db.Database.ExecuteSqlRawAsync("VACUUM;", cancellationToken);
            vacuumApplied = true;
        }

        // If the file is gone afterwards, the "before" size is reused, so the reported change is
        // zero.
        var afterBytes = File.Exists(dbPath) ? new FileInfo(dbPath).Length : beforeBytes;

        return new DataMaintenanceRunResult
        {
            DeletedByTable = deleted,
            TotalRowsDeleted = deleted.Sum(x => x.RowsToDelete),
            VacuumApplied = vacuumApplied,
            DatabaseBytesBefore = beforeBytes,
            DatabaseBytesAfter = afterBytes
        };
    }

    public async Task<ManualBackupResult> CreateManualBackupAsync(Guid companyId, string outputDirectory, bool includeAppDatabase, bool includeSettingsFile, bool includeAllCompanyDatabases = false, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked here and by the manifest write only; the file copies and zip
        // creation do not observe it.
        cancellationToken.ThrowIfCancellationRequested();

        // A blank or whitespace directory falls back to Documents/zendeDex/MaintenanceBackups; any
        // other value is trimmed and used as given.
        var root = string.IsNullOrWhiteSpace(outputDirectory)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "MaintenanceBackups")
            : outputDirectory.Trim();

        Directory.CreateDirectory(root);

        // The timestamp has one-second resolution, so two backups with the same scope in the same
        // second get the same archive name, and the later one replaces the earlier.
        var stamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
        var companyScope = includeAllCompanyDatabases ? "manual_backup_fullenv" : $"manual_backup_{companyId:N}";
        var archiveName = companyScope + "_" + stamp + ".zip";
        var archivePath = Path.Combine(root, archiveName);

        // A staging folder with a random GUID keeps concurrent backups apart; the finally block
        // removes it.
        var tempRoot = Path.Combine(Path.GetTempPath(), "zendeDex_maintenance_backup_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempRoot);

        try
        {
            var dataDir = Path.Combine(tempRoot, "data");
            Directory.CreateDirectory(dataDir);

            var destinationCompanyDatabaseCount = 0;

            if (includeAllCompanyDatabases)
            {
                // Full-environment mode finds the company database folder from the current
                // company's path and copies every top-level company_*.db there, each with its own
                // sidecar files. If that folder does not exist, nothing is copied and the count
                // stays 0.
                var companyDbPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
                var companyDbDirectory = Path.GetDirectoryName(companyDbPath);

                if (!string.IsNullOrWhiteSpace(companyDbDirectory) && Directory.Exists(companyDbDirectory))
                {
                    var companyDbFiles = Directory.GetFiles(companyDbDirectory, "company_*.db", SearchOption.TopDirectoryOnly);

                    foreach (var sourceCompanyDbPath in companyDbFiles)
                    {
                        var fileName = Path.GetFileName(sourceCompanyDbPath);
                        if (string.IsNullOrWhiteSpace(fileName))
                        {
                            continue;
                        }

                        CopyDbWithWalAndShm(sourceCompanyDbPath, Path.Combine(dataDir, fileName));
                        destinationCompanyDatabaseCount++;
                    }
                }
            }
            else
            {
                var companyDbPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
                // Single-company mode stores the database as company_{id:N}.db. The count is set
                // to 1 regardless of whether the copy helper found a source file.
                CopyDbWithWalAndShm(companyDbPath, Path.Combine(dataDir, $"company_{companyId:N}.db"));
                destinationCompanyDatabaseCount = 1;
            }

            if (includeAppDatabase)
            {
                var appDbPath = DatabasePathHelper.GetDatabaseFilePath();
                // The application database is stored under the fixed name app.db next to the
                // company files.
                CopyDbWithWalAndShm(appDbPath, Path.Combine(dataDir, "app.db"));
            }

            if (includeSettingsFile)
            {
                // Settings are always read from the Documents location, whatever the output
                // directory. Both the settings file and the secrets-helper call are skipped when
                // that file is absent.
                var settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "settings.json");
                if (File.Exists(settingsPath))
                {
                    var settingsDir = Path.Combine(tempRoot, "settings");
                    Directory.CreateDirectory(settingsDir);
                    File.Copy(settingsPath, Path.Combine(settingsDir, "settings.json"), true);
                    Services.Security.LocalUserSecretsStore.TryCopySecretsIntoBackupSettingsFolder(settingsDir);
                }
            }

            var manifestPath = Path.Combine(tempRoot, "manifest.txt");
            // The manifest uses CRLF line endings and records the options, the number of company
            // databases, and the machine and user names.
            var manifest =
                $"Manual backup created by Data Maintenance Center\r\n" +
                $"CompanyId: {companyId:D}\r\n" +
                $"CreatedAtUtc: {DateTime.UtcNow:O}\r\n" +
                $"IncludeAppDatabase: {includeAppDatabase}\r\n" +
                $"IncludeSettingsFile: {includeSettingsFile}\r\n" +
                $"FullEnvironmentMode: {includeAllCompanyDatabases}\r\n" +
                $"IncludedCompanyDatabases: {destinationCompanyDatabaseCount}\r\n" +
                $"Machine: {Environment.MachineName}\r\nUser: {Environment.UserName}";
            await File.WriteAllTextAsync(manifestPath, manifest, cancellationToken);

            // ZipFile.CreateFromDirectory throws if the target archive already exists, so a
            // leftover file with the same name is removed first.
            if (File.Exists(archivePath))
            {
                File.Delete(archivePath);
            }

            // With includeBaseDirectory false, the zip root holds data/, settings/ when present,
            // and manifest.txt directly.
            ZipFile.CreateFromDirectory(tempRoot, archivePath, CompressionLevel.Optimal, includeBaseDirectory: false);

            var fileInfo = new FileInfo(archivePath);

            return new ManualBackupResult
            {
                BackupFilePath = archivePath,
                CreatedAtUtc = DateTime.UtcNow,
                FileSizeBytes = fileInfo.Length
            };
        }
        finally
        {
            // Errors during cleanup are swallowed so that a locked temp file cannot replace the
            // backup result or hide an exception already thrown in the try block.
            try
            {
                if (Directory.Exists(tempRoot))
                {
                    Directory.Delete(tempRoot, recursive: true);
                }
            }
            catch
            {
                // best-effort cleanup
            }
        }
    }

    /// <summary>
    /// Copies a SQLite file together with any -wal and -shm files next to it, so committed pages
    /// still held in the WAL travel with the main file. A missing source is skipped silently, and
    /// missing sidecar files are simply not copied. Existing targets are overwritten.
    /// </summary>
    private static void CopyDbWithWalAndShm(string sourceDbPath, string targetDbPath)
    {
        if (!File.Exists(sourceDbPath))
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(targetDbPath)!);
        File.Copy(sourceDbPath, targetDbPath, overwrite: true);

        var walPath = sourceDbPath + "-wal";
        var shmPath = sourceDbPath + "-shm";

        if (File.Exists(walPath))
        {
            File.Copy(walPath, targetDbPath + "-wal", overwrite: true);
        }

        if (File.Exists(shmPath))
        {
            File.Copy(shmPath, targetDbPath + "-shm", overwrite: true);
        }
    }

    /// <summary>
    /// Builds a preview item from a count query. Any exception, including cancellation, is caught
    /// and turned into a zero-row item whose Notes start with "Skipped: ", so BuildPreviewAsync
    /// never fails because of one table.
    /// </summary>
    private static async Task<DataMaintenancePreviewItem> BuildCountItemAsync(string tableName, int retentionDays, DateTime cutoffUtc, Func<Task<int>> countQuery)
    {
        try
        {
            var value = await countQuery();
            return new DataMaintenancePreviewItem
            {
                TableName = tableName,
                RetentionDays = retentionDays,
                CutoffUtc = cutoffUtc,
                RowsToDelete = value
            };
        }
        catch (Exception ex)
        {
            return new DataMaintenancePreviewItem
            {
                TableName = tableName,
                RetentionDays = retentionDays,
                CutoffUtc = cutoffUtc,
                RowsToDelete = 0,
                Notes = "Skipped: " + ex.Message
            };
        }
    }

    /// <summary>
    /// Has the same shape as BuildCountItemAsync, but the delegate performs the delete.
    /// RowsToDelete here holds the number of rows the DELETE reported as removed, and a failure
    /// becomes a zero-row "Skipped" item.
    /// </summary>
    private static async Task<DataMaintenancePreviewItem> ExecuteDeleteItemAsync(string tableName, int retentionDays, DateTime cutoffUtc, Func<Task<int>> deleteAction)
    {
        try
        {
            var value = await deleteAction();
            return new DataMaintenancePreviewItem
            {
                TableName = tableName,
                RetentionDays = retentionDays,
                CutoffUtc = cutoffUtc,
                RowsToDelete = value
            };
        }
        catch (Exception ex)
        {
            return new DataMaintenancePreviewItem
            {
                TableName = tableName,
                RetentionDays = retentionDays,
                CutoffUtc = cutoffUtc,
                RowsToDelete = 0,
                Notes = "Skipped: " + ex.Message
            };
        }
    }
}
