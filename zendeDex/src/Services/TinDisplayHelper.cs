namespace zendeDex.Services;

/// <summary>
/// Taxpayer identification numbers for display and for filing: the digits alone, or a mask that
/// shows only the last four digits.
/// </summary>
internal static class TinDisplayHelper
{
    public static string DigitsOnly(string? tin) =>
        tin is null ? string.Empty : new string(tin.Where(char.IsDigit).ToArray());

    /// <summary>"123456789" gives "***-**-6789"; fewer than four digits are masked whole.</summary>
    public static string MaskTin(string? tin)
    {
        var digits = DigitsOnly(tin);
        if (digits.Length == 0)
            return string.Empty;

        return digits.Length < 4 ? new string('*', digits.Length) : "***-**-" + digits[^4..];
    }
}
