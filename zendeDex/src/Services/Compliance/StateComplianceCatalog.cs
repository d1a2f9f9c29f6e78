using zendeDex.Models.Compliance;

namespace zendeDex.Services.Compliance;

/// <summary>
/// The states the app handles for payroll tax: the ones with a withholding and an unemployment
/// portal entry in <see cref="StateTaxPortalCatalog"/> and <see cref="StateUnemploymentPortalCatalog"/>.
/// NC, SC and VA also have their own filing and payment services; the rest use the generic ones.
/// </summary>
public static class StateComplianceCatalog
{
    private const string DefaultStateCode = "NC";

    private static readonly (string Code, string Name)[] States =
    [
        ("NC", "North Carolina"), ("SC", "South Carolina"), ("VA", "Virginia"), ("GA", "Georgia"),
        ("AL", "Alabama"), ("MD", "Maryland"), ("WV", "West Virginia"), ("KY", "Kentucky"),
        ("MS", "Mississippi"), ("LA", "Louisiana"), ("AR", "Arkansas"), ("MO", "Missouri"),
        ("OK", "Oklahoma"), ("IN", "Indiana"), ("OH", "Ohio"), ("PA", "Pennsylvania"),
        ("MI", "Michigan"), ("IL", "Illinois"), ("TN", "Tennessee"), ("FL", "Florida"),
        ("TX", "Texas"), ("DC", "District of Columbia"), ("WI", "Wisconsin"), ("IA", "Iowa"),
        ("KS", "Kansas"), ("NE", "Nebraska")
    ];

    /// <summary>States with no income tax on wages: withholding is computed as zero.</summary>
    private static readonly HashSet<string> NoWageIncomeTaxCodes = new(StringComparer.OrdinalIgnoreCase) { "TN", "FL", "TX" };

    public static IReadOnlyList<string> SupportedStateCodes { get; } = States.Select(s => s.Code).ToArray();

    /// <summary>
    /// Every supported state is withheld in-house; for the states without a wage income tax the
    /// engine withholds only what the employee asks for.
    /// </summary>
    public static IReadOnlyList<string> PayrollWithholdingStateCodes { get; } = SupportedStateCodes;

    /// <summary>States with a dedicated filing and payment service.</summary>
    public static IReadOnlyList<string> StateFilingOptimizedCodes { get; } = ["NC", "SC", "VA"];

    public static IReadOnlyList<UsStateOption> AllOptions { get; } = States
        .Select(s => new UsStateOption { Code = s.Code, Name = s.Name, CapabilitySummary = BuildCapabilitySummary(s.Code) })
        .ToArray();

    public static bool IsSupported(string? stateCode) =>
        !string.IsNullOrWhiteSpace(stateCode) && SupportedStateCodes.Contains(stateCode.Trim(), StringComparer.OrdinalIgnoreCase);

    public static bool SupportsPayrollWithholding(string? stateCode) =>
        !string.IsNullOrWhiteSpace(stateCode) && PayrollWithholdingStateCodes.Contains(stateCode.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Trimmed, upper-cased code when supported; otherwise NC.</summary>
    public static string NormalizeOrDefault(string? stateCode) =>
        IsSupported(stateCode) ? stateCode!.Trim().ToUpperInvariant() : DefaultStateCode;

    public static UsStateOption? FindOption(string? stateCode) =>
        string.IsNullOrWhiteSpace(stateCode)
            ? null
            : AllOptions.FirstOrDefault(o => string.Equals(o.Code, stateCode.Trim(), StringComparison.OrdinalIgnoreCase));

    private static string BuildCapabilitySummary(string code)
    {
        var withholding = NoWageIncomeTaxCodes.Contains(code)
            ? "No state income tax on wages; SUTA tracked"
            : "State withholding and SUTA tracked";
        return StateFilingOptimizedCodes.Contains(code)
            ? $"{withholding}; filing and payment through the {StateTaxPortalCatalog.GetPortalDisplayName(code)} service."
            : $"{withholding}; filing and payment through the generic state portal service.";
    }
}
