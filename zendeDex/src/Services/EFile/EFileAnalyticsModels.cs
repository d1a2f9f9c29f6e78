using zendeDex.Models;

namespace zendeDex.Services.EFile;

/// <summary>
/// Filters of the e-file analytics dashboard. Null dates are open ends; a text filter that is
/// blank or "All" does not filter.
/// </summary>
public sealed class EFileAnalyticsFilter
{
    public DateTime? StartDateUtc { get; set; }
    public DateTime? EndDateUtc { get; set; }
    public string Company { get; set; } = "All";
    public string FormType { get; set; } = "All";
    public string Jurisdiction { get; set; } = "All";
    public string Status { get; set; } = "All";
    public EFileAnalyticsTimeGrouping TimeGrouping { get; set; } = EFileAnalyticsTimeGrouping.Day;
}

/// <summary>Totals, chart series and top errors over the submissions a filter keeps.</summary>
public sealed class EFileAnalyticsSummary
{
    public int TotalSubmissions { get; init; }
    public int AcceptedCount { get; init; }
    public int RejectedCount { get; init; }
    public int PendingCount { get; init; }
    public double SuccessRatePercent { get; init; }
    public IReadOnlyList<EFileSubmissionRecord> FilteredSubmissions { get; init; } = Array.Empty<EFileSubmissionRecord>();
    public IReadOnlyList<EFileAnalyticsCountStat> SubmissionsByFormType { get; init; } = Array.Empty<EFileAnalyticsCountStat>();
    public IReadOnlyList<EFileAnalyticsTimeSeriesPoint> SubmissionsOverTime { get; init; } = Array.Empty<EFileAnalyticsTimeSeriesPoint>();
    public IReadOnlyList<EFileAnalyticsErrorStat> TopErrorCodes { get; init; } = Array.Empty<EFileAnalyticsErrorStat>();
}

public sealed class EFileAnalyticsCountStat
{
    public string Key { get; init; } = string.Empty;
    public int Count { get; init; }
}

public sealed class EFileAnalyticsErrorStat
{
    public string Code { get; init; } = string.Empty;
    public int Count { get; init; }
}

public sealed class EFileAnalyticsTimeSeriesPoint
{
    public string Label { get; init; } = string.Empty;
    public int Count { get; init; }
}
