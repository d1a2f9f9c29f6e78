/*
 * Benefit plan kinds, enrollment states, contribution types and annual limit types.
 * AnnualLimitType and BenefitContributionType each have a None member valued 2.
 */
namespace zendeDex.Models.Benefits;

public enum AnnualLimitType
{
    Irs = 0,
    Custom = 1,
    None = 2,
}

public enum BenefitContributionType
{
    PercentOfGross = 0,
    FixedAmount = 1,
    None = 2,
}

public enum BenefitPlanType
{
    Retirement401k = 0,
    Roth401k = 1,
    Health = 2,
    Dental = 3,
    Vision = 4,
    Hsa = 5,
    Fsa = 6,
    Other = 7,
}

public enum EnrollmentStatus
{
    Active = 0,
    Paused = 1,
    Terminated = 2,
}
