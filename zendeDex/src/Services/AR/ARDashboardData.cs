using zendeDex.Models.AR;

namespace zendeDex.Services.AR;

/// <summary>Aging bucket totals for KPI and charts.</summary>
public sealed class ARAgingBucketSummary
{
    public string BucketLabel { get; set; } = string.Empty;

    public decimal TotalBalance { get; set; }

    public int InvoiceCount { get; set; }
}

/// <summary>Detail row for invoice-level AR report.</summary>
public sealed class ARInvoiceDetailRow
{
    public Guid InvoiceId { get; set; }

    public string Customer { get; set; } = string.Empty;

    public DateTime InvoiceDate { get; set; }

    public DateTime DueDate { get; set; }

    public int DaysOutstanding { get; set; }

    public decimal Subtotal { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal AmountPaid { get; set; }

    /// <summary>
    /// Kept as its own value next to TotalAmount and AmountPaid rather than computed from them, so
    /// whoever fills the row must keep the three consistent.
    /// </summary>
    public decimal BalanceRemaining { get; set; }

    public ARInvoiceStatus Status { get; set; }

    public DateTime? LastPaymentDate { get; set; }

    /// <summary>
    /// New rows start in the first aging bucket until a bucket label is assigned.
    /// </summary>
    public string AgingBucket { get; set; } = "Current (0-30)";

    public string Category { get; set; } = string.Empty;

    public string StoreLocation { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;
}

/// <summary>Dashboard KPIs and chart data.</summary>
public sealed class ARDashboardData
{
    public decimal TotalOutstanding { get; init; }

    public decimal TotalOverdue { get; init; }

    public decimal AverageDaysToCollect { get; init; }

    public decimal PaymentsReceived { get; init; }

    /// <summary>
    /// "-" is shown when no customer balance has been set.
    /// </summary>
    public string LargestCustomerBalance { get; init; } = "-";

    /// <summary>
    /// The collections default to empty arrays, so a dashboard with no data still renders.
    /// </summary>
    public IReadOnlyList<ARAgingBucketSummary> AgingBuckets { get; init; }
        = Array.Empty<ARAgingBucketSummary>();

    /// <summary>
    /// The tuple element names exist only at compile time, so UI bindings that look members up by
    /// name will not see Month or Amount.
    /// </summary>
    public IReadOnlyList<(DateTime Month, decimal Amount)> PaymentsTrend { get; init; }
        = Array.Empty<(DateTime, decimal)>();

    public IReadOnlyList<(string Customer, decimal Amount)> ByCustomer { get; init; }
        = Array.Empty<(string, decimal)>();

    public IReadOnlyList<(string Category, decimal Amount)> ByCategory { get; init; }
        = Array.Empty<(string, decimal)>();

    public IReadOnlyList<ARInvoiceDetailRow> DetailRows { get; init; }
        = Array.Empty<ARInvoiceDetailRow>();
}
