using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// Formats decimal values for <see cref="Microsoft.Maui.Controls.Entry"/> with a culture-aware invariant style.
/// </summary>
public sealed class AppDecimalEntryConverter : IValueConverter
{
    /// <summary>
    /// Shows up to two decimals and drops trailing zeros, e.g. 12.50m becomes "12.5" and 3m becomes
    /// "3".
    /// </summary>
    private const string DefaultFormat = "0.##";

    /// <summary>
    /// The binding culture is ignored; output always uses AppFormatCulture.Number so Entry text
    /// matches what ConvertBack parses.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null)
            return string.Empty;

        var format = parameter as string;
        if (string.IsNullOrWhiteSpace(format))
            format = DefaultFormat;

        return value switch
        {
            decimal dec => dec.ToString(format, AppFormatCulture.Number),
            double dbl => dbl.ToString(format, AppFormatCulture.Number),
            float flt => flt.ToString(format, AppFormatCulture.Number),
            int i => i.ToString(format, AppFormatCulture.Number),
            long l => l.ToString(format, AppFormatCulture.Number),
            IFormattable fmt => fmt.ToString(format, AppFormatCulture.Number),
            _ => value.ToString()
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = (value as string)?.Trim();
        // An empty or whitespace entry is read as no value for a nullable decimal, else as zero,
        // rather than kept as the previous value.
        if (string.IsNullOrEmpty(text))
            return Nullable.GetUnderlyingType(targetType) is null ? 0m : null;

        // Unparsable text returns DoNothing, so the source keeps its last good value while the
        // user is still typing.
        return decimal.TryParse(text, NumberStyles.Number,
                   AppFormatCulture.Number, out var result)
            ? result
            : Binding.DoNothing;
    }
}
