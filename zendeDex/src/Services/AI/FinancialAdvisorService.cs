/*
 * Data shapes shared by the financial advisor code: a filter of date range and named criteria, the
 * option lists for those criteria, and the summary, alert, recommendation, prediction and store
 * insight records. FinancialAdvisorData gathers one summary and each list into a single result.
 * List properties start as empty arrays and strings start with fixed defaults, so new instances
 * hold no nulls.
 */
namespace zendeDex.Services.AI;

/// <summary>
/// Each text criterion starts as the literal "All"; the dates start at DateTime's default until
/// set.
/// </summary>
public sealed class FinancialAdvisorFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    public string Customer { get; set; } = "All";
    public string Status { get; set; } = "All";
}

public sealed class FinancialAdvisorFilterOptions
{
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Customers { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Statuses { get; init; } = Array.Empty<string>();
}

public sealed class FinancialAdvisorSummary
{
    public decimal IncomeChangePercent { get; set; }
    public decimal ExpenseBudgetVariancePercent { get; set; }
    public decimal CashflowPressureRatio { get; set; }
    public decimal StorePerformanceGapPercent { get; set; }
    public string Narrative { get; set; } = string.Empty;
}

public sealed class FinancialAdvisorAlert
{
    public FinancialAdvisorSeverity Severity { get; set; }
    /// <summary>
    /// The default "i" is the same icon the rule engine's Low helper sets.
    /// </summary>
    public string Icon { get; set; } = "i";
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string SuggestedAction { get; set; } = string.Empty;
}

public sealed class FinancialAdvisorRecommendation
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string SuggestedAction { get; set; } = string.Empty;
    /// <summary>
    /// Starts as "General", the category the rule engine uses for its fallback recommendation.
    /// </summary>
    public string Category { get; set; } = "General";
}

public sealed class FinancialAdvisorPrediction
{
    public string Metric { get; set; } = string.Empty;
    public decimal CurrentValue { get; set; }
    public decimal PredictedValue { get; set; }
    public decimal ChangePercent { get; set; }
    public decimal ConfidencePercent { get; set; }
}

public sealed class FinancialAdvisorStoreInsight
{
    public int Rank { get; set; }
    public string StoreName { get; set; } = string.Empty;
    public decimal Profitability { get; set; }
    public decimal LaborCostEfficiency { get; set; }
    public decimal RevenuePerEmployee { get; set; }
    public decimal RiskScore { get; set; }
    public string Insight { get; set; } = string.Empty;
}

/// <summary>
/// Init-only properties fix the contents at creation; each list defaults to an empty array and
/// Summary to a fresh instance.
/// </summary>
public sealed class FinancialAdvisorData
{
    public FinancialAdvisorSummary Summary { get; init; } = new();
    public IReadOnlyList<FinancialAdvisorAlert> Alerts { get; init; } = Array.Empty<FinancialAdvisorAlert>();
    public IReadOnlyList<FinancialAdvisorRecommendation> Recommendations { get; init; } = Array.Empty<FinancialAdvisorRecommendation>();
    public IReadOnlyList<FinancialAdvisorPrediction> Predictions { get; init; } = Array.Empty<FinancialAdvisorPrediction>();
    public IReadOnlyList<FinancialAdvisorStoreInsight> StoreInsights { get; init; } = Array.Empty<FinancialAdvisorStoreInsight>();
    /// <summary>
    /// One pair per month of the month's date and its net income.
    /// </summary>
    public IReadOnlyList<(DateTime Month, decimal NetIncome)> NetIncomeTrend { get; init; } = Array.Empty<(DateTime, decimal)>();
}
