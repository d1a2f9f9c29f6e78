/*
 * Scores each store from the mean of four times sales velocity plus a fifth of recent growth
 * percent, clamped to 10 through 100 and rounded to cents.
 */
namespace zendeDex.Services.AI;

internal sealed class PricingStorePerformanceService
{
    public IReadOnlyDictionary<string, decimal> Analyze(IReadOnlyList<SalesSignal> sales) =>
        sales
            .GroupBy(x => x.Store)
            .ToDictionary(
                g => g.Key,
                g => Math.Round(Math.Clamp(g.Average(x => x.SalesVelocity * 4m + x.RecentGrowthPercent * 0.2m), 10m, 100m), 2, MidpointRounding.AwayFromZero));
}
