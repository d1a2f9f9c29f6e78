namespace zendeDex.Services;

/// <summary>
/// Output covers Form 1096 and 1099-NEC for one company and tax year.
/// </summary>
public interface IIRISGeneratorService
{
    /// <summary>
    /// Generates Form 1096 and Form 1099-NEC data files in IRS IRIS XML format.
    /// </summary>
    Task<string> GenerateIRISAsync(Guid companyId, int year, CancellationToken cancellationToken = default);
}
