using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Onboarding;
using zendeDex.Models.Reminders;
using zendeDex.Models.Reports;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Payments;
using zendeDex.Services.Security;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Alerts;
using zendeDex.ViewModels.Dashboard;
using zendeDex.ViewModels.Payments;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.Reports;
using static zendeDex.Tests.EFile.EFileScreenTests;

namespace zendeDex.Tests.Tax;

/// <summary>
/// The tax screens that sit in the start cycle (liability dashboard, alert center, payment center,
/// post-payroll prompt, NC-3/NC-5), driven through their bound commands.
/// </summary>
[Collection("Home")]
public class TaxHubScreenTests : TempHome, IDisposable
{
    /// <summary>
    /// Using the whole previous year keeps every quarter the tests use closed and past due,
    /// whatever today's date is.
    /// </summary>
    private static readonly int LastYear = DateTime.Today.Year - 1;
    /// <summary>
    /// The dialog answers every confirmation with yes and records each alert, and the tests assert
    /// on those alerts.
    /// </summary>
    private readonly RecordingDialog _dialog = new(confirm: true);
    /// <summary>
    /// Saved before the constructor swaps in the recording services, so Dispose can restore them
    /// for later tests.
    /// </summary>
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;

    public TaxHubScreenTests()
    {
        InlineMainThread.Use();
        UiServiceLocator.Dialog = _dialog;
        // The picker is replaced so that exports complete without waiting on a user.
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
    }

