namespace zendeDex.Services;

/// <summary>
/// Default folders for e-file output: generated return XML per company and year, and the
/// transmission outbox of packaged envelopes per company.
/// </summary>
internal static class EFileOutputPaths
{
    /// <summary>Documents/zendeDex/EFile/&lt;sanitized company&gt;/&lt;year&gt;.</summary>
    public static string GetDefaultEFileDirectory(string companyName, int year) =>
        Path.Combine(GetCompanyRoot(companyName), year.ToString());

    /// <summary>Documents/zendeDex/EFile/&lt;sanitized company&gt;/Outbox.</summary>
    public static string GetOutboxDirectory(string companyName) =>
        Path.Combine(GetCompanyRoot(companyName), "Outbox");

    private static string GetCompanyRoot(string companyName) =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "EFile",
            ReportOutputPaths.SanitizeCompanyFolderName(companyName));
}
