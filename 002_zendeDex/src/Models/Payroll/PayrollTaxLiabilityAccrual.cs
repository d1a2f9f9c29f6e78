namespace zendeDex.Models.Payroll;

public class PayrollTaxLiabilityAccrual
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public decimal FederalWithholding { get; set; }
    public DateTime FinalizedUtc { get; set; }
    public decimal Form941MedicareTax { get; set; }
    public decimal Form941SocialSecurityTax { get; set; }
    public Guid? GlTransactionId { get; set; }
    public int LiabilityMonth { get; set; }
    public DateTime PayDate { get; set; }
    public Guid PayrollBatchId { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public DateTime? PeriodStart { get; set; }
    public decimal StateWithholding { get; set; }
    public int TaxQuarter { get; set; }
    public int TaxYear { get; set; }
}
