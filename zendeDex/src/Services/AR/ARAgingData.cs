/*
 * Holds an aging report as customer rows plus per-bucket summaries; both lists start empty rather
 * than null.
 */
namespace zendeDex.Services.AR;

/// <summary>Full aging report payload with summaries.</summary>
public sealed class ARAgingData
{
    public IReadOnlyList<ARAgingCustomerRow> CustomerRows { get; init; }
        = Array.Empty<ARAgingCustomerRow>();

    public IReadOnlyList<ARAgingBucketSummary> Buckets { get; init; }
        = Array.Empty<ARAgingBucketSummary>();
}
