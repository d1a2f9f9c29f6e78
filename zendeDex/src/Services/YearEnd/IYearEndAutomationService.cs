using zendeDex.Models.YearEnd;

namespace zendeDex.Services.YearEnd;

/// <summary>Orchestrates final payroll checks, W2/1099 generation, eFW2 XML build, and package creation.</summary>
public interface IYearEndAutomationService
{
    /// <summary>Runs complete year-end workflow for a calendar year.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="year">Calendar year e.g., 2026.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Completed job with artifact paths.</returns>
    Task<YearEndJob> RunYearEndAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>Returns job by id.</summary>
    /// <param name="jobId">Job id.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Job or null.</returns>
    Task<YearEndJob?> GetJobStatusAsync(Guid jobId, CancellationToken cancellationToken = default);

    /// <summary>Lists recent year-end jobs for a company.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Jobs for the company.</returns>
    Task<IReadOnlyList<YearEndJob>> GetCompanyJobsAsync(Guid companyId, CancellationToken cancellationToken = default);
}
