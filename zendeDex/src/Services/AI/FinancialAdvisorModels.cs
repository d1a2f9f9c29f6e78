/*
 * Turns a set of precomputed financial metrics into alerts and recommendations by checking each
 * metric against a fixed threshold. Evaluate runs the checks in a set order, and that order is the
 * order of the returned lists. The High, Medium and Low helpers build alerts with a matching
 * severity and icon. Each list gets one fallback entry when no rule fires, so a result never holds
 * an empty list.
 */
namespace zendeDex.Services.AI;

/// <summary>
/// UnderperformingStoreCount, not the list, decides whether the store rule fires; the list only
/// supplies the names and starts empty.
/// </summary>
public sealed class FinancialAdvisorRuleInput
{
    public decimal IncomeChangePercent { get; set; }
    public int IncomeUpMonths { get; set; }
    public decimal ExpenseBudgetVariancePercent { get; set; }
    public decimal TopCategorySpikePercent { get; set; }
    public decimal BillsDueVsCashRatio { get; set; }
    public decimal ApOver90Ratio { get; set; }
    public decimal ArOver60Ratio { get; set; }
    public int NegativeCashflowMonths { get; set; }
    public decimal CashReserveMonths { get; set; }
    public decimal BudgetVariancePercent { get; set; }
    public IReadOnlyList<string> UnderperformingStores { get; init; } = Array.Empty<string>();
    public int UnderperformingStoreCount { get; set; }
    public int LedgerAnomalyCount { get; set; }
}

