namespace zendeDex.Services;

/// <summary>
/// Default folder for transmission ZIPs and their acknowledgements, kept apart per company and
/// year.
/// </summary>
internal static class TransmissionOutputPaths
{
    /// <summary>Documents/zendeDex/Transmissions/&lt;sanitized company&gt;/&lt;year&gt;.</summary>
    public static string GetDefaultTransmissionDirectory(string companyName, int year) =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Transmissions",
            ReportOutputPaths.SanitizeCompanyFolderName(companyName),
            year.ToString());
}
