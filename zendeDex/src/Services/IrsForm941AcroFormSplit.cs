using System.Globalization;

namespace zendeDex.Services;

/// <summary>
/// Splitting rules shared by the 941 AcroForm filler and the static bake: the 9-digit EIN goes
/// into a 2-digit and a 7-digit box, and an amount into a dollars box and a 2-digit cents box.
/// </summary>
internal static partial class IrsForm941AcroFormStaticBake
{
    /// <summary>
    /// Splits a normalized amount ("1234.50") for a dollars/cents field pair: dollars keep their
    /// thousands separators ("1,234"), cents are always two digits ("50").
    /// </summary>
    internal static bool TrySplitMoneyForIrs941PairFields(string? normalized, out string dollars, out string cents)
        => TrySplitDollarsAndCents(normalized, out dollars, out cents);

    internal static bool TrySplitEin(string? ein, out string firstTwo, out string lastSeven)
        => IrsForm941AcroFormFiller.TrySplitEin(ein, out firstTwo, out lastSeven);

    private static bool TrySplitDollarsAndCents(string? text, out string dollars, out string cents)
    {
        dollars = string.Empty;
        cents = string.Empty;
        if (string.IsNullOrWhiteSpace(text)
            || !decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
        {
            return false;
        }

        var rounded = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
        var whole = decimal.Truncate(rounded);
        dollars = (amount < 0 ? "-" : string.Empty) + whole.ToString("#,0", CultureInfo.InvariantCulture);
        cents = ((int)((rounded - whole) * 100m)).ToString("00", CultureInfo.InvariantCulture);
        return true;
    }
}

internal static partial class IrsForm941AcroFormFiller
{
    /// <summary>
    /// Splits an EIN such as "12-3456789" into "12" and "3456789"; anything other than nine digits
    /// does not split.
    /// </summary>
    internal static bool TrySplitEin(string? ein, out string firstTwo, out string lastSeven)
    {
        var digits = new string((ein ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length != 9)
        {
            firstTwo = string.Empty;
            lastSeven = string.Empty;
            return false;
        }

        firstTwo = digits[..2];
        lastSeven = digits[2..];
        return true;
    }
}
