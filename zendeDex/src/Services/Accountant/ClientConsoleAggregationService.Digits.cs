namespace zendeDex.Services.Accountant;

public sealed partial class ClientConsoleAggregationService
{
    /// <summary>
    /// Null becomes empty and non-digits drop out, so "12-3456789" gives "123456789". char.IsDigit
    /// also keeps non-ASCII decimal digits.
    /// </summary>
    private static string OnlyDigits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    private static int CountDigits(string? value) => (value ?? string.Empty).Count(char.IsDigit);
}
