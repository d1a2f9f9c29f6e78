using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Benefits;

public class BenefitPlan
{
    public Guid BenefitPlanId { get; set; }
    public bool Active { get; set; }
    public decimal? AnnualLimitAmount { get; set; }
    public AnnualLimitType AnnualLimitType { get; set; }
    public string Code { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public BenefitContributionType EmployeeContributionType { get; set; }
    public decimal EmployeeContributionValue { get; set; }
    public BenefitContributionType EmployerContributionType { get; set; }
    public decimal EmployerContributionValue { get; set; }
    public bool IsPostTax { get; set; }
    /// <summary>
    /// BenefitCalculationResult splits its totals on IsPreTax alone. IsPostTax does not change
    /// those sums.
    /// </summary>
    public bool IsPreTax { get; set; }
    public string Name { get; set; } = string.Empty;
    public BenefitPlanType Type { get; set; }

    /// <summary>
    /// Alias of BenefitPlanId; NotMapped keeps it out of the stored columns.
    /// </summary>
    [NotMapped]
    public Guid Id { get => BenefitPlanId; set => BenefitPlanId = value; }
}
