using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Models.Payroll;
using zendeDex.Models.Timeline;
using zendeDex.Models.Versioning;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Recovery;
using zendeDex.Services.Timeline;
using zendeDex.Services.Ui;
using zendeDex.Services.Versioning;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Timeline;
using zendeDex.ViewModels.Versioning;

namespace zendeDex.Tests.Backup;

/// <summary>The restore window opened by "Restore old company", the timeline and the snapshot browser, driven as their buttons drive them.</summary>
[Collection("Home")]
public class RestoreTimelineScreensTests : TempHome, IDisposable
{
    private sealed class Yes : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    static RestoreTimelineScreensTests() => InlineMainThread.Use();

    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly AppDbContextFactory _app;
    private readonly CompanyDbContextFactory _companyDb = new();

    /// <summary>The app database is made after the base constructor has pointed HOME at the test's folder.</summary>
    public RestoreTimelineScreensTests()
    {
        _app = TestDatabases.CreateAppFactory();
        UiServiceLocator.Dialog = new Yes();
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        Dispose();
    }

    private static async Task RunAsync(ICommand command, Func<bool> done)
    {
        command.Execute(null);
        for (var i = 0; i < 600 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    private async Task<(CompanyService Companies, zendeDex.Models.Company Company, SnapshotService Snapshots, RollbackService Rollback)> CompanyWithAnaAsync()
    {
        var companies = new CompanyService(_app);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        await new EmployeeService(_companyDb).AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        var log = new RecoveryLogService(_app);
        var snapshots = new SnapshotService(_app, _companyDb, new SettingsService(), log, companies);
        return (companies, company, snapshots, new RollbackService(_app, _companyDb, new SettingsService(), companies, snapshots, log));
    }

    [Fact]
    public async Task Restore_old_company_brings_back_the_deleted_company_and_its_database()
    {
        var (companies, company, _, _) = await CompanyWithAnaAsync();
        var backup = await new LocalBackupService(_app, companies).CreateLocalBackupAsync(new BackupCreateRequest { CompanyId = company.Id, EncryptionPasscode = "4321" });
        await using (var db = _companyDb.CreateDbContext(company.Id))
            await db.Employees.ExecuteDeleteAsync();
        await using (var db = _app.CreateDbContext())
            await db.Companies.ExecuteDeleteAsync();

        // The hub exactly as MainWindowViewModel.RestoreOldCompanyCommand builds it.
        var closed = false;
        var hub = new BackupRestoreHubViewModel(null!, null!, null!, new SettingsService(), new RestoreService(companies), () => closed = true);
        Assert.True(hub.Restore.IsStandalone);
        hub.Restore.BackupFilePath = backup.BackupFilePath;
        hub.Restore.Passcode = "4321";
        hub.Restore.ConfirmOverwriteAcknowledged = true;
        await RunAsync(hub.Restore.RestoreCommand, () => closed);

        Assert.Equal("Acme Nails", (await companies.GetByIdAsync(company.Id))!.Name);
        await using (var db = _companyDb.CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
    }

    [Fact]
    public async Task The_timeline_lists_a_payroll_snapshot()
    {
        var (_, company, snapshots, rollback) = await CompanyWithAnaAsync();
        var batchId = Guid.NewGuid();
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            db.PayrollBatches.Add(new PayrollBatch
            {
                BatchId = batchId, CompanyId = company.Id, PayDate = DateTime.Today, PayPeriodStart = DateTime.Today.AddDays(-13), PayPeriodEnd = DateTime.Today,
                Status = PayrollBatchStatus.Finalized, CreatedAt = DateTime.UtcNow
            });
            await db.SaveChangesAsync();
        }
        var snapshot = await snapshots.CreatePayrollBatchSnapshotAsync(company.Id, batchId, "Before payroll", "v1", "owner");

        var timeline = new TimelineViewModel(company.Id, new TimelineService(_app, _companyDb, snapshots), snapshots, rollback, () => { });
        await RunAsync(timeline.RefreshCommand, () => timeline.Events.Any(e => e.SnapshotId == snapshot.SnapshotId));

        Assert.Contains(timeline.Events, e => e.SnapshotId == snapshot.SnapshotId && e.EventType == TimelineEventType.Snapshot);
    }

    [Fact]
    public async Task The_snapshot_browser_rolls_the_company_back_to_the_selected_snapshot()
    {
        var (_, company, snapshots, rollback) = await CompanyWithAnaAsync();
        Guid employeeId;
        await using (var db = _companyDb.CreateDbContext(company.Id))
            employeeId = (await db.Employees.SingleAsync()).Id;
        var snapshot = await snapshots.CreateEmployeesSnapshotAsync(company.Id, "Before raise", "v1", "owner");
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            (await db.Employees.SingleAsync()).FirstName = "Anna";
            await db.SaveChangesAsync();
        }

        var browser = new SnapshotBrowserViewModel(company.Id, snapshots, rollback, () => { });
        await RunAsync(browser.RefreshCommand, () => browser.Snapshots.Any(s => s.SnapshotId == snapshot.SnapshotId));
        // The screen's type filter.
        new zendeDex.Views.Maui.Modules.Modals.Recovery.SnapshotBrowserModuleView { BindingContext = browser }
            .GetVisualTreeDescendants().OfType<Picker>().Single(p => p.ItemsSource == browser.TypeFilters).SelectedItem = "Employees";
        Assert.Equal(SnapshotType.Employees, browser.SelectedTypeFilter);
        browser.SelectedSnapshot = browser.Snapshots.Single(s => s.SnapshotId == snapshot.SnapshotId);
        browser.SelectedRollbackScope = RollbackScope.Employee;
        browser.RollbackTargetId = employeeId.ToString();
        await RunAsync(browser.RollbackCommand, () => !string.IsNullOrEmpty(browser.StatusMessage) && browser.Snapshots.Count > 1);

        // The rollback's own result stays on the status line after the list reloads.
        Assert.Equal("Rollback completed successfully.", browser.StatusMessage);
        await using (var db = _companyDb.CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
    }

    [Fact]
    public async Task The_snapshot_browser_rolls_the_whole_company_back_and_keeps_its_payroll_batches()
    {
        var (_, company, snapshots, rollback) = await CompanyWithAnaAsync();
        var batchId = Guid.NewGuid();
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            var employeeId = (await db.Employees.SingleAsync()).Id;
            db.PayrollBatches.Add(new PayrollBatch
            {
                BatchId = batchId, CompanyId = company.Id, PayDate = DateTime.Today, PayPeriodStart = DateTime.Today.AddDays(-13), PayPeriodEnd = DateTime.Today,
                Status = PayrollBatchStatus.Finalized, CreatedAt = DateTime.UtcNow, TotalGross = 800m
            });
            db.Paychecks.Add(new Paycheck { Id = Guid.NewGuid(), EmployeeId = employeeId, PayrollBatchId = batchId, PayDate = DateTime.Today, GrossPay = 800m, NetPay = 700m });
            await db.SaveChangesAsync();
        }

        // The browser's Create snapshot button, with its default type Full.
        var browser = new SnapshotBrowserViewModel(company.Id, snapshots, rollback, () => { });
        await RunAsync(browser.CreateSnapshotCommand, () => browser.Snapshots.Any(s => s.SnapshotType == SnapshotType.Full));
        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            (await db.Employees.SingleAsync()).FirstName = "Anna";
            await db.SaveChangesAsync();
        }

        browser.SelectedSnapshot = browser.Snapshots.Single(s => s.SnapshotType == SnapshotType.Full);
        Assert.Equal(RollbackScope.EntireCompany, browser.SelectedRollbackScope);
        await RunAsync(browser.RollbackCommand, () => !string.IsNullOrEmpty(browser.StatusMessage) && browser.Snapshots.Count > 1);

        await using (var db = _companyDb.CreateDbContext(company.Id))
        {
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);
            Assert.Equal(800m, (await db.PayrollBatches.SingleAsync(b => b.BatchId == batchId)).TotalGross);
            Assert.Equal(batchId, (await db.Paychecks.SingleAsync()).PayrollBatchId);
        }
    }
}
