namespace zendeDex.Services.Compliance;

public sealed partial class EmployerComplianceService
{
    /// <summary>
    /// Null becomes empty, and every non-digit is dropped, so "12-3456789" becomes "123456789".
    /// </summary>
    private static string DigitsOnly(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());
}
