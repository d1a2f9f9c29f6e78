using zendeDex.Models.Deposits;
using zendeDex.Models.Reminders;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Calendar;
using zendeDex.Services.Compliance;
using zendeDex.Services.StateFiling;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Tax;

/// <summary>
/// Tests in the "Home" collection run one at a time because TempHome changes the process-wide HOME.
/// </summary>
[Collection("Home")]
public class FilingAndReminderTests : TempHome
{
    /// <summary>
    /// NC, SC and VA get their own filing services and every other supported code gets a generic
    /// one. A code with no service is refused as "not configured".
    /// </summary>
    private static StateFilingManagerService Manager(TaxWorld world) => new(
        world.App,
        new StatePortalCredentialStore(),
        new IStateFilingService[] { new NcDorFilingService(), new ScDorFilingService(), new VaTaxFilingService() }
            .Concat(StateComplianceCatalog.SupportedStateCodes.Except(["NC", "SC", "VA"]).Select(c => new GenericStateFilingService(c))),
        world.Reminders);

    [Fact]
    public async Task State_filing_is_stored_with_its_confirmation_and_closes_the_filing_reminder()
    {
        var world = new TaxWorld();
        var manager = Manager(world);
        // The lowercase "nc" and 400.004 come back as "NC" and 400 on the saved record, so the
        // code is upper-cased and the amount rounded to cents.
        var request = new StateFilingRequest
        {
            CompanyId = world.CompanyId, StateCode = "nc", FilingType = StateFilingType.NC5, Period = "2025-Q1", WithholdingAmount = 400.004m, WagesPaid = 10000m, EmployeeCount = 2
        };
        // With no NC portal credentials saved yet, the filing is refused and nothing is stored.
        var (refused, none) = await manager.SubmitFilingAsync(request);
        Assert.False(refused.Success);
        Assert.Null(none);

        await new StatePortalCredentialStore().SaveAsync(new StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "pw" });
        // A pending NC filing reminder is seeded. After the filing, the only active alert is
        // FilingCompleted, so the filing closes it and adds a completion alert.
        await world.Reminders.SaveAlertsAsync([new ReminderAlert
        {
            AlertId = Guid.NewGuid(), CompanyId = world.CompanyId, AlertType = "Filing", Jurisdiction = "NC", Title = "NC filing due",
            Message = "NC StateWithholding for 2025-Q1 is due on 4/30/2025.", DueDate = new DateTime(2025, 4, 30), CreatedAt = DateTime.UtcNow
        }]);

        // With autoAccept false the filing stays Submitted rather than moving on.
        var (result, saved) = await manager.SubmitFilingAsync(request, autoAccept: false);

        Assert.True(result.Success);
        Assert.StartsWith("NCDOR-F-", saved!.ConfirmationNumber);
        Assert.Equal((StateFilingStatus.Submitted, 400m, "NC"), (saved.Status, saved.AmountFiled, saved.StateCode));
        Assert.Single(await manager.GetHistoryAsync(world.CompanyId));
        var active = await world.Reminders.GetActiveAlertsAsync(world.CompanyId);
        Assert.Equal("FilingCompleted", Assert.Single(active).AlertType);

