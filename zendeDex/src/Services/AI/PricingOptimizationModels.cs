/*
 * Holds the data shapes of the pricing optimization feature: a filter and its option lists, a
 * summary, per-item recommendations, what-if results, forecast points, and category and store
 * insights, all grouped in PricingOptimizationData. A PriceApplicationRequest carries one
 * recommendation together with the stores to apply it to. The types hold data only; defaults keep
 * strings and lists non-null.
 */
namespace zendeDex.Services.AI;

public sealed class PricingFilter
{
    /// <summary>
    /// The default range runs from three months before today to today, and it is fixed when the
    /// object is created.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Today.AddMonths(-3);
    public DateTime EndDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Store and Category default to the literal "All".
    /// </summary>
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string CostLayerMode { get; set; } = "Average";
}

public sealed class PricingFilterOptions
{
    public IReadOnlyList<string> Stores { get; init; } = [];
    public IReadOnlyList<string> Categories { get; init; } = [];
    /// <summary>
    /// The default cost-layer list includes "Average", which is also the default mode in
    /// PricingFilter and PricingRecommendation.
    /// </summary>
    public IReadOnlyList<string> CostLayerModes { get; init; } = ["Average", "Last", "FIFO"];
}

public sealed class PricingSummary
{
    public decimal CurrentPrice { get; set; }
    public decimal RecommendedPrice { get; set; }
    public decimal ExpectedMarginPercent { get; set; }
    public decimal ExpectedRevenueImpactPercent { get; set; }
    public decimal DemandScore { get; set; }
    public decimal ElasticityScore { get; set; }
}

public sealed class PricingRecommendation
{
    public string ItemName { get; set; } = string.Empty;
    /// <summary>
    /// A recommendation left unset reports category "General" and store "Main" instead of empty
    /// strings.
    /// </summary>
    public string Category { get; set; } = "General";
    public string Store { get; set; } = "Main";
    public decimal CurrentPrice { get; set; }
    public decimal RecommendedPrice { get; set; }
    public decimal MarginPercent { get; set; }
    public decimal DemandScore { get; set; }
    public decimal InventoryLevel { get; set; }
    public decimal ElasticityScore { get; set; }
    public decimal SeasonalAdjustmentFactor { get; set; }
    public decimal ExpectedRevenueImpactPercent { get; set; }
    public decimal ExpectedMarginImpactPercent { get; set; }
    public decimal EffectiveUnitCost { get; set; }
    public decimal CostDeltaPercent { get; set; }
    public decimal StockConstraintPercent { get; set; }
    public string CostLayerMode { get; set; } = "Average";
    /// <summary>
    /// The export service writes RiskWarning to the CSV and XML files, and an empty string there
    /// gives an empty cell.
    /// </summary>
    public string RiskWarning { get; set; } = string.Empty;
    public string RecommendationReason { get; set; } = string.Empty;
}

public sealed class PricingWhatIfResult
{
    public decimal ProposedPrice { get; set; }
    public decimal RevenueDeltaPercent { get; set; }
    public decimal MarginPercent { get; set; }
    public decimal StockoutRiskPercent { get; set; }
    public decimal ExpectedMonthlyRevenue { get; set; }
    public string ScenarioNote { get; set; } = string.Empty;
}

public sealed class PricingImpactForecast
{
    public DateTime Period { get; set; }
    public decimal RevenueBefore { get; set; }
    public decimal RevenueAfter { get; set; }
    public decimal MarginBeforePercent { get; set; }
    public decimal MarginAfterPercent { get; set; }
    public decimal DemandCurveValue { get; set; }
    public decimal SeasonalityCurveValue { get; set; }
}

public sealed class PricingCategoryInsight
{
    public string Category { get; set; } = string.Empty;
    public int UnderpricedItems { get; set; }
    public int OverpricedItems { get; set; }
    public int HighMarginOpportunities { get; set; }
    public int LowMarginRisks { get; set; }
    public decimal SeasonalAdjustmentFactor { get; set; }
}

public sealed class PricingStoreInsight
{
    public string Store { get; set; } = string.Empty;
    public decimal DemandScore { get; set; }
    public decimal AvgCurrentPrice { get; set; }
    public decimal AvgRecommendedPrice { get; set; }
    public decimal ProfitabilityImpactPercent { get; set; }
}

/// <summary>
/// Every list defaults to empty and the summary to a new object, so a consumer can read any part
/// without a null check.
/// </summary>
public sealed class PricingOptimizationData
{
    public PricingSummary Summary { get; init; } = new();
    public IReadOnlyList<PricingRecommendation> Recommendations { get; init; } = [];
    public IReadOnlyList<PricingImpactForecast> Forecast { get; init; } = [];
    public IReadOnlyList<PricingCategoryInsight> CategoryInsights { get; init; } = [];
    public IReadOnlyList<PricingStoreInsight> StoreInsights { get; init; } = [];
}

public sealed class PriceApplicationRequest
{
    public PricingRecommendation Recommendation { get; set; } = new();
    /// <summary>
    /// Scope defaults to "OneStore", and AppliedBy defaults to "System" when no user is set.
    /// </summary>
    public string Scope { get; set; } = "OneStore";
    public IReadOnlyList<string> SelectedStores { get; init; } = [];
    public string AppliedBy { get; set; } = "System";
}
