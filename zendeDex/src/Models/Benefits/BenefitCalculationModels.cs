namespace zendeDex.Models.Benefits;

/// <summary>One enrolled plan's deduction and employer contribution on a paycheck.</summary>
public class BenefitDeductionLine
{
    public Guid BenefitPlanId { get; set; }
    public Guid EnrollmentId { get; set; }
    public string PlanName { get; set; } = string.Empty;
    public BenefitPlanType Type { get; set; }
    public decimal EmployeeAmount { get; set; }
    public decimal EmployerAmount { get; set; }
    public bool IsPreTax { get; set; }
    public bool IsPostTax { get; set; }
    public decimal YtdEmployeeAmount { get; set; }
    public decimal RemainingLimit { get; set; }
}

public class BenefitCalculationResult
{
    /// <summary>
    /// Defaults to an empty array, so every total on an empty result is 0.
    /// </summary>
    public IReadOnlyList<BenefitDeductionLine> Lines { get; set; } = Array.Empty<BenefitDeductionLine>();
    /// <summary>
    /// The totals are recomputed from Lines on every read; nothing is cached.
    /// </summary>
    public decimal TotalEmployeeDeductions => Lines.Sum(x => x.EmployeeAmount);
    public decimal TotalEmployerContributions => Lines.Sum(x => x.EmployerAmount);
    public decimal TotalPreTaxEmployee => Lines.Where(x => x.IsPreTax).Sum(x => x.EmployeeAmount);
    /// <summary>
    /// Counts every line that is not pre-tax and ignores IsPostTax, so pre-tax plus post-tax always
    /// equals TotalEmployeeDeductions.
    /// </summary>
    public decimal TotalPostTaxEmployee => Lines.Where(x => !x.IsPreTax).Sum(x => x.EmployeeAmount);
}

/// <summary>Amounts excluded from the federal income tax and FICA bases, and imputed income added to both.</summary>
public record BenefitTaxTreatmentCharacterization(
    decimal FederalIncomeExcludableAmount,
    decimal FicaExcludableAmount,
    decimal ImputedIncomeSubjectToTax);

public record PaycheckBenefitBreakdown(
    decimal Traditional401kEmployee,
    decimal Roth401kEmployee,
    decimal Section125Employee,
    decimal HsaEmployee,
    decimal ImputedIncomeSubjectToTax);
