namespace zendeDex.Services.YearEnd;

/// <summary>Zips W2, 1099, eFW2 XML, and compliance PDFs into a single submittable package.</summary>
public interface IYearEndPackageBuilder
{
    /// <summary>Builds zip package and manifest in the specified export directory.</summary>
    /// <param name="packageDirectory">Target folder.</param>
    /// <param name="companyName">Employer name for package labels.</param>
    /// <param name="year">Calendar year.</param>
    /// <param name="documentPaths">Document PDF paths.</param>
    /// <param name="filePaths">Non-document filing package file paths.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Zip file path.</returns>
    Task<string> BuildPackageAsync(
        string packageDirectory,
        string companyName,
        int year,
        IReadOnlyList<string> documentPaths,
        IReadOnlyList<string> filePaths,
        CancellationToken cancellationToken = default);
}
