/*
 * Declares an integrity check of one company, returning an IntegrityCheckResult.
 */
using zendeDex.Models.Recovery;

namespace zendeDex.Services.Recovery;

public interface IIntegrityChecker
{
    Task<IntegrityCheckResult> CheckAsync(Guid companyId, CancellationToken cancellationToken = default);
}
