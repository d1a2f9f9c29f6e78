using System.ComponentModel.DataAnnotations.Schema;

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

    [NotMapped]
    public decimal FederalTaxableWages { get => TaxableWages; set => TaxableWages = value; }
    [NotMapped]
    public DateTime ComputedOnUtc { get => CapturedAtUtc; set => CapturedAtUtc = value; }
    [NotMapped]
    public string JurisdictionCode { get; set; } = string.Empty;
    [NotMapped]
    public string VersionKey { get; set; } = string.Empty;
    [NotMapped]
    public DateTime PayDate { get; set; }
    [NotMapped]
    public decimal StateTaxableWages { get; set; }
    [NotMapped]
    public decimal BaselinePrimaryTaxWithheld { get; set; }
    [NotMapped]
    public decimal OptimizationSavings { get; set; }
    [NotMapped]
    public decimal RetainedTaxDelta { get; set; }
    [NotMapped]
    public decimal EffectiveDelta { get; set; }
    [NotMapped]
    public decimal DebtChange { get; set; }
    [NotMapped]
    public bool Finalized { get; set; }
    [NotMapped]
    public string CountryCode { get; set; } = string.Empty;
    [NotMapped]
    public string? TaxRateGroupType { get; set; }
    [NotMapped]
    public decimal StandardizedMonthlyIncomeAmount { get; set; }
    [NotMapped]
    public decimal PersonalDeductionAmount { get; set; }
    [NotMapped]
    public decimal DependentsDeductionAmount { get; set; }
    [NotMapped]
    public decimal InsuranceDeductionAmount { get; set; }
    [NotMapped]
    public decimal UnionDeductionAmount { get; set; }
    [NotMapped]
    public decimal OtherDeductionAmount { get; set; }
    [NotMapped]
    public int DependentCount { get; set; }
    [NotMapped]
    public bool InsuranceExcluded { get; set; }
    [NotMapped]
    public string? DeductionOverrideMode { get; set; }
}
