namespace zendeDex.Models.Payroll;

public class PayrollTaxComputationSnapshot
{
    public Guid Id { get; set; }
    public DateTime CapturedAtUtc { get; set; }
    public Guid CompanyId { get; set; }
    public Guid EmployeeId { get; set; }
    public string FederalRulesetVersion { get; set; } = string.Empty;
    public decimal FederalWithholding { get; set; }
    public string FilingStatus { get; set; } = string.Empty;
    public decimal GrossPay { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal NetPay { get; set; }
    public Guid PaycheckId { get; set; }
    public Guid PayrollBatchId { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public string StateRulesetVersion { get; set; } = string.Empty;
    public decimal StateWithholding { get; set; }
    public int TaxYear { get; set; }
    public decimal TaxableWages { get; set; }
    public string TraceJson { get; set; } = string.Empty;
    public string ValidationStatus { get; set; } = string.Empty;
}
