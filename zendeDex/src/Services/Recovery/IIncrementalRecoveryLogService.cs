/*
 * Declares a per-company log of write operations, each logged with an operation name and a payload
 * summary and read back as strings, 200 by default.
 */
namespace zendeDex.Services.Recovery;

public interface IIncrementalRecoveryLogService
{
    Task LogWriteOperationAsync(Guid companyId, string operation, string payloadSummary, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> GetRecentOperationsAsync(Guid companyId, int take = 200, CancellationToken cancellationToken = default);
}
