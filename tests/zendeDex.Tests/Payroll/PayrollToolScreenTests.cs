using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Bootstrap;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.TimeTracking;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Payroll;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.EmployeeScreens;
using zendeDex.ViewModels.Payroll;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Payroll;

/// <summary>The run's copilot, change chart and compliance pack; schedule, calendar, corrections and supplemental pay.</summary>
[Collection("Home")]
public class PayrollToolScreenTests : TempHome, IDisposable
{
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly YesDialog _dialog = new();

    public PayrollToolScreenTests()
    {
        InlineMainThread.Use();
        UiServiceLocator.FilePicker = new SaveInFolderPicker(Home);
        UiServiceLocator.Dialog = _dialog;
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.FilePicker = _previousPicker;
        UiServiceLocator.Dialog = _previousDialog;
        Dispose();
    }

    [Fact]
    public Task Copilot_compliance_pack_and_quarterly_chart_work_on_a_run() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        // The app's statics (the support-ops service the pack links its bundle from) as the start wires them for this home.
        AppServiceStaticsBootstrap.Wire(new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider());
        var vm = RunPayrollScreenTests.NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        vm.Employees[0].RegularHours = 80m;
        vm.RecalculateCommand.Execute(null);
        await Until(() => vm.BatchGross == 2000m, () => vm.StatusMessage);

        vm.CopilotPrompt = "hourly overtime";
        vm.RunCopilotCommand.Execute(null);
        await Until(() => vm.CopilotInsights.Count > 0, () => vm.CopilotSummary);

        vm.ExportReadinessCertificateCommand.Execute(null);
        await Until(() => vm.StatusMessage.EndsWith("(support bundle linked)"), () => vm.StatusMessage + string.Join("; ", _dialog.Alerts));
        var pack = Assert.Single(Directory.GetFiles(Home, "PayrollComplianceEvidence_*.json"));
        var viewer = new PayrollCompliancePackViewerViewModel(pack, () => { });
        await Until(() => viewer.StatusMessage.StartsWith("Loaded"), () => viewer.StatusMessage);
        Assert.Contains("Acme Nails", viewer.CompanyText);
        Assert.Equal("1 row(s)", viewer.EmployeesText);
        var item = viewer.RecommendationItems.Concat(viewer.BlockerItems).First();
        ViewButtons.For(new zendeDex.Views.Maui.Modules.Modals.Reports.PayrollCompliancePackViewerModuleView { BindingContext = viewer }, viewer.CopyJsonPathValueCommand, item).Command.Execute(item);
        Assert.Equal(zendeDex.Resources.Strings.AppResources.RunPayroll_CompliancePackPathValueCopied, viewer.StatusMessage);