        request.StateCode = "WY";
        // WY has no credentials and no dedicated service here.
        Assert.Contains("not configured", (await manager.SubmitFilingAsync(request)).Result.ErrorMessage);
    }

    [Fact]
    public async Task Overdue_liabilities_raise_alerts_that_are_saved_once_and_can_be_dismissed()
    {
        var world = new TaxWorld();
        var lastYear = DateTime.Today.Year - 1;
        await world.PostPaychecksAsync(new DateTime(lastYear, 2, 13), 3000m);
        // Alerts are worked out as of five days after the first quarter's April 30 due date.
        var today = new DateTime(lastYear, 5, 5);

        var alerts = await world.Reminders.GenerateAlertsAsync(world.CompanyId, today);
        var overdue = alerts.Where(a => a.AlertType == "Overdue").ToList();
        // Sorted because only the jurisdictions matter, not the order the alerts are generated in.
        Assert.Equal(["Federal", "Federal", "NC", "NC"], overdue.Select(a => a.Jurisdiction).Order());
        Assert.All(overdue, a => Assert.Equal(ReminderSeverity.Critical, a.Severity));

        await world.Reminders.SaveAlertsAsync(alerts);
        // Saving a regenerated copy of the same alerts must add nothing, so the count stays at the
        // first batch.
        await world.Reminders.SaveAlertsAsync(await world.Reminders.GenerateAlertsAsync(world.CompanyId, today));
        var count = await world.Reminders.GetActiveAlertCountAsync(world.CompanyId);
        Assert.Equal(alerts.Count, count);

        await world.Reminders.DismissAlertAsync((await world.Reminders.GetActiveAlertsAsync(world.CompanyId))[0].AlertId);
        Assert.Equal(count - 1, await world.Reminders.GetActiveAlertCountAsync(world.CompanyId));
    }

    [Fact]
    public async Task Compliance_calendar_exports_liabilities_and_cadence_as_ics()
    {
        var world = new TaxWorld();
        var year = DateTime.Today.Year - 1;
        await world.PostPaychecksAsync(new DateTime(year, 5, 6), 2500m);
        var builder = new ComplianceCalendarBuilder(world.Liabilities, world.Reminders, world.Engine, world.Companies);

        var events = await builder.BuildCalendarAsync(world.CompanyId, year);
        var ics = await new CalendarExportService().GenerateIcsAsync(events);

        // A May payday falls in Q2, whose Form 941 is due July 31.
        Assert.Contains(events, e => e.Title == "FED Form941Quarterly due" && e.StartDate == new DateTime(year, 7, 31));
        Assert.Contains(events, e => e.Title == "Federal 941 deposit cadence: Monthly");
        // Splitting on the marker gives one piece more than the number of events, so this checks
        // one VEVENT per event.
        Assert.Equal(events.Count, ics.Split("BEGIN:VEVENT").Length - 1);
        Assert.Contains($"DTSTART;VALUE=DATE:{year}0731", ics);
        // The file must end with a line break after END:VCALENDAR, not just the closing tag.
        Assert.EndsWith("END:VCALENDAR" + Environment.NewLine, ics);
    }

    [Theory]
    [InlineData(49_000, DepositFrequencyType.Monthly)]
    [InlineData(51_000, DepositFrequencyType.Semiweekly)]
    public async Task Lookback_taxes_over_50000_make_a_semiweekly_depositor(decimal lookbackTax, DepositFrequencyType expected)
    {
        var world = new TaxWorld();
        // Each paycheck carries 10% + 2 x 7.65% = 25.3% of its gross in Form 941 taxes.
        await world.PostPaychecksAsync(new DateTime(DateTime.Today.Year - 1, 3, 1), lookbackTax / 0.253m);

        var schedule = await world.Engine.GetFederal941DepositScheduleAsync(world.CompanyId, DateTime.Today.Year);

        Assert.Equal(expected, schedule.Frequency);
        Assert.Contains("Lookback period", schedule.Notes);
    }

    /// <summary>
    /// Wednesday to Friday paydays deposit the next Wednesday; Saturday to Tuesday paydays deposit
    /// the next Friday.
    /// </summary>
    [Theory]
    [InlineData("2025-06-04", "2025-06-11")] // Wednesday payday: next Wednesday
    [InlineData("2025-06-06", "2025-06-11")] // Friday payday: next Wednesday
    [InlineData("2025-06-07", "2025-06-13")] // Saturday payday: next Friday
    [InlineData("2025-06-10", "2025-06-13")] // Tuesday payday: that Friday
    public void Semiweekly_deposits_follow_the_payday(string payday, string due)
        => Assert.Equal(DateTime.Parse(due), DepositFrequencyEngine.DepositDueDate(DateTime.Parse(payday), DepositFrequencyType.Semiweekly));

    [Fact]
    public async Task A_100000_payday_triggers_the_next_day_rule()
    {
        var world = new TaxWorld();
        var payday = DateTime.Today.AddDays(-1);
        await world.PostPaychecksAsync(payday, 200_000m, 200_000m);

        Assert.True(await world.Engine.IsNextDayDepositRequiredAsync(world.CompanyId, payday));
        // The day before the payday has no payroll, so the next-day rule does not apply there.
        Assert.False(await world.Engine.IsNextDayDepositRequiredAsync(world.CompanyId, payday.AddDays(-1)));
    }
}
