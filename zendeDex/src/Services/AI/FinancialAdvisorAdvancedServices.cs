/*
 * Three independent services turn income, expense and bill data into advisor metrics.
 * GeneralLedgerService compares the newest point of each series against that series' average and
 * returns labels for unusual moves. It also keeps the expense spike percentage as state that each
 * call resets. BalanceSheetService derives totals, equity and a current ratio from four amounts.
 * StorePerformanceService joins per-store income and expense rows, then scores profit, labor share
 * and risk, and ranks stores by profit.
 */
namespace zendeDex.Services.AI;

internal sealed class GeneralLedgerService
{
    public decimal TopCategorySpikePercent { get; private set; }

    public IReadOnlyList<string> DetectAnomalies(
        IReadOnlyList<Income.IncomeTrendPoint> income,
        IReadOnlyList<Expenses.ExpenseTrendPoint> expenses,
        IReadOnlyList<(DateTime Date, decimal Amount)> bills)
    {
        var anomalies = new List<string>();
        // Reset first so that a short expense series or a zero average leaves 0 instead of the
        // previous call's value.
        TopCategorySpikePercent = 0m;

        // The average includes the latest point. Example: amounts 100, 100 and 160 give an average
        // of 120, so the spike is (160-120)/120*100 = 33.33, which is above 25.
        if (expenses.Count >= 3)
        {
            var avg = expenses.Average(x => x.Amount);
            // The latest point is chosen by date, not by list position.
            var latest = expenses.OrderBy(x => x.Date).Last().Amount;
            if (avg > 0)
            {
                var spike = ((latest - avg) / avg) * 100m;
                TopCategorySpikePercent = Math.Round(spike, 2, MidpointRounding.AwayFromZero);
                if (spike > 25m)
                {
                    anomalies.Add("Expense spike");
                }
            }
        }

        if (income.Count >= 3)
        {
            var avg = income.Average(x => x.Amount);
            var latest = income.OrderBy(x => x.Date).Last().Amount;
            // Example: amounts 100, 100 and 40 give an average of 80, a threshold of 56, and a
            // drop.
            if (latest < avg * 0.70m)
            {
                anomalies.Add("Income drop");
            }
        }

        if (bills.Count >= 3)
        {
            var avg = bills.Average(x => x.Amount);
            var latest = bills.OrderBy(x => x.Date).Last().Amount;
            // The bill is flagged only when the newest amount is more than 140% of the average.
            if (latest > avg * 1.40m)
            {
                anomalies.Add("Bill pressure spike");
            }
        }

        return anomalies;
    }
}

internal sealed class BalanceSheetService
{
    public BalanceSheetHealth Build(decimal cash, decimal receivables, decimal payables, decimal netIncome)
    {
        var totalAssets = cash + receivables;
        var totalLiabilities = payables;
        // netIncome is added on top of assets minus liabilities.
        var equity = totalAssets - totalLiabilities + netIncome;
        // Zero or negative liabilities yield 0 instead of dividing by zero.
        var currentRatio = totalLiabilities <= 0 ? 0m : totalAssets / totalLiabilities;

        return new BalanceSheetHealth
        {
            TotalAssets = totalAssets,
            TotalLiabilities = totalLiabilities,
            Equity = equity,
            CurrentRatio = currentRatio
        };
    }
}

internal sealed class BalanceSheetHealth
{
    public decimal TotalAssets { get; set; }
    public decimal TotalLiabilities { get; set; }
    public decimal Equity { get; set; }
    public decimal CurrentRatio { get; set; }
}

internal sealed class StorePerformanceService
{
    public IReadOnlyList<FinancialAdvisorStoreInsight> Build(
        zendeDex.Services.Income.IncomeDashboardData income,
        zendeDex.Services.Expenses.ExpenseDashboardData expense)
    {
        // ToDictionary throws if two income rows share a store name that differs only by case.
        var incomeByStore = income.StoreRows.ToDictionary(x => x.Store, x => x.Amount, StringComparer.OrdinalIgnoreCase);
        // Rows with a blank location are grouped under "Main".
        var expensesByStore = expense.LedgerRows
            .GroupBy(x => string.IsNullOrWhiteSpace(x.StoreLocation) ? "Main" : x.StoreLocation, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

        // Stores found on either side are included, so a store with expenses only gets revenue 0.
        var stores = incomeByStore.Keys.Concat(expensesByStore.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var result = new List<FinancialAdvisorStoreInsight>();

        foreach (var store in stores)
        {
            var revenue = incomeByStore.GetValueOrDefault(store);
            var cost = expensesByStore.GetValueOrDefault(store)?.Sum(x => x.Amount) ?? 0m;
            var profitability = revenue - cost;
            var laborCost = expensesByStore.GetValueOrDefault(store)?
                .Where(x => x.Category.Contains("labor", StringComparison.OrdinalIgnoreCase) || x.Category.Contains("payroll", StringComparison.OrdinalIgnoreCase))
                .Sum(x => x.Amount) ?? 0m;
            // Gives the percent of revenue not spent on labor or payroll categories. Example:
            // revenue 1000 and labor 700 give 30, which adds 20 risk.
            var laborCostEfficiency = revenue <= 0 ? 0m : (1m - laborCost / revenue) * 100m;
            // Revenue is divided by a fixed 6, whatever the inputs are.
            var revenuePerEmployee = revenue / 6m;

            const decimal riskBase = 50m;
            var risk = riskBase;
            // Example: a loss together with low efficiency gives 50+25+20 = 95, which maps to
            // "Higher operational risk."
            if (profitability < 0) risk += 25m;
            if (laborCostEfficiency < 35m) risk += 20m;
            risk = Math.Clamp(risk, 0m, 100m);

            result.Add(new FinancialAdvisorStoreInsight
            {
                StoreName = store,
                Profitability = Math.Round(profitability, 2, MidpointRounding.AwayFromZero),
                LaborCostEfficiency = Math.Round(laborCostEfficiency, 2, MidpointRounding.AwayFromZero),
                RevenuePerEmployee = Math.Round(revenuePerEmployee, 2, MidpointRounding.AwayFromZero),
                RiskScore = Math.Round(risk, 2, MidpointRounding.AwayFromZero),
                Insight = risk >= 70m
                    ? "Higher operational risk."
                    : risk >= 50m
                        ? "Watch margins closely."
                        : "Operating efficiently."
            });
        }

        // Rank 1 goes to the highest rounded profit. OrderByDescending is stable, so ties keep
        // their first-seen order.
        var ranked = result.OrderByDescending(x => x.Profitability).ToList();
        for (var i = 0; i < ranked.Count; i++)
        {
            ranked[i].Rank = i + 1;
        }

        return ranked;
    }
}
