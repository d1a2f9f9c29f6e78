namespace zendeDex.Models.Benefits;

public class EmployeeBenefitEnrollment
{
    public Guid EnrollmentId { get; set; }
    public Guid BenefitPlanId { get; set; }
    public DateTime EffectiveDate { get; set; }
    public BenefitContributionType? EmployeeContributionOverrideType { get; set; }
    /// <summary>
    /// Nullable so an unset override stays distinct from an override of zero.
    /// </summary>
    public decimal? EmployeeContributionOverrideValue { get; set; }
    public Guid EmployeeId { get; set; }
    public decimal? EmployerContributionOverrideValue { get; set; }
    /// <summary>
    /// Nullable, while EffectiveDate is always present.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public EnrollmentStatus Status { get; set; }
}