public sealed class FinancialAdvisorRuleEngine
{
    public FinancialAdvisorRuleResult Evaluate(FinancialAdvisorRuleInput input)
    {
        var alerts = new List<FinancialAdvisorAlert>();
        var recommendations = new List<FinancialAdvisorRecommendation>();

        // Contraction wins over momentum: -20 with 4 up months gives only the High alert, and the
        // momentum recommendation is considered only above -15.
        if (input.IncomeChangePercent <= -15m)
        {
            alerts.Add(High("Income contraction", $"Income is down {input.IncomeChangePercent:N2}% versus prior period.",
                "Review sales channels and customer retention actions this week."));
        }
        else if (input.IncomeUpMonths >= 3)
        {
            recommendations.Add(new FinancialAdvisorRecommendation
            {
                Title = "Revenue momentum opportunity",
                Description = "Income has trended upward for at least three months.",
                SuggestedAction = "Evaluate selective pricing improvements or expansion in top-performing services.",
                Category = "Income"
            });
        }

        // A breach above 10 hides the spike check, so variance 12 with a spike of 30 gives only
        // the breach alert; exactly 10 falls through to the spike test.
        if (input.ExpenseBudgetVariancePercent > 10m)
        {
            alerts.Add(High("Expense budget breach", $"Expenses are {input.ExpenseBudgetVariancePercent:N2}% above budget.",
                "Freeze discretionary spend and rebalance vendor commitments."));
        }
        else if (input.TopCategorySpikePercent > 20m)
        {
            alerts.Add(Medium("Category spend spike", $"A spend category has increased {input.TopCategorySpikePercent:N2}% over trend.",
                "Drill into category details and validate purchase timing."));
        }

        // The test is strict, so a ratio of exactly 1.0 raises nothing.
        if (input.BillsDueVsCashRatio > 1.0m)
        {
            alerts.Add(High("Cashflow pressure", "Bills due exceed available cash on hand.",
                "Prioritize payments by due date and negotiate terms for non-critical vendors."));
        }

        if (input.ApOver90Ratio > 0.25m)
        {
            alerts.Add(High("AP aging risk", "A significant share of AP is older than 90 days.",
                "Escalate vendor follow-ups and execute a staged paydown plan."));
        }

        // This rule adds both a Medium alert and a Receivables recommendation.
        if (input.ArOver60Ratio > 0.30m)
        {
            alerts.Add(Medium("AR collections slowing", "Receivables over 60 days have increased.",
                "Initiate targeted collections for overdue customer accounts."));
            recommendations.Add(new FinancialAdvisorRecommendation
            {
                Title = "Accelerate AR follow-up",
                Description = "Delayed collections are raising working capital pressure.",
                SuggestedAction = "Send reminders to overdue customers and offer structured payment plans.",
                Category = "Receivables"
            });
        }

        if (input.NegativeCashflowMonths >= 2)
        {
            alerts.Add(High("Sustained negative cashflow", "Cashflow has been negative for multiple months.",
                "Reduce near-term outflows and increase immediate collections."));
        }

        // Strictly below one, so 0.99 fires and 1.0 does not.
        if (input.CashReserveMonths < 1m)
        {
            alerts.Add(High("Low cash reserves", "Cash reserves cover less than one month of expenses.",
                "Build a reserve buffer and defer non-essential investments."));
        }

        // Math.Abs makes both directions count: -12 and 12 fire, 10 does not. This check is
        // separate from the expense check above, so both can fire together.
        if (Math.Abs(input.BudgetVariancePercent) > 10m)
        {
            alerts.Add(Medium("Budget variance", $"Overall budget variance is {input.BudgetVariancePercent:N2}%.",
                "Reforecast monthly budget targets and monitor weekly."));
        }

        // A positive count with an empty name list falls back to the generic wording; names with a
        // count of zero add nothing.
        if (input.UnderperformingStoreCount > 0)
        {
            var storeNames = input.UnderperformingStores.Count == 0
                ? "one or more stores"
                : string.Join(", ", input.UnderperformingStores);

            recommendations.Add(new FinancialAdvisorRecommendation
            {
                Title = "Store performance gap",
                Description = $"Underperforming stores detected: {storeNames}.",
                SuggestedAction = "Review labor mix, pricing, and promotional efficiency for low-scoring stores.",
                Category = "Store Performance"
            });
        }

        if (input.LedgerAnomalyCount > 0)
        {
            alerts.Add(Medium("Ledger anomalies detected", $"{input.LedgerAnomalyCount} unusual ledger movements were detected.",
                "Review account-level transactions and confirm posting accuracy."));
        }

        // The Low alert is added only when nothing else fired, so it never appears next to High or
        // Medium alerts.
        if (alerts.Count == 0)
        {
            alerts.Add(Low("No critical financial risks", "Current metrics remain within expected tolerance.",
                "Continue weekly monitoring and maintain disciplined forecasting."));
        }

        // The General recommendation likewise appears only when no rule added one.
        if (recommendations.Count == 0)
        {
            recommendations.Add(new FinancialAdvisorRecommendation
            {
                Title = "Maintain operating discipline",
                Description = "No urgent optimization recommendations were triggered by rule thresholds.",
                SuggestedAction = "Keep monitoring trend, aging, and variance indicators on a weekly cadence.",
                Category = "General"
            });
        }

        return new FinancialAdvisorRuleResult
        {
            Alerts = alerts,
            Recommendations = recommendations
        };
    }

    /// <summary>
    /// Each helper fixes the severity and icon pair so every alert of one severity carries the same
    /// icon.
    /// </summary>
    private static FinancialAdvisorAlert High(string title, string desc, string action)
        => new() { Severity = FinancialAdvisorSeverity.High, Icon = "⚠", Title = title, Description = desc, SuggestedAction = action };

    private static FinancialAdvisorAlert Medium(string title, string desc, string action)
        => new() { Severity = FinancialAdvisorSeverity.Medium, Icon = "!", Title = title, Description = desc, SuggestedAction = action };

    private static FinancialAdvisorAlert Low(string title, string desc, string action)
        => new() { Severity = FinancialAdvisorSeverity.Low, Icon = "i", Title = title, Description = desc, SuggestedAction = action };
}

public sealed class FinancialAdvisorRuleResult
{
    public IReadOnlyList<FinancialAdvisorAlert> Alerts { get; init; } = Array.Empty<FinancialAdvisorAlert>();
    public IReadOnlyList<FinancialAdvisorRecommendation> Recommendations { get; init; } = Array.Empty<FinancialAdvisorRecommendation>();
}
