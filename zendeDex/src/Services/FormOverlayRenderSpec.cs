using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// One form page to draw: a background image of the blank form, the page size in points, where
/// each field goes and the text for each field (both keyed by field name).
/// </summary>
public sealed class FormOverlayRenderSpec
{
    public string BackgroundPath { get; set; } = string.Empty;
    public double Width { get; set; } = 612;
    public double Height { get; set; } = 792;
    public IReadOnlyDictionary<string, FormFieldPosition> Positions { get; set; } = new Dictionary<string, FormFieldPosition>();
    public IReadOnlyDictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
}
