namespace zendeDex.ViewModels.Payroll;

/// <summary>A choice of the quarterly change chart's metric picker.</summary>
public sealed record QuarterlyChangeMetricOption(QuarterlyChangeMetric Value, string Label);
