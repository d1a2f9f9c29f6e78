using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Computes YTD from processed pay runs (<see cref="zendeDex.Models.PayrollBatchStatus.Paid"/> only).
/// </summary>
public interface IYtdCalculator
{
    /// <summary>
    /// Payroll items for <paramref name="employeeId"/> in payroll batches paid during <paramref name="year"/>,
    /// with <see cref="Paycheck.PayDate"/> on or before the Eastern calendar day of <paramref name="inclusiveThroughPayDate"/>.
    /// </summary>
    Task<YtdSummary> GetYtdAsync(
        Guid companyId,
        Guid employeeId,
        int year,
        DateTime inclusiveThroughPayDate,
        CancellationToken cancellationToken = default);
}
