namespace zendeDex.Services.EFile;

/// <summary>
/// Turns the error codes an e-file receiver puts in its acknowledgement into readable messages.
/// Codes are matched whole first, then by their rule prefix (the part before the first '-').
/// </summary>
public sealed class EFileErrorMapper
{
    /// <summary>
    /// Whole codes are checked before prefixes, so "R0000" alone reads as accepted while
    /// "R0000-999" gets the header business-rule text.
    /// </summary>
    private static readonly Dictionary<string, string> KnownCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["X0000-005"] = "The return XML failed schema validation.",
        ["X0000-008"] = "The submission package could not be read.",
        ["R0000-500-01"] = "The employer EIN in the return header is missing or not nine digits.",
        ["R0000-504-02"] = "The employer name in the return header is missing.",
        ["R0000-902-01"] = "The tax period is missing or not valid for this form.",
        ["R0000-905-01"] = "The software ID is missing or not registered for this form.",
        ["R0000-922-01"] = "The signature (ERO, PIN or certificate) is missing or not valid.",
        ["F941-001"] = "Total taxes do not equal withholding plus social security and Medicare taxes.",
        ["F940-001"] = "FUTA tax does not equal taxable FUTA wages times the FUTA rate.",
        ["NC-001"] = "The NC withholding account or totals are missing or inconsistent.",
        ["R0000"] = "Accepted with no errors.",
        ["R0001"] = "Schema validation error.",
        ["R0002"] = "Business rule failure.",
    };

    private static readonly Dictionary<string, string> KnownPrefixes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["X0000"] = "The return XML is not well formed or fails the schema.",
        ["R0000"] = "The return header fails a business rule.",
        ["F941"] = "A Form 941 amount fails a business rule.",
        ["F940"] = "A Form 940 amount fails a business rule.",
        ["NC"] = "The NC return fails a business rule.",
    };

    /// <summary>
    /// A blank code gives a generic message. The code is trimmed before any lookup, and both tables
    /// ignore case.
    /// </summary>
    public string MapCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return "Unspecified filing error.";

        var trimmed = code.Trim();
        if (KnownCodes.TryGetValue(trimmed, out var message))
            return message;

        // A dash at index 0, or no dash, makes the whole code the prefix. For example, "F941-017"
        // gives the Form 941 text followed by " (F941-017)".
        var dash = trimmed.IndexOf('-');
        var prefix = dash > 0 ? trimmed[..dash] : trimmed;
        return KnownPrefixes.TryGetValue(prefix, out var general)
            ? $"{general} ({trimmed})"
            : $"Filing error {trimmed}. See the acknowledgment for details.";
    }
}
