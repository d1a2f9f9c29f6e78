namespace zendeDex.Models.Printing;

/// <summary>A field position on the check page, in points from the slot origin.</summary>
public record LayoutPoint(double X, double Y);
