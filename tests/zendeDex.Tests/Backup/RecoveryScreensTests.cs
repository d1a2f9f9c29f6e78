using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Audit;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Backup;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Recovery;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Recovery;
using zendeDex.ViewModels.Settings;

namespace zendeDex.Tests.Backup;

/// <summary>Safe mode, the disaster recovery wizard and data maintenance driven the way their buttons drive them.</summary>
[Collection("Home")]
public class RecoveryScreensTests : TempHome
{
    private sealed class Answer(bool yes) : IDialogService
    {
        public List<string> Questions { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") { Questions.Add(message); return Task.FromResult(yes); }
    }

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static RecoveryScreensTests() => InlineMainThread.Use();

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    private static Task RunAsync(ICommand command, Func<bool> done)
    {
        command.Execute(null);
        return Until(done);
    }

    private readonly AppDbContextFactory _app;
    private readonly CompanyDbContextFactory _companyDb;
    private readonly SettingsService _settings;

    /// <summary>Made after the base constructor has pointed HOME at the test's folder.</summary>
    public RecoveryScreensTests()
    {
        _app = TestDatabases.CreateAppFactory();
        _companyDb = new CompanyDbContextFactory();
        _settings = new SettingsService();
    }

    private async Task<(CompanyService Companies, zendeDex.Models.Company Company)> CompanyWithAnaAsync()
    {
        var companies = new CompanyService(_app);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(_companyDb).AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza", FullName = "Souza, Ana" });
        return (companies, company);
    }

    private AutoRepairService Repair(CompanyService companies) =>
        new(_app, _companyDb, companies, new RecoveryLogService(_app), new IncrementalRecoveryLogService(), new CloudBackupService(_settings), new RestoreService(companies), _settings);

    [Fact]
    public async Task Safe_mode_exports_employees_and_payroll_history_and_salvages_the_company()
    {
        var (companies, company) = await CompanyWithAnaAsync();
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            db.Paychecks.Add(new Paycheck { Id = Guid.NewGuid(), CompanyId = company.Id, EmployeeId = (await db.Employees.SingleAsync()).Id, PayDate = new DateTime(2025, 3, 7), GrossPay = 1234.5m, NetPay = 1000m });
            await db.SaveChangesAsync();
        }
        var vm = new SafeModeViewModel(company.Id, company, new EmployeeService(_companyDb), new PaycheckService(_companyDb), _settings,
            new RestoreService(companies), Repair(companies), new RecoveryLogService(_app), new CloudBackupService(_settings), () => { });

        await RunAsync(vm.ExportDataCommand, () => vm.StatusMessage.StartsWith("Data exported to"));

        var folder = vm.StatusMessage["Data exported to ".Length..];
        var files = Directory.GetFiles(Path.GetDirectoryName(folder)!, "*", SearchOption.AllDirectories);
        Assert.Contains("\"Souza, Ana\",2025-03-07,1234.50,1000.00", File.ReadAllText(files.Single(f => Path.GetFileName(f) == $"payroll_history_{company.Id:N}.csv")));
        Assert.Contains(",\"Souza, Ana\",", File.ReadAllText(files.Single(f => Path.GetFileName(f) == $"employees_{company.Id:N}.csv")));
        Assert.Contains(files, f => Path.GetFileName(f) == "settings_snapshot.json");

        await RunAsync(vm.CreateSalvagedCompanyCommand, () => vm.StatusMessage.StartsWith("Salvaged company created"));
        var salvaged = Guid.Parse(vm.StatusMessage.Split(": ")[1]);
        Assert.Equal("Acme Nails (Salvaged)", (await companies.GetByIdAsync(salvaged))!.Name);
    }

    private DisasterRecoveryWizardViewModel Wizard(CompanyService companies, zendeDex.Models.Company company) =>
        new(company.Id, company, new IntegrityChecker(_app), Repair(companies), new RestoreService(companies), new CloudBackupService(_settings),
            new RecoveryLogService(_app), _settings, new LocalBackupService(_app, companies), companies, () => { });

    [Fact]
    public async Task The_wizard_detects_the_missing_folders_repairs_them_and_moves_to_the_restart_step()
    {
        var (companies, company) = await CompanyWithAnaAsync();
        var vm = Wizard(companies, company);

        await RunAsync(vm.DetectIssuesCommand, () => vm.Step == 2);
        Assert.Equal("No critical problems were found.", vm.StatusMessage);
        Assert.Contains(vm.Issues, i => i.Check == "Documents");

        await RunAsync(vm.AutoRepairCommand, () => vm.Step == 8);
        Assert.StartsWith("Auto repair completed: ", vm.StatusMessage);
        Assert.DoesNotContain((await new IntegrityChecker(_app).CheckAsync(company.Id)).Issues, i => i.Check is "SyncQueue" or "Documents");
        var log = await new RecoveryLogService(_app).GetRecentAsync();
        Assert.Contains(log, l => l.Action == "RecoveryDetect");
        Assert.Contains(log, l => l.Action == "RecoveryAutoRepair" && l.Repaired);
    }

