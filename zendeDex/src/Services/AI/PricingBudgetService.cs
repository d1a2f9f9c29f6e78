/*
 * Turns income and expenses into a margin target boost of 6 points below 20% margin, 3 below 28%,
 * else 0. Income of zero or less counts as 0% margin, giving 6.
 */
namespace zendeDex.Services.AI;

internal sealed class PricingBudgetService
{
    public PricingBudgetSignal Build(decimal income, decimal expenses)
    {
        var margin = income <= 0 ? 0 : ((income - expenses) / income) * 100m;
        return new PricingBudgetSignal
        {
            MarginTargetBoost = margin < 20m ? 6m : margin < 28m ? 3m : 0m
        };
    }
}

internal sealed class PricingBudgetSignal
{
    public decimal MarginTargetBoost { get; set; }
}
