/*
 * Binding converters that turn booleans into a drawer width or an opacity, invert booleans both
 * ways, and turn hex text into a color, falling back to transparent.
 */
using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// Width helper for slide drawer animation.
/// </summary>
public sealed class BoolToMenuWidthConverter : IValueConverter
{
    /// <summary>
    /// True gives a width of 280; false or any non-bool gives 0, which closes the drawer.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is bool b && b ? 280d : 0d;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class BoolToOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var dim = 0.45;
        // The parameter is parsed with the invariant culture, so "0.3" makes false map to 0.3.
        // Missing or unparsable text keeps the 0.45 default.
        if (parameter is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p))
            dim = p;

        return value is bool b && b ? 1d : dim;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class InvertedBoolConverter : IValueConverter
{
    /// <summary>
    /// Non-bool values, including null, pass through unchanged in both directions.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is bool b ? !b : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is bool b ? !b : value;
}

public sealed class HexColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string text || string.IsNullOrWhiteSpace(text))
            return Colors.Transparent;

        // Color.FromArgb throws on malformed text, and that case also yields transparent, the same
        // as empty input.
        try
        {
            return Color.FromArgb(text.Trim());
        }
        catch
        {
            return Colors.Transparent;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
