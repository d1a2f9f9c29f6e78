using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Services.Compliance;

/// <summary>
/// Gathers the compliance center's view of one company or all of them for a year: e-file
/// submissions (matched to companies by EIN), tax payments, open reminder alerts, and the federal
/// filing deadlines that fall in the year with their status.
/// </summary>
public sealed class ComplianceAggregationService
{
    /// <summary>
    /// A deadline due within 14 days of today, counting both ends, is DueSoon; later ones are
    /// Scheduled.
    /// </summary>
    private const int DueSoonDays = 14;
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    public ComplianceAggregationService(IDbContextFactory<AppDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<ComplianceCompanyOption>> GetCompaniesAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Companies.AsNoTracking()
            .OrderBy(c => c.Name)
            .Select(c => new ComplianceCompanyOption { CompanyId = c.Id, Name = c.Name })
            .ToListAsync(cancellationToken);
    }

    public async Task<ComplianceSummary> GetSummaryAsync(Guid? companyId, int year, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // A null companyId loads every company; otherwise the list holds at most the one match.
        var companies = await db.Companies.AsNoTracking()
            .Where(c => companyId == null || c.Id == companyId)
            .ToListAsync(cancellationToken);
        // Keys hold digits only, so "12-3456789" and "123456789" find the same company.
        var companyByEin = new Dictionary<string, Company>();
        foreach (var company in companies)
        {
            // Both EIN fields are indexed, and values with no digits are skipped. TryAdd keeps the
            // first company seen for an EIN, so if two companies share one, its submissions go to
            // whichever came first in an unordered query result.
            foreach (var ein in new[] { company.EIN, company.FederalEIN }.Select(DigitsOnly).Where(e => e.Length > 0))
                companyByEin.TryAdd(ein, company);
        }

        // The year comes from SubmittedUtc. Only the selected year's submissions are loaded, so
        // the prior-year deadlines count as filed only when the return was submitted during this
        // year.
        var submissions = await db.EFileSubmissionRecords.AsNoTracking()
            .Where(r => r.SubmittedUtc.Year == year)
            .ToListAsync(cancellationToken);
        // Submissions whose EIN matches no loaded company are dropped. An ErrorCodesJson of "[]"
        // is treated the same as no error codes.
        var filings = submissions
            .Select(r => (Row: r, Company: companyByEin.GetValueOrDefault(DigitsOnly(r.EmployerEIN))))
            .Where(x => x.Company != null)
            .Select(x => new ComplianceFilingStatusItem
            {
                CompanyId = x.Company!.Id,
                CompanyName = x.Company.Name,
                FormType = x.Row.FormType,
                Period = x.Row.Period,
                Status = x.Row.Status,
                SubmittedUtc = x.Row.SubmittedUtc,
                PackagePath = x.Row.PackagePath,
                AcknowledgmentXml = x.Row.AcknowledgmentXml,
                ErrorMessagesJson = x.Row.ErrorMessagesJson,
                ErrorSummary = string.IsNullOrWhiteSpace(x.Row.ErrorCodesJson) || x.Row.ErrorCodesJson == "[]" ? string.Empty : x.Row.ErrorCodesJson
            })
            .ToList();

        var ids = companies.Select(c => c.Id).ToHashSet();
        var names = companies.ToDictionary(c => c.Id, c => c.Name);
        // The year filter runs in the database and the company filter in memory. names is built
        // from the same companies as ids, so the names lookup cannot miss after that filter.
        var payments = (await db.PaymentHistory.AsNoTracking()
                .Where(p => p.DueDate.Year == year)
                .ToListAsync(cancellationToken))
            .Where(p => ids.Contains(p.CompanyId))
            .Select(p => new CompliancePaymentItem
            {
                CompanyId = p.CompanyId,
                CompanyName = names[p.CompanyId],
                PaymentType = p.PaymentType,
                Amount = p.Amount,
                DueDate = p.DueDate,
                Status = p.Status.ToString(),
                Method = p.Method.ToString(),
                TaxPeriod = p.TaxPeriod,
                ConfirmationNumber = p.ConfirmationNumber,
                RawResponse = p.RawResponse ?? string.Empty
            })
            .ToList();

        // Alerts are not limited to the selected year; every undismissed alert of the loaded
        // companies is included.
        var alerts = (await db.ReminderAlerts.AsNoTracking()
                .Where(a => a.DismissedAt == null)
                .ToListAsync(cancellationToken))
            .Where(a => ids.Contains(a.CompanyId))
            .Select(a => new ComplianceAlertItem
            {
                CompanyId = a.CompanyId,
                CompanyName = names[a.CompanyId],
                Title = a.Title,
                Message = a.Message,
                Severity = a.Severity.ToString(),
                Jurisdiction = a.Jurisdiction,
                DueDate = a.DueDate,
                CreatedAt = a.CreatedAt
            })
            .ToList();

        var today = DateTime.Today;
        // Every company gets all seven federal deadlines, whether or not it files those forms.
        var deadlines = companies
            .SelectMany(c => FederalDeadlines(year).Select(d => new ComplianceDeadlineItem
            {
                CompanyId = c.Id,
                CompanyName = c.Name,
                FormType = d.Form,
                Period = d.Period,
                DueDate = d.Due,
                Status = ResolveStatus(d, c.Id, filings, today)
            }))
            .ToList();

        // Failed counts as rejected. Statuses are compared ignoring case, and a status not listed
        // is counted in none of the filing totals. Only Scheduled payments count as due or
        // overdue, and a payment due today is due, not overdue.
        return new ComplianceSummary
        {
            FilingStatuses = filings,
            PaymentObligations = payments,
            Alerts = alerts,
            Deadlines = deadlines,
            FilingsAccepted = filings.Count(f => Is(f.Status, "Accepted")),
            FilingsRejected = filings.Count(f => Is(f.Status, "Rejected") || Is(f.Status, "Failed")),
            FilingsPending = filings.Count(f => Is(f.Status, "Submitted") || Is(f.Status, "Pending")),
            PaymentsDue = payments.Count(p => Is(p.Status, nameof(PaymentScheduleStatus.Scheduled)) && p.DueDate.Date >= today),
            PaymentsOverdue = payments.Count(p => Is(p.Status, nameof(PaymentScheduleStatus.Scheduled)) && p.DueDate.Date < today)
        };
    }

