/*
 * One bar of a tax breakdown chart, with the bar's 0 to 1 fill and a currency-formatted amount
 * derived from the stored values.
 */
using zendeDex.Services;
using zendeDex.Ui;
using SkiaSharp;

namespace zendeDex.ViewModels.Shared;

/// <summary>UI row for a tax breakdown bar chart.</summary>
public sealed class TaxBreakdownBarItem
{
    public string Label { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public double SharePercent { get; init; }
    public string FillColorHex { get; init; } = "#3B82F6";
    /// <summary>
    /// SharePercent is on a 0 to 100 scale, so 25 gives 0.25; nothing is clamped.
    /// </summary>
    public double ProgressFraction => SharePercent / 100d;
    public string AmountDisplay => AppFormatCulture.FormatCurrency(Amount);
}
