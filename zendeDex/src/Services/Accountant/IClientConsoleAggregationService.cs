/*
 * Contract for building one aggregate snapshot of the client console.
 */
using zendeDex.Models.Accountant;

namespace zendeDex.Services.Accountant;

public interface IClientConsoleAggregationService
{
    Task<ClientConsoleAggregateSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
}
