namespace zendeDex.Services.DirectDeposit;

/// <summary>
/// Field helpers shared by the NACHA builder and file generator: the digits of a value, placed in a
/// fixed-width field the way ACH account fields are (left-justified, blank-filled).
/// </summary>
internal static class NachaFormat
{
    public static string Digits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>Keeps the digits, left-justified and blank-filled (or cut) to <paramref name="width"/>.</summary>
    public static string PadNumbers(string? value, int width) => Digits(value).PadRight(width)[..width];

    /// <summary>The routing number's digits (9 for an ABA number); the 8-digit DFI id is its first 8.</summary>
    public static string NormalizeRouting(string? routing) => Digits(routing).PadLeft(9, '0');

    /// <summary>The ABA check digit: the 9th digit when given, else computed from the first 8 (weights 3, 7, 1).</summary>
    public static string RoutingCheckDigit(string? routing)
    {
        var digits = Digits(routing);
        if (digits.Length >= 9)
            return digits[8].ToString();

        var first8 = digits.PadLeft(8, '0');
        int[] weights = [3, 7, 1, 3, 7, 1, 3, 7];
        var sum = 0;
        for (var i = 0; i < 8; i++)
            sum += (first8[i] - '0') * weights[i];
        return ((10 - sum % 10) % 10).ToString();
    }
}

public sealed partial class NachaBatchBuilder
{
    private static string NormalizeRouting(string? routing) => NachaFormat.NormalizeRouting(routing);
    private static string RoutingCheckDigit(string? routing) => NachaFormat.RoutingCheckDigit(routing);
    private static string PadNumbers(string? value, int width) => NachaFormat.PadNumbers(value, width);
}

public sealed partial class NachaFileGenerator
{
    private static string PadNumbers(string? value, int width) => NachaFormat.PadNumbers(value, width);
}

public sealed partial class PrenoteService
{
    /// <summary>The last four digits of the stored (encrypted) account number, e.g. "****6789".</summary>
    private static string Mask(string? accountNumberEncrypted)
    {
        var digits = NachaFormat.Digits(Security.AesFieldEncryption.Decrypt(accountNumberEncrypted));
        return digits.Length <= 4 ? digits : "****" + digits[^4..];
    }
}