    /// <summary>
    /// Dispose() below is a simple-name call, which cannot reach this explicit interface
    /// implementation. It binds to the inherited Dispose, so there is no recursion.
    /// </summary>
    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        UiServiceLocator.FilePicker = _previousPicker;
        // Tests assign these App statics directly, so they are cleared to keep them from leaking
        // into the next test in the collection.
        App.FeatureGate = null!;
        App.CredentialVaultService = null;
        Dispose();
    }

    /// <summary>
    /// Returns an empty string when nothing matches, so callers can poll on Length &gt; 0. Only the
    /// first match anywhere under Home counts.
    /// </summary>
    private string Written(string pattern) => Directory.EnumerateFiles(Home, pattern, SearchOption.AllDirectories).FirstOrDefault() ?? string.Empty;

    [Fact]
    public async Task Liability_dashboard_refresh_is_refused_without_a_plan_and_loads_once_a_trial_runs()
    {
        var world = new TaxWorld();
        // A payday on 13 February falls in Q1.
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 3000m);
        var states = new OnboardingStateService(new SettingsService());
        // A fresh onboarding state holds no plan, so the gate refuses the dashboard's load.
        App.FeatureGate = new FeatureGateService(states);
        var vm = new PayrollLiabilityDashboardViewModel(world.CompanyId, world.Company, world.Reports, world.Payments, world.Liabilities, world.Companies);
        await Until(() => !vm.IsBusy && vm.StatusMessage.Length > 0, () => vm.StatusMessage);
        Assert.DoesNotContain("Loaded", vm.StatusMessage);
        Assert.Empty(vm.UnpaidLiabilities);

        var state = await states.LoadAsync();
        // The trial end in 2999 keeps the plan active whenever the test runs.
        SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","plan":"pro","trialEndUtc":"2999-01-01T00:00:00Z"}""");
        await states.SaveAsync(state);
        vm.SelectedRangePreset = LiabilityDateRangePreset.Custom;
        vm.CustomStartDate = new DateTime(LastYear, 1, 1);
        vm.CustomEndDate = new DateTime(LastYear, 12, 31);
        // Changing the preset and the dates can start loads of their own. Waiting until the
        // dashboard is idle keeps Refresh from being issued while one of those loads is still
        // running.
        await Until(() => !vm.IsBusy, () => vm.StatusMessage);
        vm.RefreshCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Loaded"), () => vm.StatusMessage);
        Assert.Contains(vm.UnpaidLiabilities, l => l.LiabilityType == PayrollLiabilityType.Form941Quarterly);
    }

    [Fact]
    public async Task Liability_dashboard_opens_the_quarter_s_detail_where_an_adjustment_needs_a_reason_and_changes_what_is_owed()
    {
        using var program = new ProgramWindow();
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 3000m);
        var states = program.Services.GetRequiredService<OnboardingStateService>();
        var state = await states.LoadAsync();
        SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","plan":"pro","trialEndUtc":"2999-01-01T00:00:00Z"}""");
        await states.SaveAsync(state);
        var dashboard = await program.OpenModuleAsync<PayrollLiabilityDashboardViewModel>(world.CompanyId, "PayrollLiabilities");
        dashboard.SelectedRangePreset = LiabilityDateRangePreset.Custom;
        dashboard.CustomStartDate = new DateTime(LastYear, 1, 1);
        dashboard.CustomEndDate = new DateTime(LastYear, 12, 31);
        await Until(() => !dashboard.IsBusy, () => dashboard.StatusMessage);
        dashboard.RefreshCommand.Execute(null);
        await Until(() => dashboard.StatusMessage.StartsWith("Loaded"), () => dashboard.StatusMessage);

        dashboard.ViewDetailCommand.Execute(dashboard.UnpaidLiabilities.First(l => l.LiabilityType == PayrollLiabilityType.Form941Quarterly));
        var detail = await program.ModalAsync<PayrollLiabilityDetailViewModel>();
        // 3,000 × 25.3% = 759 owed for the quarter.
        Assert.Equal(759m, detail.Detail.Summary.OutstandingBalance);
        detail.AdjustmentAmount = -59m;
        detail.SaveAdjustmentCommand.Execute(null);
        // Without a reason the save is refused with an alert, and no adjustment is stored.
        await Until(() => !detail.IsBusy && _dialog.Alerts.Contains("Please enter a reason for this adjustment."), () => detail.StatusMessage);
        Assert.Empty(detail.Adjustments);

        detail.AdjustmentReason = "Prior-quarter credit";
        detail.SaveAdjustmentCommand.Execute(null);
        await Until(() => !detail.IsBusy && detail.StatusMessage == "Adjustment saved and detail refreshed.", () => detail.StatusMessage);
        // The adjustment is netted into the balance: 759 − 59 = 700.
        Assert.Equal(-59m, Assert.Single(detail.Adjustments).AdjustmentAmount);
        Assert.Equal(700m, detail.Detail.Summary.OutstandingBalance);
    }

    [Fact]
    public async Task Company_home_compliance_widget_scores_the_overdue_quarter_and_opens_the_compliance_report_in_the_workspace()
    {
        using var program = new ProgramWindow();
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        // A payday five months back lies in a quarter that closed at least two months ago, so its
        // liability is overdue and the score drops below 100.
        await world.PostPaychecksAsync(DateTime.Today.AddMonths(-5), 10000m);
        var home = await program.OpenModuleAsync<zendeDex.ViewModels.CompanyHomeViewModel>(world.CompanyId, "Home");
        var widget = home.ComplianceWidget;
        await Until(() => !widget.IsBusy && widget.StatusMessage.StartsWith("Last updated"), () => widget.StatusMessage);
        Assert.True(widget.Score < 100);

        widget.OpenFullReportCommand.Execute(null);
        // The report replaces the module inside the same workspace rather than opening as a modal,
        // and it is there as soon as the command returns.
        var report = Assert.IsType<zendeDex.ViewModels.Compliance.ComplianceReportViewModel>(program.Workspace!.CurrentCompanyModuleViewModel);
        await Until(() => !report.IsBusy && report.Score == widget.Score, () => report.Recommendations);
        Assert.Contains("overdue", report.OutstandingLiabilities, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Alert_center_lists_saved_alerts_most_severe_first_and_dismisses_the_selected_one()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 3000m);
        // Alerts are generated as of 5 May of that year, after Q1 closed, so at least one of them
        // is critical.
        await world.Reminders.SaveAlertsAsync(await world.Reminders.GenerateAlertsAsync(world.CompanyId, new DateTime(LastYear, 5, 5)));
        var total = await world.Reminders.GetActiveAlertCountAsync(world.CompanyId);
        var changes = 0;
        var vm = new AlertCenterViewModel(world.CompanyId, world.Company, world.Reminders, world.Liabilities, world.Reports, world.Payments, () => changes++);
        await Until(() => !vm.IsBusy && vm.StatusMessage.Length > 0, () => vm.StatusMessage);
        Assert.Equal($"{total} active alert(s).", vm.StatusMessage);
        Assert.Equal(ReminderSeverity.Critical, vm.SelectedAlert!.Severity);
        var dismissed = vm.SelectedAlert.AlertId;

        vm.DismissCommand.Execute(null);
        await Until(() => vm.StatusMessage == $"{total - 1} active alert(s).", () => vm.StatusMessage);
        Assert.DoesNotContain(vm.Alerts, a => a.AlertId == dismissed);
        // Counts calls of the change callback; the test expects two across the initial load and
        // the single dismissal.
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task Payment_center_generates_the_auto_pay_schedule_once()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 3000m);
        var nc = new NcDorPaymentService(world.App, world.Payments, world.Companies);
        var eftps = new EftpsPaymentService(world.App, world.Payments, world.Companies);
        var scheduler = new PaymentSchedulerService(world.App, world.Companies, world.Liabilities, eftps, nc);
        var vm = new TaxPaymentCenterViewModel(world.CompanyId, world.Companies, world.Payments, scheduler, eftps, nc, world.Reports);
        vm.RefreshCommand.Execute(null);
        await Until(() => !vm.IsBusy && vm.StatusMessage.StartsWith("Loaded"), () => vm.StatusMessage);
        // Auto-pay is already on for the company, so generating the schedule needs no other setup.
        Assert.True(vm.IsAutoPayEnabled);

        vm.GenerateScheduleCommand.Execute(null);
        await Until(() => !vm.IsBusy && vm.StatusMessage.StartsWith("Generated"), () => vm.StatusMessage);
        var scheduled = vm.UpcomingPayments.Count + vm.ScheduledPayments.Count;
        Assert.True(scheduled > 0);
        // Each generated task is one PaymentHistory row, so the two counts must agree.
        await using (var db = world.App.CreateDbContext())
            Assert.Equal(scheduled, await db.PaymentHistory.CountAsync());

        // A second run finds nothing new, so the schedule is not duplicated.
        vm.GenerateScheduleCommand.Execute(null);
        await Until(() => !vm.IsBusy && vm.StatusMessage.StartsWith("No new payment tasks"), () => vm.StatusMessage);
    }

    [Fact]
    public async Task Payment_center_polls_an_unconfirmed_EFTPS_task_to_rejected_and_retries_it_into_a_recorded_payment()
    {
        using var program = new ProgramWindow();
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        // The scheduler looks one month back and six ahead.
        await world.PostPaychecksAsync(DateTime.Today, 3000m);
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.CompanyId, "Report");
        reports.ShowTaxPaymentCenterCommand.Execute(null);
        var center = await program.ModalAsync<TaxPaymentCenterViewModel>();
        center.RefreshCommand.Execute(null);
        await Until(() => !center.IsBusy && center.StatusMessage.StartsWith("Loaded"), () => center.StatusMessage);
        center.GenerateScheduleCommand.Execute(null);
        await Until(() => !center.IsBusy && center.StatusMessage.StartsWith("Generated"), () => center.StatusMessage);
        var task = center.UpcomingPayments.Concat(center.ScheduledPayments).First(p => p.JurisdictionType == PaymentJurisdictionType.Federal);

        // Polling a task that has no EFTPS confirmation marks it Rejected, which moves it into
        // FailedPayments.
        center.PollStatusCommand.Execute(task);
        await Until(() => !center.IsBusy && center.StatusMessage == "Payment status refreshed.", () => center.StatusMessage);
        var rejected = Assert.Single(center.FailedPayments);
        Assert.Equal((task.Id, PaymentScheduleStatus.Rejected), (rejected.Id, rejected.Status));

        center.RetryPaymentCommand.Execute(rejected);
        // The retry checks credentials first; with none stored, it stops before any payment window
        // opens.
        await Until(() => !center.IsBusy && center.StatusMessage == "Credential validation failed: EFTPS credentials are missing.", () => center.StatusMessage);

        // Saved through the program's own store under the company's EIN, so that the next retry
        // finds them.
        await program.Services.GetRequiredService<IEftpsCredentialStore>().SaveAsync(
            new zendeDex.Models.Eftps.EftpsCredentials { EIN = world.Company.EIN, EftpsPin = "1234", EftpsInternetPassword = "eftps-pass" });
        center.RetryPaymentCommand.Execute(rejected);
        var pay = await program.ModalAsync<zendeDex.ViewModels.Taxes.PayTaxViewModel>();
        pay.ExternalEftpsConfirmation = "270512345678901";
        pay.RecordExternalEftpsPaymentCommand.Execute(null);
        // On failure, both statuses are shown, because the error can surface in either window.
        await Until(() => !center.IsBusy && center.StatusMessage == "Payment recorded from EFTPS.", () => center.StatusMessage + pay.StatusMessage);
        Assert.Contains(center.CompletedPayments, p => p.Id == task.Id && p.ConfirmationNumber == "270512345678901");
    }

    [Fact]
    public async Task Payment_history_refreshes_a_state_payment_scheduled_for_today_to_completed()
    {
        using var program = new ProgramWindow();
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        // The payment is dated today and its credentials are not kept, so only the scheduled row
        // exists.
        var (_, scheduled) = await program.Services.GetRequiredService<ITaxPaymentService>().ScheduleStatePaymentAsync(
            new zendeDex.Models.StateTax.StatePaymentRequest { CompanyId = world.CompanyId, StateCode = "NC", Amount = 400m, PaymentDate = DateTime.Today, TaxPeriod = $"{LastYear}-Q4" },
            new zendeDex.Models.StateTax.StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "portal-pass" },
            saveCredentials: false);
        Assert.Equal(PaymentScheduleStatus.Scheduled, scheduled!.Status);
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.CompanyId, "Report");

        reports.OpenPaymentHistoryWindowCommand.Execute(null);
        var history = await program.ModalAsync<zendeDex.ViewModels.Taxes.PaymentHistoryViewModel>();
        await Until(() => !history.IsBusy && history.StatusMessage == "Loaded 1 payment record(s).", () => history.StatusMessage);
        history.SelectedPayment = history.Payments[0];
        history.RefreshStatusCommand.Execute(null);
        // A state payment whose date has arrived refreshes to Completed.
        await Until(() => !history.IsBusy && history.StatusMessage == "Status refreshed: Completed.", () => history.StatusMessage);
        Assert.Equal(PaymentScheduleStatus.Completed, Assert.Single(history.Payments).Status);
    }

    [Fact]
    public async Task Post_payroll_prompt_pay_federal_opens_the_quarter_s_EFTPS_payment_which_records_the_payment_and_closes()
    {
        var world = new TaxWorld();
        var payDate = new DateTime(LastYear, 2, 13);
        await world.PostPaychecksAsync(payDate, 3000m);
        var eftps = new EftpsPaymentService(world.App, world.Payments, world.Companies);
        var scheduler = new PaymentSchedulerService(world.App, world.Companies, world.Liabilities, eftps, new NcDorPaymentService(world.App, world.Payments, world.Companies));
        // 1.0049 appears as 1.00, rounded to cents. The last argument is never reached on this
        // path.
        var vm = new PostPayrollLiabilityViewModel(world.CompanyId, world.Company, [], payDate, 1.0049m, 120m,
            world.Liabilities, world.Reports, world.Payments, scheduler, eftps, () => { }, null!);
        Assert.Equal(($"{LastYear} Q1", 1.00m), (vm.QuarterLabel, vm.FederalApproxThisRun));

        // The app's window, which the payment opens in (as a modal page).
        var previous = Microsoft.Maui.Controls.Application.Current;
        // An empty provider is enough, because the app is needed only for a window to push the
        // payment modal onto.
        var app = new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());
        Microsoft.Maui.Controls.Application.Current = app;
        try
        {
            var window = (Microsoft.Maui.Controls.Window)((Microsoft.Maui.IApplication)app).CreateWindow(null);
            vm.PayFederal941Command.Execute(null);
            await Until(() => window.Navigation.ModalStack.Count == 1, () => vm.StatusMessage);
            var page = (Microsoft.Maui.Controls.NavigationPage)window.Navigation.ModalStack[0];
            var pay = (zendeDex.ViewModels.Taxes.PayTaxViewModel)((Microsoft.Maui.Controls.ContentPage)page.CurrentPage).Content.BindingContext;
            // The quarter's 941 liability (3000 x 25.3%), not this run's estimate.
            Assert.Equal((759m, $"{LastYear}-Q1"), (pay.Amount, pay.TaxPeriod));

            pay.ExternalEftpsConfirmation = "270512345678901";
            pay.RecordExternalEftpsPaymentCommand.Execute(null);
            // Recording the payment closes the modal, so an empty modal stack means the payment
            // was recorded.
            await Until(() => !vm.IsBusy && window.Navigation.ModalStack.Count == 0, () => pay.StatusMessage + vm.StatusMessage);
        }
        finally
        {
            // The previous app is restored even when an assertion fails, so later tests do not
            // inherit this one.
            Microsoft.Maui.Controls.Application.Current = previous;
        }

        await using var db = world.App.CreateDbContext();
        var row = await db.PaymentHistory.SingleAsync();
        Assert.Equal((PaymentScheduleStatus.Completed, 759m, "270512345678901"), (row.Status, row.Amount, row.ConfirmationNumber));
        // A successful payment leaves no message on the prompt.
        Assert.Empty(vm.StatusMessage);
    }

    [Fact]
    public async Task Reports_hub_state_filing_window_files_the_quarter_and_the_history_window_shows_its_details()
    {
        using var program = new ProgramWindow();
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        // 10,000 in wages on 15 February gives 400 of NC withholding for Q1, which is 4%.
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 15), 10000m);
        // Kept as the state payment window keeps them when the user ticks "save credentials".
        await new StatePortalCredentialStore().SaveAsync(new zendeDex.Models.StateTax.StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "pw" });
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.CompanyId, "Report");

        reports.OpenSubmitStateFilingWindowCommand.Execute(null);
        var submit = await program.ModalAsync<zendeDex.ViewModels.StateFiling.SubmitStateFilingViewModel>();
        await Until(() => !submit.IsBusy, () => submit.StatusMessage);
        submit.Period = $"{LastYear}-Q1";
        submit.PrefillFromLiabilityCommand.Execute(null);
        await Until(() => !submit.IsBusy && submit.WithholdingAmount == 400m, () => submit.StatusMessage);
        (submit.WagesPaid, submit.EmployeeCount) = (10000m, 1);
        submit.SubmitFilingCommand.Execute(null);
        await Until(() => !submit.IsBusy && submit.ConfirmationNumber.StartsWith("NCDOR-F-"), () => submit.StatusMessage);
        submit.CloseCommand.Execute(null);
        // The filing window must close first; otherwise ModalAsync would still see it on top
        // instead of the history window.
        await Until(() => program.Window.Navigation.ModalStack.Count == 0, () => "filing window still open");

        reports.OpenStateFilingHistoryWindowCommand.Execute(null);
        var history = await program.ModalAsync<zendeDex.ViewModels.StateFiling.StateFilingHistoryViewModel>();
        await Until(() => history.Rows.Count == 1, () => history.StatusMessage);
        history.SelectedRow = history.Rows[0];
        history.ViewDetailsCommand.Execute(null);
        // The details appear as an alert that carries the filing's confirmation and the amount,
        // formatted to two decimals.
        Assert.Contains(_dialog.Alerts, a => a.Contains("Confirmation: " + submit.ConfirmationNumber) && a.Contains("Amount Filed: 400.00"));
    }

    [Fact]
    public async Task Nc5_screen_makes_the_report_its_PDF_and_the_transmission_package()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 10000m);
        var vm = new Nc5ViewModel(world.CompanyId, world.Reports, new PdfExportService(null!), new FormOverlayService(new FormFieldMapService()),
            new EFileService(), new TransmissionService(new DigitalSignatureService()),
            new SubmissionSimulatorService(new AckBuilderService(), world.App), new SettingsService(), world.Company);
        vm.SelectedYear = LastYear;
        vm.PeriodKind = Nc5PeriodKind.Quarter;
        vm.SelectedQuarter = 1;

        vm.GenerateReportCommand.Execute(null);
        await Until(() => vm.Report is not null && !vm.IsBusy, () => vm.StatusMessage + string.Join(" ", _dialog.Alerts));
        Assert.Equal(400m, vm.Report!.TotalStateWithholding);
        vm.ExportCommand.Execute(null);
        await Until(() => Written("*.pdf").Length > 0, () => string.Join(" ", _dialog.Alerts));

        // The vault is needed only for the transmission package. It is set here and cleared in
        // Dispose.
        App.CredentialVaultService = new CredentialVaultService(new EFileComplianceLogger());
        vm.GenerateTransmissionCommand.Execute(null);
        await Until(() => Written("*.zip").Length > 0, () => string.Join(" ", _dialog.Alerts));
    }

    [Fact]
    public async Task Nc3_export_writes_the_results_PDF_though_the_view_registers_no_surface()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 13), 10000m);
        var vm = new Nc3ViewModel(world.CompanyId, world.Reports, new PdfExportService(null!), new FormOverlayService(new FormFieldMapService()),
            new EFileService(), new TransmissionService(new DigitalSignatureService()),
            new SubmissionSimulatorService(new AckBuilderService(), world.App), new SettingsService(), world.Company);
        vm.SelectedYear = LastYear;

        vm.GenerateReportCommand.Execute(null);
        await Until(() => vm.HasReport, () => string.Join(" ", _dialog.Alerts));
        vm.ExportCommand.Execute(null);
        await Until(() => Written($"NC3_{LastYear}.pdf").Length > 0, () => string.Join(" ", _dialog.Alerts));
        // No alert asks the user to generate first, so the export used the report it already had.
        Assert.DoesNotContain(_dialog.Alerts, a => a.Contains("Generate", StringComparison.OrdinalIgnoreCase));
    }
}
