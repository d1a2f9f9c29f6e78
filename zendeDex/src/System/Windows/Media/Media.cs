/*
 * These media types hold no colour data: SolidColorBrush ignores its string, and Color.FromRgb
 * always returns default.
 */
namespace System.Windows.Media;

public class ImageSource
{
}

public class Brush
{
}

public sealed class SolidColorBrush : Brush
{
    public SolidColorBrush(string color)
    {
    }
}

public static class Colors
{
    public static string Black => "#000000";
}

public struct Color
{
    public static Color FromRgb(byte r, byte g, byte b) => default;
}
