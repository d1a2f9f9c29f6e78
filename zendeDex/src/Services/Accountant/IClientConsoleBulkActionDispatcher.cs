/*
 * Contract for running one bulk action type across a set of companies under a given role,
 * returning a list of item results.
 */
using zendeDex.Models.Accountant;

namespace zendeDex.Services.Accountant;

public interface IClientConsoleBulkActionDispatcher
{
    Task<IReadOnlyList<ClientConsoleBulkActionItem>> DispatchAsync(
        ClientConsoleBulkActionType actionType,
        IReadOnlyCollection<ClientConsoleCompanyItem> companies,
        ClientConsoleRole role,
        CancellationToken cancellationToken = default);
}
