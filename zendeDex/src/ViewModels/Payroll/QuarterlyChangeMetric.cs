namespace zendeDex.ViewModels.Payroll;

/// <summary>Value measured in the quarter-over-quarter comparison report.</summary>
public enum QuarterlyChangeMetric
{
    /// <summary>Gross pay (before deductions).</summary>
    Gross,

    /// <summary>Net pay (bank amount).</summary>
    Net,

    /// <summary>Hours worked.</summary>
    Hours
}
