using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using zendeDex.Models.Garnishments;
using zendeDex.Models.TimeTracking;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Payroll;
using zendeDex.Services.Portal;
using zendeDex.Services.Recovery;
using zendeDex.Services.Sync;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Benefits;
using zendeDex.ViewModels.Employees;
using zendeDex.ViewModels.Garnishments;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.TimeTracking;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Payroll;

/// <summary>Time clock, timesheet approval, benefits, garnishments and workers' comp through their screens, joined by a payroll run.</summary>
[Collection("Home")]
public class TimeAndDeductionScreenTests : TempHome, IDisposable
{
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly ILockService? _previousLocks = App.LockService;

    // The program's App for the styles the views look up.
    static TimeAndDeductionScreenTests() => Application.Current ??= new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());

    public TimeAndDeductionScreenTests()
    {
        InlineMainThread.Use();
        UiServiceLocator.FilePicker = new SaveInFolderPicker(Home);
        UiServiceLocator.Dialog = new YesDialog();
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.FilePicker = _previousPicker;
        UiServiceLocator.Dialog = _previousDialog;
        App.LockService = _previousLocks;
        Dispose();
    }

    [Fact]
    public async Task An_offline_shift_with_break_and_lunch_is_kept_unsynced_until_synced()
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        var vm = new ClockInOutViewModel(world.CompanyId, world.Employees, world.TimeTracking, () => { });
        await Until(() => vm.SelectedEmployee is not null, () => vm.StatusMessage);
        (vm.Pin, vm.OfflineMode) = ("6789", true);

        vm.ClockInCommand.Execute(null);
        await Until(() => vm.CanTrackBreakLunch, () => vm.StatusMessage);
        foreach (var command in new[] { vm.StartBreakCommand, vm.EndBreakCommand, vm.StartLunchCommand, vm.EndLunchCommand })
            command.Execute(null);
        vm.ClockOutCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Clocked out"), () => vm.StatusMessage);
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            var entry = await db.TimeEntries.SingleAsync();
            Assert.False(entry.IsSynced);
            Assert.DoesNotContain("StartUtc", entry.Notes ?? "");
        }

        vm.SyncOfflineCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Offline entries synced.", () => vm.StatusMessage);
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
            Assert.True((await db.TimeEntries.SingleAsync()).IsSynced);
    }

    [Fact]
    public async Task A_manager_corrects_approves_and_rejects_entries_under_the_record_lock()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var monday = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Local);
        foreach (var day in new[] { 0, 1 })
            await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
            {
                EmployeeId = employee.Id, StoreId = "Main", ClockIn = monday.AddDays(day).ToUniversalTime(), ClockOut = monday.AddDays(day).AddHours(8).ToUniversalTime()
            }, "clock", "clock");
        App.LockService = new LockService(new SettingsService(), new RecoveryLogService(world.App));
        var vm = new TimesheetApprovalViewModel(world.CompanyId, world.TimeTracking, world.Employees, () => { });
        await Until(() => vm.PendingEntries.Count == 2, () => vm.StatusMessage);
        Assert.True(vm.IsEditEnabled && App.LockService.CanEdit(world.CompanyId, "TimesheetApproval", world.CompanyId.ToString("N") + "-approval"));
        vm.ManagerName = "manager";

        vm.SelectedEntry = vm.PendingEntries.Single(x => x.ClockIn == monday.ToUniversalTime());
        vm.EditClockOutText = monday.AddHours(9).ToString("yyyy-MM-dd HH:mm");
        vm.SaveCorrectionCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Correction saved.", () => vm.StatusMessage);
        vm.SelectedEntry = vm.PendingEntries.Single(x => x.ClockIn == monday.ToUniversalTime());
        vm.ApproveCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Entry approved." && vm.PendingEntries.Count == 1, () => vm.StatusMessage);
        vm.ApprovalNote = "wrong day";
        vm.RejectCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Entry rejected." && vm.PendingEntries.Count == 0, () => vm.StatusMessage);

        var week = await new zendeDex.Services.TimeTracking.TimesheetService(world.TimeTracking).GetWeeklyTimesheet(world.CompanyId, employee.Id, monday.Date.AddDays(-1));
        Assert.Equal(9m, week.TotalRegularHours);
        Assert.Contains(await world.Employees.GetAuditLogsAsync(world.CompanyId, employee.Id), x => x.Action == "TimesheetCorrection");
    }

    [Fact]
    public Task An_enrollment_saved_with_its_override_entries_empty_takes_the_plans_percentage() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        await world.Benefits.SavePlanAsync(world.CompanyId, new zendeDex.Models.Benefits.BenefitPlan
        {
            BenefitPlanId = Guid.NewGuid(), CompanyId = world.CompanyId, Name = "Lotus 401(k)", Code = "401K", IsPreTax = true, Active = true,
            EmployeeContributionType = zendeDex.Models.Benefits.BenefitContributionType.PercentOfGross, EmployeeContributionValue = 4m
        });
        var enrollments = new EmployeeBenefitsViewModel(world.CompanyId, world.Employees, world.Benefits, () => { });
        var screen = new zendeDex.Views.Maui.Modules.Modals.Payroll.EmployeeBenefitsModuleView { BindingContext = enrollments };
        await Until(() => enrollments.SelectedEmployee is not null && enrollments.SelectedPlan is not null, () => enrollments.StatusMessage);
        ViewButtons.For(screen, enrollments.EnrollCommand).Command.Execute(null);
        await Until(() => enrollments.SelectedEnrollment is not null, () => enrollments.StatusMessage);
        // Both override entries typed in and cleared again: empty, as they were.
        foreach (var entry in screen.GetVisualTreeDescendants().OfType<Entry>())
        {
            entry.Text = "5";
            entry.Text = "";
        }
        enrollments.SelectedEnrollment!.EffectiveDate = new DateTime(2026, 1, 1);
        ViewButtons.For(screen, enrollments.SaveEnrollmentCommand).Command.Execute(null);
        await Until(() => enrollments.StatusMessage == "Enrollment updated.", () => enrollments.StatusMessage);

        var run = RunPayrollScreenTests.NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => run.IsPayrollEmployeesReady && run.Employees.Count == 1, () => run.StatusMessage);
        run.Employees[0].RegularHours = 80m;
        run.RecalculateCommand.Execute(null);
        await Until(() => run.BatchGross == 2000m, () => run.StatusMessage);
        Assert.Equal(80m, run.Employees[0].BenefitPreTaxDeductions);
    });

    [Fact]
    public async Task A_timesheet_approval_held_on_another_workstation_turns_editable_when_its_release_arrives()
    {
        var world = await PayrollWorld.CreateAsync();
        var (portal, url) = await zendeDex.Tests.Backup.PortalTests.StartPortalAsync(Path.Combine(Home, "portal"));
        await using var _ = portal;
        await zendeDex.Tests.Backup.PortalTests.ConfigureCloudAsync(url, "portal-key");
        using var other = new HttpClient { BaseAddress = new Uri(url) };
        other.DefaultRequestHeaders.Add("X-Backup-Api-Key", "portal-key");
        var held = await (await other.PostAsJsonAsync("/api/lock/acquire", new
            {
                companyId = world.CompanyId, entityName = "TimesheetApproval", entityId = world.CompanyId.ToString("N") + "-approval",
                lockedByUserId = "maria", lockedByDeviceId = "OFFICE-PC", lockType = 0, durationSeconds = 300
            })).Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        App.LockService = new LockService(new SettingsService(), new RecoveryLogService(world.App));
        var vm = new TimesheetApprovalViewModel(world.CompanyId, world.TimeTracking, world.Employees, () => { });
        await Until(() => vm.LockBannerMessage == "This record is currently being edited by maria on OFFICE-PC.", () => vm.LockBannerMessage);
        Assert.False(vm.IsEditEnabled);

        await other.PostAsJsonAsync("/api/lock/release", new { companyId = world.CompanyId, lockId = held.GetProperty("lock").GetProperty("lockId").GetGuid(), lockedByUserId = "maria", lockedByDeviceId = "OFFICE-PC" });
        await Until(() => vm.IsEditEnabled && vm.LockBannerMessage.Length == 0, () => vm.LockBannerMessage);
    }

    [Fact]
    public Task Benefit_garnishment_and_workers_comp_setups_apply_in_a_run_and_their_reports_export() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var planSetup = new BenefitPlanSetupViewModel(world.CompanyId, world.Benefits, () => { });
        planSetup.NewPlanCommand.Execute(null);
        planSetup.SelectedPlan!.Name = "401(k)";
        planSetup.SavePlanCommand.Execute(null);
        await Until(() => planSetup.StatusMessage == "Benefit plan saved.", () => planSetup.StatusMessage);

        var enrollments = new EmployeeBenefitsViewModel(world.CompanyId, world.Employees, world.Benefits, () => { });
        await Until(() => enrollments.SelectedEmployee is not null && enrollments.SelectedPlan is not null, () => enrollments.StatusMessage);
        enrollments.EnrollCommand.Execute(null);
        await Until(() => enrollments.Enrollments.Count == 1, () => enrollments.StatusMessage);
        enrollments.SelectedEnrollment!.EffectiveDate = new DateTime(2026, 1, 1);
        enrollments.SaveEnrollmentCommand.Execute(null);
        await Until(() => enrollments.StatusMessage == "Enrollment updated.", () => enrollments.StatusMessage);

        var orders = new GarnishmentSetupViewModel(world.CompanyId, world.Employees, world.Garnishments, () => { });
        await Until(() => orders.SelectedEmployee is not null, () => orders.StatusMessage);
        // The screen's first load ends by selecting the employee's first order (none yet), which drops
        // an order started before it; the order is started again until one is saved.
        await Until(() =>
        {
            if (orders.StatusMessage == "Garnishment order saved.")
                return true;
            if (orders.SelectedOrder is null && world.Garnishments.GetOrdersAsync(world.CompanyId, employee.Id).Result.Count == 0)
            {
                orders.NewOrderCommand.Execute(null);
                if (orders.SelectedOrder is { } order)
                    (order.IssuingAgency, order.CaseNumber, order.StartDate) = ("NC Child Support", "CS-7", new DateTime(2026, 1, 1));
                orders.SaveOrderCommand.Execute(null);
            }
            return false;
        }, () => orders.StatusMessage);

        var workersComp = new WorkersCompSetupViewModel(world.CompanyId, new WorkersCompService(world.CompanyDb), () => { });
        await Until(() => workersComp.StatusMessage.StartsWith("Loaded"), () => workersComp.StatusMessage);
        workersComp.NewClassCodeCommand.Execute(null);
        (workersComp.Selected!.ClassCode, workersComp.Selected.Description, workersComp.Selected.RatePerHundred) = ("8017", "Retail store", 1.5m);
        workersComp.SaveClassCodeCommand.Execute(null);
        await Until(() => workersComp.ClassCodes.Any(x => x.ClassCode == "8017") && workersComp.StatusMessage.StartsWith("Loaded"), () => workersComp.StatusMessage);
        // The employee card's pay setup: the class code picked from the company's codes, saved with the employee.
        var card = new EmployeeCardViewModel(world.CompanyId, employee.Id, world.Employees, new PrenoteService(world.CompanyDb, world.Employees),
            new PortalManagementService(world.CompanyDb), world.Companies, new YtdCalculator(world.CompanyDb), new WorkersCompService(world.CompanyDb), UiServiceLocator.FilePicker, null!);
        await Until(() => card.EmployeeNameDisplay == "Ana Souza" && card.WorkersCompClassCodes.Count == 1, () => card.StatusMessage);
        var picker = new zendeDex.Views.Maui.Modules.EmployeeCardModuleView { BindingContext = card }.GetVisualTreeDescendants().OfType<Picker>()
            .Single(p => ReferenceEquals(p.ItemsSource, card.WorkersCompClassCodes));
        picker.SelectedIndex = 0;
        (card.Employee.FirstName, card.Employee.LastName) = ("Ana", "Souza");
        card.SaveCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusSavedEligible, () => card.StatusMessage);

        var run = RunPayrollScreenTests.NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => run.IsPayrollEmployeesReady && run.Employees.Count == 1, () => run.StatusMessage);
        var row = run.Employees[0];
        row.RegularHours = 80m;
        run.RecalculateCommand.Execute(null);
        await Until(() => run.BatchGross == 2000m, () => run.StatusMessage);
        Assert.Equal((60m, 100m, 30m), (row.BenefitPreTaxDeductions, row.GarnishmentWithholding, row.EmployerWorkersCompPremium));
        run.MarkReviewedCommand.Execute(null);
        await Until(() => run.IsBatchReviewed, () => run.StatusMessage);
        run.ApproveBatchCommand.Execute(null);
        await Until(() => run.IsBatchApproved, () => run.StatusMessage);
        run.RunPayrollCommand.Execute(null);
        await Until(() => run.StatusMessage.StartsWith("Payroll batch finalized"), () => run.StatusMessage);

        var remittance = new GarnishmentRemittanceViewModel(world.CompanyId, world.Garnishments, new PdfExportService(null!), () => { });
        await Until(() => remittance.Rows.Count == 1, () => remittance.StatusMessage);
        remittance.ExportCsvCommand.Execute(null);
        await Until(() => remittance.StatusMessage.EndsWith(".csv"), () => remittance.StatusMessage);
        var csv = File.ReadAllLines(remittance.StatusMessage["Exported to ".Length..]);
        Assert.StartsWith("\"NC Child Support\",", csv[1]);
        Assert.EndsWith(",1,100.00", csv[1]);
        remittance.ExportPdfCommand.Execute(null);
        await Until(() => remittance.StatusMessage.EndsWith(".pdf"), () => remittance.StatusMessage);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(remittance.StatusMessage["Exported to ".Length..]), 0, 4));

        (workersComp.ExportStart, workersComp.ExportEnd) = (new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
        workersComp.ExportCsvCommand.Execute(null);
        var premiums = Path.Combine(Home, "workers-comp-premium-20260301-20260331.csv");
        // The status names the file once it is written.
        await Until(() => workersComp.StatusMessage.Contains(premiums), () => workersComp.StatusMessage);
        Assert.Contains(",\"Ana Souza\",", File.ReadAllText(premiums));
        Assert.Contains(",\"NC\",\"8017\",\"Retail store\",2000.00,1.5000,30.00", File.ReadAllText(premiums));
    });
}
