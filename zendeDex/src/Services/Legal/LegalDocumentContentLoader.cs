/*
 * Finds bundled legal text by document kind and culture. PrivacyPolicy uses that file name, and
 * every other kind uses TermsOfUse. It tries the chosen language first and then English. It
 * returns null when no readable file is found.
 */
using System.Globalization;
using zendeDex.ViewModels.Landing;

namespace zendeDex.Services.Legal;

/// <summary>Loads optional legal text from bundled resources.</summary>
public static class LegalDocumentContentLoader
{
    /// <summary>Full text when <c>Resources/Legal/PrivacyPolicy.{lang}.txt</c> or <c>TermsOfUse.{lang}.txt</c> exists.</summary>
    public static string? TryLoad(LegalDocumentKind kind, CultureInfo culture)
    {
        var baseName = kind == LegalDocumentKind.PrivacyPolicy ? "PrivacyPolicy" : "TermsOfUse";
        // Only Vietnamese cultures map to "vi"; for example, fr-FR falls to "en".
        var lang = culture.TwoLetterISOLanguageName.Equals("vi", StringComparison.OrdinalIgnoreCase) ? "vi" : "en";

        var primary = ReadIfExists(baseName, lang);
        if (primary is not null)
            return primary;

        // English is tried a second time only after a failed "vi" lookup, so the same English file
        // is never read twice.
        return lang.Equals("en", StringComparison.OrdinalIgnoreCase) ? null : ReadIfExists(baseName, "en");
    }

    static string? ReadIfExists(string baseName, string languageCode)
    {
        var fileName = $"{baseName}.{languageCode}.txt";
        var absolute = BundledResourcePathResolver.ResolveFile("Resources", "Legal", fileName)
            ?? BundledResourcePathResolver.ResolveFile("Legal", fileName);
        if (absolute is null || !File.Exists(absolute))
            return null;

        try
        {
            return File.ReadAllText(absolute);
        }
        catch
        {
            // A read error is reported the same way as a missing file: as null.
            return null;
        }
    }
}
