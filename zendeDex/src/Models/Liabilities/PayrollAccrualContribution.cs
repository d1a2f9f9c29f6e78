namespace zendeDex.Models.Liabilities;

/// <summary>
/// Row-level detail for a finalized payroll that contributed to a payroll-derived liability.
/// </summary>
public sealed class PayrollAccrualContribution
{
    /// <summary>
    /// PayrollBatchId ties the row to its finalized payroll; GlTransactionId is null when no GL
    /// transaction is linked.
    /// </summary>
    public DateTime PayDate { get; set; }
    public Guid PayrollBatchId { get; set; }
    public DateTime FinalizedUtc { get; set; }
    /// <summary>
    /// Period bounds are optional and may both be null.
    /// </summary>
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }

    public decimal FederalWithholding { get; set; }
    public decimal StateWithholding { get; set; }
    public decimal Form941SocialSecurityTax { get; set; }
    public decimal Form941MedicareTax { get; set; }
    public decimal Form941EmploymentTaxTotal { get; set; }

    public Guid? GlTransactionId { get; set; }
}