    [Fact]
    public async Task A_failed_local_restore_falls_back_to_the_cloud_which_is_off_by_default()
    {
        var (companies, company) = await CompanyWithAnaAsync();
        var vm = Wizard(companies, company);
        vm.LocalBackupPath = Path.Combine(Home, "missing.iqpbackup");

        await RunAsync(vm.RestoreLocalCommand, () => vm.Step == 5);

        Assert.EndsWith("\nCloud backup is turned off, so there is no cloud backup to restore.", vm.StatusMessage);
        Assert.Contains("Trying the latest cloud backup…", vm.StatusMessage);
        await using var db = _companyDb.CreateDbContext(company.Id);
        Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
    }

    /// <summary>The data maintenance screen on a company with one audit row past the default retention and one inside it.</summary>
    private async Task<DataMaintenanceViewModel> MaintenanceScreenAsync()
    {
        var companies = new CompanyService(_app);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            db.AuditTrailEntries.AddRange(
                new AuditTrailEntry { Id = Guid.NewGuid(), CompanyId = company.Id, TimestampUtc = DateTime.UtcNow.AddDays(-1200) },
                new AuditTrailEntry { Id = Guid.NewGuid(), CompanyId = company.Id, TimestampUtc = DateTime.UtcNow.AddDays(-10) });
            await db.SaveChangesAsync();
        }
        var vm = new DataMaintenanceViewModel(companies, _settings, new DataMaintenanceService(_companyDb), new LocalBackupService(_app, companies),
            new CloudBackupService(_settings), new RestoreService(companies), company.Id, () => { });
        await Until(() => vm.SelectedCompany?.CompanyId == company.Id);
        return vm;
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public async Task Data_maintenance_previews_the_rows_past_retention_and_deletes_them_after_a_backup_only_when_confirmed(bool confirm, int deleted)
    {
        var vm = await MaintenanceScreenAsync();
        // The encrypted manual backup's passcode box on the screen.
        new zendeDex.Views.Maui.Modules.Modals.Recovery.DataMaintenanceModuleView { BindingContext = vm }
            .GetVisualTreeDescendants().OfType<Entry>().Single(e => e.IsPassword).Text = "s3cret";
        Assert.Equal("s3cret", vm.ManualBackupPasscode);

        await RunAsync(vm.RefreshPreviewCommand, () => vm.StatusMessage.Length > 0);
        Assert.Equal("Preview ready: 1 rows to delete.", vm.StatusMessage);
        Assert.Equal("Rows to delete: 1", vm.TotalRowsToDeleteLabel);

        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new Answer(confirm);
        try
        {
            await RunAsync(vm.RunCleanupCommand, () => vm.RunCleanupCommand.CanExecute(null));
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
        }

        await using (var db = _companyDb.CreateDbContext(vm.SelectedCompany!.CompanyId))
            Assert.Equal(2 - deleted, await db.AuditTrailEntries.CountAsync());
        Assert.Equal(confirm, File.Exists(vm.LastBackupPath));
        if (confirm)
            Assert.StartsWith("Cleanup complete: 1 rows deleted", vm.StatusMessage);
    }

    [Fact]
    public async Task Data_maintenance_asks_about_the_rows_a_lowered_retention_day_will_delete_after_an_earlier_preview()
    {
        var vm = await MaintenanceScreenAsync();
        vm.CreateBackupBeforeCleanup = false;
        await RunAsync(vm.RefreshPreviewCommand, () => vm.StatusMessage.Length > 0);
        Assert.Equal("Rows to delete: 1", vm.TotalRowsToDeleteLabel);

        vm.AuditTrailRetentionDays = 5;
        var answer = new Answer(true);
        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = answer;
        try
        {
            await RunAsync(vm.RunCleanupCommand, () => vm.StatusMessage.StartsWith("Cleanup complete"));
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
        }

        Assert.StartsWith("Delete 2 rows from Acme Nails?", Assert.Single(answer.Questions));
        Assert.StartsWith("Cleanup complete: 2 rows deleted", vm.StatusMessage);
    }
}
