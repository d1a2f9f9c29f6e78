namespace zendeDex.Models.Liabilities;

/// <summary>
/// One payment applied to a liability; the strings default to empty rather than null, so bindings
/// need no null checks.
/// </summary>
public sealed class PaymentContribution
{
    public DateTime PaymentDate { get; set; }
    public decimal Amount { get; set; }
    public string PortalName { get; set; } = string.Empty;
    public string ConfirmationNumber { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string TaxPeriod { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;

    /// <summary>True when the payment was a partial payment against the liability period.</summary>
    public bool IsPartial { get; set; }

    /// <summary>
    /// Remaining balance after this payment, if known; null otherwise.
    /// </summary>
    public decimal? RemainingBalanceAfterPayment { get; set; }

    /// <summary>The GL batch this payment is anchored to, when known.</summary>
    public Guid? GlTransactionBatchId { get; set; }
}
