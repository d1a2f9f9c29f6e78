using System.Text.RegularExpressions;

namespace zendeDex.Services.Catalogs;

public static partial class BusinessRoleSuggestionCatalog
{
    /// <summary>The first six-digit NAICS code in the text ("812113 - Nail Salons" gives "812113"), else empty.</summary>
    private static string ExtractNaicsCode(string? text)
    {
        var match = Regex.Match(text ?? string.Empty, @"(?<!\d)\d{6}(?!\d)");
        return match.Success ? match.Value : string.Empty;
    }
}
