using Microsoft.EntityFrameworkCore;
using zendeDex.Bootstrap;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Tests;

/// <summary>
/// Tests that point HOME at a fresh folder. HOME is process-wide, so they share this collection,
/// which runs apart from all others. The folder gets a Documents folder as a real home has; without
/// it .NET reports no documents folder and the app's data would land in the working directory.
/// </summary>
[CollectionDefinition("HomeFolder", DisableParallelization = true)]
public sealed class HomeFolderCollection
{
    /// <summary>
    /// Each call gets its own folder. HOME stays pointed at it after the test ends.
    /// </summary>
    public static string UseFreshHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "zendeDex-home-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        return home;
    }
}

[Collection("HomeFolder")]
public class DatabaseTests
{
    [Fact]
    public void CompanyDatabase_SavesAndReadsEmployeeAndPaycheck()
    {
        var home = HomeFolderCollection.UseFreshHome();
        var companyId = Guid.NewGuid();
        var employeeId = Guid.NewGuid();

        // Separate contexts make the second read come from the file rather than from tracked
        // entities.
        using (var db = new CompanyDbContextFactory().CreateDbContext(companyId))
        {
            db.Employees.Add(new Employee { Id = employeeId, CompanyId = companyId, FirstName = "Ana", FullName = "Ana Lee", HourlyRate = 20m });
            db.Paychecks.Add(new Paycheck { Id = Guid.NewGuid(), EmployeeId = employeeId, GrossPay = 800m, NetPay = 640.5m, PayDate = new DateTime(2025, 3, 14) });
            db.SaveChanges();
        }

        Assert.True(File.Exists(DatabasePathHelper.GetCompanyDatabaseFilePath(companyId)));
        Assert.StartsWith(home, DatabasePathHelper.GetCompanyDatabaseFilePath(companyId));
        // Opening a company database records a migration report, and its first step must have
        // succeeded.
        Assert.True(CompanyMigrationDiagnostics.TryGetLatest(companyId, out var report));
        Assert.True(report!.Steps[0].Succeeded, report.Steps[0].Message);

        using (var db = new CompanyDbContextFactory().CreateDbContext(companyId))
        {
            var employee = db.Employees.Single();
            var paycheck = db.Paychecks.Single();
            Assert.Equal("Ana Lee", employee.FullName);
            Assert.Equal(employeeId, paycheck.EmployeeId);
            Assert.Equal(640.5m, paycheck.NetPay);
        }
    }

    [Fact]
    public void AppDatabase_IsCreatedAndMigrated()
    {
        var home = HomeFolderCollection.UseFreshHome();

        var factory = AppDatabaseBootstrap.Initialize(out _);
        AppDatabaseBootstrap.RunSchemaMigrations(factory);

        // The app database sits at Documents/zendeDex/app.db under HOME.
        Assert.Equal(Path.Combine(home, "Documents", "zendeDex", "app.db"), DatabasePathHelper.GetDatabaseFilePath());
        using var db = factory.CreateDbContext();
        var conn = db.Database.GetDbConnection();
        conn.Open();
        using var cmd = conn.CreateCommand();
        // Counts the two Companies columns that only the migrations add. SQLite returns COUNT as a
        // 64-bit integer, hence 2L.
        cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Companies') WHERE name IN ('LegalName', 'PayrollAccountStoreId');";
        Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
        db.Companies.Add(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme" });
        db.SaveChanges();
        Assert.Equal("Acme", db.Companies.Single().Name);
    }
}
