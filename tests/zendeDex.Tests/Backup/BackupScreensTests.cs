using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Backup;

namespace zendeDex.Tests.Backup;

/// <summary>The backup and restore screens driven the way their buttons drive them.</summary>
[Collection("Home")]
public class BackupScreensTests : TempHome
{
    /// <summary>
    /// Confirms every prompt, so the restore's overwrite question is answered yes.
    /// </summary>
    private sealed class AnswerYes : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static BackupScreensTests() => InlineMainThread.Use();

    /// <summary>
    /// Polls up to 300 × 50 ms, about 15 seconds, then asserts once more, so a timeout fails on the
    /// condition.
    /// </summary>
    private static async Task RunAsync(ICommand command, Func<bool> done)
    {
        command.Execute(null);
        for (var i = 0; i < 300 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    [Fact]
    public async Task The_backup_tab_saves_an_encrypted_backup_and_the_restore_tab_brings_the_company_back()
    {
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(new CompanyDbContextFactory()).AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        var settings = new SettingsService();
        var local = new LocalBackupService(factory, companies);
        var hub = new BackupRestoreHubViewModel(local, new CloudBackupService(settings), companies, settings, new RestoreService(companies), () => { },
            openedInModalDialog: true, companyId: company.Id, company: company);

        // The preset is applied before the passcode is set.
        hub.Backup!.ApplyPresetCommand.Execute("fast");
        hub.Backup.Passcode = "4321";
        await RunAsync(hub.Backup.CreateBackupCommand, () => hub.Backup.StatusMessage.StartsWith("Backup saved to"));
        var path = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Backups", company.Id.ToString("N")), "*.iqpbackup").Single();

        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            await db.Employees.ExecuteDeleteAsync();

        // The dialog locator is static, so the swap is undone in finally for later tests in the
        // collection.
        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new AnswerYes();
        try
        {
            hub.Restore.BackupFilePath = path;
            hub.Restore.Passcode = "4321";
            // The preview fills the metadata and the target company before the restore runs.
            await RunAsync(hub.Restore.PreviewCommand, () => hub.Restore.MetadataPreview.Length > 0);
            Assert.Contains("Acme Nails", hub.Restore.TargetCompanyDisplay);
            // The restore also needs the overwrite acknowledgement ticked.
            hub.Restore.ConfirmOverwriteAcknowledged = true;
            await RunAsync(hub.Restore.RestoreCommand, () => hub.Restore.StatusMessage.StartsWith("Restored"));
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
        }

        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
    }
}
