/*
 * Records the amount taken for one garnishment in a calculation; its properties are init-only, so
 * a line cannot change once built.
 */
namespace zendeDex.Models.Garnishments;

public sealed class GarnishmentCalculationLine
{
    public Guid GarnishmentId { get; init; }
    public GarnishmentType Type { get; init; }
    public string IssuingAgency { get; init; } = string.Empty;
    public string CaseNumber { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}
