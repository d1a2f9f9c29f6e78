/*
 * Declares YTD recalculation for one employee and year through a cut-off date, with a reason.
 */
using zendeDex.Models;

namespace zendeDex.Services.Payroll;

public interface IYtdAdjustmentService
{
    Task<YtdSummary> RecalculateYtdAsync(Guid companyId, Guid employeeId, int year, DateTime throughDate, string reason, CancellationToken cancellationToken = default);
}
