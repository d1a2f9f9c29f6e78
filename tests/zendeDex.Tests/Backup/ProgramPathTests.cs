using System.Net;
using System.Net.Sockets;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.Timeline;
using zendeDex.ViewModels.Ui;
using zendeDex.ViewModels.Versioning;
using zendeDex.ViewModels.YearEnd;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Backup;

/// <summary>Backup, cloud restore, year-end backup and the timeline reached from the company menu, with the program's services.</summary>
[Collection("Home")]
public class ProgramPathTests : TempHome, IDisposable
{
    void IDisposable.Dispose()
    {
        ProgramWindow.Stop();
        Dispose();
    }

    private sealed class Yes : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    private static Task RunAsync(ICommand command, Func<bool> done, Func<string> state)
    {
        command.Execute(null);
        return Until(done, state);
    }

    private static async Task<(ServiceProvider Services, zendeDex.Models.Company Company)> CompanyWithAnaAsync()
    {
        var services = ProgramWindow.Start();
        var company = await services.GetRequiredService<ICompanyService>().AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await services.GetRequiredService<IEmployeeService>().AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        return (services, company);
    }

    [Fact]
    public async Task A_backup_copied_to_the_cloud_is_restored_from_the_cloud_after_verify_and_preview_with_a_safety_snapshot()
    {
        var port = Loopback.FreePort();
        await using var portal = zendeDex.PortalServer.PortalServer.Create(port, "portal-key", Path.Combine(Home, "portal"));
        await portal.StartAsync();
        var (services, company) = await CompanyWithAnaAsync();
        var settingsService = services.GetRequiredService<ISettingsService>();
        var settings = await settingsService.LoadAsync();
        (settings.OptInCloudBackupEnabled, settings.OptInCloudBackup, settings.PortalBackupApiBaseUrl, settings.PortalBackupApiKey) = (true, true, $"http://127.0.0.1:{port}", "portal-key");
        (settings.PortalBackupUsername, settings.PortalBackupStoreId, settings.PortalBackupUserPasscode) = ("owner@acme.test", "HQ-1", "123");
        await settingsService.SaveAsync(settings);
        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new Yes();
        try
        {
            var reports = await ProgramWindow.OpenModuleAsync<ReportsHomeViewModel>(services, company.Id, "Report");
            reports.OpenRestoreWindowCommand.Execute(null);
            var hub = await ProgramWindow.ModalAsync<BackupRestoreHubViewModel>();
            var view = ((ContentPage)((NavigationPage)Application.Current!.Windows[0].Page!.Navigation.ModalStack[^1]).CurrentPage).Content;

            await Until(() => hub.Backup!.ShowCloudUploadOption, () => "cloud option off");
            hub.Backup!.AlsoUploadToCloud = true;
            hub.Backup.Passcode = "4321";
            await RunAsync(hub.Backup.CreateBackupCommand, () => hub.Backup.StatusMessage.EndsWith("Uploaded to cloud."), () => hub.Backup.StatusMessage);
            // The backup's cloud history offers the uploaded backup for download.
            await Until(() => hub.Backup.CloudHistory.Count == 1, () => "no cloud history");
            hub.Backup.SelectedCloudBackup = hub.Backup.CloudHistory[0];
            Assert.True(ViewButtons.For(view, hub.Backup.DownloadCloudBackupCommand).Command.CanExecute(null));
            await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
                await db.Employees.ExecuteDeleteAsync();

            var restore = hub.Restore;
            await RunAsync(ViewButtons.For(view, restore.RefreshCloudBackupsCommand).Command, () => restore.CloudBackups.Count == 1, () => restore.StatusMessage);
            restore.SelectedCloudBackup = restore.CloudBackups[0];
            restore.Passcode = "4321";
            await RunAsync(ViewButtons.For(view, restore.UseSelectedCloudBackupCommand).Command, () => restore.MetadataPreview.Length > 0, () => restore.StatusMessage);
            ViewButtons.For(view, restore.ApplyRecommendedRestoreDefaultsCommand).Command.Execute(null);
            Assert.Equal((AppResources.BackupRestore_StatusRecommendedApplied, true), (restore.StatusMessage, restore.RestoreDocumentsFromBackup));
            Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Backups", company.Id.ToString("N"), "CloudDownloads"), restore.BackupFilePath);
            await RunAsync(restore.VerifyCommand, () => restore.StatusMessage.StartsWith("Backup verified: Acme Nails"), () => restore.StatusMessage);
            restore.ConfirmOverwriteAcknowledged = true;
            await RunAsync(restore.RestoreCommand, () => restore.StatusMessage.StartsWith("Restored"), () => restore.StatusMessage);
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
        }

        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
        Assert.Single(Directory.GetFiles(DatabasePathHelper.GetRestoreSafetyBackupsFolder(), "safety_*.zip"));
    }

