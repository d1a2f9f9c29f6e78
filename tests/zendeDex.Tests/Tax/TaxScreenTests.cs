using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Eftps;
using zendeDex.Models.Liabilities;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Calendar;
using zendeDex.Services.Compliance;
using zendeDex.Services.StateFiling;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Calendar;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Dashboard;
using zendeDex.ViewModels.StateFiling;
using zendeDex.ViewModels.Taxes;

namespace zendeDex.Tests.Tax;

/// <summary>The tax screens driven as their windows drive them: fields set, the bound command executed, the result read.</summary>
[Collection("Home")]
public class TaxScreenTests : TempHome
{
    /// <summary>
    /// Paychecks are dated last year so each quarter is complete and its due dates have passed; the
    /// compliance test relies on that to find overdue liabilities.
    /// </summary>
    private static readonly int LastYear = DateTime.Today.Year - 1;

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static TaxScreenTests() => InlineMainThread.Use();

    /// <summary>Commands run as async void, as a button runs them; waits until the screen is idle again.</summary>
    private static async Task RunAsync(ICommand command, Func<bool> isBusy)
    {
        // Checked first, so a disabled command fails here instead of Execute silently doing
        // nothing.
        Assert.True(command.CanExecute(null));
        // Returns at the first await inside the command, so the busy flag has to be polled.
        command.Execute(null);
        // At most 1500 waits of 20 ms, about 30 seconds, before the assertion below fails.
        for (var i = 0; i < 1500 && isBusy(); i++)
            await Task.Delay(20);
        Assert.False(isBusy());
    }

    /// <summary>
    /// Waits for work a view model starts on its own, such as a load in its constructor; unlike
    /// RunAsync it asserts nothing, so a timeout falls through to the test's own checks.
    /// </summary>
    private static async Task Settle(Func<bool> isBusy)
    {
        // Gives that work time to set IsBusy before the first check, which would otherwise return
        // at once.
        await Task.Delay(50);
        for (var i = 0; i < 1500 && isBusy(); i++)
            await Task.Delay(20);
    }

