namespace zendeDex.Models.Liabilities;

/// <summary>Inclusive date window for liability queries.</summary>
public sealed record DateRange(DateTime Start, DateTime End);

/// <summary>A payment entered by hand against one liability.</summary>
public sealed class PayrollLiabilityManualPaymentRecord
{
    public string LiabilityId { get; set; } = string.Empty;
    public string TaxPeriod { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public decimal OutstandingBeforePayment { get; set; }
}

/// <summary>An adjustment to one liability, such as an IRS notice or penalty.</summary>
public sealed class PayrollLiabilityAdjustmentRecord
{
    public string LiabilityId { get; set; } = string.Empty;
    public decimal AdjustmentAmount { get; set; }
    public string Reason { get; set; } = string.Empty;
}
