using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// True when the bound text is not null, empty or whitespace, e.g. to show a status line only
/// when there is a message.
/// </summary>
public sealed class StringHasValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value?.ToString());

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
