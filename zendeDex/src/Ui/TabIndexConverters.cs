using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// Tab chips: the bound value is the selected tab index and the converter parameter is the index
/// of the chip or panel, e.g. ConverterParameter=1.
/// </summary>
public sealed class TabIndexMatchConverter : IValueConverter
{
    internal static bool IsMatch(object? value, object? parameter) =>
        value is int index
        && int.TryParse(parameter?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var tab)
        && index == tab;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        IsMatch(value, parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Selected chip gets the PrimarySoft fill; the others stay transparent like UiTabChipButton.
/// </summary>
public sealed class TabIndexChipBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        TabIndexMatchConverter.IsMatch(value, parameter) ? Color.FromArgb("#E8F5EE") : Colors.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Selected chip text is Primary; the others keep the Gray600 of UiTabChipButton.
/// </summary>
public sealed class TabIndexChipTextColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        TabIndexMatchConverter.IsMatch(value, parameter) ? Color.FromArgb("#2D6A4F") : Color.FromArgb("#404040");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
