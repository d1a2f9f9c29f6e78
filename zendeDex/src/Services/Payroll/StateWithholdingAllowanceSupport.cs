namespace zendeDex.Services.Payroll;

/// <summary>States that still collect the W-4 allowances field on employee profiles.</summary>
public static class StateWithholdingAllowanceSupport
{
    private static readonly IReadOnlySet<string> StatesWithAllowanceField = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "SC",
        "MD",
        "MS",
        "OK",
        "IN",
        "MI",
        "IL",
    };

    /// <summary>
    /// Null or blank codes return false; matching ignores case and surrounding spaces.
    /// </summary>
    public static bool UsesWithholdingAllowances(string? stateCode) =>
        !string.IsNullOrWhiteSpace(stateCode) && StatesWithAllowanceField.Contains(stateCode.Trim());
}
