using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Accounting;
using zendeDex.Services.Backup;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Payroll;
using zendeDex.Services.Payroll.SalonManagement;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Tests.Payroll;

/// <summary>The payroll run and the paycheck history through their view models.</summary>
[Collection("Home")]
public class RunPayrollScreenTests : TempHome, IDisposable
{
    private readonly Microsoft.Maui.Controls.Application? _previousApp = Microsoft.Maui.Controls.Application.Current;

    public RunPayrollScreenTests()
    {
        InlineMainThread.Use();
        // The app's resources without a window left by an earlier test: the printing screen a finalized run offers returns at once.
        Microsoft.Maui.Controls.Application.Current = new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());
        // The user answers Yes to the run's confirmations (finalize over advisory warnings, void a check).
        UiServiceLocator.Dialog = new YesDialog();
    }

    public new void Dispose()
    {
        UiServiceLocator.Dialog = new MauiDialogService();
        Microsoft.Maui.Controls.Application.Current = _previousApp;
        base.Dispose();
    }

    [Fact]
    public Task Payroll_is_run_from_the_screen_hours_recalculate_approve_and_finalize() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var shell = new Shell();
        var vm = NewRun(world, shell, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.PayPeriodStart == PayrollWorld.PayDate.AddDays(-13), () => vm.StatusMessage);
        var first = Assert.Single(vm.Employees);
        ViewButtons.For(new zendeDex.Views.Maui.Modules.RunPayrollModuleView { BindingContext = vm }, vm.ReloadEmployeesCommand).Command.Execute(null);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1 && vm.Employees[0] != first, () => vm.StatusMessage);

        await FinalizeAsync(vm);

        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        var check = await db.Paychecks.SingleAsync();
        Assert.Equal((employee.Id, 2000m, 156.15m), (check.EmployeeId, check.GrossPay, check.FederalWithholding));
        Assert.Equal(PayrollBatchStatus.Finalized, (await db.PayrollBatches.SingleAsync()).Status);
    });

    [Fact]
    public Task A_bonus_on_the_check_withholds_the_table_tax_on_the_whole_gross() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync("Cara Lima", 30m);
        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        (vm.Employees[0].RegularHours, vm.Employees[0].Bonus) = (72m, 100m);
        vm.RecalculateCommand.Execute(null);
        await Until(() => vm.BatchGross == 2260m, () => vm.StatusMessage);

        // (2,260 × 26 − 16,100 standard deduction) gives 4,871.20 a year, 187.35 a check; not 12.00 on the bonus alone.
        Assert.Equal(187.35m, vm.Employees[0].FederalWithholding);
    });

    [Fact]
    public Task A_federal_carryforward_recovered_on_the_run_is_taken_out_of_the_net_pay() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await using (var seed = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            seed.PayrollTaxDeferralBalances.Add(new PayrollTaxDeferralBalance
            {
                Id = Guid.NewGuid(), CompanyId = world.CompanyId, EmployeeId = employee.Id, TaxType = "FederalCf",
                OutstandingAmount = 40m, LastAccruedAtUtc = DateTime.UtcNow, LastReason = "Withheld short"
            });
            await seed.SaveChangesAsync();
        }

        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        await FinalizeAsync(vm);

        // 40.00 spread over 4 pays: 10.00 more federal tax on top of the table's 156.15, and 10.00 less net.
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        var check = await db.Paychecks.SingleAsync();
        Assert.Equal(166.15m, check.FederalWithholding);
        Assert.Equal(check.GrossPay - check.FederalWithholding - check.StateWithholding - check.LocalWithholding
            - check.SocialSecurityTax - check.MedicareTax, check.NetPay);
    });

    [Fact]
    public Task A_monthly_run_started_on_the_first_ends_on_the_last_day_of_the_month() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        var company = await world.Companies.GetByIdAsync(world.CompanyId);
        company.PaySchedule = CompanyPaySchedule.Monthly;
        await world.Companies.UpdateAsync(company);
        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);

        // The user types the period start; the end fills in so the next period (April 1) does not overlap it.
        vm.PayPeriodStart = new DateTime(2026, 3, 1);
        Assert.Equal(new DateTime(2026, 3, 31), vm.PayPeriodEnd);
    });

    [Fact]
    public Task Generating_the_nacha_file_after_finalize_leaves_the_batch_finalized() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await world.AddApprovedAccountAsync(employee);
        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        vm.Employees[0].IsDirectDeposit = true;
        await FinalizeAsync(vm);

        vm.GenerateNachaFileCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("NACHA generated"), () => vm.StatusMessage);

        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.Equal(PayrollBatchStatus.Finalized, (await db.PayrollBatches.SingleAsync()).Status);
    });

    [Fact]
    public Task Print_checks_after_finalize_prints_the_saved_paychecks() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        await FinalizeAsync(vm);
        // The printing screen opens on the program's window, which this run has from here on.
        using var window = new zendeDex.Tests.Tax.ProgramWindow();

        vm.OpenCheckPrintingCommand.Execute(null);
        var print = await window.ModalAsync<CheckPrintingViewModel>();

        var saved = await world.Paychecks.GetByBatchAsync(world.CompanyId, vm.CurrentBatch!.BatchId);
        Assert.Equal(saved.Select(x => x.Id), print.FilteredPrintQueue.Select(x => x.Paycheck.Id));
    });

    [Fact]
    public Task A_paycheck_is_voided_from_the_history_and_restored() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        await world.RunAsync(check);
        var vm = new PaycheckHistoryViewModel(world.CompanyId, employee.Id, employee.FullName, world.Paychecks, world.Companies, world.Employees,
            new YtdCalculator(world.CompanyDb), new PdfExportService(null!), world.Calculator, new PayrollCorrectionService(world.CompanyDb, world.Employees),
            new PayrollReversalService(world.CompanyDb, world.Employees), new YtdAdjustmentService(new YtdCalculator(world.CompanyDb), world.Employees),
            world.Batches, new SettingsService(), new Shell());
        await Until(() => vm.Paychecks.Count == 1, () => vm.StatusMessage);

        var screen = new zendeDex.Views.Maui.Modules.PaycheckHistoryModuleView { BindingContext = vm };
        ViewButtons.For(screen, vm.VoidPaycheckCommand, vm.Paychecks[0]).Command.Execute(vm.Paychecks[0]);
        await Until(() => vm.Paychecks.Count == 1 && vm.Paychecks[0].Paycheck.IsVoid, () => vm.StatusMessage);
        ViewButtons.For(screen, vm.RevertVoidPaycheckCommand, vm.Paychecks[0]).Command.Execute(vm.Paychecks[0]);
        await Until(() => vm.Paychecks.Count == 1 && !vm.Paychecks[0].Paycheck.IsVoid, () => vm.StatusMessage);
    });

    [Fact]
    public Task The_advanced_sidebar_lists_the_period_warnings_and_the_readiness_recommendations() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        await world.AddEmployeeAsync();
        var vm = NewRun(world, PayrollWorld.PayDate.AddDays(-13), PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.Employees.Count == 1, () => vm.StatusMessage);
        vm.ShowAdvancedModeCommand.Execute(null);
        vm.Employees[0].RegularHours = 80m;
        vm.RecalculateCommand.Execute(null);
        await Until(() => vm.BatchGross == 2000m, () => vm.StatusMessage);
        vm.RunPreflightCommand.Execute(null);
        // Warnings (batch not approved, company details missing) and no blocker.
        await Until(() => vm.ShowAdvancedPeriodWarnings && vm.FinalizationReadinessRecommendations.Count > 0 && !vm.HasReadinessBlockers, () => vm.PreflightSummary);

        var sidebar = new zendeDex.Views.Maui.Modules.RunPayrollAdvancedSidebarView { BindingContext = vm };
        var shown = sidebar.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Label>()
            .Where(Shown).Select(l => l.Text).ToList();
        Assert.Contains(vm.SimpleFooterWarnings[0].Message, shown);
        // A warning is listed twice: among the period warnings and among the readiness recommendations.
        Assert.Equal(2, shown.Count(t => t == vm.FinalizationReadinessRecommendations[0]));

        static bool Shown(Microsoft.Maui.Controls.Element? e) =>
            e is null || ((e as Microsoft.Maui.Controls.VisualElement)?.IsVisible ?? true) && Shown(e.Parent);
    });

    internal static RunPayrollViewModel NewRun(PayrollWorld world, DateTime start, DateTime end, DateTime pay) => NewRun(world, new Shell(), start, end, pay);

    private static RunPayrollViewModel NewRun(PayrollWorld world, ICompanyShellNavigation shell, DateTime? start = null, DateTime? end = null, DateTime? pay = null)
    {
        var app = world.App;
        var settings = new SettingsService();
        var reports = new ReportService(world.CompanyDb, world.Reader);
        var liabilities = new PayrollLiabilityService(reports, app, world.CompanyDb, world.Companies,
            new DepositFrequencyEngine(world.CompanyDb, world.Companies), new AccountMappingService(app, world.Companies));
        var ytd = new YtdCalculator(world.CompanyDb);
        return new RunPayrollViewModel(world.CompanyId, world.Employees, world.Companies, world.Paychecks, world.Batches, world.Calculator,
            new zendeDex.Services.TimeTracking.TimesheetService(world.TimeTracking), new SalonManagementPayrollImportService(), world.Benefits, world.Garnishments,
            new WorkersCompService(world.CompanyDb), new PayrollReadinessService(), liabilities,
            new TaxPaymentService(app, new EftpsAutomationService(), new EftpsCredentialStore(), new StatePortalCredentialStore(), []), reports,
            new NachaFileGenerator(world.Companies, world.CompanyDb, new NachaBatchBuilder(), new PrenoteService(world.CompanyDb, world.Employees), world.Employees),
            new PdfExportService(new MauiPrintService()), ytd, new YtdAdjustmentService(ytd, world.Employees),
            new PayrollCorrectionService(world.CompanyDb, world.Employees), new PayrollReversalService(world.CompanyDb, world.Employees),
            new RetroPayService(new zendeDex.Services.TimeTracking.TimesheetService(world.TimeTracking), world.Calculator),
            new AutoBackupScheduler(settings, new LocalBackupService(app, world.Companies)), settings, shell,
            payPeriodStart: start, payPeriodEnd: end, payDate: pay);
    }

    /// <summary>Each row at 80 hours, recalculated, reviewed, approved and finalized from the screen.</summary>
    private static async Task FinalizeAsync(RunPayrollViewModel vm)
    {
        foreach (var row in vm.Employees)
            row.RegularHours = 80m;
        vm.RecalculateCommand.Execute(null);
        await Until(() => vm.BatchGross == 2000m * vm.Employees.Count, () => vm.StatusMessage);
        vm.MarkReviewedCommand.Execute(null);
        await Until(() => vm.IsBatchReviewed, () => vm.StatusMessage);
        vm.ApproveBatchCommand.Execute(null);
        await Until(() => vm.IsBatchApproved, () => vm.StatusMessage);
        vm.RunPayrollCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Payroll batch finalized") || vm.StatusMessage.StartsWith("Run payroll failed") || vm.StatusMessage.Contains("blocked"), () => vm.StatusMessage);
        Assert.StartsWith($"Payroll batch finalized with {vm.Employees.Count} paychecks", vm.StatusMessage);
        // The run goes on to offer printing and the liabilities; it is done when processing ends.
        await Until(() => !vm.IsPayrollProcessing, () => vm.StatusMessage);
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 400 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition(), status());
    }

    private sealed class YesDialog : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    private sealed class Shell : ICompanyShellNavigation
    {
        public List<string> Calls { get; } = new();
        public void ShowHome() => Calls.Add(nameof(ShowHome));
        public void OpenSetupGuide() => Calls.Add(nameof(OpenSetupGuide));
        public void ShowEmployeeList() => Calls.Add(nameof(ShowEmployeeList));
        public void ShowAddEmployee(Guid? employeeId) => Calls.Add(nameof(ShowAddEmployee));
        public void ShowPayrollSchedule() => Calls.Add(nameof(ShowPayrollSchedule));
        public void ShowPayrollCalendar() => Calls.Add(nameof(ShowPayrollCalendar));
        public void ShowPayrollLiabilities() => Calls.Add(nameof(ShowPayrollLiabilities));
        public void ShowRunPayroll() => Calls.Add(nameof(ShowRunPayroll));
        public void ShowRunPayroll(DateTime payPeriodStart, DateTime payPeriodEnd, DateTime payDate) => Calls.Add(nameof(ShowRunPayroll));
        public void ShowRunPayroll(IReadOnlyCollection<Guid> employeeIds) => Calls.Add(nameof(ShowRunPayroll));
        public void ShowRunPayroll(Employee employee) => Calls.Add(nameof(ShowRunPayroll));
        public void ShowPaycheckHistory(Guid employeeId) => Calls.Add(nameof(ShowPaycheckHistory));
    }
}