    /// <summary>
    /// The federal deadlines in a calendar year: the prior year's Q4 941, 940, W-2/W-3 and 1099-NEC
    /// on January 31, then the 941 for Q1 to Q3 on April 30, July 31 and October 31.
    /// </summary>
    private static IEnumerable<(string Form, string Period, DateTime Due)> FederalDeadlines(int year)
    {
        var jan31 = new DateTime(year, 1, 31);
        yield return ("941", $"{year - 1}-Q4", jan31);
        yield return ("940", $"{year - 1}", jan31);
        yield return ("W-2/W-3", $"{year - 1}", jan31);
        yield return ("1099-NEC", $"{year - 1}", jan31);
        yield return ("941", $"{year}-Q1", new DateTime(year, 4, 30));
        yield return ("941", $"{year}-Q2", new DateTime(year, 7, 31));
        yield return ("941", $"{year}-Q3", new DateTime(year, 10, 31));
    }

    private static ComplianceDeadlineStatus ResolveStatus((string Form, string Period, DateTime Due) deadline, Guid companyId, IEnumerable<ComplianceFilingStatusItem> filings, DateTime today)
    {
        // "W-2/W-3" is split so a filing of either form matches. Contains means any form type that
        // holds the text, such as "941-X" for "941", also matches. Rejected or failed filings do
        // not satisfy the deadline.
        var filed = filings.Any(f => f.CompanyId == companyId
            && deadline.Form.Split('/').Any(form => f.FormType.Contains(form, StringComparison.OrdinalIgnoreCase))
            && string.Equals(f.Period, deadline.Period, StringComparison.OrdinalIgnoreCase)
            && (Is(f.Status, "Accepted") || Is(f.Status, "Submitted") || Is(f.Status, "Pending")));
        if (filed) return ComplianceDeadlineStatus.Filed;
        // A deadline due today is not overdue; it falls through to DueSoon.
        if (deadline.Due.Date < today) return ComplianceDeadlineStatus.Overdue;
        return deadline.Due.Date <= today.AddDays(DueSoonDays) ? ComplianceDeadlineStatus.DueSoon : ComplianceDeadlineStatus.Scheduled;
    }

    private static bool Is(string? value, string expected) => string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);

    private static string DigitsOnly(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());
}
