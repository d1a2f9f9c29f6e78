using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Audit;
using zendeDex.Models.Recovery;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Recovery;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Backup;

[Collection("Home")]
public class MaintenanceAndRecoveryTests : TempHome
{
    /// <summary>
    /// Every retention is 365 days; only the audit trail holds rows in these tests.
    /// </summary>
    private static readonly DataMaintenanceRetentionPolicy Policy = new()
    {
        AuditTrailRetentionDays = 365, EmployeeAuditRetentionDays = 365, PrintedHistoryRetentionDays = 365, TaxSnapshotRetentionDays = 365, TaxRulesetRetentionDays = 365
    };

    [Fact]
    public async Task Cleanup_preview_counts_rows_past_retention_and_the_run_deletes_only_those()
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        await using (var db = factory.CreateDbContext(companyId))
        {
            // One row is 400 days old, past the 365 days; the other is 10 days old, inside it.
            db.AuditTrailEntries.AddRange(
                new AuditTrailEntry { Id = Guid.NewGuid(), CompanyId = companyId, TimestampUtc = DateTime.UtcNow.AddDays(-400) },
                new AuditTrailEntry { Id = Guid.NewGuid(), CompanyId = companyId, TimestampUtc = DateTime.UtcNow.AddDays(-10) });
            await db.SaveChangesAsync();
        }
        var service = new DataMaintenanceService(factory);

        var preview = await service.BuildPreviewAsync(companyId, Policy);
        Assert.Equal(1, preview.TotalRowsToDelete);
        Assert.Equal(1, preview.Items.Single(i => i.TableName == "AuditTrailEntries").RowsToDelete);

        var run = await service.RunCleanupAsync(companyId, Policy, vacuumAfterCleanup: true);
        Assert.Equal(1, run.TotalRowsDeleted);
        Assert.True(run.VacuumApplied);
        await using (var db = factory.CreateDbContext(companyId))
            Assert.True((await db.AuditTrailEntries.SingleAsync()).TimestampUtc > DateTime.UtcNow.AddDays(-11));
    }

    [Fact]
    public async Task A_manual_backup_zips_the_company_database_and_a_manifest()
    {
        var companyId = Guid.NewGuid();
        // Opening and disposing a context creates the company database file, so there is a file to
        // zip.
        await using (var db = new CompanyDbContextFactory().CreateDbContext(companyId)) { }

        var backup = await new DataMaintenanceService(new CompanyDbContextFactory()).CreateManualBackupAsync(companyId, Path.Combine(Home, "out"), includeAppDatabase: false, includeSettingsFile: false);

        using var zip = ZipFile.OpenRead(backup.BackupFilePath);
        // The entry name uses the Id in N form.
        Assert.NotNull(zip.GetEntry($"data/company_{companyId:N}.db"));
        Assert.NotNull(zip.GetEntry("manifest.txt"));
        Assert.Equal(new FileInfo(backup.BackupFilePath).Length, backup.FileSizeBytes);
    }

    [Fact]
    public async Task The_integrity_check_reports_a_damaged_company_database_as_critical()
    {
        var factory = TestDatabases.CreateAppFactory();
        var company = await new CompanyService(factory).AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(new CompanyDbContextFactory()).AddAsync(company.Id, new zendeDex.Models.Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        var checker = new IntegrityChecker(factory);
        // The undamaged database must raise no critical issue, so the later one comes from the
        // damage.
        Assert.DoesNotContain((await checker.CheckAsync(company.Id)).Issues, i => i.Severity == RecoverySeverity.Critical);

        var path = DatabasePathHelper.GetCompanyDatabaseFilePath(company.Id);
        long page, pageSize;
        await using (var conn = new SqliteConnection($"Data Source={path}"))
        {
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();
            // The checkpoint truncates the WAL, so the table's pages are in the main file before
            // it is overwritten.
            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            await cmd.ExecuteNonQueryAsync();
            cmd.CommandText = "SELECT rootpage FROM sqlite_master WHERE name = 'Employees';";
            // rootpage is 1-based: page 1 starts at offset 0, so the write seeks to (page − 1) ×
            // pageSize.
            page = (long)(await cmd.ExecuteScalarAsync())!;
            cmd.CommandText = "PRAGMA page_size;";
            pageSize = (long)(await cmd.ExecuteScalarAsync())!;
        }
        // Pooled connections are released so the file opens for writing and the next check reads
        // it afresh.
        SqliteConnection.ClearAllPools();
        await using (var file = new FileStream(path, FileMode.Open, FileAccess.Write))
        {
            file.Seek((page - 1) * pageSize, SeekOrigin.Begin);
            // The whole root page of Employees is overwritten with filler bytes.
            file.Write(Enumerable.Repeat((byte)0xAB, (int)pageSize).ToArray());
        }

        var result = await checker.CheckAsync(company.Id);

        Assert.True(result.HasCritical);
        Assert.Equal(RecoverySeverity.Critical, result.Issues.Single(i => i.Check == "CompanyDbIntegrity").Severity);
    }

    [Fact]
    public async Task Auto_repair_rebuilds_the_missing_folders_and_queue_and_salvage_copies_the_employees_to_a_new_company()
    {
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(new CompanyDbContextFactory()).AddAsync(company.Id, new zendeDex.Models.Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        var settings = new SettingsService();
        var repair = new AutoRepairService(factory, new CompanyDbContextFactory(), companies, new RecoveryLogService(factory), new IncrementalRecoveryLogService(),
            new CloudBackupService(settings), new RestoreService(companies), settings);
        var checker = new IntegrityChecker(factory);
        // A fresh company has no sync queue and no documents folder yet, and the check reports
        // both.
        var before = await checker.CheckAsync(company.Id);
        Assert.Contains(before.Issues, i => i.Check == "SyncQueue");
        Assert.Contains(before.Issues, i => i.Check == "Documents");

        var result = await repair.RepairAsync(company.Id, before);

        Assert.True(result.Success, string.Join("; ", result.Actions));
        var after = await checker.CheckAsync(company.Id);
        Assert.DoesNotContain(after.Issues, i => i.Check is "SyncQueue" or "Documents");
        Assert.Contains(await new RecoveryLogService(factory).GetRecentAsync(), l => l.Action == "AutoRepair" && l.Repaired);

        // The salvage copies the employees into a new company and stamps them with the new Id.
        var salvagedId = await repair.CreateSalvagedCompanyAsync(company.Id);

        Assert.Equal("Acme Nails (Salvaged)", (await companies.GetByIdAsync(salvagedId))!.Name);
        await using var db = new CompanyDbContextFactory().CreateDbContext(salvagedId);
        var copy = await db.Employees.SingleAsync();
        Assert.Equal("Ana", copy.FirstName);
        Assert.Equal(salvagedId, copy.CompanyId);
    }
}
