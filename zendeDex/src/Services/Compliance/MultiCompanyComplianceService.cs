/*
 * Builds one compliance summary per company from its score, its payroll liabilities in a window
 * around today and its active alerts, then sorts the summaries and keeps a copy in memory for
 * fifteen minutes. GetAllCompanySummariesAsync serves that copy while it is fresh and otherwise
 * calls RefreshAllCompanySummariesAsync, which rebuilds the list and replaces the cache. The
 * cached list and its timestamp are shared state guarded by one lock, and Clone keeps callers and
 * the cache from holding the same summary objects.
 */
using zendeDex.Models.Compliance;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Reminders;

namespace zendeDex.Services.Compliance;

public sealed class MultiCompanyComplianceService : IMultiCompanyComplianceService
{
    private readonly ICompanyService _companyService;
    private readonly IComplianceScoringService _complianceScoringService;
    private readonly IPayrollLiabilityService _liabilityService;
    private readonly IReminderEngineService _reminderEngineService;
    /// <summary>
    /// Guards _cached and _cacheCreatedUtc together, so a reader never pairs a new list with an old
    /// timestamp or the reverse.
    /// </summary>
    private readonly object _cacheLock = new();
    private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(15);
    private List<MultiCompanyComplianceSummary>? _cached;
    private DateTime _cacheCreatedUtc = DateTime.MinValue;

    public MultiCompanyComplianceService(
        ICompanyService companyService,
        IComplianceScoringService complianceScoringService,
        IPayrollLiabilityService liabilityService,
        IReminderEngineService reminderEngineService)
    {
        _companyService = companyService;
        _complianceScoringService = complianceScoringService;
        _liabilityService = liabilityService;
        _reminderEngineService = reminderEngineService;
    }

    public async Task<List<MultiCompanyComplianceSummary>> GetAllCompanySummariesAsync(CancellationToken cancellationToken = default)
    {
        lock (_cacheLock)
        {
            // A hit needs a list no older than CacheLifetime: after a refresh at 10:00 UTC, a call
            // at 10:15:00 is served from memory and one at 10:15:01 rebuilds. Each hit hands out
            // fresh clones, so callers may change them without touching the cache.
            if (_cached != null && DateTime.UtcNow - _cacheCreatedUtc <= CacheLifetime)
                return _cached.Select(Clone).ToList();
        }

        // The refresh runs after the lock is released, since C# does not allow await inside a lock
        // block.
        return await RefreshAllCompanySummariesAsync(cancellationToken);
    }

    public async Task<List<MultiCompanyComplianceSummary>> RefreshAllCompanySummariesAsync(CancellationToken cancellationToken = default)
    {
        var companies = await _companyService.GetAllAsync(cancellationToken);
        var asOf = DateTime.Today;

        var summaries = new List<MultiCompanyComplianceSummary>();
        foreach (var company in companies)
        {
            var score = await _complianceScoringService.CalculateComplianceScoreAsync(company.Id, asOf, cancellationToken);
            // The window runs from 30 days before to 120 days after asOf; for an asOf of 1 June
            // that is 2 May to 29 September.
            var liabilities = await _liabilityService.GetLiabilitiesAsync(
                company.Id,
                new DateRange(asOf.AddDays(-30), asOf.AddDays(120)),
                cancellationToken);
            var alerts = await _reminderEngineService.GetActiveAlertsAsync(company.Id, cancellationToken);

            var upcoming = liabilities.Count(l => l.Status is PayrollLiabilityStatus.Upcoming or PayrollLiabilityStatus.Due);
            var overdue = liabilities.Count(l => l.Status == PayrollLiabilityStatus.Overdue);
            // Takes the earliest due date on or after today, whatever its status, as a date with
            // no time part; it is null when nothing in the window falls due today or later.
            var nextDue = liabilities
                .Where(l => l.DueDate.Date >= asOf)
                .OrderBy(l => l.DueDate)
                .Select(l => (DateTime?)l.DueDate.Date)
                .FirstOrDefault();

            summaries.Add(new MultiCompanyComplianceSummary
            {
                CompanyId = company.Id,
                CompanyName = company.Name,
                ComplianceScore = score.Score,
                RiskLevel = score.RiskLevel,
                Trend = score.Trend,
                UpcomingDeadlinesCount = upcoming,
                OverdueItemsCount = overdue,
                ActiveAlertsCount = alerts.Count,
                NextDueDate = nextDue,
                LastUpdated = DateTime.UtcNow
            });
        }

        // Sorted by risk level, then lowest score, then most overdue items, then earliest due
        // date, with companies having no next date placed last. The cache keeps this same order,
        // so a cache hit returns summaries sorted the same way.
        summaries = summaries
            .OrderBy(s => s.RiskLevel)
            .ThenBy(s => s.ComplianceScore)
            .ThenByDescending(s => s.OverdueItemsCount)
            .ThenBy(s => s.NextDueDate ?? DateTime.MaxValue)
            .ToList();

        lock (_cacheLock)
        {
            // The cache gets its own clones, so the caller can change the returned list without
            // altering later cache hits.
            _cached = summaries.Select(Clone).ToList();
            _cacheCreatedUtc = DateTime.UtcNow;
        }

        return summaries;
    }

    /// <summary>
    /// Copies each property into a new summary, so a property added to
    /// MultiCompanyComplianceSummary must also be listed here or cached copies will lack it.
    /// </summary>
    private static MultiCompanyComplianceSummary Clone(MultiCompanyComplianceSummary s) => new()
    {
        CompanyId = s.CompanyId,
        CompanyName = s.CompanyName,
        ComplianceScore = s.ComplianceScore,
        RiskLevel = s.RiskLevel,
        Trend = s.Trend,
        UpcomingDeadlinesCount = s.UpcomingDeadlinesCount,
        OverdueItemsCount = s.OverdueItemsCount,
        ActiveAlertsCount = s.ActiveAlertsCount,
        NextDueDate = s.NextDueDate,
        LastUpdated = s.LastUpdated
    };
}
