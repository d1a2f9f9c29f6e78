/*
 * Lists the years that have report data and builds the federal and North Carolina payroll reports.
 */
namespace zendeDex.Services;
using zendeDex.Models.Reports;

public interface IReportService
{
    /// <summary>
    /// Gives the years a caller can pass to the generators below.
    /// </summary>
    Task<IReadOnlyList<int>> GetAvailableReportYearsAsync(
        Guid companyId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The quarter is a plain int, and this interface does not check its range.
    /// </summary>
    Task<Form941Report> GenerateForm941Async(Guid companyId, int year, int quarter, CancellationToken cancellationToken = default);
    Task<Form940Report> GenerateForm940Async(Guid companyId, int year, CancellationToken cancellationToken = default);
    /// <summary>
    /// The NC-5 period is its own type, passed alongside the year.
    /// </summary>
    Task<Nc5Report> GenerateNc5Async(Guid companyId, int year, Nc5Period period, CancellationToken cancellationToken = default);
    Task<Nc3Report> GenerateNc3Async(Guid companyId, int year, CancellationToken cancellationToken = default);
}
