/*
 * Turns a company's payroll liabilities, the federal filing calendar, time entries and recent
 * payment history into reminder alerts, and stores, lists, counts and dismisses those alerts in
 * the application database. GenerateAlertsAsync only builds the list; SaveAlertsAsync must be
 * called afterwards to persist it, and it skips alerts that match one already active for that
 * company. An alert is active while DismissedAt is null, and every read and count here filters on
 * that. HandleStateFilingSubmittedAsync closes Filing and Overdue alerts for a submitted state
 * filing and records a completion alert.
 */
using zendeDex;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Reminders;
using zendeDex.Models.StateFiling;
using zendeDex.Models.TimeTracking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

/// <summary>
/// Holds no state beyond its injected services; each method opens and disposes its own database
/// context, so calls never share tracked entities.
/// </summary>
public sealed class ReminderEngineService : IReminderEngineService
{
    private readonly IPayrollLiabilityService _liabilityService;
    private readonly IDepositFrequencyEngine _depositFrequencyEngine;
    /// <summary>
    /// Application database holding reminder alerts and payment history; a fresh context is created
    /// for each call.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    /// <summary>
    /// Per-company database source used only for time entries and employee names; a null context
    /// from it yields no time-tracking alerts.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public ReminderEngineService(
        IPayrollLiabilityService liabilityService,
        IDepositFrequencyEngine depositFrequencyEngine,
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory)
    {
        _liabilityService = liabilityService;
        _depositFrequencyEngine = depositFrequencyEngine;
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Collects alerts from five sources in a fixed order: liabilities, the deposit engine's check
    /// for the run date, the filing calendar, time tracking, then payments from the last 30 days.
    /// Nothing is written here, and the result can hold alerts equal to ones already stored;
    /// SaveAlertsAsync filters those.
    /// </summary>
    public async Task<List<ReminderAlert>> GenerateAlertsAsync(
        Guid companyId,
        DateTime today,
        CancellationToken cancellationToken = default)
    {
        var alerts = new List<ReminderAlert>();
        // Dropping the time of day makes the day differences below count whole calendar days.
        var date = today.Date;
        var rules = BuildDefaultRules();

        // Scan a window: overdue back ~30 days, upcoming forward ~120 days.
        var liabilities = await _liabilityService.GetLiabilitiesAsync(
            companyId,
            new DateRange(date.AddDays(-30), date.AddDays(120)),
            cancellationToken);

        foreach (var liability in liabilities)
        {
            var dueDate = liability.DueDate.Date;
            // Whole days until due: positive ahead, zero on the due day, negative once past; a
            // liability due in three days gives 3.
            var diffDays = (dueDate - date).Days;
            // Non-federal liabilities use their jurisdiction code, which
            // HandleStateFilingSubmittedAsync later compares with a filing's state code.
            var jurisdiction = liability.JurisdictionType == LiabilityJurisdictionType.Federal
                ? "Federal"
                : liability.JurisdictionCode;

            var type = liability.LiabilityType.ToString();

            // An overdue status yields one Critical alert whatever diffDays is, and the upcoming
            // checks are skipped for it.
            if (liability.Status == PayrollLiabilityStatus.Overdue)
            {
                alerts.Add(NewAlert(
                    companyId,
                    title: $"{jurisdiction} {type} overdue",
                    message: $"{jurisdiction} {type} for {liability.Period} is overdue since {liability.DueDate:d}.",
                    jurisdiction: jurisdiction,
                    dueDate: liability.DueDate,
                    severity: ReminderSeverity.Critical,
                    alertType: "Overdue",
                    relatedLiabilityId: liability.LiabilityId));
            }
            else
            {
                // The default rules give 7, 3 and 1; Distinct keeps two rules with the same day
                // count from adding the same alert twice.
                var upcomingDays = rules
                    .Where(r => r.TriggerType == ReminderTriggerType.UpcomingDueDate && r.Enabled)
                    .Select(r => r.DaysBeforeDue)
                    .Distinct();

                foreach (var daysUntil in upcomingDays)
                {
                    // An alert fires only on the exact day count, not within a range, and never
                    // for a liability already paid in full: AmountDue 500 with AmountPaid 500
                    // raises nothing.
                    if (diffDays != daysUntil || liability.AmountPaid >= liability.AmountDue)
                        continue;

                    // State withholding reminders are typed Filing so that a later state filing
                    // submission dismisses them.
                    var isStateFiling = liability.JurisdictionType == LiabilityJurisdictionType.State
                        && liability.LiabilityType == PayrollLiabilityType.StateWithholding;

                    // At 1 day the severity is Critical; at 3 or 7 it is Warning.
                    alerts.Add(NewAlert(
                        companyId,
                        title: $"{jurisdiction} {type} due in {daysUntil} day(s)",
                        message: $"{jurisdiction} {type} for {liability.Period} is due on {liability.DueDate:d}. Remaining: {liability.AmountDue - liability.AmountPaid:N2}.",
                        jurisdiction: jurisdiction,
                        dueDate: liability.DueDate,
                        severity: daysUntil <= 1 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                        alertType: isStateFiling ? "Filing" : "Upcoming",
                        relatedLiabilityId: liability.LiabilityId));
                }
            }

            // Checked for every liability whatever its status, so an overdue liability can also
            // produce this alert.
            if (liability.IsNextDayRequired)
            {
                alerts.Add(NewAlert(
                    companyId,
                    title: "941 next-day deposit required",
                    message: $"A $100,000 next-day deposit trigger applies for liability period {liability.Period}.",
                    jurisdiction: "Federal",
                    dueDate: liability.DueDate,
                    severity: ReminderSeverity.Critical,
                    alertType: "NextDay",
                    relatedLiabilityId: liability.LiabilityId));
            }

            // Quarterly 941 balance check: scheduled payments (not yet submitted)
            // should account for the liability's amount due. If the sum of
            // completed payments plus scheduled payments still falls short of
            // the amount due, surface a reminder for the remaining balance.
            if (liability.LiabilityType == PayrollLiabilityType.Form941Quarterly
                && liability.AmountScheduled > 0m)
            {
                // The one-cent tolerance keeps rounding residue from raising an alert.
                const decimal tolerance = 0.01m;
                var remaining = liability.AmountDue - liability.AmountPaid - liability.AmountScheduled;

                // Example: due 10,000, paid 4,000, scheduled 5,000 leaves 1,000; five days out
                // that is a Warning, three or fewer a Critical. A shortfall of exactly 0.01 does
                // not fire, and past-due or overdue liabilities are left to the overdue alert.
                if (liability.AmountDue > liability.AmountPaid + liability.AmountScheduled + tolerance
                    && diffDays >= 0
                    && diffDays <= 14
                    && liability.Status != PayrollLiabilityStatus.Overdue)
                {
                    alerts.Add(NewAlert(
                        companyId,
                        title: "941 scheduled payments below amount due",
                        message: $"{jurisdiction} Form 941 for {liability.Period}: scheduled plus completed payments are {(liability.AmountPaid + liability.AmountScheduled):N2} but amount due is {liability.AmountDue:N2}. Remaining after scheduled: {remaining:N2}.",
                        jurisdiction: jurisdiction,
                        dueDate: liability.DueDate,
                        severity: diffDays <= 3 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                        alertType: "TaxBalance",
                        relatedLiabilityId: liability.LiabilityId));
                }
            }
        }

        // Separate from the per-liability flag: this asks about a deposit triggered on the run
        // date itself, and its alert is due the next day with no linked liability.
        var nextDayRequired = await _depositFrequencyEngine
            .IsNextDayDepositRequiredAsync(companyId, date, cancellationToken);

        if (nextDayRequired)
        {
            alerts.Add(NewAlert(
                companyId,
                title: "Next-day federal deposit triggered today",
                message: "Today's payroll reached the 100,000 federal tax threshold. Submit next-day deposit.",
                jurisdiction: "Federal",
                dueDate: date.AddDays(1),
                severity: ReminderSeverity.Critical,
                alertType: "NextDay"));
        }

        // These reminders depend only on the date and need no database reads.
        alerts.AddRange(BuildFilingAlerts(companyId, date));

        var timeTrackingAlerts = await BuildTimeTrackingAlertsAsync(
            companyId,
            date,
            cancellationToken);
        alerts.AddRange(timeTrackingAlerts);

        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);

        // PaymentDate is compared with midnight thirty days back, so the first day of the window
        // is included in full.
        var paymentHistoryItems = await appDb.PaymentHistory
            .AsNoTracking()
            .Where(p => p.CompanyId == companyId
                && p.PaymentDate >= date.AddDays(-30))
            .ToListAsync(cancellationToken);

        // Each payment yields at most one alert, checked in order: failed, then rejected, then
        // stale scheduled.
        foreach (var payment in paymentHistoryItems)
        {
            if (payment.Status == PaymentScheduleStatus.Failed)
            {
                alerts.Add(NewAlert(
                    companyId,
                    title: "Payment failed",
                    message: $"{payment.PortalName} payment failed for {payment.PaymentType} ({payment.TaxPeriod}).",
                    jurisdiction: payment.JurisdictionType == PaymentJurisdictionType.Federal ? "Federal" : payment.StateCode ?? "State",
                    dueDate: payment.PaymentDate,
                    severity: ReminderSeverity.Critical,
                    alertType: "Payment",
                    relatedPaymentId: payment.Id));
                // Stops a failed payment whose response also mentions rejection from getting a
                // second alert.
                continue;
            }

            // Rejection is found by a case-insensitive search of the raw portal response for the
            // word, so a payment in any status can match.
            if (!string.IsNullOrWhiteSpace(payment.RawResponse)
                && payment.RawResponse.Contains("rejected", StringComparison.OrdinalIgnoreCase))
            {
                alerts.Add(NewAlert(
                    companyId,
                    title: "Payment rejected",
                    message: $"{payment.PortalName} payment was rejected for {payment.PaymentType} ({payment.TaxPeriod}).",
                    jurisdiction: payment.JurisdictionType == PaymentJurisdictionType.Federal ? "Federal" : payment.StateCode ?? "State",
                    dueDate: payment.PaymentDate,
                    severity: ReminderSeverity.Critical,
                    alertType: "Payment",
                    relatedPaymentId: payment.Id));
                continue;
            }

            // Stale means dated at least two days before the run date: on the 10th, a payment
            // dated the 8th or earlier is reported, one dated the 9th is not.
            if (payment.Status == PaymentScheduleStatus.Scheduled
                && payment.PaymentDate.Date < date.AddDays(-1))
            {
                alerts.Add(NewAlert(
                    companyId,
                    title: "Scheduled payment not confirmed",
                    message: $"{payment.PortalName} payment is still scheduled for {payment.PaymentType} ({payment.TaxPeriod}) and has not moved to completed.",
                    jurisdiction: payment.JurisdictionType == PaymentJurisdictionType.Federal ? "Federal" : payment.StateCode ?? "State",
                    dueDate: payment.PaymentDate,
                    severity: ReminderSeverity.Warning,
                    alertType: "Payment",
                    relatedPaymentId: payment.Id));
            }
        }

        return alerts;
    }

    /// <summary>
    /// Adds all new alerts in one SaveChanges call. The duplicate key is title, type, due date and
    /// both related ids; since NewAlert cuts due dates to the day, rerunning generation on the same
    /// day yields the same keys and adds nothing.
    /// </summary>
    public async Task SaveAlertsAsync(
        List<ReminderAlert> alerts,
        CancellationToken cancellationToken = default)
    {
        // An empty list returns before any context is opened.
        if (alerts.Count == 0) return;

        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        // The first alert's company scopes the existing-alert lookup, so the list is expected to
        // hold one company's alerts.
        var companyId = alerts[0].CompanyId;

        // Only undismissed alerts are read, so a dismissed alert no longer blocks a new one with
        // the same key and can reappear on the next run.
        var existing = await appDb.ReminderAlerts
            .AsNoTracking()
            .Where(a => a.CompanyId == companyId && a.DismissedAt == null)
            .Select(a => new { a.Title, a.DueDate, a.AlertType, a.RelatedLiabilityId, a.RelatedPaymentId })
            .ToListAsync(cancellationToken);

        // Comparison is only against stored alerts, not within the list, so two equal alerts in
        // one list are both added.
        foreach (var alert in alerts)
        {
            var duplicate = existing.Any(e =>
                e.Title == alert.Title
                && e.AlertType == alert.AlertType
                && e.DueDate == alert.DueDate
                && e.RelatedLiabilityId == alert.RelatedLiabilityId
                && e.RelatedPaymentId == alert.RelatedPaymentId);

            if (!duplicate)
                appDb.ReminderAlerts.Add(alert);
        }

        await appDb.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Sets the dismissal time in UTC; an unknown id returns without error. The row stays stored
    /// and drops out of every active query.
    /// </summary>
    public async Task DismissAlertAsync(
        Guid alertId,
        CancellationToken cancellationToken = default)
    {
        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);

        var alert = await appDb.ReminderAlerts
            .FirstOrDefaultAsync(a => a.AlertId == alertId, cancellationToken);

        if (alert is null) return;

        alert.DismissedAt = DateTime.UtcNow;
        await appDb.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Sorts by the severity enum's underlying value, highest first, then earliest due date, then
    /// newest creation time.
    /// </summary>
    public async Task<List<ReminderAlert>> GetActiveAlertsAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);

        return await appDb.ReminderAlerts
            .AsNoTracking()
            .Where(a => a.CompanyId == companyId && a.DismissedAt == null)
            .OrderByDescending(a => a.Severity)
            .ThenBy(a => a.DueDate)
            .ThenByDescending(a => a.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts the same set GetActiveAlertsAsync returns without loading rows.
    /// </summary>
    public async Task<int> GetActiveAlertCountAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);

        return await appDb.ReminderAlerts
            .AsNoTracking()
            .CountAsync(a => a.CompanyId == companyId && a.DismissedAt == null, cancellationToken);
    }

    /// <summary>
    /// Dismisses matching alerts and adds an Info completion alert in a single SaveChanges call.
    /// </summary>
    public async Task HandleStateFilingSubmittedAsync(
        StateFilingHistory filing,
        CancellationToken cancellationToken = default)
    {
        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);

        var now = DateTime.UtcNow;
        // Tracked query, since the matches are modified. A match needs the jurisdiction to equal
        // the filing's state code and the message to contain the period text, relying on
        // GenerateAlertsAsync writing the liability period into its messages.
        var existingAlerts = await appDb.ReminderAlerts
            .Where(a => a.CompanyId == filing.CompanyId
                && a.DismissedAt == null
                && (a.AlertType == "Filing" || a.AlertType == "Overdue")
                && a.Jurisdiction == filing.StateCode
                && a.Message.Contains(filing.Period))
            .ToListAsync(cancellationToken);

        // All matches share one dismissal timestamp.
        foreach (var alert in existingAlerts)
            alert.DismissedAt = now;

        // The completion alert has no due date; NewAlert keeps it null.
        appDb.ReminderAlerts.Add(NewAlert(
            filing.CompanyId,
            title: $"{filing.FilingType} filing completed",
            message: $"{filing.StateCode} {filing.FilingType} filing for {filing.Period} submitted. Confirmation: {filing.ConfirmationNumber}.",
            jurisdiction: filing.StateCode!,
            dueDate: null,
            severity: ReminderSeverity.Info,
            alertType: "FilingCompleted"));

        await appDb.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Builds two kinds of workforce alerts: shifts still open from an earlier day, and employees
    /// whose closed entries this week exceed 12 overtime hours. today is expected without a time
    /// part, as GenerateAlertsAsync passes it.
    /// </summary>
    private async Task<List<ReminderAlert>> BuildTimeTrackingAlertsAsync(
        Guid companyId,
        DateTime today,
        CancellationToken cancellationToken)
    {
        var alerts = new List<ReminderAlert>();

        await using var companyDb = _companyDbFactory.CreateDbContext(companyId);
        if (companyDb is null) return alerts;

        // Shifts clocked in today are excluded; only those left open past midnight of a previous
        // day are reported, one Critical alert each.
        var entries = await companyDb.TimeEntries
            .Where(x => x.ClockOut == null && x.ClockIn.Date < today)
            .ToListAsync(cancellationToken);
        // Time entries carry only the employee id; names come from the employee records.
        var names = await companyDb.Employees.AsNoTracking()
            .ToDictionaryAsync(e => e.Id, e => e.FullName, cancellationToken);

        foreach (var entry in entries)
        {
            // An employee id with no record falls back to a placeholder name.
            var name = names.GetValueOrDefault(entry.EmployeeId, "Unknown employee");
            // The due date is the clock-in day, so repeated runs give the same key and
            // SaveAlertsAsync skips it while the earlier alert is active.
            alerts.Add(NewAlert(
                companyId,
                title: $"Open timesheet for {name}",
                message: $"{name} is still clocked in from {entry.ClockIn:d h:mm tt}.",
                jurisdiction: "N/A",
                dueDate: entry.ClockIn.Date,
                severity: ReminderSeverity.Critical,
                alertType: "TimeTracking"));
        }

        // DayOfWeek.Sunday is 0, so this steps back to the Sunday starting the current week: a
        // Wednesday run subtracts 3, a Sunday run starts the week today.
        var weekStart = today.AddDays(-(int)today.DayOfWeek + (int)DayOfWeek.Sunday);
        // Only closed entries count toward the weekly total, and an employee is reported only
        // above 12 overtime hours.
        // Summed after loading: SQLite cannot sum decimal columns in the query.
        var overtimeRows = (await companyDb.TimeEntries
            .Where(x => x.ClockIn >= weekStart && x.ClockOut != null)
            .ToListAsync(cancellationToken))
            .GroupBy(x => x.EmployeeId)
            .Select(g => new
            {
                EmployeeId = g.Key,
                EmployeeNameSnapshot = names.GetValueOrDefault(g.Key, "Unknown employee"),
                TotalOt = g.Sum(x => x.OvertimeHours)
            })
            .Where(x => x.TotalOt > 12m)
            .ToList();

        // Example: closed entries with 5 and 8 overtime hours total 13, above 12, so a Warning is
        // raised; exactly 12 raises none. The due date is the run date, so each day's run gives a
        // new key and a new stored alert.
        foreach (var row in overtimeRows)
        {
            alerts.Add(NewAlert(
                companyId,
                title: $"Overtime threshold for {row.EmployeeNameSnapshot}",
                message: $"{row.EmployeeNameSnapshot} has {row.TotalOt:0.00} overtime hours this week.",
                jurisdiction: "Workforce",
                dueDate: today,
                severity: ReminderSeverity.Warning,
                alertType: "TimeTracking"));
        }

        return alerts;
    }

    /// <summary>
    /// Derives federal reminders from the date alone: Form 941 for the previous quarter, and Form
    /// 940, W-2/W-3 and 1099/1096 for the prior calendar year, each raised only on set day counts
    /// before its due date.
    /// </summary>
    private static List<ReminderAlert> BuildFilingAlerts(Guid companyId, DateTime today)
    {
        var alerts = new List<ReminderAlert>();

        // Quarterly 941: the filing is due the last day of the month following
        // the quarter. Fire alerts as that date approaches.
        var year = today.Year;
        // Quarter 1 to 4 from the month: May gives (5-1)/3+1 = 2.
        var currentQuarter = (today.Month - 1) / 3 + 1;
        // The quarter being filed is the previous one; in the first quarter it wraps to Q4 of the
        // prior year.
        var filingQuarter = currentQuarter == 1 ? 4 : currentQuarter - 1;
        var filingQuarterYear = currentQuarter == 1 ? year - 1 : year;
        var quarterRange = GetQuarterRange(filingQuarterYear, filingQuarter);
        // For Q1 the range ends March 31 and the due date is April 30; since it falls in the
        // current quarter's first month, the checks below can hit only then.
        var quarterlyDue = EndOfNextMonth(quarterRange.End);

        var daysToQuarterly = (quarterlyDue - today).Days;
        // Exact matches only: 7 and 3 days give Warning, 1 day gives Critical.
        if (daysToQuarterly is 1 or 3 or 7)
        {
            alerts.Add(NewAlert(
                companyId,
                title: "Form 941 filing due",
                message: $"Quarterly Form 941 filing for Q{filingQuarter} {filingQuarterYear} is due on {quarterlyDue:d}.",
                jurisdiction: "Federal",
                dueDate: quarterlyDue,
                severity: daysToQuarterly == 1 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                alertType: "Filing"));
        }

        // In January the due date is that month's 31st for last year's return; from February on it
        // is the next January 31.
        var annualYear = today.Month == 1 ? year - 1 : year;
        var annualDue = new DateTime(annualYear + 1, 1, 31);
        var daysToAnnual = (annualDue - today).Days;
        // Days 30, 14, 7, 3 and 1 land on January 1, 17, 24, 28 and 30; only 3 and 1 are Critical.
        if (daysToAnnual is 1 or 3 or 7 or 14 or 30)
        {
            alerts.Add(NewAlert(
                companyId,
                title: "Form 940 filing due",
                message: $"Annual Form 940 filing for {annualYear} is due on {annualDue:d}.",
                jurisdiction: "Federal",
                dueDate: annualDue,
                severity: daysToAnnual <= 3 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                alertType: "Filing"));
        }

        // Same due date as Form 940, so these two YearEnd alerts fire on the same days as the 940
        // alert.
        var w2Due = new DateTime(annualYear + 1, 1, 31);
        var days = (w2Due - today).Days;
        if (days is 1 or 3 or 7 or 14 or 30)
        {
            alerts.Add(NewAlert(
                companyId,
                title: "W-2/W-3 due soon",
                message: $"Year-end W-2/W-3 filings are due on {w2Due:d}.",
                jurisdiction: "Federal",
                dueDate: w2Due,
                severity: days <= 3 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                alertType: "YearEnd"));

            alerts.Add(NewAlert(
                companyId,
                title: "1099/1096 due soon",
                message: $"Year-end 1099/1096 filings are due on {w2Due:d}.",
                jurisdiction: "Federal",
                dueDate: w2Due,
                severity: days <= 3 ? ReminderSeverity.Critical : ReminderSeverity.Warning,
                alertType: "YearEnd"));
        }

        return alerts;
    }

    /// <summary>
    /// Every alert gets a new id and UTC creation time, and its due date is cut to the date so the
    /// duplicate check in SaveAlertsAsync compares whole days.
    /// </summary>
    private static ReminderAlert NewAlert(
        Guid companyId,
        string title,
        string message,
        string jurisdiction,
        DateTime? dueDate,
        ReminderSeverity severity,
        string alertType,
        string? relatedLiabilityId = null,
        Guid? relatedPaymentId = null)
        => new()
        {
            AlertId = Guid.NewGuid(),
            CompanyId = companyId,
            Title = title,
            Message = message,
            Jurisdiction = jurisdiction,
            DueDate = dueDate?.Date,
            Severity = severity,
            CreatedAt = DateTime.UtcNow,
            DismissedAt = null,
            AlertType = alertType,
            RelatedLiabilityId = relatedLiabilityId,
            RelatedPaymentId = relatedPaymentId
        };

    /// <summary>
    /// Rebuilt on every call; the upcoming checks use the day counts of the enabled UpcomingDueDate
    /// rules, here 7, 3 and 1.
    /// </summary>
    private static List<ReminderRule> BuildDefaultRules()
    {
        return
        [
            new ReminderRule
            {
                RuleId = "UPCOMING_7",
                JurisdictionType = ReminderJurisdictionType.Federal,
                JurisdictionCode = "FED",
                LiabilityType = "*",
                TriggerType = ReminderTriggerType.UpcomingDueDate,
                DaysBeforeDue = 7,
                Enabled = true
            },
            new ReminderRule
            {
                RuleId = "UPCOMING_3",
                JurisdictionType = ReminderJurisdictionType.Federal,
                JurisdictionCode = "FED",
                LiabilityType = "*",
                TriggerType = ReminderTriggerType.UpcomingDueDate,
                DaysBeforeDue = 3,
                Enabled = true
            },
            new ReminderRule
            {
                RuleId = "UPCOMING_1",
                JurisdictionType = ReminderJurisdictionType.Federal,
                JurisdictionCode = "FED",
                LiabilityType = "*",
                TriggerType = ReminderTriggerType.UpcomingDueDate,
                DaysBeforeDue = 1,
                Enabled = true
            }
        ];
    }

    /// <summary>
    /// Quarter 3 starts in month (3-1)*3+1 = 7 and ends the day before the first of the month three
    /// later, September 30.
    /// </summary>
    private static (DateTime Start, DateTime End) GetQuarterRange(int year, int quarter)
    {
        var startMonth = (quarter - 1) * 3 + 1;
        var start = new DateTime(year, startMonth, 1);
        var end = start.AddMonths(3).AddDays(-1);
        return (start, end);
    }

    /// <summary>
    /// Last day of the month after source's month: two months on from the first, minus a day,
    /// covers 30-day, 31-day and February months; March 31 gives May 1 minus one day, April 30.
    /// </summary>
    private static DateTime EndOfNextMonth(DateTime source)
    {
        var nextMonthFirst = new DateTime(source.Year, source.Month, 1).AddMonths(2);
        return nextMonthFirst.AddDays(-1);
    }
}
