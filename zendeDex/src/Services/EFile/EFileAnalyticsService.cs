using System.Globalization;
using System.Text.Json;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;

namespace zendeDex.Services.EFile;

/// <summary>
/// Summarises the stored e-file submissions for the analytics dashboard: counts by outcome, the
/// success rate over decided submissions, submissions per form type and per day, week or month,
/// and the most frequent acknowledgement error codes.
/// </summary>
public sealed class EFileAnalyticsService
{
    private const int TopErrorCount = 10;

    private readonly IEFileSubmissionRepository _submissionRepository;

    public EFileAnalyticsService(IEFileSubmissionRepository submissionRepository)
    {
        _submissionRepository = submissionRepository;
    }

    /// <summary>
    /// A null filter means no filtering. Every stored submission is loaded and filtered in memory,
    /// and the kept records are ordered newest first.
    /// </summary>
    public async Task<EFileAnalyticsSummary> GetSummaryAsync(EFileAnalyticsFilter filter, CancellationToken cancellationToken = default)
    {
        filter ??= new EFileAnalyticsFilter();
        var records = (await _submissionRepository.GetAllAsync(cancellationToken))
            .Where(r => !filter.StartDateUtc.HasValue || r.SubmittedUtc >= filter.StartDateUtc.Value)
            // The end date is inclusive of its whole day.
            .Where(r => !filter.EndDateUtc.HasValue || r.SubmittedUtc < filter.EndDateUtc.Value.Date.AddDays(1))
            .Where(r => Matches(filter.Company, r.EmployerName))
            .Where(r => Matches(filter.FormType, r.FormType))
            .Where(r => Matches(filter.Jurisdiction, r.Jurisdiction))
            .Where(r => Matches(filter.Status, r.Status))
            .OrderByDescending(r => r.SubmittedUtc)
            .ToList();

        // Statuses are compared by enum name, ignoring case. PartiallyAccepted falls in none of
        // the three counts, so Accepted, Rejected and Pending can add up to less than the total.
        var accepted = records.Count(r => Is(r, EFileSubmissionStatus.Accepted));
        var rejected = records.Count(r => Is(r, EFileSubmissionStatus.Rejected) || Is(r, EFileSubmissionStatus.Failed));
        var pending = records.Count(r => Is(r, EFileSubmissionStatus.Pending) || Is(r, EFileSubmissionStatus.Submitted));
        // Only decided records enter the rate. For example, 3 accepted and 1 rejected give 75.0
        // whatever the pending count, and no decided records give 0.
        var decided = accepted + rejected;

        // Error codes are grouped ignoring case, and a group shows the spelling of its first
        // occurrence. Equal counts are ordered by key or code, so the lists come out in a stable
        // order.
        return new EFileAnalyticsSummary
        {
            TotalSubmissions = records.Count,
            AcceptedCount = accepted,
            RejectedCount = rejected,
            PendingCount = pending,
            SuccessRatePercent = decided == 0 ? 0d : Math.Round(100d * accepted / decided, 1),
            FilteredSubmissions = records,
            SubmissionsByFormType = records
                .GroupBy(r => string.IsNullOrWhiteSpace(r.FormType) ? "Unknown" : r.FormType)
                .Select(g => new EFileAnalyticsCountStat { Key = g.Key, Count = g.Count() })
                .OrderByDescending(s => s.Count).ThenBy(s => s.Key)
                .ToList(),
            SubmissionsOverTime = records
                .GroupBy(r => BucketStart(r.SubmittedUtc, filter.TimeGrouping))
                .OrderBy(g => g.Key)
                .Select(g => new EFileAnalyticsTimeSeriesPoint { Label = BucketLabel(g.Key, filter.TimeGrouping), Count = g.Count() })
                .ToList(),
            TopErrorCodes = records
                .SelectMany(r => ReadCodes(r.ErrorCodesJson))
                .GroupBy(c => c, StringComparer.OrdinalIgnoreCase)
                .Select(g => new EFileAnalyticsErrorStat { Code = g.Key, Count = g.Count() })
                .OrderByDescending(s => s.Count).ThenBy(s => s.Code)
                .Take(TopErrorCount)
                .ToList(),
        };
    }

    /// <summary>
    /// A blank or "All" filter value matches every record. Otherwise the whole value must match,
    /// ignoring case.
    /// </summary>
    private static bool Matches(string? filterValue, string value) =>
        string.IsNullOrWhiteSpace(filterValue)
        || string.Equals(filterValue, "All", StringComparison.OrdinalIgnoreCase)
        || string.Equals(filterValue, value, StringComparison.OrdinalIgnoreCase);

    private static bool Is(EFileSubmissionRecord record, EFileSubmissionStatus status) =>
        string.Equals(record.Status, status.ToString(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Buckets follow the UTC date, not local time. For the week, a Sunday gives (0 + 6) % 7 = 6
    /// and steps back to the Monday before it, while a Monday steps back 0.
    /// </summary>
    private static DateTime BucketStart(DateTime utc, EFileAnalyticsTimeGrouping grouping) => grouping switch
    {
        // Weeks start on Monday.
        EFileAnalyticsTimeGrouping.Week => utc.Date.AddDays(-(((int)utc.DayOfWeek + 6) % 7)),
        EFileAnalyticsTimeGrouping.Month => new DateTime(utc.Year, utc.Month, 1),
        _ => utc.Date,
    };

    private static string BucketLabel(DateTime start, EFileAnalyticsTimeGrouping grouping) => grouping switch
    {
        EFileAnalyticsTimeGrouping.Month => start.ToString("yyyy-MM", CultureInfo.InvariantCulture),
        EFileAnalyticsTimeGrouping.Week => "Wk " + start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        _ => start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Blank, malformed or "null" JSON yields no codes instead of failing the whole summary. Blank
    /// entries in the array are dropped.
    /// </summary>
    private static IEnumerable<string> ReadCodes(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return Array.Empty<string>();
        try
        {
            return (JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>()).Where(c => !string.IsNullOrWhiteSpace(c));
        }
        catch (JsonException)
        {
            return Array.Empty<string>();
        }
    }
}
