/*
 * Builds the accountant client console snapshot. It reads all e-file submissions, undismissed
 * reminder alerts and compliance score history from the application database once. It then walks
 * the active companies one at a time, opening a per-company database context for each. For every
 * company it works out payroll timing, e-file status per agency bucket, liability payment status,
 * year-end data gaps and a compliance score, and appends that company's alerts to one shared list.
 * The company items and the shared alert list are sorted only after every company is done, so
 * alert order spans all clients.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accountant;
using zendeDex.Models.Compliance;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Payroll;
using zendeDex.Models.Reminders;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accountant;

public sealed partial class ClientConsoleAggregationService : IClientConsoleAggregationService
{
    private readonly ICompanyService _companyService;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly IClientHealthScoreService _clientHealthScoreService;

    public ClientConsoleAggregationService(
        ICompanyService companyService,
        ICompanyDbContextFactory companyDbFactory,
        IDbContextFactory<AppDbContext> appContextFactory,
        IPayrollLiabilityService payrollLiabilityService,
        IClientHealthScoreService clientHealthScoreService)
    {
        _companyService = companyService;
        _companyDbFactory = companyDbFactory;
        _appContextFactory = appContextFactory;
        _payrollLiabilityService = payrollLiabilityService;
        _clientHealthScoreService = clientHealthScoreService;
    }

    public async Task<ClientConsoleAggregateSnapshot> GetSnapshotAsync(
        CancellationToken cancellationToken = default)
    {
        // All companies are fetched here, and inactive ones are dropped in the loop below. The
        // application tables are read in full once and filtered in memory per company, so the
        // shared rows are not queried again for each company.
        var companies = await _companyService.GetAllAsync(cancellationToken);

        await using var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        var efileRows = await appDb.EFileSubmissionRecords.AsNoTracking().ToListAsync(cancellationToken);
        // Alerts with a DismissedAt value never reach the console, so they neither become alert
        // items nor count toward a company's AlertCount.
        var reminderRows = await appDb.ReminderAlerts
            .AsNoTracking()
            .Where(a => a.DismissedAt == null)
            .ToListAsync(cancellationToken);
        var complianceRows = await appDb.ComplianceScoreHistory
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Capacity is sized from all companies, although only the active ones are added.
        var items = new List<ClientConsoleCompanyItem>(companies.Count);
        var aggregateAlerts = new List<ClientConsoleAlertItem>();

        foreach (var company in companies.Where(c => c.IsActive))
        {
            // Checked between companies, so a cancellation stops before the next company's
            // database queries begin.
            cancellationToken.ThrowIfCancellationRequested();

            var item = await BuildCompanyItemAsync(
                company,
                efileRows,
                reminderRows,
                complianceRows,
                aggregateAlerts,
                cancellationToken);
            items.Add(item);
        }

        // Companies with the most alerts come first, with ties broken by name. Alerts are ordered
        // by SeverityRank (critical, then warning, then anything else), and within a rank by the
        // earliest due date. A null DueDate maps to DateTime.MaxValue, so undated alerts sort
        // last. BulkActions is always empty here.
        return new ClientConsoleAggregateSnapshot
        {
            Companies = items
                .OrderByDescending(c => c.AlertCount)
                .ThenBy(c => c.CompanyName)
                .ToList(),
            Alerts = aggregateAlerts
                .OrderByDescending(a => SeverityRank(a.Severity))
                .ThenBy(a => a.DueDate ?? DateTime.MaxValue)
                .ToList(),
            BulkActions = Array.Empty<ClientConsoleBulkActionItem>(),
        };
    }

    /// <summary>
    /// Appends this company's alerts to the caller's shared aggregateAlerts list as a side effect
    /// and returns the per-company row. The AlertCount it reports equals the number of alerts it
    /// appended. The company context is disposed when the method returns.
    /// </summary>
    private async Task<ClientConsoleCompanyItem> BuildCompanyItemAsync(
        Company company,
        IReadOnlyCollection<EFileSubmissionRecord> efileRows,
        IReadOnlyCollection<ReminderAlert> reminderRows,
        IReadOnlyCollection<ComplianceScoreHistory> complianceRows,
        List<ClientConsoleAlertItem> aggregateAlerts,
        CancellationToken cancellationToken)
    {
        await using var companyDb = _companyDbFactory.CreateDbContext(company.Id);

        var employees = await companyDb.Employees
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        var vendors = await companyDb.Vendors
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // The calendar year of today's date, so voided paychecks and paychecks from earlier years
        // are excluded.
        var year = DateTime.Today.Year;
        var paychecksThisYear = await companyDb.Paychecks
            .AsNoTracking()
            .Where(p => !p.IsVoid && p.PayDate.Year == year)
            .ToListAsync(cancellationToken);
        // Only Finalized or Printed batches count as a run, and the one with the latest PayDate is
        // taken. With no such batch this is null and the schedule falls back to the company's
        // FirstPayrollDate.
        var latestPayroll = await companyDb.PayrollBatches
            .AsNoTracking()
            .Where(b => b.Status == PayrollBatchStatus.Finalized
                        || b.Status == PayrollBatchStatus.Printed)
            .OrderByDescending(b => b.PayDate)
            .FirstOrDefaultAsync(cancellationToken);

        var nextPayrollDate = ResolveNextPayrollDate(company, latestPayroll?.PayDate);
        // Late means the projected date is strictly before today, so a payroll due today is not
        // late. Example: on a Weekly schedule with the last run ten days ago, the next date was
        // three days ago, so the payroll is late.
        var isPayrollLate = nextPayrollDate.HasValue && nextPayrollDate.Value.Date < DateTime.Today;
        var payrollStatus = BuildPayrollStatus(
            latestPayroll?.PayDate,
            nextPayrollDate,
            isPayrollLate);

        // Both company EIN fields are passed through OnlyDigits and matched case-insensitively
        // against each row's OnlyDigits(EmployerEIN). Blank candidates are skipped, so the set
        // never holds a blank key, and a company with identical EIN fields yields one entry.
        var companyEins = CandidateEins(company)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var companyEfile = efileRows
            .Where(r => companyEins.Contains(OnlyDigits(r.EmployerEIN)))
            .OrderByDescending(r => r.SubmittedUtc)
            .ToList();

        // The four predicates can overlap. A row with Jurisdiction IRS and a FormType containing
        // 1099 counts in both the IRS and the 1099 buckets, and so twice in the summed pending and
        // rejected totals.
        var irsStatus = ResolveLatestStatus(
            companyEfile,
            r => IsIrsRow(r),
            out var irsPendingCount,
            out var irsRejectedCount);
        var ssaStatus = ResolveLatestStatus(
            companyEfile,
            r => IsSsaRow(r),
            out var ssaPendingCount,
            out var ssaRejectedCount);
        var ncStatus = ResolveLatestStatus(
            companyEfile,
            r => IsNcRow(r),
            out var ncPendingCount,
            out var ncRejectedCount);
        var info1099Status = ResolveLatestStatus(
            companyEfile,
            r => Is1099Row(r),
            out var info1099PendingCount,
            out var info1099RejectedCount);

        var pendingFilingCount = irsPendingCount + ssaPendingCount + ncPendingCount + info1099PendingCount;
        var rejectedFilingCount = irsRejectedCount + ssaRejectedCount + ncRejectedCount + info1099RejectedCount;

        // Liabilities run from January 1 of this year to three months ahead of today, so overdue
        // items from earlier in the year and upcoming ones both appear.
        var now = DateTime.Today;
        var start = new DateTime(now.Year, 1, 1);
        var paymentEnd = now.AddMonths(3);
        var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(
            company.Id,
            new DateRange(start, paymentEnd),
            cancellationToken);
        var overduePaymentCount = liabilities.Count(l => l.Status == PayrollLiabilityStatus.Overdue);
        var duePaymentCount = liabilities.Count(l =>
            l.Status == PayrollLiabilityStatus.Due || l.Status == PayrollLiabilityStatus.Upcoming);
        // Each liability adds only the part not yet paid or scheduled, floored at zero. Example:
        // due 500, paid 200, scheduled 400 gives -100, which is clamped to 0 rather than reducing
        // the total.
        var outstandingPaymentAmount = liabilities.Sum(l =>
            Math.Max(0m, l.AmountDue - l.AmountPaid - l.AmountScheduled));
        var paymentStatus = BuildPaymentStatus(liabilities);

        // An SSN or TIN counts as missing when CountDigits returns fewer than 9, so partial values
        // are flagged along with empty ones.
        var missingEmployeeSsnCount = employees.Count(e => CountDigits(e.Ssn) < 9);
        var missingEmployeeAddressCount = employees.Count(e => string.IsNullOrWhiteSpace(e.Address));
        var missingVendorTinCount = vendors.Count(v => CountDigits(v.Tin) < 9);
        var missingVendorAddressCount = vendors.Count(v => string.IsNullOrWhiteSpace(v.Address));
        // An employee with no non-void paycheck dated this year counts as missing wage data, so
        // early in a year, before the first payroll, every employee is flagged.
        var missingWageDataCount = employees.Count(e =>
            !paychecksThisYear.Any(p => p.EmployeeId == e.Id));
        var hasCompanySignature = !string.IsNullOrWhiteSpace(company.CheckSignatureImageEncrypted);

        // Only employee address gaps are counted here. Vendor addresses affect 1099 readiness
        // alone, and MissingEmployeeAddressCount holds the employee count.
        var missingAddressCount = missingEmployeeAddressCount;

        var yearEnd = new ClientConsoleYearEndReadiness
        {
            IsW2Ready = missingEmployeeSsnCount == 0
                        && missingAddressCount == 0
                        && missingWageDataCount == 0
                        && hasCompanySignature,
            Is1099Ready = missingVendorTinCount == 0 && missingVendorAddressCount == 0,
            MissingEmployeeSsnCount = missingEmployeeSsnCount,
            MissingVendorTinCount = missingVendorTinCount,
            MissingEmployeeAddressCount = missingAddressCount,
            MissingWageDataCount = missingWageDataCount,
            MissingCompanySignature = !hasCompanySignature,
        };

        // Readiness issues add one for each failed form flag plus the wage gaps. Example: W-2 not
        // ready, 1099 ready and two employees without paychecks gives 1 + 0 + 2 = 3.
        var health = _clientHealthScoreService.Calculate(new ClientHealthScoreInput
        {
            MissingFilingsCount = pendingFilingCount,
            OverduePaymentsCount = overduePaymentCount,
            EFileRejectionsCount = rejectedFilingCount,
            MissingEmployeeDataCount = missingEmployeeSsnCount + missingAddressCount,
            MissingSignatures = !hasCompanySignature,
            YearEndReadinessIssuesCount = (yearEnd.IsW2Ready ? 0 : 1)
                                         + (yearEnd.Is1099Ready ? 0 : 1)
                                         + missingWageDataCount,
            PayrollLate = isPayrollLate,
        });

        // The cast to int? makes an empty result null rather than 0, so a company with no history
        // falls back to the health score, while a stored score of 0 is still used.
        var latestScore = complianceRows
            .Where(r => r.CompanyId == company.Id)
            .OrderByDescending(r => r.Timestamp)
            .Select(r => (int?)r.Score)
            .FirstOrDefault();
        var complianceScore = latestScore ?? health.Score;

        var reminders = reminderRows
            .Where(a => a.CompanyId == company.Id)
            .ToList();
        foreach (var reminder in reminders)
        {
            // A blank AlertType becomes "Reminder". Severity is the enum's text, which
            // SeverityRank compares case-insensitively.
            aggregateAlerts.Add(new ClientConsoleAlertItem
            {
                CompanyId = company.Id,
                CompanyName = company.Name,
                AlertType = string.IsNullOrWhiteSpace(reminder.AlertType)
                    ? "Reminder"
                    : reminder.AlertType,
                Severity = reminder.Severity.ToString(),
                Message = reminder.Message,
                DueDate = reminder.DueDate,
            });
        }

        if (isPayrollLate)
        {
            aggregateAlerts.Add(new ClientConsoleAlertItem
            {
                CompanyId = company.Id,
                CompanyName = company.Name,
                AlertType = "Payroll",
                Severity = "Critical",
                Message = "Payroll appears overdue based on company schedule.",
                DueDate = nextPayrollDate,
            });
        }

        if (!yearEnd.IsW2Ready || !yearEnd.Is1099Ready)
        {
            aggregateAlerts.Add(new ClientConsoleAlertItem
            {
                CompanyId = company.Id,
                CompanyName = company.Name,
                AlertType = "YearEnd",
                Severity = "Warning",
                Message = yearEnd.SummaryText,
                DueDate = new DateTime(DateTime.Today.Year, 12, 31),
            });
        }

        // EIN shows the company EIN if it is not blank, otherwise FederalEIN, otherwise an empty
        // string. PaymentDueCount combines overdue, due and upcoming liabilities. The outstanding
        // amount rounds half away from zero, so 10.005 becomes 10.01.
        return new ClientConsoleCompanyItem
        {
            CompanyId = company.Id,
            CompanyName = company.Name,
            EIN = !string.IsNullOrWhiteSpace(company.EIN)
                ? company.EIN
                : company.FederalEIN ?? string.Empty,
            PayrollFrequency = company.PaySchedule.ToString(),
            LastPayrollRunDate = latestPayroll?.PayDate.Date,
            NextPayrollDate = nextPayrollDate,
            IsPayrollLate = isPayrollLate,
            PayrollStatus = payrollStatus,
            EFileStatus = $"IRS: {irsStatus} | SSA: {ssaStatus} | NC: {ncStatus} | 1099: {info1099Status}",
            PaymentStatus = paymentStatus,
            ComplianceScore = complianceScore,
            AlertCount = reminders.Count
                         + (isPayrollLate ? 1 : 0)
                         + (yearEnd.IsW2Ready && yearEnd.Is1099Ready ? 0 : 1),
            AlertsText = $"Overdue payments: {overduePaymentCount}, "
                         + $"Filing pending: {pendingFilingCount}, "
                         + $"Rejections: {rejectedFilingCount}",
            YearEndReadiness = yearEnd,
            FilingPendingCount = pendingFilingCount,
            PaymentDueCount = overduePaymentCount + duePaymentCount,
            OutstandingPaymentAmount = Math.Round(outstandingPaymentAmount, 2, MidpointRounding.AwayFromZero),
        };
    }

    /// <summary>
    /// Projects one period past the basis, which is the last run, else FirstPayrollDate, else
    /// today. SemiMonthly is approximated as 15 days, and unknown schedules use 14. The method
    /// never returns null. With no history the basis is today, so the projection lies in the future
    /// and is not late.
    /// </summary>
    private static DateTime? ResolveNextPayrollDate(Company company, DateTime? lastRunDate)
    {
        var basis = (lastRunDate ?? company.FirstPayrollDate ?? DateTime.Today).Date;
        var next = company.PaySchedule switch
        {
            CompanyPaySchedule.Weekly => basis.AddDays(7),
            CompanyPaySchedule.Biweekly => basis.AddDays(14),
            CompanyPaySchedule.SemiMonthly => basis.AddDays(15),
            CompanyPaySchedule.Monthly => basis.AddMonths(1),
            _ => basis.AddDays(14),
        };
        return next;
    }

    /// <summary>
    /// Example: a last run and a next date with isLate true give "Last run MM/dd/yyyy | Next due
    /// MM/dd/yyyy (Late)", where both dates are formatted with the MM/dd/yyyy pattern.
    /// </summary>
    private static string BuildPayrollStatus(
        DateTime? lastRun,
        DateTime? nextRun,
        bool isLate)
    {
        var lastText = lastRun.HasValue
            ? $"Last run {lastRun:MM/dd/yyyy}"
            : "No prior payroll run";
        var nextText = nextRun.HasValue
            ? $"Next due {nextRun:MM/dd/yyyy}"
            : "No next due date";
        var lateText = isLate ? " (Late)" : string.Empty;
        return $"{lastText} | {nextText}{lateText}";
    }

    private static string BuildPaymentStatus(
        IReadOnlyCollection<PayrollLiabilitySummary> liabilities)
    {
        // Federal liabilities are reported under the EFTPS label. Any status other than Paid
        // counts as due, including Overdue, Due and Upcoming.
        var eftpsDueCount = liabilities.Count(l =>
            l.JurisdictionType == LiabilityJurisdictionType.Federal
            && l.Status != PayrollLiabilityStatus.Paid);
        // Only state liabilities with the jurisdiction code NC count toward the state figure;
        // liabilities for other states are ignored in this text.
        var ncDueCount = liabilities.Count(l =>
            l.JurisdictionType == LiabilityJurisdictionType.State
            && l.JurisdictionCode.Equals("NC", StringComparison.OrdinalIgnoreCase)
            && l.Status != PayrollLiabilityStatus.Paid);

        // The combined "due" text shows both counts even when one of them is zero.
        if (eftpsDueCount == 0 && ncDueCount == 0)
            return "EFTPS: Clear | NC: Clear";
        return $"EFTPS due: {eftpsDueCount} | NC due: {ncDueCount}";
    }

    /// <summary>
    /// Pending and rejected counts cover every matching row, not only the latest one. The out
    /// values are assigned before the early return, so they are 0 when nothing matches. The
    /// returned text is the Status of the row with the newest SubmittedUtc, or "None" when no row
    /// matches.
    /// </summary>
    private static string ResolveLatestStatus(
        IReadOnlyCollection<EFileSubmissionRecord> rows,
        Func<EFileSubmissionRecord, bool> filter,
        out int pendingCount,
        out int rejectedCount)
    {
        var filtered = rows.Where(filter).ToList();
        pendingCount = filtered.Count(r => IsPendingStatus(r.Status));
        rejectedCount = filtered.Count(r => IsRejectedStatus(r.Status));
        if (filtered.Count == 0)
            return "None";
        return filtered.OrderByDescending(r => r.SubmittedUtc).First().Status;
    }

    /// <summary>
    /// Submitted and Pending both count as pending; statuses outside these lists, such as accepted
    /// ones, fall in neither count.
    /// </summary>
    private static bool IsPendingStatus(string status) =>
        status.Equals("Submitted", StringComparison.OrdinalIgnoreCase)
        || status.Equals("Pending", StringComparison.OrdinalIgnoreCase);

    private static bool IsRejectedStatus(string status) =>
        status.Equals("Rejected", StringComparison.OrdinalIgnoreCase)
        || status.Equals("Failed", StringComparison.OrdinalIgnoreCase);

    private static bool IsIrsRow(EFileSubmissionRecord row) =>
        row.Jurisdiction.Equals("IRS", StringComparison.OrdinalIgnoreCase)
        || row.Jurisdiction.Equals("FED", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("941", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("940", StringComparison.OrdinalIgnoreCase);

    private static bool IsSsaRow(EFileSubmissionRecord row) =>
        row.Jurisdiction.Equals("SSA", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("W-2", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("EFW2", StringComparison.OrdinalIgnoreCase);

    private static bool IsNcRow(EFileSubmissionRecord row) =>
        row.Jurisdiction.Equals("NC", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("NC-5", StringComparison.OrdinalIgnoreCase)
        || row.FormType.Contains("NC-3", StringComparison.OrdinalIgnoreCase);

    private static bool Is1099Row(EFileSubmissionRecord row) =>
        row.FormType.Contains("1099", StringComparison.OrdinalIgnoreCase)
        || row.Jurisdiction.Equals("FIRE", StringComparison.OrdinalIgnoreCase)
        || row.Jurisdiction.Equals("IRIS", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Yields up to two digit-only EINs, EIN first and then FederalEIN, skipping any that are blank
    /// after OnlyDigits.
    /// </summary>
    private static IEnumerable<string> CandidateEins(Company company)
    {
        var ein = OnlyDigits(company.EIN);
        if (!string.IsNullOrWhiteSpace(ein))
            yield return ein;
        var federal = OnlyDigits(company.FederalEIN);
        if (!string.IsNullOrWhiteSpace(federal))
            yield return federal;
    }

    /// <summary>
    /// Unrecognized severities rank lowest, alongside any reminder severity other than critical or
    /// warning.
    /// </summary>
    private static int SeverityRank(string severity) =>
        severity.ToLowerInvariant() switch
        {
            "critical" => 3,
            "warning" => 2,
            _ => 1,
        };
}
