using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

/// <summary>
/// Service to generate 1099-NEC and 1099-MISC summaries for vendor payments.
/// Aggregates vendor payment transactions to calculate year-end reporting totals.
/// </summary>
public interface IYearEnd1099SummaryService
{
    /// <summary>
    /// Generates a 1099-NEC form for a specific vendor for a given calendar year.
    /// </summary>
    Task<NEC1099Model> Generate1099NecAsync(Guid companyId, Guid vendorId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a 1099-MISC form for a specific vendor for a given calendar year.
    /// </summary>
    Task<MISC1099Model> Generate1099MiscAsync(Guid companyId, Guid vendorId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a list of all 1099-NEC forms for all vendors in a company for a year.
    /// </summary>
    Task<List<NEC1099Model>> GenerateAll1099NecAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a list of all 1099-MISC forms for all vendors in a company for a year.
    /// </summary>
    Task<List<MISC1099Model>> GenerateAll1099MiscAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates the comprehensive Form 1096 summary totals for a company and year.
    /// </summary>
    Task<Form1096Model> Generate1096Async(Guid companyId, int year, CancellationToken cancellationToken = default);
}
