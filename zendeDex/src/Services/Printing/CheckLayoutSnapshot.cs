/*
 * Holds the settings for one check print layout in init-only properties: template and printer
 * names, page offsets, and per-field positions, text overrides and hidden flags, all keyed by
 * field name without regard to case.
 */
namespace zendeDex.Services.Printing;

public sealed class CheckLayoutSnapshot
{
    public string TemplateName { get; init; } = "StandardThreeCheckClassic";
    public string PrinterName { get; init; } = "Default";
    public double HorizontalOffset { get; init; }
    public double VerticalOffset { get; init; }
    public Dictionary<string, zendeDex.Models.Printing.LayoutPoint> FieldPositions { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> FieldTextOverrides { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    public HashSet<string> HiddenFields { get; init; } = new(StringComparer.OrdinalIgnoreCase);
}
