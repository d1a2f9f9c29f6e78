/*
 * Turns a company's filtered sales history into price recommendations for each item and store,
 * summarises them into category, store and forecast views, simulates a single price change, and
 * saves applied prices together with audit entries. GetPricingDataAsync loads the sales rows once
 * and passes them to the inventory, cost-layer, budget and store-performance helpers. It combines
 * their outputs into rule-engine input for each row and then lets a stock rule adjust the engine's
 * price. SimulateWhatIf, GetDetailHistoryAsync and ApplyPriceAsync each take a
 * PricingRecommendation of that shape. GetPricingDataAsync, GetDetailHistoryAsync and
 * ApplyPriceAsync each create and dispose their own company-scoped context.
 */
using zendeDex.Database;
using zendeDex.Models.AI;
using zendeDex.Models.Audit;
using zendeDex.Services.Audit;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.AI;

/// <summary>
/// Provides pricing optimization analytics and recommendations built from income, inventory, expense trends, margins, and elasticity signals.
/// </summary>
public sealed class PricingOptimizationService
{
    /// <summary>
    /// Kept so that every database call opens a fresh context scoped to the requested company.
    /// </summary>
    private readonly ICompanyDbContextFactory _dbFactory;
    private readonly Income.IncomeAggregationService _incomeService;
    /// <summary>
    /// These helpers are built inline and owned by this instance rather than injected, so every
    /// service instance has its own set.
    /// </summary>
    private readonly PricingRuleEngine _ruleEngine = new();
    private readonly SalesHistoryService _salesHistoryService = new();
    private readonly InventoryService _inventoryService = new();
    private readonly PricingBudgetService _budgetService = new();
    private readonly PricingGeneralLedgerService _generalLedgerService = new();
    private readonly PricingStorePerformanceService _storePerformanceService = new();
    private readonly AuditLogger _auditLogger = new();

    /// <summary>
    /// Creates the pricing optimization service.
    /// </summary>
    /// <param name="dbFactory">Factory used to create company-scoped database contexts.</param>
    public PricingOptimizationService(ICompanyDbContextFactory dbFactory)
    {
        _dbFactory = dbFactory;
        // Shares the same factory; in this class it is used only to supply store and category
        // filter lists.
        _incomeService = new Income.IncomeAggregationService(dbFactory, null);
    }

