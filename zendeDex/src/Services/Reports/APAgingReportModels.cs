/*
 * Plain mutable data holders for AP aging reports, with no logic. They are a filter whose text
 * criteria default to "All", a per-vendor balance split into age buckets, a per-bucket total with
 * a bill count, and a payment record tied to a bill by Guid. Passed to the generic CSV or XML
 * export, their property names become the column headers.
 */
namespace zendeDex.Services.Reports;

public sealed class APAgingFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Vendor { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string Store { get; set; } = "All";
    public string Status { get; set; } = "All";
}

public sealed class APAgingVendorRow
{
    public string Vendor { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = "Mixed";
    public decimal Current0To30 { get; set; }
    public decimal Days31To60 { get; set; }
    public decimal Days61To90 { get; set; }
    public decimal Days90Plus { get; set; }
    /// <summary>
    /// Set independently of the four bucket amounts; nothing in this class keeps it equal to their
    /// sum.
    /// </summary>
    public decimal TotalBalance { get; set; }
    public DateTime? LastPaymentDate { get; set; }
}

public sealed class APAgingBucketSummary
{
    public string BucketLabel { get; set; } = string.Empty;
    public decimal TotalBalance { get; set; }
    public int BillCount { get; set; }
}

public sealed class APPaymentHistoryRow
{
    public Guid BillId { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public DateTime PaymentDate { get; set; }
    public decimal AmountPaid { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}
