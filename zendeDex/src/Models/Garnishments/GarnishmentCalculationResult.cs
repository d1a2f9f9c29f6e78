/*
 * Groups a calculation's per-garnishment lines with its disposable earnings and maximum allowed
 * withholding.
 */
namespace zendeDex.Models.Garnishments;

public sealed class GarnishmentCalculationResult
{
    public decimal DisposableEarnings { get; init; }
    public decimal MaxAllowedWithholding { get; init; }
    /// <summary>
    /// Summed afresh on each read, and an empty list gives 0. This class does not compare it with
    /// MaxAllowedWithholding.
    /// </summary>
    public decimal TotalWithheld => Lines.Sum(x => x.Amount);
    public IReadOnlyList<GarnishmentCalculationLine> Lines { get; init; } = Array.Empty<GarnishmentCalculationLine>();
}
