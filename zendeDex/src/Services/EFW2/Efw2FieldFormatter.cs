using System.Globalization;
using System.Text;

namespace zendeDex.Services.EFW2;

/// <summary>
/// Field formatting for the 512-character EFW2 records: upper-case alphanumeric fields padded
/// with blanks on the right, and money fields in whole cents, zero-filled on the left.
/// </summary>
public static class Efw2FieldFormatter
{
    public const int RecordLength = 512;

    /// <summary>Keeps only the digits of a value; null gives an empty string.</summary>
    public static string DigitsOnly(string? value)
        => value is null ? string.Empty : new string(value.Where(char.IsDigit).ToArray());

    /// <summary>Upper-cases, drops line breaks, cuts to <paramref name="length"/> and pads with blanks.</summary>
    public static string Alpha(string? value, int length)
    {
        var safe = (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Trim().ToUpperInvariant();
        return safe.Length > length ? safe[..length] : safe.PadRight(length);
    }

    /// <summary>Digits of a number, zero-filled on the left; longer values keep their last digits.</summary>
    public static string Number(long value, int length)
    {
        var text = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
        return text.Length > length ? text[^length..] : text.PadLeft(length, '0');
    }

    /// <summary>An amount in whole cents with no decimal point, e.g. 1234.56 in 11 places gives 00000123456.</summary>
    public static string Money(decimal amount, int length)
        => Number((long)Math.Round(Math.Abs(amount) * 100m, MidpointRounding.AwayFromZero), length);

    /// <summary>Blank filler.</summary>
    public static string Blank(int length) => new(' ', length);

    /// <summary>Joins the fields of one record and pads or cuts it to exactly 512 characters.</summary>
    public static string Record(params string[] fields)
    {
        var sb = new StringBuilder(RecordLength);
        foreach (var field in fields)
            sb.Append(field);
        var text = sb.ToString();
        return text.Length > RecordLength ? text[..RecordLength] : text.PadRight(RecordLength);
    }
}
