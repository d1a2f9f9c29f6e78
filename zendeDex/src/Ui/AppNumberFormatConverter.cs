using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// Formats numeric values using the shared <see cref="AppFormatCulture.Number"/> locale.
/// Use <c>ConverterParameter</c> with a standard format specifier (e.g. C, N2) or a .NET
/// format string such as <c>C2</c>, <c>0.##</c>, <c>${0:N2}</c>.
/// </summary>
public sealed class AppNumberFormatConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null)
            return string.Empty;

        var format = parameter as string;
        if (string.IsNullOrWhiteSpace(format))
            format = "C";

        // A parameter holding "{0" is read as a composite format, so "${0:N2}" with 1234.5m gives
        // "$1,234.50".
        if (format.Contains("{0", StringComparison.Ordinal))
            return string.Format(AppFormatCulture.Number, format, value);

        // Values that are not IFormattable ignore the format and fall back to their ToString.
        return value is IFormattable formattable
            ? formattable.ToString(format, AppFormatCulture.Number)
            : value.ToString();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
