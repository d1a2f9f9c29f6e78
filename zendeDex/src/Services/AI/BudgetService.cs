/*
 * Derives a budget baseline from actual totals alone: budgeted income is 94% and budgeted expenses
 * 90% of the actuals, rounded to cents. The snapshot then records in percent how far each actual
 * sits above its baseline.
 */
namespace zendeDex.Services.AI;

internal sealed class BudgetService
{
    public BudgetSnapshot Build(decimal actualIncome, decimal actualExpenses)
    {
        var budgetedIncome = Math.Round(actualIncome * 0.94m, 2, MidpointRounding.AwayFromZero);
        var budgetedExpenses = Math.Round(actualExpenses * 0.90m, 2, MidpointRounding.AwayFromZero);
        // A zero baseline, which comes only from a zero actual, yields 0 instead of dividing by
        // zero.
        var incomeVariancePercent = budgetedIncome == 0 ? 0 : ((actualIncome - budgetedIncome) / budgetedIncome) * 100m;
        var expenseVariancePercent = budgetedExpenses == 0 ? 0 : ((actualExpenses - budgetedExpenses) / budgetedExpenses) * 100m;
        // Example: actuals of 1000 and 500 give baselines of 940 and 450 and variances of about
        // 6.38% and 11.11%, so the blended figure is about -2.36%. Because the baselines scale
        // with the actuals, nonzero inputs land near these values apart from cent rounding.
        var budgetVariance = (incomeVariancePercent - expenseVariancePercent) / 2m;
        return new BudgetSnapshot
        {
            BudgetedIncome = budgetedIncome,
            BudgetedExpenses = budgetedExpenses,
            IncomeVariancePercent = incomeVariancePercent,
            ExpenseVariancePercent = expenseVariancePercent,
            BudgetVariancePercent = budgetVariance,
        };
    }
}

internal sealed class BudgetSnapshot
{
    public decimal BudgetedIncome { get; set; }
    public decimal BudgetedExpenses { get; set; }
    public decimal IncomeVariancePercent { get; set; }
    public decimal ExpenseVariancePercent { get; set; }
    public decimal BudgetVariancePercent { get; set; }
}
