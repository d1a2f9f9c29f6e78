/*
 * Runs a read-only health check of one company's local data and returns each problem it finds as
 * an issue with a check name, a severity and details. CheckAsync is the single entry point. It
 * first tests that the app and company SQLite files exist, then runs SQLite integrity and schema
 * queries on each file that is present. It then probes the documents folder, the settings file and
 * the sync-queue file, and counts bad backup-metadata rows through an EF Core context. Every
 * helper appends to the same IntegrityCheckResult instead of returning a value, so the order of
 * issues follows the order of calls in CheckAsync.
 */
using zendeDex.Database;
using zendeDex.Models.Recovery;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Text.Json;

namespace zendeDex.Services.Recovery;

public sealed class IntegrityChecker : IIntegrityChecker
{
    /// <summary>
    /// Each EF-based check creates and disposes its own context from this factory instead of
    /// sharing one.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;

    public IntegrityChecker(IDbContextFactory<AppDbContext> appDbFactory)
    {
        _appDbFactory = appDbFactory;
    }

    public async Task<IntegrityCheckResult> CheckAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // Every helper below appends to result.Issues. An uncaught exception in a helper, such as
        // one from ValidateAppDbAsync or ValidateCompanyDbAsync, ends the whole check.
        var result = new IntegrityCheckResult { CompanyId = companyId };

