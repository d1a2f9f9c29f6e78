namespace zendeDex.Services.Accountant;

public sealed partial class ClientConsoleAggregationService
{
    /// <summary>"12-3456789" gives "123456789"; null gives an empty string.</summary>
    private static string OnlyDigits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    private static int CountDigits(string? value) => (value ?? string.Empty).Count(char.IsDigit);
}
