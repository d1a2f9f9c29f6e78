using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Models.Printing;

/// <summary>One check sheet as the preview shows it: page size in points, its fields and the check bands.</summary>
public sealed class CheckPrintPreviewPage
{
    public double PageWidth { get; init; }
    public double PageHeight { get; init; }
    public string PageLabel { get; init; } = string.Empty;
    public IReadOnlyList<CheckPrintPreviewField> Fields { get; init; } = Array.Empty<CheckPrintPreviewField>();
    public IReadOnlyList<Rect> CheckBands { get; init; } = Array.Empty<Rect>();
}

/// <summary>One placed field of a preview page; the preview moves it by changing X and Y.</summary>
public sealed class CheckPrintPreviewField
{
    public string FieldName { get; init; } = string.Empty;
    public string DisplayText { get; set; } = string.Empty;
    public bool IsImage { get; init; }
    public ImageSource? ImageSource { get; init; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; init; }
    public double Height { get; init; }
    public double FontSize { get; init; }
    public bool IsBold { get; init; }
    public bool IsHidden { get; set; }
    public bool CanEditText { get; init; }
    public int SlotIndex { get; init; }
}
