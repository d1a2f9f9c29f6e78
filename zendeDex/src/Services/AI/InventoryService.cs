/*
 * Maps each sales signal to a stock level keyed by item and store: 80 minus three times velocity,
 * clamped to 5–120, so velocity 10 gives 50.
 */
namespace zendeDex.Services.AI;

internal sealed class InventoryService
{
    public IReadOnlyDictionary<(string Item, string Store), decimal> BuildLevels(IReadOnlyList<SalesSignal> sales)
        => sales.ToDictionary(
            x => (x.ItemName, x.Store),
            x => Math.Round(Math.Clamp(80m - (x.SalesVelocity * 3m), 5m, 120m), 2, MidpointRounding.AwayFromZero));
}

internal sealed class CostLayerSnapshot
{
    public decimal AverageCost { get; set; }
    public decimal LastCost { get; set; }
    public decimal FifoCost { get; set; }
}