    /// <summary>
    /// Gets the available pricing filter options for a company.
    /// </summary>
    /// <param name="companyId">The identifier of the company workspace.</param>
    /// <param name="ct">A cancellation token for the asynchronous operation.</param>
    /// <returns>The filter options used by the pricing screens.</returns>
    public async Task<PricingFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var filters = await _incomeService.GetFilterOptionsAsync(companyId, ct);
        // Stores and categories come from income data, but the three cost-layer modes are fixed
        // here and are what CostLayerEngine.Resolve receives later.
        return new PricingFilterOptions
        {
            Stores = filters.Stores,
            Categories = filters.Categories,
            CostLayerModes = ["Average", "Last", "FIFO"]
        };
    }

    /// <summary>
    /// Builds pricing optimization data, recommendations, forecasts, and insights for the selected filters.
    /// </summary>
    /// <param name="companyId">The identifier of the company workspace.</param>
    /// <param name="filter">The pricing filter values to apply.</param>
    /// <param name="ct">A cancellation token for the asynchronous operation.</param>
    /// <returns>The pricing optimization dataset.</returns>
    public async Task<PricingOptimizationData> GetPricingDataAsync(Guid companyId, PricingFilter filter, CancellationToken ct = default)
    {
        // Disposed when the method ends, after every query and helper that reads from it has
        // finished.
        await using var db = _dbFactory.CreateDbContext(companyId);
        // Times are dropped, and a reversed range is swapped rather than rejected, so 10th to 1st
        // is treated as 1st to 10th.
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        var salesRows = await _salesHistoryService.LoadAsync(db, companyId, start, end, filter.Store, filter.Category, ct);
        var inventory = _inventoryService.BuildLevels(salesRows);
        var costLayers = await CostLayerEngine.BuildAsync(db, companyId, start, end, salesRows, ct);
        // Each row is weighted by its velocity, with a floor of 1, so a row with zero or negative
        // velocity still counts once; price 10 and velocity 0 adds 10.
        var expenseTrendInput = salesRows.Sum(x => x.CurrentPrice * Math.Max(1, x.SalesVelocity));
        var totalCostInput = salesRows.Sum(x => x.UnitCost * Math.Max(1, x.SalesVelocity));
        var budget = _budgetService.Build(expenseTrendInput, totalCostInput);
        // Given an empty list, so the margin adjustment it returns reflects no ledger entries.
        var expenseSignal = _generalLedgerService.Analyze([]);
        var storePerformance = _storePerformanceService.Analyze(salesRows);
        var recommendations = new List<PricingRecommendation>();
        foreach (var row in salesRows)
        {
            // An item and store with no inventory level is assumed to hold 50 units, which falls
            // between the stock rule's thresholds unless velocity is high.
            var stock = inventory.GetValueOrDefault((row.ItemName, row.Store), 50m);
            // When no cost layer exists for the category and store, all three costs fall back to
            // the row's unit cost, so every mode resolves to that cost.
            var layer = costLayers.GetValueOrDefault((row.Category, row.Store), new CostLayerSnapshot
            {
                AverageCost = row.UnitCost,
                LastCost = row.UnitCost,
                FifoCost = row.UnitCost
            });
            var effectiveCost = CostLayerEngine.Resolve(filter.CostLayerMode, row.UnitCost, layer);
            // A sine over the month of the last sale keeps the factor between 0.90 and 1.00: March
            // gives 1.00, September 0.90, June and December 0.95.
            var seasonality = 0.95m + (decimal)Math.Sin((row.LastSaleDate.Month / 12.0) * Math.PI * 2.0) * 0.05m;
            // Example: velocity 5 and growth 10% give 40 + 5 = 45; results are clamped to 10–100.
            var demandScore = Math.Clamp(row.SalesVelocity * 8m + row.RecentGrowthPercent * 0.5m, 10m, 100m);
            // Lower demand and higher volatility raise elasticity; demand 45 with volatility 3
            // gives 58, clamped to 10–100.
            var elasticity = Math.Clamp(100m - demandScore + row.PriceVolatility, 10m, 100m);
            // A store missing from the performance map scores 50, giving 0.96 + 0.2 = 1.16; a
            // score of 100 gives 1.36.
            var storeFactor = 0.96m + storePerformance.GetValueOrDefault(row.Store, 50m) / 250m;
            // The base target of 28% is shifted by the budget and ledger adjustments and then held
            // within 20–45%.
            var targetMarginPercent = Math.Clamp(28m + budget.MarginTargetBoost + expenseSignal.MarginAdjustment, 20m, 45m);
            // A zero or negative price yields 0% margin instead of dividing by zero; price 10 with
            // cost 7 gives 30%.
            var currentMarginPercent = row.CurrentPrice <= 0m ? 0m : ((row.CurrentPrice - effectiveCost) / row.CurrentPrice) * 100m;
            var ruleInput = new PricingRuleInput
            {
                ItemName = row.ItemName,
                Category = row.Category,
                Store = row.Store,
                CurrentPrice = row.CurrentPrice,
                UnitCost = effectiveCost,
                CurrentMarginPercent = currentMarginPercent,
                TargetMarginPercent = targetMarginPercent,
                DemandScore = demandScore,
                ElasticityScore = elasticity,
                InventoryLevel = stock,
                SalesVelocity = row.SalesVelocity,
                SeasonalityFactor = seasonality,
                StorePerformanceFactor = storeFactor
            };
            var rule = _ruleEngine.Evaluate(ruleInput);
            // The stock rule runs after the rule engine, so it can override the engine's price.
            // The margin and both impacts are then recomputed from the adjusted price.
            var stockAdjusted = ApplyStockConstraint(rule.RecommendedPrice, row.CurrentPrice, stock, row.SalesVelocity, out var stockConstraintPercent);
            // Margin is recomputed on the stock-adjusted price, so the margin impact below
            // compares it with the margin at the current price.
            var stockAdjustedMarginPercent = stockAdjusted <= 0m
                ? 0m
                : ((stockAdjusted - effectiveCost) / stockAdjusted) * 100m;
            // Compares the resolved layer cost with the row's own unit cost; unit 8 and effective
            // 8.40 give 5%.
            var costDeltaPercent = row.UnitCost <= 0m
                ? 0m
                : ((effectiveCost - row.UnitCost) / row.UnitCost) * 100m;
            // The risk text joins any engine warning with the stock warning; Trim removes the
            // trailing space when the stock warning is empty.
            recommendations.Add(new PricingRecommendation
            {
                ItemName = row.ItemName,
                Category = row.Category,
                Store = row.Store,
                CurrentPrice = Round2(row.CurrentPrice),
                RecommendedPrice = Round2(stockAdjusted),
                MarginPercent = Round2(stockAdjustedMarginPercent),
                DemandScore = Round2(demandScore),
                InventoryLevel = Round2(stock),
                ElasticityScore = Round2(elasticity),
                SeasonalAdjustmentFactor = Round2(seasonality),
                ExpectedRevenueImpactPercent = Round2(PricingRuleEngine.EstimateRevenueImpactPercent(ruleInput, stockAdjusted)),
                ExpectedMarginImpactPercent = Round2(stockAdjustedMarginPercent - currentMarginPercent),
                EffectiveUnitCost = Round2(effectiveCost),
                CostDeltaPercent = Round2(costDeltaPercent),
                CostLayerMode = string.IsNullOrWhiteSpace(filter.CostLayerMode) ? "Average" : filter.CostLayerMode,
                StockConstraintPercent = Round2(stockConstraintPercent),
                RiskWarning = string.IsNullOrWhiteSpace(rule.RiskWarning)
                    ? BuildStockRisk(stock, row.SalesVelocity)
                    : $"{rule.RiskWarning} {BuildStockRisk(stock, row.SalesVelocity)}".Trim(),
                RecommendationReason = $"{rule.RecommendationReason}; cost layer={filter.CostLayerMode}"
            });
        }

        // Revenue impact ranks first and margin breaks ties, so the first row is the one the
        // summary reports.
        var ordered = recommendations
            .OrderByDescending(x => x.ExpectedRevenueImpactPercent)
            .ThenByDescending(x => x.MarginPercent)
            .ToList();

        // With no sales rows, the summary is built from a default recommendation instead of
        // throwing.
        var top = ordered.FirstOrDefault() ?? new PricingRecommendation();
        var categoryInsights = BuildCategoryInsights(ordered);
        var storeInsights = BuildStoreInsights(ordered);
        var forecast = BuildForecast(ordered);

        // Insights and forecast are derived from the same ordered list that is returned as
        // Recommendations.
        return new PricingOptimizationData
        {
            Summary = new PricingSummary
            {
                CurrentPrice = top.CurrentPrice,
                RecommendedPrice = top.RecommendedPrice,
                ExpectedMarginPercent = top.MarginPercent,
                ExpectedRevenueImpactPercent = top.ExpectedRevenueImpactPercent,
                DemandScore = top.DemandScore,
                ElasticityScore = top.ElasticityScore
            },
            Recommendations = ordered,
            Forecast = forecast,
            CategoryInsights = categoryInsights,
            StoreInsights = storeInsights
        };
    }

    /// <summary>
    /// Gets the sales history points used to explain the current pricing recommendation.
    /// </summary>
    /// <param name="companyId">The identifier of the company workspace.</param>
    /// <param name="recommendation">The recommendation whose supporting history should be returned.</param>
    /// <param name="ct">A cancellation token for the asynchronous operation.</param>
    /// <returns>The supporting sales history points.</returns>
    public async Task<IReadOnlyList<SalesHistoryPoint>> GetDetailHistoryAsync(Guid companyId, PricingRecommendation recommendation, CancellationToken ct = default)
    {
        // Reloads history for one item and store using the names carried on the recommendation.
        await using var db = _dbFactory.CreateDbContext(companyId);
        return await _salesHistoryService.LoadItemHistoryAsync(db, companyId, recommendation.ItemName, recommendation.Store, ct);
    }

    /// <summary>
    /// Simulates the financial and stock impact of a proposed price change.
    /// </summary>
    /// <param name="recommendation">The current recommendation row.</param>
    /// <param name="proposedPrice">The new price to simulate.</param>
    /// <param name="horizonMonths">The number of months to extrapolate from the current scenario.</param>
    /// <returns>The simulated pricing result.</returns>
    public PricingWhatIfResult SimulateWhatIf(PricingRecommendation recommendation, decimal proposedPrice, int horizonMonths = 3)
    {
        // The horizon is limited to 1–12 months, and the price is floored at 0.01 so the margin
        // division below never divides by zero.
        var safeMonths = Math.Clamp(horizonMonths, 1, 12);
        var safePrice = Math.Max(0.01m, proposedPrice);
        var priceDeltaPercent = recommendation.CurrentPrice <= 0m
            ? 0m
            : ((safePrice - recommendation.CurrentPrice) / recommendation.CurrentPrice) * 100m;
        // Example: current 10 and proposed 11 give a 10% change; with elasticity 60 the demand
        // loss is 0.6 × 10 × 0.55 = 3.3 points.
        var demandChange = (recommendation.ElasticityScore / 100m) * priceDeltaPercent * 0.55m;
        var baselineDemandAdjustment = (recommendation.DemandScore - 50m) * 0.15m;
        // With demand 70 the baseline adds (70 − 50) × 0.15 = 3, so the net change is 10 − 3.3 + 3
        // = 9.7%.
        var netRevenueDeltaPercent = priceDeltaPercent - demandChange + baselineDemandAdjustment;
        // Half the demand score stands in as monthly units, floored at 1; demand 70 gives 35.
        var monthlyBaseUnits = Math.Max(1m, recommendation.DemandScore / 2m);
        // Continuing the example: 10 × 35 × 1.097 = 383.95 a month, which is multiplied by the
        // horizon when returned (3 months gives 1151.85).
        var expectedMonthlyRevenue = recommendation.CurrentPrice * monthlyBaseUnits * (1m + netRevenueDeltaPercent / 100m);
        var expectedMarginPercent = safePrice <= 0m
            ? 0m
            : ((safePrice - recommendation.EffectiveUnitCost) / safePrice) * 100m;
        // Demand above stock raises risk, and price cuts add a fifth of the cut; demand 70 with
        // stock 40 and a price rise gives 21.
        var stockoutRisk = Math.Clamp((recommendation.DemandScore - recommendation.InventoryLevel) * 0.7m + Math.Max(0m, -priceDeltaPercent * 0.2m), 0m, 100m);
        // Stockout risk is checked before margin, so a scenario with both problems reports only
        // the stockout note.
        return new PricingWhatIfResult
        {
            ProposedPrice = Round2(safePrice),
            RevenueDeltaPercent = Round2(netRevenueDeltaPercent),
            MarginPercent = Round2(expectedMarginPercent),
            StockoutRiskPercent = Round2(stockoutRisk),
            ExpectedMonthlyRevenue = Round2(expectedMonthlyRevenue * safeMonths),
            ScenarioNote = stockoutRisk >= 70m
                ? "High stockout risk. Consider phased rollout."
                : expectedMarginPercent < 20m
                    ? "Margin risk remains below target."
                    : "Scenario is within normal risk tolerance."
        };
    }

    /// <summary>
    /// Applies the selected recommendation to one or more stores and records every price change for audit.
    /// </summary>
    /// <param name="companyId">The identifier of the company workspace.</param>
    /// <param name="request">The confirmed price application request payload.</param>
    /// <param name="ct">A cancellation token for the asynchronous operation.</param>
    /// <returns>The number of store-level pricing records created.</returns>
    public async Task<int> ApplyPriceAsync(Guid companyId, PriceApplicationRequest request, CancellationToken ct = default)
    {
        // All overrides and audit entries are staged first and written with one SaveChangesAsync,
        // so a failed save stores neither.
        await using var db = _dbFactory.CreateDbContext(companyId);
        // A separate override row and audit entry are created for each resolved store, and the
        // return value is that store count.
        var targetStores = ResolveTargetStores(request);
        // Captured once so every override in the batch carries the same applied time.
        var now = DateTime.UtcNow;
        var overrides = new List<AIPriceOverride>();
        var auditEntries = new List<AuditTrailEntry>();

        // The scope lasts until the method returns and tags the audit entries with the applying
        // user and the recommendation's store; the role is fixed as Manager.
        using var auditScope = _auditLogger.BeginScope(new AuditContextInfo
        {
            UserId = request.AppliedBy,
            UserName = request.AppliedBy,
            UserRole = "Manager",
            StoreLocation = request.Recommendation.Store
        });

        foreach (var store in targetStores)
        {
            // Every store receives the same prices and impacts from the recommendation, whichever
            // store the recommendation was computed for.
            var priceOverride = new AIPriceOverride
            {
                CompanyId = companyId,
                ItemName = request.Recommendation.ItemName,
                Category = request.Recommendation.Category,
                StoreLocation = store,
                OldPrice = Round2(request.Recommendation.CurrentPrice),
                NewPrice = Round2(request.Recommendation.RecommendedPrice),
                ExpectedRevenueImpact = Round2(request.Recommendation.ExpectedRevenueImpactPercent),
                ExpectedMarginImpact = Round2(request.Recommendation.ExpectedMarginImpactPercent),
                EffectiveUnitCost = Round2(request.Recommendation.EffectiveUnitCost),
                CostDeltaPercent = Round2(request.Recommendation.CostDeltaPercent),
                CostLayerMode = string.IsNullOrWhiteSpace(request.Recommendation.CostLayerMode) ? "Average" : request.Recommendation.CostLayerMode,
                StockConstraintPercent = Round2(request.Recommendation.StockConstraintPercent),
                Scope = request.Scope,
                AppliedBy = request.AppliedBy,
                AppliedAt = now
            };
            overrides.Add(priceOverride);
            // The old and new snapshots record store, prices and scope, and the override Id links
            // the audit entry to its override row.
            var auditUpdate = _auditLogger.LogUpdate(
                "PricingOptimization",
                "PriceOverride",
                priceOverride.Id.ToString(),
                new { priceOverride.OldPrice, StoreLocation = store },
                new { priceOverride.NewPrice, StoreLocation = store, Scope = request.Scope, priceOverride.ItemName });
            auditUpdate.CompanyId = companyId;
            auditUpdate.Reference = $"Pricing:{priceOverride.ItemName}";
            auditUpdate.SourceTransactionId = priceOverride.Id.ToString();
            auditEntries.Add(auditUpdate);
        }

        db.AIPriceOverrides.AddRange(overrides);
        db.AuditTrailEntries.AddRange(auditEntries);
        await db.SaveChangesAsync(ct);
        return overrides.Count;
    }

    /// <summary>
    /// Resolves the scope to a list of store names, compared case-insensitively.
    /// </summary>
    private static IReadOnlyList<string> ResolveTargetStores(PriceApplicationRequest request)
    {
        // The all-stores scope returns the three store names listed here.
        if (request.Scope.Equals("AllStores", StringComparison.OrdinalIgnoreCase))
        {
            return ["Main", "Store A", "Store B"];
        }

        // A selected-stores scope with an empty list falls through to the recommendation's own
        // store; duplicates that differ only in case are removed.
        if (request.Scope.Equals("SelectedStores", StringComparison.OrdinalIgnoreCase) && request.SelectedStores.Count > 0)
        {
            return request.SelectedStores.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        // Any other scope applies to the recommendation's store alone, or to Main when that store
        // is blank.
        return [string.IsNullOrWhiteSpace(request.Recommendation.Store) ? "Main" : request.Recommendation.Store];
    }

    private static IReadOnlyList<PricingCategoryInsight> BuildCategoryInsights(IReadOnlyList<PricingRecommendation> rows)
    {
        // A row can count in several buckets at once; any row with a risk warning counts as a
        // low-margin risk whatever its margin. Groups are never empty, so Average is safe.
        return rows.GroupBy(x => x.Category)
            .Select(g => new PricingCategoryInsight
            {
                Category = g.Key,
                UnderpricedItems = g.Count(x => x.RecommendedPrice > x.CurrentPrice && x.MarginPercent < 30m),
                OverpricedItems = g.Count(x => x.RecommendedPrice < x.CurrentPrice && x.DemandScore < 40m),
                HighMarginOpportunities = g.Count(x => x.MarginPercent >= 35m && x.ExpectedRevenueImpactPercent >= 0m),
                LowMarginRisks = g.Count(x => x.MarginPercent < 25m || !string.IsNullOrWhiteSpace(x.RiskWarning)),
                SeasonalAdjustmentFactor = Round2(g.Average(x => x.SeasonalAdjustmentFactor))
            })
            .OrderByDescending(x => x.HighMarginOpportunities)
            .ToList();
    }

    private static IReadOnlyList<PricingStoreInsight> BuildStoreInsights(IReadOnlyList<PricingRecommendation> rows)
    {
        // Averages per store, with the highest average demand listed first.
        return rows.GroupBy(x => x.Store)
            .Select(g => new PricingStoreInsight
            {
                Store = g.Key,
                DemandScore = Round2(g.Average(x => x.DemandScore)),
                AvgCurrentPrice = Round2(g.Average(x => x.CurrentPrice)),
                AvgRecommendedPrice = Round2(g.Average(x => x.RecommendedPrice)),
                ProfitabilityImpactPercent = Round2(g.Average(x => x.ExpectedMarginImpactPercent))
            })
            .OrderByDescending(x => x.DemandScore)
            .ToList();
    }

    private static IReadOnlyList<PricingImpactForecast> BuildForecast(IReadOnlyList<PricingRecommendation> rows)
    {
        // An empty list gives zero averages, so the forecast still has six points built from the
        // base figures alone.
        var avgPriceChange = rows.Count == 0 ? 0m : rows.Average(x => x.RecommendedPrice - x.CurrentPrice);
        var avgRevenueImpact = rows.Count == 0 ? 0m : rows.Average(x => x.ExpectedRevenueImpactPercent);
        var avgMargin = rows.Count == 0 ? 0m : rows.Average(x => x.MarginPercent);

        var points = new List<PricingImpactForecast>();
        // Six month starts run from two months before the current month to three after, with a
        // base revenue of 10000 that rises by 300 each month.
        foreach (var p in Enumerable.Range(0, 6).Select(i => new
        {
            PeriodStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(i - 2),
            NetCash = 10000m + i * 300m
        }).ToList())
        {
            // Uses the same month-based sine curve as the recommendation seasonality, scaled to a
            // percentage between 90 and 100.
            var seasonal = 0.95m + (decimal)Math.Sin((p.PeriodStart.Month / 12.0) * Math.PI * 2.0) * 0.05m;
            var revenueBefore = Math.Max(0m, p.NetCash);
            // Example: base 10000, average impact 5% and average price change 0.50 give 10500 + 5
            // = 10505.
            var revenueAfter = revenueBefore * (1m + avgRevenueImpact / 100m) + avgPriceChange * 10m;
            points.Add(new PricingImpactForecast
            {
                Period = p.PeriodStart,
                RevenueBefore = Round2(revenueBefore),
                RevenueAfter = Round2(revenueAfter),
                MarginBeforePercent = Round2(Math.Max(0m, avgMargin - 2m)),
                MarginAfterPercent = Round2(Math.Max(0m, avgMargin)),
                DemandCurveValue = Round2(60m + avgRevenueImpact * 0.8m),
                SeasonalityCurveValue = Round2(seasonal * 100m)
            });
        }

        return points;
    }

    /// <summary>
    /// Midpoint values round away from zero, so 2.345 becomes 2.35 instead of the banker's 2.34.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static decimal ApplyStockConstraint(decimal recommendedPrice, decimal currentPrice, decimal inventoryLevel, decimal salesVelocity, out decimal constraintPercent)
    {
        // The low threshold is twice the velocity, never below 5; velocity 4 gives 8, and the high
        // threshold becomes max(24, 35) = 35.
        var lowStockThreshold = Math.Max(5m, salesVelocity * 2m);
        var highStockThreshold = Math.Max(lowStockThreshold * 3m, 35m);
        var constrained = recommendedPrice;

        // Low stock/high demand should avoid aggressive discounts, otherwise cap price increases when stock overhang is high.
        if (inventoryLevel < lowStockThreshold)
        {
            // Below the low threshold the price cannot fall under 101% of the current price; with
            // current 10, a recommendation of 9.50 becomes 10.10.
            constrained = Math.Max(constrained, currentPrice * 1.01m);
        }
        else if (inventoryLevel > highStockThreshold)
        {
            // Above the high threshold the price cannot exceed 103% of the current price; a
            // recommendation of 11 becomes 10.30.
            constrained = Math.Min(constrained, currentPrice * 1.03m);
        }

        // Reports the shift as a share of the current price: 9.50 → 10.10 gives +6, and 11 → 10.30
        // gives −7. It is computed before rounding.
        constraintPercent = currentPrice <= 0m
            ? 0m
            : ((constrained - recommendedPrice) / currentPrice) * 100m;

        return Round2(constrained);
    }

    private static string BuildStockRisk(decimal inventoryLevel, decimal salesVelocity)
    {
        // Uses the same low threshold as ApplyStockConstraint, so a low-stock note appears exactly
        // when the price floor applies.
        var lowStockThreshold = Math.Max(5m, salesVelocity * 2m);
        if (inventoryLevel < lowStockThreshold)
        {
            return "Low stock pressure detected.";
        }

        // The overhang bound here is three times the low threshold with no floor of 35, so with
        // velocity 4, stock of 30 gets the note although the price cap starts only above 35.
        if (inventoryLevel > lowStockThreshold * 3m)
        {
            return "High stock overhang detected.";
        }

        return string.Empty;
    }
}
