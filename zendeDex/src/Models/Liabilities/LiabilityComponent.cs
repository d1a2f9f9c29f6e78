namespace zendeDex.Models.Liabilities;

/// <summary>One calculated part of a liability total, such as employee Social Security.</summary>
public sealed class LiabilityComponent
{
    public string Label { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}