    [Fact]
    public async Task Run_year_end_backs_the_company_up_first_with_the_saved_passphrase()
    {
        var (services, company) = await CompanyWithAnaAsync();
        var settingsService = services.GetRequiredService<ISettingsService>();
        var settings = await settingsService.LoadAsync();
        settings.BackupEncryptionPassphrase = "saved-pass";
        await settingsService.SaveAsync(settings);

        var yearEnd = await ProgramWindow.OpenModuleAsync<YearEndHomeViewModel>(services, company.Id, "YearEnd");
        yearEnd.RunYearEndCommand.Execute(null);
        await ProgramWindow.ModalAsync<RunYearEndViewModel>();

        Assert.Single(await services.GetRequiredService<ILocalBackupService>().GetHistoryAsync(company.Id), backup => backup.Notes == "Auto backup trigger: BeforeYearEndRun");
    }

    [Fact]
    public async Task Opening_a_company_makes_its_scheduled_backup_once_the_schedule_is_due()
    {
        var (services, company) = await CompanyWithAnaAsync();
        var settingsService = services.GetRequiredService<ISettingsService>();
        var settings = await settingsService.LoadAsync();
        settings.BackupEncryptionPassphrase = "saved-pass";
        await settingsService.SaveAsync(settings);
        var backups = services.GetRequiredService<ILocalBackupService>();

        await ProgramWindow.OpenModuleAsync<CompanyHomeViewModel>(services, company.Id, "Home");
        await Until(() => backups.GetHistoryAsync(company.Id).Result.Count == 1, () => "no scheduled backup");
        await ProgramWindow.OpenModuleAsync<CompanyHomeViewModel>(services, company.Id, "Home");
        await Task.Delay(500);

        var backup = Assert.Single(await backups.GetHistoryAsync(company.Id));
        Assert.Equal("Auto backup trigger: Scheduled", backup.Notes);
    }

    [Fact]
    public async Task A_timeline_snapshot_opens_as_json_and_the_snapshot_before_it_is_diffed_against_it()
    {
        var (services, company) = await CompanyWithAnaAsync();
        await App.SnapshotService!.CreateEmployeesSnapshotAsync(company.Id, "Before raise", "v1", "owner");
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
        {
            (await db.Employees.SingleAsync()).FirstName = "Anna";
            await db.SaveChangesAsync();
        }
        await Task.Delay(20);
        var latest = await App.SnapshotService.CreateEmployeesSnapshotAsync(company.Id, "After raise", "v2", "owner");
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
        {
            (await db.Employees.SingleAsync()).FirstName = "Annie";
            await db.SaveChangesAsync();
        }

        var reports = await ProgramWindow.OpenModuleAsync<ReportsHomeViewModel>(services, company.Id, "Report");
        reports.OpenTimelineWindowCommand.Execute(null);
        var timeline = await ProgramWindow.ModalAsync<TimelineViewModel>();
        await Until(() => timeline.Events.Any(e => e.SnapshotId == latest.SnapshotId), () => timeline.Events.Count + " events");
        timeline.SelectedEvent = timeline.Events.Single(e => e.SnapshotId == latest.SnapshotId);
        var detail = timeline.DetailViewModel;
        await Until(() => detail.LinkedSnapshot is not null, () => detail.StatusMessage);
        Assert.Contains(detail.AuditRows, r => r.StartsWith("Snapshot " + detail.LinkedSnapshot!.SnapshotId));

        detail.OpenSnapshotCommand.Execute(null);
        var json = await ProgramWindow.ModalAsync<JsonTextPreviewViewModel>();
        Assert.Contains("\"Anna\"", json.JsonText);

        detail.CompareToPreviousSnapshotCommand.Execute(null);
        var diff = await ProgramWindow.ModalAsync<SnapshotDiffViewModel>();
        Assert.Equal(AppResources.TimelineEventDetail_CompareToPreviousSnapshot, ((NavigationPage)Application.Current!.Windows[0].Page!.Navigation.ModalStack[^1]).CurrentPage.Title);
        await Until(() => diff.StatusMessage.EndsWith("detected."), () => diff.StatusMessage);
        var row = Assert.Single(diff.Rows, r => r.SnapshotValue == "Ana");
        Assert.Equal("Anna", row.CurrentValue);
    }
}
