namespace zendeDex.Models.AI;

/// <summary>
/// One applied price change for an item: old and new price, plus the projected revenue and margin
/// effect recorded when it was applied.
/// </summary>
public class AIPriceOverride
{
    public Guid Id { get; set; }
    public DateTime AppliedAt { get; set; }
    public string AppliedBy { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public decimal CostDeltaPercent { get; set; }
    public string CostLayerMode { get; set; } = string.Empty;
    public decimal EffectiveUnitCost { get; set; }
    public decimal ExpectedMarginImpact { get; set; }
    public decimal ExpectedRevenueImpact { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public decimal NewPrice { get; set; }
    public decimal OldPrice { get; set; }
    public string Scope { get; set; } = string.Empty;
    public decimal StockConstraintPercent { get; set; }
    public string StoreLocation { get; set; } = string.Empty;
}
