using System;
using System.IO;

namespace zendeDex.Services;

/// <summary>
/// Default folder for year-end E‑File and 1096 PDF output (year-scoped so re-generation does not mix previous years).
/// </summary>
internal static class YearEndOutputPaths
{
    /// <summary>
    /// Path is Documents/zendeDex/YearEnd/&lt;sanitized company&gt;/&lt;year&gt;, e.g. year
    /// 2024 gives a final "2024" folder, keeping each year's output apart.
    /// </summary>
    public static string GetDefaultYearEndDirectory(string companyName, int year) =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "YearEnd",
            ReportOutputPaths.SanitizeCompanyFolderName(companyName),
            year.ToString());
}
