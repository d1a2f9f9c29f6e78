namespace zendeDex.Models.Payroll;

/// <summary>One change to an employee's deferred-tax balance: the totals after it, the deltas, who and when.</summary>
public class PayrollTaxDeferralAuditLine
{
    public Guid CompanyId { get; set; }
    public Guid EmployeeId { get; set; }
    public string Source { get; set; } = string.Empty;
    public decimal AccruedBefore { get; set; }
    public decimal ConsumedBefore { get; set; }
    public decimal AccruedDelta { get; set; }
    public decimal ConsumedDelta { get; set; }
    public string ChangedBy { get; set; } = string.Empty;
    public DateTime ChangedOnUtc { get; set; }
}
