namespace zendeDex.Models.Analytics;

/// <summary>
/// Narrows the posted payroll data a labor cost snapshot is built from. A null store or employee
/// means all of them.
/// </summary>
public sealed class LaborCostFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? StoreId { get; set; }
    public Guid? EmployeeId { get; set; }
    public LaborTrendGrouping TrendGrouping { get; set; } = LaborTrendGrouping.Monthly;
}

/// <summary>
/// Labor cost totals for one filter, split by store, by employee and by trend bucket. SalesAmount is
/// null when the period has no sales entries.
/// </summary>
public sealed class LaborCostSnapshot
{
    public DateTime GeneratedAtUtc { get; set; }
    public LaborCostFilter Filter { get; set; } = new();
    public decimal WagesCost { get; set; }
    public decimal EmployerTaxCost { get; set; }
    public decimal BenefitCost { get; set; }
    public decimal OvertimeCost { get; set; }
    public decimal PtoSickCost { get; set; }
    public decimal? SalesAmount { get; set; }
    public IReadOnlyList<LaborCostBreakdownItem> ByStore { get; set; } = [];
    public IReadOnlyList<LaborCostBreakdownItem> ByEmployee { get; set; } = [];
    public IReadOnlyList<LaborCostTrendPoint> Trend { get; set; } = [];

    /// <summary>
    /// Wages, employer taxes and benefits; overtime and PTO/sick cost are left out, as in the
    /// service's store and employee ordering.
    /// </summary>
    public decimal TotalLaborCost => WagesCost + EmployerTaxCost + BenefitCost;
}

/// <summary>
/// One store's or one employee's share of the labor cost; Key is the store name or employee id.
/// </summary>
public sealed class LaborCostBreakdownItem
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public decimal Wages { get; set; }
    public decimal EmployerTaxes { get; set; }
    public decimal Benefits { get; set; }
    public decimal OvertimeCost { get; set; }
    public decimal PtoSickCost { get; set; }
    public decimal TotalLaborCost => Wages + EmployerTaxes + Benefits;
}

/// <summary>
/// Labor cost of one trend bucket, which starts at BucketStart (by pay date).
/// </summary>
public sealed class LaborCostTrendPoint
{
    public DateTime BucketStart { get; set; }
    public string BucketLabel { get; set; } = string.Empty;
    public decimal Wages { get; set; }
    public decimal EmployerTaxes { get; set; }
    public decimal Benefits { get; set; }
    public decimal OvertimeCost { get; set; }
    public decimal PtoSickCost { get; set; }
    public decimal TotalLaborCost => Wages + EmployerTaxes + Benefits;
}
