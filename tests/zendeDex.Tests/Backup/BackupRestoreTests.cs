using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Diagnostics;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Backup;

[Collection("Home")]
public class BackupRestoreTests : TempHome
{
    /// <summary>
    /// Read only to check that no safety snapshot was written.
    /// </summary>
    private static string SafetyFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "RestoreSafetyBackups");

    /// <summary>
    /// Shared setup: one company row in the app database and one employee in that company's own
    /// database.
    /// </summary>
    private static async Task<(AppDbContextFactory Factory, CompanyService Companies, zendeDex.Models.Company Company)> CompanyWithEmployeeAsync()
    {
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(new CompanyDbContextFactory()).AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        return (factory, companies, company);
    }

    [Fact]
    public async Task A_company_backed_up_and_damaged_comes_back_from_the_backup_with_a_safety_snapshot()
    {
        var (factory, companies, company) = await CompanyWithEmployeeAsync();
        // Company documents sit under a folder named with the Id in its default hyphenated form.
        var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Documents", "Companies", company.Id.ToString());
        Directory.CreateDirectory(documents);
        await File.WriteAllTextAsync(Path.Combine(documents, "w2_2025.txt"), "W-2");

        // The backup covers the app database, the company database and the documents, encrypted
        // with 4321.
        var backup = await new LocalBackupService(factory, companies).CreateLocalBackupAsync(new BackupCreateRequest
        {
            CompanyId = company.Id, EncryptionPasscode = "4321", IncludeAppDatabase = true, IncludeCompanyDatabase = true, IncludeCompanyDocuments = true
        });
        Assert.Single(await new LocalBackupService(factory, companies).GetHistoryAsync(company.Id));

        // The employee, the company row and the document are all removed, so each part must come
        // back from the backup.
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            await db.Employees.ExecuteDeleteAsync();
        await using (var db = factory.CreateDbContext())
            await db.Companies.ExecuteDeleteAsync();
        File.Delete(Path.Combine(documents, "w2_2025.txt"));

        var restore = new RestoreService(companies);
        var verify = await restore.VerifyAsync(backup.BackupFilePath, "4321");
        Assert.True(verify.Success, verify.Message);
        Assert.Equal("Acme Nails", verify.Manifest!.CompanyName);
        // A wrong passcode must fail verification.
        Assert.False((await restore.VerifyAsync(backup.BackupFilePath, "0000")).Success);

        var result = await restore.RestoreAsync(new BackupRestoreRequest { BackupFilePath = backup.BackupFilePath, CompanyPasscode = "4321" });

        Assert.True(result.Success, result.Message);
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
        Assert.Equal("Acme Nails", (await companies.GetByIdAsync(company.Id))!.Name);
        Assert.True(File.Exists(Path.Combine(documents, "w2_2025.txt")));
        // The restore wrote exactly one safety snapshot before overwriting. It is told apart from
        // an ordinary backup and carries the company Id.
        var snapshot = Directory.GetFiles(DatabasePathHelper.GetRestoreSafetyBackupsFolder()).Single();
        Assert.True(restore.IsSafetySnapshotBackup(snapshot));
        Assert.False(restore.IsSafetySnapshotBackup(backup.BackupFilePath));
        Assert.Equal(company.Id, (await restore.ReadSafetySnapshotAsync(snapshot)).CompanyId);
    }

    [Fact]
    public async Task A_backup_restored_into_another_company_replaces_its_data_but_keeps_its_card()
    {
        var (factory, companies, company) = await CompanyWithEmployeeAsync();
        var backup = await new LocalBackupService(factory, companies).CreateLocalBackupAsync(new BackupCreateRequest { CompanyId = company.Id, EncryptionPasscode = "4321" });
        var other = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Other Co", EIN = "98-7654321" });

        // CompanyId aims the restore at a different company: its data is replaced from the backup
        // while its own name stays. With no safety backup asked for, the snapshot folder must stay
        // empty.
        var result = await new RestoreService(companies).RestoreAsync(new BackupRestoreRequest
        {
            BackupFilePath = backup.BackupFilePath, CompanyPasscode = "4321", CompanyId = other.Id, CreateSafetyBackupBeforeRestore = false
        });

        Assert.True(result.Success, result.Message);
        await using (var db = new CompanyDbContextFactory().CreateDbContext(other.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
        Assert.Equal("Other Co", (await companies.GetByIdAsync(other.Id))!.Name);
        Assert.False(Directory.Exists(SafetyFolder) && Directory.EnumerateFiles(SafetyFolder).Any());
    }

    [Theory]
    [InlineData("", "Enter the backup passcode.")]
    [InlineData("9999", "The passcode is wrong or the backup file is damaged.")]
    public async Task A_restore_without_the_right_passcode_changes_nothing(string passcode, string message)
    {
        var (factory, companies, company) = await CompanyWithEmployeeAsync();
        var backup = await new LocalBackupService(factory, companies).CreateLocalBackupAsync(new BackupCreateRequest { CompanyId = company.Id, EncryptionPasscode = "4321" });

        // Nothing saves a passphrase in this test, so a blank passcode is refused. A refused
        // passcode stops the restore before any safety snapshot is written.
        var result = await new RestoreService(companies).RestoreAsync(new BackupRestoreRequest { BackupFilePath = backup.BackupFilePath, CompanyPasscode = passcode });

        Assert.False(result.Success);
        Assert.Contains(message, result.Message);
        Assert.False(Directory.Exists(SafetyFolder) && Directory.EnumerateFiles(SafetyFolder).Any());
    }

    [Fact]
    public async Task The_automatic_backup_before_payroll_uses_the_saved_passphrase_which_a_blank_passcode_restore_falls_back_to()
    {
        var (factory, companies, company) = await CompanyWithEmployeeAsync();
        var settings = new SettingsService();
        var saved = await settings.LoadAsync();
        // The automatic backup encrypts with this saved passphrase.
        saved.BackupEncryptionPassphrase = "saved-pass";
        // The year-end trigger is off, so the first call below must write no backup.
        saved.AutoBackupBeforeYearEndRun = false;
        await settings.SaveAsync(saved);
        var local = new LocalBackupService(factory, companies);
        var scheduler = new AutoBackupScheduler(settings, local);

        await scheduler.RunForTriggerAsync(company.Id, company.Name, null!, BackupTrigger.BeforeYearEndRun);
        Assert.Empty(await local.GetHistoryAsync(company.Id));
        await scheduler.RunForTriggerAsync(company.Id, company.Name, null!, BackupTrigger.BeforePayrollRun);

        var backup = Assert.Single(await local.GetHistoryAsync(company.Id));
        Assert.Equal("Auto backup trigger: BeforePayrollRun", backup.Notes);
        // Backup files sit under the company Id in N form, without hyphens.
        var file = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Backups", company.Id.ToString("N"))).Single();
        // A blank passcode falls back to the saved passphrase.
        var result = await new RestoreService(companies).RestoreAsync(new BackupRestoreRequest { BackupFilePath = file, CompanyPasscode = "" });
        Assert.True(result.Success, result.Message);
    }
}
