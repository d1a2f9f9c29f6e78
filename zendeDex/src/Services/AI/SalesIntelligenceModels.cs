/*
 * Plain data holders for the sales analysis. SalesSignal carries one item-store summary with
 * price, estimated cost, velocity, growth, volatility and last sale date. SalesHistoryPoint
 * carries one day's figures for an item. Category and store default to placeholders.
 */
namespace zendeDex.Services.AI;

public sealed class SalesHistoryPoint
{
    public DateTime Date { get; set; }
    public decimal Price { get; set; }
    public decimal Quantity { get; set; }
    public decimal Revenue { get; set; }
    public decimal MarginPercent { get; set; }
    public decimal InventoryLevel { get; set; }
    public decimal DemandCurve { get; set; }
    public decimal SeasonalCurve { get; set; }
}

internal sealed class SalesSignal
{
    public string ItemName { get; set; } = string.Empty;
    public string Category { get; set; } = "General";
    public string Store { get; set; } = "Main";
    public decimal CurrentPrice { get; set; }
    public decimal UnitCost { get; set; }
    public decimal SalesVelocity { get; set; }
    public decimal RecentGrowthPercent { get; set; }
    public decimal PriceVolatility { get; set; }
    public DateTime LastSaleDate { get; set; }
}
