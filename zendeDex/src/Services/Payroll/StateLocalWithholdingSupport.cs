/*
 * Answers two questions for a state code: whether local wage tax is handled for it, and which note
 * explains a $0 local withholding when the employee's local jurisdiction is missing. Both methods
 * treat a null or whitespace code as unsupported, trim the input, and match regardless of case.
 */
namespace zendeDex.Services.Payroll;

/// <summary>MD, PA, IN, OH resident local wage tax support. Other states fall back to $0.</summary>
public static class StateLocalWithholdingSupport
{
    public const string MdLocalJurisdictionMissingNote =
        "MD county/Baltimore City not set; local wage tax withheld as $0.";

    public const string PaLocalJurisdictionMissingNote =
        "PA resident earned income tax (EIT) municipality not set; local wage tax withheld as $0.";

    public const string InCountyMissingNote =
        "IN county of residence not set; county wage tax withheld as $0.";

    public const string OhLocalJurisdictionMissingNote =
        "OH city/school district not set; local wage tax withheld as $0.";

    /// <summary>
    /// The comparer ignores case, so "md" and "Md" match; the caller trims the code before the
    /// lookup.
    /// </summary>
    private static readonly IReadOnlySet<string> SupportedStateCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "MD",
        "PA",
        "IN",
        "OH",
    };

    public static bool SupportsLocalWageTax(string? stateCode) =>
        !string.IsNullOrWhiteSpace(stateCode) && SupportedStateCodes.Contains(stateCode.Trim());

    public static string? GetMissingJurisdictionNote(string? stateCode)
    {
        if (string.IsNullOrWhiteSpace(stateCode))
            return null;

        // Upper-casing lets lowercase input reach the cases. A code outside the four returns null,
        // so there is no note.
        return stateCode.Trim().ToUpperInvariant() switch
        {
            "PA" => PaLocalJurisdictionMissingNote,
            "IN" => InCountyMissingNote,
            "OH" => OhLocalJurisdictionMissingNote,
            "MD" => MdLocalJurisdictionMissingNote,
            _ => null,
        };
    }
}
