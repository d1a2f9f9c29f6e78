namespace zendeDex.Models;

/// <summary>One paycheck's amounts as PayrollCalculator computes them.</summary>
public class PayrollResult
{
    public decimal GrossPay { get; set; }
    public decimal TaxableWages { get; set; }
    public decimal SocialSecurityTaxPeriodComputed { get; set; }
    public decimal MedicareTaxPeriodComputed { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWithholding { get; set; }
    public decimal LocalWithholding { get; set; }
    public decimal AdditionalDeductions { get; set; }
    public decimal NetPay { get; set; }
    public decimal DeferredFederalWithholdingAccrued { get; set; }
    public decimal DeferredStateWithholdingAccrued { get; set; }
    public decimal CatchUpFederalWithholdingApplied { get; set; }
    public decimal CatchUpStateWithholdingApplied { get; set; }
    public decimal CatchUpSocialSecurityApplied { get; set; }
    public decimal CatchUpMedicareApplied { get; set; }
    public string TaxFallbackNote { get; set; } = string.Empty;
}
