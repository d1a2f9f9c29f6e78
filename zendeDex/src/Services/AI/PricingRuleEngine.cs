/*
 * Computes one item's recommended price. It starts from the current price, or 30% over cost (at
 * least 1) when there is none. It then adjusts for demand and inventory, lifts the price to reach
 * the target margin, and scales by seasonality and store factors. Finally it clamps to an
 * elasticity-based band around the current price. The result carries the price rounded to cents,
 * the estimated revenue and margin change, a risk warning and the reasons applied.
 */
namespace zendeDex.Services.AI;

public sealed class PricingRuleInput
{
    public string ItemName { get; set; } = string.Empty;
    public string Category { get; set; } = "General";
    public string Store { get; set; } = "Main";
    public decimal CurrentPrice { get; set; }
    public decimal UnitCost { get; set; }
    public decimal CurrentMarginPercent { get; set; }
    public decimal TargetMarginPercent { get; set; }

    // 0..100 from AI demand / trend analysis.
    public decimal DemandScore { get; set; }
    // 0..100, higher means demand is sensitive to price changes.
    public decimal ElasticityScore { get; set; }
    // 0..100, lower inventory typically supports a premium.
    public decimal InventoryLevel { get; set; }
    public decimal SalesVelocity { get; set; }
    public decimal SeasonalityFactor { get; set; }
    public decimal StorePerformanceFactor { get; set; }
}

public sealed class PricingRuleResult
{
    public decimal RecommendedPrice { get; set; }
    public decimal RevenueImpactPercent { get; set; }
    public decimal MarginImpactPercent { get; set; }
    public string RiskWarning { get; set; } = string.Empty;
    public string RecommendationReason { get; set; } = string.Empty;
}

public sealed class PricingRuleEngine
{
    public PricingRuleResult Evaluate(PricingRuleInput input)
    {
        var price = input.CurrentPrice <= 0
            ? Math.Max(1m, input.UnitCost * 1.3m)
            : input.CurrentPrice;

        var reasons = new List<string>();

        // High demand (at least 70) with low inventory (at most 25) adds 6%. Low demand (at most
        // 40) with high inventory (at least 60) takes off 5%. Other cases leave the price alone.
        if (input.DemandScore >= 70m && input.InventoryLevel <= 25m)
        {
            price *= 1.06m;
            reasons.Add("high demand with tight inventory");
        }
        else if (input.DemandScore <= 40m && input.InventoryLevel >= 60m)
        {
            price *= 0.95m;
            reasons.Add("low demand with excess inventory");
        }

        if (input.CurrentMarginPercent < input.TargetMarginPercent)
        {
            // Solves for the price whose margin on cost equals the target: cost / (1 -
            // target/100), with the divisor floored at 0.01. For example, cost 60 and target 40%
            // give 100.
            var targetPrice = input.UnitCost / Math.Max(0.01m, (1m - (input.TargetMarginPercent / 100m)));
            price = Math.Max(price, targetPrice);
            reasons.Add("margin below target");
        }

        // These factors multiply after the margin floor, so values below 1 can pull the price
        // under it.
        price *= input.SeasonalityFactor;
        price *= input.StorePerformanceFactor;

        // The band is 4% for elasticity of at least 70, 12% for at most 30, and 8% otherwise. For
        // example, current 100 at elasticity 50 allows 92 to 108. The clamp is skipped when there
        // is no current price, since the band would collapse to zero.
        var safeRange = input.ElasticityScore >= 70m
            ? 0.04m
            : input.ElasticityScore <= 30m ? 0.12m : 0.08m;
        var minPrice = input.CurrentPrice * (1m - safeRange);
        var maxPrice = input.CurrentPrice * (1m + safeRange);
        if (input.CurrentPrice > 0)
            price = Math.Clamp(price, minPrice, maxPrice);

        var recommendedPrice = Round2(price);
        var revenueImpact = EstimateRevenueImpactPercent(input, recommendedPrice);
        var oldMargin = input.CurrentPrice <= 0 ? 0m : ((input.CurrentPrice - input.UnitCost) / input.CurrentPrice) * 100m;
        var newMargin = recommendedPrice <= 0 ? 0m : ((recommendedPrice - input.UnitCost) / recommendedPrice) * 100m;
        var marginImpact = newMargin - oldMargin;

        var risk = string.Empty;
        // Low margin risk wins over high price risk. The check uses the rounded price and flags
        // margins under 80% of the target.
        if (newMargin < input.TargetMarginPercent * 0.8m)
            risk = "Too low pricing risk: margin remains below target.";
        else if (input.DemandScore < 35m && recommendedPrice > input.CurrentPrice)
            risk = "Too high pricing risk: weak demand may decline further.";

        return new PricingRuleResult
        {
            RecommendedPrice = recommendedPrice,
            RevenueImpactPercent = Round2(revenueImpact),
            MarginImpactPercent = Round2(marginImpact),
            RiskWarning = risk,
            RecommendationReason = reasons.Count == 0 ? "price within expected range" : string.Join("; ", reasons)
        };
    }

    /// <summary>
    /// For example, current 100, recommended 108, elasticity 50 and demand 60 give a delta of 0.08.
    /// The demand effect is 1 - 0.5 × 0.08 × 1.5 = 0.94 and the velocity effect is 0.9 + 0.24 =
    /// 1.14. The result is (1.08 × 0.94 × 1.14 - 1) × 100 ≈ 15.73%.
    /// </summary>
    internal static decimal EstimateRevenueImpactPercent(PricingRuleInput input, decimal recommendedPrice)
    {
        if (input.CurrentPrice <= 0) return 0m;
        var priceDelta = (recommendedPrice - input.CurrentPrice) / input.CurrentPrice;
        var demandEffect = 1m - ((input.ElasticityScore / 100m) * priceDelta * 1.5m);
        var velocityEffect = 0.9m + (input.DemandScore / 250m);
        return ((1m + priceDelta) * demandEffect * velocityEffect - 1m) * 100m;
    }

    private static decimal Round2(decimal value)
        => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
