namespace zendeDex.ViewModels.Income;

/// <summary>One labelled slice or bar of a dashboard chart.</summary>
public sealed class ChartSegmentItem
{
    public string Label { get; set; } = string.Empty;
    public decimal Value { get; set; }
}

/// <summary>One point of a dashboard line chart; OccurredOn is the date the label stands for.</summary>
public sealed class LineChartPointItem
{
    public string Label { get; set; } = string.Empty;
    public decimal Value { get; set; }
    public DateTime? OccurredOn { get; set; }
}

/// <summary>One row of an income breakdown table (category, store or payment method).</summary>
public sealed class IncomeBreakdownRow
{
    public string Name { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}
