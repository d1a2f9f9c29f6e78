/*
 * Repairs a company's local data after an integrity check and, if the repair throws, tries to
 * restore the newest cloud backup the user opted into; it can also clone a damaged company into a
 * new salvaged company. RepairAsync runs fixed steps in order: the company SQLite file, the app
 * SQLite file, the document and sync folders, then the Companies table. Each database step adds a
 * text line to the result's Actions. Any exception stops the remaining steps, marks the result
 * failed and triggers TryCloudFallbackRestoreAsync after the catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Models.Recovery;
using zendeDex.Services.Backup;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Recovery;

public sealed class AutoRepairService : IAutoRepairService
{
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IRecoveryLogService _recoveryLogService;
    private readonly IIncrementalRecoveryLogService _incrementalLogService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRestoreService _restoreService;
    private readonly ISettingsService _settingsService;

    public AutoRepairService(
        IDbContextFactory<AppDbContext> appDbFactory,
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService,
        IRecoveryLogService recoveryLogService,
        IIncrementalRecoveryLogService incrementalLogService,
        ICloudBackupService cloudBackupService,
        IRestoreService restoreService,
        ISettingsService settingsService)
    {
        _appDbFactory = appDbFactory;
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _recoveryLogService = recoveryLogService;
        _incrementalLogService = incrementalLogService;
        _cloudBackupService = cloudBackupService;
        _restoreService = restoreService;
        _settingsService = settingsService;
    }

    public async Task<AutoRepairResult> RepairAsync(Guid companyId, IntegrityCheckResult checkResult, CancellationToken cancellationToken = default)
    {
        // Success starts true and only the catch below sets it false. Actions records completed
        // steps, so a failure leaves the earlier entries followed by the error message.
        var result = new AutoRepairResult { CompanyId = companyId, Success = true };

        try
        {
            var companyDbPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
            var appDbPath = DatabasePathHelper.GetDatabaseFilePath();

            // Each database step is skipped, with no action line, when its file is absent. A
            // company with no database file still gets the folder, queue and Companies-table
            // steps.
            if (File.Exists(companyDbPath))
            {
                // The statements run on the file through a raw connection rather than a DbContext.
                // The connection is disposed when this block ends, before the app database is
                // opened.
                await using var conn = new SqliteConnection($"Data Source={companyDbPath}");
                await conn.OpenAsync(cancellationToken);

                // Rebuild indexes where possible
                await ExecuteNonQueryAsync(conn, "REINDEX;", cancellationToken);

                // Ensure critical indexes exist
                await ExecuteNonQueryAsync(conn,
                    "CREATE INDEX IF NOT EXISTS IX_Paychecks_EmployeeId_PayDate ON Paychecks(EmployeeId, PayDate);",
                    cancellationToken);
                await ExecuteNonQueryAsync(conn,
                    "CREATE INDEX IF NOT EXISTS IX_TimeEntries_EmployeeId_ClockIn ON TimeEntries(EmployeeId, ClockIn);",
                    cancellationToken);

                // Remove orphaned rows when FK is broken by data corruption.
                await ExecuteNonQueryAsync(conn,
                    "DELETE FROM Paychecks WHERE EmployeeId NOT IN (SELECT Id FROM Employees);",
                    cancellationToken);
                // This action line is added only after all four statements succeed; a failure in
                // any of them jumps to the catch without it.
                result.Actions.Add("Rebuilt indexes and cleaned orphaned paycheck rows.");
            }

            if (File.Exists(appDbPath))
            {
                await using var conn = new SqliteConnection($"Data Source={appDbPath}");
                await conn.OpenAsync(cancellationToken);

                // The table is created only when missing. An existing RecoveryLogs table is left
                // as it is, whatever its columns.
                await ExecuteNonQueryAsync(conn, """
                                                 CREATE TABLE IF NOT EXISTS RecoveryLogs (
                                                     LogId TEXT NOT NULL CONSTRAINT PK_RecoveryLogs PRIMARY KEY,
                                                     Timestamp TEXT NOT NULL,
                                                     Action TEXT NOT NULL,
                                                     Severity TEXT NOT NULL,
                                                     Details TEXT NOT NULL,
                                                     Repaired INTEGER NOT NULL,
                                                     BackupUsed INTEGER NOT NULL
                                                 );
                                                 """, cancellationToken);
                result.Actions.Add("Ensured recovery log schema.");
            }

            // Reconstruct missing folders and the sync queue file.
            EnsureDocumentFolders(companyId);
            // Both file steps finish before the Companies-table cleanup, so a later failure there
            // still leaves the folders and queue file created.
            await RehydrateSyncQueueAsync(companyId, cancellationToken);

            // Recover from corrupted JSON fields in Company table (StoreList etc.)
            await FixCorruptedJsonFieldsAsync(cancellationToken);

            // Both logs are written only when every step succeeded. The incremental log joins the
            // actions with " | " and the recovery log with "; ", with the first flag true, unlike
            // the failure entry.
            await _incrementalLogService.LogWriteOperationAsync(companyId, "AutoRepair", string.Join(" | ", result.Actions), cancellationToken);
            await _recoveryLogService.WriteAsync("AutoRepair", RecoverySeverity.Warning, string.Join("; ", result.Actions), true, false, cancellationToken);
        }
        catch (Exception ex)
        {
            // Any exception from a step lands here, including cancellation. Its message is
            // appended to Actions so callers see why the repair stopped.
            result.Success = false;
            result.Actions.Add("Auto-repair failed: " + ex.Message);
            await _recoveryLogService.WriteAsync("AutoRepairFailed", RecoverySeverity.Critical, ex.Message, false, false, cancellationToken);
        }

        if (!result.Success)
        {
            // The fallback runs outside the try, so it is attempted after any failed step. It
            // catches and logs its own errors and does not touch the result, so the result stays
            // failed even if the restore succeeds.
            await TryCloudFallbackRestoreAsync(companyId, cancellationToken);
        }

        return result;
    }

    public async Task<Guid> CreateSalvagedCompanyAsync(Guid damagedCompanyId, CancellationToken cancellationToken = default)
    {
        // Throws when the damaged company is not found. Otherwise the new company is added before
        // any records are copied, so it exists and its Id is returned even when the copy below
        // fails.
        var sourceCompany = await _companyService.GetByIdAsync(damagedCompanyId, cancellationToken)
                            ?? throw new InvalidOperationException("Damaged company not found.");

        // The copy gets a new Id and " (Salvaged)" appended to both names. ToList copies StoreList
        // into a new list, so the two companies do not share one list instance.
        var salvaged = new Company
        {
            Id = Guid.NewGuid(),
            Name = sourceCompany.Name + " (Salvaged)",
            LegalName = sourceCompany.LegalName + " (Salvaged)",
            EIN = sourceCompany.EIN,
            FederalEIN = sourceCompany.FederalEIN,
            Address = sourceCompany.Address,
            State = sourceCompany.State,
            Phone = sourceCompany.Phone,
            Email = sourceCompany.Email,
            StoreList = sourceCompany.StoreList.ToList(),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
            IsActive = true
        };

        await _companyService.AddAsync(salvaged, cancellationToken);

        // Salvage copy of core records from the existing company database if possible.
        try
        {
            // The damaged company's context is only read. Every new row is added to the target
            // context and saved together at the end.
            await using var sourceDb = _companyDbFactory.CreateDbContext(damagedCompanyId);
            await using var targetDb = _companyDbFactory.CreateDbContext(salvaged.Id);

            // AsNoTracking keeps the loaded entities detached from the source context, so they can
            // be re-keyed and added to the target context as new rows.
            var employees = await sourceDb.Employees.AsNoTracking().ToListAsync(cancellationToken);
            // Maps each old employee Id to its new Id so paychecks and time entries point at the
            // copied employees. For example, a paycheck with EmployeeId A, where employee A became
            // B, is saved with EmployeeId B.
            var employeeMap = new Dictionary<Guid, Guid>();
            foreach (var employee in employees)
            {
                var newId = Guid.NewGuid();
                employeeMap[employee.Id] = newId;
                employee.Id = newId;
                employee.CompanyId = salvaged.Id;
                targetDb.Employees.Add(employee);
            }

            var paychecks = await sourceDb.Paychecks.AsNoTracking().ToListAsync(cancellationToken);
            foreach (var paycheck in paychecks)
            {
                // Paychecks whose employee was not among the loaded employees are dropped rather
                // than copied.
                if (!employeeMap.TryGetValue(paycheck.EmployeeId, out var employeeId))
                {
                    continue;
                }

                paycheck.Id = Guid.NewGuid();
                paycheck.EmployeeId = employeeId;
                targetDb.Paychecks.Add(paycheck);
            }

            var entries = await sourceDb.TimeEntries.AsNoTracking().ToListAsync(cancellationToken);
            foreach (var entry in entries)
            {
                if (!employeeMap.TryGetValue(entry.EmployeeId, out var employeeId))
                {
                    continue;
                }

                // Time entries are keyed by EntryId, so that is the key replaced. Entries with
                // unknown employees are skipped, as paychecks are.
                entry.EntryId = Guid.NewGuid();
                entry.EmployeeId = employeeId;
                targetDb.TimeEntries.Add(entry);
            }

            // Employees, paychecks and time entries go in one SaveChangesAsync call. If it throws,
            // the document copy below is skipped too.
            await targetDb.SaveChangesAsync(cancellationToken);

            // Copy document folders for recoverability.
            var srcDocuments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Documents", "Companies", damagedCompanyId.ToString());
            var dstDocuments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Documents", "Companies", salvaged.Id.ToString());
            // The paths use the hyphenated Guid form, the same one EnsureDocumentFolders uses for
            // the document folder.
            CopyDirectoryIfExists(srcDocuments, dstDocuments);
        }
        catch
        {
            // Best-effort salvage.
        }

        // The salvage entry is written whether or not the copy succeeded, since the catch above
        // swallows copy errors.
        await _recoveryLogService.WriteAsync("CompanySalvage", RecoverySeverity.Warning, $"Created salvaged company {salvaged.Id:D} from {damagedCompanyId:D}", true, false, cancellationToken);
        return salvaged.Id;
    }

    /// <summary>
    /// Loads every company in the app database, not only the one being repaired. A null StoreList
    /// becomes an empty list. A list with any blank entry is rebuilt without blanks, trimmed and
    /// de-duplicated ignoring case, so ["Main", " ", "main "] becomes ["Main"]. Lists with no blank
    /// entry are kept as they are, even with duplicates or padding.
    /// </summary>
    private async Task FixCorruptedJsonFieldsAsync(CancellationToken cancellationToken)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        var companies = await db.Companies.ToListAsync(cancellationToken);
        foreach (var company in companies)
        {
            company.StoreList ??= new();
            if (company.StoreList.Any(string.IsNullOrWhiteSpace))
            {
                company.StoreList = company.StoreList
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        // One save writes all changed companies; tracked companies that were not changed produce
        // no update.
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Creates the company's document folder and its year-end folder. The first uses the hyphenated
    /// Guid form and the second the 32-digit "N" form, so the two folder names differ for the same
    /// company. CreateDirectory does nothing when a folder already exists.
    /// </summary>
    private static void EnsureDocumentFolders(Guid companyId)
    {
        var docsRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Documents", "Companies", companyId.ToString());
        var yearEndFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "YearEnd", companyId.ToString("N"));
        Directory.CreateDirectory(docsRoot);
        Directory.CreateDirectory(yearEndFolder);
    }

    private static async Task RehydrateSyncQueueAsync(Guid companyId, CancellationToken cancellationToken)
    {
        // Only a missing queue file is created, holding an empty JSON array. An existing queue is
        // left untouched whatever its contents.
        var queueFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "zendeDex", "Sync", $"queue_{companyId:N}.json");
        Directory.CreateDirectory(Path.GetDirectoryName(queueFile)!);
        if (!File.Exists(queueFile))
        {
            await File.WriteAllTextAsync(queueFile, "[]", cancellationToken);
        }
    }

    /// <summary>
    /// Restores the newest cloud backup by CreatedAt, but only when cloud backup is opted in and at
    /// least one backup exists; otherwise it returns without logging. Every error is caught and
    /// logged as critical, so the caller never sees it.
    /// </summary>
    private async Task TryCloudFallbackRestoreAsync(Guid companyId, CancellationToken cancellationToken)
    {
        try
        {
            var settings = await _settingsService.LoadAsync(cancellationToken);
            if (!settings.OptInCloudBackupEnabled)
            {
                return;
            }

            var backups = await _cloudBackupService.ListAsync(companyId, cancellationToken);
            var latest = backups.OrderByDescending(x => x.CreatedAt).FirstOrDefault();
            if (latest is null)
            {
                return;
            }

            // Downloads go under the temp folder in a per-company subfolder named with the "N"
            // Guid form. The path DownloadAsync returns is passed to the restore.
            var downloadDir = Path.Combine(Path.GetTempPath(), "iqp_cloud_recovery", companyId.ToString("N"));
            var downloaded = await _cloudBackupService.DownloadAsync(companyId, latest.BackupId, downloadDir, cancellationToken);

            var result = await _restoreService.RestoreAsync(new BackupRestoreRequest
            {
                CompanyId = companyId,
                BackupFilePath = downloaded,
                CompanyPasscode = string.Empty,
                RestartAfterRestore = false
            }, cancellationToken);

            // The restore's Success flag picks Info or Critical severity, and its Message becomes
            // the log details.
            await _recoveryLogService.WriteAsync("CloudFallbackRestore", result.Success ? RecoverySeverity.Info : RecoverySeverity.Critical, result.Message, result.Success, true, cancellationToken);
        }
        catch (Exception ex)
        {
            await _recoveryLogService.WriteAsync("CloudFallbackRestore", RecoverySeverity.Critical, ex.Message, false, true, cancellationToken);
        }
    }

    /// <summary>
    /// Runs one SQL statement on an already open connection, then disposes the command; the
    /// affected-row count is discarded.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(SqliteConnection conn, string sql, CancellationToken cancellationToken)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Copies every file under source, recursively, to the same relative path under destination,
    /// overwriting existing files; a missing source does nothing. Subfolders are created only for
    /// files, so empty source folders are not copied.
    /// </summary>
    private static void CopyDirectoryIfExists(string source, string destination)
    {
        if (!Directory.Exists(source)) return;
        Directory.CreateDirectory(destination);
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            var target = Path.Combine(destination, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }
}
