namespace zendeDex.Services;

/// <summary>
/// Returns the file content as a string for the company and tax year.
/// </summary>
public interface IFIREGeneratorService
{
    /// <summary>
    /// Generates the FIRE flat-file for the company and tax year.
    /// </summary>
    Task<string> GenerateFIREAsync(Guid companyId, int year, CancellationToken cancellationToken = default);
}
