/*
 * Declares state filing submission, returning both the filing result and its history record, with
 * autoAccept true by default, and reading a company's history.
 */
using zendeDex.Models.StateFiling;

namespace zendeDex.Services.StateFiling;

public interface IStateFilingManagerService
{
    Task<(StateFilingResult Result, StateFilingHistory History)> SubmitFilingAsync(StateFilingRequest request, bool autoAccept = true, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<StateFilingHistory>> GetHistoryAsync(Guid companyId, CancellationToken cancellationToken = default);
}
