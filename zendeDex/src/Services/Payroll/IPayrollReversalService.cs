/*
 * Declares batch reversal, which takes a reason and the acting user and returns a Guid.
 */
namespace zendeDex.Services.Payroll;

public interface IPayrollReversalService
{
    Task<Guid> ReverseBatchAsync(Guid companyId, Guid originalBatchId, string reason, string changedBy, CancellationToken cancellationToken = default);
}