    [Fact]
    public async Task Liability_detail_records_a_manual_partial_payment_and_refreshes()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 1, 15), 5000m);
        var summary = (await world.Liabilities.GetLiabilitiesAsync(world.CompanyId, new DateRange(new DateTime(LastYear, 1, 1), new DateTime(LastYear, 3, 31))))
            .Single(l => l.LiabilityType == PayrollLiabilityType.Form941Quarterly);
        var vm = new PayrollLiabilityDetailViewModel(await world.Liabilities.GetLiabilityDetailAsync(world.CompanyId, summary), () => { }, world.CompanyId, world.Liabilities);
        // 1265 is 500 federal withholding plus 620 Social Security and 145 Medicare on the 5000
        // paycheck, each of those two taxes counted for employee and employer.
        Assert.Equal(1265m, vm.PaymentAmount);

        vm.PaymentAmount = 500m;
        await RunAsync(vm.SaveManualPaymentCommand, () => vm.IsBusy);

        Assert.Equal("Manual payment saved and detail refreshed.", vm.StatusMessage);
        Assert.Equal(500m, Assert.Single(vm.Payments).Amount);
        // Both become 765: 1265 less the 500 paid, with the next payment prefilled to the new
        // balance.
        Assert.Equal((765m, 765m), (vm.Detail.Summary.OutstandingBalance, vm.PaymentAmount));
    }

    [Fact]
    public async Task Pay_tax_records_a_payment_made_on_eftps_outside_the_program()
    {
        var world = new TaxWorld();
        var closed = false;
        var vm = new PayTaxViewModel(world.CompanyId, world.Company, world.Reports, world.Payments, () => closed = true,
            EftpsPaymentType.Form941Deposit, 1265m, $"{LastYear}-Q1");
        await Settle(() => vm.IsBusy);
        // Recording stays disabled until a confirmation number is entered.
        Assert.False(vm.RecordExternalEftpsPaymentCommand.CanExecute(null));

        // The surrounding spaces check that the stored number is trimmed.
        vm.ExternalEftpsConfirmation = " 270512345678901 ";
        await RunAsync(vm.RecordExternalEftpsPaymentCommand, () => vm.IsBusy);

        Assert.True(vm.LastRecordSucceeded);
        Assert.Equal("270512345678901", vm.ConfirmationNumber);
        // Recording an external payment leaves the window open.
        Assert.False(closed);
        await using var db = world.App.CreateDbContext();
        var row = await db.PaymentHistory.SingleAsync();
        Assert.Equal((PaymentScheduleStatus.Completed, 1265m, $"{LastYear}-Q1"), (row.Status, row.Amount, row.TaxPeriod));
    }

    [Fact]
    public async Task Pay_state_tax_starts_on_the_portal_stand_in_then_records_its_confirmation()
    {
        var world = new TaxWorld();
        var vm = new PayStateTaxViewModel(world.CompanyId, world.Company, world.Reports, world.Payments, () => { },
            "nc", StateTaxPaymentType.Withholding, 400m, $"{LastYear}-Q1");
        await Settle(() => vm.IsBusy);
        var portalOpened = false;
        // Subscribed before the command runs, so the request it raises is seen.
        vm.NavigateToStatePortalTabRequested += () => portalOpened = true;

        vm.Username = "acme";
        vm.Password = "portal-pass";
        await RunAsync(vm.StartStatePaymentCommand, () => vm.IsBusy);
        // The status message is the failure text when the portal was not opened.
        Assert.True(portalOpened, vm.StatusMessage);

        vm.ExternalPortalConfirmation = "NC-778899";
        await RunAsync(vm.RecordExternalStatePaymentCommand, () => vm.IsBusy);

        Assert.True(vm.LastRecordSucceeded, vm.StatusMessage);
        Assert.Equal("Completed", vm.PortalStatus);
        await using var db = world.App.CreateDbContext();
        var row = await db.PaymentHistory.SingleAsync();
        // The state was passed as "nc"; the stored code is upper case.
        Assert.Equal((PaymentScheduleStatus.Completed, "NC", "NC-778899"), (row.Status, row.StateCode, row.ConfirmationNumber));

        var history = new PaymentHistoryViewModel(world.CompanyId, world.Payments, () => { });
        await Settle(() => history.IsBusy);
        // Only state payments are listed after this filter.
        history.SelectedJurisdictionFilter = "State";
        Assert.Equal(400m, Assert.Single(history.Payments).Amount);
    }

    [Fact]
    public async Task Submit_state_filing_prefills_from_the_liability_and_shows_in_the_history()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 15), 10000m);
        // Portal credentials for NC are saved before submitting; the manager is given its own
        // store instance.
        await new StatePortalCredentialStore().SaveAsync(new StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "pw" });
        var manager = new StateFilingManagerService(world.App, new StatePortalCredentialStore(),
            [new NcDorFilingService(), new ScDorFilingService(), new VaTaxFilingService()], world.Reminders);
        var vm = new SubmitStateFilingViewModel(world.CompanyId, world.Company, world.Liabilities, manager, () => { });
        await Settle(() => vm.IsBusy);

        vm.Period = $"{LastYear}-Q1";
        await RunAsync(vm.PrefillFromLiabilityCommand, () => vm.IsBusy);
        // 400 is the 4% state withholding on the 10000 paycheck.
        Assert.Equal(400m, vm.WithholdingAmount);
        vm.WagesPaid = 10000m;
        vm.EmployeeCount = 1;
        await RunAsync(vm.SubmitFilingCommand, () => vm.IsBusy);

        Assert.StartsWith("NCDOR-F-", vm.ConfirmationNumber);
        Assert.Equal(nameof(StateFilingStatus.Accepted), vm.Status);
        var history = new StateFilingHistoryViewModel(world.CompanyId, manager);
        await Settle(() => history.IsBusy);
        Assert.Equal((vm.ConfirmationNumber, 400m), (Assert.Single(history.Rows).ConfirmationNumber, history.Rows[0].AmountFiled));
    }

    [Fact]
    public async Task Export_calendar_writes_the_ics_file_the_user_picks()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 15), 10000m);
        var builder = new ComplianceCalendarBuilder(world.Liabilities, world.Reminders, world.Engine, world.Companies);
        var vm = new ExportCalendarViewModel(world.CompanyId, world.Company.Name, builder, new CalendarExportService(), () => { });
        var target = Path.Combine(Home, "Documents", "acme.ics");
        // The picker is a static shared with every test in the Home collection, so it is put back
        // in finally even when the export throws.
        var previous = UiServiceLocator.FilePicker;
        UiServiceLocator.FilePicker = new PicksPath(target);
        try
        {
            vm.SelectedYear = LastYear;
            vm.SelectedJurisdiction = "NC";
            await RunAsync(vm.ExportOutlookCommand, () => vm.IsBusy);
        }
        finally
        {
            UiServiceLocator.FilePicker = previous;
        }

        Assert.Equal("Outlook calendar export saved.", vm.StatusMessage);
        var ics = await File.ReadAllTextAsync(target);
        Assert.StartsWith("BEGIN:VCALENDAR", ics);
        Assert.Contains("NC", ics);
        // With NC chosen, no event SUMMARY line contains 941.
        Assert.DoesNotContain(ics.Split('\n'), line => line.StartsWith("SUMMARY") && line.Contains("941"));
    }

    [Fact]
    public async Task Compliance_widget_shows_the_score_and_opens_the_full_report()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 15), 10000m);
        var scoring = new ComplianceScoringService(world.Liabilities, world.Engine, world.Reminders, world.App);
        ComplianceReportViewModel? report = null;
        // The report view model exists only once OpenFullReportCommand has run this callback.
        var widget = new ComplianceWidgetViewModel(world.CompanyId, scoring, () => report = new ComplianceReportViewModel(world.CompanyId, scoring));
        await Settle(() => widget.IsBusy);

        Assert.StartsWith("Last updated", widget.StatusMessage);
        Assert.InRange(widget.TopFactors.Count, 1, 3);
        Assert.True(widget.TopFactors.First().WeightImpact < 0);
        widget.OpenFullReportCommand.Execute(null);
        // report! assumes Execute invoked the callback before returning.
        await Settle(() => report!.IsBusy);
        Assert.Equal(widget.Score, report!.Score);
        Assert.Contains("overdue", report.OutstandingLiabilities, StringComparison.OrdinalIgnoreCase);
        Assert.StartsWith("• Resolve overdue liabilities", report.Recommendations);
    }

    /// <summary>The user's answer to the save dialog.</summary>
    private sealed class PicksPath(string path) : IFilePickerService
    {
        public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null)
            => Task.FromResult<string?>(path);
        /// <summary>
        /// Open and folder dialogs answer null, as if cancelled.
        /// </summary>
        public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes)
            => Task.FromResult<string?>(null);
        public Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null) => Task.FromResult<FolderPickResult?>(null);
    }
}
