using System.Globalization;

namespace zendeDex.Ui;

/// <summary>
/// App-wide formatting and parsing for currency and numeric input. Uses en-US so currency
/// symbol, grouping, and decimal separator match across modules and regardless of device locale.
/// </summary>
public static class AppFormatCulture
{
    /// <summary>
    /// Culture used for app currency, Decimal text boxes, and invariant-style parsing.
    /// </summary>
    public static CultureInfo Number { get; } = CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// With the default "C" in en-US, 1234.5m becomes "$1,234.50" and -5m becomes "-$5.00".
    /// </summary>
    public static string FormatCurrency(decimal value, string format = "C") =>
        value.ToString(format, Number);

    public static string FormatNumber(decimal value, string format = "N2") =>
        value.ToString(format, Number);

    /// <summary>
    /// Every placeholder is formatted with en-US, e.g. "{0:N2}" with 1234.5m gives "1,234.50".
    /// </summary>
    public static string FormatComposite(string compositeFormat, params object[] args) =>
        string.Format(Number, compositeFormat, args);
}
