/*
 * Returns the payroll guide HTML, picking the Vietnamese file when the UI culture starts with
 * "vi". It looks for the requested file in three documentation folders on disk and then in the app
 * package. For Vietnamese users it next tries the English file the same way, then the WPF pack
 * resources, and finally a generated error page. Each lookup failure is swallowed and moves on to
 * the next source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using zendeDex.Resources.Strings;
using StorageFileSystem = Microsoft.Maui.Storage.FileSystem;
using WpfApp = System.Windows.Application;

namespace zendeDex.Services.Documentation;

/// <summary>Loads packaged offline HTML guides without WebView intercept URLs.</summary>
public static class EFilePayrollGuideContentLoader
{
    public static string LoadHtml()
    {
        // Culture names such as "vi-VN" match regardless of case; any other culture uses the
        // English guide.
        var useVietnamese = AppResources.EffectiveUICulture.Name.StartsWith("vi", StringComparison.OrdinalIgnoreCase);
        var fileName = useVietnamese ? "EFilePayrollSaaSGuide.vi.html" : "EFilePayrollSaaSGuide.html";

        var html = TryReadFile(fileName);
        if (html == null && useVietnamese)
        {
            html = TryReadFile("EFilePayrollSaaSGuide.html");
        }

        if (html != null)
        {
            return html;
        }

        // If the Vietnamese pack lookup throws, control jumps straight to the fallback page
        // without trying the English pack URI.
        try
        {
            var packUri = useVietnamese
                ? "pack://application:,,,/Resources/Documentation/EFilePayrollSaaSGuide.vi.html"
                : "pack://application:,,,/Resources/Documentation/EFilePayrollSaaSGuide.html";
            var resource = WpfApp.GetResourceStream(new Uri(packUri, UriKind.Absolute));
            if (resource?.Stream == null && useVietnamese)
            {
                resource = WpfApp.GetResourceStream(new Uri("pack://application:,,,/Resources/Documentation/EFilePayrollSaaSGuide.html", UriKind.Absolute));
            }

            if (resource?.Stream != null)
            {
                // Disposing the reader also closes the resource stream.
                using var reader = new StreamReader(resource.Stream);
                return reader.ReadToEnd();
            }
        }
        catch
        {
            // Use the fallback page if the pack resource is missing.
        }

        return BuildFallbackHtml("Guide file was not found in the app bundle.");
    }

    private static string? TryReadFile(string fileName)
    {
        // Directories are tried in order; a missing file or a read error moves on to the next one.
        foreach (var dir in CandidateDocumentationDirectories())
        {
            var path = Path.Combine(dir, fileName);
            if (!File.Exists(path))
            {
                continue;
            }

            try
            {
                return File.ReadAllText(path);
            }
            catch
            {
                // Try next directory.
            }
        }

        // Reached only when no directory has a readable copy.
        return TryReadFromAppPackage(fileName);
    }

    private static string? TryReadFromAppPackage(string fileName)
    {
        foreach (var path in new[] { $"Documentation/{fileName}", $"Resources/Documentation/{fileName}", fileName })
        {
            try
            {
                // The async package open is waited on synchronously; any failure, including a
                // missing file, falls through to the next path.
                using var stream = StorageFileSystem.OpenAppPackageFileAsync(path).GetAwaiter().GetResult();
                using var reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            catch
            {
                // Try next path.
            }
        }

        return null;
    }

    private static IEnumerable<string> CandidateDocumentationDirectories()
    {
        // Covers the app's base folder and the folders one and two levels above it, in that order.
        var baseDir = AppContext.BaseDirectory;
        yield return Path.Combine(baseDir, "Resources", "Documentation");
        yield return Path.GetFullPath(Path.Combine(baseDir, "..", "Resources", "Documentation"));
        yield return Path.GetFullPath(Path.Combine(baseDir, "..", "..", "Resources", "Documentation"));
    }

    /// <summary>
    /// The detail is HTML-encoded so characters like &lt; and &amp; show as text instead of markup.
    /// </summary>
    public static string BuildFallbackHtml(string detail) =>
        "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body style=\"font-family:Segoe UI,sans-serif;padding:16px;\">" +
        "<p><strong>Guide could not be loaded.</strong></p>" +
        $"<p style=\"color:#64748b;\">{WebUtility.HtmlEncode(detail)}</p></body></html>";
}
