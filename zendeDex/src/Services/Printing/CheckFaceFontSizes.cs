namespace zendeDex.Services.Printing;

/// <summary>
/// The base 13 pt body and 15 pt title sizes scaled by a font scale percent, kept within 75–150%
/// (zero or negative means 100%) like the check face itself.
/// </summary>
public readonly record struct CheckFaceFontSizes(double F13, double F15)
{
    public static CheckFaceFontSizes FromScalePercent(int percent)
    {
        var scale = Math.Clamp(percent <= 0 ? 100 : percent, 75, 150) / 100d;
        return new CheckFaceFontSizes(Math.Round(13 * scale, 1), Math.Round(15 * scale, 1));
    }
}
