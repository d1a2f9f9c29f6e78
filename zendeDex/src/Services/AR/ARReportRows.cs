namespace zendeDex.Services.AR;

/// <summary>Per-customer balances split into the aging buckets.</summary>
public sealed class ARAgingCustomerRow
{
    public string Customer { get; set; } = string.Empty;
    public decimal Current0To30 { get; set; }
    public decimal Days31To60 { get; set; }
    public decimal Days61To90 { get; set; }
    public decimal Days90Plus { get; set; }
    /// <summary>
    /// Set on its own rather than summed from the four bucket columns, so whoever fills the row
    /// keeps them in agreement.
    /// </summary>
    public decimal TotalBalance { get; set; }
    public DateTime? LastPaymentDate { get; set; }
}

/// <summary>One customer payment applied to an invoice.</summary>
public sealed class ARPaymentHistoryRow
{
    public Guid InvoiceId { get; set; }
    public string Customer { get; set; } = string.Empty;
    public DateTime PaymentDate { get; set; }
    public decimal AmountPaid { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}