        vm.MarkReviewedCommand.Execute(null);
        await Until(() => vm.IsBatchReviewed, () => vm.StatusMessage);
        vm.ApproveBatchCommand.Execute(null);
        await Until(() => vm.IsBatchApproved, () => vm.StatusMessage);
        vm.RunPayrollCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Payroll batch finalized"), () => vm.StatusMessage);
        // With no window the chart host returns at once; the bars it shows are built first.
        vm.OpenQuarterlyChangeWindowCommand.Execute("all");
        await Until(() => vm.QuarterlyPayrollChangeBars.Count > 0, () => vm.QuarterlyChangeSummary);
    });

    [Fact]
    public Task Schedule_and_calendar_open_from_the_workspace_and_a_draft_day_continues_the_run() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        var draft = world.NewBatch();
        draft.PayDate = DateTime.Today;
        draft.PayPeriodStart = DateTime.Today.AddDays(-13);
        draft.PayPeriodEnd = DateTime.Today;
        await world.Batches.SaveDraftAsync(world.CompanyId, draft);
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(services);
        var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), services.GetRequiredService<ICompanyService>(),
            services.GetRequiredService<OnboardingStateService>(), new CompanyComplianceNavigationTarget { CompanyId = world.CompanyId, StartModuleKey = "Employee" });
        await Until(() => workspace.CurrentCompanyModuleViewModel is EmployeeListViewModel, () => workspace.SelectedModuleKey ?? "");

        ((EmployeeListViewModel)workspace.CurrentCompanyModuleViewModel!).SchedulePayrollCommand.Execute(null);
        var schedule = Assert.IsType<PayrollScheduleViewModel>(workspace.CurrentCompanyModuleViewModel);
        await Until(() => schedule.StatusMessage.StartsWith("Configure"), () => schedule.StatusMessage);
        schedule.SelectedPaySchedule = CompanyPaySchedule.Weekly;
        schedule.FirstPayrollDate = new DateTime(2026, 1, 2);
        schedule.SaveCommand.Execute(null);
        await Until(() => schedule.StatusMessage.StartsWith("Payroll schedule saved"), () => schedule.StatusMessage);
        Assert.Equal((CompanyPaySchedule.Weekly, new DateTime(2026, 1, 2)), ((await world.Companies.GetByIdAsync(world.CompanyId))!.PaySchedule, schedule.FirstPayrollDate));

        workspace.ShowPayrollCalendarCommand.Execute(null);
        var calendar = Assert.IsType<PayrollCalendarViewModel>(workspace.CurrentCompanyModuleViewModel);
        await Until(() => calendar.Days.Any(x => x.Date == DateTime.Today), () => calendar.StatusMessage);
        calendar.SelectDayCommand.Execute(calendar.Days.First(x => x.Date == DateTime.Today));
        await Until(() => calendar.SelectedDayDetail is not null, () => calendar.StatusMessage);
        Assert.Equal(1, calendar.SelectedDayDetail!.PayrollBatchCount);
        calendar.ContinuePayrollCommand.Execute(null);
        var run = Assert.IsType<RunPayrollViewModel>(workspace.CurrentCompanyModuleViewModel);
        Assert.Equal(DateTime.Today, run.PayDate);
    });

    [Fact]
    public Task A_posted_check_is_corrected_and_its_batch_reversed() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var original = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        var batch = await world.RunAsync(original);
        var ytd = new YtdCalculator(world.CompanyDb);
        var vm = new PayrollCorrectionsViewModel(world.CompanyId, world.Company, world.Companies, world.Employees, world.Paychecks, world.Calculator,
            ytd, new PdfExportService(null!), new PayrollCorrectionService(world.CompanyDb, world.Employees),
            new PayrollReversalService(world.CompanyDb, world.Employees), new YtdAdjustmentService(ytd, world.Employees), () => { });
        await Until(() => vm.OriginalPaychecks.Count == 1, () => vm.StatusMessage);
        // A check of another batch saved while the window is open is listed on Refresh.
        await world.Paychecks.AddAsync(world.CompanyId, await world.CalculatePaycheckAsync(employee, 40m, Guid.NewGuid()));
        ViewButtons.For(new zendeDex.Views.Maui.Modules.Modals.Payroll.PayrollCorrectionsModuleView { BindingContext = vm }, vm.LoadOriginalPayrollsCommand).Command.Execute(null);
        await Until(() => vm.OriginalPaychecks.Count == 2, () => vm.StatusMessage);

        vm.SelectedOriginalPaycheck = vm.OriginalPaychecks.Single(x => x.PayrollBatchId == batch.BatchId);
        vm.RegularHoursDelta = 8m;
        vm.Description = "Missed Saturday shift";
        vm.FinalizeCorrectionCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Correction finalized"), () => vm.StatusMessage);
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
            Assert.Equal(200m, (await db.Paychecks.SingleAsync(x => x.IsCorrection)).GrossPay);

        vm.SelectedOriginalPaycheck = vm.OriginalPaychecks.Single(x => x.PayrollBatchId == batch.BatchId);
        vm.ReverseOriginalBatchCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Batch reversed"), () => vm.StatusMessage);
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
            Assert.Contains(await db.Paychecks.Where(x => x.IsCorrection).ToListAsync(), x => x.GrossPay == -2000m);
    });

    [Fact]
    public Task A_bonus_correction_for_a_salaried_employee_carries_only_the_bonus() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync("Ben Ortiz");
        (employee.PayType, employee.SalaryAmount) = (PayType.Salary, 2500m);
        await world.Employees.UpdateAsync(world.CompanyId, employee);
        await world.RunAsync(await world.CalculatePaycheckAsync(employee, 0m, Guid.Empty));
        var ytd = new YtdCalculator(world.CompanyDb);
        var vm = new PayrollCorrectionsViewModel(world.CompanyId, world.Company, world.Companies, world.Employees, world.Paychecks, world.Calculator,
            ytd, new PdfExportService(null!), new PayrollCorrectionService(world.CompanyDb, world.Employees),
            new PayrollReversalService(world.CompanyDb, world.Employees), new YtdAdjustmentService(ytd, world.Employees), () => { });
        await Until(() => vm.SelectedOriginalPaycheck is not null, () => vm.StatusMessage);

        vm.BonusDelta = 300m;
        vm.FinalizeCorrectionCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Correction finalized"), () => vm.StatusMessage);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.Equal(300m, (await db.Paychecks.SingleAsync(x => x.IsCorrection)).GrossPay);
    });

    [Fact]
    public Task A_bonus_with_retro_pay_is_issued_as_a_supplemental_check() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var monday = new DateTime(2026, 3, 2);
        var entry = await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
        {
            EmployeeId = employee.Id, StoreId = "Main", ClockIn = monday.AddHours(8), ClockOut = monday.AddHours(16)
        }, "manager", "timecard");
        await world.TimeTracking.ApproveAsync(world.CompanyId, entry.EntryId, "manager");
        var ytd = new YtdCalculator(world.CompanyDb);
        var vm = new SupplementalPayrollViewModel(world.CompanyId, world.Company, world.Employees, world.Calculator,
            new PayrollCorrectionService(world.CompanyDb, world.Employees), new RetroPayService(new zendeDex.Services.TimeTracking.TimesheetService(world.TimeTracking), world.Calculator),
            new YtdAdjustmentService(ytd, world.Employees), () => { });
        await Until(() => vm.SelectedEmployee is not null, () => vm.StatusMessage);

        (vm.OldRate, vm.NewRate, vm.RetroFrom, vm.RetroTo) = (25m, 27m, monday.AddDays(-1), monday.AddDays(5));
        vm.CalculateRetroCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Retro computed"), () => vm.StatusMessage);
        Assert.Equal(16m, vm.RetroPayAmount);
        vm.BonusAmount = 484m;
        vm.IssueSupplementalCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Supplemental check issued"), () => vm.StatusMessage);

        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        var check = await db.Paychecks.SingleAsync();
        Assert.Equal((500m, 500m, 110m, true), (check.GrossPay, check.SupplementalWagesAmount, check.FederalWithholding, check.IsCorrection));
        // NC withholds its flat 3.99% on the supplemental pay.
        Assert.Equal(19.95m, check.StateWithholding);
    });

    [Fact]
    public Task Retro_pay_counts_every_week_from_the_start_through_the_end_date() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        // An 8-hour shift on Mondays 2 and 9 March and on Thursday 12 March, after the range.
        foreach (var day in new[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 9), new DateTime(2026, 3, 12) })
        {
            var entry = await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
            {
                EmployeeId = employee.Id, StoreId = "Main", ClockIn = day.AddHours(8), ClockOut = day.AddHours(16)
            }, "manager", "timecard");
            await world.TimeTracking.ApproveAsync(world.CompanyId, entry.EntryId, "manager");
        }
        var vm = new SupplementalPayrollViewModel(world.CompanyId, world.Company, world.Employees, world.Calculator,
            new PayrollCorrectionService(world.CompanyDb, world.Employees), new RetroPayService(new zendeDex.Services.TimeTracking.TimesheetService(world.TimeTracking), world.Calculator),
            new YtdAdjustmentService(new YtdCalculator(world.CompanyDb), world.Employees), () => { });
        await Until(() => vm.SelectedEmployee is not null, () => vm.StatusMessage);

        (vm.OldRate, vm.NewRate, vm.RetroFrom, vm.RetroTo) = (25m, 27m, new DateTime(2026, 3, 1), new DateTime(2026, 3, 10));
        vm.CalculateRetroCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Retro computed"), () => vm.StatusMessage);

        // 16 hours in the range at a 2.00 raise.
        Assert.Equal(32m, vm.RetroPayAmount);
    });
}
