namespace zendeDex.Services.Printing;

/// <summary>A printable check field: its default position within its slot (0 = page-wide, 1-3 = checks), font and box.</summary>
public record CheckFieldDefinition(
    string Name,
    double DefaultX,
    double DefaultY,
    int SlotIndex,
    double FontSize,
    bool IsBold,
    bool IsImage,
    double Width,
    double Height);