        var appSqlitePath = DatabasePathHelper.GetDatabaseFilePath();
        var companySqlitePath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);

        // Missing files are reported up front. The later File.Exists guards stop SqliteConnection
        // from opening a missing path, which in Microsoft.Data.Sqlite's default read-write-create
        // mode would create an empty database.
        if (!File.Exists(appSqlitePath))
        {
            result.Issues.Add(NewIssue("AppDb", RecoverySeverity.Critical, "Main SQLite database is missing."));
        }

        if (!File.Exists(companySqlitePath))
        {
            result.Issues.Add(NewIssue("CompanyDb", RecoverySeverity.Critical, "Company SQLite database is missing."));
        }

        if (File.Exists(appSqlitePath))
        {
            await ValidateAppDbAsync(appSqlitePath, result, cancellationToken);
            // The company-record lookup runs through the EF context on the app database, so it
            // only runs when that file exists. Its own failures are caught and reported as a
            // warning.
            await ValidateCompanyRecordExistsAsync(companyId, result, cancellationToken);
        }

        if (File.Exists(companySqlitePath))
        {
            await ValidateCompanyDbAsync(companySqlitePath, result, cancellationToken);
        }

        // These file-system and settings checks run whether or not either database is present.
        ValidateDocuments(companyId, result);
        await ValidateSettingsAsync(result, cancellationToken);
        ValidateSyncQueue(companyId, result);
        if (File.Exists(appSqlitePath))
        {
            await ValidateBackupMetadataAsync(companyId, result, cancellationToken);
        }
        // An Info entry is added only when nothing else was found, so callers always receive at
        // least one issue.
        if (result.Issues.Count == 0)
        {
            result.Issues.Add(NewIssue("Integrity", RecoverySeverity.Info, "No issues detected."));
        }

        return result;
    }

    /// <summary>
    /// Checks the company database on one open connection in a fixed order: integrity first, then
    /// the four required tables, then explicitly created indexes, then foreign-key violations.
    /// </summary>
    private static async Task ValidateCompanyDbAsync(string sqlitePath, IntegrityCheckResult result, CancellationToken cancellationToken)
    {
        await using var conn = new SqliteConnection($"Data Source={sqlitePath}");
        await conn.OpenAsync(cancellationToken);

        var integrity = await RunIntegrityCheckAsync(conn, cancellationToken);
        if (!string.Equals(integrity, "ok", StringComparison.OrdinalIgnoreCase))
        {
            result.Issues.Add(NewIssue("CompanyDbIntegrity", RecoverySeverity.Critical, $"Company database integrity check failed: {integrity}"));
            // A failed integrity check returns early, which skips the schema, index and
            // foreign-key queries on a damaged file.
            return;
        }

        string[] expectedTables = ["Employees", "Paychecks", "PayrollBatches", "TimeEntries"];
        foreach (var table in expectedTables)
        {
            if (!await TableExistsAsync(conn, table, cancellationToken))
            {
                result.Issues.Add(NewIssue("Schema", RecoverySeverity.Critical, $"Missing table: {table}"));
            }
        }

        if (!await HasAnyIndexAsync(conn, cancellationToken))
        {
            result.Issues.Add(NewIssue("Index", RecoverySeverity.Warning, "No indexes found in company database."));
        }

        var fkViolations = await CountRowsAsync(conn, "SELECT COUNT(*) FROM pragma_foreign_key_check;", cancellationToken);
        if (fkViolations > 0)
        {
            result.Issues.Add(NewIssue("ForeignKeys", RecoverySeverity.Critical, $"Foreign key violations detected: {fkViolations}"));
        }
    }

    /// <summary>
    /// Unlike the SQLite helpers, this method catches any exception and records it as a Warning
    /// carrying the exception message, because the record's presence could not be confirmed either
    /// way.
    /// </summary>
    private async Task ValidateCompanyRecordExistsAsync(
        Guid companyId,
        IntegrityCheckResult result,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
            var exists = await db.Companies
                .AsNoTracking()
                .AnyAsync(x => x.Id == companyId, cancellationToken);

            if (!exists)
            {
                result.Issues.Add(NewIssue(
                    "Company",
                    RecoverySeverity.Critical,
                    "Company record not found in app database."));
            }
        }
        catch (Exception ex)
        {
            result.Issues.Add(NewIssue(
                "Company",
                RecoverySeverity.Warning,
                $"Unable to verify company record in app database: {ex.Message}"));
        }
    }

    /// <summary>
    /// Follows the same integrity-then-schema sequence as the company check, but against the three
    /// app tables and without the index or foreign-key checks.
    /// </summary>
    private async Task ValidateAppDbAsync(string sqlitePath, IntegrityCheckResult result, CancellationToken cancellationToken)
    {
        await using var conn = new SqliteConnection($"Data Source={sqlitePath}");
        await conn.OpenAsync(cancellationToken);

        var integrity = await RunIntegrityCheckAsync(conn, cancellationToken);
        if (!string.Equals(integrity, "ok", StringComparison.OrdinalIgnoreCase))
        {
            result.Issues.Add(NewIssue("AppDbIntegrity", RecoverySeverity.Critical, $"App database integrity check failed: {integrity}"));
            return;
        }

        string[] expectedTables = ["Companies", "BackupMetadata", "RecoveryLogs"];
        foreach (var table in expectedTables)
        {
            if (!await TableExistsAsync(conn, table, cancellationToken))
            {
                result.Issues.Add(NewIssue("Schema", RecoverySeverity.Critical, $"Missing app table: {table}"));
            }
        }
    }

    private static void ValidateDocuments(Guid companyId, IntegrityCheckResult result)
    {
        string[] parts = [
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Documents",
            "Companies",
            companyId.ToString()
        ];

        // Joins the parts into MyDocuments/zendeDex/Documents/Companies/<id>. Here the id uses
        // Guid's default hyphenated format, unlike the hyphen-free form in the sync-queue file
        // name.
        var folder = Path.Combine(parts);
        if (!Directory.Exists(folder))
        {
            result.Issues.Add(NewIssue("Documents", RecoverySeverity.Warning, "Company documents folder is missing."));
        }
    }

    /// <summary>
    /// A missing settings file is a Warning, while a file that exists but cannot be read or parsed
    /// is Critical.
    /// </summary>
    private static async Task ValidateSettingsAsync(IntegrityCheckResult result, CancellationToken cancellationToken)
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "settings.json");
        if (!File.Exists(path))
        {
            result.Issues.Add(NewIssue("Settings", RecoverySeverity.Warning, "Settings file missing."));
            return;
        }

        try
        {
            var json = await File.ReadAllTextAsync(path, cancellationToken);
            // The parsed value is discarded. Deserializing to JsonElement only proves the text is
            // well-formed JSON, so an empty file or a truncated object throws and lands in the
            // catch, as do read errors.
            _ = JsonSerializer.Deserialize<JsonElement>(json);
        }
        catch
        {
            result.Issues.Add(NewIssue("Settings", RecoverySeverity.Critical, "Settings JSON is corrupted."));
        }
    }

    private static void ValidateSyncQueue(Guid companyId, IntegrityCheckResult result)
    {
        // The "N" format writes the id as 32 hex digits without hyphens, giving queue_<32
        // digits>.json under ApplicationData rather than MyDocuments.
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex",
            "Sync",
            $"queue_{companyId:N}.json");

        if (!File.Exists(path))
        {
            result.Issues.Add(NewIssue("SyncQueue", RecoverySeverity.Warning, "Sync queue file missing."));
        }
    }

    private async Task ValidateBackupMetadataAsync(Guid companyId, IntegrityCheckResult result, CancellationToken cancellationToken)
    {
        // Any exception from creating the context or running the query is swallowed, so a failed
        // query adds no issue.
        try
        {
            await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
            // A row counts as invalid when its FileSize is zero or negative, or when its Version
            // is null, empty or whitespace. For example, a row with FileSize 0 and Version "1"
            // counts, and so does one with FileSize 500 and Version " ".
            var invalid = await db.BackupMetadata
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && (x.FileSize <= 0 || string.IsNullOrWhiteSpace(x.Version)))
                .CountAsync(cancellationToken);

            if (invalid > 0)
            {
                result.Issues.Add(NewIssue("BackupMetadata", RecoverySeverity.Warning, $"Invalid backup metadata rows: {invalid}"));
            }
        }
        catch
        {
            // ignored
        }
    }

    private static async Task<bool> TableExistsAsync(SqliteConnection conn, string table, CancellationToken cancellationToken)
    {
        await using var cmd = conn.CreateCommand();
        // Table names are unique in sqlite_master, so COUNT(*) is 1 for an existing table and 0
        // otherwise. The name is bound through the $name parameter rather than spliced into the
        // SQL.
        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=$name;";
        cmd.Parameters.AddWithValue("$name", table);
        var value = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        return value > 0;
    }

    private static async Task<bool> HasAnyIndexAsync(SqliteConnection conn, CancellationToken cancellationToken)
    {
        await using var cmd = conn.CreateCommand();
        // SQLite names the indexes it builds automatically for PRIMARY KEY and UNIQUE constraints
        // sqlite_autoindex_*. Excluding them means only explicitly created indexes count.
        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='index' AND name NOT LIKE 'sqlite_autoindex%';";
        var value = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        return value > 0;
    }

    /// <summary>
    /// Runs a caller-supplied scalar query and converts the first column of the first row to long.
    /// </summary>
    private static async Task<long> CountRowsAsync(SqliteConnection conn, string sql, CancellationToken cancellationToken)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        return Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
    }

    private static async Task<string> RunIntegrityCheckAsync(SqliteConnection conn, CancellationToken cancellationToken)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA integrity_check;";
        // On a sound file, integrity_check returns a single "ok" row; otherwise it returns one row
        // per problem. ExecuteScalar reads only the first row, so only the first reported problem
        // reaches the issue text.
        var raw = (await cmd.ExecuteScalarAsync(cancellationToken))?.ToString();
        // A null or blank result becomes "unknown". Because that is not "ok", callers report it as
        // a failure.
        return string.IsNullOrWhiteSpace(raw) ? "unknown" : raw.Trim();
    }

    private static IntegrityIssue NewIssue(string check, RecoverySeverity severity, string details)
    {
        return new IntegrityIssue
        {
            Check = check,
            Severity = severity,
            Details = details
        };
    }
}
