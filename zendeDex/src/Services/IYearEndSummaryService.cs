using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

/// <summary>
/// Service to generate W-2 and W-3 summaries for employees and companies year-end filing.
/// Aggregates historical paycheck, deduction, and employer liability ledgers for a given year.
/// </summary>
public interface IYearEndSummaryService
{
    /// <summary>
    /// Generates a complete W-2 summary model for a specific employee for a given year.
    /// </summary>
    Task<W2Model> GenerateW2Async(Guid employeeId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a complete W-3 transmittal summary model for a company for a given year.
    /// </summary>
    Task<W3Model> GenerateW3Async(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a list of W-2 summaries for all active and historical employees in a company for a year.
    /// </summary>
    Task<List<W2Model>> GenerateAllW2sAsync(Guid companyId, int year, CancellationToken cancellationToken = default);
}
