using System.ComponentModel.DataAnnotations.Schema;
using zendeDex.Models.Payroll;

namespace zendeDex.Models;

public class Paycheck
{
    public Guid Id { get; set; }
    public decimal AdditionalDeductions { get; set; }
    public decimal BenefitEmployeeHsa { get; set; }
    public decimal BenefitEmployeeRoth401k { get; set; }
    public decimal BenefitEmployeeSection125 { get; set; }
    public decimal BenefitEmployeeTraditional401k { get; set; }
    public decimal BenefitImputedIncome { get; set; }
    public decimal BenefitPostTaxDeductions { get; set; }
    public decimal BenefitPreTaxDeductions { get; set; }
    public decimal CatchUpFederalWithholdingApplied { get; set; }
    public decimal CatchUpMedicareApplied { get; set; }
    public decimal CatchUpSocialSecurityApplied { get; set; }
    public decimal CatchUpStateWithholdingApplied { get; set; }
    /// <summary>
    /// PaycheckNumber and CheckNumberSnapshot both read this; null stays null in each.
    /// </summary>
    public int? CheckNumber { get; set; }
    public DateTime CreatedAt { get; set; }
    public decimal DeferredFederalWithholdingAccrued { get; set; }
    public decimal DeferredStateWithholdingAccrued { get; set; }
    public Guid EmployeeId { get; set; }
    public decimal EmployerBenefitContributions { get; set; }
    public decimal EmployerWorkersCompPremium { get; set; }
    public decimal FederalCarryforwardAccrued { get; set; }
    public decimal FederalCarryforwardRecoveryApplied { get; set; }
    /// <summary>
    /// The Computed fields sit beside the withheld amounts, so computed and withheld tax can
    /// differ; TaxesTotal adds only the withheld ones.
    /// </summary>
    public decimal FederalIncomeTaxComputed { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal GarnishmentWithholding { get; set; }
    public decimal GrossPay { get; set; }
    public decimal HoursWorked { get; set; }
    public bool IsCorrection { get; set; }
    public bool IsDirectDeposit { get; set; }
    public bool IsVoid { get; set; }
    public decimal LocalWithholding { get; set; }
    public decimal MedicareShortfallAccrued { get; set; }
    public decimal MedicareSurplusRecoveryApplied { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal MedicareTaxComputed { get; set; }
    public decimal NetPay { get; set; }
    public string? Notes { get; set; }
    public decimal OtherDeductions { get; set; }
    public decimal OvertimeHours { get; set; }
    public DateTime PayDate { get; set; }
    public Guid? PayrollBatchId { get; set; }
    public Guid? PayrollCorrectionId { get; set; }
    public DateTime PeriodEnd { get; set; }
    public DateTime PeriodStart { get; set; }
    public decimal PieceWork { get; set; }
    public decimal SocialSecurityShortfallAccrued { get; set; }
    public decimal SocialSecuritySurplusRecoveryApplied { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal SocialSecurityTaxComputed { get; set; }
    public decimal StateWithholding { get; set; }
    public decimal SupplementalWagesAmount { get; set; }
    public decimal TipCash { get; set; }
    public decimal TipCheck { get; set; }
    public decimal TipPay { get; set; }
    public Guid? WorkersCompClassCodeId { get; set; }

    /// <summary>
    /// Unmapped, so the company is not stored on the paycheck row.
    /// </summary>
    [NotMapped]
    public Guid CompanyId { get; set; }
    /// <summary>
    /// GrossAmount, NetAmount and PaymentDate are unmapped aliases; setting one sets the stored
    /// GrossPay, NetPay or PayDate.
    /// </summary>
    [NotMapped]
    public decimal GrossAmount { get => GrossPay; set => GrossPay = value; }
    [NotMapped]
    public decimal NetAmount { get => NetPay; set => NetPay = value; }
    [NotMapped]
    public DateTime PaymentDate { get => PayDate; set => PayDate = value; }
    /// <summary>
    /// Calendar year of PayDate alone: a check paid in early January counts in the new year even
    /// when its period ended in December.
    /// </summary>
    [NotMapped]
    public int TaxYear => PayDate.Year;
    [NotMapped]
    public int? PaycheckNumber => CheckNumber;
    /// <summary>
    /// Check number 1042 gives "1042"; a null number gives null.
    /// </summary>
    [NotMapped]
    public string? CheckNumberSnapshot => CheckNumber?.ToString();
    [NotMapped]
    public string? EmployeeNumberSnapshot { get; set; }
    /// <summary>
    /// Follows IsDirectDeposit: false gives Check, true gives DirectDeposit.
    /// </summary>
    [NotMapped]
    public PayDisbursementType DisbursementType => IsDirectDeposit ? PayDisbursementType.DirectDeposit : PayDisbursementType.Check;
    /// <summary>
    /// Starts as Unknown, the first member.
    /// </summary>
    [NotMapped]
    public CheckPrintMode PrintMode { get; set; }
    [NotMapped]
    public bool IsSupersededByNewBatch { get; set; }
    [NotMapped]
    public Guid? SupersededByBatchId { get; set; }
    [NotMapped]
    public bool UseBlankW4 { get; set; }
    /// <summary>
    /// Starts true; every other unmapped flag here starts false.
    /// </summary>
    [NotMapped]
    public bool CalculatedAutomatically { get; set; } = true;
    [NotMapped]
    public string PayFrequency { get; set; } = string.Empty;
    [NotMapped]
    public decimal FederalTaxableWages { get; set; }
    [NotMapped]
    public decimal StateTaxable { get; set; }
    [NotMapped]
    public decimal MaritalStatusAdjustment { get; set; }
    [NotMapped]
    public decimal VoluntaryDeductionTotal { get; set; }
    [NotMapped]
    public decimal LegallyRequiredTotal { get; set; }
    [NotMapped]
    public string? AttestedWv145WDotsTransmittedBy { get; set; }
    /// <summary>
    /// From here down, the payment, void and print fields are unmapped; values set on them are not
    /// saved with the paycheck row.
    /// </summary>
    [NotMapped]
    public PaycheckPaymentStatus PaymentStatus { get; set; }
    [NotMapped]
    public decimal AmountPaid { get; set; }
    [NotMapped]
    public DateTime? VoidedOnUtc { get; set; }
    [NotMapped]
    public string? VoidedBy { get; set; }
    [NotMapped]
    public int PrintCount { get; set; }
    [NotMapped]
    public DateTime? LastPrintedOnUtc { get; set; }
    [NotMapped]
    public int PayStubPrintCount { get; set; }
    [NotMapped]
    public DateTime? LastPayStubPrintedOnUtc { get; set; }

    /// <summary>Employee taxes withheld on the check: federal, state and local withholding, Social Security and Medicare.</summary>
    [NotMapped]
    public decimal TaxesTotal => FederalWithholding + StateWithholding + LocalWithholding + SocialSecurityTax + MedicareTax;

    /// <summary>Name for history rows; the paycheck keeps no name, so this is the employee id.</summary>
    public string GetSafeEmployeeName() => EmployeeId.ToString("D");
}
