/*
 * Turns a bound value into true when its string form equals the converter parameter's, compared
 * ordinally ignoring case; only the forward direction works.
 */
using System.Globalization;
using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

/// <summary>
/// Returns true when the bound value matches the converter parameter (case-insensitive).
/// </summary>
public sealed class ModuleKeyMatchConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A missing parameter always gives false, even when the value is also null.
        if (parameter is null)
            return false;

        var key = value?.ToString();
        var match = parameter.ToString();
        // Example: value "Payroll" with parameter "payroll" gives true.
        return string.Equals(key, match, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Throws, so bindings using this converter must be one-way.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
