using System;
using System.IO;
using System.Linq;

namespace zendeDex.Services;

/// <summary>
/// Default folder and file-system-safe names for report exports.
/// </summary>
internal static class ReportOutputPaths
{
    /// <summary>
    /// Path is Documents/zendeDex/Reports/&lt;sanitized company&gt;/&lt;year&gt;, next to the
    /// year-end output folder.
    /// </summary>
    public static string GetDefaultReportsDirectory(string companyName, int year) =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Reports",
            SanitizeCompanyFolderName(companyName),
            year.ToString());

    /// <summary>
    /// Replaces every character the file system rejects with '_'; a blank name becomes "Report".
    /// </summary>
    public static string SanitizeFileName(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return "Report";
        }

        var invalid = Path.GetInvalidFileNameChars();
        return new string(fileName.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    public static string SanitizeCompanyFolderName(string companyName) =>
        string.IsNullOrWhiteSpace(companyName) ? "Company" : SanitizeFileName(companyName);
}
