/*
 * Data shapes for an aging report: per-bill detail rows, headline summary figures, filter choice
 * lists, and a container that groups the summary with vendor rows and bucket summaries; none of
 * them computes anything.
 */
using zendeDex.Models.Bills;

namespace zendeDex.Services.Reports;

public sealed class APAgingDetailRow
{
    public Guid BillId { get; set; }
    public DateTime BillDate { get; set; }
    public DateTime DueDate { get; set; }
    public int DaysOutstanding { get; set; }
    public decimal Amount { get; set; }
    public decimal AmountPaid { get; set; }
    /// <summary>
    /// Stored apart from Amount and AmountPaid; nothing in this class keeps the three consistent.
    /// </summary>
    public decimal BalanceRemaining { get; set; }
    /// <summary>
    /// Starts as "Current" until a caller assigns another bucket.
    /// </summary>
    public string AgingBucket { get; set; } = "Current";
    public BillStatus Status { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a bill with no payment recorded can leave it unset.
    /// </summary>
    public DateTime? LastPaymentDate { get; set; }
}

public sealed class APAgingSummary
{
    public decimal TotalOutstandingAp { get; set; }
    public decimal TotalOverdue { get; set; }
    public decimal BillsOver90Days { get; set; }
    public decimal AverageDaysOutstanding { get; set; }
    /// <summary>
    /// A display string, not a number; "-" stands until a value is assigned.
    /// </summary>
    public string LargestVendorBalance { get; set; } = "-";
}

public sealed class APAgingFilterOptions
{
    /// <summary>
    /// Each list defaults to an empty array rather than null.
    /// </summary>
    public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Statuses { get; init; } = Array.Empty<string>();
}

public sealed class APAgingReportData
{
    /// <summary>
    /// Defaults to a fresh summary whose numeric fields are zero.
    /// </summary>
    public APAgingSummary Summary { get; init; } = new();
    public IReadOnlyList<APAgingVendorRow> VendorRows { get; init; } = Array.Empty<APAgingVendorRow>();
    public IReadOnlyList<APAgingBucketSummary> BucketSummaries { get; init; } = Array.Empty<APAgingBucketSummary>();
}
