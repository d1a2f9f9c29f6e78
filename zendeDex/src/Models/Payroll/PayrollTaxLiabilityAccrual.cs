using System.ComponentModel.DataAnnotations.Schema;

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

    [NotMapped]
    public decimal FederalWithholdingTotal { get => FederalWithholding; set => FederalWithholding = value; }
    [NotMapped]
    public decimal SocialSecurityTotal { get => Form941SocialSecurityTax; set => Form941SocialSecurityTax = value; }
    [NotMapped]
    public decimal MedicareTotal { get => Form941MedicareTax; set => Form941MedicareTax = value; }
    [NotMapped]
    public decimal StateWithholdingTotal { get => StateWithholding; set => StateWithholding = value; }
    [NotMapped]
    public string JurisdictionCode { get; set; } = string.Empty;
    [NotMapped]
    public string VersionKey { get; set; } = string.Empty;
    [NotMapped]
    public decimal AmountTotal { get; set; }
    [NotMapped]
    public decimal GrossWagesTotal { get; set; }
    [NotMapped]
    public int PayPeriodsPerYearForFtd { get; set; }
    [NotMapped]
    public Guid? PayrollTaxRulesetVersionId { get; set; }
    [NotMapped]
    public DateTime CreatedOnUtc { get; set; }
    [NotMapped]
    public DateTime UpdatedOnUtc { get; set; }
}
